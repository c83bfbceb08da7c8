/*
 * Modal WinForms dialog with three radio buttons in one group box, each carrying its ObvaRoType in
 * Tag. OK starts disabled and is enabled by the first CheckedChanged. ObvaRo4Type then returns the
 * Tag of the single checked button.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ObvaRo.DeviceManager.ObvaRo4
{
    /// <summary>
    /// Asks the user which type of irNetBox is behind an XPort. OK is possible once a type is chosen.
    /// </summary>
    public class RR4TypeSelectionDialog : Form
    {
        private GroupBox typeGroupBox;
        private RadioButton mk1RadioButton;
        private RadioButton mk2RadioButton;
        private RadioButton mk3RadioButton;
        private Button okButton;
        private Button cancelButton;

        public RR4TypeSelectionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The irNetBox type chosen.
        /// </summary>
        public LocationInfo.ObvaRoType ObvaRo4Type =>
            (LocationInfo.ObvaRoType)typeGroupBox.Controls.OfType<RadioButton>().Single(rb => rb.Checked).Tag;

        /// <summary>
        /// Enables OK on any change of selection, and nothing disables it again. ObvaRo4Type uses
        /// Single, which throws when no button is checked, so it is only valid once a choice has
        /// been made.
        /// </summary>
        private void TypeRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            okButton.Enabled = true;
        }

        private void InitializeComponent()
        {
            this.typeGroupBox = new System.Windows.Forms.GroupBox();
            this.mk1RadioButton = new System.Windows.Forms.RadioButton();
            this.mk2RadioButton = new System.Windows.Forms.RadioButton();
            this.mk3RadioButton = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.typeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // typeGroupBox
            // 
            this.typeGroupBox.Controls.Add(this.mk1RadioButton);
            this.typeGroupBox.Controls.Add(this.mk2RadioButton);
            this.typeGroupBox.Controls.Add(this.mk3RadioButton);
            this.typeGroupBox.Location = new System.Drawing.Point(12, 12);
            this.typeGroupBox.Name = "typeGroupBox";
            this.typeGroupBox.Size = new System.Drawing.Size(230, 100);
            this.typeGroupBox.TabIndex = 0;
            this.typeGroupBox.TabStop = false;
            this.typeGroupBox.Text = "Select the type of irNetBox";
            // 
            // mk1RadioButton
            // 
            this.mk1RadioButton.AutoSize = true;
            this.mk1RadioButton.Location = new System.Drawing.Point(20, 22);
            this.mk1RadioButton.Name = "mk1RadioButton";
            this.mk1RadioButton.TabIndex = 0;
            this.mk1RadioButton.Tag = LocationInfo.ObvaRoType.IrNetBoxMkI;
            this.mk1RadioButton.Text = "irNetBox MK-I";
            this.mk1RadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButtonCheckedChanged);
            // 
            // mk2RadioButton
            // 
            this.mk2RadioButton.AutoSize = true;
            this.mk2RadioButton.Location = new System.Drawing.Point(20, 45);
            this.mk2RadioButton.Name = "mk2RadioButton";
            this.mk2RadioButton.TabIndex = 1;
            this.mk2RadioButton.Tag = LocationInfo.ObvaRoType.IrNetBoxMkII;
            this.mk2RadioButton.Text = "irNetBox MK-II";
            this.mk2RadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButtonCheckedChanged);
            // 
            // mk3RadioButton
            // 
            this.mk3RadioButton.AutoSize = true;
            this.mk3RadioButton.Location = new System.Drawing.Point(20, 68);
            this.mk3RadioButton.Name = "mk3RadioButton";
            this.mk3RadioButton.TabIndex = 2;
            this.mk3RadioButton.Tag = LocationInfo.ObvaRoType.IrNetBoxMkIII;
            this.mk3RadioButton.Text = "irNetBox MK-III";
            this.mk3RadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButtonCheckedChanged);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.Location = new System.Drawing.Point(86, 122);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(167, 122);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            // 
            // RR4TypeSelectionDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(254, 157);
            this.Controls.Add(this.typeGroupBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RR4TypeSelectionDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure irNetBox";
            this.typeGroupBox.ResumeLayout(false);
            this.typeGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
