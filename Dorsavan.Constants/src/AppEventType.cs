namespace Dorsavan.Constants {
	/***
	 * The possible types of the application event.
	 ***/
	public enum AppEventType {
		/// <summary>
		/// No definition.
		/// </summary>
		NotDef = 0,
		/// <summary>
		/// The application event is about a command.
		/// </summary>
		Wa = 1,
		/// <summary>
		/// The application event is about an application.
		/// </summary>
		App = 2,
		/// <summary>
		/// The application event is about an application with more detail on it when it starts running or when it stops running.
		/// </summary>
		AppInfo = 3,
		/// <summary>
		/// The application event is about a package.
		/// </summary>
		WaPackage = 4,
		/// <summary>
		/// The application event is about module traces.
		/// </summary>
		Trace = 5,
		/// <summary>
		/// No type: the default region of the log database.
		/// </summary>
		None = 6,
		/// <summary>
		/// The application event is about a process.
		/// </summary>
		Process = 7,
		/// <summary>
		/// The application event is about the log service itself.
		/// </summary>
		Log = 8,
		/// <summary>
		/// The application event is about a user login.
		/// </summary>
		Login = 9,
		/// <summary>
		/// The application event is about the start and the end of the system.
		/// </summary>
		DORSAVANTrayStart = 10,
		/// <summary>
		/// The application event is about the application log.
		/// </summary>
		AppLogEvent = 11
	}
}
