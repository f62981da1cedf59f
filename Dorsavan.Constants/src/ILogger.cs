using System;
using System.Collections.Generic;
using Dorsavan.Constants;

namespace Dorsavan.Constants {
	/// <summary>
	/// Gathers the logger minimums funtions.
	/// </summary>
	public interface ILogger {
		/// <summary>
		/// Logs an exception.
		/// </summary>
		/// <param name="ex">Exception to be logged.</param>
		void LogException(Exception ex);
		/// <summary>
		/// Logs an exception.
		/// </summary>
		/// <param name="ex">Exception to be logged.</param>
		/// <param name="stackTrace">Stack trace of the method where the exception is thrown.</param>
		void LogException(Exception ex, string stackTrace);
		/// <summary>
		/// Logs an exception.
		/// </summary>
		/// <param name="ex">Exception to be logged.</param>
		/// <param name="unhadled">Specify if the exception is not handled by the try catch.</param>
		void LogException(Exception ex, bool unhadled);
		/// <summary>
		/// Logs an exception.
		/// </summary>
		/// <param name="ex">Exception to be logged.</param>
		/// <param name="stackTrace">Stack trace of the method where the exception is thrown.</param>
		/// <param name="unhadled">Specify if the exception is not handled by the try catch.</param>
		void LogException(Exception ex, string stackTrace, bool unhadled);
	}
}
