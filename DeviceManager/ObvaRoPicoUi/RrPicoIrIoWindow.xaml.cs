/*
 * Shows a window for one IR device: the constructor connects to it, then fills the title, the
 * button icons and a grouped list of signal-capture settings. The signal to send is held in
 * `irpdo`. It can come from the constructor, from learning through `SignalInputDialog`, or from
 * XML dropped onto the window, and `SignalObtained` refreshes the label after each change. Sending
 * once runs on a thread-pool task. Repeat sending loops on another task until `repeatOn` is
 * cleared, and Blink, Learn, OK and window closing all clear it first. Editing a selected list row
 * converts the row text and writes it to the device, or writes the device's current value back
 * into the row if conversion fails.
 */
#region Using directives

using System;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Drawing;

using FontAwesome.WPF;
using ObvaRo.DragDrop;
using ObvaRo.IR;
using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.Gui.Icons.WPF;
using ObvaRo.Gui;
using ObvaRo.DeviceManager.ObvaRoProperties.Attributes;
using System.Text.RegularExpressions;
using ObvaRo.DeviceManager.TitleBar;
#endregion

namespace ObvaRo.DeviceManager.ObvaRoPicoUi {
	/// <summary>
	/// Interaction logic for RrPicoIrIoWindow.xaml
	/// </summary>
	public partial class RrPicoIrIoWindow : Window {
        readonly string appName;
        /// <summary>
        /// Current signal source; null means nothing to send, so both send buttons show a warning
        /// instead.
        /// </summary>
        internal IrPacketDragDropDataObject irpdo;
        /// <summary>
        /// Loop flag for repeat sending: set true when a repeat task starts, cleared by
        /// `RepeatSigOutput(false)`, and checked by the loop once per cycle.
        /// </summary>
        bool repeatOn;
        private readonly Icon appIcon;
        RRProp propLvRow;
        /// <summary>
        /// Non-null only while `LearnSigButtonClick` shows the learning dialog, so
        /// `LearningSignalDataIn` can mark it as having a signal and close it.
        /// </summary>
        SignalInputDialog dlg;

        /// <summary>
        /// A null device throws `ArgumentNullException`. A failed `Connect` is rethrown as
        /// `ObvaRoPicoException` with the original message first. The setup calls run only after
        /// connecting, because they read the device's location name and build properties from it.
        /// </summary>
        public RrPicoIrIoWindow(string appName, ObvaRoPico obvaRoPico, IrPacketDragDropDataObject irpdo, bool learnedIrSig, Icon icon) {
			InitializeComponent();
            this.appName = appName;
            ObvaRoPico = obvaRoPico ?? throw new ArgumentNullException("obvaRoPico");
            this.irpdo = irpdo;
			LearnSig = learnedIrSig;
			appIcon = icon;
			try {
                ObvaRoPico.Connect();
            } catch (Exception ex) {
                throw new ObvaRoPicoException($"{ex.Message} Unable to connect to ObvaRoPico.");
			}
			SetUiProperties();
			GetButtonIconData();
			SetListView();
			SignalObtained();
        }

        public ObvaRoPico ObvaRoPico { get; }
        public bool LearnSig { get; set; }

        void SetUiProperties() {
            // Sets both the window `Title` and the custom title bar text; for a name " Rack 3 "
            // the result is "Rack 3: IR Input + Output".
            WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = Title = ObvaRoPico.LocationInformation.Name.Trim() + ": IR Input + Output";
			WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = Visibility.Hidden;
        }

		void GetButtonIconData() {
			Sun.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Sun);
			Book.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Book);
			Signal.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Signal);
		}

		void SetListView() {
			// Column headers are collapsed through a container style, so the list shows only rows.
			var style = new Style { TargetType = typeof(GridViewColumnHeader) };
			style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
			propGv.ColumnHeaderContainerStyle = style;

			// Each row's tooltip is a `TextBlock` bound to that row item's `PropDesc`.
			var textBlock = new TextBlock();
			textBlock.SetBinding(TextBlock.TextProperty, new Binding("PropDesc"));
			var itemContainerStyle = new Style { TargetType = typeof(ListViewItem) };
			itemContainerStyle.Setters.Add(new Setter(ToolTipProperty, textBlock));
			propLv.ItemContainerStyle = itemContainerStyle;

			var IrIoItems = new IrIOPropertyItems(new RrPicoIrIoProperties(ObvaRoPico));
			propLv.ItemsSource = IrIoItems;

			// Grouping on the default view groups rows under their `PropCat` text.
			var dataView = (CollectionView)CollectionViewSource.GetDefaultView(propLv.ItemsSource);
			var groupDescription = new PropertyGroupDescription("PropCat");
			dataView.GroupDescriptions.Add(groupDescription);
		}

		/// <summary>
		/// The label changes only when a packet is present, and `LearnSig` picks which text to
		/// show; a null `irpdo` or null packet leaves the previous text unchanged.
		/// </summary>
		protected void SignalObtained() {
			// Check if there is any IR data from locations - asscociation
			if(irpdo == null)
				return;
			// Check if IR data from association
			if (irpdo.IRPacket != null && !LearnSig) {
				// For example, DeviceName "TV" and packet Name "Power" give "Using IR signal: TV
				// -> Power".
				CurrentIrSignalLabel.Text = $"Using IR signal: {irpdo.DeviceName} -> {irpdo.IRPacket.Name}";
				return;
			} else if(irpdo.IRPacket != null && LearnSig) {
				CurrentIrSignalLabel.Text = "Using: Learned IR signal";
				return;
			} else
				return;
					
		}

		void BlinkButtonClick(object sender, RoutedEventArgs e) {
			StopRepeatSigOutput();
			try {
                ObvaRoPico.Blink();
			}
			catch (Exception ex) {
				// On a blink failure the error is shown, and then the whole window closes.
				var messageBox = new ExceptionMessageBox(ex); messageBox.Icon = appIcon;
				messageBox.ShowDialog();
				CloseDlg();
			}
        }

		void LearnSigButtonClick(object sender, RoutedEventArgs e) {
			StopRepeatSigOutput();
			// The handler is subscribed and `dlg` created before capture is requested, so a
			// capture event raised early still finds both.
			ObvaRoPico.LearningSignalIn += LearningSignalDataIn;
			dlg = new SignalInputDialog(this);
            ObvaRoPico.GetModulatedSignal(10000);
			// Blocks until `LearningSignalDataIn` closes the dialog or the user closes it.
			dlg.ShowDialog();
			if (!dlg.HaveSignal) {
                // No capture arrived (user closed, timeout or error), so the pending input on the
                // device is cancelled.
                ObvaRoPico.CancelSignalInput();
			}
            // Unsubscribing and nulling `dlg` stops later device events from touching this dialog;
            // the handler's `dlg?.Close()` tolerates the null.
            ObvaRoPico.LearningSignalIn -= LearningSignalDataIn;
			dlg = null;
			SignalObtained();
		}

        /// <summary>
        /// Can run off the UI thread, so the dialog is closed through `Dispatcher.Invoke`. Every
        /// case ends by closing the dialog, and only `SignalCaptured` sets `HaveSignal`.
        /// </summary>
        public void LearningSignalDataIn(object sender, SignalEventArgs sea) {
			if (sea == null) {
				return;
			}
			switch (sea.Action) {
			case SignalEventAction.SignalCaptured:
                // The new object holds only the packet, with no device name, so `LearnSig` is set
                // and the label shows "Learned IR signal".
                irpdo = new IrPacketDragDropDataObject
                {
                    IRPacket = (IRPacket) sea.ModulatedSignal
                };
                dlg.HaveSignal = true;
				LearnSig = true;
				break;
			case SignalEventAction.Error:
				var messageBox = new ExceptionMessageBox(sea.Exception); messageBox.Icon = appIcon;
				messageBox.ShowDialog();
				break;
			// Nothing is done here, and `HaveSignal` stays false, so `LearnSigButtonClick` cancels
			// the device input afterwards.
			case SignalEventAction.Timeout:
				break;
			default:
				CustomMessageBox.ShowDialog("Wrong type of signal returned from ObvaRo.", "Communication Error");
				break;
			}
			Dispatcher.Invoke(new Action(() => dlg?.Close()));
		}

        void OutSigButtonClick(object sender, RoutedEventArgs e) {
			if(irpdo == null) {
				CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "Warning");
				return;
			}
			// Sending runs on a thread-pool task so the window stays responsive while the device
			// transmits.
			Task.Run(OutputSignal);
        }

        void OutputSignal() {
			try {
                // Only `ModulatedSignal` or `DoubleSignal` packets are sent. A null packet fails
                // both `is` tests and gets the same "Unrecognized" message.
                if (!(irpdo.IRPacket is ModulatedSignal) && !(irpdo.IRPacket is DoubleSignal)) {
                    CustomMessageBox.ShowDialog("Unrecognized type of IR signal.", "Unable to Send Signal");
                    return;
                }
                ObvaRoPico.OutputModulatedSignal(irpdo.IRPacket);
			} catch (Exception ex) {
				// Errors are caught here, so a repeat loop calling this keeps running after a
				// failed send.
				CustomMessageBox.ShowDialog(ex.Message, "Communication Error");
				
			}
        }
		
		
		void RepeatButtonClick(object sender, RoutedEventArgs e) {
			if(irpdo == null) {
				CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "Warning");
				return;
			}
			// Toggles repeat: the first click starts a task that loops, and the next click starts
			// a task that passes false and clears the flag, ending the first loop after its
			// current sleep.
			Task.Run(() => RepeatSigOutput(!repeatOn));
		}

		/// <summary>
		/// With true, this task sends about once per second plus send time until `repeatOn` goes
		/// false. Label updates go through the Dispatcher because this runs on a thread-pool
		/// thread.
		/// </summary>
		void RepeatSigOutput(bool onOff) {
			if(onOff) {
				repeatOn = true;
				Dispatcher.Invoke(new Action(() => RepeatButtonTitleLabel.Content = "Stop Repeat"));
				while(repeatOn) {
					OutputSignal();
					Thread.Sleep(1000);
				}
				return;
			}
			repeatOn = false;
			Dispatcher.Invoke(new Action(() => RepeatButtonTitleLabel.Content = "Start Repeat"));
		}

		/// <summary>
		/// Runs on the UI thread, where `Dispatcher.Invoke` runs the label reset synchronously.
		/// </summary>
		void StopRepeatSigOutput() {
			if(!repeatOn)
				return;     // Do Nothing
			RepeatSigOutput(false);
		}

		void OkButtonClick(object sender, RoutedEventArgs e) {
			StopRepeatSigOutput();
			CloseDlg();
		}

		internal void CloseDlg() {
			// `Dispatcher.Invoke` lets callers on any thread close the window.
			Dispatcher.Invoke(new Action(this.Close));
		}

        void RrPicoIrIoWindowClosing(object sender, CancelEventArgs e) {
            // Clearing the flag here stops a running repeat task from sending after the window is
            // gone.
            StopRepeatSigOutput();
        }

        void RrPicoIrIoWindowDragEnter(object sender, DragEventArgs e) {
            // Copy is allowed only when the dragged data can be read as a string, since `Drop`
            // parses that string as XML.
            e.Effects = e.Data.GetData(typeof(string)) is string ? DragDropEffects.Copy : DragDropEffects.None;
        }
		
        void RrPicoIrIoWindowDrop(object sender, DragEventArgs e) {
            if (!e.Data.GetDataPresent(typeof(string)))
                return;
            var xmlIRData = e.Data.GetData(typeof(string)) as string;
            try {
                var dro = DragDropDataObject.FromXML(xmlIRData);

                // Dropped data that parses to another `DragDropDataObject` type leaves the
                // previous signal in place.
                irpdo = dro as IrPacketDragDropDataObject ?? irpdo;
                if (irpdo?.IRPacket != null) {
                    CustomMessageBox.ShowDialog($"IR signal: {irpdo.DeviceName}->{irpdo.IRPacket.Name} added to {appName}.", "Added IR Signal");
                    // A dropped signal replaces a learned one, so the label switches back to the
                    // device -> signal form.
                    LearnSig = false;
                }
            }
            catch (Exception) {
                // Do Nothing
            }
            // Runs even when parsing failed, and then it just re-shows the current signal.
            SignalObtained();
        }

        /// <summary>
        /// Up/Down are swallowed so the selected row changes only by mouse, which keeps the
        /// `DataChanged` subscription on the clicked row.
        /// </summary>
        void PropLvPreviewKeyDown(object sender, KeyEventArgs e) {
            // Disable Selection with Keyboard
            if(e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        void PropLvSelectionChanged(object sender, SelectionChangedEventArgs e) {
            propLvRow = propLv.SelectedItem as RRProp;
            if (propLvRow == null)
                return;
            // Removing before adding keeps at most one subscription per row, however often that
            // row is reselected.
            propLvRow.DataChanged -= RrPicoPropChanged;
            propLvRow.DataChanged += RrPicoPropChanged;
        }

        void RrPicoPropChanged(object sender) {
            // PropertyChanged InstantSet event handler for all RrPico properties
            var item = propLv.SelectedItem as RRProp;
            if (item == null)
                return;
            // Clean PropCat & Prop string
            var reg = new Regex("[^a-zA-Z]");
            item.PropCat = reg.Replace(item.PropCat, "");
            // `Enum.Parse` throws `ArgumentException` when the text matches no member.
            var propCat = (rrPicoIrIoPropCat)Enum.Parse(typeof(rrPicoIrIoPropCat), item.PropCat);
            item.Prop = reg.Replace(item.Prop, "");
            var prop = (rrPicoIrIoProp)Enum.Parse(typeof(rrPicoIrIoProp), item.Prop, true);
            // A new wrapper over the same device is built for each edit and is used both to set
            // the value and to read it back on failure.
            var rrPicoIrIoProps = new RrPicoIrIoProperties(ObvaRoPico);
            try {
                SetRrPicoProps(rrPicoIrIoProps, item, propCat, prop);
            }
            catch (Exception ex) {
                CustomMessageBox.ShowDialog(ex.Message, "Conversion error");
                // Puts the device's current value back into the row, so the list never shows a
                // value that failed to convert.
                ResetListViewValues(rrPicoIrIoProps, item, propCat, prop);
            }
        }

        // Local use method to simplify event handling method
        static void SetRrPicoProps(RrPicoIrIoProperties rrPicoIrIoProps, RRProp item, rrPicoIrIoPropCat propCat, rrPicoIrIoProp prop) {
            // Only the single capture category is handled. Text such as "12.5" makes
            // `Convert.ToInt32` throw `FormatException`, which `RrPicoPropChanged` catches.
            if (propCat != rrPicoIrIoPropCat.SignalCaptureParameters) { return; }
            switch (prop) {
                case rrPicoIrIoProp.EndOfSignalTimeout:
                    rrPicoIrIoProps.EndOfSignalTimeout = Convert.ToDouble(item.PropValue);
                    break;
                case rrPicoIrIoProp.LengthDelta:
                    rrPicoIrIoProps.LengthDelta = Convert.ToInt32(item.PropValue);
                    break;
                case rrPicoIrIoProp.MaxNumberOfLengths:
                    rrPicoIrIoProps.MaxLengths = Convert.ToInt32(item.PropValue);
                    break;
                case rrPicoIrIoProp.MinimumPauseSize:
                    rrPicoIrIoProps.MinPauseSize = Convert.ToDouble(item.PropValue);
                    break;
                case rrPicoIrIoProp.NoOfPeriodsForModFreq:
                    rrPicoIrIoProps.PeriodsForModFreq = Convert.ToInt32(item.PropValue);
                    break;
                case rrPicoIrIoProp.SignalMemorySize:
                    rrPicoIrIoProps.SignalMemSize = Convert.ToInt32(item.PropValue);
                    break;
            }
        }

        // Local use method to simplify exception handling method
        static void ResetListViewValues(RrPicoIrIoProperties rrPicoIrIoProps, RRProp item, rrPicoIrIoPropCat propCat, rrPicoIrIoProp prop) {
            // Doubles are shown with one decimal, for example 12 becomes "12.0", and integers use
            // their default text.
            if (propCat != rrPicoIrIoPropCat.SignalCaptureParameters) { return; }
            switch (prop) {
                case rrPicoIrIoProp.EndOfSignalTimeout:
                    item.PropValue = rrPicoIrIoProps.EndOfSignalTimeout.ToString("F1");
                    break;
                case rrPicoIrIoProp.LengthDelta:
                    item.PropValue = rrPicoIrIoProps.LengthDelta.ToString();
                    break;
                case rrPicoIrIoProp.MaxNumberOfLengths:
                    item.PropValue = rrPicoIrIoProps.MaxLengths.ToString();
                    break;
                case rrPicoIrIoProp.MinimumPauseSize:
                    item.PropValue = rrPicoIrIoProps.MinPauseSize.ToString("F1");
                    break;
                case rrPicoIrIoProp.NoOfPeriodsForModFreq:
                    item.PropValue = rrPicoIrIoProps.PeriodsForModFreq.ToString();
                    break;
                case rrPicoIrIoProp.SignalMemorySize:
                    item.PropValue = rrPicoIrIoProps.SignalMemSize.ToString();
                    break;
            }
        }

        #region Non-Code-Behind Animation Event Handlers
        /// <summary>
        /// Hovering starts the button's named storyboard and leaving pauses it; the learn button's
        /// leave calls `Stop` instead.
        /// </summary>
        void BlinkButtonMouseEnter(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbBlink")).StartAnimation(this, "pulseBlink"); //Canvas Sun
        }

        void BlinkButtonMouseLeave(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbBlink")).Pause(this);
        }

        void LearnSigButtonMouseEnter(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbLearnSig")).StartAnimation(this, "bounceLearnSig");
        }

        void LearnSigButtonMouseLeave(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbLearnSig")).Stop(this);
        }

        void OutSigButtonMouseEnter(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbOutSig")).StartAnimation(this, "pulseOutSig");
        }

        void OutSigButtonMouseLeave(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbOutSig")).Pause(this);
        }

        void RepeatButtonMouseEnter(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbRepeat")).StartAnimation(this, "spinRepeat"); //Spinner Element
        }

        void RepeatButtonMouseLeave(object sender, MouseEventArgs e) {
            ((DmStoryboard)TryFindResource("sbRepeat")).Pause(this);
        }
        #endregion

        void RrPicoIrIoWindowActivated(object sender, System.EventArgs e) {
			// Forwards activation state to the custom title bar so it can change its look.
			WinTitleBar.TitleBarActivated();
        }

        void RrPicoIrIoWindowDeactivated(object sender, System.EventArgs e) {
			WinTitleBar.TitleBarDeactivated();
        }
    }

 #region Enums

    /// <summary>
    /// Member names must equal the letters-only `PropCat` text of list rows, or `Enum.Parse` fails
    /// for that row.
    /// </summary>
    public enum rrPicoIrIoPropCat {
        SignalCaptureParameters,
    }

    /// <summary>
    /// Names are matched case-insensitively against the letters-only `Prop` text of a row; the
    /// trailing comments give the displayed wording.
    /// </summary>
    public enum rrPicoIrIoProp {
        MaxNumberOfLengths,         //Max Lengths
        SignalMemorySize,           //Sig Mem Size
        NoOfPeriodsForModFreq,      //Period for Mod Freq
        LengthDelta,                //Length Delta
        EndOfSignalTimeout,         //End of Signal Timeout
        MinimumPauseSize,           //Min Pause Size
    }
    #endregion
}
