namespace ObvaRo.DeviceManager.MainWindow
{
    public partial class DeviceManager
    {
        private System.Windows.Forms.StatusBar statusBar;
        internal System.Windows.Forms.ListView deviceListView;
        private System.Windows.Forms.PropertyGrid devicePropertyGrid;
        private System.Windows.Forms.ColumnHeader nameColumnHeader;
        private System.Windows.Forms.ColumnHeader ipColumnHeader;
        private System.Windows.Forms.ColumnHeader descColumnHeader;
        private System.Windows.Forms.MenuStrip deviceMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deviceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem findMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addIpMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem irIOMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hwFwMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setIpViaMacMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
        private System.Windows.Forms.ContextMenuStrip deviceContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem hwFwContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem irIOContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateSearchMenuItem;
        private System.Windows.Forms.ColumnHeader typeHeader;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripMenuItem onlineDocMenuItem;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem webpageContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem configXPortContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bulkFwUpdateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem configXPortMenuItem;
        private System.Windows.Forms.ToolStripMenuItem webpageMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceManager));
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.typeHeader = new System.Windows.Forms.ColumnHeader();
            this.ipColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.descColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.deviceContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.irIOContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hwFwContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.webpageContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configXPortContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.devicePropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.deviceMenuStrip = new System.Windows.Forms.MenuStrip();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addIpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setIpViaMacMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configXPortMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.irIOMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hwFwMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bulkFwUpdateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlineDocMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateSearchMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.webpageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.deviceContextMenuStrip.SuspendLayout();
            this.deviceMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 326);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(943, 22);
            this.statusBar.TabIndex = 0;
            // 
            // deviceListView
            // 
            this.deviceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.nameColumnHeader,
                this.typeHeader,
                this.ipColumnHeader,
                this.descColumnHeader});
            this.deviceListView.ContextMenuStrip = this.deviceContextMenuStrip;
            this.deviceListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.deviceListView.FullRowSelect = true;
            this.deviceListView.Location = new System.Drawing.Point(0, 0);
            this.deviceListView.MultiSelect = false;
            this.deviceListView.Name = "deviceListView";
            this.deviceListView.Size = new System.Drawing.Size(525, 302);
            this.deviceListView.TabIndex = 0;
            this.deviceListView.TabStop = false;
            this.deviceListView.UseCompatibleStateImageBehavior = false;
            this.deviceListView.View = System.Windows.Forms.View.Details;
            this.deviceListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.DeviceListViewColumnClick);
            this.deviceListView.ItemActivate += new System.EventHandler(this.DeviceListViewItemActivate);
            this.deviceListView.SelectedIndexChanged += new System.EventHandler(this.DeviceListViewSelectedIndexChanged);
            this.deviceListView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DeviceListViewKeyUp);
            this.deviceListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DeviceListViewMouseUp);
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.Width = 158;
            // 
            // typeHeader
            // 
            this.typeHeader.Text = "Type";
            this.typeHeader.Width = 103;
            // 
            // ipColumnHeader
            // 
            this.ipColumnHeader.Text = "IP Address";
            this.ipColumnHeader.Width = 104;
            // 
            // descColumnHeader
            // 
            this.descColumnHeader.Text = "Description";
            this.descColumnHeader.Width = 155;
            // 
            // deviceContextMenuStrip
            // 
            this.deviceContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.irIOContextMenuItem,
                this.hwFwContextMenuItem,
                this.webpageContextMenuItem,
                this.configXPortContextMenuItem});
            this.deviceContextMenuStrip.Name = "iRNBContextMenuStrip";
            this.deviceContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.deviceContextMenuStrip.Size = new System.Drawing.Size(204, 92);
            // 
            // irIOContextMenuItem
            // 
            this.irIOContextMenuItem.Name = "irIOContextMenuItem";
            this.irIOContextMenuItem.Size = new System.Drawing.Size(203, 22);
            this.irIOContextMenuItem.Text = "IR Input + Output";
            this.irIOContextMenuItem.Visible = false;
            this.irIOContextMenuItem.Click += new System.EventHandler(this.IrIoContextMenuItemClick);
            // 
            // hwFwContextMenuItem
            // 
            this.hwFwContextMenuItem.Name = "hwFwContextMenuItem";
            this.hwFwContextMenuItem.Size = new System.Drawing.Size(203, 22);
            this.hwFwContextMenuItem.Text = "Hardware/Firmware Info";
            this.hwFwContextMenuItem.Visible = false;
            this.hwFwContextMenuItem.Click += new System.EventHandler(this.HwFwContextMenuItemClick);
            // 
            // webpageContextMenuItem
            // 
            this.webpageContextMenuItem.Name = "webpageContextMenuItem";
            this.webpageContextMenuItem.Size = new System.Drawing.Size(203, 22);
            this.webpageContextMenuItem.Text = "Device Webpage";
            this.webpageContextMenuItem.Visible = false;
            this.webpageContextMenuItem.Click += new System.EventHandler(this.WebpageContextMenuItemClick);
            // 
            // configXPortContextMenuItem
            // 
            this.configXPortContextMenuItem.Name = "configXPortContextMenuItem";
            this.configXPortContextMenuItem.Size = new System.Drawing.Size(203, 22);
            this.configXPortContextMenuItem.Text = "Configure XPort";
            this.configXPortContextMenuItem.Visible = false;
            this.configXPortContextMenuItem.Click += new System.EventHandler(this.ConfigXPortContextMenuItemClick);
            // 
            // devicePropertyGrid
            // 
            this.devicePropertyGrid.BackColor = System.Drawing.SystemColors.Control;
            this.devicePropertyGrid.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.devicePropertyGrid.CommandsBackColor = System.Drawing.SystemColors.ControlDark;
            this.devicePropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.devicePropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.devicePropertyGrid.Location = new System.Drawing.Point(0, 0);
            this.devicePropertyGrid.Name = "devicePropertyGrid";
            this.devicePropertyGrid.Size = new System.Drawing.Size(414, 302);
            this.devicePropertyGrid.TabIndex = 1;
            // 
            // deviceMenuStrip
            // 
            this.deviceMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.fileMenuItem,
                this.deviceMenuItem,
                this.helpMenuItem});
            this.deviceMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.deviceMenuStrip.Name = "deviceMenuStrip";
            this.deviceMenuStrip.Size = new System.Drawing.Size(943, 24);
            this.deviceMenuStrip.TabIndex = 0;
            this.deviceMenuStrip.TabStop = true;
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.optionsMenuItem,
                this.toolStripSeparator1,
                this.exitMenuItem});
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileMenuItem.Text = "File";
            // 
            // optionsMenuItem
            // 
            this.optionsMenuItem.Name = "optionsMenuItem";
            this.optionsMenuItem.Size = new System.Drawing.Size(152, 22);
            this.optionsMenuItem.Text = "Options";
            this.optionsMenuItem.Click += new System.EventHandler(this.OptionsMenuItemClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitMenuItem.Text = "Exit";
            this.exitMenuItem.Click += new System.EventHandler(this.ExitMenuItemClick);
            // 
            // deviceMenuItem
            // 
            this.deviceMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.findMenuItem,
                this.addIpMenuItem,
                this.setIpViaMacMenuItem,
                this.toolStripSeparator2,
                this.irIOMenuItem,
                this.hwFwMenuItem,
                this.configXPortMenuItem,
                this.webpageMenuItem,
                this.toolStripSeparator3,
                this.bulkFwUpdateMenuItem});
            this.deviceMenuItem.Name = "deviceMenuItem";
            this.deviceMenuItem.Size = new System.Drawing.Size(59, 20);
            this.deviceMenuItem.Text = "Devices";
            // 
            // findMenuItem
            // 
            this.findMenuItem.Name = "findMenuItem";
            this.findMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.findMenuItem.Size = new System.Drawing.Size(203, 22);
            this.findMenuItem.Text = "Find";
            this.findMenuItem.Click += new System.EventHandler(this.FindMenuItemClick);
            // 
            // addIpMenuItem
            // 
            this.addIpMenuItem.Name = "addIpMenuItem";
            this.addIpMenuItem.Size = new System.Drawing.Size(203, 22);
            this.addIpMenuItem.Text = "Add (IP Address)";
            this.addIpMenuItem.Click += new System.EventHandler(this.AddIpMenuItemClick);
            // 
            // setIpViaMacMenuItem
            // 
            this.setIpViaMacMenuItem.Name = "setIpViaMacMenuItem";
            this.setIpViaMacMenuItem.Size = new System.Drawing.Size(203, 22);
            this.setIpViaMacMenuItem.Text = "Set IP via MAC address";
            this.setIpViaMacMenuItem.Click += new System.EventHandler(this.SetIpViaMacMenuItemClick);
            // 
            // configXPortMenuItem
            // 
            this.configXPortMenuItem.Enabled = false;
            this.configXPortMenuItem.Name = "configXPortMenuItem";
            this.configXPortMenuItem.Size = new System.Drawing.Size(203, 22);
            this.configXPortMenuItem.Text = "Configure XPort";
            this.configXPortMenuItem.Click += new System.EventHandler(this.ConfigXPortMenuItemClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(200, 6);
            // 
            // irIOMenuItem
            // 
            this.irIOMenuItem.Enabled = false;
            this.irIOMenuItem.Name = "irIOMenuItem";
            this.irIOMenuItem.Size = new System.Drawing.Size(203, 22);
            this.irIOMenuItem.Text = "IR Input + Output";
            this.irIOMenuItem.Click += new System.EventHandler(this.IrIoMenuItemClick);
            // 
            // hwFwMenuItem
            // 
            this.hwFwMenuItem.Enabled = false;
            this.hwFwMenuItem.Name = "hwFwMenuItem";
            this.hwFwMenuItem.Size = new System.Drawing.Size(203, 22);
            this.hwFwMenuItem.Text = "Hardware/Firmware Info";
            this.hwFwMenuItem.Click += new System.EventHandler(this.HwFwMenuItemClick);
            // 
            // bulkFwUpdateMenuItem
            // 
            this.bulkFwUpdateMenuItem.Name = "bulkFwUpdateMenuItem";
            this.bulkFwUpdateMenuItem.Size = new System.Drawing.Size(203, 22);
            this.bulkFwUpdateMenuItem.Text = "Bulk Firmware Update";
            this.bulkFwUpdateMenuItem.Click += new System.EventHandler(this.BulkFwUpdateMenuItemClick);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.aboutMenuItem,
                this.onlineDocMenuItem,
                this.updateSearchMenuItem});
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpMenuItem.Text = "Help";
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Size = new System.Drawing.Size(195, 22);
            this.aboutMenuItem.Text = "About";
            this.aboutMenuItem.Click += new System.EventHandler(this.AboutMenuItemClick);
            // 
            // onlineDocMenuItem
            // 
            this.onlineDocMenuItem.Name = "onlineDocMenuItem";
            this.onlineDocMenuItem.Size = new System.Drawing.Size(195, 22);
            this.onlineDocMenuItem.Text = "Online Documentation";
            this.onlineDocMenuItem.Click += new System.EventHandler(this.OnlineDocMenuItemClick);
            // 
            // updateSearchMenuItem
            // 
            this.updateSearchMenuItem.Name = "updateSearchMenuItem";
            this.updateSearchMenuItem.Size = new System.Drawing.Size(195, 22);
            this.updateSearchMenuItem.Text = "Check for Updates";
            this.updateSearchMenuItem.Click += new System.EventHandler(this.UpdateSearchMenuItemClick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.deviceListView);
            this.splitContainer1.Panel2.Controls.Add(this.devicePropertyGrid);
            this.splitContainer1.Size = new System.Drawing.Size(943, 302);
            this.splitContainer1.SplitterDistance = 525;
            this.splitContainer1.TabIndex = 8;
            // 
            // webpageMenuItem
            // 
            this.webpageMenuItem.Enabled = false;
            this.webpageMenuItem.Name = "webpageMenuItem";
            this.webpageMenuItem.Size = new System.Drawing.Size(203, 22);
            this.webpageMenuItem.Text = "Device Webpage";
            this.webpageMenuItem.Click += new System.EventHandler(this.WebpageMenuItemClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(200, 6);
            // 
            // DeviceManager
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(943, 348);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.deviceMenuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = this.Size;
            this.Name = "DeviceManager";
            this.Text = "ObvaRo Device Manager";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeviceManagerFormClosing);
            this.deviceContextMenuStrip.ResumeLayout(false);
            this.deviceMenuStrip.ResumeLayout(false);
            this.deviceMenuStrip.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
