using System;

namespace Dorsavan.Constants
{
	/// <summary>
	/// Gathers the fixed value which can be used for same properties in the application events.
	/// </summary>
	public static class PropertyValues
	{
		/// <summary>
		/// Value of the 'Success' fixed value.
		/// </summary>
		public const string Success = "0";
		/// <summary>
		/// Value of the 'Exception' fixed value.
		/// </summary>
		public const string Exception = "1";
		/// <summary>
		/// Value of the 'Error' fixed value.
		/// </summary>
		public const string Error = "2";
	}
}
