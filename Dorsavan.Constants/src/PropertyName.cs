using System;

namespace Dorsavan.Constants
{
	/// <summary>
	/// Gathers the fixed name of properties which can be present in the application events.
	/// </summary>
	public static class PropertyName
	{

		// Context values

		/// <summary>
		/// Name of the 'Session identifier' property.
		/// </summary>
		public const string SessionId = "SessId";
		/// <summary>
		/// Name of the 'Process name' property.
		/// </summary>
		public const string ProcessName = "ProcName";
		/// <summary>
		/// Name of the 'Process identifier' property.
		/// </summary>
		public const string ProcessId = "ProcId";
		/// <summary>
		/// Name of the 'Thread identifier' property.
		/// </summary>
		public const string ThreadId = "ThreId";
		/// <summary>
		/// Name of the 'Computer name' property.
		/// </summary>
		public const string ComputerName = "CompName";
		/// <summary>
		/// Name of the 'Computer fully qualified name' property.
		/// </summary>
		public const string ComputerFullName = "CompFullName";
		/// <summary>
		/// Name of the 'Computer local security identifier' property.
		/// </summary>
		public const string ComputerLocalSid = "CompLocSid";
		/// <summary>
		/// Name of the 'Computer domain security identifier' property.
		/// </summary>
		public const string ComputerDomainSid = "CompDomSid";
		/// <summary>
		/// Name of the 'User logon' property.
		/// </summary>
		public const string UserLogon = "UserLogon";
		/// <summary>
		/// Name of the 'User name' property.
		/// </summary>
		public const string UserName = "UserName";
		/// <summary>
		/// Name of the 'User security identifier' property.
		/// </summary>
		public const string UserSid = "UserSid";




		// Event specifics

		/// <summary>
		/// Name of the 'Time' property.
		/// </summary>
		public const string Time = "Time";
		/// <summary>
		/// Name of the 'Module name' property.
		/// </summary>
		public const string ModuleName = "ModName";
		/// <summary>
		/// Name of the 'Computed' property.
		/// </summary>
		public const string IsComputed = "IsComputed";




		// Application event values

		/// <summary>
		/// Name of the 'Int1' property.
		/// </summary>
		public const string Int1 = "Int1";
		/// <summary>
		/// Name of the 'Int2' property.
		/// </summary>
		public const string Int2 = "Int2";
		/// <summary>
		/// Name of the 'Int3' property.
		/// </summary>
		public const string Int3 = "Int3";
		/// <summary>
		/// Name of the 'String1' property.
		/// </summary>
		public const string String1 = "String1";
		/// <summary>
		/// Name of the 'String2' property.
		/// </summary>
		public const string String2 = "String2";
		/// <summary>
		/// Name of the 'String3' property.
		/// </summary>
		public const string String3 = "String3";
		/// <summary>
		/// Name of the 'Error code' property.
		/// </summary>
		public const string ErrorCode = "ErrCode";
		/// <summary>
		/// Name of the 'StackFrame0' property.
		/// </summary>
		public const string StackFrame0 = "StacFram0";
		/// <summary>
		/// Name of the 'StackFrame1' property.
		/// </summary>
		public const string StackFrame1 = "StacFram1";
		/// <summary>
		/// Name of the 'StackFrame2' property.
		/// </summary>
		public const string StackFrame2 = "StacFram2";
		/// <summary>
		/// Name of the 'Exception message' property.
		/// </summary>
		public const string ExceptionMessage = "ExcMsg";
		/// <summary>
		/// Name of the 'Exception source' property.
		/// </summary>
		public const string ExceptionSource = "ExcSrc";
		/// <summary>
		/// Name of the 'Exception targetSite' property.
		/// </summary>
		public const string ExceptionTargetSite = "ExcTarget";
		/// <summary>
		/// Name of the 'Exception type name' property.
		/// </summary>
		public const string ExceptionType = "ExcType";
		/// <summary>
		/// Name of the 'Exception stack trace' property.
		/// </summary>
		public const string ExceptionStack = "ExcStac";
		/// <summary>
		/// Name of the 'Exception inner exception' property.
		/// </summary>
		public const string ExceptionInner = "ExcInner";
		/// <summary>
		/// Name of the 'Exception unhandled' property.
		/// </summary>
		public const string ExceptionUnhandled = "ExcUnhandled";
		/// <summary>
		/// Name of the 'Exception catch stack trace' property.
		/// </summary>
		public const string ExceptionCatchStackTrace = "ExcCatchStackTrace";




		// Application event information values

		/// <summary>
		/// Name of the 'Custom user name' property.
		/// </summary>
		public const string CustomUserName = "Cp.UserName";
		/// <summary>
		/// Name of the 'Custom user identifier' property.
		/// </summary>
		public const string CustomUserId = "Cp.UserId";
		/// <summary>
		/// Name of the 'Custom user security identifier' property.
		/// </summary>
		public const string CustomUserSid = "Cp.UserSid";
		/// <summary>
		/// Name of the 'Custom user domain' property.
		/// </summary>
		public const string CustomUserDomain = "Cp.UserDomain";
		/// <summary>
		/// Name of the 'Custom process name' property.
		/// </summary>
		public const string CustomProcessName = "Cp.ProcName";
		/// <summary>
		/// Name of the 'Custom process identifier' property.
		/// </summary>
		public const string CustomProcessId = "Cp.ProcId";
		/// <summary>
		/// Name of the 'Custom file path' property.
		/// </summary>
		public const string CustomFilePath = "Cp.FilePath";
		/// <summary>
		/// Name of the 'Custom file name' property.
		/// </summary>
		public const string CustomFileName = "Cp.FileName";
		/// <summary>
		/// Name of the 'Custom product name' property.
		/// </summary>
		public const string CustomProductName = "Cp.ProdName";
		/// <summary>
		/// Name of the 'Custom description' property.
		/// </summary>
		public const string CustomDescription = "Cp.Desc";
		/// <summary>
		/// Name of the 'Custom copyright' property.
		/// </summary>
		public const string CustomCopyright = "Cp.Copyright";
		/// <summary>
		/// Name of the 'Custom main window title' property.
		/// </summary>
		public const string CustomMainWindowTitle = "Cp.MainWindTitl";
		/// <summary>
		/// Name of the 'Custom is universal app' property.
		/// </summary>
		public const string CustomIsUniversalApp = "Cp.IsUniversalApp";
		/// <summary>
		/// Name of the 'Custom real process name' property.
		/// </summary>
		public const string CustomRealProcessName = "Cp.RealProcessName";
		/// <summary>
		/// Name of the 'Custom real file path' property.
		/// </summary>
		public const string CustomRealFilePath = "Cp.RealFilePath";
		/// <summary>
		/// Name of the 'Custom real file name' property.
		/// </summary>
		public const string CustomRealFileName = "Cp.RealFileName";
		/// <summary>
		/// Name of the 'Custom real main window' property.
		/// </summary>
		public const string CustomRealMainWindowTitle = "Cp.RealMainWindowTitle";
		/// <summary>
		/// Name of the 'Custom real process identifier' property.
		/// </summary>
		public const string CustomRealProcessId = "Cp.RealProcessId";
		/// <summary>
		/// Name of the 'Custom real product name' property.
		/// </summary>
		public const string CustomRealProductName = "Cp.RealProductName";
		/// <summary>
		/// Name of the 'Custom real description' property.
		/// </summary>
		public const string CustomRealDescription = "Cp.RealDescription";
		/// <summary>
		/// Name of the 'Custom real copyright' property.
		/// </summary>
		public const string CustomRealCopyright = "Cp.RealCopyright";
		/// <summary>
		/// Name of the 'Custom browser name' property.
		/// </summary>
		public const string CustomBrowserName = "Cp.BrowName";
		/// <summary>
		/// Name of the 'Custom protocol' property.
		/// </summary>
		public const string CustomProtocol = "Cp.Prot";
		/// <summary>
		/// Name of the 'Custom www domain' property.
		/// </summary>
		public const string CustomWwwDomain = "Cp.WwwDoma";
		/// <summary>
		/// Name of the 'Custom www domain rest' property.
		/// </summary>
		public const string CustomWwwDomainRest = "Cp.WwwDomaRest";
		/// <summary>
		/// Name of the 'Custom www ip address' property.
		/// </summary>
		public const string CustomWwwIpAddress = "Cp.WwwIpAddr";
		/// <summary>
		/// Name of the 'Custom pause duration' property.
		/// </summary>
		public const string CustomPauseDuration = "Cp.PausDura";
		/// <summary>
		/// Name of the 'Custom service name' property.
		/// </summary>
		public const string CustomServiceName = "Cp.SerName";
		/// <summary>
		/// Name of the 'Custom continuous' property.
		/// </summary>
		public const string CustomContinuous = "Cp.Continuous";




		// Application event package

		/// <summary>
		/// Name of the property for the 'CategoryIdVersion'.
		/// </summary>
		public const string CategoryIdVersion = "CateIdVers";
		/// <summary>
		/// Name of the property for the 'Integrity'.
		/// </summary>
		public const string Integrity = "Inte";
		/// <summary>
		/// Name of the property for the 'CategoryIdVersionRegion'.
		/// </summary>
		public const string CategoryIdVersionRegion = "CateIdVersRegi";
		/// <summary>
		/// Name of the property for the 'ProtocolVersion'.
		/// </summary>
		public const string ProtocolVersion = "ProtVers";




		// Application event trace values

		/// <summary>
		/// Name of the property for 'Status'.
		/// </summary>
		public const string Status = "Stat";

	}
}
