// Stands in for the GUI library's irNetBox MK-IV front panel view (display text and output levels): Windows Forms.
using System;
using System.Drawing;
using ObvaRo.IROutput;

namespace ObvaRo.Gui.ObvaRo4
{
    /// <summary>The front panel of an irNetBox MK-IV: its text display and the output LEDs with levels (0-100).</summary>
    public class PowerLevelDisplayPanel : OutputPortPanel
    {
        public PowerLevelDisplayPanel()
        {
            Size = new Size(440, 86);
            tbOpPower.Location = new Point(278, 5);
        }

        /// <summary>The panel's text display; call <see cref="System.Windows.Forms.Control.Invalidate()"/> after setting its text.</summary>
        public TextDisplay PanelDisplay { get; } = new TextDisplay();

        /// <summary>The enabled outputs with their levels.</summary>
        public OutputList PortState => EnabledOutputs();

        protected override Rectangle LedBounds(int port)
            => new Rectangle(6 + (port - 1) % 8 * 32, 34 + (port - 1) / 8 * 26, 22, 22);

        protected override EventArgs ChangeArgs(int port, int level)
            => new MKIVPanelOpChangedEventArgs(new OutputPort { PortNumber = port, PowerLevel = level });

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            var area = new Rectangle(4, 4, 262, 24);
            e.Graphics.FillRectangle(Brushes.Black, area);
            using (var font = new Font(FontFamily.GenericMonospace, 10f))
            {
                e.Graphics.DrawString(PanelDisplay.DisplayText ?? string.Empty, font, Brushes.LightGreen, area);
            }
        }

        /// <summary>Text shown on the panel's display (null: blank).</summary>
        public class TextDisplay
        {
            public string DisplayText { get; set; }
        }

        /// <summary>A MK-IV output set to a level by the user.</summary>
        public class MKIVPanelOpChangedEventArgs : EventArgs
        {
            public MKIVPanelOpChangedEventArgs(OutputPort port)
            {
                MKIVOutputPort = port;
            }

            public OutputPort MKIVOutputPort { get; }
        }
    }
}
