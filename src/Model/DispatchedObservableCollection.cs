using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace TentacleSoftware.Feedsource.Model
{
    /// <summary>
    /// An ObservableCollection whose changes, when made on another thread, are carried out on the
    /// Dispatcher of the thread that created it, so views bound to it are only told on their own
    /// thread.
    /// </summary>
    public class DispatchedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        protected override void InsertItem(int index, T item)
        {
            Dispatch(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            Dispatch(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Dispatch(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void RemoveItem(int index)
        {
            Dispatch(() => base.RemoveItem(index));
        }

        protected override void ClearItems()
        {
            Dispatch(() => base.ClearItems());
        }

        private void Dispatch(Action change)
        {
            if (_dispatcher.CheckAccess())
            {
                change();
                return;
            }

            // The caller waits until the change is made, as Dispatcher.Invoke would, and gets its
            // exception; an event is waited on since Mono's WindowsBase can't Invoke across threads.
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try
                    {
                        change();
                    }
                    catch (Exception exception)
                    {
                        error = exception;
                    }

                    done.Set();
                }));
                done.Wait();
            }

            if (error != null)
            {
                throw new TargetInvocationException(error);
            }
        }
    }
}
