// Stands in for the GUI library's CustomMessageBox: a Windows Forms message dialog.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.Gui.Icons.Office;

namespace ObvaRo.Gui
{
    /// <summary>
    /// Modal message dialog with a choice of buttons and icon. May be called from any thread: the dialog is shown
    /// on the thread of the program's open window.
    /// </summary>
    public static class CustomMessageBox
    {
        public enum Buttons { OK, YesNo, OKCancel }

        public enum Icon { None, Information, Warning, Error, Question, Exclamation }

        public static DialogResult ShowDialog(string text, string caption, Buttons buttons = Buttons.OK, Icon icon = Icon.None)
            => Show(text, caption, buttons, icon, null);

        internal static DialogResult Show(string text, string caption, Buttons buttons, Icon icon, System.Drawing.Icon formIcon)
        {
            var host = OpenForm();
            if (host != null && host.InvokeRequired)
            {
                return (DialogResult)host.Invoke(new Func<DialogResult>(() => Show(text, caption, buttons, icon, formIcon)));
            }
            using (var form = new MessageForm(text, caption, buttons, icon, formIcon))
            {
                return form.ShowDialog();
            }
        }

        /// <summary>The most recently opened visible window of the program, or null.</summary>
        internal static Form OpenForm()
        {
            try
            {
                return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.IsHandleCreated && !f.IsDisposed);
            }
            catch (InvalidOperationException) // the collection changed while being read from another thread
            {
                return null;
            }
        }

        private sealed class MessageForm : Form
        {
            private const int MaxTextWidth = 420;

            internal MessageForm(string text, string caption, Buttons buttons, Icon icon, System.Drawing.Icon formIcon)
            {
                Text = caption ?? string.Empty;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterScreen;
                if (formIcon != null) Icon = formIcon; else ShowIcon = false;

                var left = 12;
                var image = MessageIcons.For(icon);
                if (image != null)
                {
                    Controls.Add(new PictureBox { Image = image.ToBitmap(), Bounds = new Rectangle(12, 12, 32, 32) });
                    left = 56;
                }
                var textSize = TextRenderer.MeasureText(text ?? string.Empty, Font, new Size(MaxTextWidth, int.MaxValue), TextFormatFlags.WordBreak);
                var label = new Label { Name = "Message", Text = text, AutoSize = false, Bounds = new Rectangle(left, 12, textSize.Width + 8, Math.Max(textSize.Height + 4, 32)) };
                Controls.Add(label);

                var choices = buttons == Buttons.YesNo    ? new[] { ("Yes", DialogResult.Yes), ("No", DialogResult.No) }
                            : buttons == Buttons.OKCancel ? new[] { ("OK", DialogResult.OK), ("Cancel", DialogResult.Cancel) }
                            :                               new[] { ("OK", DialogResult.OK) };
                var width = Math.Max(label.Right + 12, choices.Length * 87 + 12);
                var top = label.Bottom + 16;
                for (var i = 0; i < choices.Length; i++)
                {
                    var button = new Button { Text = choices[i].Item1, DialogResult = choices[i].Item2, Size = new Size(75, 25) };
                    button.Location = new Point(width - (choices.Length - i) * 87, top);
                    Controls.Add(button);
                    if (i == 0) AcceptButton = button;
                    CancelButton = button;
                }
                ClientSize = new Size(width, top + 25 + 12);
            }
        }
    }
}
