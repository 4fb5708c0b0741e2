/*
 * Checks how UpdateTaskController runs its update delegate. A request made while a run is in
 * progress leads to one more run, and WaitForCompletion waits for that run as well. A failing run
 * is passed to the error callback without stopping later runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DordeRo.ViewModels;
using Xunit;

namespace DordeRo.Tests
{
    public class UpdateTaskControllerTests
    {
        /// <summary>
        /// True if the task finishes within five seconds, so a hung controller fails the test
        /// instead of blocking it.
        /// </summary>
        private static async Task<bool> CompletesAsync(Task task) => await Task.WhenAny(task, Task.Delay(5000)) == task;

        [Fact]
        public async Task CompletionWaitsForAnUpdateRequestedDuringARun()
        {
            int started = 0, finished = 0;
            var firstRunGate = new TaskCompletionSource<bool>();
            var controller = new UpdateTaskController(async () =>
            {
                // Only the first run waits on the gate, which keeps it in progress while the
                // second request arrives.
                if (Interlocked.Increment(ref started) == 1) await firstRunGate.Task;
                else await Task.Delay(100);
                Interlocked.Increment(ref finished);
            }, _ => { });

            controller.RequestUpdate();
            while (Volatile.Read(ref started) == 0) await Task.Delay(1);
            controller.RequestUpdate();
            Task completion = controller.WaitForCompletion();
            firstRunGate.SetResult(true);

            Assert.True(await CompletesAsync(completion));
            Assert.Equal(2, Volatile.Read(ref finished));
        }

        [Fact]
        public async Task AFailedUpdateIsReportedAndLaterUpdatesStillRun()
        {
            int runs = 0;
            var errors = new List<Task>();
            var controller = new UpdateTaskController(async () =>
            {
                await Task.Yield();
                if (Interlocked.Increment(ref runs) == 1) throw new InvalidOperationException("chart");
            }, errors.Add);

            controller.RequestUpdate();
            Assert.True(await CompletesAsync(controller.WaitForCompletion()));
            controller.RequestUpdate();
            Assert.True(await CompletesAsync(controller.WaitForCompletion()));

            Assert.Equal(2, Volatile.Read(ref runs));
            // The error callback gets the faulted task, whose AggregateException wraps the thrown
            // exception. Only the first run failed, so the list holds one entry.
            Assert.IsType<InvalidOperationException>(Assert.Single(errors).Exception!.InnerException);
        }
    }
}
