// Stand-in for the device SDK's IR output selection types (ObvaRo.IROutput): which outputs of a device send IR, at what power.
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.ObvaRo4;

namespace ObvaRo.IROutput
{
    /// <summary>One IR output: port number (1-based) and power level (0 = off, up to 100).</summary>
    public class OutputPort
    {
        public int PortNumber { get; set; }
        public int PowerLevel { get; set; }
    }

    public class OutputList : List<OutputPort>
    {
    }

    /// <summary>The outputs selected on a device: as levels (MK-III and later) or, for MK-I/II, as power steps by port.</summary>
    public class IROutputGroup
    {
        /// <param name="location">The device the outputs belong to.</param>
        public IROutputGroup(OutputList outputList, SortedDictionary<int, OutputPower> mkIIOutputList, LocationInfo location)
        {
            OutputList = outputList;
            MkIIOutputList = mkIIOutputList;
        }

        public OutputList OutputList { get; set; }
        public SortedDictionary<int, OutputPower> MkIIOutputList { get; set; }

        /// <summary>The outputs that send, by port number; from OutputList, else from MkIIOutputList.</summary>
        public OutputList GetEnabledOutputs()
        {
            IEnumerable<OutputPort> ports = OutputList ?? MkIIOutputList?.Select(kv =>
                new OutputPort { PortNumber = kv.Key, PowerLevel = OutputListUtil.OutputPowerToInt(kv.Value) }) ?? Enumerable.Empty<OutputPort>();
            var enabled = new OutputList();
            enabled.AddRange(ports.Where(p => p.PowerLevel > 0).OrderBy(p => p.PortNumber));
            return enabled;
        }

        /// <summary>The selection as text, e.g. "1 (50), 4 (100)" or, for MK-I/II, "2 (Low), 3 (High)"; "None" when no output sends.</summary>
        public override string ToString()
        {
            var parts = OutputList == null && MkIIOutputList != null
                ? MkIIOutputList.Where(kv => kv.Value != OutputPower.Off).Select(kv => kv.Key + " (" + kv.Value + ")")
                : GetEnabledOutputs().Select(p => p.PortNumber + " (" + p.PowerLevel + ")");
            string text = string.Join(", ", parts);
            return text.Length == 0 ? "None" : text;
        }
    }

    public class IROutputChangedEventArgs : EventArgs
    {
        public IROutputChangedEventArgs(OutputList outputList) { OutputList = outputList; }

        /// <summary>The outputs enabled after the change.</summary>
        public OutputList OutputList { get; }
    }
}
