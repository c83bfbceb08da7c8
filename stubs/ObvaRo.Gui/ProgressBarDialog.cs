// Stands in for the GUI library's ProgressBarDialog: a Windows Forms progress dialog (no WPF types, so it loads under Mono).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui
{
    /// <summary>
    /// Modal progress dialog. Progress is set from any thread; <see cref="RunWait"/> makes it a timed wait that fills
    /// the bar and closes itself. <see cref="Dispatcher"/> runs code on the dialog's thread.
    /// </summary>
    public class ProgressBarDialog : Form
    {
        private const int Steps = 1000;
        private readonly Form ownerForm;
        private readonly System.Windows.Forms.ProgressBar bar;
        private readonly Timer waitTimer = new Timer { Interval = 100 };
        private readonly Stopwatch waitWatch = new Stopwatch();
        private int waitMs;
        private bool closeRequested;

        public ProgressBarDialog(object owner, string title, string message, bool topMost = false)
        {
            ownerForm = owner as Form;
            Text = title;
            TopMost = topMost;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = ownerForm != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 84);
            Controls.Add(new Label { Name = "Message", Text = message, Bounds = new Rectangle(12, 12, 376, 20) });
            bar = new System.Windows.Forms.ProgressBar { Minimum = 0, Maximum = Steps, Bounds = new Rectangle(12, 44, 376, 23) };
            Controls.Add(bar);

            ProgressBar = new Progress(this);
            Dispatcher = new UiDispatcher(this);
            waitTimer.Tick += (s, e) => WaitTick();
            var handle = Handle; // created now, on the caller's thread, so that other threads can marshal to it at once
        }

        /// <summary>Runs code on the dialog's thread.</summary>
        public UiDispatcher Dispatcher { get; }

        /// <summary>The bar's range and value.</summary>
        public Progress ProgressBar { get; }

        /// <summary>Shows the dialog modally over its owner window; returns at once if it was closed before being shown.</summary>
        public new DialogResult ShowDialog()
        {
            if (closeRequested)
            {
                return DialogResult;
            }
            return ownerForm != null && !ownerForm.InvokeRequired && ownerForm.Visible ? base.ShowDialog(ownerForm) : base.ShowDialog();
        }

        /// <summary>Once shown, the bar fills over <paramref name="ms"/> milliseconds and the dialog then closes.</summary>
        public void RunWait(int ms)
        {
            waitMs = ms;
        }

        /// <summary>Sets the bar's value (in units of <see cref="Progress.Maximum"/>, 100 unless changed). Any thread.</summary>
        public void SetProgress(int value)
        {
            ProgressBar.Value = value;
        }

        /// <summary>Closes the dialog (from any thread); <see cref="Form.DialogResult"/> becomes OK if <paramref name="success"/>, else Cancel.</summary>
        public void Close(bool success)
        {
            OnDialogThread(() =>
            {
                closeRequested = true;
                DialogResult = success ? DialogResult.OK : DialogResult.Cancel;
                waitTimer.Stop();
                if (Visible)
                {
                    Close();
                }
            });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (closeRequested)
            {
                Close();
            }
            else if (waitMs > 0)
            {
                waitWatch.Restart();
                waitTimer.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                waitTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void WaitTick()
        {
            var elapsed = waitWatch.ElapsedMilliseconds;
            ProgressBar.Value = ProgressBar.Maximum * Math.Min(1.0, (double)elapsed / waitMs);
            if (elapsed >= waitMs)
            {
                Close(true);
            }
        }

        private void ShowProgress()
        {
            OnDialogThread(() => bar.Value = ProgressBar.Maximum <= 0 ? 0 : (int)Math.Round(Steps * ProgressBar.Value / ProgressBar.Maximum));
        }

        private void OnDialogThread(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>Runs delegates on the thread that owns the dialog.</summary>
        public sealed class UiDispatcher
        {
            private readonly System.Windows.Forms.Control control;

            internal UiDispatcher(System.Windows.Forms.Control control)
            {
                this.control = control;
            }

            /// <summary>Runs <paramref name="action"/> on the dialog's thread and waits for it.</summary>
            public void Invoke(Action action)
            {
                if (control.InvokeRequired)
                {
                    control.Invoke(action);
                }
                else
                {
                    action();
                }
            }
        }

        /// <summary>Range (0 to <see cref="Maximum"/>) and value of the dialog's bar; thread-safe.</summary>
        public sealed class Progress
        {
            private readonly ProgressBarDialog dialog;
            private readonly object sync = new object();
            private double maximum = 100, value;

            internal Progress(ProgressBarDialog dialog)
            {
                this.dialog = dialog;
            }

            public double Maximum
            {
                get { lock (sync) return maximum; }
                set { lock (sync) { maximum = Math.Max(0, value); this.value = Math.Min(this.value, maximum); } dialog.ShowProgress(); }
            }

            public double Value
            {
                get { lock (sync) return value; }
                set { lock (sync) this.value = Math.Max(0, Math.Min(value, maximum)); dialog.ShowProgress(); }
            }
        }
    }
}
