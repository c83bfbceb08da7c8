namespace ObvaRo.DeviceManager.FirmwareInstall{
    partial class FirmwareInstallDialog{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label factImgLbl;
        private System.Windows.Forms.Label factImgLblText;
        private System.Windows.Forms.Label mainImgLbl;
        private System.Windows.Forms.Label mainImgLblText;
        private System.Windows.Forms.Label deviceLbl;
        private System.Windows.Forms.Label ipLbl;
        private System.Windows.Forms.Label firmwareLbl;
        private System.Windows.Forms.Label deviceLblText;
        private System.Windows.Forms.Label ipLblText;
        private System.Windows.Forms.Label firmwareLblText;
        private System.Windows.Forms.Label memChipLbl;
        private System.Windows.Forms.Label memChipLblText;
        private System.Windows.Forms.ListView fwListView;
        private System.Windows.Forms.ColumnHeader infoColumn;
        private System.Windows.Forms.ColumnHeader installColumn;
        private System.Windows.Forms.ImageList imageList;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed, else false.</param>
        protected override void Dispose(bool disposing){
            if (disposing && components != null){
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent(){
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareInstallDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.factImgLbl = new System.Windows.Forms.Label();
            this.factImgLblText = new System.Windows.Forms.Label();
            this.mainImgLbl = new System.Windows.Forms.Label();
            this.mainImgLblText = new System.Windows.Forms.Label();
            this.deviceLbl = new System.Windows.Forms.Label();
            this.ipLbl = new System.Windows.Forms.Label();
            this.firmwareLbl = new System.Windows.Forms.Label();
            this.deviceLblText = new System.Windows.Forms.Label();
            this.ipLblText = new System.Windows.Forms.Label();
            this.firmwareLblText = new System.Windows.Forms.Label();
            this.memChipLbl = new System.Windows.Forms.Label();
            this.memChipLblText = new System.Windows.Forms.Label();
            this.fwListView = new System.Windows.Forms.ListView();
            this.infoColumn = new System.Windows.Forms.ColumnHeader();
            this.installColumn = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(408, 426);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // factImgLbl
            // 
            this.factImgLbl.AutoSize = true;
            this.factImgLbl.Location = new System.Drawing.Point(137, 95);
            this.factImgLbl.Name = "factImgLbl";
            this.factImgLbl.Size = new System.Drawing.Size(77, 13);
            this.factImgLbl.TabIndex = 3;
            this.factImgLbl.Text = "Factory Image:";
            // 
            // factImgLblText
            // 
            this.factImgLblText.AutoSize = true;
            this.factImgLblText.Location = new System.Drawing.Point(216, 95);
            this.factImgLblText.Name = "factImgLblText";
            this.factImgLblText.Size = new System.Drawing.Size(27, 13);
            this.factImgLblText.TabIndex = 4;
            this.factImgLblText.Text = "N/A";
            // 
            // mainImgLbl
            // 
            this.mainImgLbl.AutoSize = true;
            this.mainImgLbl.Location = new System.Drawing.Point(151, 120);
            this.mainImgLbl.Name = "mainImgLbl";
            this.mainImgLbl.Size = new System.Drawing.Size(65, 13);
            this.mainImgLbl.TabIndex = 5;
            this.mainImgLbl.Text = "Main Image:";
            // 
            // mainImgLblText
            // 
            this.mainImgLblText.AutoSize = true;
            this.mainImgLblText.Location = new System.Drawing.Point(216, 120);
            this.mainImgLblText.Name = "mainImgLblText";
            this.mainImgLblText.Size = new System.Drawing.Size(27, 13);
            this.mainImgLblText.TabIndex = 6;
            this.mainImgLblText.Tag = "";
            this.mainImgLblText.Text = "N/A";
            // 
            // deviceLbl
            // 
            this.deviceLbl.AutoSize = true;
            this.deviceLbl.Location = new System.Drawing.Point(145, 20);
            this.deviceLbl.Name = "deviceLbl";
            this.deviceLbl.Size = new System.Drawing.Size(71, 13);
            this.deviceLbl.TabIndex = 8;
            this.deviceLbl.Text = "Device Type:";
            // 
            // ipLbl
            // 
            this.ipLbl.AutoSize = true;
            this.ipLbl.Location = new System.Drawing.Point(154, 45);
            this.ipLbl.Name = "ipLbl";
            this.ipLbl.Size = new System.Drawing.Size(61, 13);
            this.ipLbl.TabIndex = 9;
            this.ipLbl.Text = "IP Address:";
            // 
            // firmwareLbl
            // 
            this.firmwareLbl.AutoSize = true;
            this.firmwareLbl.Location = new System.Drawing.Point(121, 70);
            this.firmwareLbl.Name = "firmwareLbl";
            this.firmwareLbl.Size = new System.Drawing.Size(89, 13);
            this.firmwareLbl.TabIndex = 10;
            this.firmwareLbl.Text = "Current Firmware:";
            // 
            // deviceLblText
            // 
            this.deviceLblText.AutoSize = true;
            this.deviceLblText.Location = new System.Drawing.Point(216, 20);
            this.deviceLblText.Name = "deviceLblText";
            this.deviceLblText.Size = new System.Drawing.Size(27, 13);
            this.deviceLblText.TabIndex = 11;
            this.deviceLblText.Text = "N/A";
            // 
            // ipLblText
            // 
            this.ipLblText.AutoSize = true;
            this.ipLblText.Location = new System.Drawing.Point(216, 45);
            this.ipLblText.Name = "ipLblText";
            this.ipLblText.Size = new System.Drawing.Size(27, 13);
            this.ipLblText.TabIndex = 12;
            this.ipLblText.Text = "N/A";
            // 
            // firmwareLblText
            // 
            this.firmwareLblText.AutoSize = true;
            this.firmwareLblText.Location = new System.Drawing.Point(216, 70);
            this.firmwareLblText.Name = "firmwareLblText";
            this.firmwareLblText.Size = new System.Drawing.Size(27, 13);
            this.firmwareLblText.TabIndex = 13;
            this.firmwareLblText.Text = "N/A";
            // 
            // memChipLbl
            // 
            this.memChipLbl.AutoSize = true;
            this.memChipLbl.Location = new System.Drawing.Point(142, 145);
            this.memChipLbl.Name = "memChipLbl";
            this.memChipLbl.Size = new System.Drawing.Size(71, 13);
            this.memChipLbl.TabIndex = 14;
            this.memChipLbl.Text = "Memory Chip:";
            // 
            // memChipLblText
            // 
            this.memChipLblText.AutoSize = true;
            this.memChipLblText.Location = new System.Drawing.Point(216, 145);
            this.memChipLblText.Name = "memChipLblText";
            this.memChipLblText.Size = new System.Drawing.Size(27, 13);
            this.memChipLblText.TabIndex = 15;
            this.memChipLblText.Text = "N/A";
            // 
            // fwListView
            // 
            this.fwListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.fwListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]{
                this.infoColumn,
                this.installColumn});
            this.fwListView.FullRowSelect = true;
            this.fwListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.fwListView.Location = new System.Drawing.Point(23, 176);
            this.fwListView.Name = "fwListView";
            this.fwListView.Size = new System.Drawing.Size(460, 232);
            this.fwListView.SmallImageList = this.imageList;
            this.fwListView.TabIndex = 16;
            this.fwListView.UseCompatibleStateImageBehavior = false;
            this.fwListView.View = System.Windows.Forms.View.Details;
            this.fwListView.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.FwListViewColumnWidthChanging);
            // 
            // infoColumn
            // 
            this.infoColumn.Text = "Available Firmware";
            this.infoColumn.Width = 315;
            // 
            // installColumn
            // 
            this.installColumn.Text = "Install";
            this.installColumn.Width = 121;
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageSize = new System.Drawing.Size(1, 25);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FirmwareInstallDialog
            // 
            this.AcceptButton = this.cancelButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(504, 461);
            this.Controls.Add(this.fwListView);
            this.Controls.Add(this.memChipLblText);
            this.Controls.Add(this.memChipLbl);
            this.Controls.Add(this.firmwareLblText);
            this.Controls.Add(this.ipLblText);
            this.Controls.Add(this.deviceLblText);
            this.Controls.Add(this.firmwareLbl);
            this.Controls.Add(this.ipLbl);
            this.Controls.Add(this.deviceLbl);
            this.Controls.Add(this.mainImgLblText);
            this.Controls.Add(this.mainImgLbl);
            this.Controls.Add(this.factImgLblText);
            this.Controls.Add(this.factImgLbl);
            this.Controls.Add(this.cancelButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(520, 1080);
            this.MinimumSize = new System.Drawing.Size(520, 500);
            this.Name = "FirmwareInstallDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Firmware Management";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FirmwareDialogFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
