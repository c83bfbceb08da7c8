/*
 * Shows a window of hardware and firmware properties for one connected device and passes row edits
 * back to the device. The constructor connects first, wraps the device in RrPicoHwFwProperties,
 * shows the firmware-update button if a newer version is found, sets the title and records the
 * update source, then fills a list grouped by category. Selecting a row whose label names an
 * HwFwProp member wires its DataChanged to RrPicoPropChanged. That handler turns the row's labels
 * into enum values, and SetRrPicoProps acts on them: it renames the device, recomputes the LED
 * colour, or starts a firmware install. LED changes wake a background task through an auto-reset
 * event, and closing the window stops that task and unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.DeviceManager.ObvaRoProperties;
using static ObvaRo.DeviceManager.ObvaRoProperties.Enums;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Gui;
using ObvaRo.Gui.Icons.WPF;
using ObvaRo.Gui.ObvaRoX;
using ObvaRo.ObvaRo4.DotNet;
using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.Usb.Rp2040;
using ObvaRo.Util;
using WinForms = System.Windows.Forms;

namespace ObvaRo.DeviceManager.ObvaRoPicoUi
{
    /// <summary>
    /// Interaction logic for RrPicoHwFwInfoWindow.xaml
    /// </summary>
    public partial class RrPicoHwFwInfoWindow
    {
        /// <summary>
        /// Given as the window icon of the exception box that BlinkButtonClick shows.
        /// </summary>
        private readonly System.Drawing.Icon appIcon;
        private RRProp propLvRow;
        /// <summary>
        /// Static, so one value is shared by every open window; UpdateOptions overwrites it for all
        /// of them, and FwUpdate switches on it.
        /// </summary>
        private static OptionValues.FwUpdateSourceType fwUpdateSource;
        private ProgressBarDialog pbDlg;

        /// <summary>
        /// Starts unsignalled and resets itself after each Set, so one Set releases exactly one
        /// WaitOne in the LED task; a Set made before the task waits stays pending until it does.
        /// </summary>
        private readonly EventWaitHandle ledLock = new EventWaitHandle(false, EventResetMode.AutoReset);

        private readonly RrPicoHwFwProperties rrPicoHwFwProps;
        private DeviceProperties devProps;

        public ObvaRoPico ObvaRoPico { get; set; }

        /// <summary>
        /// Together with the brightness field below, keeps the latest slider positions, so changing
        /// either one is combined with the other's last value. Both stay 0 in factory mode, where
        /// SetListView does not seed them.
        /// </summary>
        private int ledColourSliderValue;
        private int ledBrightnessSliderValue;
        private byte[] ledColourSave;
        /// <summary>
        /// Also serves as the LED loop's condition; the closing handler clears it to end the task.
        /// </summary>
        private bool ledUpdateTaskRunning;
        /// <summary>
        /// Set before the event is signalled, so a wake-up caused only by closing finds it false
        /// and loops back to the exit check.
        /// </summary>
        private bool ledColorChange;

        internal event Action<object> NameChanged;
        /// <summary>
        /// Static, so BlinkButtonClick notifies subscribers from any window, not just this one.
        /// </summary>
        internal static event Action StopRepeatSigOutput;

        internal bool DeviceReset { get; set; }

        [SuppressMessage("ReSharper", "ExceptionNotDocumented")]
        public RrPicoHwFwInfoWindow(ObvaRoPico rrPico, OptionValues.FwUpdateSourceType fwUpdateSourceType, System.Drawing.Icon icon)
        {
            InitializeComponent();

            this.ObvaRoPico = rrPico ?? throw new ArgumentNullException(nameof(rrPico));

            this.appIcon = icon;

            // A failed Connect is rethrown as a plain Exception; only the original message carries
            // over, with a suffix added.
            try
            {
                this.ObvaRoPico.Connect();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Unable to connect to the ObvaRo Pico");
            }

            // Built only after Connect has succeeded, because it reads from the connected device.
            this.rrPicoHwFwProps = new RrPicoHwFwProperties(rrPico);

            this.SetUiProperties();

            this.GetButtonIconData();

            UpdateOptions(fwUpdateSourceType);
            this.SetListView();
        }

        private void SetUiProperties()
        {
            this.CheckForFirmwareUpdate();

            this.UpdateWindowTitle();
        }

        private void CheckForFirmwareUpdate()
        {
            // This object is reused later: SetRrPicoProps sets IsSecondary on it before FwUpdate,
            // which uses it for the file prefix and for the install.
            this.devProps = new DeviceProperties { ProductDescriptor = this.ObvaRoPico.DeviceInformation.ProductDescriptor, MicroType = this.ObvaRoPico.DeviceInformation.MicroType };

            bool firmwareUpdate = FirmwareUpdateSearch.CheckForUpdate(this.devProps, this.ObvaRoPico.FirmwareVersion);

            // Hidden keeps the button's layout space, so the other caption buttons don't shift.
            this.WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = firmwareUpdate ? Visibility.Visible : Visibility.Hidden;
        }

        private void UpdateWindowTitle() => this.WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = this.Title = "USB ObvaRo Pico - " + this.rrPicoHwFwProps.DeviceName + ": Hardware/Firmware Info";

        private void GetButtonIconData() => this.Sun.Data = WpfIconGeometry.PathMarkupToGeometry(WpfIconGeometry.Sun);

        [SuppressMessage("ReSharper", "ExceptionNotDocumented")]
        private void SetListView()
        {
            HwFwPropertyItems items = new HwFwPropertyItems(this.rrPicoHwFwProps);
            // In factory mode the device details are not read, and the LED slider fields keep
            // their default of 0.
            if (this.rrPicoHwFwProps != null && !this.ObvaRoPico.LocationInformation.IsFactoryMode)
            {
                items.GetRrPicoInfo(this.rrPicoHwFwProps);

                this.ledColourSliderValue = this.rrPicoHwFwProps.LedColourValue;
                this.ledBrightnessSliderValue = this.rrPicoHwFwProps.LedBrightnessValue;
            }

            // Each module that could not be read has its category row removed and an error shown,
            // one dialog per failing position.
            foreach (KeyValuePair<int, string> propCat in items.ModulePropCatErrors)
            {
                // Single throws if no row, or more than one row, carries that exact category
                // label.
                RRProp modulePropCat = items.Single(p=>p.PropCat == $"Module Information: {propCat.Key}");
                items.Remove(modulePropCat);

                CustomMessageBox.ShowDialog(propCat.Value + " - please contact ObvaRo support - support@vendor.example", $"Unable to read module in position: {propCat.Key}", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
            }

            this.propLv.ItemsSource = items;

            // Grouping on the PropCat string produces one header per distinct category label.
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(this.propLv.ItemsSource);
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("PropCat");
            view.GroupDescriptions.Add(groupDescription);
        }

        public static void UpdateOptions(OptionValues.FwUpdateSourceType fwUpdateSourceType) => fwUpdateSource = fwUpdateSourceType;

        private void PropLvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys are swallowed so they cannot move the selection, which would otherwise
            // change propLvRow and rewire DataChanged.
            if (e.Key is Key.Up or Key.Down)
            {
                e.Handled = true;
            }
        }

        private void PropLvSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.propLvRow = this.propLv.SelectedItem as RRProp;

            if (this.propLvRow == null)
            {
                return;
            }

            // A label such as "Global Device Name:" becomes "GLOBAL_DEVICE_NAME": it is
            // upper-cased, colons are dropped, and spaces become underscores.
            string propNormalized = this.propLvRow.Prop.ToUpper().Replace(":", "").Replace(" ", "_");
            // Only rows that parse to an HwFwProp get a handler, so the Enum.Parse in
            // RrPicoPropChanged succeeds for every edit that arrives through DataChanged.
            if (!Enum.IsDefined(typeof(HwFwProp), propNormalized))
            {
                return;
            }

            // Removing before adding keeps a single subscription when the same row is selected
            // again.
            this.propLvRow.DataChanged -= RrPicoPropChanged;
            this.propLvRow.DataChanged += RrPicoPropChanged;
        }

        private void PropButtonClick(object sender, RoutedEventArgs e)
        {
            this.propLvRow = this.propLv.SelectedItem as RRProp;

            if (this.propLvRow == null)
            {
                return;
            }

            // Takes the same path as a DataChanged event, with the selected row passed as the
            // sender.
            this.RrPicoPropChanged(this.propLvRow);
        }

        private void LedSliderValueChanged(object sender, int value)
        {
            this.propLvRow = this.propLv.SelectedItem as RRProp;

            if (this.propLvRow == null)
            {
                return;
            }

            // Writes the slider value into whichever row is selected; with nothing selected, the
            // value is dropped.
            this.propLvRow.PropValue = value;
        }

        private void FwUpdate(FirmwareInstallation.FileFormat fileFormat)
        {
            // Any source value other than the two handled cases throws.
            switch (fwUpdateSource)
            {
                case OptionValues.FwUpdateSourceType.DIRECTORY:
                    // For a prefix P and format bin, the filter is shown as "Zip bin files" and
                    // matches "P.*.bin.zip". The prefix depends on the IsSecondary value that
                    // SetRrPicoProps set just before this call.
                    WinForms.OpenFileDialog ofdFwFile = new WinForms.OpenFileDialog { Filter = $@"Zip {fileFormat} files|{FirmwareVersionUtil.GetFilePrefix(this.devProps.ProductDescriptor.Pid, this.devProps.IsSecondary)}" + $@".*.{fileFormat}.zip", RestoreDirectory = true, Title = @"Select firmware to install" };
                    WinForms.DialogResult fwDlgResult = ofdFwFile.ShowDialog();
                    string fwFile = ofdFwFile.FileName;

                    if (fwDlgResult != WinForms.DialogResult.OK || string.IsNullOrEmpty(fwFile))
                    {
                        return;
                    }

                    // The prompt shows the file name with ".zip" removed, so "P.1.2.bin.zip" is
                    // shown as "P.1.2.bin".
                    if (CustomMessageBox.ShowDialog($"Install Firmware: {Path.GetFileName(fwFile.Replace(".zip", ""))}?", "Firmware Installation", CustomMessageBox.Buttons.OKCancel, CustomMessageBox.Icon.Question) != WinForms.DialogResult.OK)
                    {
                        return;
                    }

                    FirmwareInstallation.Run(this.ObvaRoPico, this, "Installation", (this.devProps, fwFile, fileFormat), false);

                    this.FirmwareInstallCleanup();
                    break;
                case OptionValues.FwUpdateSourceType.URL:
                    // The dialog receives a list holding only this device; if it does not return
                    // OK, cleanup is skipped.
                    FirmwareInstallDialog installDialog = new FirmwareInstallDialog(new List<IObvaRo> { this.ObvaRoPico }, this.devProps, fileFormat);
                    if (installDialog.ShowDialog() != WinForms.DialogResult.OK)
                    {
                        return;
                    }

                    this.FirmwareInstallCleanup();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateFwVersion()
        {
        }

        private void FirmwareInstallCleanup()
        {
        }

        private void UcResetButtonClick(object sender, RoutedEventArgs e)
        {
        }


        private void UcResetHandler()
        {
        }

        [SuppressMessage("ReSharper", "ExceptionNotDocumented")]
        private void BlinkButtonClick(object sender, RoutedEventArgs e)
        {
            // Repeating output is stopped in every listening window before the IR outputs are
            // disabled and the device blinks.
            if (StopRepeatSigOutput != null)
            {
                StopRepeatSigOutput();
            }

            try
            {
                this.ObvaRoPico.SetAllIROutputsEnabled(false);
                this.ObvaRoPico.Blink();
            }
            catch (Exception ex)
            {
                // Any failure from disabling or blinking is shown in a modal box, and then this
                // window closes.
                WinForms.Form frmMsg = new ExceptionMessageBox(ex) { Icon = this.appIcon };
                frmMsg.ShowDialog();
                this.CloseDlg();
            }
        }

        private void FwUpdateButtonClick(object sender, RoutedEventArgs e)
        {
        }

        private void OkButtonClick(object sender, RoutedEventArgs e) => this.CloseDlg();

        /// <summary>
        /// Dispatcher.Invoke runs Close on the UI thread and waits for it, so CloseDlg can be
        /// called from any thread.
        /// </summary>
        internal void CloseDlg() => this.Dispatcher.Invoke(this.Close);

        private void RrPicoHwFwInfoWindowClosing(object sender, CancelEventArgs e)
        {
            // Clearing the flag and then signalling wakes the LED task, which sees the flag is
            // false and exits; without the Set it would stay blocked on WaitOne.
            this.ledUpdateTaskRunning = false;
            this.ledLock.Set();
            if (this.propLvRow != null)
            {
                // Unhooks the current row and the name event so that neither keeps calling into a
                // closed window.
                this.propLvRow.DataChanged -= RrPicoPropChanged;
            }

            if (this.rrPicoHwFwProps != null)
            {
                this.rrPicoHwFwProps.NameChanged -= this.OnNameChanged;
            }
        }

        private void RrPicoPropChanged(object sender)
        {
            if (sender is not RRProp item)
            {
                return;
            }

            // Uses the same label normalisation as PropLvSelectionChanged; Enum.Parse throws
            // ArgumentException if the result is not a member.
            HwFwProp prop = (HwFwProp)Enum.Parse(typeof(HwFwProp), item.Prop.ToUpper().Replace(":", "").Replace(" ", "_"));
            // Digits and hyphens are stripped first, so "Module Information: 2" becomes "Module
            // Information: ", then "MODULE INFORMATION" and then "MODULE_INFORMATION"; every
            // module position maps to one category.
            HwFwPropCat propCat = (HwFwPropCat)Enum.Parse(typeof(HwFwPropCat), System.Text.RegularExpressions.Regex.Replace(item.PropCat, @"[\d-]", string.Empty).ToUpper().Replace(": ", "").Replace(" ", "_"));

            this.SetRrPicoProps(item, propCat, prop);
        }

        private void OnNameChanged() => this.NameChanged?.Invoke(this);

        private void CheckAndStartLedUpdateTask()
        {
            if (!this.ledUpdateTaskRunning)
            {
                // The loop blocks on the event, consumes one pending colour change on each
                // wake-up, and the finally block clears the running flag so that a later
                // SetLedColour can start a new task.
                Task.Run(() =>
                {
                    this.ledUpdateTaskRunning = true;
                    try
                    {
                        while (this.ledUpdateTaskRunning)
                        {
                            this.ledLock.WaitOne();

                            if (!this.ledColorChange)
                            {
                                continue;
                            }

                            this.ledColorChange = false;
                        }
                    }
                    finally
                    {
                        this.ledUpdateTaskRunning = false;
                    }
                });
            }
        }

        [SuppressMessage("ReSharper", "ExceptionNotDocumented")]
        private void SetLedColour()
        {
            // Order matters: the task is started, the change flag is raised, and only then is the
            // event signalled, so the woken task sees the flag.
            this.CheckAndStartLedUpdateTask();

            this.ledColorChange = true;

            this.ledLock.Set();
        }

        private void SetRrPicoProps(RRProp item, HwFwPropCat propCat, HwFwProp prop)
        {
            switch (propCat)
            {
                case HwFwPropCat.APPLICATION_INFORMATION:
                    break;
                case HwFwPropCat.DEVICE_INFORMATION:
                    switch (prop)
                    {
                        // The handler is re-hooked before the name is set, so the DeviceName
                        // setter's NameChanged reaches OnNameChanged exactly once. That method
                        // relays the event as this window's NameChanged, with the window as
                        // sender.
                        case HwFwProp.GLOBAL_DEVICE_NAME:
                            this.rrPicoHwFwProps.NameChanged -= this.OnNameChanged;
                            this.rrPicoHwFwProps.NameChanged += this.OnNameChanged;
                            this.rrPicoHwFwProps.DeviceName = item.PropValue.ToString();

                            this.UpdateWindowTitle();
                            break;
                        case HwFwProp.SET_LED_COLOUR:
                            this.ledColourSliderValue = (int)item.PropValue;
                            // The colour bytes are recomputed from both stored values, so a colour
                            // change keeps the latest brightness, and the reverse holds for
                            // brightness changes.
                            this.ledColourSave = RRXLedColourUtil.CalculateColourBytes(this.ledColourSliderValue, this.ledBrightnessSliderValue);
                            this.SetLedColour();
                            break;
                        case HwFwProp.SET_LED_BRIGHTNESS:
                            this.ledBrightnessSliderValue = (int)item.PropValue;
                            this.ledColourSave = RRXLedColourUtil.CalculateColourBytes(this.ledColourSliderValue, this.ledBrightnessSliderValue);
                            this.SetLedColour();
                            break;

                        default:
                            break;
                    }
                    break;
                case HwFwPropCat.MODULE_INFORMATION:
                    switch (prop)
                    {
                        case HwFwProp.XMOS_FIRMWARE_DOWNLOAD:
                            // The first two download rows install a primary .bin image; the third
                            // sets IsSecondary and installs a .hex image, which changes the file
                            // prefix FwUpdate looks for.
                            this.devProps.IsSecondary = false;
                            this.FwUpdate(FirmwareInstallation.FileFormat.bin);
                            break;
                        case HwFwProp.TI_TIVA_FIRMWARE_DOWNLOAD:
                            this.devProps.IsSecondary = false;
                            this.FwUpdate(FirmwareInstallation.FileFormat.bin);
                            break;
                        case HwFwProp.TI_CC_FIRMWARE_DOWNLOAD:
                            this.devProps.IsSecondary = true;
                            this.FwUpdate(FirmwareInstallation.FileFormat.hex);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each storyboard is looked up by resource key; the reset and blink animations pause on
        /// mouse leave, so they resume where they stopped.
        /// </summary>
        private void UcResetButtonMouseEnter(object sender, MouseEventArgs e) => ((DmStoryboard)this.TryFindResource("sbUcReset")).StartAnimation(this, "spinUcReset");

        private void UcResetButtonMouseLeave(object sender, MouseEventArgs e) => ((DmStoryboard)this.TryFindResource("sbUcReset")).Pause(this);

        private void BlinkButtonMouseEnter(object sender, MouseEventArgs e) => ((DmStoryboard)this.TryFindResource("sbBlink")).StartAnimation(this, "pulseBlink");

        private void BlinkButtonMouseLeave(object sender, MouseEventArgs e) => ((DmStoryboard)this.TryFindResource("sbBlink")).Pause(this);

        private void FwUpdateButtonMouseEnter(object sender, MouseEventArgs e) => ((DmStoryboard)this.TryFindResource("sbFwUpdate")).StartAnimation(this, "bounceFwUpdate");

        /// <summary>
        /// Unlike the other two animations, the firmware bounce is stopped rather than paused, so
        /// it restarts from the beginning.
        /// </summary>
        private void FwUpdateButtonMouseLeave(object sender, MouseEventArgs e) => ((DmStoryboard)this.TryFindResource("sbFwUpdate")).Stop(this);

        /// <summary>
        /// The custom title bar follows the window's activation state.
        /// </summary>
        private void WindowActivated(object sender, EventArgs e) => this.WinTitleBar.TitleBarActivated();

        private void WindowDeactivated(object sender, EventArgs e) => this.WinTitleBar.TitleBarDeactivated();
    }
}
