// Stand-in for the Silverlight runtime's dispatcher: one queue of work and the running timers.
// Time is counted, not waited for: when the queue is empty the clock moves to the next timer.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace System.Windows.Threading
{
    internal static class Dispatcher
    {
        static readonly Queue<Action> _queue = new Queue<Action>();
        internal static readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal static TimeSpan Now;

        internal static void Reset()
        {
            _queue.Clear();
            Timers.Clear();
            Now = TimeSpan.Zero;
        }

        internal static void Post(Action work) => _queue.Enqueue(work);

        // An exception from the app's work goes to Application.UnhandledException.
        internal static void Run(Action work)
        {
            try { work(); }
            catch (Exception ex)
            {
                if (!Application.Current.OnUnhandledException(ex))
                    StandIn.PlugIn.Output.WriteLine("error: " + ex.Message);
            }
        }

        // Runs the queued work and the timers until nothing is queued and no timer runs, for a
        // few seconds at most.
        internal static void Pump()
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 5)
            {
                if (_queue.Count > 0)
                    Run(_queue.Dequeue());
                else if (Timers.Count > 0)
                {
                    var timer = Timers.OrderBy(t => t.Due).First();
                    Now = timer.Due;
                    timer.Due += timer.Interval;
                    Run(timer.OnTick);
                }
                else
                    return;
            }
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = Dispatcher.Now + Interval;
            if (!Dispatcher.Timers.Contains(this))
                Dispatcher.Timers.Add(this);
        }

        public void Stop() => Dispatcher.Timers.Remove(this);

        internal void OnTick() => Tick?.Invoke(this, EventArgs.Empty);
    }
}
