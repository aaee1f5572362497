// Stand-in for the Windows Phone SDK: the UI thread's dispatcher, run by the host, and its timer.
// Time on it passes only when the host lets it: then the running timers tick when they are due.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();

        internal readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();

        internal TimeSpan now;

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }

        /// <summary>
        /// Host action: runs what is queued, and what that queues, until nothing is left.
        /// </summary>
        public void RunUntilIdle()
        {
            while (queue.Count > 0)
            {
                queue.Dequeue()();
            }
        }

        /// <summary>
        /// Host action: lets the time pass, the timers ticking when they are due.
        /// </summary>
        public void Run(TimeSpan time)
        {
            TimeSpan end = now + time;
            RunUntilIdle();
            DispatcherTimer next;
            while ((next = timers.OrderBy(t => t.due).FirstOrDefault()) != null && next.due <= end)
            {
                now = next.due;
                next.due += next.Interval;
                next.RaiseTick();
                RunUntilIdle();
            }
            now = end;
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            if (!dispatcher.timers.Contains(this))
            {
                due = dispatcher.now + Interval;
                dispatcher.timers.Add(this);
            }
        }

        public void Stop()
        {
            Deployment.Current.Dispatcher.timers.Remove(this);
        }

        internal void RaiseTick()
        {
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}
