// Stands in for the device SDK's utility classes (namespace ObvaRo.Util): device clean-up, MAC address text, LED colours.
using System;
using System.Linq;
using ObvaRo.Control;
using ObvaRo.Simulation;

namespace ObvaRo.Util
{
    public static class RRUtil
    {
        /// <summary>Closes every open connection to a device.</summary>
        public static void DisposeOfAllRedRats() => DeviceBase.DisconnectAll();

        /// <summary>Closes every connection and stops watching for devices.</summary>
        public static void ApplicationExit()
        {
            DeviceBase.DisconnectAll();
            SimDevices.StopWatching();
        }
    }

    public static class IpUtils
    {
        /// <summary>E.g. "00-20-4A-12-34-56".</summary>
        public static string MacAddrBytesToStr(byte[] mac) => string.Join("-", mac.Select(b => b.ToString("X2")));
    }

    /// <summary>The ObvaRo-X LED colour as two slider values 0-100: colour (hue round the colour wheel) and brightness.</summary>
    public static class RRXLedColourUtil
    {
        public static int CalculateColourValue(byte[] rgb)
        {
            double r = rgb[0], g = rgb[1], b = rgb[2], max = Math.Max(r, Math.Max(g, b)), range = max - Math.Min(r, Math.Min(g, b));
            if (range == 0) return 0;
            double hue = max == r ? (g - b) / range : max == g ? 2 + (b - r) / range : 4 + (r - g) / range;
            return (int)Math.Round((hue * 60 + 360) % 360 / 3.6);
        }

        public static int CalculateBrightnessValue(byte[] rgb) => (int)Math.Round(rgb.Take(3).Max() * 100 / 255.0);

        public static byte[] CalculateColourBytes(int colour, int brightness)
        {
            double h = colour * 3.6 % 360 / 60, v = brightness * 255 / 100.0, x = v * (1 - Math.Abs(h % 2 - 1));
            double[] rgb;
            switch ((int)h)
            {
                case 0: rgb = new[] { v, x, 0 }; break;
                case 1: rgb = new[] { x, v, 0 }; break;
                case 2: rgb = new[] { 0, v, x }; break;
                case 3: rgb = new[] { 0, x, v }; break;
                case 4: rgb = new[] { x, 0, v }; break;
                default: rgb = new[] { v, 0, x }; break;
            }
            return rgb.Select(c => (byte)Math.Round(c)).ToArray();
        }
    }
}
