// Stand-in for the device SDK's IR signal classes (ObvaRo.IR): a signal is data that can be compared, checked and read from XML.
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace ObvaRo.IR
{
    /// <summary>An IR signal with a name; what it sends is given by its subclass.</summary>
    public abstract class IRPacket
    {
        public string Name { get; set; }

        /// <summary>The signal that goes out at the next output of this packet.</summary>
        internal abstract ModulatedSignal NextTransmission();

        internal static IRPacket FromXml(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case nameof(ModulatedSignal): return ModulatedSignal.Parse(e);
                case nameof(DoubleSignal):
                    var parts = e.Elements().Select(ModulatedSignal.Parse).ToArray();
                    if (parts.Length != 2) throw new FormatException("A DoubleSignal holds exactly two ModulatedSignal elements.");
                    return new DoubleSignal { Name = (string)e.Attribute("Name"), Signal1 = parts[0], Signal2 = parts[1] };
                default: throw new FormatException("Unknown IR packet element <" + e.Name + ">.");
            }
        }
    }

    /// <summary>A carrier-modulated IR signal: mark/space lengths in microseconds, and the sequence of
    /// marks and spaces (starting with a mark) as indexes into Lengths.</summary>
    public class ModulatedSignal : IRPacket
    {
        public int ModulationFrequency { get; set; }   // Hz
        public int[] Lengths { get; set; } = new int[0];
        public byte[] Data { get; set; } = new byte[0];

        internal override ModulatedSignal NextTransmission() { Check(); return this; }

        /// <summary>Throws if the signal cannot be sent: no lengths, no data, or data naming a length that is not there.</summary>
        internal void Check()
        {
            if (ModulationFrequency < 0 || Lengths == null || Lengths.Length == 0 || Lengths.Any(l => l <= 0)
                || Data == null || Data.Length == 0 || Data.Any(d => d >= Lengths.Length))
                throw new FormatException("Invalid IR signal" + (Name == null ? "." : ": " + Name));
        }

        /// <summary>The signal as a receiver captures it: the same content, no name.</summary>
        internal ModulatedSignal Captured() =>
            new ModulatedSignal { ModulationFrequency = ModulationFrequency, Lengths = (int[])Lengths.Clone(), Data = (byte[])Data.Clone() };

        internal static ModulatedSignal Parse(XElement e)
        {
            if (e.Name.LocalName != nameof(ModulatedSignal)) throw new FormatException("Expected <ModulatedSignal>, found <" + e.Name + ">.");
            string hex = Required(e, "Data");
            if (hex.Length % 2 != 0) throw new FormatException("Data must be hex bytes.");
            var s = new ModulatedSignal
            {
                Name = (string)e.Attribute("Name"),
                ModulationFrequency = int.Parse(Required(e, "ModulationFrequency")),
                Lengths = Required(e, "Lengths").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray(),
                Data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray()
            };
            s.Check();
            return s;
        }

        private static string Required(XElement e, string name) =>
            (string)e.Attribute(name) ?? throw new FormatException("<" + e.Name + "> lacks the attribute " + name + ".");

        public override bool Equals(object obj) => obj is ModulatedSignal s && s.ModulationFrequency == ModulationFrequency
            && s.Lengths.SequenceEqual(Lengths) && s.Data.SequenceEqual(Data);

        public override int GetHashCode() => ModulationFrequency ^ Data.Length << 16 ^ Lengths.Length;
    }

    /// <summary>A toggling signal: successive outputs send Signal1 and Signal2 in turn.</summary>
    public class DoubleSignal : IRPacket
    {
        private int outputs;

        public ModulatedSignal Signal1 { get; set; }
        public ModulatedSignal Signal2 { get; set; }

        internal override ModulatedSignal NextTransmission()
        {
            if (Signal1 == null || Signal2 == null) throw new FormatException("Invalid IR signal: a DoubleSignal needs both parts.");
            return (Interlocked.Increment(ref outputs) % 2 == 1 ? Signal1 : Signal2).NextTransmission();
        }

        public override bool Equals(object obj) => obj is DoubleSignal d && Equals(d.Signal1, Signal1) && Equals(d.Signal2, Signal2);

        public override int GetHashCode() => (Signal1?.GetHashCode() ?? 0) ^ (Signal2?.GetHashCode() ?? 0) << 1;
    }
}
