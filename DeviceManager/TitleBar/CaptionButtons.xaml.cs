/*
 * Code-behind for the custom title bar's minimize and close buttons. Each handler finds the window
 * that hosts this control with Window.GetWindow and sends it the matching system command, so the
 * control works in any window that contains it.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaRo.DeviceManager.ObvaRo4;

namespace ObvaRo.DeviceManager.TitleBar
{
    public partial class CaptionButtons : UserControl
    {
        public CaptionButtons()
        {
            InitializeComponent();
        }

        private void MinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(Window.GetWindow(this));
        }
    }
}
