/*
 * Holds the installer's shared settings in one process-wide object. The startup code fills it from
 * the ini file, the licence library and the MSI, and the wizard and silent paths read it later.
 * Properties is a string map that callers add named values to one at a time. DefaultLicenceNumber
 * is chosen anew on each read.
 */
using System;
using System.Collections.Generic;
using Licence;

namespace Gui
{
    public class DataStore
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the rest of the process.
        /// </summary>
        private static DataStore _instance;

        public string InstallId
        {
            get;
            set;
        }

        public LicenceState LicenceState
        {
            get;
            set;
        }

        public string DefaultLicenceNumber
        {
            get
            {
                // Evaluated on every read, so the result follows whatever Helper.IsFreeLicence
                // reports at that moment.
                if (Helper.IsFreeLicence())
                {
                    return "<FREE_LICENCE_NUMBER>";
                }

                return "<DEFAULT_LICENCE_NUMBER>";
            }
        }

        public string Version
        {
            get;
            set;
        }

        public bool IsMasterPackage
        {
            get;
            set;
        }

        public bool UninstallDataSent
        {
            get;
            set;
        }

        private DataStore()
        {
        }

        public static DataStore Instance
        {
            get
            {
                // The dictionary is created together with the object, so Properties is never null
                // once Instance has been read.
                if (_instance == null)
                {
                    _instance = new DataStore();
                    _instance.Properties = new Dictionary<string, string>();
                }
                return _instance;
            }
        }

        public EInstalationType InstalationType
        {
            get;
            set;
        }

        public Dictionary<string, string> Properties
        {
            get;
            // Only the Instance getter assigns the dictionary; callers change its entries, not the
            // dictionary itself.
            private set;
        }

        public string Language
        {
            get;
            set;
        }

        public string BaseDirectoryPath
        {
            get;
            set;
        }

        public string BootstrapperExePath
        {
            get;
            set;
        }

        public InstallationScenario InstallationScenario
        {
            get;
            set;
        }

        public bool IsInstallationError
        {
            get;
            set;
        }
    }
}
