/*
 * WPF dialog window tied to the given owner window; HaveSignal is a settable flag for other code,
 * and the cancel handler only closes the window.
 */
using System.Windows;

namespace ObvaRo.DeviceManager
{
    public partial class SignalInputDialog : Window
    {
        public SignalInputDialog(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        public bool HaveSignal { get; set; }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
