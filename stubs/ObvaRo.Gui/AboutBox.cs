// Stands in for the GUI library's AboutBox: a Windows Forms dialog with an assembly's title, version and copyright.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ObvaRo.Gui
{
    /// <summary>"About" dialog for a program, read from its assembly attributes.</summary>
    public class AboutBox : Form
    {
        public AboutBox(Assembly assembly)
        {
            var title = Read<AssemblyTitleAttribute>(assembly)?.Title;
            if (string.IsNullOrEmpty(title))
            {
                title = assembly.GetName().Name;
            }
            var lines = new[]
            {
                "Version " + assembly.GetName().Version,
                Read<AssemblyCopyrightAttribute>(assembly)?.Copyright,
                Read<AssemblyDescriptionAttribute>(assembly)?.Description
            };

            Text = "About " + title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 170);
            Controls.Add(new Label { Name = "Title", Text = title, Font = new Font(Font.FontFamily, 11f, FontStyle.Bold), Bounds = new Rectangle(12, 12, 336, 24) });
            Controls.Add(new Label
            {
                Name = "Info",
                Text = string.Join(Environment.NewLine, lines.Where(l => !string.IsNullOrEmpty(l))),
                Bounds = new Rectangle(12, 42, 336, 80)
            });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(273, 133, 75, 25) };
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
        }

        private static T Read<T>(Assembly assembly) where T : Attribute
            => (T)assembly.GetCustomAttributes(typeof(T), false).FirstOrDefault();
    }
}
