/*
 * Keeps properties in an in-memory dictionary from name to string array. SetMultipleValue, which
 * SetSingleValue also uses, stores a value and notifies every registered ChangedNotifier, unless
 * the stored value is already equal. DeleteProperty and ClearSetting remove entries without
 * notifying. Notifiers register in GetChangedNotifier and unregister when disposed; disposing the
 * pool clears its data and disposes all notifiers.
 */
namespace Dorsavan.Configuration {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	/// <summary>
	/// MemoryBasedConfigurationPool
	/// </summary>
	public class ConfigurationPoolMemory : ConfigurationPoolBase {
		private Dictionary<string, string[]> _properties;
		protected HashSet<ChangedNotifier> _notifiers = new HashSet<ChangedNotifier>();

		public ConfigurationPoolMemory(IEnumerable<ConfigurationProperty> configurationProperties)
		{
			// The sequence is enumerated twice, once to size the dictionary and once to fill it; a
			// later duplicate name overwrites an earlier one.
			_properties = new Dictionary<string, string[]>(configurationProperties.Count());
			foreach (ConfigurationProperty pair in configurationProperties) {
				_properties[pair.Name] = pair.Value;
			}
		}
		public ConfigurationPoolMemory()
		{
			_properties = new Dictionary<string, string[]>();
		}

		public override string GetSingleValue(string propertyName, string defaultValue)
		{
			if (_properties.ContainsKey(propertyName) == false) {
				return defaultValue;
			}
			// Returns the first element, so an empty stored array throws.
			return _properties[propertyName][0];
		}

		public override string[] GetMultipleValue(string propertyName, string[] defaultValue)
		{
			if (_properties.ContainsKey(propertyName) == false) {
				return defaultValue;
			}
			// Returns the stored array itself, so changing its elements changes the pool without
			// any notification.
			return _properties[propertyName];
		}

		public override void SetSingleValue(string propertyName, string value)
		{
			SetMultipleValue(propertyName, new string[] { value });
		}

		public override void SetMultipleValue(string propertyName, string[] value)
		{
			// An equal array stores nothing and raises no change.
			if (_properties.ContainsKey(propertyName) && _properties[propertyName].SequenceEqual(value)) {
				return;
			}
			// Keeps the caller's array by reference.
			_properties[propertyName] = value;
			OnChange(new string[] { propertyName });
		}

		private void OnChange(string[] keys)
		{
			// Copied first, as in Dispose, because a handler may dispose its notifier or add one.
			foreach (ChangedNotifier notifier in _notifiers.ToList()) {
				// Each notifier receives the same keys.
				notifier.OnChange(keys);
			}
		}

		public override void DeleteProperty(string propertyName)
		{
			_properties.Remove(propertyName);
		}

		public override void ClearSetting(Regex filter)
		{
			// Keys are copied so entries can be removed while looping; the filter must not be
			// null.
			foreach (string key in _properties.Keys.ToList()) {
				if (filter.Match(key).Success) {
					_properties.Remove(key);
				}
			}
		}

		public override ConfigurationProperty[] ExportToPropertyArray(Regex filter)
		{
			if (filter == null) {
				return KeyValuePair2ConfigurationProperties(_properties);
			}
			return KeyValuePair2ConfigurationProperties(_properties
				.Where(pair => filter.Match(pair.Key).Success));
		}

		private ConfigurationProperty[] KeyValuePair2ConfigurationProperties(IEnumerable<KeyValuePair<string, string[]>> enumerable) {
			return enumerable
				.Select(item => new ConfigurationProperty(item.Key, item.Value))
				.ToArray();
		}

		public override IConfigurationChangedNotifier GetChangedNotifier(Regex filter)
		{
			ChangedNotifier notifier = new ChangedNotifier(this, filter);
			// Stays registered, and so receives every change, until disposed.
			_notifiers.Add(notifier);
			return notifier;
		}
		protected void RemoveNotifier(ChangedNotifier changedNotifier) {
			if (_notifiers.Contains(changedNotifier)) {
				// A notifier disposed twice is only removed once.
				_notifiers.Remove(changedNotifier);
			}
		}
		public override void Dispose()
		{
			_properties.Clear();
			// Copied because each notifier's Dispose calls RemoveNotifier, which changes
			// _notifiers during the loop.
			List<ChangedNotifier> availableChangedNotifiers = new List<ChangedNotifier>(_notifiers);
			foreach (ChangedNotifier changedNotifier in availableChangedNotifiers) {
				changedNotifier.Dispose();
			}
		}

		protected class ChangedNotifier : ConfigurationPoolChangedNotifierBase {
			private ConfigurationPoolMemory _memoryPool;
			public ChangedNotifier(ConfigurationPoolMemory memoryPool, Regex filter)
				: base(filter)
			{
				_memoryPool = memoryPool;
			}
			/// <summary>
			/// Hides the base OnChange with a public method so the enclosing pool can raise changes
			/// through it.
			/// </summary>
			public new void OnChange(IEnumerable<string> keys) {
				base.OnChange(keys);
			}
			protected override void Dispose(bool disposing)
			{
				if (disposing) {
					// Unregisters from the pool so it gets no more changes.
					_memoryPool.RemoveNotifier(this);
				}
			}
		}
	}
}
