// Stands in for the GUI library's ObvaRo-X LED colour and brightness sliders: WPF controls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObvaRo.Gui.ObvaRoX
{
    /// <summary>A horizontal slider over a colour scale that reports each whole-number value the user picks.</summary>
    public abstract class LedSlider : UserControl
    {
        private int lastValue;

        protected LedSlider(int maximum, Brush scale)
        {
            var slider = new Slider
            {
                Minimum = 0,
                Maximum = maximum,
                IsSnapToTickEnabled = true,
                TickFrequency = 1,
                Background = scale,
                VerticalAlignment = VerticalAlignment.Center
            };
            slider.ValueChanged += (s, e) =>
            {
                var value = (int)Math.Round(e.NewValue);
                if (value != lastValue)
                {
                    lastValue = value;
                    SliderValueChanged?.Invoke(this, value);
                }
            };
            Content = slider;
        }

        public event EventHandler<int> SliderValueChanged;
    }

    /// <summary>LED colour, 0-100 round the colour wheel (red, yellow, green, cyan, blue, magenta, red), as RRXLedColourUtil reads it.</summary>
    public class ColourSlider : LedSlider
    {
        public ColourSlider() : base(100, new LinearGradientBrush(new GradientStopCollection
        {
            new GradientStop(Colors.Red, 0), new GradientStop(Colors.Yellow, 1 / 6.0), new GradientStop(Colors.Lime, 2 / 6.0),
            new GradientStop(Colors.Cyan, 3 / 6.0), new GradientStop(Colors.Blue, 4 / 6.0), new GradientStop(Colors.Magenta, 5 / 6.0),
            new GradientStop(Colors.Red, 1)
        }, 0))
        {
        }
    }

    /// <summary>LED brightness, 0-100 percent.</summary>
    public class BrightnessSlider : LedSlider
    {
        public BrightnessSlider() : base(100, new LinearGradientBrush(Colors.Black, Colors.White, 0))
        {
        }
    }
}
