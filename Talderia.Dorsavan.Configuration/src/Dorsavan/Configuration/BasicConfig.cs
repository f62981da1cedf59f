/*
 * Keeps an in-memory list of named string-array properties, matched by name without regard to
 * case, and moves them to and from a ConfigurationPoolRegistry store. Each load, save or fallback
 * read opens that store and disposes it when done. LoadRegistry fills the list from the store keys
 * that match a regex. The string indexer reads from the list first and asks the store directly
 * when the name is not there; its setter edits a list entry or appends one. SaveRegistry writes
 * every listed property back and deletes those whose value is null. An instance made with the
 * parameterless constructor starts empty, so saving it writes only the keys set on it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dorsavan.Configuration
{
	public class BasicConfig : IEnumerable<ConfigurationProperty>
	{

		public static readonly String EmptyValueSingle = String.Empty;
		/// <summary>
		/// Multiple values are split on and joined with the NUL character, so a stored ["a","b"]
		/// reads back through the string indexer as "a\0b", and setting "a\0b" stores two entries.
		/// </summary>
		public const String DefaultMultipleValueSeparator = "\0";
		/// <summary>
		/// A null value array marks a property for deletion when SaveRegistry runs.
		/// </summary>
		public const String[] DeleteValue = null;

		private List<ConfigurationProperty> _properties = new List<ConfigurationProperty>();

		public Int32 Count
		{
			get { return _properties.Count; }
		}

		public Talderia.Dorsavan.Configuration.ConfigurationProperty2 this[Int32 index]
		{
			get
			{
				// List indexing throws for an index outside 0..Count-1; a non-null entry is
				// returned as a new ConfigurationProperty2 rather than the stored object.
				ConfigurationProperty property = _properties[index];
				Talderia.Dorsavan.Configuration.ConfigurationProperty2 retval = null;
				if (property != null)
				{
					retval = new Talderia.Dorsavan.Configuration.ConfigurationProperty2(property.Name, property.Value);
				}
				return retval;
			}
		}


		public String this[String name]
		{
			get
			{
				Talderia.Dorsavan.Configuration.ConfigurationProperty2 prop = FindPropertyByName(name);
				if (prop != null) return GetPropertyValueSingle(prop);

				// The name is not in the loaded list, so the store is asked directly with
				// EmptyValueSingle as the default; every lookup on an unloaded instance takes this
				// path.
				using (ConfigurationPoolRegistry pool = new ConfigurationPoolRegistry())
				{
					return pool.GetSingleValue(name, EmptyValueSingle);
				}
			}
			set
			{
				ConfigurationProperty prop = _properties.Find(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
				if (prop != null)
				{
					prop.Value = this.CreatePropertyValue(value);
				}
				else
				{
					this.AddProperty(name, value);
				}
			}
		}

		public BasicConfig()
		{
		}

		public BasicConfig(String regexPattern)
			: this()
		{
			LoadRegistry(regexPattern);
		}

		private void AddProperty(String name, String value)
		{
			ConfigurationProperty p = new ConfigurationProperty(name, CreatePropertyValue(value));
			_properties.Add(p);
		}

		private String[] CreatePropertyValue(String value)
		{
			// Null stays null rather than becoming an empty array, so assigning null through the
			// indexer reaches SaveRegistry as a delete.
			if (value == null) return null;

			Regex rxSeparator = new Regex(DefaultMultipleValueSeparator);
			return rxSeparator.Split(value);
		}

		public Talderia.Dorsavan.Configuration.ConfigurationProperty2 FindPropertyByName(String name)
		{
			ConfigurationProperty result = _properties.Find(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
			return Talderia.Dorsavan.Configuration.ConfigurationProperty2.Create(result);
		}

		private String GetPropertyValueSingle(Talderia.Dorsavan.Configuration.ConfigurationProperty2 prop)
		{
			if (prop == null) return EmptyValueSingle;
			if (prop.Value == null) return EmptyValueSingle;
			return String.Join(DefaultMultipleValueSeparator, prop.Value);
		}

		public void LoadRegistry()
		{
			LoadRegistry(".*");
		}

		public void LoadRegistry(String regexPattern)
		{
			using (ConfigurationPoolRegistry pool = new ConfigurationPoolRegistry())
			{
				Regex rx = new Regex(regexPattern);
				ConfigurationProperty[] properties = pool.ExportToPropertyArray(rx);
				// Replaces the whole list, so any entries set but not yet saved are dropped.
				_properties = new List<ConfigurationProperty>(properties);
			}
		}

		public void SaveRegistry()
		{
			using (ConfigurationPoolRegistry pool = new ConfigurationPoolRegistry())
			{
				foreach (ConfigurationProperty p in _properties)
				{
					if (p.Value == null)
					{
						pool.DeleteProperty(p.Name);
					}
					else
					{
						pool.SetMultipleValue(p.Name, p.Value);
					}
				}
			}
		}

		public IEnumerator<ConfigurationProperty> GetEnumerator()
		{
			return _properties.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
