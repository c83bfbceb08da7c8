/*
 * Collects an IPv4 address as text. Every edit of the box re-runs the dotted-quad check and
 * enables OK only while it passes. OK then closes the dialog through its DialogResult setting, and
 * callers read IPAddressString afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObvaRo.DeviceManager.IPDialogs
{
    /// <summary>
    /// Asks the user for the IP address of a network device. OK is only possible with a well-formed IPv4 address.
    /// </summary>
    public class IPAddressDialog : Form
    {
        private Label ipLabel;
        private TextBox ipTextBox;
        private Button okButton;
        private Button cancelButton;

        public IPAddressDialog(Icon icon)
        {
            InitializeComponent();
            Icon = icon;
        }

        public string IPAddressString => ipTextBox.Text.Trim();

        /// <summary>
        /// True for a dotted-quad IPv4 address, e.g. "10.0.0.25".
        /// </summary>
        internal static bool IsValidIPAddress(string ip)
        {
            string[] parts = ip.Split('.');
            return parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(c => c >= '0' && c <= '9') && int.Parse(p) <= 255);
        }

        private void IpTextBoxTextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = IsValidIPAddress(IPAddressString);
        }

        private void InitializeComponent()
        {
            this.ipLabel = new System.Windows.Forms.Label();
            this.ipTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ipLabel
            // 
            this.ipLabel.AutoSize = true;
            this.ipLabel.Location = new System.Drawing.Point(12, 18);
            this.ipLabel.Name = "ipLabel";
            this.ipLabel.Text = "IP Address:";
            // 
            // ipTextBox
            // 
            this.ipTextBox.Location = new System.Drawing.Point(90, 15);
            this.ipTextBox.Name = "ipTextBox";
            this.ipTextBox.Size = new System.Drawing.Size(150, 20);
            this.ipTextBox.TabIndex = 0;
            this.ipTextBox.TextChanged += new System.EventHandler(this.IpTextBoxTextChanged);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.Location = new System.Drawing.Point(84, 50);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(165, 50);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            // 
            // IPAddressDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(254, 85);
            this.Controls.Add(this.ipLabel);
            this.Controls.Add(this.ipTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPAddressDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Device by IP Address";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
