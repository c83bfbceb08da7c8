// Stands in for the GUI library's WPF icon shapes: path markup for the window buttons' icons, drawn for this stand-in.
using System.Windows.Media;

namespace ObvaRo.Gui.Icons.WPF
{
    /// <summary>Icons as WPF path markup (24x24, filled) and their conversion to a <see cref="Geometry"/>.</summary>
    public static class WpfIconGeometry
    {
        /// <summary>A disc with eight rays.</summary>
        public const string Sun = "M12,7 A5,5 0 1 1 12,17 A5,5 0 1 1 12,7 Z M11,0 L13,0 L12,5 Z M11,24 L13,24 L12,19 Z " +
                                  "M0,11 L0,13 L5,12 Z M24,11 L24,13 L19,12 Z M3.5,2.1 L2.1,3.5 L7,7 Z M20.5,21.9 L21.9,20.5 L17,17 Z " +
                                  "M2.1,20.5 L3.5,21.9 L7,17 Z M21.9,3.5 L20.5,2.1 L17,7 Z";

        /// <summary>An open book.</summary>
        public const string Book = "M1,4 L11,6 L11,22 L1,20 Z M23,4 L13,6 L13,22 L23,20 Z";

        /// <summary>Signal strength bars.</summary>
        public const string Signal = "M1,18 L5,18 L5,23 L1,23 Z M7,13 L11,13 L11,23 L7,23 Z M13,8 L17,8 L17,23 L13,23 Z M19,2 L23,2 L23,23 L19,23 Z";

        /// <summary>A globe: a ring with a cross inside.</summary>
        public const string Sphere = "F0 M12,1 A11,11 0 1 1 12,23 A11,11 0 1 1 12,1 Z M12,3 A9,9 0 1 0 12,21 A9,9 0 1 0 12,3 Z " +
                                     "M11,3 L13,3 L13,21 L11,21 Z M3,11 L21,11 L21,13 L3,13 Z";

        /// <summary>Parses path markup (the mini-language of Path.Data).</summary>
        public static Geometry PathMarkupToGeometry(string pathMarkup)
        {
            var geometry = Geometry.Parse(pathMarkup);
            geometry.Freeze();
            return geometry;
        }
    }
}
