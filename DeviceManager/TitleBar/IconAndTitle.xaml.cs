/*
 * Code-behind for the title bar icon, which copies the standard window icon behaviour. A single
 * press opens the system menu just below the icon, and a left double-click closes the window. The
 * GetWindow helper walks up the visual tree from the clicked element to reach the window that
 * hosts it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ObvaRo.DeviceManager.TitleBar
{
    public partial class IconAndTitle : UserControl
    {
        public IconAndTitle()
        {
            InitializeComponent();
        }

        private void IconButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Window win = GetWindow((DependencyObject)sender);
            switch (e.ClickCount)
            {
                case 1:
                {
                    // The menu point is the control's top-left corner in screen coordinates, moved
                    // 1 to the right and 31 down; a control at (100, 50) gives (101, 81).
                    Point p = this.PointToScreen(new Point(0, 0));
                    p.X += 1;
                    p.Y += 31;
                    SystemCommands.ShowSystemMenu(win, p);
                    break;
                }
                case 2:
                    // A double press with the right or middle button does nothing.
                    if (e.ChangedButton == MouseButton.Left)
                    {
                        win.Close();
                    }
                    break;
            }
        }

        private static Window GetWindow(DependencyObject parent)
        {
            while (!(parent is Window))
            {
                // At the root of the visual tree GetParent returns null, so an element outside any
                // Window throws here instead of looping forever.
                parent = VisualTreeHelper.GetParent(parent ?? throw new System.InvalidOperationException());
            }
            return (Window)parent;
        }
    }
}
