/*
 * A WPF window for an IR input/output device: it names the device in its title, shows capture
 * parameters in a grouped list, and lets the user blink the device, learn an IR signal, and send
 * it once or every second. The current signal is kept in irpdo. Learning sets it through
 * LearningSignalDataIn and sets learnSig to true; dropping XML text onto the window sets it and
 * clears learnSig. Row edits raise DataChanged into Rr3PropChanged, which writes the value to the
 * device and restores the shown value if conversion fails. RR3Properties separately wraps a
 * device's location info for a property grid.
 */
namespace ObvaRo.DeviceManager.ObvaRo3
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text.RegularExpressions;
    using System.Threading;
    using DeviceManager.ObvaRoProperties;
    using DeviceManager.ObvaRoProperties.Attributes;
    using DragDrop;
    using Gui;
    using IR;
    using ObvaRo.Gui.Icons.WPF;
    using ObvaRo.ObvaRo3;
    using ObvaRo.ObvaRo3.USB;

    /// <summary>
    /// Interaction logic for RR3IrIOWindow.xaml
    /// </summary>
    public partial class RR3IrIOWindow
    {
        private readonly string appName;
        internal IObvaRo3 ObvaRo3 { get; }
        /// <summary>
        /// The signal that the send and repeat actions output; it is null until a signal is passed
        /// in, learned or dropped.
        /// </summary>
        internal IrPacketDragDropDataObject irpdo;
        /// <summary>
        /// True when irpdo came from learning and false when it came from a drop; SignalObtained
        /// picks its label text from this.
        /// </summary>
        internal bool learnSig;
        /// <summary>
        /// The repeat loop runs on a pool thread while this is true, and UI-thread calls clear it
        /// to stop the loop.
        /// </summary>
        private bool repeatOn;
        private readonly Icon appIcon;
        private RRProp propLvRow;
        /// <summary>
        /// Set only while LearnSigButtonClick waits on the modal dialog, and null otherwise;
        /// LearningSignalDataIn marks and closes it.
        /// </summary>
        private SignalInputDialog dlg;

        public RR3IrIOWindow(string appName, IObvaRo3 rr3, IrPacketDragDropDataObject irpdo, bool learnedIrSig, Icon icon)
        {
            this.InitializeComponent();
            this.appName = appName;
            // The setup calls below read ObvaRo3, so a null device is rejected here with
            // ArgumentNullException.
            this.ObvaRo3 = rr3 ?? throw new ArgumentNullException("rr3");
            this.irpdo = irpdo;
            this.learnSig = learnedIrSig;
            this.appIcon = icon;
            this.SetUiProperties();
            this.GetButtonIconData();
            SetListView();
            // Shows the signal handed in by the caller, if one has a packet.
            SignalObtained();
        }

        private void SetUiProperties()
        {
            string deviceStr = string.Empty;
            // Any implementation other than the USB one gets the unknown-type suffix.
            if (!(this.ObvaRo3 is ObvaRo3USBImpl))
            {
                deviceStr = " (Unknown Device Type)";
            }
            // The chained assignment sets both the window Title and the custom title bar text. For
            // example, a name of " Bench A " on a USB device gives "Bench A: IR Input + Output".
            this.Title = this.WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = this.ObvaRo3.LocationInformation.Name.Trim() + deviceStr + ": IR Input + Output";
            this.WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = Visibility.Hidden;
        }

        private void GetButtonIconData()
        {
            this.Sun.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Sun);
            this.Book.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Book);
            this.Signal.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Signal);          
        }

        private void SetListView()
        {
            // Collapsing the header container hides the column headers.
            var style = new Style { TargetType = typeof(GridViewColumnHeader) };
            style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            this.propGv.ColumnHeaderContainerStyle = style;

            var descTextBlock = new TextBlock();
            // The binding resolves against each row's data, so each row's tooltip shows its own
            // PropDesc.
            descTextBlock.SetBinding(TextBlock.TextProperty, new Binding("PropDesc"));
            var toolTipStyle = new Style { TargetType = typeof(ListViewItem) };
            toolTipStyle.Setters.Add(new Setter(ToolTipProperty, descTextBlock));
            this.propLv.ItemContainerStyle = toolTipStyle;

            var items = new IrIOPropertyItems(new RR3IrIOProperties(this.ObvaRo3));
            this.propLv.ItemsSource = items;
            // Each row is subscribed so that its edits reach Rr3PropChanged.
            foreach (var row in items) row.DataChanged += this.Rr3PropChanged;
            var view = (CollectionView)CollectionViewSource.GetDefaultView(this.propLv.ItemsSource);
            var catDesc = new PropertyGroupDescription("PropCat");
            // Grouping the default view by PropCat lists the rows under their category headers.
            view.GroupDescriptions.Add(catDesc);
        }
        
        #region Signal input/output
        protected void SignalObtained()
        {
            // If there is no data object or no packet, the label keeps its current text.
            if (this.irpdo == null) return;
            if (this.irpdo.IRPacket != null && !this.learnSig) this.CurrentIrSignalLabel.Text = "Using IR signal: " + this.irpdo.DeviceName + " -> " + this.irpdo.IRPacket.Name;
            else if (this.irpdo.IRPacket != null && this.learnSig) this.CurrentIrSignalLabel.Text = "Using: Learned IR signal";
        }

        private void BlinkButtonClick(object sender, RoutedEventArgs e)
        {
            // Repeating stops first so the loop is not sending while the device blinks.
            this.StopRepeatSigOutput();
            try
            {
                this.ObvaRo3.Blink();
            }
            catch (Exception ex)
            {
                // On failure the error is shown and then the whole window closes.
                var form = new ExceptionMessageBox(ex) { Icon = this.appIcon };
                form.ShowDialog();
                this.CloseDlg();
            }
        }

        private void LearnSigButtonClick(object sender, RoutedEventArgs e)
        {
            this.StopRepeatSigOutput();

            // Subscribe to signal event handler.
            this.ObvaRo3.LearningSignalIn += this.LearningSignalDataIn;

            // Create and start the custom dialog.
            this.dlg = new SignalInputDialog(this);

            // Capture starts, and ShowDialog blocks until LearningSignalDataIn closes the dialog
            // or the user closes it.
            this.ObvaRo3.GetModulatedSignal(0);
            this.dlg.ShowDialog();

            // HaveSignal is set only in the SignalCaptured branch, so error, cancel, unknown
            // actions or a user close all cancel input on the device.
            if (!this.dlg.HaveSignal) this.ObvaRo3.CancelSignalInput();

            // Un-subscribe from event handler.
            this.ObvaRo3.LearningSignalIn -= this.LearningSignalDataIn;
            // Clearing dlg makes a late event's dlg?.Close a no-op.
            this.dlg = null;

            this.SignalObtained();
        }

        public void LearningSignalDataIn(object sender, EventArgs e)
        {
            // Events without SignalEventArgs are ignored, and the dialog stays open.
            if (!(e is SignalEventArgs args)) return;
            switch (args.Action)
            {
                case SignalEventAction.SignalCaptured:
                    // The new data object carries only the packet, with no device name. learnSig
                    // being true makes the label read "Learned" instead.
                    this.irpdo = new IrPacketDragDropDataObject { IRPacket = (IRPacket)args.ModulatedSignal };
                    this.dlg.HaveSignal = true;
                    this.learnSig = true;
                    break;

                case SignalEventAction.Error:
                    var form = new ExceptionMessageBox(args.Exception) { Icon = this.appIcon };
                    form.ShowDialog();
                    break;

                case SignalEventAction.Cancel:
                    break;

                default:
                    CustomMessageBox.ShowDialog("Wrong type of signal returned from ObvaRo.", "Communication Error", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                    break;
            }
            // Dispatcher.Invoke runs the close on the window's thread, whichever thread raised the
            // event. Every handled action ends here, so the waiting ShowDialog returns.
            this.Dispatcher.Invoke(() => { dlg?.Close(); });
        }

        private void OutSigButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.irpdo == null)
            {
                CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "Warning", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
                return;
            }
            // The send runs on a pool thread so the window stays responsive. OutputSignal handles
            // its own errors with a message box.
            Task.Run(() => { OutputSignal(); });
        }

        private void OutputSignal()
        {
            try
            {
                // Only ModulatedSignal and DoubleSignal packets are sent. A null packet fails both
                // checks as well and gets the same message.
                if (!(this.irpdo.IRPacket is ModulatedSignal) && !(this.irpdo.IRPacket is DoubleSignal))
                {
                    CustomMessageBox.ShowDialog("Unrecognized type of IR signal.", "Unable to Send Signal", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                    return;
                }
                this.ObvaRo3.OutputModulatedSignal(this.irpdo.IRPacket);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Communication Error", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
            }
        }

        private void RepeatButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.irpdo == null)
            {
                CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "Warning", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
                return;
            }
            // A click while stopped starts the loop on a pool thread. A click while repeating runs
            // the false branch, which clears the flag and resets the label.
            Task.Run(() => { RepeatSigOutput(!this.repeatOn); });
        }

        private void RepeatSigOutput(bool onOff)
        {
            if (onOff)
            {
                this.repeatOn = true;
                // This runs off the UI thread, so the label update goes through the Dispatcher.
                this.Dispatcher.Invoke(() => this.RepeatButtonTitleLabel.Content = "Stop Repeat");
                while (this.repeatOn)
                {
                    OutputSignal();
                    // The flag is checked only after each send and the one-second pause, so
                    // stopping takes effect within about one send plus one second. A send already
                    // in progress completes.
                    Thread.Sleep(1000);
                }
            }
            else
            {
                this.repeatOn = false;
                this.Dispatcher.Invoke(() => this.RepeatButtonTitleLabel.Content = "Start Repeat");
            }
        }

        private void StopRepeatSigOutput()
        {
            // Doing nothing when no repeat is running lets clicks, OK and closing call this
            // freely.
            if (!this.repeatOn) return;
            this.RepeatSigOutput(false);
        }
        #endregion

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            this.StopRepeatSigOutput();
            this.CloseDlg();
        }

        internal void CloseDlg()
        {
            // Invoking through the Dispatcher lets callers on other threads, such as the blink
            // error path, close the window.
            this.Dispatcher.Invoke(this.Close);
        }

        #region Overrides and event handlers
        private void RR3IrIOWindowClosing(object sender, CancelEventArgs e)
        {
            // Without this, the pool-thread loop would keep sending after the window closes.
            this.StopRepeatSigOutput();
        }

        private void RR3IrIOWindowDragEnter(object sender, DragEventArgs e)
        {
            // Only a string payload is accepted, as a copy. The Drop handler then parses that
            // string as XML.
            e.Effects = e.Data.GetData(typeof(string)) is String ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void RR3IrIOWindowDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(string))) return;
            var data = e.Data.GetData(typeof(string)) as string;

            try
            {
                var dddo = DragDropDataObject.FromXML(data);
                // If the parsed object is not an IR data object, the existing signal is kept.
                this.irpdo = dddo as IrPacketDragDropDataObject ?? this.irpdo;
                if (this.irpdo?.IRPacket != null)
                {
                    CustomMessageBox.ShowDialog("IR signal: " + this.irpdo.DeviceName + "->" + this.irpdo.IRPacket.Name + " added to " + this.appName + ".", "Added IR Signal", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
                    // The signal is treated as dropped, not learned, only when the dropped object
                    // has a packet.
                    this.learnSig = false;
                }
            }
            catch (Exception) { /* Do nothing. */ }
            // The label is refreshed on every drop, including ignored ones.
            SignalObtained();
        }

        private void PropLvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing Up and Down stops the keyboard from moving the list selection.
            if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        private void PropLvSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.propLvRow = this.propLv.SelectedItem as RRProp;
            if (this.propLvRow == null) return;
            this.propLvRow.DataChanged -= Rr3PropChanged;
            // Removing before adding keeps exactly one subscription, even though SetListView
            // already subscribed every row.
            this.propLvRow.DataChanged += Rr3PropChanged;
        }

        private void Rr3PropChanged(object sender)
        {
            if (!(sender is RRProp item)) return;

            // Stripping every non-letter turns display text into enum member names. For example,
            // "No. of Periods For Mod Freq" becomes "NoofPeriodsForModFreq". The stripped text is
            // also written back to the row.
            var regEx = new Regex("[^a-zA-Z]");
            item.PropCat = regEx.Replace(item.PropCat, "");
            var propCat = (rr3IrIOPropCat)Enum.Parse(typeof(rr3IrIOPropCat), item.PropCat);
            item.Prop = regEx.Replace(item.Prop, "");
            var prop = (rr3IrIOProp)Enum.Parse(typeof(rr3IrIOProp), item.Prop);
            // A fresh properties object is built over the same device for each edit, and both the
            // write and any restore go through it.
            var rr3IrIOProps = new RR3IrIOProperties(this.ObvaRo3);
            
            try
            {
                SetRr3Props(rr3IrIOProps, item, propCat, prop);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Conversion error", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                // If conversion fails, for example "abc" for an integer, the row is rewritten with
                // the value read back from the device.
                ResetListViewValues(rr3IrIOProps, item, propCat, prop);
            }
        }

        /// <summary>
        /// Only the SignalCaptureParameters category is handled; other categories and unlisted
        /// properties are ignored. Convert throws when PropValue cannot become the target type, and
        /// the caller catches that.
        /// </summary>
        private static void SetRr3Props(RR3IrIOProperties rr3IrIOProps, RRProp item, rr3IrIOPropCat propCat, rr3IrIOProp prop)
        {
            switch (propCat)
            {
                case rr3IrIOPropCat.SignalCaptureParameters:
                    switch (prop)
                    {
                        case rr3IrIOProp.EndofSignalTimeout:
                            rr3IrIOProps.EndOfSignalTimeout = Convert.ToDouble(item.PropValue);
                            break;
                        case rr3IrIOProp.LengthDelta:
                            rr3IrIOProps.LengthDelta = Convert.ToInt32(item.PropValue);
                            break;
                        case rr3IrIOProp.MaxNumberofLengths:
                            rr3IrIOProps.MaxLengths = Convert.ToInt32(item.PropValue);
                            break;
                        case rr3IrIOProp.MinimumPauseSize:
                            rr3IrIOProps.MinPauseSize = Convert.ToDouble(item.PropValue);
                            break;
                        case rr3IrIOProp.NoofPeriodsForModFreq:
                            rr3IrIOProps.PeriodsForModFreq = Convert.ToInt32(item.PropValue);
                            break;
                        case rr3IrIOProp.SignalMemorySize:
                            rr3IrIOProps.SignalMemSize = Convert.ToInt32(item.PropValue);
                            break;
                        case rr3IrIOProp.HighSpeedCapture:
                            // A value must convert to a boolean, such as "True" or "false"; other
                            // text throws.
                            rr3IrIOProps.HiSpeedMode = Convert.ToBoolean(item.PropValue);
                            break;
                    }
                    break;
            }
        }

        private static void ResetListViewValues(RR3IrIOProperties rr3IrIOProps, RRProp item, rr3IrIOPropCat propCat, rr3IrIOProp prop)
        {
            switch (propCat)
            {
                case rr3IrIOPropCat.SignalCaptureParameters:
                    switch (prop)
                    {
                        case rr3IrIOProp.EndofSignalTimeout:
                            // F1 keeps one decimal place, so 12.345 is shown as "12.3".
                            item.PropValue = rr3IrIOProps.EndOfSignalTimeout.ToString("F1");
                            break;
                        case rr3IrIOProp.LengthDelta:
                            item.PropValue = rr3IrIOProps.LengthDelta.ToString();
                            break;
                        case rr3IrIOProp.MaxNumberofLengths:
                            item.PropValue = rr3IrIOProps.MaxLengths.ToString();
                            break;
                        case rr3IrIOProp.MinimumPauseSize:
                            item.PropValue = rr3IrIOProps.MinPauseSize.ToString("F1");
                            break;
                        case rr3IrIOProp.NoofPeriodsForModFreq:
                            item.PropValue = rr3IrIOProps.PeriodsForModFreq.ToString();
                            break;
                        case rr3IrIOProp.SignalMemorySize:
                            item.PropValue = rr3IrIOProps.SignalMemSize.ToString();
                            break;
                        case rr3IrIOProp.HighSpeedCapture:
                            item.PropValue = rr3IrIOProps.HiSpeedMode.ToString();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hovering starts the button's named storyboard animation. On leave, the Blink, OutSig and
        /// Repeat buttons pause theirs, leaving it at the current frame.
        /// </summary>
        private void BlinkButtonMouseEnter(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbBlink");
            storyboard.StartAnimation(this, "pulseBlink");
        }

        private void BlinkButtonMouseLeave(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbBlink");
            storyboard.Pause(this);
        }

        private void LearnSigButtonMouseEnter(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbLearnSig");
            storyboard.StartAnimation(this, "bounceLearnSig");
        }

        /// <summary>
        /// Unlike the other buttons, leaving the learn button stops its storyboard instead of
        /// pausing it.
        /// </summary>
        private void LearnSigButtonMouseLeave(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbLearnSig");
            storyboard.Stop(this);
        }

        private void OutSigButtonMouseEnter(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbOutSig");
            storyboard.StartAnimation(this, "pulseOutSig");
        }

        private void OutSigButtonMouseLeave(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbOutSig");
            storyboard.Pause(this);
        }

        private void RepeatButtonMouseEnter(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbRepeat");
            storyboard.StartAnimation(this, "spinRepeat");
        }

        private void RepeatButtonMouseLeave(object sender, MouseEventArgs e)
        {
            var storyboard = (DmStoryboard)this.TryFindResource("sbRepeat");
            storyboard.Pause(this);
        }

        private void RR3IrIOWindowActivated(object sender, EventArgs e)
        {
            // The custom title bar tracks the window's activation state.
            this.WinTitleBar.TitleBarActivated();
        }

        private void RR3IrIOWindowDeactivated(object sender, EventArgs e)
        {
            this.WinTitleBar.TitleBarDeactivated();
        }

        #endregion
    }

    #region IrIOProperties
    /// <summary>
    /// The type converter and attributes give a property grid its categories, ordering and
    /// descriptions. Only Name and Description can be set; each write goes to the location info
    /// object and then raises PropertyChanged.
    /// </summary>
    [TypeConverter(typeof(PropertiesDeluxeTypeConverter))]
    [DefaultProperty("Name")]
    public class RR3Properties
    {
        protected IObvaRo3 Rr3;
        protected ObvaRo3LocationInfo Rr3LocInfo;
        public event Action PropertyChanged;

        [Description("User defined name for the device.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(1)]
        public string Name
        {
            // The value is read live from the location info, so changes made elsewhere show up on
            // the next read.
            get => this.Rr3LocInfo.Name;
            set
            {
                this.Rr3LocInfo.Name = value;
                this.OnPropertyChanged();
            }
        }

        [Description("Device description e.g. 'Rack 3 STB monitor unit'.")]
        [CustomSortedCategory("ID", 1, 2)]
        [PropertyOrder(2)]
        public string Description
        {
            get => this.Rr3LocInfo.Description;
            set
            {
                this.Rr3LocInfo.Description = value;
                this.OnPropertyChanged();
            }
        }

        [DisplayName("Device Type")]
        [Description("The type of device.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(1)]
        public string DeviceType => LocationInfo.IsObvaRo3(this.Rr3LocInfo.RRType) ? this.Rr3LocInfo.ProductName : "Unknown";

        [DisplayName("Serial Number")]
        [Description("The serial number of the IR I/O processor.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(2)]
        public int SerialNumber => this.Rr3LocInfo.SerialNumber;

        [DisplayName("Product Version")]
        [Description("The product version.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(3)]
        public Version ProductVersion => this.Rr3.DeviceInformation.ProductDescriptor.Version;

        [DisplayName("IR Firmware Version")]
        [Description("IR I/O processor firmware version.")]
        [CustomSortedCategory("Device Information", 2, 2)]
        [PropertyOrder(4)]
        public string FirmwareVersion => this.Rr3.FirmwareVersion;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="initRr3LocInfo">The ObvaRo3LocationInfo object to
        /// use during initialisation.</param>
        public RR3Properties(ObvaRo3LocationInfo initRr3LocInfo)
        {
            this.Rr3LocInfo = initRr3LocInfo;
            // The "as" cast leaves Rr3 null when the object from GetObvaRo is not an IObvaRo3.
            this.Rr3 = this.Rr3LocInfo.GetObvaRo() as IObvaRo3;
        }

        protected void OnPropertyChanged()
        {
            // The event carries no arguments, so subscribers must read the properties again to see
            // what changed.
            this.PropertyChanged?.Invoke();
        }
    }
    #endregion
}
