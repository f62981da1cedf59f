/*
 * Event data for a configuration change: the Regex filter involved and the keys reported as
 * changed, set by the constructor.
 */
namespace Dorsavan.Configuration {
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	public class ConfigurationChangedEventArgs : EventArgs {
		public Regex Filter { get; protected set; }
		public IEnumerable<string> Keys { get; protected set; }
		public ConfigurationChangedEventArgs(Regex filter, IEnumerable<string> keys) {
			this.Filter = filter;
			this.Keys = keys;
		}
	}
}
