using System;
using System.Collections.Generic;
using Quartz;
using Quartz.Impl;
using Quartz.Util;
using Dorsavan.Licence;
using Dorsavan.Constants;

namespace Dorsavan.Scheduler
{
    /// <summary>
    /// Abstract Scheduler class:  please see IScheduler
    /// </summary>
    public abstract class IScheduler : IDisposable
    {
        /// <summary>
        /// Constructor.  Takes a generic scheduler configuration  (which will be passed on to the concrete scheduler)
        /// </summary>
        /// <param name="config"></param>
        public IScheduler(ISchedulerConfiguration config) { }

        /// <summary>
        /// Schedules the given unit of work to be performed, when the specified trigger fires.
        /// </summary>
        /// <param name="jobToSchedule">Class which describes the work that we want to do</param>
        /// <param name="trigger">Class which tells the scheduler when to do this work</param>
        public abstract void ScheduleJob(ISchedulerJob jobToSchedule, Triggers.ITrigger trigger);

        /// <summary>
        /// Schedules the given unit of work to be performed, when the specified trigger fires, with some specified Context.
        /// </summary>
        /// <param name="jobToSchedule">Class which describes the work that we want to do</param>
        /// <param name="jobData">Context object which will be passed to the ISchedulerJob.Execute method</param>
        /// <param name="trigger">Class which tells the scheduler when to do this work</param>
        public abstract void ScheduleJob(ISchedulerJob jobToSchedule, object jobData, Triggers.ITrigger trigger);

        /// <summary>
        /// Dispose of (that is, stop doing) all of the activity that this scheduler is managing (including the ScheduleJob calls)
        /// ** important to call this method before terminating the application
        /// </summary>
        public abstract void Dispose();
    }

    /// <summary>
    /// Simplest of schedulers taking its configuration from an ISchedulerConfiguration
    /// </summary>
    internal class SchedulerSimple : IScheduler
    {
        public SchedulerSimple(ISchedulerConfiguration config) : base(config) { }

        /// <summary>
        /// Takes a trigger which triggers our job at certain times, and executes those jobs
        /// </summary>
        public override void ScheduleJob(ISchedulerJob jobToSchedule, object jobContext, Triggers.ITrigger trigger)
        {
            // Kept so that Dispose can reach every trigger this scheduler enabled.
            _startedTriggers.Add(trigger);

            // The job is attached before Enable, so it is in the trigger's list when the trigger
            // is first scheduled.
            trigger.AddJob(jobToSchedule, jobContext);
            trigger.Enable();
        }

        /// <summary>
        /// see the overload taking a context.  This just calls that without a context
        /// </summary>
        public override void ScheduleJob(ISchedulerJob jobToSchedule, Triggers.ITrigger trigger)
        {
            ScheduleJob(jobToSchedule, null, trigger);
        }

        /// <summary>
        /// Disposes all triggers that were started.
        /// </summary>
        public override void Dispose()
        {
            // Quartz triggers share one static Quartz scheduler, so disposing any of them shuts
            // that scheduler down for all of them.
            foreach (Triggers.ITrigger t in _startedTriggers)
            {
                t.Dispose();
            }
        }

        /// <summary>
        /// List of triggers we have created and started
        /// </summary>
        List<Triggers.ITrigger> _startedTriggers = new List<Triggers.ITrigger>();
    }

    /// <summary>
    /// Extends the CRON expression to allow special functions (like 'random')
    /// </summary>
    internal class CronExtension
    {
        #region Public Methods
        /// <summary>
        /// Switches the special functions within the cron expression
        /// </summary>
        /// <param name="dorsavanCron"></param>
        public static string ConvertDorsavanCronToCRON(string dorsavanCron)
        {
            return DorsavanCronToCron_Random(dorsavanCron);
        }
        #endregion //Public Methods

        #region Random
        /// <summary>
        /// Handle the 'random(min,max(,n))' notation
        /// </summary>
        /// <param name="stringToParse"></param>
        protected static string DorsavanCronToCron_Random(string stringToParse)
        {
            string workingString = stringToParse;
            // Matches "random(min,max)" or "random(min,max,n)" with non-negative integers only;
            // anything else is left in the string unchanged.
            string pattern = @"random\([0-9]+\,[0-9]+(\,[0-9]+)?\)";
            System.Text.RegularExpressions.MatchCollection allMatches = System.Text.RegularExpressions.Regex.Matches(workingString, pattern);

            if (allMatches != null)
            {
                int min, max;
                // Seeded from the low 32 bits of the clock ticks, once, so each random part of
                // the expression draws its own value.
                System.Random random = new System.Random((int)System.DateTime.Now.Ticks);
                foreach (System.Text.RegularExpressions.Match match in allMatches)
                {
                    System.Text.RegularExpressions.MatchCollection innerMatches = System.Text.RegularExpressions.Regex.Matches(match.Value, @"[0-9]+");
                    // Only the first two numbers are read. A value too big for int fails TryParse,
                    // and that match is left untranslated.
                    if (innerMatches.Count >= 2 && int.TryParse(innerMatches[0].Value, out min) && int.TryParse(innerMatches[1].Value, out max))
                    {
                        int interval = max - min;
                        int rndMins = min;
                        // When max <= min, the result is min, with no random draw.
                        if (interval > 0)
                        {
                            // Example: random(5,15) gives interval 10, so randomBase % 11 + 5
                            // falls in 5..15.
                            int randomBase = random.Next();
                            rndMins = (randomBase % (interval + 1)) + min;
                        }
                        // Replace swaps every identical occurrence, so two equal "random(...)"
                        // texts get the same value.
                        workingString = workingString.Replace(match.Value, rndMins.ToString());
                    }
                }
            }
            WriteLog("cron expression", stringToParse);
            WriteLog("translated expression", workingString);

            // wait so that following log entries get a distinct millisecond timestamp
            System.Threading.Thread.Sleep(10);
            // The random value is fixed here, once per conversion, not at each firing.
            return workingString;
        }
        #endregion //Random

        public static void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog("CronExtension", true, objParams);
        }
    }
    
    /// <summary>
    /// Creates/instantiates SchedulerCore objects.
    /// </summary>
    public class SchedulerFactory
    {
        /// <summary>
        /// Instantiates a SchedulerCore using its constructor and the specified configuration
        /// </summary>
        /// <param name="configuration"></param>
        public static IScheduler GetScheduler(ISchedulerConfiguration configuration)
        {
            return new SchedulerSimple(configuration);
        }
    }
}
