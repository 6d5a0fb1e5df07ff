// Stand-in for the Windows Phone platform: the one UI thread's dispatcher queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();

        private readonly Queue<Action> _queue = new Queue<Action>();
        private int _outstanding;

        private Dispatcher()
        {
            Context = new DispatcherSynchronizationContext(this);
        }

        internal SynchronizationContext Context { get; private set; }

        /// <summary>
        /// Returns nothing here, where Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (_queue)
            {
                _queue.Enqueue(a);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Runs the queue until nothing is queued or outstanding; each item's escaping exception goes to the handler.</summary>
        internal void Run(Action<Exception> unhandled)
        {
            // Unlike the phone's dispatcher, which runs for the whole life of the app, this loop
            // ends once the queue is empty and no operation counted through OperationStarted is
            // still open.
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    while (_queue.Count == 0 && _outstanding > 0)
                        Monitor.Wait(_queue);
                    if (_queue.Count == 0)
                        return;
                    next = _queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    unhandled(ex);
                }
            }
        }

        private void Outstanding(int change)
        {
            lock (_queue)
            {
                _outstanding += change;
                Monitor.PulseAll(_queue);
            }
        }

        private sealed class DispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _dispatcher.BeginInvoke(() => d(state));
            }

            public override void OperationStarted()
            {
                _dispatcher.Outstanding(1);
            }

            public override void OperationCompleted()
            {
                _dispatcher.Outstanding(-1);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
