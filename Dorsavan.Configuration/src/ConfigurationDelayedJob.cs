/*
 * Adapts configuration change events to a DelayedJob: the handler built in the constructor runs
 * the job on each event it receives.
 */
namespace Dorsavan.Configuration {
	using System;
	using Dorsavan.Constants;

	public class ConfigurationDelayedJob : DelayedJob {
		private EventHandler<ConfigurationChangedEventArgs> _configurationHandler;
		public EventHandler<ConfigurationChangedEventArgs> ConfigurationHandler
		{
			get { return _configurationHandler; }
		}

		public ConfigurationDelayedJob(double interval)
			: base(interval)
		{
			_configurationHandler = new EventHandler<ConfigurationChangedEventArgs>(_notifier_ChangeEvent);
		}

		void _notifier_ChangeEvent(object sender, ConfigurationChangedEventArgs args)
		{
			WriteLog("_notifier_ChangeEvent() start");
			// Sender and args are ignored, so every change triggers the same job, with a log line
			// before and after.
			Run();
			WriteLog("_notifier_ChangeEvent() end");
		}
	}
}
