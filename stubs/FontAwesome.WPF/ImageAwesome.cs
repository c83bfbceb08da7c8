// Stands in for the FontAwesome.WPF package's ImageAwesome (not served by the registry): a blank placeholder of the icon's size.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>The icons the program's windows use.</summary>
    public enum FontAwesomeIcon { None, Download, Eraser, Font, LightbulbOutline, PowerOff, Refresh, Repeat, ToggleOn }

    /// <summary>An icon element; this stand-in draws nothing and only takes up its Width x Height.</summary>
    public class ImageAwesome : FrameworkElement
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome),
            new FrameworkPropertyMetadata(FontAwesomeIcon.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
