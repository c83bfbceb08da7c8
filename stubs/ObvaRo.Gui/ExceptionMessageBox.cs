// Stands in for the GUI library's ExceptionMessageBox: a Windows Forms dialog showing an error and its details.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui
{
    /// <summary>Shows an exception: the message at the top, the full details (type, stack, inner exceptions) below.</summary>
    public class ExceptionMessageBox : Form
    {
        public ExceptionMessageBox(Exception ex) : this(null, ex)
        {
        }

        public ExceptionMessageBox(string message, Exception ex)
        {
            Text = "Error";
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(520, 300);

            Controls.Add(new PictureBox { Image = SystemIcons.Error.ToBitmap(), Bounds = new Rectangle(12, 12, 32, 32) });
            Controls.Add(new Label
            {
                Name = "Message",
                Text = (message ?? string.Empty) + ex?.Message,
                Bounds = new Rectangle(56, 12, 452, 48),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            });
            Controls.Add(new TextBox
            {
                Name = "Details",
                Text = ex?.ToString(),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Bounds = new Rectangle(12, 68, 496, 183),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            });
            var ok = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Bounds = new Rectangle(433, 263, 75, 25),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
            ActiveControl = ok;
        }
    }
}
