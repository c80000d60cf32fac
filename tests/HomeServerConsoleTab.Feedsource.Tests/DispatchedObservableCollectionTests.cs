/*
 * Checks that changes made on a worker thread are carried out, and reported, on the thread that
 * created the collection.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using TentacleSoftware.Feedsource.Model;
using Xunit;

namespace HomeServerConsoleTab.Feedsource.Tests
{
    public class DispatchedObservableCollectionTests
    {
        [Fact]
        public void ChangesFromAnotherThreadRunOnTheCreatingThread()
        {
            DispatchedObservableCollection<string> folders = null;
            var ready = new ManualResetEventSlim();
            // The owner thread creates the collection, so its Dispatcher is the one used, then
            // pumps that queue with Dispatcher.Run so dispatched changes can run.
            var owner = new Thread(() =>
            {
                folders = new DispatchedObservableCollection<string>();
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true };
            owner.Start();
            // Waits so folders is assigned before the handler is attached.
            ready.Wait();
            var notifiedOn = new List<int>();
            folders.CollectionChanged += (s, e) => notifiedOn.Add(Thread.CurrentThread.ManagedThreadId);

            var worker = new Thread(() => { folders.Add("a"); folders.Add("b"); folders.Remove("a"); });
            worker.Start();
            worker.Join();

            Assert.Equal(new[] { "b" }, folders);
            // Two adds and one remove give three notifications, each on the owner thread.
            Assert.Equal(new[] { owner.ManagedThreadId, owner.ManagedThreadId, owner.ManagedThreadId }, notifiedOn);
        }
    }
}
