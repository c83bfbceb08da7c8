/*
 * Drives a hardware/firmware information window for one connected device: the constructor connects
 * (offering a processor reset on timeout), then adapts the layout, checks for firmware updates and
 * fills a grouped property list whose behaviour depends on the device generation (MKI–MKIV) and on
 * factory mode. Editing a row raises DataChanged, which Rr4PropChanged turns into enum values and
 * writes to either the XS or the XPort property object; on a conversion error the row is restored.
 * A background task flashes IR outputs as an LED test, stopped through the
 * flashPort/flashThreadDone handshake. Reset, IP assignment and firmware installs set DeviceReset
 * and close the window from any thread through CloseDlg.
 */
using FontAwesome.WPF;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.DeviceManager.IPDialogs;
using ObvaRo.DeviceManager.ObvaRoProperties;
using static ObvaRo.DeviceManager.ObvaRoProperties.Enums;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.DeviceManager.TitleBar;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.Gui;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.ObvaRo4.USB;
using ObvaRo.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;

namespace ObvaRo.DeviceManager.ObvaRo4 {
    public partial class RR4HwFwInfoWindow {
        /// <summary>
        /// Task running FlashLeds during an LED test; null when no test has been started or after
        /// StopFlashThread has finished waiting for it.
        /// </summary>
        private Task flashThread;

        /// <summary>
        /// flashPort is the run flag polled by FlashLeds; flashThreadDone is set by FlashLeds when
        /// it exits, so StopFlashThread can wait for the loop to end.
        /// </summary>
        private bool flashPort, flashThreadDone;
        /// <summary>
        /// Device generation read once in the constructor; nearly every branch in the window is
        /// chosen by testing it against the MKIII or MKIV checks.
        /// </summary>
        private readonly LocationInfo.ObvaRoType rr4Type;
        /// <summary>
        /// True while the LED test is running; SetTextButtonClick toggles on it and StopCommTest
        /// stops the test only when it is set.
        /// </summary>
        private bool ledTestOn;
        private readonly Icon appIcon;
        /// <summary>
        /// Last row picked by selection or button click; its DataChanged subscription is removed
        /// when the window closes or the time editor hides.
        /// </summary>
        private RRProp propLvRow;

        /// <summary>
        /// Static, so one UpdateOptions call changes the firmware source for every open window of
        /// this type.
        /// </summary>
        private static OptionValues.FwUpdateSourceType fwUpdateSource;

        /// <summary>
        /// One-second WinForms timer that advances the shown device clock; created only for MKIV
        /// devices outside factory mode, otherwise null.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer;

        private readonly NodeSetup nodeSetup;
        /// <summary>
        /// True while the time editor is shown, so TimedEvent does not overwrite what the user is
        /// typing.
        /// </summary>
        private bool timeTextBoxIsVisible;
        /// <summary>
        /// Local copy of the device clock, seeded from the device and then advanced by one second
        /// per timer tick rather than read back from the device.
        /// </summary>
        private DateTime latestDeviceTime;
        /// <summary>
        /// Set when the initial device time cannot be read; TimedEvent stops updating the clock row
        /// until a clock edit succeeds.
        /// </summary>
        private bool deviceDateTimeError;
        /// <summary>
        /// Only one of these two property objects is created by SetListView: the XS one for MKIV
        /// devices, the XPort one for all others.
        /// </summary>
        private RR4XSHwFwProperties rr4XSHwFwProps;
        private RR4XPortHwFwProperties rr4XPortHwFwProps;
        /// <summary>
        /// Descriptor of the firmware target; rebuilt for the whole device before a device update,
        /// or for a single module when a module row is edited.
        /// </summary>
        private DeviceProperties devProps;

        public IObvaRo4 ObvaRo4 { get; }

        /// <summary>
        /// Raised with this window as argument after the device name property reports a change.
        /// </summary>
        internal event Action<object> NameChanged;
        /// <summary>
        /// Static events are shared by every instance, so raising StopActions also reaches handlers
        /// attached on behalf of other windows.
        /// </summary>
        internal static event Action StopActions;
        internal static event Action<string> DisplayTextChanged;

        /// <summary>
        /// Set before the window closes after a reset, IP change or firmware install, so the caller
        /// can tell the device is restarting.
        /// </summary>
        internal bool DeviceReset { get; set; }

        /// <summary>
        /// Connects before any UI setup, because the layout, update check and property list all
        /// query the device.
        /// </summary>
        public RR4HwFwInfoWindow(IObvaRo4 rr4, OptionValues.FwUpdateSourceType fwUpdateSource, Icon icon, NodeSetup nodeSetup) {
            this.InitializeComponent();
            this.ObvaRo4 = rr4 ?? throw new ArgumentNullException(nameof(rr4));
            this.appIcon = icon;
            this.nodeSetup = nodeSetup;
            this.rr4Type = this.ObvaRo4.LocationInformation.RRType;

            try {
                this.ObvaRo4.Connect();

            } catch (ObvaRo4CommTimeoutException e) {
                // For MKI, MKII and MKIV devices the timeout is rethrown with an extra sentence
                // and no reset is offered.
                if (LocationInfo.IsMKI(this.rr4Type) || LocationInfo.IsMKII(this.rr4Type) || LocationInfo.IsMKIV(this.rr4Type)) {
                    throw new ObvaRo4CommTimeoutException(e.Message + " Unable to connect to irNetBox.");
                }
                // For the remaining types the user may reset the processor; a second Connect
                // failure is not caught here and leaves the constructor.
                if (CustomMessageBox.ShowDialog($"{e.Message} Do you want to try resetting the IR I/O processor?", "No RR4 Response.", CustomMessageBox.Buttons.YesNo, CustomMessageBox.Icon.Question) == System.Windows.Forms.DialogResult.Yes) {
                    this.ResetDevice();
                    CustomMessageBox.ShowDialog("IR I/O processor reset. Reattempting connection.", "Information", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.None);
                    this.ObvaRo4.Connect();
                } else {
                    throw new RR4NotAvailableException("irNetBox not available.");
                }
            }

            // MKIV outside factory mode gets the live clock timer; other generations in factory
            // mode return early, skipping layout, update check, options and property list.
            if (LocationInfo.IsMKIV(this.rr4Type)) {
                if (!this.ObvaRo4.LocationInformation.IsFactoryMode) {
                    // Enabled in the initializer, so ticks start as soon as the UI thread pumps
                    // messages; TimedEvent ignores them until the list has a time row.
                    this.timer = new System.Windows.Forms.Timer {Enabled = true, Interval = 1000};
                    this.timer.Tick += this.TimedEvent;
                }
            } else {
                if (this.ObvaRo4.LocationInformation.IsFactoryMode) {
                    return;
                }
            }
            // Order matters: SetUiProperties rebuilds the grid and fills devProps before
            // SetListView binds the rows.
            this.SetUiProperties();
            this.GetButtonIconData();
            UpdateOptions(fwUpdateSource);
            this.SetListView();
        }

        /// <summary>
        /// Rearranges the grid per device generation: MKIV normal mode keeps only network settings,
        /// MKIV factory mode removes the network column and a row, and the other generations drop
        /// column 3 and turn the text button into an LED test button.
        /// </summary>
        private void SetUiProperties() {
            this.CheckForFirmwareUpdate();
            this.UpdateWindowTitle();

            // Non-factory MKIV: narrows the network group to one column and moves the IP button
            // into the hidden reset button's column.
            if (LocationInfo.IsMKIV(this.rr4Type)) {
                if (!this.ObvaRo4.LocationInformation.IsFactoryMode) {
                    this.XPortOpsGroupBox.SetValue(Grid.ColumnSpanProperty, 1);
                    this.XPortOpsGroupBox.Header = "Set Network Info";
                    this.XPortResetButton.Visibility = Visibility.Hidden;
                    this.AssignIpButton.SetValue(Grid.ColumnProperty, this.XPortResetButton.GetValue(Grid.ColumnProperty));
                    return;
                }
                // Factory-mode MKIV: hides network and text operations, moves the remaining
                // controls up one row and shrinks the window by columns 2 and 3 and row 2 before
                // removing those definitions.
                this.XPortOpsGroupBox.Visibility = Visibility.Hidden;
                this.DevOpsGroupBox.SetValue(Grid.ColumnSpanProperty, 1);
                this.DevOpsGroupBox.SetValue(Grid.RowProperty, Convert.ToInt32(this.DevOpsGroupBox.GetValue(Grid.RowProperty)) - 1);
                this.FwGroupBox.SetValue(Grid.RowProperty, Convert.ToInt32(this.FwGroupBox.GetValue(Grid.RowProperty)) - 1);
                this.XPortResetButton.Visibility = Visibility.Hidden;
                this.AssignIpButton.Visibility = Visibility.Hidden;
                this.SetTextButton.Visibility = Visibility.Hidden;
                this.ClearTextButton.Visibility = Visibility.Hidden;
                this.UcResetButton.SetValue(Grid.RowProperty, Convert.ToInt32(this.UcResetButton.GetValue(Grid.RowProperty)) - 1);
                this.FwUpdateButton.SetValue(Grid.RowProperty, Convert.ToInt32(this.FwUpdateButton.GetValue(Grid.RowProperty)) - 1);
                this.OkButton.SetValue(Grid.RowProperty, Convert.ToInt32(this.OkButton.GetValue(Grid.RowProperty)) - 1);
                // Widths are read from the column definitions before RemoveRange, since afterwards
                // indexes 2 and 3 would refer to other columns or not exist.
                this.Width = Convert.ToInt32(this.Window.GetValue(WidthProperty)) - this.Grid.ColumnDefinitions[2].Width.Value - this.Grid.ColumnDefinitions[3].Width.Value;
                this.Height = Convert.ToInt32(this.Window.GetValue(HeightProperty)) - this.Grid.RowDefinitions[2].Height.Value;
                this.WinTitleBar.SetValue(Grid.ColumnSpanProperty, 3);
                this.Grid.ColumnDefinitions.RemoveRange(2, 2);
                this.propLv.SetValue(Grid.RowSpanProperty, 2);
                this.Grid.RowDefinitions.RemoveAt(2);
            } else if (LocationInfo.IsMKIII(this.rr4Type)) {
                this.AdvancedCheckBox.Visibility = Visibility.Visible;
                this.AdvancedCheckBox.IsChecked = false;
                this.DevOpsGroupBox.SetValue(Grid.ColumnSpanProperty, 2);
                this.SetTextButtonTitleLabel.Content = "Start LED Test";
                this.ClearTextButton.Visibility = Visibility.Hidden;
                this.OkButton.SetValue(Grid.ColumnProperty, Convert.ToInt32(this.OkButton.GetValue(Grid.ColumnProperty)) - 1);
                this.Width = Convert.ToInt32(this.Window.GetValue(WidthProperty)) - this.Grid.ColumnDefinitions[3].Width.Value;
                this.Grid.ColumnDefinitions.RemoveAt(3);
            } else {
                this.DevOpsGroupBox.SetValue(Grid.ColumnSpanProperty, 2);
                this.SetTextButtonTitleLabel.Content = "Start LED Test";
                this.ClearTextButton.Visibility = Visibility.Hidden;
                this.OkButton.SetValue(Grid.ColumnProperty, Convert.ToInt32(this.OkButton.GetValue(Grid.ColumnProperty)) - 1);
                this.Width = Convert.ToInt32(this.Window.GetValue(WidthProperty)) - this.Grid.ColumnDefinitions[3].Width.Value;
                this.Grid.ColumnDefinitions.RemoveAt(3);
            }
        }

        /// <summary>
        /// Builds devProps from the device descriptor and shows the title-bar update button only if
        /// a newer firmware is found; in factory mode no search is made and only the tooltip
        /// changes.
        /// </summary>
        private void CheckForFirmwareUpdate() {
            this.devProps = new DeviceProperties {ProductDescriptor = this.ObvaRo4.DeviceInformation.ProductDescriptor, MicroType = this.ObvaRo4.DeviceInformation.MicroType};
            if (!this.ObvaRo4.LocationInformation.IsFactoryMode) {
                bool fwUpdateAvailable;
                // MKIII searches also pass the flash chip id read through FirmwareInstallation, so
                // the match can depend on the fitted flash part.
                if (LocationInfo.IsMKIII(this.rr4Type)) {
                    var flashInfo = FirmwareInstallation.GetFlashInfo(this.ObvaRo4.LocationInformation);
                    fwUpdateAvailable = FirmwareUpdateSearch.CheckForUpdate(this.devProps, this.ObvaRo4.FirmwareVersion, flashInfo.FlashId);
                } else {
                    fwUpdateAvailable = FirmwareUpdateSearch.CheckForUpdate(this.devProps, this.ObvaRo4.FirmwareVersion);
                }
                this.WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = fwUpdateAvailable ? Visibility.Visible : Visibility.Hidden;
            } else {
                this.WinTitleBar.WinCaptionButtons.FwUpdateButton.ToolTip = "Device is in factory mode.\nPlease update firmware or restart device.";
            }
        }

        /// <summary>
        /// Title uses the trimmed location name, with a USB prefix when the device object is the
        /// USB implementation.
        /// </summary>
        private void UpdateWindowTitle() {
            string extraTitleText = string.Empty;
            if (this.ObvaRo4 is ObvaRo4USBImpl) {
                extraTitleText = "USB IRNetBox - ";
            }
            this.WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = this.Title = $"{extraTitleText}{this.ObvaRo4.LocationInformation.Name.Trim()}: Hardware/Firmware Info";
        }

        private void GetButtonIconData() {
            this.Sphere.Data = ObvaRo.Gui.Icons.WPF.WpfIconGeometry.PathMarkupToGeometry(ObvaRo.Gui.Icons.WPF.WpfIconGeometry.Sphere);
        }

        /// <summary>
        /// Builds the property list from the XS object for MKIV or the XPort object otherwise,
        /// removes modules that failed to read, and groups rows by PropCat.
        /// </summary>
        private void SetListView() {
            HwFwPropertyItems hwFwProps;
            if (LocationInfo.IsMKIV(this.rr4Type)) {
                // The cast assumes every MKIV device object implements IObvaRo4_IV.
                this.rr4XSHwFwProps = new RR4XSHwFwProperties((IObvaRo4_IV) this.ObvaRo4);
                hwFwProps = new HwFwPropertyItems(this.rr4XSHwFwProps);
                if (!this.ObvaRo4.LocationInformation.IsFactoryMode) {
                    hwFwProps.GetRr4Info(this.rr4XSHwFwProps);
                    try {
                        this.latestDeviceTime = this.rr4XSHwFwProps.InitialDeviceTime;
                    } catch (Exception) {
                        this.deviceDateTimeError = true;
                    }
                }
            } else {
                this.rr4XPortHwFwProps = new RR4XPortHwFwProperties(this.ObvaRo4, this.nodeSetup);
                hwFwProps = new HwFwPropertyItems(this.rr4XPortHwFwProps);
                if (LocationInfo.IsMKIII(this.rr4Type)) {
                    hwFwProps.GetRr4Info(this.rr4XPortHwFwProps);
                    // A null GlobalConfig means there is nothing for the Advanced view to show, so
                    // the check box is hidden.
                    if (this.rr4XPortHwFwProps.GlobalConfig == null) {
                        this.AdvancedCheckBox.Visibility = Visibility.Hidden;
                    }
                } else {
                    // Generations other than MKIII and MKIV list network properties only.
                    hwFwProps.GetNetworkProps(this.rr4XPortHwFwProps.NetworkProps);
                }
            }
            // Each module position whose read failed loses its category row and gets its own error
            // dialog; Single throws if that category is not present exactly once.
            foreach (KeyValuePair<int, string> propCat in hwFwProps.ModulePropCatErrors) {
                RRProp moduleItem = hwFwProps.Single(p => p.PropCat == $"Module Information: {propCat.Key}");
                hwFwProps.Remove(moduleItem);
                CustomMessageBox.ShowDialog($"{propCat.Value} - please contact ObvaRo support - support@devicevendor.example", $"Unable to read module in position: {propCat.Key}", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
            }
            this.propLv.ItemsSource = hwFwProps;
            // Grouping is added to the default collection view, so the ListView shows one group
            // header per distinct PropCat string.
            CollectionView collectionView = (CollectionView) CollectionViewSource.GetDefaultView(this.propLv.ItemsSource);
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("PropCat");
            collectionView.GroupDescriptions.Add(groupDescription);
        }

        /// <summary>
        /// Also called from outside the window to change the firmware source while it is open.
        /// </summary>
        public static void UpdateOptions(OptionValues.FwUpdateSourceType fwUpdateSourceType) {
            fwUpdateSource = fwUpdateSourceType;
        }

        /// <summary>
        /// Reads the node's setup data before resetting it, then blocks the window with a
        /// ten-second progress dialog while the node restarts.
        /// </summary>
        private void XPortResetButtonClick(object sender, RoutedEventArgs e) {
            try {
                this.nodeSetup.GetSetupData();
                this.nodeSetup.ResetNode();

                var progBar = new ProgressBarDialog(this, "XPort Restart", "Waiting for restart...");
                progBar.RunWait(10000);
                progBar.ShowDialog();

            } catch (Exception exception) {
                CustomMessageBox.ShowDialog($"Problem during XPort reset: {exception.Message}", "Problem during XPort reset", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
        }

        /// <summary>
        /// The dialog is seeded from the network properties of whichever property object this
        /// generation uses.
        /// </summary>
        private void AssignIpButtonClick(object sender, RoutedEventArgs e) {
            SetIPAddressDialog setIpDlg = LocationInfo.IsMKIV(this.rr4Type) ? new SetIPAddressDialog(this.rr4XSHwFwProps.NetworkProps) : new SetIPAddressDialog(this.rr4XPortHwFwProps.NetworkProps);
            if (setIpDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                return;
            }
            // The write runs on a pool thread while the UI thread sleeps one second and closes, so
            // the handler has a short head start before the window goes.
            Task.Run(() => this.AssignIpHandler(setIpDlg));
            this.DeviceReset = true;
            Thread.Sleep(1000);
            this.CloseDlg();
        }

        /// <summary>
        /// Dynamic assignment only switches the assignment mode; static assignment copies every
        /// network field from the dialog.
        /// </summary>
        private void AssignIpHandler(SetIPAddressDialog setIpDlg) {
            if (LocationInfo.IsMKIV(this.rr4Type)) {
                if (setIpDlg.NetworkProps.IpAssignment == NetworkProps.IpEnum.Dynamic) {
                    this.rr4XSHwFwProps.IpAssignment = setIpDlg.NetworkProps.IpAssignment;
                } else {
                    this.rr4XSHwFwProps.NetworkProps = setIpDlg.NetworkProps;
                }
                // MKIV devices get a soft reset through a firmware service created for this
                // location, disposed as soon as the call returns.
                using (var service = FirmwareServiceFactory.CreateFirmwareService(this.ObvaRo4.LocationInformation)) {
                    service.SoftReset(false);
                }
            } else {
                if (setIpDlg.NetworkProps.IpAssignment == NetworkProps.IpEnum.Dynamic) {
                    this.rr4XPortHwFwProps.IpAssignment = setIpDlg.NetworkProps.IpAssignment;
                } else {
                    this.rr4XPortHwFwProps.NetworkProps = setIpDlg.NetworkProps;
                }
            }
        }

        /// <summary>
        /// The reset runs in the background while the window closes immediately with DeviceReset
        /// set.
        /// </summary>
        private void UcResetButtonClick(object sender, RoutedEventArgs e) {
            if (!this.ObvaRo4.LocationInformation.IsFactoryMode) this.StopCommTest();
            Task.Run(this.UcResetHandler);
            this.DeviceReset = true;
            this.CloseDlg();
        }

        /// <summary>
        /// On failure shows the exception and calls CloseDlg, which marshals to the UI thread
        /// because this runs on a pool thread.
        /// </summary>
        private void UcResetHandler() {
            try {
                if (!this.ObvaRo4.LocationInformation.IsFactoryMode) {
                    this.StopCommTest();
                }
                this.ResetDevice();
            } catch (Exception exc) {
                Form form = new ExceptionMessageBox(exc) {Icon = this.appIcon};
                form.ShowDialog();
                this.CloseDlg();
            }
        }

        /// <summary>
        /// Picks the reset by the runtime type of the device object; XPort devices are reset only
        /// when they are MKIII.
        /// </summary>
        private void ResetDevice() {
            switch (this.ObvaRo4) {
                case ObvaRo4XPort port:
                    if (LocationInfo.IsMKIII(port.LocationInformation.RRType)) {
                        port.ResetDevice();
                    } else {
                        CustomMessageBox.ShowDialog("Reset operation is not currently supported on this type of irNetBox.", "Information", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.None);
                    }
                    break;
                case ObvaRo4XS xS:
                    xS.ResetDevice();
                    break;
                // Any other implementation is reset only if it is the USB one; otherwise nothing
                // happens.
                default:
                    (this.ObvaRo4 as ObvaRo4USBImpl)?.Reset();
                    break;
            }
        }

        /// <summary>
        /// The same button sets display text on MKIV devices and toggles the LED test on all
        /// others.
        /// </summary>
        private void SetTextButtonClick(object sender, RoutedEventArgs e) {
            if (LocationInfo.IsMKIV(this.rr4Type)) {
                this.DisplayTextBox.Text = string.Empty;
                this.DisplayPopup.IsOpen = true;
                this.DisplayTextBox.Focus();
            } else {
                this.LedTest(!this.ledTestOn);
            }
        }

        private void DisplayPopupButtonClick(object sender, RoutedEventArgs e) {
            this.SetDisplayText(this.DisplayTextBox.Text);
            this.DisplayPopup.IsOpen = false;
        }

        /// <summary>
        /// Stops running tests and disables all IR outputs before writing text; if disabling fails
        /// the window closes without sending the text.
        /// </summary>
        private void SetDisplayText(string text) {
            this.OnStopActions();
            try {
                this.ObvaRo4.SetAllIROutputsEnabled(false);
            } catch (Exception exception) {
                Form form = new ExceptionMessageBox(exception) {Icon = this.appIcon};
                form.ShowDialog();
                this.CloseDlg();
                return;
            }
            ((IObvaRo4_IV) this.ObvaRo4).DisplayText(text);
            OnDisplayTextChanged(text);
        }

        /// <summary>
        /// Raises StopActions directly instead of OnStopActions, because OnStopActions calls
        /// StopCommTest, which calls back into this method while ledTestOn is still true.
        /// </summary>
        private void LedTest(bool onOff) {
            StopActions?.Invoke();
            try {
                if (onOff) {
                    this.StartLedFlash();
                    this.ledTestOn = true;
                    this.SetTextButtonTitleLabel.Content = "Stop LED Test";
                } else {
                    this.StopFlashThread();
                    this.ledTestOn = false;
                    this.SetTextButtonTitleLabel.Content = "Start LED Test";
                }
            } catch (Exception exception) {
                Form form = new ExceptionMessageBox(exception) {Icon = this.appIcon};
                form.ShowDialog();
                this.CloseDlg();
            }
        }

        /// <summary>
        /// MKIV devices end a text test by clearing the display; other generations stop the LED
        /// test only if one is running.
        /// </summary>
        private void StopCommTest() {
            if (LocationInfo.IsMKIV(this.rr4Type)) {
                this.ClearText();
            } else if (this.ledTestOn) {
                this.LedTest(false);
            }
        }

        /// <summary>
        /// Stops tests in this window and raises StopActions; on MKIV that clears the display text
        /// through StopCommTest.
        /// </summary>
        private void ClearTextButtonClick(object sender, RoutedEventArgs e) {
            this.OnStopActions();
        }

        /// <summary>
        /// Casts to IObvaRo4_IV, so it is only valid on MKIV devices.
        /// </summary>
        private void ClearText() {
            ((IObvaRo4_IV) this.ObvaRo4).ClearDisplayText();
        }

        /// <summary>
        /// Updates are offered for MKIII and MKIV devices only; any other generation gets a message
        /// and nothing else happens.
        /// </summary>
        private void FwUpdateButtonClick(object sender, RoutedEventArgs e) {
            if (!LocationInfo.IsMKIII(this.rr4Type) && !LocationInfo.IsMKIV(this.rr4Type)) {
                CustomMessageBox.ShowDialog("Firmware updates are not supported for this type of device.", "Unable to check for updates", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.None);
                return;
            }
            // Rebuilds devProps for the whole device, replacing module details left by an earlier
            // module row edit.
            this.devProps = new DeviceProperties {ProductDescriptor = this.ObvaRo4.DeviceInformation.ProductDescriptor, MicroType = this.ObvaRo4.DeviceInformation.MicroType};
            // Outside factory mode all tests are stopped and IR outputs disabled before flashing;
            // if that fails the window closes without updating.
            if (!this.ObvaRo4.LocationInformation.IsFactoryMode) {
                try {
                    this.OnStopActions();
                    this.ObvaRo4.SetAllIROutputsEnabled(false);
                } catch (Exception exception) {
                    Form form = new ExceptionMessageBox(exception) {Icon = this.appIcon};
                    form.ShowDialog();
                    this.CloseDlg();
                    return;
                }
            }
            this.FwUpdate(FirmwareInstallation.FileFormat.bin);
        }

        /// <summary>
        /// Local stop first, then every StopActions subscriber.
        /// </summary>
        private void OnStopActions() {
            this.StopCommTest();
            StopActions?.Invoke();
        }

        private static void OnDisplayTextChanged(string text) {
            DisplayTextChanged?.Invoke(text);
        }

        /// <summary>
        /// Chooses the firmware source from the static option: a local zip picked by the user, or
        /// the download dialog; both paths end in FirmwareInstallCleanup only when the user went
        /// ahead.
        /// </summary>
        private void FwUpdate(FirmwareInstallation.FileFormat fileFormat) {
            switch (fwUpdateSource) {
                case OptionValues.FwUpdateSourceType.DIRECTORY:
                    // Filter example: with prefix P and format bin the dialog lists only files
                    // matching P.*.bin.zip.
                    var fileDialog = new OpenFileDialog {
                        Filter = $"Zip {fileFormat} files|{FirmwareVersionUtil.GetFilePrefix(this.devProps.ProductDescriptor.Pid, this.devProps.IsSecondary)}" + $".*.{fileFormat}.zip",
                        RestoreDirectory = true,
                        Title = "Select firmware to install"
                    };
                    var dialogResult = fileDialog.ShowDialog();
                    string zipFile = fileDialog.FileName;
                    if (dialogResult != System.Windows.Forms.DialogResult.OK || string.IsNullOrEmpty(zipFile)) {
                        return;
                    }
                    // The confirmation shows the file name with every ".zip" text removed from the
                    // path.
                    if (CustomMessageBox.ShowDialog($"Install Firmware: {System.IO.Path.GetFileName(zipFile.Replace(".zip", ""))}?", "Firmware Installation", CustomMessageBox.Buttons.OKCancel, CustomMessageBox.Icon.Question) != System.Windows.Forms.DialogResult.OK) {
                        return;
                    }
                    // The install runs with this window as owner and the tuple of target
                    // descriptor, zip path and format.
                    FirmwareInstallation.Run(this.ObvaRo4, this, "Installation", (this.devProps, zipFile, fileFormat));
                    this.FirmwareInstallCleanup();
                    break;
                // The download dialog gets the device in a one-item list plus the same descriptor
                // and format.
                case OptionValues.FwUpdateSourceType.URL:
                    var fwInstallDialog = new FirmwareInstallDialog(new List<IObvaRo> {this.ObvaRo4}, this.devProps, fileFormat);
                    if (fwInstallDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                        return;
                    }
                    this.FirmwareInstallCleanup();
                    break;
                // Any source value other than the two handled ones throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Refreshes the firmware version row of the module in devProps.ModuleId after an install,
        /// without closing the window.
        /// </summary>
        private void UpdateFwVersion() {
            // Only RF4CE and dual Bluetooth modules are considered; SingleOrDefault throws if two
            // such modules share a position.
            var module = rr4XSHwFwProps.Modules.Where(m => m is TIRF4CE || m is TIDualBluetooth).SingleOrDefault(m => m.PositionId == this.devProps.ModuleId);
            if (module == null) {
                return;
            }
            var propItems = (HwFwPropertyItems) this.propLv.ItemsSource;
            // For a secondary Bluetooth install the row updated is the TI CC version; otherwise it
            // is the primary chip's version row.
            if (this.devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.BT && this.devProps.IsSecondary) {
                var fwItem = propItems.SingleOrDefault(i => i.PropType == RRProp.PropTypeEnum.ReadOnly && i.Prop.Equals("TI CC Firmware Version:") && i.PropCat == $"Module Information: {this.devProps.ModuleId}");
                if (fwItem == null) {
                    return;
                }
                var tiDeviceInfo = (ModuleApi.Module.TiXsModuleDeviceInfo) module.DeviceInformation;
                // The populated flag is cleared before DeviceInformation is read a second time;
                // the shown version comes from that second read.
                tiDeviceInfo.IsPopulated = false;
                tiDeviceInfo = (ModuleApi.Module.TiXsModuleDeviceInfo) module.DeviceInformation;
                fwItem.PropValue = tiDeviceInfo.TiFirmwareVersion;
            }
            else {
                // The primary chip label picks the row text, for example a TI_TIVA module maps to
                // "TI TIVA Firmware Version:"; unknown types match no row and the method returns.
                var primaryChip = module.ModuleType switch {Module.ModuleType.XMOS => "XMOS", Module.ModuleType.TI_TIVA => "TI TIVA", _ => "Unknown"};
                var fwItem = propItems.SingleOrDefault(i => i.PropType == RRProp.PropTypeEnum.ReadOnly && i.Prop.Equals($"{primaryChip} Firmware Version:") && i.PropCat == $"Module Information: {this.devProps.ModuleId}");
                if (fwItem == null) {
                    return;
                }
                fwItem.PropValue = module.FirmwareVersion;
            }
        }

        /// <summary>
        /// BT and RF module installs keep the window open and refresh the version row; any other
        /// target marks the device reset and closes.
        /// </summary>
        private void FirmwareInstallCleanup() {
            if (this.devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.BT || this.devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RF) {
                this.UpdateFwVersion();
            } else {
                this.DeviceReset = true;
                this.CloseDlg();
            }
        }

        /// <summary>
        /// The row comes from the button's DataContext, so a click edits that row even if another
        /// row is selected.
        /// </summary>
        private void PropButtonClick(object sender, RoutedEventArgs e) {
            this.propLvRow = ((FrameworkElement) sender).DataContext as RRProp;
            if (this.propLvRow == null) {
                return;
            }
            this.Rr4PropChanged(this.propLvRow);
        }

        /// <summary>
        /// Outside factory mode any running test is stopped before closing.
        /// </summary>
        private void OkButtonClick(object sender, RoutedEventArgs e) {
            if (!this.ObvaRo4.LocationInformation.IsFactoryMode) {
                this.StopCommTest();
            }
            this.CloseDlg();
        }

        /// <summary>
        /// Resets the run handshake before starting FlashLeds on a pool thread; flashThreadDone
        /// must be false so StopFlashThread waits for the new task.
        /// </summary>
        protected internal void StartLedFlash() {
            try {
                this.StopCommTest();
                this.flashPort = true;
                this.flashThreadDone = false;
                this.flashThread = Task.Run(this.FlashLeds);
            } catch (Exception exc) {
                Form form = new ExceptionMessageBox(exc) {Icon = this.appIcon};
                form.ShowDialog();
                this.CloseDlg();
            }
        }

        /// <summary>
        /// Clears the run flag and polls every 5 ms until FlashLeds reports it has exited, then
        /// disables all IR outputs so none is left on.
        /// </summary>
        protected void StopFlashThread() {
            if (this.flashThread == null) {
                return;
            }
            try {
                this.flashPort = false;
                // This wait blocks the calling thread until FlashLeds sees flashPort false and
                // reaches its finally block.
                while (!this.flashThreadDone) {
                    Thread.Sleep(5);
                }
                this.flashThread = null;
                // Run after the wait so the loop cannot enable an output again afterwards.
                this.ObvaRo4.SetAllIROutputsEnabled(false);
            } catch (Exception exc) {
                Form form = new ExceptionMessageBox(exc) {Icon = this.appIcon};
                form.ShowDialog();
                this.CloseDlg();
            }
        }

        /// <summary>
        /// Runs until flashPort is cleared: lights each output in turn at maximum power, pauses,
        /// blinks all outputs together, pauses, and repeats.
        /// </summary>
        protected void FlashLeds() {
            try {
                while (this.flashPort) {
                    this.ObvaRo4.SetAllIROutputsEnabled(false);
                    // Output i stays on for 30 + i ms, so output 1 lasts 31 ms and output 16 lasts
                    // 46 ms; the loop also stops mid-sweep when flashPort clears.
                    for (int i = 1; i <= this.ObvaRo4.NumIROutputs && this.flashPort; i++) {
                        this.ObvaRo4.EnableIROutput(i, OutputListUtil.OutputPowerToInt(OutputPower.Max512));
                        if (this.flashPort) {
                            Thread.Sleep(30 + i);
                        }
                        this.ObvaRo4.SetAllIROutputsEnabled(false);
                    }
                    // Each pause is skipped once flashPort is false, so a stop request is answered
                    // within one step.
                    if (this.flashPort) {
                        Thread.Sleep(650);
                    }
                    if (this.flashPort) {
                        this.BlinkLEDs();
                    }
                    if (this.flashPort) {
                        Thread.Sleep(500);
                    }
                }
            } catch (Exception exc) {
                Form form = new ExceptionMessageBox(exc) {Icon = this.appIcon};
                form.ShowDialog();
                this.flashThreadDone = true;   // closing waits for it
                // CloseDlg waits on the UI thread, and its closing handler can end in
                // StopFlashThread, so the flag above must already be set.
                this.CloseDlg();
            } finally {
                this.flashThreadDone = true;
            }
        }

        /// <summary>
        /// Lights all outputs together for 100 ms as the visible blink between sweeps.
        /// </summary>
        protected void BlinkLEDs() {
            try {
                this.ObvaRo4.SetAllIROutputsEnabled(true);
                Thread.Sleep(100);
                this.ObvaRo4.SetAllIROutputsEnabled(false);
            } catch (Exception exc) {
                Form form = new ExceptionMessageBox(exc) {Icon = this.appIcon};
                form.ShowDialog();
                this.CloseDlg();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs Close on the UI thread and blocks the caller until it returns, so
        /// pool threads can close the window.
        /// </summary>
        internal void CloseDlg() {
            this.Dispatcher.Invoke(this.Close);
        }

        /// <summary>
        /// Stops tests only while the device is still connected and outside factory mode, then
        /// detaches the timer and event handlers this window attached.
        /// </summary>
        private void RR4HwFwInfoWindowClosing(object sender, CancelEventArgs e) {
            if (this.ObvaRo4.IsConnected() && !this.ObvaRo4.LocationInformation.IsFactoryMode) {
                this.StopCommTest();
            }
            if (this.timer != null) {
                this.timer.Tick -= this.TimedEvent;
                this.timer.Enabled = false;
            }
            // Only the last selected row is unsubscribed; earlier rows were unhooked when the time
            // editor hid or stay subscribed.
            if (this.propLvRow != null) {
                this.propLvRow.DataChanged -= this.Rr4PropChanged;
            }
            if (this.rr4XSHwFwProps != null) {
                this.rr4XSHwFwProps.NameChanged -= this.OnNameChanged;
            }
        }

        /// <summary>
        /// Turns a row's label and category into enum values and applies its new value; a failed
        /// write shows the error and puts back the previous value.
        /// </summary>
        private void Rr4PropChanged(object sender) {
            if (!(sender is RRProp item)) {
                return;
            }
            // Labels map to enum names by upper-casing, dropping colons and turning spaces into
            // underscores, e.g. "Device Time:" becomes DEVICE_TIME; Enum.Parse throws for any
            // label without a matching name.
            var prop = (HwFwProp) Enum.Parse(typeof(HwFwProp), item.Prop.ToUpper().Replace(":", "").Replace(" ", "_"));
            HwFwPropCat propCat;
            if (item.PropCat.StartsWith("Module Information:")) {
                // Module categories carry a position, e.g. "Module Information: 3" gives moduleId
                // 3.
                int moduleId = int.Parse(Regex.Match(item.PropCat, @"\d+").Value);
                // Removing digits and hyphens leaves "Module Information: ", which the parse below
                // turns into MODULE_INFORMATION.
                string catData = Regex.Replace(item.PropCat, @"[\d-]", string.Empty);
                // devProps now describes only this module; the descriptor fields stay unset when
                // the position holds no RF4CE or Bluetooth module.
                this.devProps = new DeviceProperties {ModuleId = moduleId};
                var module = this.rr4XSHwFwProps.Modules.Where(m => m is TIRF4CE || m is TIDualBluetooth).SingleOrDefault(m => m.PositionId == this.devProps.ModuleId);
                if (module != null) {
                    this.devProps.ProductDescriptor = module.DeviceInformation.ProductDescriptor;
                    this.devProps.MicroType = module.DeviceInformation.MicroType;
                    this.devProps.ModuleType = module.ModuleType;
                }
                propCat = (HwFwPropCat) Enum.Parse(typeof(HwFwPropCat), catData.ToUpper().Replace(": ", "").Replace(" ", "_"));
                try {
                    this.SetRr4Props(item, propCat, prop);
                } catch (Exception exp) {
                    CustomMessageBox.ShowDialog(exp.Message, "Conversion error", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                    // Only failures inside SetRr4Props are caught; a failed Enum.Parse above is
                    // not.
                    this.ResetListViewValues(item, propCat, prop);
                }
            } else {
                // Other categories go through the same mapping, e.g. "LED Mode" becomes LED_MODE.
                propCat = (HwFwPropCat) Enum.Parse(typeof(HwFwPropCat), item.PropCat.ToUpper().Replace(": ", "").Replace(" ", "_"));
                try {
                    this.SetRr4Props(item, propCat, prop);
                } catch (Exception exp) {
                    CustomMessageBox.ShowDialog(exp.Message, "Conversion error", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                    this.ResetListViewValues(item, propCat, prop);
                }
            }
        }

        private void OnNameChanged() {
            this.NameChanged?.Invoke(this);
        }

        /// <summary>
        /// Writes one edited value to the device property object for its category; MKIV rows go to
        /// the XS object and the other categories to the XPort object.
        /// </summary>
        private void SetRr4Props(RRProp item, HwFwPropCat propCat, HwFwProp prop) {
            switch (propCat) {
                case HwFwPropCat.DEVICE_INFORMATION:
                    switch (prop) {
                        case HwFwProp.DEVICE_TIME:
                            // The value is expected as "HH:mm:ss", so the split yields hours,
                            // minutes and seconds in that order.
                            string[] time = item.PropValue.ToString().Split(':');
                            this.latestDeviceTime = Convert.ToDateTime(item.PropValue);
                            // Clock bytes are ordered seconds, minutes, hours, day, month,
                            // two-digit year; "14:05:09" gives 9, 5, 14 followed by the existing
                            // date bytes.
                            this.rr4XSHwFwProps.Clock = new byte[] {byte.Parse(time[2]), byte.Parse(time[1]), byte.Parse(time[0]), this.rr4XSHwFwProps.Clock[3], this.rr4XSHwFwProps.Clock[4], this.rr4XSHwFwProps.Clock[5]};
                            this.deviceDateTimeError = false;
                            break;
                        case HwFwProp.DEVICE_DATE:
                            var date = Convert.ToDateTime(item.PropValue);
                            // Formatting with the invariant culture keeps "/" as the separator, so
                            // the split yields year, month and day.
                            string[] dateArray = date.Date.ToString("yy/MM/dd", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                            // The time bytes are kept and the date bytes are replaced in day,
                            // month, year order.
                            this.rr4XSHwFwProps.Clock = new[] {this.rr4XSHwFwProps.Clock[0], this.rr4XSHwFwProps.Clock[1], this.rr4XSHwFwProps.Clock[2], byte.Parse(dateArray[2]), byte.Parse(dateArray[1]), byte.Parse(dateArray[0])};
                            this.deviceDateTimeError = false;
                            break;
                        case HwFwProp.SET_CLOCK_AUTOMATICALLY:
                            this.latestDeviceTime = DateTime.Now;
                            // Sets the device clock from the PC clock, with the year sent as its
                            // last two digits.
                            this.rr4XSHwFwProps.Clock = new[] {(byte) this.latestDeviceTime.Second, (byte) this.latestDeviceTime.Minute, (byte) this.latestDeviceTime.Hour, (byte) this.latestDeviceTime.Day, (byte) this.latestDeviceTime.Month, byte.Parse(this.latestDeviceTime.ToString("yy"))};
                            this.deviceDateTimeError = false;
                            var propItems = (HwFwPropertyItems) this.propLv.ItemsSource;
                            // The shown time and date rows are refreshed to match; SingleOrDefault
                            // throws if more than one row has the same type.
                            RRProp propItem = propItems?.SingleOrDefault(i => i.PropType == RRProp.PropTypeEnum.Time);
                            if (propItem == null) {
                                break;
                            }
                            propItem.PropValue = this.latestDeviceTime.ToString("HH:mm:ss");
                            propItem = propItems?.SingleOrDefault(i => i.PropType == RRProp.PropTypeEnum.Date);
                            if (propItem == null) {
                                break;
                            }
                            propItem.PropValue = DateTime.Today;
                            break;
                        case HwFwProp.GLOBAL_DEVICE_NAME:
                            // Removing before adding keeps a repeated rename from attaching the
                            // handler twice.
                            this.rr4XSHwFwProps.NameChanged -= this.OnNameChanged;
                            this.rr4XSHwFwProps.NameChanged += this.OnNameChanged;
                            this.rr4XSHwFwProps.DeviceName = item.PropValue.ToString();
                            var extraTitleText = string.Empty;
                            if (this.ObvaRo4 is ObvaRo4USBImpl) {
                                extraTitleText = "USB IRNetBox - ";
                            }
                            // The title uses the new name untrimmed, unlike UpdateWindowTitle.
                            this.WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = this.Title = $"{extraTitleText}{this.rr4XSHwFwProps.DeviceName}: Hardware/Firmware Info";
                            break;
                    }
                    break;
                case HwFwPropCat.MODULE_INFORMATION:
                    switch (prop) {
                        case HwFwProp.XMOS_FIRMWARE_DOWNLOAD:
                            this.ClearText();
                            this.FwUpdate(FirmwareInstallation.FileFormat.bin);
                            break;
                        case HwFwProp.TI_TIVA_FIRMWARE_DOWNLOAD:
                            this.ClearText();
                            this.FwUpdate(FirmwareInstallation.FileFormat.bin);
                            break;
                        // TI CC downloads target the module's secondary chip and use the hex
                        // format; the other two download rows use bin.
                        case HwFwProp.TI_CC_FIRMWARE_DOWNLOAD:
                            this.ClearText();
                            this.devProps.IsSecondary = true;
                            this.FwUpdate(FirmwareInstallation.FileFormat.hex);
                            break;
                    }
                    break;
                case HwFwPropCat.GLOBAL_CONFIGURATION:
                    switch (prop) {
                        case HwFwProp.MODULATED_FREQUENCY_OFFSET:
                            // Convert.ToInt32 throws on text that is not a number, which
                            // Rr4PropChanged reports and undoes.
                            this.rr4XPortHwFwProps.ModFrequencyOffset = Convert.ToInt32(item.PropValue);
                            break;
                    }
                    break;
                case HwFwPropCat.LED_MODE:
                    switch (prop) {
                        case HwFwProp.IDLE_MODE:
                            // The selected text must be an exact LedEnum member name, otherwise
                            // Enum.Parse throws.
                            this.rr4XPortHwFwProps.Led = (RR4XPortHwFwProperties.LedEnum) Enum.Parse(typeof(RR4XPortHwFwProperties.LedEnum), Convert.ToString(item.PropValue));
                            break;
                        case HwFwProp.IDLE_MODE_DISABLED:
                            this.rr4XPortHwFwProps.LedModeDisabled = Convert.ToBoolean(item.PropValue);
                            break;
                    }
                    break;
                case HwFwPropCat.IR_OUTPUT_DAC_MAPPING:
                    switch (prop) {
                        case HwFwProp.LOW:
                            this.rr4XPortHwFwProps.DacMappingLow = Convert.ToInt32(item.PropValue);
                            break;
                        case HwFwProp.MEDIUM:
                            this.rr4XPortHwFwProps.DacMappingMedium = Convert.ToInt32(item.PropValue);
                            break;
                        case HwFwProp.HIGH:
                            this.rr4XPortHwFwProps.DacMappingHigh = Convert.ToInt32(item.PropValue);
                            break;
                    }
                    break;
                case HwFwPropCat.IR_OUTPUT_DAC_LIMITS:
                    switch (prop) {
                        case HwFwProp.LOW:
                            this.rr4XPortHwFwProps.DacLimitsLow = Convert.ToInt32(item.PropValue);
                            break;
                        case HwFwProp.HIGH:
                            this.rr4XPortHwFwProps.DacLimitsHigh = Convert.ToInt32(item.PropValue);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Restores a row after a failed write by reading the stored value back from the XPort
        /// object; module rows and the device name are left unchanged.
        /// </summary>
        private void ResetListViewValues(RRProp item, HwFwPropCat propCat, HwFwProp prop) {
            switch (propCat) {
                case HwFwPropCat.DEVICE_INFORMATION:
                    switch (prop) {
                        // No earlier clock value is kept, so time and date rows fall back to the
                        // PC's current time and date.
                        case HwFwProp.DEVICE_TIME:
                            this.latestDeviceTime = DateTime.Now;
                            item.PropValue = this.latestDeviceTime.ToString("HH:mm:ss");
                            break;
                        case HwFwProp.DEVICE_DATE:
                            item.PropValue = DateTime.Today;
                            break;
                    }
                    break;
                case HwFwPropCat.GLOBAL_CONFIGURATION:
                    switch (prop) {
                        case HwFwProp.MODULATED_FREQUENCY_OFFSET:
                            item.PropValue = this.rr4XPortHwFwProps.ModFrequencyOffset;
                            break;
                    }
                    break;
                case HwFwPropCat.LED_MODE:
                    switch (prop) {
                        case HwFwProp.IDLE_MODE:
                            item.PropValue = this.rr4XPortHwFwProps.Led;
                            break;
                        case HwFwProp.IDLE_MODE_DISABLED:
                            item.PropValue = this.rr4XPortHwFwProps.LedModeDisabled;
                            break;
                    }
                    break;
                case HwFwPropCat.IR_OUTPUT_DAC_MAPPING:
                    switch (prop) {
                        case HwFwProp.LOW:
                            item.PropValue = this.rr4XPortHwFwProps.DacMappingLow;
                            break;
                        case HwFwProp.MEDIUM:
                            item.PropValue = this.rr4XPortHwFwProps.DacMappingMedium;
                            break;
                        case HwFwProp.HIGH:
                            item.PropValue = this.rr4XPortHwFwProps.DacMappingHigh;
                            break;
                    }
                    break;
                case HwFwPropCat.IR_OUTPUT_DAC_LIMITS:
                    switch (prop) {
                        case HwFwProp.LOW:
                            item.PropValue = this.rr4XPortHwFwProps.DacLimitsLow;
                            break;
                        case HwFwProp.HIGH:
                            item.PropValue = this.rr4XPortHwFwProps.DacLimitsHigh;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hooks DataChanged only for rows whose label maps to a HwFwProp name, so read-only rows
        /// with other labels never reach Rr4PropChanged.
        /// </summary>
        private void PropLvSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.propLvRow = this.propLv.SelectedItem as RRProp;
            if (this.propLvRow == null) {
                return;
            }
            string propEnum = this.propLvRow.Prop.ToUpper().Replace(":", "").Replace(" ", "_");
            if (!Enum.IsDefined(typeof(HwFwProp), propEnum)) {
                return;
            }
            // Unsubscribing first prevents a second handler when the same row is selected again.
            this.propLvRow.DataChanged -= this.Rr4PropChanged;
            this.propLvRow.DataChanged += this.Rr4PropChanged;
        }

        /// <summary>
        /// Swallows Up and Down so the arrow keys do not move the selection.
        /// </summary>
        private void PropLvPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.Up || e.Key == Key.Down) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The hover handlers start a named animation from the window's resources on enter and
        /// pause it on leave.
        /// </summary>
        private void XPortResetButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbXPortReset")).StartAnimation(this, "spinXPortReset");
        }

        private void XPortResetButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbXPortReset")).Pause(this);
        }

        private void AssignIpButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbAssignIp")).StartAnimation(this, "pulseAssignIp");
        }

        private void AssignIpButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbAssignIp")).Pause(this);
        }

        private void UcResetButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbUcReset")).StartAnimation(this, "spinUcReset");
        }

        private void UcResetButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbUcReset")).Pause(this);
        }

        private void SetTextButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbSetText")).StartAnimation(this, "pulseSetText");
        }

        private void SetTextButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbSetText")).Pause(this);
        }

        private void ClearTextButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbClearText")).StartAnimation(this, "pulseClearText");
        }

        private void ClearTextButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbClearText")).Pause(this);
        }

        private void FwUpdateButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbFwUpdate")).StartAnimation(this, "bounceFwUpdate");
        }

        /// <summary>
        /// This storyboard is stopped rather than paused, so the next hover starts the bounce from
        /// the beginning.
        /// </summary>
        private void FwUpdateButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            ((DmStoryboard) this.TryFindResource("sbFwUpdate")).Stop(this);
        }

        /// <summary>
        /// Each tick moves the local clock on by one second; nothing happens until the list holds a
        /// time row or while deviceDateTimeError is set.
        /// </summary>
        private void TimedEvent(object source, EventArgs e) {
            var propItems = (HwFwPropertyItems) this.propLv.ItemsSource;
            var propItem = propItems?.SingleOrDefault(i => i.PropType == RRProp.PropTypeEnum.Time);
            if (propItem == null || this.deviceDateTimeError) {
                return;
            }
            this.latestDeviceTime = this.latestDeviceTime.AddSeconds(1);
            // The clock keeps counting while the editor is open, so the shown time is current once
            // it closes.
            if (!this.timeTextBoxIsVisible) {
                propItem.PropValue = this.latestDeviceTime.ToString("HH:mm:ss");
            }
        }

        /// <summary>
        /// When the time editor hides, the current row's DataChanged handler is removed; selecting
        /// the row again hooks it back up.
        /// </summary>
        private void TimeTextBoxIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.timeTextBoxIsVisible = Convert.ToBoolean(e.NewValue);
            if (this.timeTextBoxIsVisible) {
                return;
            }
            if (this.propLvRow != null) {
                this.propLvRow.DataChanged -= this.Rr4PropChanged;
            }
        }

        /// <summary>
        /// Return confirms the popup text exactly as the popup's button does.
        /// </summary>
        private void DisplayTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key != Key.Return) {
                return;
            }
            this.SetDisplayText(this.DisplayTextBox.Text);
            this.DisplayPopup.IsOpen = false;
        }

        /// <summary>
        /// Activation and deactivation are passed on so the custom title bar can change how it
        /// looks.
        /// </summary>
        private void RR4HwFwInfoWindowActivated(object sender, EventArgs e) {
            this.WinTitleBar.TitleBarActivated();
        }

        private void RR4HwFwInfoWindowDeactivated(object sender, EventArgs e) {
            this.WinTitleBar.TitleBarDeactivated();
        }
    }
}
