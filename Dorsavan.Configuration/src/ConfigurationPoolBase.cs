/*
 * Abstract base for configuration pools: subclasses supply reading, writing, deleting, clearing,
 * filtered export and change notifiers. Import is built on these as a diff against the pool's
 * current unfiltered export, so unchanged properties are not rewritten. Log lines are tagged with
 * the runtime type name.
 */
namespace Dorsavan.Configuration {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using Dorsavan.Constants;

	public abstract class ConfigurationPoolBase : IConfigurationPool, ILowLevelConfigurationPool, IDisposable {
		public const string DELIM = ".";

		public abstract string GetSingleValue(string name, string defaultValue);
		public abstract string[] GetMultipleValue(string name, string[] defaultValue);
		public abstract void SetSingleValue(string name, string value);
		public abstract void SetMultipleValue(string name, string[] value);
		public abstract void DeleteProperty(string name);
		public abstract void ClearSetting(Regex filter);
		public abstract ConfigurationProperty[] ExportToPropertyArray(Regex filter);

		public virtual ConfigurationProperty[] ExportToPropertyArray()
		{
			// ConfigurationPoolMemory treats a null filter as exporting every property.
			return ExportToPropertyArray(null);
		}

		public abstract IConfigurationChangedNotifier GetChangedNotifier(Regex filter);



		public virtual void ImportFromPropertyArray(ConfigurationProperty[] propertyArray)
		{
			// Only PropertyArray is set, so any deletion depends on the ClearRegex that
			// ConfigurationPropertySet has by default.
			this.ImportConfigurationPropertySet(new ConfigurationPropertySet() { PropertyArray = propertyArray });
		}

		public virtual void ImportConfigurationPropertySet(ConfigurationPropertySet propertySet)
		{
			WriteLog("ImportConfigurationPropertySet() start");
			Regex clearFilter = propertySet.ClearRegex;
			HashSet<string> deleteKeys = new HashSet<string>();
			Dictionary<string, string[]> propertyDictionary = new Dictionary<string, string[]>();
			foreach (ConfigurationProperty property in propertySet.PropertyArray) {
				// A name given twice keeps its last value.
				propertyDictionary[property.Name] = property.Value;
			}
			foreach (ConfigurationProperty property in ExportToPropertyArray()) {
				if (propertyDictionary.ContainsKey(property.Name) == false) { // new property is not contain enumerated property!!
					// A current property absent from the new set is deleted only when the clear
					// regex matches its name; without a regex it stays.
					if (clearFilter != null && clearFilter.Match(property.Name).Success) { // enumerated property match clear regex!!
						deleteKeys.Add(property.Name);
					}
					continue;
				}
				// Identical values are dropped so they are not rewritten. Example: current {a:[1],
				// b:[2]}, incoming {a:[1], c:[3]}, clear regex "^b": b is deleted, c is set, a is
				// untouched.
				if (propertyDictionary[property.Name].SequenceEqual(property.Value)) { // new & old property is same!!
					propertyDictionary.Remove(property.Name);
					continue;
				}
			}
			WriteLog("ImportConfigurationPropertySet() delete", deleteKeys.Count);
			WriteLog("ImportConfigurationPropertySet() add", propertyDictionary.Count);
			foreach (string deleteKey in deleteKeys) {
				// Deletes run before sets, and only names absent from the new set are deleted, so
				// a property just set is never removed.
				DeleteProperty(deleteKey);
			}
			foreach (var property in propertyDictionary) {
				// New and changed properties are all written as arrays, even single values.
				SetMultipleValue(property.Key, property.Value);
			}
			WriteLog("ImportConfigurationPropertySet() end");
		}

		protected void WriteLog(params object[] args)
		{
			LogUtils.WriteLog(GetType().Name, args);
		}

		public virtual void Dispose()
		{
		}
	}
}
