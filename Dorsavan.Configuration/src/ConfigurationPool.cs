/*
 * Combines several configuration pools into one. Reads consult the sources in list order and take
 * the first that holds the property, while writes, deletes, clears and imports all go to the
 * single destination pool. Export merges the sources by name, and change notification subscribes
 * to every source. The parameterless constructor uses one ConfigurationPoolRegistry as both source
 * and destination.
 */
namespace Dorsavan.Configuration {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	public class ConfigurationPool : ConfigurationPoolBase {
		/// <summary>
		/// Passed to each source as the default, so getting it back means that source lacks the
		/// property; a stored value equal to this string is treated as missing too.
		/// </summary>
		private const string CONFIGURATION_POOL_DEFAULT_GUID = "{513EFA9F-5C8A-4cba-92C7-B8B857A59F31}";
		/// <summary>
		/// List order is lookup priority: earlier sources win in reads and export.
		/// </summary>
		private List<IConfigurationPool> _sources;
		private IConfigurationPool _destination;
		public ConfigurationPool()
			: this(new ConfigurationPoolRegistry())
		{
		}

		/// <summary>
		/// One pool both answers reads and takes writes.
		/// </summary>
		public ConfigurationPool(IConfigurationPool configurationPool)
			: this(new IConfigurationPool[] { configurationPool }, configurationPool)
		{
		}

		public ConfigurationPool(IConfigurationPool source, IConfigurationPool destination)
			: this(new IConfigurationPool[] { source }, destination)
		{
		}
		public ConfigurationPool(IEnumerable<IConfigurationPool> source, IConfigurationPool destination)
		{
			// The caller's sequence is copied, so changing it later does not change the sources.
			_sources = new List<IConfigurationPool>(source);
			_destination = destination;
		}

		public override string GetSingleValue(string propertyName, string defaultValue)
		{
			string returnValue = defaultValue;
			// Each source must derive from ConfigurationPoolBase, since the loop casts to it.
			// Example: sources A and B, A lacks "x" and B holds "x" = "1"; A returns the sentinel,
			// B returns "1", so "1" is returned.
			foreach (ConfigurationPoolBase source in _sources) {
				string scanResult = source.GetSingleValue(propertyName, CONFIGURATION_POOL_DEFAULT_GUID);
				if (scanResult != CONFIGURATION_POOL_DEFAULT_GUID) {
					returnValue = scanResult;
					break;
				}
			}
			return returnValue;
		}

		public override string[] GetMultipleValue(string propertyName, string[] defaultValue)
		{
			List<string> returnValue = null;
			foreach (ConfigurationPoolBase source in _sources) {
				string[] scanResult = source.GetMultipleValue(propertyName, new string[] { CONFIGURATION_POOL_DEFAULT_GUID });
				// A source signals absence only by returning exactly the one-element sentinel
				// array; any other array, even an empty one, counts as found.
				if (scanResult.Length != 1 || scanResult[0] != CONFIGURATION_POOL_DEFAULT_GUID) {
					returnValue = new List<string>(scanResult);
					break;
				}
			}
			// Still null means no source had the property.
			if (returnValue == null) {
				return defaultValue;
			}
			return returnValue.ToArray();
		}

		public override void SetSingleValue(string propertyName, string value)
		{
			// Writes go only to the destination, so a read may still return an older value from a
			// source listed before it.
			_destination.SetSingleValue(propertyName, value);
		}

		public override void SetMultipleValue(string propertyName, string[] value)
		{
			_destination.SetMultipleValue(propertyName, value);
		}

		public override void DeleteProperty(string propertyName)
		{
			_destination.DeleteProperty(propertyName);
		}

		public override void ClearSetting(Regex filter)
		{
			_destination.ClearSetting(filter);
		}

		public override ConfigurationProperty[] ExportToPropertyArray(Regex filter)
		{
			// With one source its export is returned as is.
			if (_sources.Count == 1) {
				return _sources.First().ExportToPropertyArray(filter);
			}
			HashSet<string> collectedSet = new HashSet<string>();
			List<ConfigurationProperty> returnList = new List<ConfigurationProperty>();
			foreach (ConfigurationPoolBase source in _sources) {
				ConfigurationProperty[] propertyArray = source.ExportToPropertyArray(filter);
				foreach (ConfigurationProperty property in propertyArray) {
					// The first source to export a name wins, matching GetSingleValue: if A and B
					// both export "x", only A's "x" is kept.
					if (collectedSet.Contains(property.Name) == false) {
						returnList.Add(property);
						collectedSet.Add(property.Name);
					}
				}
			}
			return returnList.ToArray();
		}

		public override void ImportFromPropertyArray(ConfigurationProperty[] propertyArray)
		{
			// Any comparison with existing values happens in the destination against its own
			// contents, not against the merged sources.
			_destination.ImportFromPropertyArray(propertyArray);
		}

		public override void ImportConfigurationPropertySet(ConfigurationPropertySet propertySet)
		{
			_destination.ImportConfigurationPropertySet(propertySet);
		}

		public override IConfigurationChangedNotifier GetChangedNotifier(Regex filter)
		{
			return new ChangedNotifier(_sources, filter);
		}

		public override void Dispose()
		{
			// Every source and the destination must implement IDisposable; when one pool is both
			// source and destination, it is disposed twice.
			foreach (var source in _sources) {
				((IDisposable)source).Dispose();
			}
			((IDisposable)_destination).Dispose();
		}

		/// <summary>
		/// Raises one change event whenever any source's notifier reports changed keys.
		/// </summary>
		protected class ChangedNotifier : ConfigurationPoolChangedNotifierBase {
			private List<IConfigurationChangedNotifier> _notifiers = new List<IConfigurationChangedNotifier>();
			/// <summary>
			/// The sources' keys are filtered again here, as the registry's are: whatever their case.
			/// </summary>
			public ChangedNotifier(IEnumerable<IConfigurationPool> pools, Regex filter)
				: base(ConfigurationPoolRegistry.IgnoreCase(filter))
			{
				foreach (IConfigurationPool pool in pools) {
					// Each source gets the filter as given; only this notifier's own base receives
					// the case-ignoring version.
					IConfigurationChangedNotifier notifier = pool.GetChangedNotifier(filter);
					notifier.ChangeEvent += new EventHandler<ConfigurationChangedEventArgs>(notifier_ChangeEvent);
					_notifiers.Add(notifier);
				}
			}

			void notifier_ChangeEvent(object sender, ConfigurationChangedEventArgs args)
			{
				// Only the keys are forwarded; the source's filter in args is dropped.
				OnChange(args.Keys);
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing) {
					foreach (IConfigurationChangedNotifier notifier in _notifiers) {
						// Disposes each source notifier created in the constructor.
						notifier.Dispose();
					}
				}
			}
		}
	}
}
