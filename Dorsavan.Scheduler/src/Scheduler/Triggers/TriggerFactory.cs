namespace Dorsavan.Scheduler.Triggers
{
    /// <summary>
    /// A factory which creates triggers
    /// </summary>
    public class TriggerFactory
    {
        /// <summary>
        /// Constructs a CronTrigger.
        /// </summary>
        public static ICronTrigger CreateCronTrigger(string triggerName, string cronExpression)
        {
            // The cron text is converted once, at creation, so any random minute stays the same
            // for the life of the trigger.
            return new QuartzImpl.QuartzCronTrigger(triggerName, CronExtension.ConvertDorsavanCronToCRON(cronExpression));
        }
    }
}
