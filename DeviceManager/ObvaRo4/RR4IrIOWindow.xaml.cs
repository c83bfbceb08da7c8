/*
 * Lets a user drive the infrared inputs and outputs of one connected device held as ObvaRo4. The
 * constructor connects, offering one reset and retry on timeout for some device types. Unless the
 * device is a non-MKIV type in factory mode, it then builds either a power-level panel (MKIV) or
 * an LED view (other types), wires output-change events both ways between view and device, and
 * fills a grouped property list. Button handlers enable or disable outputs, blink, run an LED
 * flash test or a one-second repeat loop on pool tasks, learn a signal through a modal dialog fed
 * by the LearningSignalIn event, or send the signal held in irpdo. The flags flashPort,
 * flashThreadDone and repeatOn are shared between the UI thread and those tasks; OnStopActions
 * ends both activities before most new actions, and closing removes every handler the constructor
 * attached.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FontAwesome.WPF;
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.DragDrop;
using ObvaRo.FlashLib.Flash;
using ObvaRo.Gui;
using ObvaRo.Gui.Icons.Office;
using ObvaRo.Gui.Icons.WPF;
using ObvaRo.Gui.ObvaRo4;
using ObvaRo.IR;
using ObvaRo.IROutput;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.USB;
using ObvaRo.Util;
using Form = System.Windows.Forms.Form;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    public partial class RR4IrIOWindow
    {

        /// <summary>
        /// Named in the message confirming a dropped signal.
        /// </summary>
        private readonly string appName;
        /// <summary>
        /// Task running FlashLeds; StopFlashThread sets it back to null once the loop has finished,
        /// and an unset task makes StopFlashThread return at once.
        /// </summary>
        private System.Threading.Tasks.Task flashThread;
        /// <summary>
        /// flashPort is the condition FlashLeds polls; StopFlashThread clears it and then waits
        /// until FlashLeds sets flashThreadDone in its finally block.
        /// </summary>
        private bool flashPort, flashThreadDone;
        /// <summary>
        /// Current signal source, replaced by a learned capture or a drop; it must be non-null
        /// before a send or repeat is allowed.
        /// </summary>
        internal ObvaRo.DragDrop.IrPacketDragDropDataObject irpdo;
        /// <summary>
        /// True when irpdo came from learning rather than from the caller or a drop; SignalObtained
        /// uses it to choose the label text.
        /// </summary>
        internal bool LearnSig;
        /// <summary>
        /// Output selection mirrored from the LED view or panel; it is only created when the UI is
        /// built.
        /// </summary>
        private readonly IROutputGroup irGroup;
        /// <summary>
        /// ledTestOn decides whether the test button starts or stops the flash test; repeatOn is
        /// the loop condition of RepeatSigOutput, read on a pool thread.
        /// </summary>
        private bool ledTestOn, repeatOn;
        /// <summary>
        /// Radio button last accepted by RadioButtonCheckedChanged, compared to detect a switch
        /// between LED types.
        /// </summary>
        private RadioButton lastChecked;
        private readonly LocationInfo.ObvaRoType rr4Type;
        /// <summary>
        /// Only one of ledView and powerLevelDP is created: powerLevelDP for MKIV devices, ledView
        /// for other types.
        /// </summary>
        private LEDView ledView;
        private PowerLevelDisplayPanel powerLevelDP;
        private readonly System.Drawing.Icon appIcon;
        /// <summary>
        /// Row last selected in the property list.
        /// </summary>
        private RRProp propLvRow;
        /// <summary>
        /// Learning dialog, set only while LearnSigButtonClick shows it, so LearningSignalDataIn
        /// can flag and close it.
        /// </summary>
        private SignalInputDialog dlg;

        internal IObvaRo4 ObvaRo4 { get; }
        /// <summary>
        /// Raised by OnLedTypeChanged after an LED type switch so the LED view redraws from the
        /// group's enabled outputs.
        /// </summary>
        internal event EventHandler LedTypeChanged;


        /// <summary>
        /// The rr4 null check follows InitializeComponent, so the XAML is loaded even when it
        /// throws. On a connect timeout, MKI, MKII and MKIV types fail at once with an extended
        /// message; other types ask whether to reset and retry once, and throw
        /// RR4NotAvailableException if the user declines. A timeout during the retry is not caught
        /// here.
        /// </summary>
        public RR4IrIOWindow(string appName, IObvaRo4 rr4, IrPacketDragDropDataObject irpdo, bool learnedIrSig, System.Drawing.Icon icon)
        {
            this.InitializeComponent();

            if (rr4 == null)
            {
                throw new System.ArgumentNullException(nameof(rr4));
            }

            
            this.appName = appName;

            this.ObvaRo4 = rr4;
            this.irpdo = irpdo;

            this.LearnSig = learnedIrSig;

            this.appIcon = icon;

            this.rr4Type = this.ObvaRo4.LocationInformation.RRType;

            try
            {
                this.ObvaRo4.Connect();
            }
            catch (ObvaRo4CommTimeoutException timeoutEx)
            {
                if (LocationInfo.IsMKI(this.rr4Type) || LocationInfo.IsMKII(this.rr4Type) || LocationInfo.IsMKIV(this.rr4Type))
                {
                    throw new ObvaRo4CommTimeoutException(timeoutEx.Message + " Unable to connect to irNetBox.");
                }
                if (CustomMessageBox.ShowDialog(timeoutEx.Message + " Do you want to try resetting the IR I/O processor?", "No RR4 Response.", CustomMessageBox.Buttons.YesNo, CustomMessageBox.Icon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    (rr4 as ObvaRo4XPort)?.ResetDevice(false);
                    CustomMessageBox.ShowDialog("IR I/O processor reset. Reattempting connection.", "Information");
                    this.ObvaRo4.Connect();
                }
                else
                {
                    throw new RR4NotAvailableException("irNetBox not available.");
                }
            }

            // UI and event wiring are built for every MKIV device, and for other types only
            // outside factory mode; otherwise the window opens with no LED view, group or property
            // list.
            if (LocationInfo.IsMKIV(this.rr4Type) || !this.ObvaRo4.LocationInformation.IsFactoryMode)
            {
                this.irGroup = new IROutputGroup(null, null, this.ObvaRo4.LocationInformation);
                // Must precede the subscriptions below, because it creates the ledView or
                // powerLevelDP they reference.
                this.SetUiProperties();
                if (LocationInfo.IsMKIV(this.rr4Type))
                {
                    // Device changes update the panel, and the panel's own per-port edits return
                    // through OnSingleIrOutputChanged to the device, so changes flow in both
                    // directions.
                    this.ObvaRo4.IROutputsChanged += this.powerLevelDP.OnIrOutputsChanged;
                    this.powerLevelDP.SingleIrOutputChanged += this.OnSingleIrOutputChanged;
                    // Static events on RR4HwFwInfoWindow; the closing handler removes them.
                    RR4HwFwInfoWindow.DisplayTextChanged += this.PaintPanelDisplay;
                }
                else
                {
                    this.ObvaRo4.IROutputsChanged += this.ledView.OnIrOutputsChanged;
                    this.ledView.SingleIrOutputChanged += this.OnSingleIrOutputChanged;
                    this.LedTypeChanged += this.ledView.OnIrOutputsChanged;
                }
                // Subscribed after the view's handler, so on each device change it is invoked
                // after the view's handler.
                this.ObvaRo4.IROutputsChanged += this.OnIrOutputsChanged;
                RR4HwFwInfoWindow.StopActions += this.OnStopActions;
                this.GetButtonIconData();
                this.SetListView();
                // Shows the label for a signal passed in by the caller, if there is one.
                this.SignalObtained();
            }
        }


        /// <summary>
        /// Picks the output view by device type and places it in grid row 3, spanning two rows. For
        /// non-MKIV types it also turns the text button into the LED test toggle, hides the
        /// clear-text button and removes the fourth grid column, shrinking the window by that
        /// column's width.
        /// </summary>
        private void SetUiProperties()
        {
            this.CheckForFirmwareUpdate();
            this.UpdateWindowTitle();

            InfoImage.ToolTip = (LocationInfo.IsMKIV(rr4Type) || LocationInfo.IsMKIII(rr4Type)) ? 
                "The default power level is 33%." : "The default power level is LOW.";
            System.Windows.Forms.Integration.WindowsFormsHost ledPanel;
            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                ledPanel = this.LoadPowerLevelDisplayPanel();
                // MKIV devices have no LED type choice, so both LED type radio buttons are hidden.
                this.MkIIRadioButton.Visibility = Visibility.Hidden;
                this.MkIIIRadioButton.Visibility = Visibility.Hidden;
            }
            else
            {
                ledPanel = this.LoadLedView();
                if (LocationInfo.IsMKIII(this.rr4Type))
                {
                    MkIIIRadioButton.IsChecked = true;
                }
                else
                {
                    MkIIRadioButton.IsChecked = true;
                    // The trackbar is hidden for MK-I and MK-II types.
                    this.ledView.HideTrackbar();
                }
                this.CommTestGroupBox.SetValue(Grid.ColumnSpanProperty, 2);
                SetTextButtonTitleLabel.Content = "Start LED Test";
                ClearTextButton.Visibility = Visibility.Hidden;
                // The width is reduced before the column is removed, because the subtraction reads
                // ColumnDefinitions[3].
                this.Width = Convert.ToInt32(Window.GetValue(WidthProperty)) - Grid.ColumnDefinitions[3].Width.Value;
                // After the removal the title bar spans the three remaining columns.
                WinTitleBar.SetValue(Grid.ColumnSpanProperty, 3);
                Grid.ColumnDefinitions.RemoveAt(3);
            }
            Grid.Children.Add(ledPanel);
            Grid.SetRow(ledPanel, 3);
            Grid.SetRowSpan(ledPanel, 2);
        }


        /// <summary>
        /// Shows the title bar's firmware update button only when an update is found for this
        /// device's product descriptor, micro type and firmware version; MKIII types also pass the
        /// flash ID taken from the flash info for their location.
        /// </summary>
        private void CheckForFirmwareUpdate()
        {
            ObvaRo.DeviceManager.Structs.DeviceProperties deviceProp = new DeviceProperties
            {
                ProductDescriptor = this.ObvaRo4.DeviceInformation.ProductDescriptor,
                MicroType = this.ObvaRo4.DeviceInformation.MicroType
            };
            bool updateAvailable;
            if (LocationInfo.IsMKIII(this.rr4Type))
            {
                FlashInfo info = ObvaRo.DeviceManager.FirmwareInstall.FirmwareInstallation.GetFlashInfo(this.ObvaRo4.LocationInformation, false);
                updateAvailable = FirmwareInstall.FirmwareUpdateSearch.CheckForUpdate(deviceProp, this.ObvaRo4.FirmwareVersion, info.FlashId);
            }
            else
            {
                updateAvailable = FirmwareInstall.FirmwareUpdateSearch.CheckForUpdate(deviceProp, this.ObvaRo4.FirmwareVersion);
            }

            WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = updateAvailable ? Visibility.Visible : Visibility.Hidden;
        }


        /// <summary>
        /// Sets the window title and the title bar text together, with a prefix for USB
        /// implementations; it is public so other code can refresh it.
        /// </summary>
        public void UpdateWindowTitle()
        {
            var extraTitleText = this.ObvaRo4 is ObvaRo4USBImpl ? "USB IRNetBox - " : string.Empty;
            WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = Title = 
                $"{extraTitleText}{this.ObvaRo4.LocationInformation.Name.Trim()}: IR Input + Output";
        }


        /// <summary>
        /// Converts path markup into geometries for the three button icons.
        /// </summary>
        private void GetButtonIconData()
        {
            this.Sun.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Sun);
            this.Book.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Book);
            this.Signal.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Signal);
        }


        /// <summary>
        /// Binds the property rows for this device type, subscribes Rr4PropChanged to every row,
        /// and groups the default collection view by each row's PropCat so rows appear under
        /// category headers.
        /// </summary>
        private void SetListView()
        {
            IrIOPropertyItems propItems;
            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                propItems = new IrIOPropertyItems(new RR4XSIrIOProperties((IObvaRo4_IV)this.ObvaRo4));
            }
            else
            {
                propItems = new IrIOPropertyItems(new RR4IrIOProperties(this.ObvaRo4));
            }
            this.propLv.ItemsSource = propItems;
            foreach (RRProp row in propItems) row.DataChanged += this.Rr4PropChanged;
            System.Windows.Data.CollectionView cv = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(this.propLv.ItemsSource);
            System.Windows.Data.PropertyGroupDescription groupDescription = new System.Windows.Data.PropertyGroupDescription("PropCat");
            cv.GroupDescriptions.Add(groupDescription);
        }


        /// <summary>
        /// Wraps the Windows Forms panel in a WindowsFormsHost so it can sit in the WPF grid; the
        /// caller adds the host to the grid.
        /// </summary>
        private System.Windows.Forms.Integration.WindowsFormsHost LoadPowerLevelDisplayPanel()
        {
            this.powerLevelDP = new PowerLevelDisplayPanel();
            this.powerLevelDP.tbOpPower.Location = new System.Drawing.Point(278, 5);
            System.Windows.Forms.Integration.WindowsFormsHost ledPanel = new System.Windows.Forms.Integration.WindowsFormsHost
            {
                Child = this.powerLevelDP,
                Margin = new Thickness { Left = 20, Top = 130, Right = 20, Bottom = 80 }
            };

            return ledPanel;
        }


        /// <summary>
        /// Same wrapping for LEDView, which also receives the device type so it starts in the
        /// matching mode.
        /// </summary>
        private System.Windows.Forms.Integration.WindowsFormsHost LoadLedView()
        {
            this.ledView = new LEDView
            {
                tbOpPower = { Location = new System.Drawing.Point(180, 0) },
                RR4Type = this.rr4Type
            };
            System.Windows.Forms.Integration.WindowsFormsHost ledPanel = new System.Windows.Forms.Integration.WindowsFormsHost
            {
                Child = ledView,
                Margin = new Thickness { Left = 75, Top = 150, Right = 120, Bottom = 80 }
            };

            return ledPanel;
        }


        /// <summary>
        /// Applies a single-port edit from the LED view or panel to the device, after stopping any
        /// running test. A power of zero disables the port; otherwise MK-II levels are converted
        /// through OutputPowerToInt, while MK-III and MK-IV events carry a numeric level that is
        /// passed as is. Event args of any other type leave the device unchanged.
        /// </summary>
        private void OnSingleIrOutputChanged(object sender, EventArgs e)
        {
            this.StopCommTest();
            if (e is LEDView.MKIILedOpChangedEventArgs eMKII)
            {
                if (eMKII.OutputPower == 0)
                {
                    this.ObvaRo4.DisableIROutput(eMKII.SelectedPort);
                }
                else
                {
                    this.ObvaRo4.EnableIROutput(eMKII.SelectedPort, OutputListUtil.OutputPowerToInt(eMKII.OutputPower));
                }
            }
            else if (e is LEDView.MKIIILedOpChangedEventArgs eMkiii)
            {
                if (eMkiii.MKIIIOutputPort.PowerLevel != 0)
                {
                    this.ObvaRo4.EnableIROutput(eMkiii.MKIIIOutputPort.PortNumber, eMkiii.MKIIIOutputPort.PowerLevel);
                }
                else
                {
                    this.ObvaRo4.DisableIROutput(eMkiii.MKIIIOutputPort.PortNumber);
                }
            }

            if (e is PowerLevelDisplayPanel.MKIVPanelOpChangedEventArgs eMkiv)
            {
                if (eMkiv.MKIVOutputPort.PowerLevel != 0)
                {
                    this.ObvaRo4.EnableIROutput(eMkiv.MKIVOutputPort.PortNumber, eMkiv.MKIVOutputPort.PowerLevel);
                }
                else
                {
                    this.ObvaRo4.DisableIROutput(eMkiv.MKIVOutputPort.PortNumber);
                }
            }
        }


        /// <summary>
        /// Copies the current view state into irGroup and refreshes the selection label. MKIV uses
        /// the panel's PortState, an LED view in MKIII mode uses Mk3LedState, and MK-I/II LED state
        /// becomes a port-keyed dictionary. The view's own RR4Type is tested, not the device's,
        /// because the radio buttons can switch it.
        /// </summary>
        public void OnIrOutputsChanged(object sender, EventArgs e)
        {
            if (!(e is IROutputChangedEventArgs)) 
            { 
                return; 
            }

            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                this.irGroup.OutputList = this.powerLevelDP.PortState;
			}
			else
			{
				if (LocationInfo.IsMKIII(this.ledView.RR4Type))
				{
					this.irGroup.OutputList = this.ledView.Mk3LedState;
				}
				else
				{
					this.irGroup.MkIIOutputList = ConvertOutputPowerArrayToDictionary(this.ledView.Mk2LedState);
				}
			}

			// The label is only written when already on the UI thread; a call from another thread
			// still updates irGroup but leaves the label as it was.
			if (this.Dispatcher.CheckAccess())
			{
				SelOutputLabel.Text = "Selected Outputs: " + this.irGroup?.ToString();
			}
		}


		/// <summary>
		/// Stops any MKIV text or LED test, then runs FlashLeds as a pool task. flashThreadDone is
		/// cleared before the task starts, so StopFlashThread waits for this run. The catch here
		/// covers only starting the task; the loop handles its own exceptions.
		/// </summary>
		protected internal void StartLedFlash()
        {
            try
            {
                this.StopCommTest();
                this.flashPort = true;
                this.flashThreadDone = false;
                this.flashThread = System.Threading.Tasks.Task.Run(this.FlashLeds);
            } 
            catch(Exception e)
            {
                Form ed = new ExceptionMessageBox(e) { Icon = this.appIcon };
                ed.ShowDialog();
                this.CloseDlg();
            }
        }   


        /// <summary>
        /// Each cycle turns every output off, lights each port in turn at low power, then pauses,
        /// blinks the device and pauses again. flashPort is rechecked before every sleep and device
        /// call, so StopFlashThread's wait ends within one step.
        /// </summary>
        protected void FlashLeds()
        {
            try
            {
                while (this.flashPort)
                {
                    this.ObvaRo4.SetAllIROutputsEnabled(false);
                    for (int port = 1; (port <= this.ObvaRo4.NumIROutputs) && this.flashPort; port++)
                    {
                        this.ObvaRo4.EnableIROutput(port, OutputListUtil.OutputPowerToInt(OutputPower.Low));
                        // Each port stays lit for 30 ms plus its number: port 1 for 31 ms, port 4
                        // for 34 ms.
                        if (this.flashPort) { Thread.Sleep(30 + port); }
                        this.ObvaRo4.DisableIROutput(port);
                    }

                    if (this.flashPort) { Thread.Sleep(650); }
                    if (this.flashPort) { this.ObvaRo4.Blink(); }
                    if (this.flashPort) { Thread.Sleep(500); }
                }
            }
            catch (Exception e)
            {
                Form ed = new ExceptionMessageBox(e) { Icon = this.appIcon };
                ed.ShowDialog();
                this.flashThreadDone = true;   // closing waits for it
                // Runs on a pool thread, so CloseDlg marshals Close to the UI thread.
                this.CloseDlg();
            }
            finally
            {
                // Set on every exit, normal or by exception; this is the flag StopFlashThread
                // polls.
                this.flashThreadDone = true;
            }
        }


        /// <summary>
        /// Returns at once when no test was started. Otherwise clears flashPort, polls
        /// flashThreadDone every 5 ms while blocking the calling thread until the loop ends, then
        /// turns every output off.
        /// </summary>
        protected void StopFlashThread()
        {
            if (this.flashThread == null) 
            { 
                return; 
            }

            try
            {
                this.flashPort = false;
                while (!this.flashThreadDone) 
                { 
                    Thread.Sleep(5); 
                }

                this.flashThread = null;
                this.ObvaRo4.SetAllIROutputsEnabled(false);
            }
            catch (Exception e)
            {
                Form ed = new ExceptionMessageBox(e) {Icon = this.appIcon};
                ed.ShowDialog();
                this.CloseDlg();
            }
        }


        /// <summary>
        /// Dispatcher.Invoke lets background tasks close the window; on the UI thread it runs
        /// directly.
        /// </summary>
        internal void CloseDlg()
        {
            this.Dispatcher.Invoke(this.Close);
        }


        /// <summary>
        /// Running tests and repeats are only stopped while the device is still connected, since
        /// stopping them sends commands to it. Every handler the constructor added is then removed;
        /// ledView is null when the UI was never built.
        /// </summary>
        private void RR4IrIOWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.ObvaRo4.IsConnected())
            {
                this.OnStopActions();
            }

            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                this.ObvaRo4.IROutputsChanged -= this.powerLevelDP.OnIrOutputsChanged;
                this.powerLevelDP.SingleIrOutputChanged -= this.OnSingleIrOutputChanged;
                RR4HwFwInfoWindow.DisplayTextChanged -= this.PaintPanelDisplay;
            }
            else if (this.ledView != null)   // none in factory mode
            {
                this.ObvaRo4.IROutputsChanged -= this.ledView.OnIrOutputsChanged;
                this.ledView.SingleIrOutputChanged -= this.OnSingleIrOutputChanged;
                this.LedTypeChanged -= this.ledView.OnIrOutputsChanged;
            }
            this.ObvaRo4.IROutputsChanged -= this.OnIrOutputsChanged;
            RR4HwFwInfoWindow.StopActions -= this.OnStopActions;
        }
      

        /// <summary>
        /// True when the device reports at least one enabled output with a power level above zero;
        /// an empty list yields false.
        /// </summary>
        private bool OutputSelCheck()
        {
            return ObvaRo4.EnabledIROutputs.Any(op => op.PowerLevel > 0);
        }


        /// <summary>
        /// Goes to whichever view exists for this device type.
        /// </summary>
        private void DisableTrackbar()
        {
            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                this.powerLevelDP.DisableTrackbar();
            }
            else
            {
                this.ledView.DisableTrackbar();
            }
        }


        /// <summary>
        /// Stops running actions and turns every output off before blinking. The blink runs as a
        /// pool task, so its exceptions are not caught by this handler's catch.
        /// </summary>
        private void BlinkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableTrackbar();
            this.OnStopActions();

            try
            {
                this.ObvaRo4.SetAllIROutputsEnabled(false);
                
                System.Threading.Tasks.Task.Run(() => { this.ObvaRo4.Blink(); });
            }
            catch(Exception ex)
            {
                Form ed = new ExceptionMessageBox(ex) {Icon = appIcon};
                ed.ShowDialog();
                CloseDlg();
            }
        }


        /// <summary>
        /// On MKIV devices it opens the text popup with an empty box; on other types the button is
        /// the LED test toggle set up in SetUiProperties and flips ledTestOn.
        /// </summary>
        private void SetTextButtonClick(object sender, RoutedEventArgs e)
        {
            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                DisplayTextBox.Text = string.Empty;
                DisplayPopup.IsOpen = true;
                DisplayTextBox.Focus();
            }
            else
            {
                this.LedTest(!ledTestOn);
            }
        }


        private void DisplayPopupButtonClick(object sender, RoutedEventArgs e)
        {
            this.SetDisplayText(DisplayTextBox.Text);
            DisplayPopup.IsOpen = false;
        }


        /// <summary>
        /// Turns outputs off, sends the text to the device through the MKIV interface, and shows
        /// the same text on the panel.
        /// </summary>
        private void SetDisplayText(string text)
        {
            DisableTrackbar();
            OnStopActions();
				
            try
            {
                ObvaRo4.SetAllIROutputsEnabled(false);
            }
            catch (Exception e)
            {
                Form ed = new ExceptionMessageBox(e) {Icon = appIcon};
                ed.ShowDialog();
                CloseDlg();
            }

            ((IObvaRo4_IV) ObvaRo4).DisplayText(text);
            PaintPanelDisplay(text);
        }


        /// <summary>
        /// Sets the panel's text and invalidates it so it repaints; null clears it. It also handles
        /// DisplayTextChanged from RR4HwFwInfoWindow.
        /// </summary>
        private void PaintPanelDisplay(string displayText)
        {
            this.powerLevelDP.PanelDisplay.DisplayText = displayText;
            this.powerLevelDP.Invalidate();
        }


        /// <summary>
        /// Stops any repeat, turns outputs off, then starts or stops the flash loop and updates
        /// ledTestOn and the button caption. Only non-MKIV types reach it.
        /// </summary>
        private void LedTest(bool onOff)
        {
            DisableTrackbar();
            StopRepeatSigOutput();

            try
            {
                ObvaRo4.SetAllIROutputsEnabled(false);
                if (onOff)
                {
                    StartLedFlash();
                    ledTestOn = true;
                    SetTextButtonTitleLabel.Content = "Stop LED Test";
                }
                else
                {
                    StopFlashThread();
                    ledTestOn = false;
                    SetTextButtonTitleLabel.Content = "Start LED Test";
                }
            }
            catch(Exception e)
            {
                Form ed = new ExceptionMessageBox(e) {Icon = appIcon};
                ed.ShowDialog();
                CloseDlg();
            }
        }


        /// <summary>
        /// For MKIV devices the test is the display text, so it is cleared, which always sends a
        /// clear command to the device; other types stop the LED flash only if it is running.
        /// </summary>
        private void StopCommTest()
        {
            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                this.ClearText();
            }
            else
            {
                if (this.ledTestOn)
                {
                    this.LedTest(false);
                }
            }
        }


        private void ClearTextButtonClick(object sender, RoutedEventArgs e)
        {
            ClearText();
        }


        /// <summary>
        /// Clears the panel first, then the device's display text.
        /// </summary>
        private void ClearText()
        {
            PaintPanelDisplay(null);
            ((IObvaRo4_IV) ObvaRo4).ClearDisplayText();
        }


        /// <summary>
        /// Subscribes LearningSignalDataIn before requesting a modulated signal, so an early
        /// capture is not missed, then blocks in ShowDialog until the handler or the user closes
        /// the dialog. If no signal arrived, input is cancelled on the device. The handler is then
        /// removed, dlg cleared, the MKIV waiting text cleared, and the label refreshed.
        /// </summary>
        private void LearnSigButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableTrackbar();
            this.OnStopActions();

            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                // Sent from a pool task so the dialog can open without waiting on the device.
                System.Threading.Tasks.Task.Run(() => { SetDisplayText("Waiting for IR" + new string(' ', 2) + "signal input..."); });
            }

            ObvaRo4.LearningSignalIn += LearningSignalDataIn;
            dlg = new SignalInputDialog(this);

            ObvaRo4.GetModulatedSignal(0);
            dlg.ShowDialog();

            if (!dlg.HaveSignal)
            {
                ObvaRo4.CancelSignalInput();
            }

            ObvaRo4.LearningSignalIn -= LearningSignalDataIn;
            dlg = null;

            if (LocationInfo.IsMKIV(this.rr4Type))
            {
                System.Threading.Tasks.Task.Run(ClearText);
            }

            SignalObtained();
        }


        /// <summary>
        /// Handles the device's learning events. A capture replaces irpdo with a new data object
        /// holding the packet, flags the dialog and marks the signal as learned; an error shows its
        /// exception; any other action shows a communication error. For every SignalEventArgs the
        /// dialog is then closed through the Dispatcher, which ends ShowDialog in
        /// LearnSigButtonClick; other event args are ignored.
        /// </summary>
        public void LearningSignalDataIn(object sender, System.EventArgs e)
        {
            if (!(e is SignalEventArgs se))
            {
                return;
            }

            switch (se.Action)
            {
                case SignalEventAction.SignalCaptured:
                    irpdo = new IrPacketDragDropDataObject {IRPacket = (IRPacket) se.ModulatedSignal};
                    // Set before the dialog closes, so LearnSigButtonClick skips
                    // CancelSignalInput.
                    dlg.HaveSignal = true;
                    LearnSig = true;
                    break;

                case SignalEventAction.Error:
                    Form ed = new ExceptionMessageBox(se.Exception) {Icon = appIcon};
                    ed.ShowDialog();
                    break;

                default:
                    CustomMessageBox.ShowDialog("Wrong type of signal returned from ObvaRo.", "Communication Error",
                        CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                    break;
            }

            Dispatcher.Invoke(() =>
            {
                // Null-conditional because LearnSigButtonClick clears dlg once the dialog returns.
                dlg?.Close();
            });
        }


        /// <summary>
        /// Updates the label from irpdo: device and packet name for a supplied or dropped signal,
        /// fixed text for a learned one. A null irpdo or packet leaves the label unchanged.
        /// </summary>
        protected void SignalObtained()
        {
            if (this.irpdo == null)
            {
                return;
            }

            if (this.irpdo.IRPacket != null && !LearnSig)
            {
                CurrentIrSignalLabel.Text = "Using IR signal: " + irpdo.DeviceName + " -> " + irpdo.IRPacket.Name;
            }
            else if (this.irpdo.IRPacket != null && LearnSig)
            {
                CurrentIrSignalLabel.Text = "Using: Learned IR signal";
            }
        }


        /// <summary>
        /// Enables every output; unlike reset, it stops only the test and leaves a running repeat
        /// going.
        /// </summary>
        private void AllIrOpButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableTrackbar();
            this.StopCommTest();
            try
            {
                this.ObvaRo4.SetAllIROutputsEnabled(true);
            }
            catch (Exception ex)
            {
                Form ed = new ExceptionMessageBox(ex) {Icon = this.appIcon};
                ed.ShowDialog();
                this.CloseDlg();
            }
        }


        /// <summary>
        /// Stops the test and any repeat, then turns every output off.
        /// </summary>
        private void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            this.DisableTrackbar();
            this.OnStopActions();
            try
            {
                this.ObvaRo4.SetAllIROutputsEnabled(false);
            }
            catch (Exception ex)
            {
                Form ed = new ExceptionMessageBox(ex) {Icon = this.appIcon};
                ed.ShowDialog();
                this.CloseDlg();
            }
        }


        /// <summary>
        /// Requires a signal and at least one powered output, then sends the signal once on a pool
        /// task.
        /// </summary>
        private void OutSigButtonClick(object sender, RoutedEventArgs e)
        {
            StopCommTest();
            if (irpdo == null)
            {
                CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "No recognised signal");
                return;
            }

            if (!OutputSelCheck())
            {
                CustomMessageBox.ShowDialog("Please select a port first.", "No port selected");
                return;
            }

            System.Threading.Tasks.Task.Run(OutputSignal);
        }


        /// <summary>
        /// Only ModulatedSignal and DoubleSignal packets are sent; other packet types show a
        /// message. Remote errors from the device are shown as a warning and any other exception in
        /// the full exception box. Nothing is rethrown, so the repeat loop keeps going after a
        /// failure.
        /// </summary>
        private void OutputSignal()
        {
            try
            {
                if (!(irpdo.IRPacket is ModulatedSignal) && !(irpdo.IRPacket is DoubleSignal))
                {
                    CustomMessageBox.ShowDialog("Unrecognized type of IR signal.", "Unable to Send Signal",
                        CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                    return;
                }
                ObvaRo4.OutputModulatedSignal(irpdo.IRPacket);
            }
            catch (ObvaRo4SIORemoteException ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Error", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (Exception ex)
            {
                Form ed = new ExceptionMessageBox(ex) {Icon = appIcon};
                ed.ShowDialog();
            }
        }


        /// <summary>
        /// Toggles repeating: starting runs RepeatSigOutput(true) as a long-lived pool task, while
        /// stopping runs it with false, which only clears repeatOn.
        /// </summary>
        private void RepeatButtonClick(object sender, RoutedEventArgs e)
        {
            StopCommTest();
            if (irpdo == null)
            {
                CustomMessageBox.ShowDialog("Please capture/learn a signal first.", "No recognised signal");
                return;
            }

            if (!OutputSelCheck())
            {
                CustomMessageBox.ShowDialog("Please select a port first.", "No port selected");
                return;
            }

            System.Threading.Tasks.Task.Run(() => RepeatSigOutput(!repeatOn));
        }


        /// <summary>
        /// With true, it sends the signal and waits 1000 ms for as long as repeatOn holds; the
        /// caption changes through Dispatcher.Invoke because this runs off the UI thread. With
        /// false it clears the flag and resets the caption, and the loop exits at its next check,
        /// after finishing the current send and wait.
        /// </summary>
        private void RepeatSigOutput(bool onOff)
        {
            if (onOff)
            {
                repeatOn = true;
                Dispatcher.Invoke(() => RepeatButtonTitleLabel.Content = "Stop Repeat");
                while (repeatOn)
                {
                    OutputSignal();
                    Thread.Sleep(1000);
                }
            }
            else
            {
                repeatOn = false;
                Dispatcher.Invoke(() => RepeatButtonTitleLabel.Content = "Start Repeat");
            }
        }


        /// <summary>
        /// Does nothing when no repeat is running.
        /// </summary>
        private void StopRepeatSigOutput()
        {
            if (!repeatOn) return;
            RepeatSigOutput(false);
        }


        /// <summary>
        /// Stops the test and any repeat; it is called before most actions, on OK, on closing and
        /// on RR4HwFwInfoWindow.StopActions.
        /// </summary>
        private void OnStopActions()
        {
            StopCommTest();
            StopRepeatSigOutput();
        }


        /// <summary>
        /// Accepts a copy only when the payload is a string.
        /// </summary>
        private void RR4IrIOWindowDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetData(typeof(string)) is string ? DragDropEffects.Copy : DragDropEffects.None;
        }

        
        /// <summary>
        /// Parses the dropped string as XML into a drag-drop data object; an IR packet object
        /// replaces irpdo, any other object keeps the current one. When the resulting irpdo has a
        /// packet, a confirmation is shown and LearnSig is cleared. Parse failures are swallowed,
        /// and the label is refreshed in every case.
        /// </summary>
        private void RR4IrIOWindowDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(string))) 
            { 
                return; 
            }

            var data = e.Data.GetData(typeof(string)) as string;
            try
            {
                var ddo = ObvaRo.DragDrop.DragDropDataObject.FromXML(data);
                irpdo = ddo as ObvaRo.DragDrop.IrPacketDragDropDataObject ?? irpdo;
                if (irpdo?.IRPacket != null)
                {
                    CustomMessageBox.ShowDialog(
                        "IR signal: " + irpdo.DeviceName + "->" + irpdo.IRPacket.Name + " added to " + appName + ".",
                        "Added IR Signal");
                    LearnSig = false;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            SignalObtained();
        }


        private void OkButtonClick(Object sender, RoutedEventArgs e)
        {
            this.OnStopActions();
            this.CloseDlg();
        }


        /// <summary>
        /// Up and Down are marked handled, so the arrow keys do not move the list selection.
        /// </summary>
        private void PropLvPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == Key.Up) || (e.Key == Key.Down))
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Removing the handler before adding it keeps a single subscription on the selected row,
        /// even though SetListView has already subscribed every row.
        /// </summary>
        private void PropLvSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            propLvRow = propLv.SelectedItem as RRProp;
            if (propLvRow == null) return;
            propLvRow.DataChanged -= Rr4PropChanged;
            propLvRow.DataChanged += Rr4PropChanged;
        }


        /// <summary>
        /// Turns the row's category and name text into enum values by stripping every non-letter,
        /// so a row named "Max Number of Lengths" maps to MaxNumberofLengths. Enum.Parse throws on
        /// a name with no match, and this happens outside the try, so that exception leaves this
        /// handler. A failed write shows an error and restores the row from the device.
        /// </summary>
        private void Rr4PropChanged(object sender)
        {
            if (!(sender is RRProp item))
            {
                return;
            }

            var nonLetters = new Regex("[^a-zA-Z]"); // Removal of "(ms)" or "(Hz)" etc from prop category bar.
            var propCat = (rr4IrIOPropCat) Enum.Parse(typeof(rr4IrIOPropCat), nonLetters.Replace(item.PropCat, ""));
            var prop = (rr4IrIOProp) Enum.Parse(typeof(rr4IrIOProp), nonLetters.Replace(item.Prop, ""));

            try
            {
                this.SetRr4Props(item, propCat, prop);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Conversion error", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                ResetListViewValues(item, propCat, prop);
            }
        }


        /// <summary>
        /// Writes one edited value to the device through a properties wrapper created for this
        /// call. Capture parameters convert the text to double or int, and Convert throws on bad
        /// text, which Rr4PropChanged catches. For display configuration only IRDisplayMode is
        /// written, parsed by enum name; any other combination does nothing.
        /// </summary>
        private void SetRr4Props(RRProp item, rr4IrIOPropCat propCat, rr4IrIOProp prop)
        {
            switch (propCat)
            {
                case rr4IrIOPropCat.SignalCaptureParameters:
                    var rr4IrIoProps = new RR4IrIOProperties(this.ObvaRo4);
                    switch (prop)
                    {
                        case rr4IrIOProp.EndofSignalTimeout:
                            rr4IrIoProps.EndOfSignalTimeout = Convert.ToDouble(item.PropValue);
                            break;
                        case rr4IrIOProp.LengthDelta:
                            rr4IrIoProps.LengthDelta = Convert.ToInt32(item.PropValue);
                            break;
                        case rr4IrIOProp.MaxNumberofLengths:
                            rr4IrIoProps.MaxLengths = Convert.ToInt32(item.PropValue);
                            break;
                        case rr4IrIOProp.MinimumPauseSize:
                            rr4IrIoProps.MinPauseSize = Convert.ToDouble(item.PropValue);
                            break;
                        case rr4IrIOProp.NoofPeriodsForModFreq:
                            rr4IrIoProps.PeriodsForModFreq = Convert.ToInt32(item.PropValue);
                            break;
                        case rr4IrIOProp.SignalMemorySize:
                            rr4IrIoProps.SignalMemSize = Convert.ToInt32(item.PropValue);
                            break;
                    }
                    break;
                case rr4IrIOPropCat.DisplayConfiguration:
					if (prop == rr4IrIOProp.IRDisplayMode)
					{
						var xsIrIoProps = new RR4XSIrIOProperties((IObvaRo4_IV)this.ObvaRo4);
						xsIrIoProps.DisplayMode = (RR4XSIrIOProperties.IrDisplayMode)Enum.Parse(typeof(RR4XSIrIOProperties.IrDisplayMode), 
							Convert.ToString(item.PropValue));
					}
                    break;
            }
        }


        /// <summary>
        /// Reads the current value back from the device into the row, formatting doubles to one
        /// decimal place, so 12.34 shows as "12.3". Only capture parameters are restored; after a
        /// failed display mode edit the row keeps the user's text.
        /// </summary>
        private void ResetListViewValues(RRProp item, rr4IrIOPropCat propCat, rr4IrIOProp prop)
        {
            if (propCat != rr4IrIOPropCat.SignalCaptureParameters) { return; }
            var rr4IrIoProps = new RR4IrIOProperties(this.ObvaRo4);

            switch (prop)
            {
                case rr4IrIOProp.EndofSignalTimeout:
                    item.PropValue = rr4IrIoProps.EndOfSignalTimeout.ToString("F1");
                    break;
                case rr4IrIOProp.LengthDelta:
                    item.PropValue = rr4IrIoProps.LengthDelta.ToString();
                    break;
                case rr4IrIOProp.MaxNumberofLengths:
                    item.PropValue = rr4IrIoProps.MaxLengths.ToString();
                    break;
                case rr4IrIOProp.MinimumPauseSize:
                    item.PropValue = rr4IrIoProps.MinPauseSize.ToString("F1");
                    break;
                case rr4IrIOProp.NoofPeriodsForModFreq:
                    item.PropValue = rr4IrIoProps.PeriodsForModFreq.ToString();
                    break;
                case rr4IrIOProp.SignalMemorySize:
                    item.PropValue = rr4IrIoProps.SignalMemSize.ToString();
                    break;
            }
        }


        /// <summary>
        /// Acts only on the button that became checked. The MK-II or MK-III helper converts the LED
        /// state, and a true result means the switch was refused or redirected, so nothing else
        /// happens. Otherwise the button is remembered, the LED view is told to redraw, and the
        /// label is refreshed.
        /// </summary>
        private void RadioButtonCheckedChanged(object sender, EventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb == null) 
                return;
            if (rb.IsChecked == false) 
                return;
            if (MkIIRadioButton.IsChecked == true)
            {
                if (MkIIRadioButtonChecked()) return;
            }
            else
            {
                if (MkIIIRadioButton.IsChecked == true)
                {
                    if (MkIIIRadioButtonChecked()) return;
                }
            }

            lastChecked = rb;
            OnLedTypeChanged();
            SelOutputLabel.Text = "Selected Outputs: " + irGroup?.ToString();
        }


        /// <summary>
        /// Passes the group's enabled outputs in an IROutputChangedEventArgs; does nothing when
        /// there are no subscribers.
        /// </summary>
        protected void OnLedTypeChanged()
        {
            if (LedTypeChanged == null) { return; }
            IROutputChangedEventArgs e = new IROutputChangedEventArgs(this.irGroup.GetEnabledOutputs());
            LedTypeChanged(this, e);
        }


        /// <summary>
        /// When switching from MK-III with any powered output, asks for confirmation because levels
        /// 0 to 100 are rounded to LOW, MEDIUM or HIGH; declining rechecks MK-III and returns true.
        /// Otherwise the MK-III state becomes an array of NumIROutputs MK-II powers, is stored in
        /// the group keyed by port, and is pushed back to the view with the trackbar hidden. The
        /// view then gets the MK-II type for MKII and MKIII devices, or MK-I for MKI devices.
        /// </summary>
        private bool MkIIRadioButtonChecked()
        {
            if (Equals(lastChecked, MkIIIRadioButton))
            {
                if (OutputSelCheck() && CustomMessageBox.ShowDialog("There will be some loss of resolution here as "
                                                                    + "MK-III output levels (0 to 100) are converted to the nearest MK-II levels "
                                                                    + "(LOW, MEDIUM or HIGH). Do you want to continue?",
                        "Change in Output Levels", CustomMessageBox.Buttons.YesNo, CustomMessageBox.Icon.Error)
                    == System.Windows.Forms.DialogResult.No)
                {
                    lastChecked.IsChecked = true;
                    return true;
                }

                var powerLevels = ObvaRo.ObvaRo4.OutputListUtil.OutputListToOutputPowerArray(this.ledView.Mk3LedState, this.ObvaRo4.NumIROutputs);
                this.irGroup.MkIIOutputList = ConvertOutputPowerArrayToDictionary(powerLevels);
                
                // Cleared so that only the MK-II list describes the selection.
                this.irGroup.OutputList = null;
                if (this.irGroup.MkIIOutputList == null)
                {
                    throw new System.Exception("The LEDView has been set for a MK-I or II irNetBox but no data for this type has been passed.");
                }

                ObvaRo.ObvaRo4.OutputPower[] mk2LedState = new ObvaRo.ObvaRo4.OutputPower[this.irGroup.MkIIOutputList.Count];
                // A SortedDictionary yields its values in ascending key order, so array index i
                // holds port i+1.
                this.irGroup.MkIIOutputList.Values.CopyTo(mk2LedState, 0);
                this.ledView.Mk2LedState = mk2LedState;
                this.ledView.HideTrackbar();
            }

            if (LocationInfo.IsMKII(this.rr4Type) || LocationInfo.IsMKIII(this.rr4Type))
            {
                this.ledView.RR4Type = LocationInfo.ObvaRoType.IrNetBoxMkII;
            }
            else if (LocationInfo.IsMKI(this.rr4Type))
            {
                this.ledView.RR4Type = LocationInfo.ObvaRoType.IrNetBoxMkI;
            }
            return false;
        }


        /// <summary>
        /// Keys are 1-based port numbers: an array [p0, p1, p2] becomes {1: p0, 2: p1, 3: p2}. An
        /// empty array gives an empty dictionary.
        /// </summary>
        private static System.Collections.Generic.SortedDictionary<int, ObvaRo.ObvaRo4.OutputPower> 
            ConvertOutputPowerArrayToDictionary(ObvaRo.ObvaRo4.OutputPower[] outputPower)
        {
			System.Collections.Generic.SortedDictionary<int, ObvaRo.ObvaRo4.OutputPower> sd = new System.Collections.Generic.SortedDictionary<int, ObvaRo.ObvaRo4.OutputPower>();
			for (int i = 0; i < outputPower.Length; i++)
			{
				sd.Add(i + 1, outputPower[i]);
			}
			return sd;
        }


        /// <summary>
        /// MK-III levels are only allowed on MKIII devices; for any other type a message is shown,
        /// MK-II is checked again and true is returned. A switch from MK-II converts the MK-II
        /// array to an output list, clears the MK-II list and shows the trackbar. The view then
        /// gets the MK-III type.
        /// </summary>
        private bool MkIIIRadioButtonChecked()
        {
            if (!LocationInfo.IsMKIII(this.rr4Type))
            {
                CustomMessageBox.ShowDialog("Only MK-I/II output can be set for a MK-I or II irNetBox.", "Information");
                MkIIRadioButton.IsChecked = true;
                return true;
            }
            if (Equals(lastChecked, MkIIRadioButton))
            {
                this.irGroup.OutputList = ObvaRo.ObvaRo4.OutputListUtil.OutputPowerArrayToOutputList(this.ledView.Mk2LedState);
                this.irGroup.MkIIOutputList = null;
				if (this.irGroup.OutputList == null)
				{
					throw new System.Exception("The LEDView has been set for a MK-III irNetBox but no data for this type has been passed.");
				}
                this.ledView.Mk3LedState = this.irGroup.OutputList;					
                this.ledView.ShowTrackbar();
            }
            this.ledView.RR4Type = LocationInfo.ObvaRoType.IrNetBoxMkIII;
            return false;
        }


        /// <summary>
        /// Mouse enter starts the button's named storyboard animation and mouse leave pauses it, so
        /// it resumes where it left off; the learn and all-outputs buttons stop theirs instead.
        /// </summary>
        private void BlinkButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbBlink");
            storyBd.StartAnimation(this, "pulseBlink");
        }


        private void BlinkButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbBlink");
            storyBd.Pause(this);
        }

        private void SetTextButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbSetText");
            storyBd.StartAnimation(this, "pulseSetText");
        }


        private void SetTextButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbSetText");
            storyBd.Pause(this);
        }
        private void ClearTextButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbClearText");
            storyBd.StartAnimation(this, "pulseClearText");
        }


        private void ClearTextButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbClearText");
            storyBd.Pause(this);
        }


        private void LearnSigButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbLearnSig");
            storyBd.StartAnimation(this, "bounceLearnSig");
        }


        private void LearnSigButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbLearnSig");
            storyBd.Stop(this);
        }


        private void AllIrOpButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbAllIrOp");
            storyBd.StartAnimation(this, "bounceAllIrOp");
        }


        private void AllIrOpButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbAllIrOp");
            storyBd.Stop(this);
        }


        private void ResetButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbReset");
            storyBd.StartAnimation(this, "spinReset");
        }


        private void ResetButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbReset");
            storyBd.Pause(this);
        }


        private void OutSigButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbOutSig");
            storyBd.StartAnimation(this, "pulseOutSig");
        }


        private void OutSigButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbOutSig");
            storyBd.Pause(this);
        }


        private void RepeatButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbRepeat");
            storyBd.StartAnimation(this, "spinRepeat");
        }


        private void RepeatButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var storyBd = (DmStoryboard) TryFindResource("sbRepeat");
            storyBd.Pause(this);
        }


        /// <summary>
        /// Return applies the text and closes the popup, the same as the popup's button.
        /// </summary>
        private void DisplayTextBoxOnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            SetDisplayText(DisplayTextBox.Text);
            DisplayPopup.IsOpen = false;
        }


        /// <summary>
        /// Title bar styling follows the window's activation state.
        /// </summary>
        private void RR4IrIOWindowActivated(object sender, EventArgs e)
        {
            this.WinTitleBar.TitleBarActivated();
        }


        private void RR4IrIOWindowDeactivated(object sender, EventArgs e)
        {
            this.WinTitleBar.TitleBarDeactivated();
        }
    }
}
