using System;

namespace Dorsavan.Scheduler
{
    /// <summary>
    /// Holds configuration for a scheduler system.
    /// </summary>
    public interface ISchedulerConfiguration
    {
        /// <summary>
        /// Version information for the scheduler configuration:  if you change the meanings of the fields at all, bump it up
        /// </summary>
        int Version { get;}
	}   
}
