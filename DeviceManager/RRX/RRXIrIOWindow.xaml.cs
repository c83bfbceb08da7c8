/*
 * A WPF window that drives one connected IR device: the constructor connects, shows a
 * firmware-update button when one is found, and fills a property list grouped by category. The
 * signal to send is held in irpdo, which comes from the constructor argument, a dropped XML object
 * or a learning capture, and LearnSig records whether it was learned; SignalObtained turns both
 * into the label text. Port power changes from the selector are forwarded to the device, and
 * device output events update the selected-outputs label. Sends run on pool threads, so their UI
 * updates go through the Dispatcher. The handlers subscribed in the constructor are removed again
 * when the window closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.DragDrop;
using ObvaRo.Gui;
using ObvaRo.Gui.ObvaRoX;
using ObvaRo.IR;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.DeviceManager.ObvaRoProperties;
using FormsMessageBox = System.Windows.Forms.MessageBox;

namespace ObvaRo.DeviceManager.RRX
{
    /// <summary>
    /// Interaction logic for RRXIrIOWindow.xaml
    /// </summary>
    public partial class RRXIrIOWindow : Window
    {
        /// <summary>
        /// Used in the confirmation text shown after a signal is dropped onto the window.
        /// </summary>
        private readonly string appName;

        /// <summary>
        /// The device this window controls; the constructor rejects null, so it is always set
        /// afterwards.
        /// </summary>
        internal ObvaRo.ObvaRo4.StreamIO.X.ObvaRoX ObvaRoX { get; }
        /// <summary>
        /// The signal to send; while null, the send and repeat buttons only show a warning.
        /// </summary>
        internal IrPacketDragDropDataObject irpdo;
        /// <summary>
        /// True when irpdo holds a captured signal, false when it came from a drag object or a
        /// drop.
        /// </summary>
        internal bool LearnSig;

        /// <summary>
        /// Holds the device location and the currently selected outputs; its text form is shown in
        /// the selected-outputs label.
        /// </summary>
        private readonly IROutput.IROutputGroup irGroup;

        /// <summary>
        /// Icon given to every exception message box this window opens.
        /// </summary>
        private readonly Icon appIcon;

        /// <summary>
        /// Flag for the repeat loop, which checks it before each send, so clearing it ends the loop
        /// after at most one more send and one-second sleep.
        /// </summary>
        private bool repeatOn;

        /// <summary>
        /// Keeps the state of the selected property in the PropListView.
        /// </summary>
        private RRProp propLvRow;

        /// <summary>
        /// The learning dialog; it is only non-null while LearnSigButtonClick is running, which is
        /// the window in which LearningSignalDataIn writes to it.
        /// </summary>
        private SignalInputDialog dlg;

        /// <summary>
        /// InitializeComponent must run first because every later step touches named controls, and
        /// Connect must succeed before SetUiProperties, which reads device information and the
        /// firmware version.
        /// </summary>
        public RRXIrIOWindow(string appName, ObvaRo.ObvaRo4.StreamIO.X.ObvaRoX rrx, IrPacketDragDropDataObject irpdo, bool learnedIrSig, Icon icon)
        {
            this.InitializeComponent();
            this.appName = appName;
            this.ObvaRoX = rrx ?? throw new ArgumentNullException("rrx");
            this.irpdo = irpdo;
            this.LearnSig = learnedIrSig;
            this.appIcon = icon;
            // A connect timeout is rethrown with extra text, so the window is never constructed;
            // other connect exceptions propagate unchanged.
            try
            {
                this.ObvaRoX.Connect();
            }
            catch (ObvaRo4CommTimeoutException ex)
            {
                throw new ObvaRo4CommTimeoutException(ex.Message + " Unable to connect to ObvaRo-X.");
            }
            this.irGroup = new IROutput.IROutputGroup(null, null, rrx.LocationInformation);
            this.SetUiProperties();

            // The selector is subscribed before OnIrOutputsChanged so that, as multicast handlers
            // run in subscription order, its PortState is already updated when OnIrOutputsChanged
            // copies it.
            this.ObvaRoX.IROutputsChanged += this.PowerLevelPS.OnIrOutputsChanged;
            this.ObvaRoX.IROutputsChanged += this.OnIrOutputsChanged;
            this.PowerLevelPS.SingleIrOutputChanged += this.OnSingleIrOutputChanged;
            // A static event keeps a reference to this window until the Closing handler removes
            // the subscription.
            RRXHwFwInfoWindow.StopRepeatSigOutput += this.OnStopRepeatSigOutput;

            this.GetButtonIconData();

            this.SetListView();
            this.SignalObtained();
        }

        private void SetUiProperties()
        {
            this.CheckForFirmwareUpdate();
            this.UpdateWindowTitle();
        }

        /// <summary>
        /// Builds the device description from product descriptor and micro type and asks for an
        /// update newer than the current firmware; Hidden rather than Collapsed keeps the button's
        /// space in the title bar.
        /// </summary>
        private void CheckForFirmwareUpdate()
        {
            DeviceProperties devProps = new DeviceProperties()
            {
                ProductDescriptor = this.ObvaRoX.DeviceInformation.ProductDescriptor,
                MicroType = this.ObvaRoX.DeviceInformation.MicroType
            };
            bool update = FirmwareUpdateSearch.CheckForUpdate(devProps, this.ObvaRoX.FirmwareVersion);
            this.WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = update ? Visibility.Visible : Visibility.Hidden;
        }


        /// <summary>
        /// For a USB device named " Lab 1 " the title becomes "USB ObvaRo-X - Lab 1: IR Input +
        /// Output"; other connection methods drop the prefix.
        /// </summary>
        public void UpdateWindowTitle()
        {
            string commMethod = string.Empty;
            if (this.ObvaRoX.CommMethod == ObvaRoX.CommMethodEnum.USB)
            {
                commMethod = "USB ObvaRo-X - ";
            }
            string title = string.Format(commMethod + "{0}: IR Input + Output", this.ObvaRoX.LocationInformation.Name.Trim());
            this.WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = this.Title = title;
        }

        /// <summary>
        /// Converts stored path markup into geometry for the three button icons.
        /// </summary>
        private void GetButtonIconData()
        {
            this.Sun.Data = Gui.Icons.WPF.WpfIconGeometry.PathMarkupToGeometry(Gui.Icons.WPF.WpfIconGeometry.Sun);
            this.Book.Data = Gui.Icons.WPF.WpfIconGeometry.PathMarkupToGeometry(Gui.Icons.WPF.WpfIconGeometry.Book);
            this.Signal.Data = Gui.Icons.WPF.WpfIconGeometry.PathMarkupToGeometry(Gui.Icons.WPF.WpfIconGeometry.Signal);
        }

        #region Property ListView

        /// <summary>
        /// Hides the column headers by collapsing them, gives every row a tooltip bound to its
        /// PropDesc, and groups the rows by PropCat.
        /// </summary>
        private void SetListView()
        {
            Style gridViewColumnHeaderStyle = new Style { TargetType = typeof(GridViewColumnHeader) };
            gridViewColumnHeaderStyle.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            this.propGv.ColumnHeaderContainerStyle = gridViewColumnHeaderStyle;

            TextBlock tt = new TextBlock();
            tt.SetBinding(TextBlock.TextProperty, new Binding("PropDesc"));

            Style listViewItemStyle = new Style { TargetType = typeof(ListViewItem) };
            listViewItemStyle.Setters.Add(new Setter(ToolTipProperty, tt));
            this.propLv.ItemContainerStyle = listViewItemStyle;

            IrIOPropertyItems pli = new IrIOPropertyItems(new RRXIrIOProperties(this.ObvaRoX));
            this.propLv.ItemsSource = pli;
            // Every row starts with one RrxPropChanged subscription, so edits are applied even
            // before a row is selected.
            foreach (RRProp row in pli) row.DataChanged += this.RrxPropChanged;
            // Grouping is added to the default view of the items source, which is the view the
            // ListView displays.
            System.Windows.Data.CollectionView view = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(this.propLv.ItemsSource);
            System.Windows.Data.PropertyGroupDescription groupDescription = new System.Windows.Data.PropertyGroupDescription("PropCat");
            view.GroupDescriptions.Add(groupDescription);
        }

        #endregion

        /// <summary>
        /// Leaves the label unchanged when there is no signal object or it holds no packet.
        /// </summary>
        protected void SignalObtained()
        {
            if (this.irpdo == null) return;
            if (this.irpdo.IRPacket != null && !this.LearnSig)
            {
                this.CurrentIrSignalLabel.Text = "Using IR signal: " + this.irpdo.DeviceName + " -> " + this.irpdo.IRPacket.Name;
            }
            else if (this.irpdo.IRPacket != null && this.LearnSig)
            {
                this.CurrentIrSignalLabel.Text = "Using: Learned IR signal";
            }
        }

        #region RRX IR output stuff

        /// <summary>
        /// Ignores any other event arguments; a nonzero power level enables the port at that level,
        /// and zero disables it.
        /// </summary>
        private void OnSingleIrOutputChanged(object sender, EventArgs e)
        {
            PowerLevelPortSelector.OpChangedEventArgs args = e as PowerLevelPortSelector.OpChangedEventArgs;
            if (args == null) return;
            if (args.OutputPort.PowerLevel != 0)
                this.ObvaRoX.EnableIROutput(args.OutputPort.PortNumber, args.OutputPort.PowerLevel);
            else this.ObvaRoX.DisableIROutput(args.OutputPort.PortNumber);
        }


        /// <summary>
        /// May be raised off the UI thread, so only the label update is marshalled; the group's
        /// output list is taken from the selector's current port state.
        /// </summary>
        public void OnIrOutputsChanged(object sender, EventArgs e)
        {
            if (!(e is IROutput.IROutputChangedEventArgs)) return;
            this.irGroup.OutputList = this.PowerLevelPS.PortState;

            this.Dispatcher.Invoke(() => SelOutputLabel.Text = "Selected Outputs: " + this.irGroup); // Must invoke back on the GUI thread
        }

        #endregion

        #region GUI events

        /// <summary>
        /// The repeat loop is stopped before the handlers are removed, and removing the static
        /// subscription lets the closed window stop receiving its events.
        /// </summary>
        private void RRXIrIOWindowClosing(object sender, CancelEventArgs e)
        {
            this.OnStopRepeatSigOutput();
            this.ObvaRoX.IROutputsChanged -= this.PowerLevelPS.OnIrOutputsChanged;
            this.ObvaRoX.IROutputsChanged -= this.OnIrOutputsChanged;
            this.PowerLevelPS.SingleIrOutputChanged -= this.OnSingleIrOutputChanged;
            RRXHwFwInfoWindow.StopRepeatSigOutput -= this.OnStopRepeatSigOutput;
        }

        private void DisableSlider()
        {
            this.PowerLevelPS.DisableSlider();
        }

        #region Drag and Drop

        /// <summary>
        /// Only string data is accepted, since drops carry the signal object as XML text.
        /// </summary>
        private void RRXIrIOWindowDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetData(typeof(string)) is string ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Parses the dropped XML; an object that is not an IR packet object leaves the current
        /// irpdo in place.
        /// </summary>
        private void RRXIrIOWindowDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(string))) return;

            string xml = e.Data.GetData(typeof(string)) as string;
            try
            {
                DragDropDataObject dropDdo = DragDropDataObject.FromXML(xml);
                this.irpdo = dropDdo as IrPacketDragDropDataObject ?? this.irpdo;
                if (this.irpdo?.IRPacket != null)
                {
                    CustomMessageBox.ShowDialog("IR signal: " + this.irpdo.DeviceName + "->" + this.irpdo.IRPacket.Name + " added to " + this.appName + ".", "Added IR Signal");
                    this.LearnSig = false;
                }
            }
            catch (Exception) { } // If the drop xml is not a valid object, do nothing.

            this.SignalObtained();
        }

        #endregion

        #region Property ListView

        /// <summary>
        /// Swallows Up and Down so arrow keys do not move the list selection.
        /// </summary>
        private void PropLvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down) e.Handled = true;
        }

        /// <summary>
        /// Removing before adding keeps the row at exactly one RrxPropChanged subscription,
        /// replacing the one from SetListView, so each edit is applied once.
        /// </summary>
        private void PropLvSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.propLvRow = this.propLv.SelectedItem as RRProp;
            if (this.propLvRow == null) return;
            this.propLvRow.DataChanged -= this.RrxPropChanged;
            this.propLvRow.DataChanged += this.RrxPropChanged;
        }

        /// <summary>
        /// Strips every non-letter from the category and property texts to get enum member names; a
        /// label such as "No. of Periods For Mod Freq" becomes NoofPeriodsForModFreq.
        /// </summary>
        private void RrxPropChanged(object sender)
        {
            RRProp item = sender as RRProp;
            if (item == null) return;
            Regex rRegex = new Regex("[^a-zA-Z]");
            rrxIrIOPropCat propCat = (rrxIrIOPropCat)Enum.Parse(typeof(rrxIrIOPropCat), rRegex.Replace(item.PropCat, ""));
            rrxIrIOProp prop = (rrxIrIOProp)Enum.Parse(typeof(rrxIrIOProp), rRegex.Replace(item.Prop, ""));
            // A fresh properties object over the device is created per edit; it is used both to
            // write the value and to read it back on failure.
            RRXIrIOProperties rrxIrIOProps = new RRXIrIOProperties(this.ObvaRoX);
            try
            {
                SetRrxProps(rrxIrIOProps, item, propCat, prop);
            }
            catch (Exception e)
            {
                CustomMessageBox.ShowDialog(e.Message, "Conversion error", icon: CustomMessageBox.Icon.Warning);
                ResetListViewValues(rrxIrIOProps, item, propCat, prop);
            }
        }

        /// <summary>
        /// Only signal capture parameters are writable; other categories and unlisted properties do
        /// nothing. Convert uses the current culture, so "2.5" for an integer field throws a
        /// FormatException that RrxPropChanged catches.
        /// </summary>
        private static void SetRrxProps(RRXIrIOProperties rrxIrIOProps, RRProp item, rrxIrIOPropCat propCat, rrxIrIOProp prop)
        {
            if (propCat != rrxIrIOPropCat.SignalCaptureParameters) return;
            switch (prop)
            {
                case rrxIrIOProp.EndofSignalTimeout:
                    rrxIrIOProps.EndOfSignalTimeout = Convert.ToDouble(item.PropValue);
                    break;
                case rrxIrIOProp.LengthDelta:
                    rrxIrIOProps.LengthDelta = Convert.ToInt32(item.PropValue);
                    break;
                case rrxIrIOProp.MinimumPauseSize:
                    rrxIrIOProps.MinPauseSize = Convert.ToDouble(item.PropValue);
                    break;
                case rrxIrIOProp.NoofPeriodsForModFreq:
                    rrxIrIOProps.PeriodsForModFreq = Convert.ToInt32(item.PropValue);
                    break;
                case rrxIrIOProp.SignalMemorySize:
                    rrxIrIOProps.SignalMemSize = Convert.ToInt32(item.PropValue);
                    break;
            }
        }

        /// <summary>
        /// Restores only the edited row; doubles are shown with one decimal, so 12.345 becomes
        /// "12.3", and integers are shown as they are.
        /// </summary>
        private static void ResetListViewValues(RRXIrIOProperties rrxIrIOProps, RRProp item, rrxIrIOPropCat propCat, rrxIrIOProp prop)
        {
            if (propCat != rrxIrIOPropCat.SignalCaptureParameters) return;
            switch (prop)
            {
                case rrxIrIOProp.EndofSignalTimeout:
                    item.PropValue = rrxIrIOProps.EndOfSignalTimeout.ToString("F1");
                    break;
                case rrxIrIOProp.LengthDelta:
                    item.PropValue = rrxIrIOProps.LengthDelta.ToString();
                    break;
                case rrxIrIOProp.MinimumPauseSize:
                    item.PropValue = rrxIrIOProps.MinPauseSize.ToString("F1");
                    break;
                case rrxIrIOProp.NoofPeriodsForModFreq:
                    item.PropValue = rrxIrIOProps.PeriodsForModFreq.ToString();
                    break;
                case rrxIrIOProp.SignalMemorySize:
                    item.PropValue = rrxIrIOProps.SignalMemSize.ToString();
                    break;
            }
        }

        #endregion

        #endregion

        #region Comm Test Buttons
        /// <summary>
        /// Stops the slider and any repeat, turns all outputs off, then blinks; any failure is
        /// shown and closes this window.
        /// </summary>
        private void BlinkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableSlider();
            this.OnStopRepeatSigOutput();
            try
            {
                this.ObvaRoX.SetAllIROutputsEnabled(false);
                this.ObvaRoX.Blink();
            }
            catch (Exception ex)
            {
                ExceptionMessageBox exceptionMessageBox = new ExceptionMessageBox(ex) { Icon = this.appIcon };
                exceptionMessageBox.ShowDialog();
                this.CloseDlg();
            }
        }

        /// <summary>
        /// The handler is subscribed and the dialog created before the capture request, because the
        /// handler writes to dlg and may fire at once. ShowDialog blocks until the handler or the
        /// user closes the dialog, and input is cancelled when no signal arrived.
        /// </summary>
        private void LearnSigButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableSlider();
            this.OnStopRepeatSigOutput();
            this.ObvaRoX.LearningSignalIn += this.LearningSignalDataIn;
            this.dlg = new SignalInputDialog(this);
            this.ObvaRoX.GetModulatedSignal(0);
            this.dlg.ShowDialog();
            if (!this.dlg.HaveSignal) this.ObvaRoX.CancelSignalInput();
            this.ObvaRoX.LearningSignalIn -= this.LearningSignalDataIn;
            this.dlg = null;
            this.SignalObtained();
        }

        /// <summary>
        /// The new object carries only the packet, with no device name, and LearnSig is set so
        /// SignalObtained shows the learned-signal text. Error and other actions leave HaveSignal
        /// false, so the caller cancels input.
        /// </summary>
        public void LearningSignalDataIn(object sender, EventArgs e)
        {
            SignalEventArgs args = e as SignalEventArgs;
            if (args == null) return;

            switch (args.Action)
            {
                case SignalEventAction.SignalCaptured:
                    this.irpdo = new IrPacketDragDropDataObject
                    {
                        IRPacket = (IRPacket)args.ModulatedSignal
                    };
                    this.dlg.HaveSignal = true;
                    this.LearnSig = true;
                    break;
                case SignalEventAction.Error:
                    ExceptionMessageBox exceptionMessageBox = new ExceptionMessageBox(args.Exception) { Icon = this.appIcon };
                    exceptionMessageBox.ShowDialog();
                    break;
                default:
                    CustomMessageBox.ShowDialog("Wrong type of signal returned from ObvaRo.", "Communication Error", icon: CustomMessageBox.Icon.Warning);
                    break;
            }
            // The null check covers an event that arrives after LearnSigButtonClick has cleared
            // dlg.
            this.Dispatcher.Invoke(() => { this.dlg?.Close(); }); //Dialog was opened on GUI thread so must be closed there!
        }

        #region Control Buttons

        /// <summary>
        /// Turns every output on; unlike Reset and Blink it leaves a running repeat loop going.
        /// </summary>
        private void AllIrOpButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableSlider();
            try
            {
                this.ObvaRoX.SetAllIROutputsEnabled(true);
            }

            catch (Exception ex)
            {
                ExceptionMessageBox exceptionMessageBox = new ExceptionMessageBox(ex) { Icon = this.appIcon };
                exceptionMessageBox.ShowDialog();
                this.CloseDlg();
            }
        }


        /// <summary>
        /// Stops any repeat and turns every output off; failures are shown and close this window.
        /// </summary>
        private void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableSlider();
            this.OnStopRepeatSigOutput();
            try
            {
                this.ObvaRoX.SetAllIROutputsEnabled(false);
            }

            catch (Exception ex)
            {
                ExceptionMessageBox exceptionMessageBox = new ExceptionMessageBox(ex) { Icon = this.appIcon };
                exceptionMessageBox.ShowDialog();
                this.CloseDlg();
            }
        }

        #endregion

        #region Signal Test Buttons

        /// <summary>
        /// A signal object whose packet is null passes this check; OutputSignal then reports it as
        /// unrecognised, because the type test fails on null.
        /// </summary>
        private void OutSigButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.irpdo == null)
            {
                CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "Warning");
                return;
            }
            // Run the send functionality in a separate thread since it's a blocking function
            Task.Run(() => this.OutputSignal());
        }

        /// <summary>
        /// Runs on a pool thread and accepts only modulated or double signals; device-side errors
        /// are shown as plain messages and all other failures as exception boxes.
        /// </summary>
        private void OutputSignal()
        {
            try
            {
                if (!(this.irpdo.IRPacket is ModulatedSignal) && !(this.irpdo.IRPacket is DoubleSignal))
                {
                    CustomMessageBox.ShowDialog("Unrecognized type of IR signal.", "Unable to Send Signal", icon: CustomMessageBox.Icon.Warning);
                    return;
                }

                this.ObvaRoX.OutputModulatedSignal(this.irpdo.IRPacket);
            }
            catch (ObvaRo4SIORemoteException ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Error", icon: CustomMessageBox.Icon.Error);
            }
            catch (Exception ex)
            {
                ExceptionMessageBox exceptionMessageBox = new ExceptionMessageBox(ex) { Icon = this.appIcon };
                exceptionMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// The current flag is read on the UI thread, so a click while repeating passes false and
        /// stops the loop.
        /// </summary>
        private void RepeatButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.irpdo == null)
            {
                CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "Warning");
                return;
            }
            // Run the send functionality in a separate thread since it's a blocking function
            Task.Run(() => this.RepeatSigOutput(!this.repeatOn));
        }

        /// <summary>
        /// With true it blocks its pool thread, sending and sleeping one second until the flag
        /// clears; if a send takes 200 ms, sends start about every 1.2 s. With false it only clears
        /// the flag and resets the button text.
        /// </summary>
        private void RepeatSigOutput(bool onOff)
        {
            if (onOff)
            {
                this.repeatOn = true;
                this.Dispatcher.Invoke(() => this.RepeatButtonTitleLabel.Content = "Stop Repeat");
                while (this.repeatOn)
                {
                    this.OutputSignal();
                    Thread.Sleep(1000);
                }
            }
            else
            {
                this.repeatOn = false;
                this.Dispatcher.Invoke(() => this.RepeatButtonTitleLabel.Content = "Start Repeat");
            }
        }

        /// <summary>
        /// A no-op when not repeating, so callers can invoke it unconditionally.
        /// </summary>
        private void OnStopRepeatSigOutput()
        {
            if (!this.repeatOn) return;
            this.RepeatSigOutput(false);
        }

        #endregion

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            this.OnStopRepeatSigOutput();
            this.CloseDlg();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Closes this window, not the learning dialog, through the Dispatcher so it works from
        /// pool threads; the Closing handler then runs.
        /// </summary>
        internal void CloseDlg()
        {
            this.Dispatcher.Invoke(this.Close);
        }

        #endregion

        #region Button Mouse Anims

        /// <summary>
        /// Each button starts a named animation from its storyboard on mouse enter; on leave, the
        /// blink, reset, send and repeat animations pause, and the learn and all-outputs animations
        /// stop.
        /// </summary>
        private void BlinkButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbBlink")).StartAnimation(this, "pulseBlink");
        }

        private void BlinkButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbBlink")).Pause(this);
        }

        private void LearnSigButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbLearnSig")).StartAnimation(this, "bounceLearnSig");
        }

        private void LearnSigButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbLearnSig")).Stop(this);
        }

        private void AllIrOpButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbAllIrOp")).StartAnimation(this, "bounceAllIrOp");
        }

        private void AllIrOpButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbAllIrOp")).Stop(this);
        }

        private void ResetButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbReset")).StartAnimation(this, "spinReset");
        }

        private void ResetButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbReset")).Pause(this);
        }

        private void OutSigButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbOutSig")).StartAnimation(this, "pulseOutSig");
        }

        private void OutSigButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbOutSig")).Pause(this);
        }

        private void RepeatButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbRepeat")).StartAnimation(this, "spinRepeat");
        }

        private void RepeatButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)this.TryFindResource("sbRepeat")).Pause(this);
        }

        #endregion

        /// <summary>
        /// Forwards window activation to the custom title bar so it can show the matching state.
        /// </summary>
        private void RRXIrIOWindowActivated(object sender, EventArgs e)
        {
            this.WinTitleBar.TitleBarActivated();
        }

        private void RRXIrIOWindowDeactivated(object sender, EventArgs e)
        {
            this.WinTitleBar.TitleBarDeactivated();
        }

    }
}
