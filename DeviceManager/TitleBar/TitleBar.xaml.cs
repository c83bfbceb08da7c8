/*
 * Code-behind for the custom title bar, switching it between an active and an inactive look. The
 * active look uses a darker border and a fully opaque title and buttons; the inactive look uses a
 * lighter border and fades both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObvaRo.DeviceManager.TitleBar
{
    public partial class TitleBar : UserControl
    {
        public TitleBar()
        {
            InitializeComponent();
        }

        public void TitleBarActivated()
        {
            WinBorder.BorderBrush = (Brush) new BrushConverter().ConvertFrom("#5e5e5e");
            WinIconAndTitle.TitleTextBlock.Opacity = 1;
            WinCaptionButtons.Opacity = 1;
        }

        public void TitleBarDeactivated()
        {
            WinBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#a5a5a5");
            // The title text fades more than the caption buttons when inactive, to 0.4 against
            // 0.55.
            WinIconAndTitle.TitleTextBlock.Opacity = 0.4;
            WinCaptionButtons.Opacity = 0.55;
        }
    }
}
