// Stands in for the GUI library's device search dialog: a Windows Forms "searching..." box that its caller closes.
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui
{
    /// <summary>Modal notice shown while a device search runs; the searching code closes it when done.</summary>
    public class ObvaRoSearchDialog : Form
    {
        public ObvaRoSearchDialog()
        {
            Text = "Device Search";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 80);
            Controls.Add(new Label { Text = "Searching for ObvaRo devices...", Bounds = new Rectangle(12, 12, 296, 20) });
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 50, Bounds = new Rectangle(12, 40, 296, 23) });
        }
    }
}
