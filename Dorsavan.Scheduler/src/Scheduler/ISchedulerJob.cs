namespace Dorsavan.Scheduler
{
    /// <summary>
    /// An interface for jobs which are run on schedulers. Used with the Scheduler.ScheduleJob method.
    /// </summary>
    /// <remarks>
    /// Implement this interface, and then pass your own classes into Scheduler.ScheduleJob() to run your job at particular times.
    /// </remarks>
    public interface ISchedulerJob
    {
        /// <summary>
        /// Returns the name of this job
        /// </summary>
        string JobName { get;} 
           
        /// <summary>
        /// The main method ... called by the scheduler when our job should run (runs in its own thread) ... ** implementers need to catch and handle exceptions
        /// </summary>
        /// <param name="context">An object, maybe null, that you can use to pass data into the job when it occurs (convenient for sharing live objects across the worker instances)</param>
        void Execute(object context);
    };    
}
