// Stand-in for the device SDK's drag-and-drop objects (ObvaRo.DragDrop): what ObvaRo apps drag to each other, as an XML string.
using System;
using System.Linq;
using System.Xml.Linq;
using ObvaRo.IR;

namespace ObvaRo.DragDrop
{
    /// <summary>Dragged data. XML form: &lt;DragDropDataObject Type="..." ...&gt;content&lt;/DragDropDataObject&gt;.</summary>
    public abstract class DragDropDataObject
    {
        protected const string RootName = "DragDropDataObject";

        /// <summary>Reads a dragged object; throws if the string is not XML of a known object.</summary>
        public static DragDropDataObject FromXML(string xml)
        {
            XElement root = XElement.Parse(xml);
            if (root.Name.LocalName != RootName) throw new FormatException("Not a drag-drop object: <" + root.Name + ">.");
            string type = (string)root.Attribute("Type");
            switch (type)
            {
                case IrPacketDragDropDataObject.TypeName:
                    var packets = root.Elements().Select(IRPacket.FromXml).ToArray();
                    if (packets.Length > 1) throw new FormatException("An IrPacket object holds one signal.");
                    return new IrPacketDragDropDataObject { DeviceName = (string)root.Attribute("DeviceName"), IRPacket = packets.FirstOrDefault() };
                default: throw new FormatException("Unknown drag-drop object type: " + (type ?? "(none)") + ".");
            }
        }
    }

    /// <summary>An IR signal and the name of the device (or signal database entry) it came from.</summary>
    public class IrPacketDragDropDataObject : DragDropDataObject
    {
        internal const string TypeName = "IrPacket";

        public IRPacket IRPacket { get; set; }
        public string DeviceName { get; set; }
    }
}
