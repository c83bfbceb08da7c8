/*
 * Windows Forms dialog that edits the OptionValues instance it is given. The constructor copies
 * the current values into the check boxes and radio buttons. Only the OK click handler writes them
 * back, through UpdateOptions, so Cancel leaves the saved settings as they were.
 * UpdateWindowOptions passes the chosen firmware source on to the hardware and firmware info
 * windows and runs only when another caller invokes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.DeviceManager.Properties;
using ObvaRo.DeviceManager.ObvaRo4;
using ObvaRo.DeviceManager.RRX;
using static ObvaRo.DeviceManager.OptionValues;

namespace ObvaRo.DeviceManager
{
    public class OptionsDialog : Form
    {
        private GroupBox groupBox1;
        private Button okButton;
        private Button cancelButton;
        private CheckBox nonRRCheckBox;
        private CheckBox changeRRTypeCheckBox;
        private RadioButton dirRadioButton;
        private RadioButton urlRadioButton;
        private GroupBox fwGroupBox;
        private readonly System.ComponentModel.Container components = null;
        private CheckBox usbOnlyCheckBox;
        protected OptionValues options;

        public OptionsDialog(OptionValues options)
        {
            InitializeComponent();
            this.options = options;
            nonRRCheckBox.Checked = options.NonRRSearch;
            changeRRTypeCheckBox.Checked = options.AllowXRR4TypeChange;
            usbOnlyCheckBox.Checked = options.UsbOnlySearch;

            // There is no default case, so a stored value outside the enum leaves the designer's
            // default in place, with URL checked.
            switch (options.FwUpdateSource)
            {
                case FwUpdateSourceType.DIRECTORY:
                    dirRadioButton.Checked = true;
                    break;
                case FwUpdateSourceType.URL:
                    urlRadioButton.Checked = true;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.usbOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this.changeRRTypeCheckBox = new System.Windows.Forms.CheckBox();
            this.nonRRCheckBox = new System.Windows.Forms.CheckBox();
            this.fwGroupBox = new System.Windows.Forms.GroupBox();
            this.urlRadioButton = new System.Windows.Forms.RadioButton();
            this.dirRadioButton = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.fwGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.usbOnlyCheckBox);
            this.groupBox1.Controls.Add(this.changeRRTypeCheckBox);
            this.groupBox1.Controls.Add(this.nonRRCheckBox);
            this.groupBox1.Controls.Add(this.fwGroupBox);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(422, 211);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // usbOnlyCheckBox
            // 
            this.usbOnlyCheckBox.AutoSize = true;
            this.usbOnlyCheckBox.Location = new System.Drawing.Point(30, 27);
            this.usbOnlyCheckBox.Name = "usbOnlyCheckBox";
            this.usbOnlyCheckBox.Size = new System.Drawing.Size(206, 17);
            this.usbOnlyCheckBox.TabIndex = 6;
            this.usbOnlyCheckBox.Text = "Exclude network devices from search.";
            this.usbOnlyCheckBox.UseVisualStyleBackColor = true;
            // 
            // changeRRTypeCheckBox
            // 
            this.changeRRTypeCheckBox.AutoSize = true;
            this.changeRRTypeCheckBox.Location = new System.Drawing.Point(30, 106);
            this.changeRRTypeCheckBox.Name = "changeRRTypeCheckBox";
            this.changeRRTypeCheckBox.Size = new System.Drawing.Size(338, 17);
            this.changeRRTypeCheckBox.TabIndex = 2;
            this.changeRRTypeCheckBox.Text = "Allow changing of the type of irNetBox in the XPort\'s configuration.";
            this.changeRRTypeCheckBox.UseVisualStyleBackColor = true;
            // 
            // nonRRCheckBox
            // 
            this.nonRRCheckBox.Location = new System.Drawing.Point(30, 58);
            this.nonRRCheckBox.Name = "nonRRCheckBox";
            this.nonRRCheckBox.Size = new System.Drawing.Size(350, 35);
            this.nonRRCheckBox.TabIndex = 0;
            this.nonRRCheckBox.Text = "Accept response from hardware not explicitly labelled as a ObvaRo device during " +
    "network search";
            // 
            // fwGroupBox
            // 
            this.fwGroupBox.Controls.Add(this.urlRadioButton);
            this.fwGroupBox.Controls.Add(this.dirRadioButton);
            this.fwGroupBox.Location = new System.Drawing.Point(30, 144);
            this.fwGroupBox.Name = "fwGroupBox";
            this.fwGroupBox.Size = new System.Drawing.Size(362, 55);
            this.fwGroupBox.TabIndex = 5;
            this.fwGroupBox.TabStop = false;
            this.fwGroupBox.Text = "Set source for firmware updates";
            // 
            // urlRadioButton
            // 
            this.urlRadioButton.AutoSize = true;
            this.urlRadioButton.Checked = true;
            this.urlRadioButton.Location = new System.Drawing.Point(97, 22);
            this.urlRadioButton.Name = "urlRadioButton";
            this.urlRadioButton.Size = new System.Drawing.Size(47, 17);
            this.urlRadioButton.TabIndex = 3;
            this.urlRadioButton.TabStop = true;
            this.urlRadioButton.Text = "URL";
            this.urlRadioButton.UseVisualStyleBackColor = true;
            // 
            // dirRadioButton
            // 
            this.dirRadioButton.AutoSize = true;
            this.dirRadioButton.Location = new System.Drawing.Point(214, 22);
            this.dirRadioButton.Name = "dirRadioButton";
            this.dirRadioButton.Size = new System.Drawing.Size(67, 17);
            this.dirRadioButton.TabIndex = 4;
            this.dirRadioButton.TabStop = true;
            this.dirRadioButton.Text = "Directory";
            this.dirRadioButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(262, 225);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(350, 225);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            // 
            // OptionsDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(438, 255);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OptionsDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.fwGroupBox.ResumeLayout(false);
            this.fwGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each property setter saves on its own, so these four assignments make four separate
        /// saves.
        /// </summary>
        protected void UpdateOptions()
        {
            options.NonRRSearch = nonRRCheckBox.Checked;
            options.AllowXRR4TypeChange = changeRRTypeCheckBox.Checked;
            // Only two radio buttons share fwGroupBox, so any state other than Directory checked
            // is stored as URL.
            options.FwUpdateSource = dirRadioButton.Checked ? FwUpdateSourceType.DIRECTORY : FwUpdateSourceType.URL;
            options.UsbOnlySearch = usbOnlyCheckBox.Checked;
        }

        /// <summary>Hands the update source to the open HW/FW windows; names WPF windows, so called only when one is open.</summary>
        internal void UpdateWindowOptions()
        {
            RR4HwFwInfoWindow.UpdateOptions(options.FwUpdateSource);
            ModAdaptor.ModAdptHwFwInfoWindow.UpdateOptions(options.FwUpdateSource);
            RRXHwFwInfoWindow.UpdateOptions(options.FwUpdateSource);
        }

        /// <summary>
        /// The button's DialogResult of OK also closes the modal dialog, so this handler is the one
        /// point where the edits are kept.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            UpdateOptions();
        }
    }
}
