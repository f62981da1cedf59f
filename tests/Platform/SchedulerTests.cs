using System.Diagnostics;
using System.IO;
using System.Threading;
using Dorsavan.Scheduler;
using Dorsavan.Scheduler.Triggers;
using Xunit;

namespace Dorsavan.Tests.Platform
{
    public class SchedulerTests
    {
        private class CountingJob : ISchedulerJob
        {
            public int Count;

            public string JobName { get { return "counting"; } }

            public void Execute(object context)
            {
                Interlocked.Increment(ref Count);
            }
        }

        [Fact]
        public void ACronTriggerWithRandomFiresItsJobUntilTheSchedulerIsDisposed()
        {
            var job = new CountingJob();
            IScheduler scheduler = SchedulerFactory.GetScheduler(null);
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            // The listener is attached only while the trigger is made, to catch the CronExtension
            // trace lines and nothing else.
            Trace.Listeners.Add(listener);
            ICronTrigger trigger = TriggerFactory.CreateCronTrigger("testTrigger", "0/random(1,2) * * * * ? *");
            Trace.Listeners.Remove(listener);
            // random(1,2) is replaced by a concrete value when the trigger is made.
            Assert.DoesNotContain("random", trigger.CronExpression);
            Assert.Contains("CronExtension: cron expression 0/random(1,2) * * * * ? *", trace.ToString());
            Assert.Contains("CronExtension: translated expression " + trigger.CronExpression, trace.ToString());

            scheduler.ScheduleJob(job, trigger);
            // Up to 5 s for the first firing.
            for (int i = 0; i < 50 && job.Count == 0; i++)
                Thread.Sleep(100);
            Assert.True(job.Count > 0);

            scheduler.Dispose();
            int count = job.Count;
            // A step of 1 or 2 seconds would fire at least once in 2.5 s if the scheduler still
            // ran.
            Thread.Sleep(2500);
            Assert.Equal(count, job.Count);
        }

        [Fact]
        public void DisposingOneSchedulerLeavesTheJobsOfAnotherFiring()
        {
            var job = new CountingJob();
            IScheduler scheduler = SchedulerFactory.GetScheduler(null);
            IScheduler other = SchedulerFactory.GetScheduler(null);
            // Both fire every second. 2.5 s after the other scheduler is disposed, the kept job
            // has fired at least twice more.
            scheduler.ScheduleJob(job, TriggerFactory.CreateCronTrigger("keptTrigger", "* * * * * ? *"));
            other.ScheduleJob(new CountingJob(), TriggerFactory.CreateCronTrigger("disposedTrigger", "* * * * * ? *"));
            try
            {
                other.Dispose();
                int count = job.Count;
                Thread.Sleep(2500);
                Assert.True(job.Count > count);
            }
            finally
            {
                scheduler.Dispose();
            }
        }
    }
}
