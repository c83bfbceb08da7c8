// Stands in for the GUI library's irNetBox MK-I/II/III output LED view: Windows Forms.
using System;
using System.Drawing;
using ObvaRo.IROutput;
using ObvaRo.ObvaRo4;

namespace ObvaRo.Gui.ObvaRo4
{
    /// <summary>
    /// Output LEDs of an irNetBox MK-I/II/III. For a MK-III, outputs have levels (0-100) set with the trackbar; for a
    /// MK-I/II, clicking an LED steps its power Off, Low, Medium, High, Off.
    /// </summary>
    public class LEDView : OutputPortPanel
    {
        private LocationInfo.ObvaRoType rr4Type;

        public LEDView()
        {
            Size = new Size(340, 70);
            tbOpPower.Location = new Point(180, 0);
        }

        /// <summary>The irNetBox type whose outputs are shown.</summary>
        public LocationInfo.ObvaRoType RR4Type
        {
            get => rr4Type;
            set
            {
                rr4Type = value;
                DisableTrackbar();
            }
        }

        /// <summary>MK-III outputs: the enabled ones with their levels.</summary>
        public OutputList Mk3LedState
        {
            get => EnabledOutputs();
            set => SetLevels(value);
        }

        /// <summary>MK-I/II outputs: power step by port (index = port - 1).</summary>
        public OutputPower[] Mk2LedState
        {
            get => OutputListUtil.OutputListToOutputPowerArray(EnabledOutputs(), Ports);
            set => SetLevels(OutputListUtil.OutputPowerArrayToOutputList(value));
        }

        public void HideTrackbar() => tbOpPower.Visible = false;

        public void ShowTrackbar() => tbOpPower.Visible = true;

        protected override bool LevelMode => LocationInfo.IsMKIII(rr4Type);

        protected override Rectangle LedBounds(int port)
            => new Rectangle(2 + (port - 1) % 8 * 22, 2 + (port - 1) / 8 * 24, 18, 18);

        protected override Color LedColour(int port)
        {
            if (LevelMode)
            {
                return base.LedColour(port);
            }
            switch (Step(port))
            {
                case OutputPower.Low:    return Color.DarkGreen;
                case OutputPower.Medium: return Color.Green;
                case OutputPower.High:   return Color.LimeGreen;
                default:                 return Color.DimGray;
            }
        }

        protected override void OnPortClicked(int port)
        {
            if (LevelMode)
            {
                base.OnPortClicked(port);
                return;
            }
            var next = Step(port) == OutputPower.Off ? OutputPower.Low
                     : Step(port) == OutputPower.Low ? OutputPower.Medium
                     : Step(port) == OutputPower.Medium ? OutputPower.High
                     : OutputPower.Off;
            SetLevel(port, OutputListUtil.OutputPowerToInt(next));
        }

        protected override EventArgs ChangeArgs(int port, int level)
            => LevelMode
                ? (EventArgs)new MKIIILedOpChangedEventArgs(new OutputPort { PortNumber = port, PowerLevel = level })
                : new MKIILedOpChangedEventArgs(Mk2LedState[port - 1], port);

        private OutputPower Step(int port) => Mk2LedState[port - 1];

        /// <summary>A MK-I/II output set to a power step by the user.</summary>
        public class MKIILedOpChangedEventArgs : EventArgs
        {
            public MKIILedOpChangedEventArgs(OutputPower outputPower, int selectedPort)
            {
                OutputPower = outputPower;
                SelectedPort = selectedPort;
            }

            public OutputPower OutputPower { get; }
            public int SelectedPort { get; }
        }

        /// <summary>A MK-III output set to a level by the user.</summary>
        public class MKIIILedOpChangedEventArgs : EventArgs
        {
            public MKIIILedOpChangedEventArgs(OutputPort port)
            {
                MKIIIOutputPort = port;
            }

            public OutputPort MKIIIOutputPort { get; }
        }
    }
}
