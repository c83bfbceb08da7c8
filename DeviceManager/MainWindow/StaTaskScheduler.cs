using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaRo.DeviceManager.MainWindow
{
    /// <summary>
    /// Runs its tasks, one at a time, on its own background STA thread (as GUI work off the main thread needs).
    /// </summary>
    public class StaTaskScheduler : TaskScheduler
    {
        private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
        private readonly Thread thread;

        public StaTaskScheduler()
        {
            thread = new Thread(() =>
            {
                // Nothing here calls CompleteAdding, so this loop blocks for new tasks for the
                // life of the process. IsBackground keeps it from holding the process open.
                foreach (Task task in tasks.GetConsumingEnumerable())
                    TryExecuteTask(task);
            }) { IsBackground = true, Name = "StaTaskScheduler" };
            // This must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        protected override void QueueTask(Task task) => tasks.Add(task);

        protected override IEnumerable<Task> GetScheduledTasks() => tasks.ToArray();

        /// <summary>
        /// Inline only on our own thread; otherwise the task would run off the STA thread.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) =>
            Thread.CurrentThread == thread && TryExecuteTask(task);
    }
}
