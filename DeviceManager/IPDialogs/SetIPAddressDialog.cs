/*
 * Builds its controls in code and shows the device's MAC, its current assignment mode and its
 * addresses. The address boxes are enabled only while the static option is checked. On OK it
 * either records DHCP mode, or parses all three addresses and records them as a static setting. It
 * then stores the result in NetworkProps and closes with OK; Cancel leaves NetworkProps as it was
 * passed in.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using ObvaRo.DeviceManager.Structs;

namespace ObvaRo.DeviceManager.IPDialogs
{
    /// <summary>
    /// Dialog to choose how a device gets its IP address: assigned by DHCP, or the static address, mask and gateway entered here.
    /// </summary>
    public class SetIPAddressDialog : Form
    {
        private readonly RadioButton dhcpRadioButton = new RadioButton { Text = "Obtain an IP address automatically (DHCP)", AutoSize = true };
        private readonly RadioButton staticRadioButton = new RadioButton { Text = "Use the following IP address:", AutoSize = true };
        private readonly TextBox ipTextBox = new TextBox(), maskTextBox = new TextBox(), gatewayTextBox = new TextBox();

        public SetIPAddressDialog(NetworkProps networkProps, bool isUsb = false)
        {
            NetworkProps = networkProps;
            Text = "Assign IP Address";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 250);

            // Controls are stacked by advancing y before each placement. The MAC label sits at 12,
            // the DHCP option at 38 and the static option at 62. The address rows follow at 90,
            // 118 and 146, the note at 178 and the buttons at 214, all within the 250-pixel-high
            // client area.
            var y = 12;
            Controls.Add(new Label { Text = "MAC Address: " + networkProps.MacAddress, Location = new Point(12, y), AutoSize = true });
            dhcpRadioButton.Location = new Point(12, y += 26);
            staticRadioButton.Location = new Point(12, y += 24);
            Controls.AddRange(new System.Windows.Forms.Control[] { dhcpRadioButton, staticRadioButton });
            // Each tuple pairs a caption with its box and the current value. A null address leaves
            // the box empty. The caption sits 3 pixels below its box's top so the text lines up.
            foreach (var (label, box, address) in new[] { ("IP Address:", ipTextBox, networkProps.IpAddress), ("Subnet Mask:", maskTextBox, networkProps.SubnetMask), ("Gateway:", gatewayTextBox, networkProps.GatewayAddress) })
            {
                Controls.Add(new Label { Text = label, Location = new Point(32, (y += 28) + 3), AutoSize = true });
                box.SetBounds(140, y, 200, 20);
                box.Text = address?.ToString() ?? string.Empty;
                Controls.Add(box);
            }
            // With isUsb the note leaves out the warning about the lost network connection.
            Controls.Add(new Label { Text = isUsb ? "The device restarts with the new settings." : "The device restarts with the new settings; the network connection is lost meanwhile.", Location = new Point(12, y += 32), Size = new Size(336, 30) });

            var okButton = new Button { Text = "OK", Location = new Point(184, y += 36) };
            var cancelButton = new Button { Text = "Cancel", Location = new Point(266, y), DialogResult = DialogResult.Cancel };
            okButton.Click += OkButtonClick;
            staticRadioButton.CheckedChanged += (_, __) => ipTextBox.Enabled = maskTextBox.Enabled = gatewayTextBox.Enabled = staticRadioButton.Checked;
            Controls.AddRange(new System.Windows.Forms.Control[] { okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            (networkProps.IpAssignment == NetworkProps.IpEnum.Dynamic ? dhcpRadioButton : staticRadioButton).Checked = true;
            // Needed because checking the DHCP option leaves the static option unchanged, so its
            // CheckedChanged handler never runs and the boxes would otherwise stay enabled.
            ipTextBox.Enabled = maskTextBox.Enabled = gatewayTextBox.Enabled = staticRadioButton.Checked;
        }

        /// <summary>The network settings chosen (on OK) or passed in.</summary>
        internal NetworkProps NetworkProps { get; private set; }

        private void OkButtonClick(object sender, EventArgs e)
        {
            var props = NetworkProps;
            if (dhcpRadioButton.Checked)
            {
                props.IpAssignment = NetworkProps.IpEnum.Dynamic;
            }
            else
            {
                // If any of the three fails to parse, the dialog stays open with a warning and
                // nothing is changed; all three must parse before any field is written.
                if (!IPAddress.TryParse(ipTextBox.Text.Trim(), out var ip) || !IPAddress.TryParse(maskTextBox.Text.Trim(), out var mask)
                    || !IPAddress.TryParse(gatewayTextBox.Text.Trim(), out var gateway))
                {
                    ObvaRo.Gui.CustomMessageBox.ShowDialog("Please enter a valid IP address, subnet mask and gateway.", "Invalid Address", ObvaRo.Gui.CustomMessageBox.Buttons.OK, ObvaRo.Gui.CustomMessageBox.Icon.Warning);
                    return;
                }
                props.IpAssignment = NetworkProps.IpEnum.Static;
                props.IpAddress = ip;
                props.SubnetMask = mask;
                props.GatewayAddress = gateway;
            }
            // Assigning props back through the setter makes the property hold the edits whether
            // NetworkProps is a value type or a reference type.
            NetworkProps = props;
            DialogResult = DialogResult.OK;
        }
    }
}
