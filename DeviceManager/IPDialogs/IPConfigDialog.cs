/*
 * Sends an IP address to the device identified by a MAC address. Both boxes share one TextChanged
 * handler, which enables OK only while the MAC parses and the IP passes IPAddressDialog's check.
 * OK has no DialogResult of its own, so the click handler decides the outcome. The dialog closes
 * with OK only after SetIPAddressViaMAC returns; on any exception it shows the message and stays
 * open for another try.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using ObvaRo.Gui;
using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.DeviceManager.IPDialogs
{
    /// <summary>
    /// Gives the network device with the entered MAC address the entered IP address.
    /// OK is only possible with a well-formed MAC and IPv4 address; the address is set when OK is pressed.
    /// </summary>
    public class IPConfigDialog : Form
    {
        private Label macLabel;
        private TextBox macTextBox;
        private Label ipLabel;
        private TextBox ipTextBox;
        private Button okButton;
        private Button cancelButton;

        public IPConfigDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The six bytes of a MAC address written as hex pairs separated by ':' or '-', e.g. "00-20-4A-12-34-56"; null if malformed.
        /// </summary>
        internal static byte[] ParseMacAddress(string mac)
        {
            string[] parts = mac.Split(':', '-');
            // Needs exactly six parts of two hex digits. "00:20:4A:12:34:56", "00-20-4a-12-34-56"
            // and mixed separators pass, while "0:20:4A:12:34:56" fails on its one-digit part.
            if (parts.Length != 6 || parts.Any(p => p.Length != 2 || !p.All(Uri.IsHexDigit)))
                return null;
            return parts.Select(p => byte.Parse(p, NumberStyles.HexNumber)).ToArray();
        }

        private void TextBoxTextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = ParseMacAddress(macTextBox.Text.Trim()) != null && IPAddressDialog.IsValidIPAddress(ipTextBox.Text.Trim());
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            try
            {
                ObvaRo4IPStreamIO.SetIPAddressViaMAC(ParseMacAddress(macTextBox.Text.Trim()), IPAddress.Parse(ipTextBox.Text.Trim()));
                // Set only after the call returns, so a failed attempt never closes the dialog.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Unable to set IP address", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
            }
        }

        private void InitializeComponent()
        {
            this.macLabel = new System.Windows.Forms.Label();
            this.macTextBox = new System.Windows.Forms.TextBox();
            this.ipLabel = new System.Windows.Forms.Label();
            this.ipTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // macLabel
            // 
            this.macLabel.AutoSize = true;
            this.macLabel.Location = new System.Drawing.Point(12, 18);
            this.macLabel.Name = "macLabel";
            this.macLabel.Text = "MAC Address:";
            // 
            // macTextBox
            // 
            this.macTextBox.Location = new System.Drawing.Point(100, 15);
            this.macTextBox.Name = "macTextBox";
            this.macTextBox.Size = new System.Drawing.Size(140, 20);
            this.macTextBox.TabIndex = 0;
            this.macTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
            // 
            // ipLabel
            // 
            this.ipLabel.AutoSize = true;
            this.ipLabel.Location = new System.Drawing.Point(12, 48);
            this.ipLabel.Name = "ipLabel";
            this.ipLabel.Text = "IP Address:";
            // 
            // ipTextBox
            // 
            this.ipTextBox.Location = new System.Drawing.Point(100, 45);
            this.ipTextBox.Name = "ipTextBox";
            this.ipTextBox.Size = new System.Drawing.Size(140, 20);
            this.ipTextBox.TabIndex = 1;
            this.ipTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
            // 
            // okButton
            // 
            this.okButton.Enabled = false;
            this.okButton.Location = new System.Drawing.Point(84, 80);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(165, 80);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            // 
            // IPConfigDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(254, 115);
            this.Controls.Add(this.macLabel);
            this.Controls.Add(this.macTextBox);
            this.Controls.Add(this.ipLabel);
            this.Controls.Add(this.ipTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPConfigDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set IP Address via MAC Address";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
