using System;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace Dorsavan.Constants {
	/// <summary>
	/// Gathers the configuration pools functions.
	/// </summary>
	public interface ILowLevelConfigurationPool {

		#region methods about single value

		/// <summary>
		/// Gets a single configuration value from the configuration pool.
		/// </summary>
		/// <param name="name">Name of the setting.</param>
		/// <param name="defaultValue">Default value of the setting.</param>
		/// <returns>The value of the setting</returns>
		string GetSingleValue(string name, string defaultValue);
		/// <summary>
		/// Sets a single configuration value in the configuration pool.
		/// </summary>
		/// <param name="name">Name of the setting.</param>
		/// <param name="value">Value of the setting.</param>
		void SetSingleValue(string name, string value);

		#endregion methods about single value

		#region methods about multiple values

		/// <summary>
		/// Gets a multiple configuration value from the configuration pool. Each value has an occurrence.
		/// </summary>
		/// <param name="name">Name of the setting.</param>
		/// <param name="defaultValue">Default value of the setting.</param>
		/// <returns>Array of the values of each occurence of the setting</returns>
		string[] GetMultipleValue(string name, string[] defaultValue);
		/// <summary>
		/// Sets a multiple configuration value in the configuration pool. Each value has an occurrence.
		/// </summary>
		/// <param name="name">Name of the setting.</param>
		/// <param name="value">Array of the values of each occurence of the setting.</param>
		void SetMultipleValue(string name, string[] value);

		#endregion methods about multiple values

		#region methods about generic properties

		/// <summary>
		/// Deletes a generic property from the configuration set.
		/// It assumes a slash is added to mark the properties as generic.
		/// </summary>
		/// <param name="name">Name of the property.</param>
		void DeleteProperty(string name);
		/// <summary>
		/// Clears the setting from the pool according to its name.
		/// </summary>
		/// <param name="filter">Represents a regular expression on the setting name.</param>
		void ClearSetting(Regex filter);
		#endregion methods about generic properties
	}
}
