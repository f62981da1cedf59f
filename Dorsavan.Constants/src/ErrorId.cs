namespace Dorsavan.Constants
{
	/// <summary>
	/// Static class containing the possible error identifiers.
	/// </summary>
	public static class ErrorId
	{

		#region general errors

		// 0: success
		/// <summary>
		/// Constant 'Success'
		/// </summary>
		public const int Success = 0;

		// 1: error
		/// <summary>
		/// Constant 'Error'
		/// </summary>
		public const int Error = 1;

		#endregion general errors


		#region communication password error

		// 20: no communication password
		/// <summary>
		/// Constant 'No communication password'
		/// </summary>
		public const int NoCommunicationPassword = 20;

		// 21: communication password already existed
		/// <summary>
		/// Constant 'Communication password already existed'
		/// </summary>
		public const int CommunicationPasswordAlreadyExisted = 21;

		// 22: communication password error
		/// <summary>
		/// Constant 'Invalid communication password'
		/// </summary>
		public const int CommunicationPasswordError = 22;

		#endregion communication password error

	}
}
