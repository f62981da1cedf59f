/*
 * Turns the flat string store behind BasicConfig into typed settings such as times, dates, flags,
 * counts, enums and strings, each under a fixed dotted key. Most methods create a fresh, unloaded
 * BasicConfig. They either read one key, which falls through to the store, or set one key and call
 * SaveRegistry, so each save writes only that key. Load is the exception: it creates the shared
 * _basicConfig and builds a ConfigModel, and Save writes the model through that same instance, so
 * Load must run before Save. Missing or unparseable values fall back to defaults chosen per
 * method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;

using Dorsavan.Configuration;
using Dorsavan.Configuration.Security;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.Resources;

namespace Talderia.Dorsavan.Configuration
{
	/// <summary>
	/// Immutable details of one writable removable volume, as built by GetRemovableVolumes; sizes
	/// are in bytes.
	/// </summary>
	public sealed class FlashInfo
	{
		public String Label { get; private set; }
		public String Path { get; private set; }
		public UInt64 TotalBytes { get; private set; }
		public UInt64 FreeBytes { get; private set; }

		/// <summary>
		/// Free bytes come before total bytes here, the reverse of the order of the properties.
		/// </summary>
		public FlashInfo(String volumePath, String label, UInt64 freeBytes, UInt64 totalBytes)
		{
			this.Label = label;
			this.Path = volumePath;
			this.TotalBytes = totalBytes;
			this.FreeBytes = freeBytes;
		}
	}

	public class DorsavanConfiguration
	{
		/// <summary>
		/// These are keys in the shared store, and the trailing comments show sample stored values;
		/// being private, they are used only by the methods below.
		/// </summary>
		private const String APPDATA_DATA2DB_LASTIMPORTWA
                    = "appData.data2Db.lastImportWa";

		private const String APPDATA_GUI_COMPANYNAME                            // value: "myCompany"
			= "appData.gui.companyName";

		private const String APPDATA_GUI_DAYSOFWEEK                             // value: "127" (bit flags)
			= "appData.gui.daysOfWeek";

		private const String APPDATA_GUI_FROMTIME                               // value: "0:0"
			= "appData.gui.fromTime";

		private const String APPDATA_GUI_GRAPHTYPE
			= "appData.gui.graphType";

		private const String APPDATA_GUI_ISDEBUG                                // value: "1"
			= "appData.gui.isDebug";

		private const String APPDATA_GUI_ISDOCKEDSIDEBAR                        // value: "1"
			= "appData.gui.isDockedSideBar";

		private const String APPDATA_GUI_LASTRUNOFTHEPROGRAM                    // value: "{0}",DateTime.Now
			= "appData.gui.lastRunOfTheProgram";

		private const String APPDATA_GUI_NOTIFY_LASTEXPIRED30                   // value: "{0}",DateTime
			= "appData.gui.notify.lastExpired30";

		private const String APPDATA_GUI_NOTIFY_LASTEXPIREDFREE                 // value: "{0}",DateTime
			= "appData.gui.notify.lastExpiredFree";

		private const String APPDATA_GUI_NOTIFY_LASTEXPIREDFREE40               // value: "{0}",DateTime
			= "appData.gui.notify.lastExpiredFree40";

		private const String APPDATA_GUI_NOTIFY_LASTEXPIREDFULL                 // value: "{0}",DateTime
			= "appData.gui.notify.lastExpiredFull";

		private const String APPDATA_GUI_NOTIFY_LASTEXPIREDSALES                // value: "{0}",DateTime
			= "appData.gui.notify.lastExpiredSales";

		private const String APPDATA_GUI_NOTIFY_LASTEXPIREDTRIAL                // value: "{0}",DateTime
			= "appData.gui.notify.lastExpiredTrial";

		private const String APPDATA_GUI_NOTIFY_LASTSALES                       // value: "{0}",DateTime
			= "appData.gui.notify.lastSales";

		private const String APPDATA_GUI_NOTIFY_LASTTRIAL                       // value: "{0}",DateTime
			= "appData.gui.notify.lastTrial";

		private const String APPDATA_GUI_ROWCOUNT = "appData.gui.rowCount"; 	// value: "1000"

		private const String APPDATA_GUI_ROWCOUNTMORE = "appData.gui.rowCountMore";	  // value: "1000"

		private const String APPDATA_GUI_TOTIME                                 // value: "24:00"
			= "appData.gui.toTime";

		private const String APPDATA_USAGESTATISTICS_LASTSENDTIME               // value: "{0}",DateTime
			= "appData.usageStatistics.lastSendTime";

		private const String APPDATA_SYSTRAY_LASTDISPLAYDOMAINANDAPPSTATISTIC // value: "{0}",DateTime
			= "appData.sysTray.lastDisplayDomainAndAppStatistic";

		private const String CONFIGURATION_CLIENTMANAGEMENTSERVICE_ENDPOINT     // value: "nazev PC"
			= "configuration.clientManagementService.endPoint#";

		private const String CONFIGURATION_COMMON_CLIENTCOMMUNICATIONTYPE       // value: {AmqpCommunication|WebMethodCommunication}
                  = "configuration.common.clientCommunicationType";

		private const String CONFIGURATION_COMMON_RANK                          // value: "master" | "slave" 
			= "configuration.common.rank";

		private const String CONFIGURATION_COMMON_MONITORINGENABLED             // value: {true|false}
			= "configuration.common.monitoringEnabled";

		private const String LOCAL_COMMON_EMAIL						// value: "{0}",string
			= "local.common.email";

		private const String LOCAL_COMMON_GROUPCODE                 // value: "00000000-0000-0000-0000-000000000000"
			= "local.common.groupCode";

		private const String LOCAL_DATA2DB_WADBCONNECTIONSTRING                // value: "Data Source=(local)\...."
			= "local.data2Db.waDbConnectionString";

		private const String LOCAL_SETUP_INSTALLLOCATIONCLIENTFOLDER        // value: "E:\..."
			= "local.setup.installLocationClientFolder";

		private const String LOCAL_COMMON_CULTURE                 		// value: "cs-CZ"
			= "local.common.culture";

		private const String APPDATA_SYSTRAY_LASTDISPLAYNEWCOMPUTERS                   // value: "{0}",DateTime HH:mm
			= "appData.sysTray.lastDisplayNewComputers";


		/// <summary>
		/// Set only by Load and used by Save, LoadString, LoadTimeSpan and LoadEnum; it is null
		/// until Load has run.
		/// </summary>
		private BasicConfig _basicConfig;
		public BasicConfig BasicConfig
		{
			get { return _basicConfig; }
		}

		public String LoadInstallLocationClientFolder()
		{
			BasicConfig basicConfig = new BasicConfig();
			return basicConfig[LOCAL_SETUP_INSTALLLOCATIONCLIENTFOLDER];
		}

		public String LoadCulture()
		{
			BasicConfig basicConfig = new BasicConfig();
			String result = basicConfig[LOCAL_COMMON_CULTURE];
			// An empty or whitespace value counts as no stored culture, so the fixed cs-CZ default
			// applies.
			if (String.IsNullOrWhiteSpace(result))
				result = "cs-CZ";
			return result;
		}


		public DateTime LoadUsageStatisticsLastSendTime()
		{
			// Passing DateTime.MinValue as the default means the nullable always has a value, so
			// .Value cannot throw here.
			return this.LoadDateTime(APPDATA_USAGESTATISTICS_LASTSENDTIME, DateTime.MinValue).Value;
		}

		public void SaveUsageStatisticsLastSendTime(DateTime time)
		{
			SaveDateTime(APPDATA_USAGESTATISTICS_LASTSENDTIME, time);
		}

		public DateTime LastImportWa()
		{
			BasicConfig basicConfig = new BasicConfig();
			String value = basicConfig[APPDATA_DATA2DB_LASTIMPORTWA];
			DateTime result;
			// Parsed with the invariant culture to match the format SaveDateTime writes; a missing
			// or malformed value yields DateTime.MinValue.
			if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
				result = DateTime.MinValue;
			return result;
		}

		public String LoadWaDbConnectionString()
		{
			BasicConfig configuration = new BasicConfig();
			return configuration[LOCAL_DATA2DB_WADBCONNECTIONSTRING];
		}

		public void SaveEmail(string email)
		{
			BasicConfig configuration = new BasicConfig();
			// Assigning null gives the property a null value, which SaveRegistry turns into a
			// delete of the key; the save methods below that take a string behave the same way.
			configuration[LOCAL_COMMON_EMAIL] = email;
			configuration.SaveRegistry();
		}

		public string LoadEmail()
		{
			BasicConfig configuration = new BasicConfig();
			return configuration[LOCAL_COMMON_EMAIL];
		}

		public bool LoadIsSlave()
		{
			bool value = false;
			BasicConfig configuration = new BasicConfig();
			String rank = configuration[CONFIGURATION_COMMON_RANK];
			// ToLower makes the match case-insensitive, so "Slave" and "SLAVE" both count;
			// LoadIsMaster tests the same value the opposite way, so for one stored rank exactly
			// one of the two returns true.
			if (rank.ToLower() == "slave")
			{
				value = true;
			}
			return value;
		}

		public bool LoadIsMaster()
		{
			bool value = false;
			BasicConfig configuration = new BasicConfig();
			String rank = configuration[CONFIGURATION_COMMON_RANK];
			if (rank.ToLower() != "slave")
			{
				value = true;
			}
			return value;
		}

		public bool LoadIsDebug()
		{
			bool result = false;
			BasicConfig configuration = new BasicConfig();
			String value = configuration[APPDATA_GUI_ISDEBUG];
			// Only the exact string "1" turns debug on; "0", "true" or an empty value all give
			// false.
			if (value == "1")
			{
				result = true;
			}
			return result;
		}

		public bool ExistPassword()
		{
			PasswordManager pm = new PasswordManager();
			return pm.IsPasswordSet();
		}

		public void SavePassword(SecureString password)
		{
			PasswordManager pm = new PasswordManager();
			pm.SaveUserPassword(password);
		}

		public bool IsValidPassword(SecureString password)
		{
			PasswordManager pm = new PasswordManager();
			return pm.IsPasswordValid(password);
		}

		public String LoadGroupCode()
		{
			BasicConfig config = new BasicConfig();
			return config[LOCAL_COMMON_GROUPCODE];
		}

		public void SaveGroupCode(String groupCode)
		{
			BasicConfig config = new BasicConfig();
			config[LOCAL_COMMON_GROUPCODE] = groupCode;
			config.SaveRegistry();
		}

		public String LoadWorkstationName()
		{
			BasicConfig config = new BasicConfig();
			// The workstation name is kept under the client management service endpoint key, used
			// as written, including its trailing '#'.
			return config[CONFIGURATION_CLIENTMANAGEMENTSERVICE_ENDPOINT];
		}

		public void SaveWorkstationName(String workstationName)
		{
			BasicConfig config = new BasicConfig();
			config[CONFIGURATION_CLIENTMANAGEMENTSERVICE_ENDPOINT] = workstationName;
			config.SaveRegistry();
		}

		public void SaveLastGuiRun()
		{
			// Stores local time from DateTime.Now in the invariant format used by SaveDateTime.
			SaveDateTime(APPDATA_GUI_LASTRUNOFTHEPROGRAM, DateTime.Now);
		}

		public DateTime? LoadLastGuiRun()
		{
			return LoadDateTime(APPDATA_GUI_LASTRUNOFTHEPROGRAM);
		}

		public String LoadClientCommunicationType()
		{
			BasicConfig config = new BasicConfig();
			return config[CONFIGURATION_COMMON_CLIENTCOMMUNICATIONTYPE];
		}

		public void SetClientCommunicationType(String type)
		{
			BasicConfig config = new BasicConfig();
			config[CONFIGURATION_COMMON_CLIENTCOMMUNICATIONTYPE] = type;
			config.SaveRegistry();
		}

		public bool LoadMonitoringEnabled()
		{
			// Defaults to true when the key is missing or unparseable.
			bool result = true;
			BasicConfig configuration = new BasicConfig();
			String value = configuration[CONFIGURATION_COMMON_MONITORINGENABLED];
			bool v;
			// bool.TryParse accepts "True" or "False" in any letter case, which matches what
			// SaveMonitoringEnabled writes through bool.ToString.
			if (bool.TryParse(value, out v))
			{
				result = v;
			}
			return result;
		}

		public void SaveMonitoringEnabled(bool state)
		{
			BasicConfig configuration = new BasicConfig();
			configuration[CONFIGURATION_COMMON_MONITORINGENABLED] = state.ToString();
			configuration.SaveRegistry();
		}

		public int LoadRowCount()
		{
			// Falls back to 50 when the stored value is missing or not an integer;
			// LoadRowCountMore does the same with 25.
			int result = 50;
			BasicConfig configuration = new BasicConfig();
			String value = configuration[APPDATA_GUI_ROWCOUNT];
			int v;
			if (int.TryParse(value, out v))
			{
				result = v;
			}
			return result;
		}

		public int LoadRowCountMore()
		{
			int result = 25;
			BasicConfig configuration = new BasicConfig();
			String value = configuration[APPDATA_GUI_ROWCOUNTMORE];
			int v;
			if (int.TryParse(value, out v))
			{
				result = v;
			}
			return result;
		}

		public ConfigModel Load()
		{
			ConfigModel result = new ConfigModel();
			// This is a fresh, unloaded BasicConfig, so reads through it go straight to the store,
			// and a later Save writes only the six keys it sets.
			_basicConfig = new BasicConfig();

			result.FromTime = this.LoadTimeSpan(APPDATA_GUI_FROMTIME, new TimeSpan(0, 0, 0));
			// The defaults span a whole day, from 00:00 to 24:00; LoadTimeSpan shows how 24:00 is
			// read.
			result.ToTime = this.LoadTimeSpan(APPDATA_GUI_TOTIME, new TimeSpan(24, 0, 0));
			result.DaysOfWeek = this.LoadEnum(APPDATA_GUI_DAYSOFWEEK, EDayOfWeek.All);
            result.GraphType = this.LoadEnum(APPDATA_GUI_GRAPHTYPE, EGraphType.Area);
            // An empty stored name falls back to the resource string.
            result.CompanyName = LoadString(APPDATA_GUI_COMPANYNAME, Talderia.Dorsavan.Resources.Resources.ToolBar_SelectedUser_MyCompany);
			result.IsDockedSideBar = LoadBool(APPDATA_GUI_ISDOCKEDSIDEBAR, true);

			return result;
		}

		public void Save(ConfigModel configModel)
		{
			// Stored as hh:mm in the invariant culture, so seconds and any day part are dropped:
			// 1.02:30:15 is saved as 02:30.
			_basicConfig[APPDATA_GUI_FROMTIME] = configModel.FromTime.ToString("hh\\:mm", CultureInfo.InvariantCulture);
			String toTimeString = configModel.ToTime.ToString("hh\\:mm", CultureInfo.InvariantCulture);
			// A ToTime of 24 hours formats as 00:00, because hh shows only the hours component; it
			// is stored as 24:00 so that LoadTimeSpan restores a full day. A ToTime of zero is
			// stored as 24:00 too, while FromTime is never remapped.
			if (toTimeString == "00:00") toTimeString = "24:00";
			_basicConfig[APPDATA_GUI_TOTIME] = toTimeString;
			// Enums are stored as their integer values, which LoadEnum parses back through
			// Enum.TryParse.
			_basicConfig[APPDATA_GUI_DAYSOFWEEK] = ((int)configModel.DaysOfWeek).ToString();
            _basicConfig[APPDATA_GUI_GRAPHTYPE] = ((int)configModel.GraphType).ToString();
			_basicConfig[APPDATA_GUI_COMPANYNAME] = configModel.CompanyName;
			// Written as "1" or "0", the only two strings LoadBool recognises.
			_basicConfig[APPDATA_GUI_ISDOCKEDSIDEBAR] = (configModel.IsDockedSideBar) ? "1" : "0";

			_basicConfig.SaveRegistry();
		}

		public DateTime? LoadLastTrial()
		{
			// Each notification Load and Save pair below reads or writes one key through
			// LoadDateTime and SaveDateTime; a missing or unparseable value reads as null.
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTTRIAL);
			return result;
		}

		public DateTime? LoadLastExpiredTrial()
		{
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDTRIAL);
			return result;
		}

		public DateTime? LoadLastSales()
		{
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTSALES);
			return result;
		}

		public DateTime? LoadLastExpiredSales()
		{
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDSALES);
			return result;
		}

		public DateTime? LoadLastExpired30()
		{
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTEXPIRED30);
			return result;
		}

		public DateTime? LoadLastExpiredFull()
		{
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDFULL);
			return result;
		}

		public DateTime? LoadLastExpiredFree()
		{
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDFREE);
			return result;
		}

		public DateTime? LoadLastExpiredFree40()
		{
			DateTime? result = LoadDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDFREE40);
			return result;
		}

		public void SaveLastTrial(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTTRIAL, dateTime);
		}

		public void SaveLastExpiredTrial(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDTRIAL, dateTime);
		}

		public void SaveLastSales(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTSALES, dateTime);
		}

		public void SaveLastExpiredSales(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDSALES, dateTime);
		}

		public void SaveLastExpired30(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTEXPIRED30, dateTime);
		}

		public void SaveLastExpiredFull(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDFULL, dateTime);
		}

		public void SaveLastExpiredFree(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDFREE, dateTime);
		}

		public void SaveLastExpiredFree40(DateTime dateTime)
		{
			SaveDateTime(APPDATA_GUI_NOTIFY_LASTEXPIREDFREE40, dateTime);
		}

		public DateTime? GetNextDbImportTime()
		{
			return global::Dorsavan.Configuration.Utils.GetNextDbImportTime();
		}

		public List<FlashInfo> GetRemovableVolumes()
		{
			List<FlashInfo> retval = new List<FlashInfo>();
			var volumes = global::Dorsavan.Configuration.Utils.GetRemovableVolumes();

			foreach (var volume in volumes)
			{
				// Read-only volumes are skipped, so only writable ones are returned.
				if (!volume.ReadOnly)
				{
					FlashInfo fi = new FlashInfo(volume.Path, volume.Label, volume.FreeBytes, volume.TotalBytes);
					retval.Add(fi);
				}
			}
			return retval;
		}

		public DateTime LoadLastDisplayNastavenoDomainApp()
		{
			DateTime result;
			DateTime? loadDateTime = this.LoadDateTime(APPDATA_SYSTRAY_LASTDISPLAYDOMAINANDAPPSTATISTIC);
			// When no date is stored, the result is DateTime.MinValue rather than null;
			// LoadLastDisplayNewComputers does the same.
			result = loadDateTime.HasValue ? loadDateTime.GetValueOrDefault() : DateTime.MinValue;
			return result;
		}

		public void SaveLastDisplayNastavenoDomainApp(DateTime date)
		{
			this.SaveDateTime(APPDATA_SYSTRAY_LASTDISPLAYDOMAINANDAPPSTATISTIC, date);
		}
		public DateTime LoadLastDisplayNewComputers()
		{
			DateTime result;
			DateTime? loadDateTime = this.LoadDateTime(APPDATA_SYSTRAY_LASTDISPLAYNEWCOMPUTERS);
			result = loadDateTime.HasValue ? loadDateTime.GetValueOrDefault() : DateTime.MinValue;
			return result;
		}

		public void SaveLastDisplayNewComputers(DateTime date)
		{
			this.SaveDateTime(APPDATA_SYSTRAY_LASTDISPLAYNEWCOMPUTERS, date);
		}

		private String LoadString(String key, String defaultValue)
		{
			String result = _basicConfig[key];
			// An empty string counts as unset and yields the default; reading through _basicConfig
			// means Load must have run first.
			if (result.Length == 0) result = defaultValue;
			return result;
		}

		private TimeSpan LoadTimeSpan(String key, TimeSpan defaultValue)
		{
			TimeSpan result;
			String value = _basicConfig[key];
			String inputStr;
			// TimeSpan.TryParse rejects "24:00" because hours must be below 24, so it is parsed as
			// "00:00" and one day is added, giving 1.00:00:00. For example, "08:30" parses
			// directly to 8 h 30 min, and "abc" falls back to the default.
			if (value == "24:00")
			{
				inputStr = "00:00";
			}
			else
			{
				inputStr = value;
			}
			TimeSpan v;
			if (TimeSpan.TryParse(inputStr, CultureInfo.InvariantCulture, out v))
			{
				result = v;
				if (value == "24:00")
				{
					result = result.Add(new TimeSpan(1, 0, 0, 0));
				}
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		private T LoadEnum<T>(String key, T defaultValue)
			where T : struct
		{
			T result;
			String value = _basicConfig[key];
			T v;
			// Enum.TryParse accepts a member name or a number, and a numeric string parses even
			// when it matches no defined member. Only text that is neither, including an empty
			// value, falls back to the default.
			if (Enum.TryParse<T>(value, out v))
			{
				result = v;
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		private DateTime? LoadDateTime(string key)
		{
			// Returns null when the key is missing or unparseable.
			return this.LoadDateTime(key, default(DateTime?));
		}
		private DateTime? LoadDateTime(string key, DateTime? defaultValue)
		{
			DateTime? result;
			// This reads through a fresh BasicConfig rather than _basicConfig, unlike LoadString,
			// LoadTimeSpan and LoadEnum, so it works whether or not Load has run; LoadBool does
			// the same.
			BasicConfig configuration = new BasicConfig();
			String value = configuration[key];
			DateTime v;
			if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out v))
			{
				result = v;
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		private bool LoadBool(string key, bool defaultValue)
		{
			bool result;
			BasicConfig configuration = new BasicConfig();
			String value = configuration[key];
			if (value == "1")
			{
				result = true;
			}
			else if (value == "0")
			{
				result = false;
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		private void SaveDateTime(string key, DateTime dateTime)
		{
			BasicConfig configuration = new BasicConfig();
			// The invariant culture writes MM/dd/yyyy HH:mm:ss, which LoadDateTime parses back
			// with the same culture; fractions of a second are dropped, and only this one key is
			// written.
			configuration[key] = dateTime.ToString(CultureInfo.InvariantCulture);
			configuration.SaveRegistry();
		}
	}
}
