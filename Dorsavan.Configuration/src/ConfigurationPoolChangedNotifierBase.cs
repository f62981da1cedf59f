/*
 * Filters changed configuration keys through a regex and raises ChangeEvent carrying only the keys
 * that match, together with the filter itself. Subclasses report changes by calling OnChange with
 * every changed key. Disposal uses the standard pattern with an overridable hook.
 */
using Dorsavan.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dorsavan.Configuration
{
	public class ConfigurationPoolChangedNotifierBase : IConfigurationChangedNotifier, IDisposable
	{
		protected Regex _filter;
		
		public ConfigurationPoolChangedNotifierBase(Regex filter)
		{
			this._filter = filter;
		}


		public event EventHandler<ConfigurationChangedEventArgs> ChangeEvent;

		protected void OnChange(IEnumerable<string> keys)
		{
			this.WriteLog("ConfigurationPoolChangedNotifierBase::OnChange() start");
			this.WriteLog("ConfigurationPoolChangedNotifierBase::OnChange() all keys", string.Join(", ", keys));
			var filteredKeys = new List<string>(keys.Count());
			foreach (string key in keys)
			{
				// For example, filter ^db\. with keys "db.host" and "ui.theme" keeps only
				// "db.host".
				if (_filter.IsMatch(key))
				{
					filteredKeys.Add(key);
				}
			}

			// When nothing matches, subscribers are not notified at all.
			if (filteredKeys.Count <= 0)
			{
				this.WriteLog("ConfigurationPoolChangedNotifierBase::OnChange() no key match");
				return;
			}

			this.WriteLog("ConfigurationPoolChangedNotifierBase::OnChange() filtered keys", string.Join(", ", filteredKeys));
			// Copying to a local means an unsubscribe after the null check cannot make the invoked
			// delegate null.
			var handler = this.ChangeEvent;
			this.WriteLog("ConfigurationPoolChangedNotifierBase::OnChange() call handler");
			if (handler != null) { handler(this, new ConfigurationChangedEventArgs(this._filter, filteredKeys)); }
			this.WriteLog("ConfigurationPoolChangedNotifierBase::OnChange() end");
		}

		public void WriteLog(params object[] args)
		{
			// Logs under the runtime type's name, so each subclass gets its own tag.
			LogUtils.WriteLog(this.GetType().Name, args);
		}


		#region IDisposable Members

		public virtual void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion
	}
}
