namespace Dorsavan.Constants {
	/// <summary>
	/// Gathers constants for the access to the Client Management Service.
	/// </summary>
	public static class ClientManagementService {
		/// <summary>
		/// Specifies the schema of the server URI.
		/// </summary>
		public const string SCHEMA = "net.tcp";
		/// <summary>
		/// Specifies the port of the server URI.
		/// </summary>
		public const string PORT = "26523";
		/// <summary>
		/// Specifies the path of the server URI.
		/// </summary>
		public const string PATH = "wcfService";
	}
}
