using System.Timers;

namespace Dorsavan.Constants
{
    /// <summary>
    /// Restartable one-shot timer: each Run restarts the countdown, and Elapsed fires once after
    /// the last one.
    /// </summary>
    public class DelayedJob : Timer
    {
        public DelayedJob()
        {
            AutoReset = false;
        }

        public DelayedJob(double interval)
            : base(interval)
        {
            AutoReset = false;
        }

        public void Run()
        {
            WriteLog("Run()", Interval);
            Stop();
            Start();
        }

        public void Run(double interval)
        {
            Stop();
            Interval = interval;
            Run();
        }

        protected void WriteLog(params object[] args)
        {
            LogUtils.WriteLog(GetType().Name, args);
        }
    }
}
