/*
 * Shows a module adaptor's hardware and firmware details grouped by category, and runs firmware
 * installs for the adaptor or for one of its modules. The constructor connects to the adaptor,
 * titles the window, shows the update button only when newer firmware is found, and fills the
 * list. Both install paths end in FwUpdate. It takes the firmware either from a chosen file or
 * through the download dialog, depending on the source last set by UpdateOptions. After an adaptor
 * install the window closes; after a module install the list is rebuilt to show the new version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.DeviceManager.ObvaRo4;
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Gui;
using ObvaRo.Module;
using ObvaRo.ObvaRo4;
using ObvaRo.Util;

namespace ObvaRo.DeviceManager.ModAdaptor
{
    /// <summary>
    /// Hardware/Firmware Info window of a module adaptor: its module boards, and firmware updates of the adaptor and of each module.
    /// </summary>
    public partial class ModAdptHwFwInfoWindow
    {
        /// <summary>
        /// Static, so UpdateOptions changes the source for every window of this type, including
        /// ones already open.
        /// </summary>
        private static OptionValues.FwUpdateSourceType fwUpdateSource;
        private readonly System.Drawing.Icon appIcon;

        public ModuleAdaptor ModuleAdaptor { get; }

        public ModAdptHwFwInfoWindow(ModuleAdaptor modAdpt, OptionValues.FwUpdateSourceType fwUpdateSourceType, System.Drawing.Icon icon)
        {
            InitializeComponent();
            ModuleAdaptor = modAdpt ?? throw new ArgumentNullException(nameof(modAdpt));
            appIcon = icon;
            try
            {
                // The connection must succeed before anything reads from the adaptor. A timeout is
                // rethrown with a note about the adaptor, so construction fails.
                ModuleAdaptor.Connect();
            }
            catch (ObvaRo4CommTimeoutException e)
            {
                throw new ObvaRo4CommTimeoutException(e.Message + " Unable to connect to the module adaptor.");
            }
            // The same text goes both to the custom title bar and to the window's Title.
            WinTitleBar.WinIconAndTitle.TitleTextBlock.Text = Title = $"{ModuleAdaptor.LocationInformation.Name.Trim()}: Hardware/Firmware Info";
            WinTitleBar.WinCaptionButtons.FwUpdateButton.Visibility = FirmwareUpdateSearch.CheckForUpdate(AdaptorProperties(), ModuleAdaptor.FirmwareVersion) ? Visibility.Visible : Visibility.Hidden;
            UpdateOptions(fwUpdateSourceType);
            SetListView();
        }

        public static void UpdateOptions(OptionValues.FwUpdateSourceType fwUpdateSourceType)
        {
            fwUpdateSource = fwUpdateSourceType;
        }

        private DeviceProperties AdaptorProperties()
        {
            return new DeviceProperties { ProductDescriptor = ModuleAdaptor.DeviceInformation.ProductDescriptor, MicroType = ModuleAdaptor.DeviceInformation.MicroType };
        }

        private void SetListView()
        {
            // Built from the adaptor's current boards on each call, so calling it again after an
            // install shows the new versions.
            var items = new HwFwPropertyItems(new RR4HwFwProperties(ModuleAdaptor));
            items.GetModuleInfo(ModuleAdaptor.GetModuleBoards(), true);
            // Each module whose properties could not be read gets its own error box, keyed by its
            // position, before the list is shown.
            foreach (KeyValuePair<int, string> propCat in items.ModulePropCatErrors)
            {
                CustomMessageBox.ShowDialog($"{propCat.Value} - please contact ObvaRo support - support@vendor.example", $"Unable to read module in position: {propCat.Key}", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
            }
            propLv.ItemsSource = items;
            // Grouping by PropCat puts each module's rows under its own heading.
            CollectionViewSource.GetDefaultView(propLv.ItemsSource).GroupDescriptions.Add(new PropertyGroupDescription("PropCat"));
        }

        /// <summary>
        /// A module row's download button: installs the module's main firmware, or its TI CC firmware.
        /// </summary>
        private void PropButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(((FrameworkElement)sender).DataContext is RRProp item))
            {
                return;
            }
            // The module position is the first run of digits in the row's category; for example
            // "Module 3" gives 3, which is then matched against the boards' PositionId.
            int moduleId = int.Parse(Regex.Match(item.PropCat, @"\d+").Value);
            IModuleBoard module = ModuleAdaptor.GetModuleBoards().SingleOrDefault(m => m.PositionId == moduleId);
            if (module == null)
            {
                return;
            }
            // Chosen by the row's label. The TI CC row installs the secondary firmware from a hex
            // file; every other row installs the main firmware from a bin file.
            bool tiCc = item.Prop == "TI CC Firmware Download:";
            FwUpdate(new DeviceProperties
            {
                ProductDescriptor = module.DeviceInformation.ProductDescriptor,
                MicroType = module.DeviceInformation.MicroType,
                ModuleType = module.ModuleType,
                ModuleId = moduleId,
                IsSecondary = tiCc
            }, tiCc ? FirmwareInstallation.FileFormat.hex : FirmwareInstallation.FileFormat.bin);
        }

        private void FwUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            FwUpdate(AdaptorProperties(), FirmwareInstallation.FileFormat.bin);
        }

        private void FwUpdate(DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat)
        {
            try
            {
                switch (fwUpdateSource)
                {
                    case OptionValues.FwUpdateSourceType.DIRECTORY:
                        // The filter lists only zips named after the device's file prefix and
                        // format; with bin the pattern is the prefix followed by ".*.bin.zip".
                        var fileDialog = new System.Windows.Forms.OpenFileDialog
                        {
                            Filter = $"Zip {fileFormat} files|{FirmwareVersionUtil.GetFilePrefix(devProps.ProductDescriptor.Pid, devProps.IsSecondary)}.*.{fileFormat}.zip",
                            RestoreDirectory = true,
                            Title = "Select firmware to install"
                        };
                        // Cancelling the file dialog or the confirmation returns before anything
                        // is installed, and the window is neither closed nor refreshed.
                        if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrEmpty(fileDialog.FileName)
                            || CustomMessageBox.ShowDialog($"Install Firmware: {Path.GetFileName(fileDialog.FileName.Replace(".zip", ""))}?", "Firmware Installation", CustomMessageBox.Buttons.OKCancel, CustomMessageBox.Icon.Question) != System.Windows.Forms.DialogResult.OK)
                        {
                            return;
                        }
                        FirmwareInstallation.Run(ModuleAdaptor, this, "Installation", (devProps, fileDialog.FileName, fileFormat));
                        break;
                    case OptionValues.FwUpdateSourceType.URL:
                        // The download dialog does the install itself; any result other than OK
                        // counts as nothing installed.
                        if (new FirmwareInstallDialog(new List<IObvaRo> { ModuleAdaptor }, devProps, fileFormat).ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        {
                            return;
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // Any failure is shown with the application icon and returns, so the window is
                // neither closed nor refreshed.
                new ExceptionMessageBox(exception) { Icon = appIcon }.ShowDialog();
                return;
            }
            // The adaptor restarts after its own firmware is installed; after a module's, show the module's new version.
            if (devProps.ModuleId == null)
            {
                CloseDlg();
            }
            else
            {
                SetListView();
            }
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            CloseDlg();
        }

        internal void CloseDlg()
        {
            // Goes through the dispatcher, so it can also be called from a thread other than the
            // window's.
            Dispatcher.Invoke(Close);
        }

        private void PropLvPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing the Up and Down keys stops keyboard navigation within the list.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Begins the storyboard on this window, aimed at the element named bounceFwUpdate. The
        /// leave handler's Stop on the same window works because StartAnimation begins it as
        /// controllable.
        /// </summary>
        private void FwUpdateButtonMouseEnter(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbFwUpdate")).StartAnimation(this, "bounceFwUpdate");
        }

        private void FwUpdateButtonMouseLeave(object sender, MouseEventArgs e)
        {
            ((DmStoryboard)TryFindResource("sbFwUpdate")).Stop(this);
        }

        private void ModAdptHwFwInfoWindowActivated(object sender, EventArgs e)
        {
            // Keeps the custom title bar's state in step with the window's activation.
            WinTitleBar.TitleBarActivated();
        }

        private void ModAdptHwFwInfoWindowDeactivated(object sender, EventArgs e)
        {
            WinTitleBar.TitleBarDeactivated();
        }
    }
}
