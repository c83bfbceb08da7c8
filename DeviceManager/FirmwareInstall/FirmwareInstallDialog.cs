/*
 * Shows the firmware details of one or more devices and lets the user install a version found
 * online. The constructor connects a single device, reads its installed version into the labels,
 * then starts a background search. That search hands its result back to the UI thread through
 * Invoke, which fills the list and adds a clickable button column. A click downloads a zip to the
 * temp folder and installs it on each device in turn, raising FwInstallCompleted per device, then
 * deletes the zip and closes with OK. The shared cancellation token lets closing the form silence
 * the search's later UI work.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JetBrains.Annotations;
using ObvaRo.Config;
using ObvaRo.DeviceManager.ListViewExtender;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.FlashLib.Flash;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.Gui;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.Util;

namespace ObvaRo.DeviceManager.FirmwareInstall{
    /// <summary>
    /// Dialog class for firmware installation.
    /// </summary>
    public partial class FirmwareInstallDialog : Form {

        /// <summary>
        /// Created only once the list has been filled, so it stays null until a search returns
        /// versions.
        /// </summary>
        private ListViewButtonColumn buttonColumn;
        /// <summary>
        /// Cancelled only in FirmwareDialogFormClosing; the search and list-filling code check it
        /// to stop before touching the form.
        /// </summary>
        private readonly CancellationTokenSource ts = new CancellationTokenSource();
        /// <summary>
        /// Set only when exactly one device is given and its version string parses; otherwise null,
        /// which makes every list row read "Select".
        /// </summary>
        private readonly System.Version currentVersion;
        /// <summary>
        /// Remains null when the constructor returns early after a failed connect, which the
        /// closing handler tolerates through its null-conditional check.
        /// </summary>
        private readonly Task fwUpdateSearchTask;

        /// <summary>
        /// Firmware install dialog class constructor.
        /// </summary>
        /// <param name="rrs">List of ObvaRo objects (devices) whose firmware you want to install.</param>
        /// <param name="devProps">The device properties object of the ObvaRo.</param>
        /// <param name="fileFormat">The firmware install file format.</param>
        /// <param name="parentProps">Dimensions of the parent caller, used to determine where the Dialog is to be placed.</param>
        public FirmwareInstallDialog(IList<IObvaRo> rrs, DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat, (Point, Size) parentProps = default((Point, Size))){
            InitializeComponent();
            // Must be assigned first, since SetInfo, the search and all the click handling read
            // this list.
            RedRats = rrs ?? throw new ArgumentNullException(nameof(rrs));
            FlashInfo flashInfo = null;
            string firmwareInfo = null;
            // Get the dialog start position on a best efforts basis.
            GetStartPosition(parentProps);
            // Only a single device is connected and queried; with several, flashInfo and
            // firmwareInfo stay null and the labels keep their "N/A" text.
            if (RedRats.Count == 1){
                var rr = RedRats.First();
                if (!rr.IsConnected()){
                    try{
                        rr.Connect();
                    }
                    catch (Exception e){
                        CustomMessageBox.ShowDialog(e.Message, "Cannot connect to device: " + rrs.First().LocationInformation.Name, CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                        // Returning here skips SetInfo and the search, leaving an empty dialog
                        // whose Cancel still closes it.
                        return;
                    }
                }

                // A secondary USB_TIRX has no flash info to read, so its version comes from the
                // firmware service instead.
                if (!(devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.USB_TIRX && devProps.IsSecondary)){
                    var isMk3 = devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.USB_TIRX || devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.STM32F
                                || devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR_MKV || devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR_MKV_BLUETOOTH;   // a module: FirmwareInstallation's rule
                    flashInfo = FirmwareInstallation.GetFlashInfo(rr.LocationInformation, isMk3, devProps.ModuleId);
                    firmwareInfo = GetFirmwareVersionString(flashInfo);
                }
                else
                    firmwareInfo = GetTiCcFirmwareInfo(rr.LocationInformation, devProps.ModuleId);

                // May yield null if the string cannot be parsed, which disables the
                // upgrade/downgrade comparison in ListFirmware.
                currentVersion = FirmwareVersionUtil.GetFirmwareVersion(firmwareInfo);
            }

            SetInfo(flashInfo, firmwareInfo, devProps);
            CreateHandle(); // the search below Invokes on this form: its window must exist before it ends

            // The flash id is passed only when flash info was read. The token given here governs
            // only whether the task starts, because DoSearch itself does not receive it.
            fwUpdateSearchTask = Task.Factory.StartNew(() => { DoFwUpdateSearch(devProps, fileFormat, flashInfo?.FlashId); }, ts.Token);
        }

        private void GetStartPosition([NotNull] (Point, Size) parentProps){
            // A default point or size means no parent was given, so the form centres on its
            // parent.
            if (parentProps.Item1 == default(Point) || parentProps.Item2 == default(Size))
                StartPosition = FormStartPosition.CenterParent;
            else{
                // Places the dialog 10 pixels right of the parent and vertically centred on it;
                // with the parent at (100,200) sized 400x300 and the dialog 500 high, the result
                // is (510, 100).
                var xPos = parentProps.Item1.X + parentProps.Item2.Width + 10;
                var yPos = parentProps.Item1.Y + parentProps.Item2.Height / 2 - Size.Height / 2;
                Location = new Point(xPos, yPos);
            }
        }

        private static string GetTiCcFirmwareInfo(LocationInfo locInfo, int? moduleId){
            var mt = new ModuleTarget{IsTarget = true, ModuleId = moduleId};
            // The firmware service is disposed as soon as the version string has been read.
            using (var fwt = FirmwareServiceFactory.CreateFirmwareService(locInfo, mt))
                return fwt.GetTiCcFirmwareInfo().FirmwareVersion;
        }

        private void SetInfo([CanBeNull] FlashInfo flashInfo, string firmwareInfo, DeviceProperties devProps){
            // USB_TIRX and STM32F are shown as module boards; any other product shows its id name
            // with underscores turned into hyphens, so RR_MKV appears as RR-MKV.
            if (!(devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.USB_TIRX || devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.STM32F)){
                deviceLblText.Text = devProps.ProductDescriptor.Pid.ToString().Replace("_", "-");
                if (flashInfo != null){
                    // A flash id missing from FlashIds gives a null name, leaving the memory chip
                    // label at "N/A".
                    var s = Enum.GetName(typeof(FlashLib.FlashLibDefs.FlashIds), flashInfo.FlashId);
                    if (s != null) memChipLblText.Text = s.Replace("_", " ");
                }
            }
            else{
                // Moves the label 5 pixels left to make room for the longer caption.
                deviceLbl.Location = new Point(deviceLbl.Location.X - 5, deviceLbl.Location.Y);
                deviceLbl.Text = @"Module Board:";
                deviceLblText.Text = devProps.ModuleType.ToString();
                memChipLbl.Visible = false;
                memChipLblText.Visible = false;
                if (devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.USB_TIRX && devProps.IsSecondary){
                    factImgLbl.Visible = false;
                    factImgLblText.Visible = false;
                    mainImgLbl.Visible = false;
                    mainImgLblText.Visible = false;
                }
            }

            // In bulk mode only the product-level labels are filled, because there is no single
            // device to describe.
            if (RedRats.Count != 1) return;

            // The IP address appears only for devices reached over the network; others keep "N/A".
            if (RedRats.First().LocationInformation is ObvaRo4IpLocationInfo lInfo)
                ipLblText.Text = lInfo.IPAddress.ToString();
            firmwareLblText.Text = firmwareInfo;
            // && binds tighter than ||, so this returns for a secondary USB_TIRX or whenever no
            // flash info was read.
            if (devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.USB_TIRX && devProps.IsSecondary || flashInfo == null) return;
            // A Factory value of 0 fills the main image label and 1 fills the factory image label.
            // Any other value throws, which escapes the constructor.
            foreach (var v in flashInfo.Details)
                switch (v.Factory){
                    case 0:
                        mainImgLblText.Text = v.Version.ToString();
                        break;
                    case 1:
                        factImgLblText.Text = v.Version.ToString();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
        }

        private void DoFwUpdateSearch(DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat, int? flashId){
            UpdateInfo firmwareList = null;
            try{
                firmwareList = FirmwareUpdateSearch.DoSearch(devProps, flashId);
            }
            catch (Exception e){
                // Once the form is closing, a failed search is dropped silently instead of raising
                // an error box over a closing dialog.
                if (ts.Token.IsCancellationRequested) return;
                CustomMessageBox.ShowDialog(e.Message, "Search for available firmware failed", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
            }

            // Skips marshalling back onto a form that has begun closing. A failed search still
            // reaches Invoke, but with a null list nothing happens.
            if (ts.Token.IsCancellationRequested) return;
                
            // ListFirmware touches controls, so it must run on the UI thread. This is why the
            // constructor creates the window handle before starting the search.
            Invoke((MethodInvoker) delegate{
                if (firmwareList?.Versions != null)
                    ListFirmware(firmwareList, devProps, fileFormat); });
        }

        private static string GetFirmwareVersionString(FlashInfo flashInfo){
            var bracket = flashInfo?.FirmwareVersion?.IndexOf(" (c)", StringComparison.Ordinal) ?? -1;
            return bracket < 0 ? flashInfo?.FirmwareVersion : flashInfo.FirmwareVersion.Substring(0, bracket);
        }

        /// <summary>
        /// List firmware found, if newer than currently installed on the device/s.
        /// </summary>
        /// <param name="firmwareList">Available firmware list.</param>
        /// <param name="devProps">The device properties.</param>
        /// <param name="fileFormat">The firmware file format.</param>
        private void ListFirmware(UpdateInfo firmwareList, DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat){
            // Rows are rebuilt from scratch for each search result.
            fwListView.Items.Clear();
            foreach (var fwItem in firmwareList.Versions){
                var sv = FirmwareVersionUtil.GetFirmwareVersion(fwItem.Version);
                var text = fwItem.Version;
                var buttonText = "";
                // The button text is worked out only for a single device that is not in factory
                // mode and where both versions parse. With current 2.1, 2.3 gets "Upgrade", 1.9
                // gets "Downgrade", and 2.1 gets no button but a " (Current Version)" suffix.
                if (RedRats.Count == 1 && !RedRats.First().LocationInformation.IsFactoryMode &&
                    currentVersion != null && sv != null){
                    if (currentVersion.CompareTo(sv) > 0)
                        buttonText = "Downgrade";
                    else if (currentVersion.CompareTo(sv) < 0)
                        buttonText = "Upgrade";
                    else
                        text += @" (Current Version)";
                }
                else
                    buttonText = "Select";

                // Stops mid-list when the dialog is closing, and also skips adding the button
                // column.
                if (ts.Token.IsCancellationRequested) return;

                fwListView.Items.Add(text).SubItems.Add(buttonText);
            }

            // Called once per search result, after all rows exist, so the button column covers
            // every row.
            ExtendListView(devProps, fileFormat);
        }

        /// <summary>
        /// Extend the list view to include the required button columns.
        /// </summary>
        /// <param name="devProps">The device properties.</param>
        /// <param name="fileFormat">The firmware file format.</param>
        private void ExtendListView(DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat){
            var extender = new ListViewExtender.ListViewExtender(fwListView);
            // The 1 passed here is the index of installColumn within fwListView.Columns.
            buttonColumn = new ListViewButtonColumn(1){
                FixedWidth = true
            };
            // The lambda captures devProps and fileFormat, so later clicks install for the same
            // device description that was searched.
            buttonColumn.Click += (_, e) => FwListViewClick(e, devProps, fileFormat);
            extender.AddColumn(buttonColumn);
        }

        /// <summary>
        /// Firmware install dialog list view column event handler.
        /// </summary>
        /// <param name="e">The list view event args.</param>
        /// <param name="devProps">The device properties.</param>
        /// <param name="fileFormat">The firmware file format.</param>
        private void FwListViewClick(ListViewColumnMouseEventArgs e, DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat){
            // Removes the suffix ListFirmware may have added, recovering the raw version string
            // used both for comparison and for the download file name.
            var strippedFwVersionString = e.Item.Text.Replace(" (Current Version)", "");
            var selectedVersion = FirmwareVersionUtil.GetFirmwareVersion(strippedFwVersionString);
            // A click on the installed version does nothing. In bulk mode currentVersion is null,
            // the comparison yields null rather than 0, and the install proceeds.
            if (currentVersion?.CompareTo(selectedVersion) == 0) return;

            if (CustomMessageBox.ShowDialog("Install Firmware: " + strippedFwVersionString + "?", "Firmware Installation", CustomMessageBox.Buttons.OKCancel, CustomMessageBox.Icon.Question) != DialogResult.OK) return;
                
            string zipFileName;
            try{
                // The file format's name, lower-cased, becomes part of the downloaded file's name.
                zipFileName = DownloadFirmware(devProps.ProductDescriptor.Pid, devProps.IsSecondary, strippedFwVersionString, fileFormat.ToString().ToLower());
            }
            catch (Exception ex){
                CustomMessageBox.ShowDialog(ex.Message, "Unable to download firmware", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                return;
            }

            // Multi-device mode is passed on to each FirmwareInstallation.Run call.
            var doMultiUpdate = RedRats.Count > 1;
            for (var i = 0; i < RedRats.Count; i++){
                // A null entry triggers its own warning, gets no completion event, and the loop
                // moves on.
                if (RedRats[i] == null){
                    CustomMessageBox.ShowDialog("Bulk firmware updates are not supported for this type of device.", "Cannot update firmware", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                    continue;
                }
                if (!RedRats[i].IsConnected()){
                    try{
                        RedRats[i].Connect();
                    }
                    catch (Exception ex){
                        CustomMessageBox.ShowDialog(ex.Message, "Cannot connect to device: " + RedRats[i].LocationInformation.Name, CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                        // A connection failure is reported as an unsuccessful install so listeners
                        // can mark that device.
                        OnFwInstallCompleted(RedRats[i].LocationInformation.GetUniqueKey(), false);
                        continue;
                    }
                }
                // In bulk mode the title shows progress, for example "Installation 2/3: " followed
                // by the device name.
                var title = RedRats.Count != 1 ? $"Installation {i + 1}/{RedRats.Count}: {RedRats[i].LocationInformation.Name}" : "Installation";
                // Every device receives the same devProps, zip path and format; the devices are
                // installed one after another on this thread.
                var success = FirmwareInstallation.Run(RedRats[i], this, title, (devProps, zipFileName, fileFormat), doMultiUpdate);
                OnFwInstallCompleted(RedRats[i].LocationInformation.GetUniqueKey(), success);
            }

            // Runs after the loop whatever the per-device results were, so the dialog always
            // closes with OK once an install was attempted.
            OnAllFwInstallsCompleted(zipFileName);
        }

        private static string DownloadFirmware(ProductDescriptor.ProductId productId, bool isSecondary, string fwString, string fileFormat){
            var fileName = FirmwareVersionUtil.GetFirmwareFileName(productId, isSecondary, fwString, fileFormat);
            var fullFileNameZip = fileName + ".zip";
            // GetTempPath ends with a directory separator, so plain concatenation forms a valid
            // path.
            var fullFileNameZipTemp = System.IO.Path.GetTempPath() + fullFileNameZip;
            if (System.IO.File.Exists(fullFileNameZipTemp)) System.IO.File.Delete(fullFileNameZipTemp);   // always the site's copy
            // Any download error propagates to FwListViewClick, which shows it and installs
            // nothing.
            using (var client = new WebClient()){
                client.DownloadFile(@"http://www.device-vendor.example/downloads/firmware/" + fullFileNameZip, fullFileNameZipTemp);
            }

            return fullFileNameZipTemp;
        }

        /// <summary>
        /// Allow user to cancel the dialog.
        /// </summary>
        /// <param name="sender">The control firing the event.</param>
        /// <param name="e">The event args.</param>
        private void CancelButtonClick(object sender, EventArgs e){
            Close();
        }

        /// <summary>
        /// Event handler to suppress the user resizing.
        /// </summary>
        /// <param name="sender">Control firing term event.</param>
        /// <param name="e">Event args.</param>
        private void FwListViewColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e){
            // Cancelling the event and restoring the old width keeps the column sizes fixed.
            e.Cancel = true;
            e.NewWidth = fwListView.Columns[e.ColumnIndex].Width;
        }

        private void FirmwareDialogFormClosing(object sender, FormClosingEventArgs e){
            // The token is cancelled only while the search task is actually running.
            if (fwUpdateSearchTask?.Status != TaskStatus.Running) return;
            ts.Cancel();
        }

        /// <summary>
        /// Fired when a firmware install completes across multiple devices.
        /// </summary>
        /// <remarks>
        /// Key is the particular ObvaRo device unique key.
        /// </remarks>
        public event Action<string, bool> FwInstallCompleted;

        /// <summary>
        /// List of ObvaRo devices being addressed by the installation dialog.
        /// </summary>
        public IList<IObvaRo> RedRats { get; }

        /// <summary>
        /// Fire the event used to communicate that a ObvaRo device firmware installation is completed in a bulk operation.
        /// </summary>
        /// <param name="rrUniqueKey">The ObvaRo device unique key.</param>
        /// <param name="fwSuccess">Status of the firmware install on the device.</param>
        private void OnFwInstallCompleted(string rrUniqueKey, bool fwSuccess){
            // Raised once per attempted device, keyed by its unique location key.
            FwInstallCompleted?.Invoke(rrUniqueKey, fwSuccess);
        }

        private void OnAllFwInstallsCompleted(string fileFullNameZip){
            // Removes the downloaded zip from the temp folder once every device has been handled.
            if (fileFullNameZip != null && System.IO.File.Exists(fileFullNameZip))
                System.IO.File.Delete(fileFullNameZip);
            // Setting DialogResult before Close reports success to a caller that showed the dialog
            // modally.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
