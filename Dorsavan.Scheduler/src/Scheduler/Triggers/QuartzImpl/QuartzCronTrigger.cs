using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quartz;
using Quartz.Util;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Impl.Triggers;

namespace Dorsavan.Scheduler.Triggers.QuartzImpl
{
    /// <summary>
    /// A special job which will execute all jobs registered with a given trigger
    /// </summary>
    internal class TriggerExecutor: IJob
    {
        /// <summary>
        /// Executes all jobs for this trigger (which Quartz calls the TriggerExecutor.Execute method.  Handles exceptions locally
        /// </summary>
        public Task Execute(IJobExecutionContext context  )
        {
            try
            {
                // The key must match the one set in QuartzCronTrigger.Enable; a missing or wrong
                // entry lands in the outer catch.
                IList<JobAndContext> jobs = (IList<JobAndContext>) context.MergedJobDataMap["JobsToExecute"];
                // A copy taken under the list's lock, as AddJob may add to the list meanwhile.
                lock (jobs)
                    _jobsToExecute = new List<JobAndContext>(jobs);
                foreach (JobAndContext jc in _jobsToExecute)
                {
                    try
                    {
                        jc.Job.Execute(jc.Context);
                    }
                    catch (Exception ex)
                    {
                        // Each job is caught on its own, so one failing job doesn't stop the rest
                        // of this trigger's jobs from running.
                        Dorsavan.AppLog.AppLogClient.QuickSendException(ex, new Dorsavan.AppEvents.Property("JobName", jc.Job.JobName));
                    }
                }
            }
            catch (Exception ex)
            {
               Dorsavan.AppLog.AppLogClient.QuickSendException(ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A list of jobs to execute
        /// </summary>
        private IList<JobAndContext> _jobsToExecute;
    }

    /// <summary>
    /// A CRON trigger using the quartz.net scheduling engine under the covers
    /// </summary>
    internal class QuartzCronTrigger: ICronTrigger
    {
        public override string CronExpression { get { return _cronExpression; } }

        public override string Name { get { return _name; } }

    /// <param name="triggerName"></param>
    /// <param name="cronExpression"></param>
    internal QuartzCronTrigger(string triggerName, string cronExpression)
    {
        _name = triggerName;
        _cronExpression = cronExpression;

        // Quartz parses the cron expression here, so an invalid expression fails at construction
        // rather than at Enable.
        _quartzTrigger =  new CronTriggerImpl(triggerName, null, cronExpression);
        _storedJobs = new List<JobAndContext>();
    }

        ///  <param name="jobToSchedule"></param>
        ///  <param name="context"></param>
        public override void AddJob(ISchedulerJob jobToSchedule, object context)
        {
            // adding the job/context to an internal ... collection...  which will be scheduled when we enable the thing
            lock (_storedJobs)
                _storedJobs.Add(new JobAndContext(jobToSchedule, context));
        }

        public override void Enable()
        {
            lock (_quartzSchedulerLock)
            {
                if (_quartzScheduler == null)
                    _quartzScheduler = _quartzSchedulerFactory.GetScheduler().GetAwaiter().GetResult();
                // Stops the executor job from being scheduled a second time when Enable is called
                // again after Disable.
                if (!_startedOnce)
                {
                    // haven't already started (or enabled) this job:
                    JobDetailImpl jobExecutorDetail = new JobDetailImpl(Guid.NewGuid().ToString(), null, typeof(TriggerExecutor));
                    // Passes this trigger's job list as the Quartz job data; TriggerExecutor reads
                    // it under the same key.
                    jobExecutorDetail.JobDataMap["JobsToExecute"] = _storedJobs;
                    _quartzScheduler.ScheduleJob(jobExecutorDetail, _quartzTrigger).GetAwaiter().GetResult();
                }
                else
                {
                    // Resumes this trigger if Disable paused it.
                    _quartzScheduler.ResumeTrigger(_quartzTrigger.Key).GetAwaiter().GetResult();
                }
                _quartzScheduler.Start().GetAwaiter().GetResult();
            }
            _startedOnce = true;
            base.Enable();
        }

        public override void Disable()
        {
            lock (_quartzSchedulerLock)
            {
                if (_quartzScheduler != null)
                {
                    // Pauses only this trigger; the others of the shared scheduler go on.
                    _quartzScheduler.PauseTrigger(_quartzTrigger.Key).GetAwaiter().GetResult();
                }
            }
            base.Disable();
        }

        public override void Dispose()
        {
            Disable();
            lock (_quartzSchedulerLock)
            {
                if (_quartzScheduler != null)
                {
                    // Only this trigger leaves the shared scheduler, which is shut down when no
                    // trigger is left in it.
                    _quartzScheduler.UnscheduleJob(_quartzTrigger.Key).GetAwaiter().GetResult();
                    if (_quartzScheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.AnyGroup()).GetAwaiter().GetResult().Count == 0)
                    {
                        _quartzScheduler.Shutdown().GetAwaiter().GetResult();
                        // Cleared so that a later Enable asks the factory for a scheduler again.
                        _quartzScheduler = null;
                    }
                }
            }
        }

        /// <summary>
        /// The implementation of the quartz schedule
        /// </summary>
        protected Quartz.ITrigger _quartzTrigger;

        /// <summary>
        /// The scheduling engine (QUARTZ.NET) singleton factory
        /// </summary>
        protected static ISchedulerFactory _quartzSchedulerFactory = new StdSchedulerFactory();

        /// <summary>
        /// The scheduling engine (QUARTZ.NET) singleton
        /// </summary>
        protected static Quartz.IScheduler _quartzScheduler = null;

        /// <summary>
        /// Guards creation, start, pausing and shutdown of the shared static scheduler.
        /// </summary>
        protected static object _quartzSchedulerLock = new object();

        /// <summary>
        /// A list of jobs/contexts which this trigger will execute
        /// </summary>
        private List<JobAndContext> _storedJobs;

        /// <summary>
        /// The name of ... this trigger
        /// </summary>
        private string _name;

    private string _cronExpression;

        /// <summary>
        /// Whether or not the executor job has already been scheduled with Quartz by a previous Enable() call
        /// </summary>
        private bool _startedOnce = false;

    };

    /// <summary>
    /// Used to store a context (as passed in by the calling program) and a job
    /// </summary>
    internal class JobAndContext
    {
        /// <param name="job"></param>
        /// <param name="context"></param>
        public JobAndContext(ISchedulerJob job, object context)
        {
            Job = job;
            Context = context;
        }

        public readonly ISchedulerJob Job;

        public readonly object Context;
    }
}
