using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Gui;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.Util;

namespace ObvaRo.DeviceManager.FirmwareInstall
{
    public class BulkInstallDialog : Form
    {
        private string fileName;
        /// <summary>
        /// This is static, so every dialog shares one value and each constructor overwrites it.
        /// </summary>
        private static OptionValues.FwUpdateSourceType fwUpdateSource;
        internal bool NewDeviceSearch;
        private ProgressBarDialog pbDlg;
        private IEnumerable<LocationInfo> listedLocInfos;   // the devices of the type chosen last

        private IContainer components;
        private ComboBox rrTypeComboBox;
        private Button fwUpdateButton;
        private ListView rrTypeListView;
        private ColumnHeader nameColumn;
        private Button closeButton;
        private CheckBox selAllCheckBox;
        private Label devTypeLabel;
        private ColumnHeader fwVerColumn;

        /// <summary>
        /// Items for display in device type combo-box.
        /// </summary>
        private struct RrTypeDdItem
        {
            internal readonly LocationInfo.ObvaRoType RrType;

            public RrTypeDdItem(LocationInfo.ObvaRoType rrType)
            {
                RrType = rrType;
            }
            /// <summary>
            /// Any type other than ObvaRo4x is shown as "ObvaRo-X".
            /// </summary>
            public override string ToString() => RrType == LocationInfo.ObvaRoType.ObvaRo4x ? "irNetBox MK-IV" : "ObvaRo-X";
        }

        public BulkInstallDialog(IList<LocationInfo> rrLocInfoList, OptionValues.FwUpdateSourceType fwUpdateSourceType)
        {
            InitializeComponent();
            fwUpdateSource = fwUpdateSourceType;
            var rrTypeList = new[]
                {LocationInfo.ObvaRoType.ObvaRo4xUsbAndObvaRo4XIp, LocationInfo.ObvaRoType.ObvaRo4x};
            foreach (var rrType in rrTypeList)
            {
                rrTypeComboBox.Items.Add(new RrTypeDdItem(rrType));
            }

            // The handler captures the list given to the constructor and filters it again on every
            // selection change.
            rrTypeComboBox.SelectedIndexChanged += (_, __)
                => RrTypeComboBoxSelectedIndexChanged(rrLocInfoList);
        }

        private void RrTypeComboBoxSelectedIndexChanged(IEnumerable<LocationInfo> rrLocInfoList)
        {
            // If Select All was checked, clearing it fires its handler, which unchecks the rows
            // still listed.
            selAllCheckBox.Checked = false;
            var rrTypeLocInfoList = new List<LocationInfo>();
            switch (((RrTypeDdItem) rrTypeComboBox.SelectedItem).RrType)
            {
                case LocationInfo.ObvaRoType.ObvaRo4xUsbAndObvaRo4XIp:
                    IEnumerable<LocationInfo> rr4List = rrLocInfoList.Where(li => li is ObvaRoXIpLocationInfo || li is ObvaRoXUsbLocationInfo);
                    rrTypeLocInfoList.AddRange(rr4List);
                    break;
                case LocationInfo.ObvaRoType.ObvaRo4x:
                    var rr4XList = rrLocInfoList.OfType<ObvaRo4XSLocationInfo>();
                    rrTypeLocInfoList.AddRange(rr4XList);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A new list is built on every selection, so comparing references in ListRRs tells
            // whether it is still the latest choice, even when the same type is chosen again.
            listedLocInfos = rrTypeLocInfoList;
            // Listing runs off the UI thread, and every control change goes through Invoke.
            Task.Run(() => ListRRs(rrTypeLocInfoList));
        }

        /// <summary>
        /// Populate the control showing the list off connected devices of selected type
        /// </summary>
        private void ListRRs(IEnumerable<LocationInfo> rrTypeLocInfoList)
        {
            // The list is cleared only if it is still the current one, because a newer selection
            // clears the list itself.
            rrTypeListView.Invoke((Action) delegate { if (rrTypeLocInfoList == listedLocInfos) rrTypeListView.Items.Clear(); });

            foreach (var lvi in rrTypeLocInfoList.Select(locInfo => new RrTypeListViewItem(locInfo)))
            {
                // Each row's SetGui runs in its own task, so rows appear in the order they finish,
                // not in list order.
                Task.Run(() =>
                {
                    lvi.SetGui();
                    rrTypeListView.Invoke((Action)delegate
                    {
                        if (rrTypeLocInfoList != listedLocInfos) return;   // another type was chosen since
                        rrTypeListView.Items.Add(lvi);
                        rrTypeListView.Refresh();
                    });
                });
            }
        }

        private void FwUpdateButtonClick(object sender, EventArgs e)
        {
            // USB X entries are swapped for the ObvaRoX instance at the same location. Null
            // entries are allowed and are later reported as unsupported.
            var checkedRrs = rrTypeListView.Items.Cast<RrTypeListViewItem>()
                .Where(li => li.Checked)
                .Select(lvi => lvi.Obvaro is ObvaRoXUsbDevice ? ObvaRoX.GetInstance(lvi.Obvaro.LocationInformation) : lvi.Obvaro)
                .ToList();

            // Get DeviceInformation for first non-zero DeviceInformation - it is not set for devices in "factory mode" and therefore can't be used.
            var devInfo = checkedRrs.FirstOrDefault(rr => rr != null)?.DeviceInformation;
            // When no entry is non-null (or none is checked), the loop below only shows the
            // unsupported message for each null entry.
            if (devInfo == null)
            {
                BulkFirmwareInstallation(checkedRrs, new DeviceProperties(), FirmwareInstallation.FileFormat.bin);   // shows each as not supported
                return;
            }
            var i = 0;
            // Devices reporting version 0.0 are skipped. If every device does, the last value read
            // is used anyway. A null entry keeps the previous value: versions [0.0, null, 2.1] end
            // on 2.1.
            while (devInfo.ProductDescriptor.Version.Equals(new Version(0, 0)))
            {
                i++;
                if (i == checkedRrs.Count)
                {
                    // factory mode
                    break;
                }
                devInfo = checkedRrs.ElementAt(i)?.DeviceInformation ?? devInfo;
            }

            // Only ProductDescriptor and MicroType are carried over. The file filter and download
            // name depend on the Pid.
            var devProps = new DeviceProperties {ProductDescriptor = devInfo.ProductDescriptor, MicroType = devInfo.MicroType};
            FwUpgrade(checkedRrs, devProps, FirmwareInstallation.FileFormat.bin);
        }

        private void FwUpgrade(IList<IObvaRo> rrs, DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat)
        {
            switch (fwUpdateSource)
            {
                case OptionValues.FwUpdateSourceType.DIRECTORY:
                    // The filter matches "<prefix>.*.bin.zip" for the product's prefix.
                    var openFileDialog = new OpenFileDialog
                    {
                        Filter = @"Zip " + fileFormat + @" files|" + FirmwareVersionUtil.GetFilePrefix(devProps.ProductDescriptor.Pid, devProps.IsSecondary) + @".*." + fileFormat + @".zip",
                        RestoreDirectory = true,
                        Title = @"Select firmware to install"
                    };
                    var result = openFileDialog.ShowDialog();
                    // The path is kept in the field because BulkFirmwareInstallation reads it from
                    // there.
                    fileName = openFileDialog.FileName;
                    if (result != DialogResult.OK || fileName == null)
                    {
                        return;
                    }
                    // The prompt shows the file name without its directory or ".zip".
                    if (CustomMessageBox.ShowDialog("Install Firmware: " + System.IO.Path.GetFileName(fileName.Replace(".zip", "")) + "?", "Firmware Installation", CustomMessageBox.Buttons.OKCancel, CustomMessageBox.Icon.Question) != DialogResult.OK)
                    {
                        return;
                    }

                    BulkFirmwareInstallation(rrs, devProps, fileFormat);
                    
                    break;
                case OptionValues.FwUpdateSourceType.URL:
                    // Passing this dialog's Location and Size places the install dialog to its
                    // right.
                    var fwInstallDialog = new FirmwareInstallDialog(rrs, devProps, fileFormat, (Location, Size));
                    // Results for each device come back through this event so the rows here get
                    // coloured.
                    fwInstallDialog.FwInstallCompleted += OnFwInstallCompleted;
                    var installResult = fwInstallDialog.ShowDialog();
                    fwInstallDialog.Dispose();
                    if (installResult != DialogResult.OK)
                    {
                        return;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // This is reached only when the chosen path ran to the end, not when the user
            // cancelled. It flags that factory-mode devices need a new device search.
            NewDeviceSearch = rrs.Any(x => x.LocationInformation.IsFactoryMode);
        }

        private void BulkFirmwareInstallation(IList<IObvaRo> rrs, DeviceProperties devProps, FirmwareInstallation.FileFormat fileFormat)
        {
            // Devices are installed one at a time, in the order they were checked.
            for (var i = 0; i < rrs.Count; i++)
            {
                if (rrs[i] == null)
                {
                    CustomMessageBox.ShowDialog("Bulk firmware updates are not supported for this type of device.",
                        "Cannot update firmware", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
                    continue;
                }

                var fwSuccess = false;
                try
                {
                    // A failure in Connect or in the install itself lands in the catch below. Both
                    // are shown under the connect-failure title.
                    rrs[i].Connect();
                    var title = $"Installation {i + 1}/{rrs.Count}: {rrs[i].LocationInformation.Name}";
                    // The final true is the flag FirmwareInstallDialog passes as doMultiUpdate,
                    // and it is always set here.
                    fwSuccess = FirmwareInstallation.Run(rrs[i], this, title, (devProps, fileName, fileFormat), true);
                }
                catch (Exception exc)
                {
                    CustomMessageBox.ShowDialog(exc.Message, $"Cannot connect to device: {rrs[i].LocationInformation.Name}", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                    fwSuccess = false;
                }
                finally
                {
                    // Every non-null device reports a result, failures included, so each of their
                    // rows is coloured.
                    OnFwInstallCompleted(rrs[i].LocationInformation.GetUniqueKey(), fwSuccess);
                }
            }
        }

        private void OnFwInstallCompleted(string rrUniqueKey, bool fwSuccess)
        {
            // Single throws unless exactly one row carries this key.
            var rrListViewItem = rrTypeListView.Items.Cast<RrTypeListViewItem>().Single(x => x.Obvaro.LocationInformation.GetUniqueKey().Equals(rrUniqueKey));
            if (fwSuccess)
            {
                if (LocationInfo.IsObvaRoX_USB(rrListViewItem.Obvaro.LocationInformation.RRType))
                {
                    // After a successful USB X install, a fresh instance for the location replaces
                    // the old one before the version is read again.
                    rrListViewItem.Obvaro = ObvaRoX.GetInstance(rrListViewItem.Obvaro.LocationInformation);
                }
                else if (LocationInfo.IsObvaRo4(rrListViewItem.Obvaro.LocationInformation.RRType))
                {
                    // An ObvaRo4 device gets a fixed wait of 15000 in a modal progress dialog
                    // before its version is re-read.
                    pbDlg = new ProgressBarDialog(this, "Device Restart", "Waiting for restart...", false);
                    pbDlg.RunWait(15000);
                    pbDlg.ShowDialog();
                    pbDlg.Dispose();
                }
                rrListViewItem.UpdateFwVersion();
                // Green marks success and red marks failure.
                rrListViewItem.BackColor = ColorTranslator.FromHtml("#8ef260");
            }
            else
            {
                rrListViewItem.BackColor = ColorTranslator.FromHtml("#f26060");
            }
        }
        
        /// <summary>
        /// Enable/disable start button as required
        /// </summary>
        private void RrListViewItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // The button is enabled only while at least one row is checked.
            fwUpdateButton.Enabled = rrTypeListView.Items.Cast<RrTypeListViewItem>().Any(rrlvi => rrlvi.Checked);
        }

        private void SelAllCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // ToList copies the rows first. Each Checked change goes through
            // RrTypeListViewItemCheck, so disabled rows stay unchecked.
            rrTypeListView.Items.OfType<RrTypeListViewItem>().ToList().ForEach(item =>
            {
                item.Checked = selAllCheckBox.Checked;
            });
        }

        /// <summary>
        /// Check if an item has no firmware and disallow checking it if so
        /// </summary>
        private void RrTypeListViewItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Rows of other types are left alone.
            if (!(rrTypeListView.Items[e.Index] is RrTypeListViewItem item))
            {
                return;
            }
            if (!item.Enabled)
            {
                // Putting back the current value cancels the change for a disabled row.
                e.NewValue = e.CurrentValue;
            }
        }


        #region Windows Form Designer generated code


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkInstallDialog));
            this.rrTypeComboBox = new System.Windows.Forms.ComboBox();
            this.fwUpdateButton = new System.Windows.Forms.Button();
            this.rrTypeListView = new System.Windows.Forms.ListView();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.fwVerColumn = new System.Windows.Forms.ColumnHeader();
            this.closeButton = new System.Windows.Forms.Button();
            this.selAllCheckBox = new System.Windows.Forms.CheckBox();
            this.devTypeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // rrTypeComboBox
            // 
            this.rrTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.rrTypeComboBox.FormattingEnabled = true;
            this.rrTypeComboBox.Location = new System.Drawing.Point(169, 23);
            this.rrTypeComboBox.Name = "rrTypeComboBox";
            this.rrTypeComboBox.Size = new System.Drawing.Size(138, 21);
            this.rrTypeComboBox.TabIndex = 0;
            //
            // fwUpdateButton
            //
            this.fwUpdateButton.Enabled = false;
            this.fwUpdateButton.Location = new System.Drawing.Point(335, 22);
            this.fwUpdateButton.Name = "fwUpdateButton";
            this.fwUpdateButton.Size = new System.Drawing.Size(85, 23);
            this.fwUpdateButton.TabIndex = 3;
            this.fwUpdateButton.Text = "Update";
            this.fwUpdateButton.UseVisualStyleBackColor = true;
            this.fwUpdateButton.Click += new System.EventHandler(this.FwUpdateButtonClick);
            //
            // rrTypeListView
            //
            this.rrTypeListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rrTypeListView.CheckBoxes = true;
            this.rrTypeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumn,
            this.fwVerColumn});
            this.rrTypeListView.FullRowSelect = true;
            this.rrTypeListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.rrTypeListView.Location = new System.Drawing.Point(28, 101);
            this.rrTypeListView.Name = "rrTypeListView";
            this.rrTypeListView.Size = new System.Drawing.Size(492, 188);
            this.rrTypeListView.TabIndex = 2;
            this.rrTypeListView.UseCompatibleStateImageBehavior = false;
            this.rrTypeListView.View = System.Windows.Forms.View.Details;
            this.rrTypeListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.RrTypeListViewItemCheck);
            this.rrTypeListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.RrListViewItemChecked);
            this.nameColumn.Text = @"Name";
            this.nameColumn.Width = 170;
            //
            // fwVerColumn
            //
            this.fwVerColumn.Text = @"Firmware Version";
            this.fwVerColumn.Width = 301;
            //
            // closeButton
            //
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.closeButton.Location = new System.Drawing.Point(445, 308);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 4;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            //
            // selAllCheckBox
            //
            this.selAllCheckBox.AutoSize = true;
            this.selAllCheckBox.Location = new System.Drawing.Point(49, 69);
            this.selAllCheckBox.Name = "selAllCheckBox";
            this.selAllCheckBox.Size = new System.Drawing.Size(69, 17);
            this.selAllCheckBox.TabIndex = 1;
            this.selAllCheckBox.Text = "Select all";
            this.selAllCheckBox.UseVisualStyleBackColor = true;
            this.selAllCheckBox.CheckedChanged += new System.EventHandler(this.SelAllCheckBoxCheckedChanged);
            //
            // devTypeLabel
            //
            this.devTypeLabel.AutoSize = true;
            this.devTypeLabel.Location = new System.Drawing.Point(93, 26);
            this.devTypeLabel.Name = "devTypeLabel";
            this.devTypeLabel.Size = new System.Drawing.Size(71, 13);
            this.devTypeLabel.TabIndex = 5;
            this.devTypeLabel.Text = @"Device Type:";
            //
            // BulkInstallDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(546, 343);
            this.Controls.Add(this.devTypeLabel);
            this.Controls.Add(this.selAllCheckBox);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.rrTypeListView);
            this.Controls.Add(this.fwUpdateButton);
            this.Controls.Add(this.rrTypeComboBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(562, 1080);
            this.MinimumSize = new System.Drawing.Size(562, 382);
            this.Name = "BulkInstallDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = @"Bulk Firmware Management";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
