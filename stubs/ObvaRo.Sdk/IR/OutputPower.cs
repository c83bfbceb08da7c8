// Stand-in for the device SDK's irNetBox output power steps and conversions (ObvaRo.ObvaRo4).
using System;
using System.Linq;
using ObvaRo.IROutput;

namespace ObvaRo.ObvaRo4
{
    /// <summary>Output power steps; MK-I/II outputs know Low, Medium and High. The value is the power level (0-100) it stands for.</summary>
    public enum OutputPower { Off = 0, Low = 25, Medium = 50, High = 75, Max512 = 100 }

    public static class OutputListUtil
    {
        private static readonly OutputPower[] MkIISteps = { OutputPower.Low, OutputPower.Medium, OutputPower.High };

        /// <summary>The power level (0-100) a device output is set to for this step.</summary>
        public static int OutputPowerToInt(OutputPower power) => (int)power;

        /// <summary>MK-I/II steps of outputs 1..numOutputs: each port's level rounded to the nearest of Low/Medium/High,
        /// Off for level 0 or a port not in the list; null for no list.</summary>
        public static OutputPower[] OutputListToOutputPowerArray(OutputList outputList, int numOutputs)
        {
            if (outputList == null) return null;
            var powers = new OutputPower[numOutputs];
            foreach (var port in outputList.Where(p => p.PortNumber >= 1 && p.PortNumber <= numOutputs && p.PowerLevel > 0))
                powers[port.PortNumber - 1] = MkIISteps.OrderBy(s => Math.Abs((int)s - port.PowerLevel)).First();
            return powers;
        }

        /// <summary>One OutputPort per element (port i+1), at the level of its step; null for no array.</summary>
        public static OutputList OutputPowerArrayToOutputList(OutputPower[] powers)
        {
            if (powers == null) return null;
            var list = new OutputList();
            list.AddRange(powers.Select((p, i) => new OutputPort { PortNumber = i + 1, PowerLevel = OutputPowerToInt(p) }));
            return list;
        }
    }
}
