/*
 * Holds installation state: where and when the program was installed, flags for registration and
 * for whether installation information was sent, and a numeric install status. Each item is built
 * on first read against the stored provider and then cached. The two flags about sent information
 * use different keys, and the older one is marked obsolete, so a value stored under one is not
 * read through the other.
 */
using System;

namespace Dorsavan.Configuration.Provider
{
    public class Local_Setup
    {
        public StringItem InstallLocation
        {
            get
            {
                if (_installLocation == null)
                {
                    // Empty default; the install location is not derived from the base directory
                    // here, unlike the folder defaults in Local_ClientManagementService.
                    _installLocation = new StringItem(_configuration, "local.setup.installLocation", "");
                }
                return _installLocation;
            }
        }
        StringItem _installLocation;

        public StringItem InstallTime
        {
            get
            {
                if (_installTime == null)
                {
                    // Null default, so an unset install time is absent rather than empty; the
                    // value is a string, and no date format is fixed in this class.
                    _installTime = new StringItem(_configuration, "local.setup.installTime", null);
                }
                return _installTime;
            }
        }
        StringItem _installTime;

        /// <summary>
        /// The Obsolete attribute makes every use of this property raise a compiler warning; the
        /// property still reads its own key, installInfoSent.
        /// </summary>
        [Obsolete("Od verze b1376")]
        public BoolItem InstallInfoSent
        {
            get
            {
                if (_installInfoSent == null)
                {
                    // False by default, like all four flags in this class.
                    _installInfoSent = new BoolItem(_configuration, "local.setup.installInfoSent", false);
                }
                return _installInfoSent;
            }
        }
        BoolItem _installInfoSent;

        public BoolItem IsInstallationInformationSent
        {
            get
            {
                if (_isInstallationInformationSent == null)
                {
                    _isInstallationInformationSent = new BoolItem(_configuration, "local.setup.isInstallationInformationSent", false);
                }
                return _isInstallationInformationSent;
            }
        }
        BoolItem _isInstallationInformationSent;

        public BoolItem IsRegistered
        {
            get
            {
                if (_isRegistered == null)
                {
                    _isRegistered = new BoolItem(_configuration, "local.setup.isRegistered", false);
                }
                return _isRegistered;
            }
        }
        BoolItem _isRegistered;

        public BoolItem TryRegisterAgain
        {
            get
            {
                if (_tryRegisterAgain == null)
                {
                    // Paired with IsRegistered, but nothing in this class links the two flags;
                    // each reads its own key.
                    _tryRegisterAgain = new BoolItem(_configuration, "local.setup.tryRegisterAgain", false);
                }
                return _tryRegisterAgain;
            }
        }
        BoolItem _tryRegisterAgain;

        public Int32Item InstallStatus
        {
            get
            {
                if (_installStatus == null)
                {
                    // Integer item defaulting to 0; no other status codes are defined in this
                    // class.
                    _installStatus = new Int32Item(_configuration, "local.setup.installStatus", 0);
                }
                return _installStatus;
            }
        }
        Int32Item _installStatus;

    private IConfigurationProvider _configuration;

    public Local_Setup(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}
