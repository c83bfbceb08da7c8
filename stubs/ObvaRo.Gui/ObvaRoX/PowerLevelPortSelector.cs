// Stands in for the GUI library's ObvaRo-X output port and power level selector: a WPF control.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObvaRo.IROutput;

namespace ObvaRo.Gui.ObvaRoX
{
    /// <summary>
    /// One toggle button per IR output and a power level slider. Clicking an output that is off turns it on at the default
    /// level and selects it; clicking an enabled one selects it, clicking the selected one turns it off. The slider sets the
    /// selected output's level. Each change is reported through <see cref="SingleIrOutputChanged"/>; the device's own
    /// report (<see cref="OnIrOutputsChanged"/>) then sets what is shown.
    /// </summary>
    public class PowerLevelPortSelector : UserControl
    {
        private const int Ports = 4;
        private const int DefaultLevel = 33;

        private readonly int[] levels = new int[Ports]; // by port - 1; 0 = off
        private readonly ToggleButton[] buttons = new ToggleButton[Ports];
        private readonly Slider slider = new Slider { Minimum = 0, Maximum = 100, IsSnapToTickEnabled = true, TickFrequency = 1, IsEnabled = false };
        private readonly TextBlock levelText = new TextBlock();
        private int selected; // port number, 0 = none
        private bool showing;

        public PowerLevelPortSelector()
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            for (var i = 0; i < Ports; i++)
            {
                var port = i + 1;
                buttons[i] = new ToggleButton { Content = "Output " + port, Margin = new Thickness(2), Padding = new Thickness(4, 2, 4, 2) };
                buttons[i].Click += (s, e) => PortClicked(port);
                row.Children.Add(buttons[i]);
            }
            slider.ValueChanged += (s, e) =>
            {
                if (!showing && selected != 0)
                {
                    SetLevel(selected, (int)Math.Round(e.NewValue));
                }
            };
            var panel = new StackPanel();
            panel.Children.Add(row);
            panel.Children.Add(slider);
            panel.Children.Add(levelText);
            Content = panel;
            ShowState();
        }

        public event EventHandler SingleIrOutputChanged;

        /// <summary>The enabled outputs with their levels.</summary>
        public OutputList PortState
        {
            get
            {
                var list = new OutputList();
                lock (levels)
                {
                    list.AddRange(levels.Select((level, i) => new OutputPort { PortNumber = i + 1, PowerLevel = level }).Where(p => p.PowerLevel > 0));
                }
                return list;
            }
        }

        /// <summary>Takes the outputs a device reports enabled (<see cref="IROutputChangedEventArgs"/>); any thread.</summary>
        public void OnIrOutputsChanged(object sender, EventArgs e)
        {
            if (!(e is IROutputChangedEventArgs args))
            {
                return;
            }
            lock (levels)
            {
                Array.Clear(levels, 0, Ports);
                foreach (var port in (args.OutputList ?? new OutputList()).Where(p => p.PortNumber >= 1 && p.PortNumber <= Ports))
                {
                    levels[port.PortNumber - 1] = Math.Max(0, Math.Min(100, port.PowerLevel));
                }
            }
            Dispatcher.BeginInvoke(new Action(ShowState));
        }

        /// <summary>Deselects the output and disables the slider (after a change to all outputs at once).</summary>
        public void DisableSlider()
        {
            selected = 0;
            ShowState();
        }

        private int Level(int port)
        {
            lock (levels) return levels[port - 1];
        }

        private void PortClicked(int port)
        {
            if (Level(port) == 0)
            {
                selected = port;
                SetLevel(port, DefaultLevel);
            }
            else if (selected != port)
            {
                selected = port;
                ShowState();
            }
            else
            {
                SetLevel(port, 0);
            }
        }

        private void SetLevel(int port, int level)
        {
            lock (levels) levels[port - 1] = level;
            if (level == 0)
            {
                selected = 0;
            }
            ShowState();
            SingleIrOutputChanged?.Invoke(this, new OpChangedEventArgs(new OutputPort { PortNumber = port, PowerLevel = level }));
        }

        private void ShowState()
        {
            showing = true;
            for (var i = 0; i < Ports; i++)
            {
                buttons[i].IsChecked = Level(i + 1) > 0;
                buttons[i].FontWeight = i + 1 == selected ? FontWeights.Bold : FontWeights.Normal;
            }
            slider.IsEnabled = selected != 0;
            slider.Value = selected != 0 ? Level(selected) : 0;
            levelText.Text = selected != 0 ? $"Output {selected}: {Level(selected)}%" : "Select an output";
            showing = false;
        }

        /// <summary>One output set by the user.</summary>
        public class OpChangedEventArgs : EventArgs
        {
            public OpChangedEventArgs(OutputPort outputPort)
            {
                OutputPort = outputPort;
            }

            public OutputPort OutputPort { get; }
        }
    }
}
