// DNN's scheduler in the host: a timer that runs the schedule items that are due, as DNN's scheduler
// thread polls its schedule.
using System;
using System.Threading;
using DotNetNuke.Services.Scheduling;

namespace Fenrotor.Host
{
    public static class Scheduler
    {
        private static Timer timer;
        private static int running;

        public static void Start(TimeSpan interval)
        {
            timer = new Timer(state => RunDue(), null, interval, interval);
        }

        public static void Stop()
        {
            if (timer != null) timer.Dispose();
        }

        private static void RunDue()
        {
            if (Interlocked.Exchange(ref running, 1) == 1) return;
            try { SchedulingProvider.Instance().RunDueSchedules(); }
            finally { running = 0; }
        }
    }
}
