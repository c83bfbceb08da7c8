// Stands in for the GUI library's irNetBox output panels (shared part of LEDView and PowerLevelDisplayPanel): Windows Forms.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.IROutput;

namespace ObvaRo.Gui.ObvaRo4
{
    /// <summary>
    /// A row of output LEDs, one per port, and a power trackbar. Clicking a dark LED turns that output on at the default
    /// level and selects it; clicking a lit one selects it, clicking the selected one turns it off. The trackbar sets the
    /// selected output's level. Each change is reported through <see cref="SingleIrOutputChanged"/>; the device's own
    /// report (<see cref="OnIrOutputsChanged"/>) then sets what is shown.
    /// </summary>
    public abstract class OutputPortPanel : UserControl
    {
        protected const int Ports = 16;
        protected const int DefaultLevel = 33;

        /// <summary>Power level (0-100) of the selected output.</summary>
        public TrackBar tbOpPower;

        private readonly int[] levels = new int[Ports]; // by port - 1; 0 = off
        private readonly object sync = new object();
        private int selected; // port number, 0 = none

        protected OutputPortPanel()
        {
            DoubleBuffered = true;
            tbOpPower = new TrackBar { Minimum = 0, Maximum = 100, TickFrequency = 10, Size = new Size(150, 45), Enabled = false };
            tbOpPower.Scroll += (s, e) => SetLevel(selected, tbOpPower.Value);
            Controls.Add(tbOpPower);
        }

        public event EventHandler SingleIrOutputChanged;

        /// <summary>Takes the outputs a device reports enabled (<see cref="IROutputChangedEventArgs"/>); any thread.</summary>
        public void OnIrOutputsChanged(object sender, EventArgs e)
        {
            if (e is IROutputChangedEventArgs args)
            {
                SetLevels(args.OutputList);
            }
        }

        /// <summary>Deselects the output and disables the trackbar (after a change to all outputs at once).</summary>
        public void DisableTrackbar()
        {
            selected = 0;
            ShowState(true);
        }

        /// <summary>The enabled outputs with their levels.</summary>
        protected OutputList EnabledOutputs()
        {
            var list = new OutputList();
            lock (sync)
            {
                list.AddRange(levels.Select((level, i) => new OutputPort { PortNumber = i + 1, PowerLevel = level }).Where(p => p.PowerLevel > 0));
            }
            return list;
        }

        /// <summary>Sets every output from <paramref name="list"/> (ports not in it are off).</summary>
        protected void SetLevels(OutputList list)
        {
            lock (sync)
            {
                Array.Clear(levels, 0, Ports);
                foreach (var port in list ?? new OutputList())
                {
                    if (port.PortNumber >= 1 && port.PortNumber <= Ports)
                    {
                        levels[port.PortNumber - 1] = Math.Max(0, Math.Min(100, port.PowerLevel));
                    }
                }
            }
            ShowState(false);
        }

        protected int Level(int port)
        {
            lock (sync) return levels[port - 1];
        }

        /// <summary>Changes one output as the user asked and reports it.</summary>
        protected void SetLevel(int port, int level)
        {
            if (port < 1 || port > Ports)
            {
                return;
            }
            lock (sync) levels[port - 1] = level;
            if (level == 0 && port == selected)
            {
                selected = 0;
            }
            ShowState(true);
            SingleIrOutputChanged?.Invoke(this, ChangeArgs(port, level));
        }

        /// <summary>The event data for a user change of one output.</summary>
        protected abstract EventArgs ChangeArgs(int port, int level);

        /// <summary>Where the LED of a port is drawn.</summary>
        protected abstract Rectangle LedBounds(int port);

        /// <summary>Whether levels (and the trackbar) apply; otherwise the subclass handles clicks itself.</summary>
        protected virtual bool LevelMode => true;

        protected virtual Color LedColour(int port)
        {
            var level = Level(port);
            return level == 0 ? Color.DimGray : Color.FromArgb(0, 95 + level * 160 / 100, 0);
        }

        protected virtual void OnPortClicked(int port)
        {
            if (Level(port) == 0)
            {
                selected = port;
                SetLevel(port, DefaultLevel);
            }
            else if (selected != port)
            {
                selected = port;
                ShowState(true);
            }
            else
            {
                SetLevel(port, 0);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var port = Enumerable.Range(1, Ports).FirstOrDefault(p => LedBounds(p).Contains(e.Location));
            if (port != 0)
            {
                OnPortClicked(port);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var font = new Font(Font.FontFamily, 6.5f))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                for (var port = 1; port <= Ports; port++)
                {
                    var r = LedBounds(port);
                    using (var fill = new SolidBrush(LedColour(port)))
                    {
                        g.FillEllipse(fill, r);
                    }
                    using (var pen = port == selected ? new Pen(Color.RoyalBlue, 2.5f) : new Pen(Color.Black))
                    {
                        g.DrawEllipse(pen, r);
                    }
                    g.DrawString(port.ToString(), font, Brushes.White, r, format);
                }
                if (LevelMode && selected != 0 && tbOpPower.Visible)
                {
                    g.DrawString($"Output {selected}: {Level(selected)}%", Font, Brushes.Black, tbOpPower.Left + 4, tbOpPower.Bottom);
                }
            }
        }

        /// <summary>Redraws (on the control's thread); with <paramref name="trackbar"/> also sets the trackbar to the selection.</summary>
        private void ShowState(bool trackbar)
        {
            void Update()
            {
                var port = selected;
                if (trackbar || port != 0)
                {
                    tbOpPower.Enabled = LevelMode && port != 0;
                    tbOpPower.Value = port != 0 ? Level(port) : 0;
                }
                Invalidate();
            }
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke((Action)Update);
            }
            else
            {
                Update();
            }
        }
    }
}
