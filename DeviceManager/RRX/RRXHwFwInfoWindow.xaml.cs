/*
 * Shows a connected device's hardware and firmware properties in a grouped list view, and lets the
 * user rename it, set its LED colour and brightness, assign an IP address, reset it, blink it and
 * install firmware. The constructor connects to the device, wraps it in a properties object,
 * adapts the layout for factory mode and fills the list. Row edits and row buttons raise
 * DataChanged, which RrxPropChanged turns into enum values by parsing the row and category labels
 * before SetRrxProps dispatches them. A firmware install either closes the window with DeviceReset
 * set or refreshes the module version rows in place. LED changes go to a background loop woken by
 * an auto-reset handle, and reset and IP assignment run on worker threads that detach the USB
 * hotplug handler while the device restarts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.DeviceManager.IPDialogs;
using ObvaRo.DeviceManager.MainWindow;
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.DeviceManager.TitleBar;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.Gui;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo;
using ObvaRo.Gui.Icons.WPF;
using ObvaRo.Gui.ObvaRoX;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.USB;
using static ObvaRo.USB.UsbDeviceFactory;
using ObvaRo.Util;
using static System.Convert;
using static System.String;
using static ObvaRo.DeviceManager.FirmwareInstall.FirmwareInstallation;
using static ObvaRo.DeviceManager.ObvaRoProperties.Enums.HwFwProp;
using static ObvaRo.DeviceManager.ObvaRoProperties.Enums.HwFwPropCat;
using HwFwPropCat = ObvaRo.DeviceManager.ObvaRoProperties.Enums.HwFwPropCat;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObvaRo.DeviceManager.RRX
{
    /// <summary>
    /// Interaction logic for RRXHwFwInfoWindow.xaml
    /// </summary>
    public partial class RRXHwFwInfoWindow : Window
    {
        /// <summary>
        /// The device this window shows; the constructor rejects null, so later members use the
        /// null-forgiving operator on it.
        /// </summary>
        public ObvaRoX? ObvaRoX { get; set; }

        private readonly System.Drawing.Icon appIcon;

        /// <summary>
        /// Row last selected, clicked or slid; kept so the Closing handler can detach its
        /// DataChanged subscription.
        /// </summary>
        private RRProp? propLvRow;

        /// <summary>
        /// Static, so a call to UpdateOptions changes the firmware source for every window of this
        /// type, not only this one.
        /// </summary>
        private static OptionValues.FwUpdateSourceType fwUpdateSource;

        /// <summary>
        /// Auto-reset: each Set releases one WaitOne of the LED loop, and several Sets before the
        /// loop waits collapse into one wake, so only the latest colour bytes are sent.
        /// </summary>
        private readonly EventWaitHandle ledLock = new EventWaitHandle(false, EventResetMode.AutoReset);

        private ProgressBarDialog? pbDlg;

        private readonly RRXHwFwProperties rrxHwFwProps;

        /// <summary>
        /// Target of the next firmware install. CheckForFirmwareUpdate, FwUpdateButtonClick and
        /// module-row edits each replace it, so FwUpdate installs to whichever of these wrote it
        /// last.
        /// </summary>
        private DeviceProperties devProps;

        /// <summary>
        /// Last colour and brightness slider values. Both are needed to compute the colour bytes,
        /// so moving one slider reuses the stored value of the other.
        /// </summary>
        private int ledColourSliderValue, ledBrightnessSliderValue;

        /// <summary>
        /// Colour bytes from the last slider change; the LED loop sends elements 0, 1 and 2.
        /// </summary>
        private byte[]? ledColourSave;

        /// <summary>
        /// ledUpdateTaskRunning stops a second LED loop from starting and, when cleared, ends the
        /// running one; ledColorChange marks that ledColourSave holds bytes not yet sent.
        /// </summary>
        private bool ledUpdateTaskRunning,
            ledColorChange;

        /// <summary>
        /// Raised with this window as the argument whenever the properties object reports a device
        /// name change.
        /// </summary>
        internal event Action<object>? NameChanged;

        /// <summary>
        /// Static, so every subscriber is told to stop repeating signal output before a blink or a
        /// firmware update.
        /// </summary>
        internal static event Action? StopRepeatSigOutput; 

        /// <summary>
        /// Set just before the window closes after a reset, an IP change or a full-device firmware
        /// install, so the owner can tell the device is restarting.
        /// </summary>
        internal bool DeviceReset { get; set; }

        public RRXHwFwInfoWindow(ObvaRoX? rrx, OptionValues.FwUpdateSourceType fwUpdateSourceType, System.Drawing.Icon icon)
        {
            // Must come first, because every later step touches named XAML elements.
            InitializeComponent();

            this.ObvaRoX = rrx ?? throw new ArgumentNullException(nameof(rrx));
            this.appIcon = icon;

            try
            {
                // A timeout is rethrown with a connection message added, so the window is never
                // shown for an unreachable device.
                ObvaRoX.Connect();
            }
            catch (ObvaRo4CommTimeoutException e)
            {
                throw new ObvaRo4CommTimeoutException(e.Message + " Unable to connect to ObvaRo-X.");
            }

            // Built only after a successful connect, since it reads from the device.
            this.rrxHwFwProps = new RRXHwFwProperties(rrx);

            // Must follow the properties object, because the title it sets reads DeviceName from
            // it.
            SetUiProperties();
            GetButtonIconData();
            UpdateOptions(fwUpdateSourceType);
            SetListView();
        }

        /// <summary>
        /// Outside factory mode the layout stays as designed. In factory mode, the network group
        /// and the third grid column and row are removed, and each element below the removed row
        /// moves up one row.
        /// </summary>
        private void SetUiProperties()
        {
            CheckForFirmwareUpdate();
            UpdateWindowTitle();

            if (!ObvaRoX!.LocationInformation.IsFactoryMode)
            {
                return;
            }

            // Hide redundant elements in Factory mode.
            NetworkPropsGroupBox.Visibility = Visibility.Hidden;
            DevOpsGroupBox.SetValue(Grid.ColumnSpanProperty, 1);
            DevOpsGroupBox.SetValue(Grid.RowProperty, (ToInt32(DevOpsGroupBox.GetValue(Grid.RowProperty)) - 1));
            FwGroupBox.SetValue(Grid.RowProperty, (ToInt32(FwGroupBox.GetValue(Grid.RowProperty)) - 1));

            AssignIpButton.Visibility = Visibility.Hidden;
            BlinkButton.Visibility = Visibility.Hidden;

            UcResetButton.SetValue(Grid.RowProperty, (ToInt32(UcResetButton.GetValue(Grid.RowProperty)) - 1));
            FwUpdateButton.SetValue(Grid.RowProperty, (ToInt32(FwUpdateButton.GetValue(Grid.RowProperty)) - 1));
            OkButton.SetValue(Grid.RowProperty, (ToInt32(OkButton.GetValue(Grid.RowProperty)) - 1));

            // The window shrinks by the width of column 2 and the height of row 2. These sizes are
            // read before RemoveAt, because after a removal index 2 would refer to a different
            // definition.
            Width = ToInt32(GetValue(WidthProperty)) - Grid.ColumnDefinitions[2].Width.Value;
            Height = ToInt32(GetValue(HeightProperty)) - Grid.RowDefinitions[2].Height.Value;

            Grid.ColumnDefinitions.RemoveAt(2);
            // The list then spans the two rows that remain, filling the space left by the removed
            // row.
            propLv.SetValue(Grid.RowSpanProperty, 2);
            Grid.RowDefinitions.RemoveAt(2);
        }

        /// <summary>
        /// Builds devProps from the top-level device. Outside factory mode, the title-bar update
        /// button is shown only when a newer firmware is found; in factory mode its visibility is
        /// left unchanged and only its tooltip is set.
        /// </summary>
        private void CheckForFirmwareUpdate()
        {
            devProps = new DeviceProperties()
            {
                ProductDescriptor = ObvaRoX!.DeviceInformation.ProductDescriptor,
                MicroType = ObvaRoX.DeviceInformation.MicroType
            };

            if (!ObvaRoX.LocationInformation.IsFactoryMode)
            {
                var update = FirmwareUpdateSearch.CheckForUpdate(devProps, ObvaRoX.FirmwareVersion);
                WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = update ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                WinTitleBar.WinCaptionButtons.FwUpdateButton.ToolTip = "Device is in factory mode.\nPlease update firmware or restart device.";
            }
        }

        private void UpdateWindowTitle()
        {
            string connectionType = string.Empty;
            if (ObvaRoX!.CommMethod == ObvaRoX.CommMethodEnum.USB)
            {
                connectionType = "USB ObvaRo-X - ";
            }
            // The same text goes to the window Title and to the custom title bar. The connection
            // prefix is added only for USB, so an Ethernet connection shows just the device name
            // and suffix.
            WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = Title = string.Format(connectionType + "{0}: Hardware/Firmware Info", rrxHwFwProps.DeviceName);
        }

        private void GetButtonIconData()
        {
            // Converts path markup into geometry for the two LED slider icons.
            Sphere.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Sphere);
            Sun.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Sun);
        }

        /// <summary>
        /// Outside factory mode, reads the device info into the list and seeds both LED slider
        /// values. It then drops each module category that failed to read, binds the list and
        /// groups it by category.
        /// </summary>
        private void SetListView()
        {
            var rrxPropItems = new HwFwPropertyItems(rrxHwFwProps);

            if (rrxHwFwProps != null &&
                !ObvaRoX!.LocationInformation.IsFactoryMode)
            {
                rrxPropItems.GetRrxInfo(rrxHwFwProps);

                ledColourSliderValue = rrxHwFwProps.LedColourValue;
                ledBrightnessSliderValue = rrxHwFwProps.LedBrightnessValue;
            }

            // Bad module read is unlikely to happen, but could if flash is in a bad state.
            foreach (KeyValuePair<int, string> propCat in rrxPropItems.ModulePropCatErrors)
            {
                // Each failed module position removes its category row and shows its error message
                // to the user.
                var removePropCatItem = rrxPropItems.Single(p => p.PropCat == $"Module Information: {propCat.Key}");
                rrxPropItems.Remove(removePropCatItem);

                CustomMessageBox.ShowDialog(
                    propCat.Value + " - please contact ObvaRo support - support@vendor.example",
                    $"Unable to read module in position: {propCat.Key}");
            }

            propLv.ItemsSource = rrxPropItems;
            // Editable rows subscribe at load time; other rows subscribe through the selection and
            // slider handlers.
            foreach (var row in rrxPropItems.Where(p => p.PropType == RRProp.PropTypeEnum.Editable)) row.DataChanged += RrxPropChanged;

            // Needed for grouping.
            var view = (CollectionView)CollectionViewSource.GetDefaultView(propLv.ItemsSource);
            var groupDescription = new PropertyGroupDescription("PropCat");
            // Grouping uses the full category string, so each "Module Information: n" position
            // forms its own group.
            view.GroupDescriptions.Add(groupDescription);
        }

        public static void UpdateOptions(OptionValues.FwUpdateSourceType fwUpdateSourceType)
        {
            fwUpdateSource = fwUpdateSourceType;
        }

        #region ListView and Element Events

        private void PropLvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key is Key.Up or Key.Down)
            {
                // Marking the key handled stops the list from losing focus, at the cost of
                // arrow-key navigation between rows.
                e.Handled = true; // Prevents listview lose focus on up/down key.
            }
        }

        private void PropLvSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            propLvRow = propLv.SelectedItem as RRProp;

            if (propLvRow == null)
            {
                return;
            }

            // Don't need to check if element has custom/non-label control, but doesn't have a related SetProp method.
            string prop = propLvRow.Prop.ToUpper().Replace(":", "").Replace(" ", "_");

            if (!Enum.IsDefined(typeof(DeviceManager.ObvaRoProperties.Enums.HwFwProp), prop))
            {
                return;
            }

            // Removing before adding keeps exactly one subscription, however often the row is
            // selected.
            propLvRow.DataChanged -= RrxPropChanged;
            propLvRow.DataChanged += RrxPropChanged;
        }

        private void PropButtonClick(object sender, RoutedEventArgs e)
        {
            propLvRow = ((FrameworkElement)sender).DataContext as RRProp;
            if (propLvRow == null)
            {
                return;
            }

            // Calls the handler directly without changing the value, so row buttons such as
            // firmware downloads act on the row as it stands.
            RrxPropChanged(propLvRow);
        }

        private void LedSliderValueChanged(object sender, int value)
        {
            propLvRow = ((FrameworkElement)sender).DataContext as RRProp;
            if (propLvRow == null)
            {
                return;
            }
            // The handler is attached before the value is assigned; remove-then-add avoids a
            // duplicate subscription on repeated slides.
            propLvRow.DataChanged -= RrxPropChanged;
            propLvRow.DataChanged += RrxPropChanged;

            // Hands the new slider value to the row.
            propLvRow.PropValue = value;
        }

        #endregion

        #region Firmware Update

        private void FwUpdate(FileFormat fileFormat)
        {
            System.Windows.Forms.DialogResult dlgResult;
            string filePath;

            // The static source picks the path: DIRECTORY uses a local file dialog, URL uses the
            // install dialog, and any other value throws.
            switch (fwUpdateSource)
            {
                case OptionValues.FwUpdateSourceType.DIRECTORY:
                    var openFileDialog = new System.Windows.Forms.OpenFileDialog()
                    {
                        Filter = $"Zip {fileFormat} files|{FirmwareVersionUtil.GetFilePrefix(devProps!.ProductDescriptor.Pid, devProps.IsSecondary)}" + $".*.{fileFormat}.zip",
                        RestoreDirectory = true,
                        Title = "Select firmware to install"
                    };

                    dlgResult = openFileDialog.ShowDialog();
                    filePath = openFileDialog.FileName;

                    // A cancelled dialog or an empty path ends the update with no change.
                    if (dlgResult != System.Windows.Forms.DialogResult.OK ||
                        IsNullOrEmpty(filePath))
                    {
                        return;
                    }

                    // The confirmation shows the file name with ".zip" removed, so the user
                    // confirms the firmware version.
                    if (CustomMessageBox.ShowDialog("Install Firmware: " + Path.GetFileName(filePath.Replace(".zip", "")) + "?",
                        "Firmware Installation",
                        CustomMessageBox.Buttons.OKCancel,
                        CustomMessageBox.Icon.Exclamation) != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    
                    // Cleanup follows directly, so the window closes or refreshes once Run
                    // returns.
                    Run(ObvaRoX!, this, "Installation", (devProps!, filePath, fileFormat), false);
                    FirmwareInstallCleanup();

                    break;

                case OptionValues.FwUpdateSourceType.URL:
                    var firmwareInstallDialog = 
                        new DeviceManager.FirmwareInstall.FirmwareInstallDialog(new List<IObvaRo> { ObvaRoX! }, 
                            devProps!, 
                            fileFormat);

                    dlgResult = firmwareInstallDialog.ShowDialog();

                    // Cleanup runs only on OK; a cancelled download leaves the window as it was.
                    if (dlgResult == System.Windows.Forms.DialogResult.OK)
                    {
                        FirmwareInstallCleanup();
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Refreshes the firmware version row of the module at devProps.ModuleId after an in-place
        /// install. Only TIRF4CE and TIDualBluetooth modules are searched, and it returns quietly
        /// when no module or row matches.
        /// </summary>
        private void UpdateFwVersion()
        {
            var module = rrxHwFwProps.Modules.Where(m => m is TIRF4CE or TIDualBluetooth)
                .SingleOrDefault(m => m.PositionId == devProps.ModuleId);

            if (module == null)
            {
                return;
            }

            var items = (HwFwPropertyItems)propLv.ItemsSource;

            if (devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RF4CE_X &&
                devProps.IsSecondary)
            {
                var ticcFwVerProp = items.SingleOrDefault(i => i.PropType == RRProp.PropTypeEnum.ReadOnly &&
                                                               i.Prop.Equals("TI CC Firmware Version:") && i.PropCat == $"Module Information: {devProps.ModuleId}");
                if (ticcFwVerProp == null) return;

                var tiModule = (TiXsModuleDeviceInfo)module.DeviceInformation;

                // Force read of cc firmware version.
                tiModule.IsPopulated = false;
                tiModule = (TiXsModuleDeviceInfo)module.DeviceInformation;
                ticcFwVerProp.PropValue = tiModule.TiFirmwareVersion;
            }
            else
            {
                // Maps the module type to its label prefix. For example, an XMOS module at
                // position 2 updates the "XMOS Firmware Version:" row in "Module Information: 2".
                var primaryChip = module.ModuleType switch
                {
                    ModuleType.XMOS => "XMOS",
                    ModuleType.TI_TIVA => "TI TIVA",
                    _ => "Unknown",
                };

                var fwVerProp = items.SingleOrDefault(i => i.PropType == RRProp.PropTypeEnum.ReadOnly &&
                                                           i.Prop.Equals(primaryChip + " Firmware Version:") && i.PropCat == $"Module Information: {devProps.ModuleId}");
                if (fwVerProp == null) return;
                
                fwVerProp.PropValue = module.FirmwareVersion;
            }
        }

        /// <summary>
        /// RF4CE_X and Bluetooth_X module installs leave the device running, so only their version
        /// rows are refreshed. Every other product restarts, so the window closes with DeviceReset
        /// set.
        /// </summary>
        private void FirmwareInstallCleanup()
        {
            if (devProps.ProductDescriptor.Pid != ProductDescriptor.ProductId.RF4CE_X &&
                devProps.ProductDescriptor.Pid != ProductDescriptor.ProductId.Bluetooth_X)
            {
                DeviceReset = true;
                CloseDlg();
            }
            else
            {
                UpdateFwVersion();
            }
        }

        #endregion

        #region Button Events

        private void AssignIpButtonClick(object sender, RoutedEventArgs e)
        {
            // The second argument is true only for USB connections.
            var setIpDlg = new SetIPAddressDialog(rrxHwFwProps.NetworkProps!, ObvaRoX?.CommMethod == ObvaRoX.CommMethodEnum.USB);

            if (setIpDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The change runs on a worker thread and is not awaited. On Ethernet, the progress
            // dialog covers the 15000 ms restart wait; on USB, the window closes at once.
            Task.Run(() => AssignIpHandler(setIpDlg));

            if (ObvaRoX?.CommMethod == ObvaRoX.CommMethodEnum.Ethernet)
            {
                pbDlg = new ProgressBarDialog(this, "Device Restart", "Waiting for restart...", false);
                pbDlg.RunWait(15000);
                pbDlg.ShowDialog();
            }

            DeviceReset = true;
            CloseDlg();
        }

        /// <summary>
        /// Applies the new network settings, then soft-resets the device so they take effect.
        /// </summary>
        private void AssignIpHandler(SetIPAddressDialog setIpDlg)
        {
            // Windows dialog hangs hotplug callback events - need to remove to prevent crash.
            if (ObvaRoX?.CommMethod == ObvaRoX.CommMethodEnum.USB)
            {
                UsbHotplugHandler.UsbPlugEvent -= MainWindow.DeviceManager.DmInstance.UsbPlugEventHandler;
            }

            // Dynamic assignment changes only the mode; static assignment copies the full network
            // settings from the dialog.
            if (setIpDlg.NetworkProps!.IpAssignment == NetworkProps.IpEnum.Dynamic)
            {
                rrxHwFwProps.IpAssignment = setIpDlg.NetworkProps.IpAssignment;
            }
            else
            {
                rrxHwFwProps.NetworkProps = setIpDlg.NetworkProps;
            }

            // The firmware service is disposed at method exit, after the hotplug handler is
            // reattached.
            using var firmwareService = FirmwareServiceFactory.CreateFirmwareService(ObvaRoX!.LocationInformation);
            firmwareService.SoftReset(false);

            if (ObvaRoX.CommMethod == ObvaRoX.CommMethodEnum.USB)
            {
                // Reattaches the handler detached above, so USB plug events reach the main window
                // again after the restart.
                UsbHotplugHandler.UsbPlugEvent += MainWindow.DeviceManager.DmInstance.UsbPlugEventHandler;
            }
        }

        private void UcResetButtonClick(object sender, RoutedEventArgs e)
        {
            // Not awaited, like the IP change: on Ethernet the progress dialog covers the restart,
            // and on USB the window closes at once.
            Task.Run(UcResetHandler);

            if (ObvaRoX?.CommMethod == ObvaRoX.CommMethodEnum.Ethernet)
            {
                pbDlg = new ProgressBarDialog(this, "Device Restart", "Waiting for restart...", false);
                pbDlg.RunWait(15000);
                pbDlg.ShowDialog();
            }

            DeviceReset = true;
            CloseDlg();
        }

        /// <summary>
        /// Runs on a worker thread. CloseDlg marshals through the Dispatcher, so closing on failure
        /// works from here, and the hotplug handler is reattached even after a failure.
        /// </summary>
        private void UcResetHandler()
        {
            // Windows dialog hangs hotplug callback events - need to remove to prevent crash.
            if (ObvaRoX?.CommMethod == ObvaRoX.CommMethodEnum.USB)
            {
                UsbHotplugHandler.UsbPlugEvent -= MainWindow.DeviceManager.DmInstance.UsbPlugEventHandler;
            }

            try
            {
                ObvaRoX!.ResetDevice(false);
            }
            catch (Exception exception)
            {
                var dialog = new ObvaRo.Gui.ExceptionMessageBox(exception);
                dialog.Icon = appIcon;
                dialog.ShowDialog();
                CloseDlg();
            }

            if (ObvaRoX.CommMethod == ObvaRoX.CommMethodEnum.USB)
            {
                UsbHotplugHandler.UsbPlugEvent += MainWindow.DeviceManager.DmInstance.UsbPlugEventHandler;
            }
        }

        private void BlinkButtonClick(object sender, RoutedEventArgs e)
        {
            // Repeating output and all IR outputs are stopped first, so the blink is the only
            // activity shown. Any failure reports the error and closes the window.
            StopRepeatSigOutput?.Invoke();

            try
            {
                ObvaRoX!.SetAllIROutputsEnabled(false);
                ObvaRoX.Blink();
            }
            catch (Exception exception)
            {
                var dialog = new ObvaRo.Gui.ExceptionMessageBox(exception);
                dialog.Icon = appIcon;
                dialog.ShowDialog();
                CloseDlg();
            }
        }

        private void FwUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            // Rebuilt from the top-level device, so an earlier module-row edit does not redirect
            // this install; IsSecondary and ModuleId keep their defaults here.
            devProps = new DeviceProperties()
            {
                ProductDescriptor = ObvaRoX!.DeviceInformation.ProductDescriptor,
                MicroType = ObvaRoX.DeviceInformation.MicroType
            };

            // Outside factory mode, repeating output and IR outputs are stopped before the
            // install; if that fails, the install is abandoned and the window closes.
            if (!ObvaRoX.LocationInformation.IsFactoryMode)
            {
                // Stop repeat signal repeat loop.
                try
                {
                    StopRepeatSigOutput?.Invoke();
                    ObvaRoX.SetAllIROutputsEnabled(false);
                }
                catch (Exception exception)
                {
                    var dialog = new ObvaRo.Gui.ExceptionMessageBox(exception)
                    {
                        Icon = appIcon
                    };
                    dialog.ShowDialog();
                    CloseDlg();
                    return;
                }
            }

            FwUpdate(FileFormat.bin);
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            CloseDlg();
        }

        #endregion

        #region DlgEvents

        internal void CloseDlg()
        {
            // Dispatcher.Invoke lets worker threads, such as the reset handler, close the window
            // on the UI thread.
            Dispatcher.Invoke(Close);
        }

        private void RRXHwFwInfoWindowClosing(object sender, CancelEventArgs e)
        {
            // Clearing the flag and then calling Set wakes the waiting LED loop, which sees the
            // flag false and exits instead of blocking forever.
            ledUpdateTaskRunning = false;
            ledLock.Set();

            // Remove since propLvRow holds propChanged event. 
            if (propLvRow != null)
            {
                propLvRow.DataChanged -= RrxPropChanged;
            }

            if (rrxHwFwProps != null)
            {
                rrxHwFwProps.NameChanged -= OnNameChanged;
            }
        }

        #endregion
        
        #region Events/Property Handlers

        /// <summary>
        /// Turns the row label into a HwFwProp value the same way as the selection handler, and the
        /// category into a HwFwPropCat value. Module categories also load the target module into a
        /// fresh devProps.
        /// </summary>
        private void RrxPropChanged(object sender)
        {
            if (sender is not RRProp item)
            {
                return;
            }

            var prop =
                (DeviceManager.ObvaRoProperties.Enums.HwFwProp)Enum.Parse(
                    typeof(DeviceManager.ObvaRoProperties.Enums.HwFwProp),
                    item.Prop.ToUpper().Replace(":", "").Replace(" ", "_"));

            if (item.PropCat.StartsWith("Module Information:"))
            {
                // The first digit run is the module position, for example "Module Information: 3"
                // gives ModuleId 3. The new devProps starts with IsSecondary false.
                var posRef = Regex.Match(item.PropCat, @"\d+").Value;
                devProps = new DeviceProperties() { ModuleId = int.Parse(posRef) };

                var module = rrxHwFwProps.Modules.Where(m => m is TIRF4CE or TIDualBluetooth)
                    .SingleOrDefault(m => m.PositionId == devProps.ModuleId);

                // When no TI module sits at that position, devProps keeps only the ModuleId and a
                // default descriptor.
                if (module != null)
                {
                    // programmer can only update internal production programmed modules.
                    // Could be a single module or part of a module tree.
                    devProps.ProductDescriptor = module.DeviceInformation.ProductDescriptor;
                    devProps.MicroType = module.DeviceInformation.MicroType;
                    devProps.ModuleType = module.ModuleType;
                }

                // Digits and hyphens are stripped, then the ": " and spaces are changed: "Module
                // Information: 3" becomes "Module Information: ", then "MODULE_INFORMATION".
                var noNumbers = Regex.Replace(item.PropCat, @"[\d-]", string.Empty);
                var propCat = (DeviceManager.ObvaRoProperties.Enums.HwFwPropCat)Enum.Parse(typeof(DeviceManager.ObvaRoProperties.Enums.HwFwPropCat),
                    noNumbers.ToUpper().Replace(": ", "").Replace(" ", "_"));

                SetRrxProps(item, propCat, prop);
            }
            else
            {
                var propCat = (DeviceManager.ObvaRoProperties.Enums.HwFwPropCat)Enum.Parse(typeof(DeviceManager.ObvaRoProperties.Enums.HwFwPropCat),
                    item.PropCat.ToUpper().Replace(": ", "").Replace(" ", "_"));

                SetRrxProps(item, propCat, prop);
            }
        }

        private void OnNameChanged()
        {
            // Forwards the properties object's name change to subscribers of this window, with the
            // window as sender.
            NameChanged?.Invoke(this);
        }

        /// <summary>
        /// Starts the LED loop once. The loop sleeps on ledLock and, on each wake, sends the latest
        /// bytes only if a change is pending.
        /// </summary>
        private void CheckAndStartLedUpdateTask()
        {
            if (ledUpdateTaskRunning)
            {
                return;
            }

            Task.Run(() =>
            {
                ledUpdateTaskRunning = true;
                try
                {
                    while (ledUpdateTaskRunning)
                    {
                        ledLock.WaitOne();
                        if (ledColorChange)
                        {
                            ledColorChange = false;
                            ObvaRoX?.SetLedColor(ledColourSave![0], ledColourSave![1], ledColourSave![2], false);
                        }
                    }
                }
                finally
                {
                    // If SetLedColor throws, the loop ends, and clearing the flag here lets the
                    // next slider change start a new loop.
                    ledUpdateTaskRunning = false;
                }
            });
        }

        // LED update tasks are used so they don't block UI thread.
        private void SetLedColour()
        {
            CheckAndStartLedUpdateTask();

            // The flag is set before the signal, so the woken loop always finds the change
            // pending.
            ledColorChange = true;
            ledLock.Set();
        }

        /// <summary>
        /// Acts on the parsed category and property. Combinations with no case here do nothing.
        /// </summary>
        private void SetRrxProps(RRProp item, DeviceManager.ObvaRoProperties.Enums.HwFwPropCat propCat, DeviceManager.ObvaRoProperties.Enums.HwFwProp prop)
        {
            switch (propCat)
            {
                case HwFwPropCat.DEVICE_INFORMATION:

                    switch (prop)
                    {
                        case GLOBAL_DEVICE_NAME:
                            // Remove-then-add keeps one subscription across repeated renames
                            // before the name is assigned and the title refreshed.
                            rrxHwFwProps.NameChanged -= OnNameChanged;
                            rrxHwFwProps.NameChanged += OnNameChanged;
                            rrxHwFwProps.DeviceName = item.PropValue.ToString()!;

                            UpdateWindowTitle();

                            break;

                        case SET_LED_COLOUR:
                            ledColourSliderValue = (int)item.PropValue;
                            // Both sliders feed the calculation, so moving colour at brightness B
                            // uses the new colour with the stored B.
                            ledColourSave = RRXLedColourUtil.CalculateColourBytes(ledColourSliderValue, ledBrightnessSliderValue);
                            SetLedColour();
                            break;

                        case SET_LED_BRIGHTNESS:
                            ledBrightnessSliderValue = (int)item.PropValue;
                            ledColourSave = RRXLedColourUtil.CalculateColourBytes(ledColourSliderValue, ledBrightnessSliderValue);
                            SetLedColour();
                            break;
                    }

                    break;

                case MODULE_INFORMATION:

                    switch (prop)
                    {
                        case XMOS_FIRMWARE_DOWNLOAD:
                            FwUpdate(FileFormat.bin);
                            break;

                        case TI_TIVA_FIRMWARE_DOWNLOAD:
                            FwUpdate(FileFormat.bin);
                            break;

                        case TI_CC_FIRMWARE_DOWNLOAD:
                            // Marking the target secondary selects the TI CC file prefix in
                            // FwUpdate and the TI CC version refresh after the install.
                            devProps!.IsSecondary = true;
                            FwUpdate(FileFormat.hex);
                            break;
                    }

                    break;
            }
        }

        #endregion
        
        #region Bounce/Pulse ToolTip Animation

        /// <summary>
        /// Hovering starts each button's storyboard and leaving pauses it, except the firmware
        /// button, whose animation is stopped.
        /// </summary>
        private void AssignIpButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbAssignIp")).StartAnimation(this, "pulseAssignIp");
        }

        private void AssignIpButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbAssignIp")).Pause(this);
        }

        private void UcResetButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbUcReset")).StartAnimation(this, "spinUcReset");
        }

        private void UcResetButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbUcReset")).Pause(this);
        }

        private void BlinkButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbBlink")).StartAnimation(this, "pulseBlink");
        }

        private void BlinkButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbBlink")).Pause(this);
        }

        private void FwUpdateButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbFwUpdate")).StartAnimation(this, "bounceFwUpdate");
        }

        private void FwUpdateButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbFwUpdate")).Stop(this);
        }

        #endregion

        /// <summary>
        /// Keeps the custom title bar's active look in step with the window's activation state.
        /// </summary>
        private void WindowActivated(object sender, EventArgs e)
        {
            WinTitleBar.TitleBarActivated();
        }

        private void WindowDeactivated(object sender, EventArgs e)
        {
            WinTitleBar.TitleBarDeactivated();
        }
    }
}
