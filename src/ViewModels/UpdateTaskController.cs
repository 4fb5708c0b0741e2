using Nito.AsyncEx;
using System;
using System.Threading.Tasks;

namespace DordeRo.ViewModels
{
    /// <summary>
    /// This class implements a object that sequentialy performs updates (without
    /// overlapping) and allows to trigger that update.
    /// This class is mainly used to generate/update the chart on cycle display or
    /// when the report is exported.
    /// </summary>
    public class UpdateTaskController
    {
        /// <summary>
        /// Set means no update is pending; it starts set, so waiting before any request returns at
        /// once.
        /// </summary>
        private readonly AsyncManualResetEvent completionEvent = new(set: true);
        /// <summary>
        /// Auto-reset event: several requests made during one update merge into a single follow-up
        /// run.
        /// </summary>
        private readonly AsyncAutoResetEvent updateEvent = new(set: false);
        /// <summary>
        /// Keeps a request from falling between the loop's pending check and its completion signal.
        /// </summary>
        private readonly object requestLock = new();
        private readonly Action<Task> errorHandler;

        public UpdateTaskController(Func<Task> updateAction, Action<Task> errorHandler)
        {
            UpdateAction = updateAction;
            this.errorHandler = errorHandler;

            // fire and forget
            _ = UpdateLoop().ContinueWith(errorHandler);
        }

        public Func<Task> UpdateAction { get; }

        /// <summary>
        /// Request a update to the update task. This method may return before
        /// the update is ready. 
        /// Use <see cref="WaitForCompletion"/> if you wait for it's completion
        /// </summary>
        public void RequestUpdate()
        {
            // Reset comes before Set, so a waiter can't see completion from an earlier run as
            // covering this request.
            lock (requestLock)
            {
                completionEvent.Reset();
                updateEvent.Set();
            }
        }

        /// <summary>
        /// Return if the current update is complete (<see cref="RequestUpdate"/>)
        /// or the the last update never issue update requests.
        /// </summary>
        /// <returns></returns>
        public async Task WaitForCompletion()
        {
            await completionEvent.WaitAsync();
        }

        /// <summary>
        /// This is the main update loop that updates the task any time a update
        /// was requested. The update can only be performed seqeuntial
        /// </summary>
        /// <returns></returns>
        private async Task UpdateLoop()
        {
            while (true)         // fire and forget
            {
                await updateEvent.WaitAsync();
                // Updates run one after another; a request made during this run triggers another
                // pass. A failed update goes to the error handler and the loop goes on.
                Task update = UpdateAction();
                try
                {
                    await update;
                }
                catch
                {
                    errorHandler(update);
                }
                // Completion waits while a newer request is queued, until that update has run.
                lock (requestLock)
                {
                    if (!updateEvent.IsSet)
                        completionEvent.Set();
                }
            }
        }

    }
}
