using System;

namespace Dorsavan.Scheduler.Triggers
{
    /// <summary>
    /// A trigger is something which can fire (take some action) repeatedly.  
    /// </summary>
    public abstract class ITrigger: IDisposable
    {
        public ITrigger()
        {
            // Triggers start disabled; the scheduler enables them after jobs are added.
            _isEnabled = false;
        }

        public abstract string Name { get; }

        public virtual bool IsEnabled { get { return _isEnabled; } }

        /// <summary>
        /// Derived classes call this after their own start-up so the flag is set only once work is
        /// scheduled.
        /// </summary>
        public virtual void Enable()
        {
            _isEnabled = true;
        }

        public virtual void Disable()
        {
            _isEnabled = false;
        }

        public abstract void AddJob(ISchedulerJob jobToSchedule, object context);

        public abstract void Dispose();

        /// <summary>
        /// Provided for derived classes
        /// </summary>
        protected bool _isEnabled;
    }

    /// <summary>
    /// A Cron trigger is something which triggers in accordance with some cron expression
    /// </summary>
    public abstract class ICronTrigger: ITrigger
    {
        /// <summary>
        /// Quartz/Cron Expression that determines when the trigger executes
        /// </summary>
        public abstract string CronExpression { get; }
    };
}
