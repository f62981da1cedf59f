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
		Trace = 5
	}
}
