using System;
using System.Windows.Forms;
using ObvaRo.Gui.SoftwareUpdate;

namespace ObvaRo.DeviceManager.MainWindow
{
    /// <summary>
    /// The application as the software update search sees it: its version, and its GUI thread.
    /// </summary>
    public class HostAppWrapper : IHostApp
    {
        private readonly Form form;

        public HostAppWrapper(Form form)
        {
            this.form = form;
        }

        public Version ApplicationVersion => form.GetType().Assembly.GetName().Version;

        /// <summary>
        /// Run an action on the form's thread (once the form has a window, if it has none yet).
        /// </summary>
        public void Invoke(Action action)
        {
            if (form.IsHandleCreated)
                form.Invoke(action);
            else
            {
                // Declared before assignment so the handler can unsubscribe itself and run the
                // action only once. Without a handle, the caller returns at once rather than
                // waiting.
                EventHandler created = null;
                created = (_, __) => { form.HandleCreated -= created; form.BeginInvoke(action); };
                form.HandleCreated += created;
            }
        }
    }
}
