using System;
using System.Text;

namespace Dorsavan.Constants
{
    /// <summary>
    /// Shared limits in milliseconds, except SERVICE_START_LIMIT; other components read these, so
    /// changing a value changes their timing and matching.
    /// </summary>
    public static class Common
    {
        // Duration before system pauses
        public const int PAUSE_MIN_DURATION = 300 * 1000; // 5 minutes
        // SYSTEMRUNNING log interval
        public const int SYSTEMRUNNING_LOG_INTERVAL = 300 * 1000; // 5 minutes
        // Threshold for log interval
        // if the difference of log time interval exceeds this, it goes "system has been downed"
        public const int MONITOR_MIN_LOG_INTERVAL = 1800 * 1000; 
        // time threshhold for log interval checking
        public const int LOG_INTERVAL_THRESHOLD = 60 * 1000; // 1 minutes
        // ServiceStartLimit
        public const int SERVICE_START_LIMIT = 30; // default : 30

        public const StringComparison CiComparison = StringComparison.OrdinalIgnoreCase;
        public const StringComparison WebDomainComparison = StringComparison.OrdinalIgnoreCase;
        /// <summary>
        /// Ignores case when comparing paths and names, without culture rules.
        /// </summary>
        public const StringComparison FsComparison = StringComparison.OrdinalIgnoreCase;
        
        /// <summary>
        /// AES always uses 16-byte blocks, so this size must not change with key size.
        /// </summary>
        public const int ENCRYPTION_BLOCKSIZE = 16; // fixed for Rijndael 

        public const int ENCRYPTION_SALTSIZE = 4;

        public const string SETTING_UNIBASE_PATH = "local.common.unibase-0";
        
        /// <summary>
        /// Millisecond precision; for example 2024-01-05 13:07:09.042.
        /// </summary>
        public const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
        public const string LOG_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        public static readonly Encoding DefaultEncoding =  Encoding.UTF8;

        public const string NODOMAIN_NAME = "<No Domain>";

        public const string LOG_EXT = "xml";
        public const string LOG_TMP_EXT = "tmpXml";

        /// <summary>
        /// Global\ prefix puts this kernel object name in the machine-wide namespace, so processes
        /// in other sessions can open the same signal; every side must use this exact string.
        /// </summary>
        public const string USERSERVICE_DIESIGNAL = @"Global\DORSAVAN UserService die signal {812BBC52-51E6-4ee7-8325-BEAE1B82BC76}";
        public const string UPGRADE_CODE = "{D1E2A251-4836-494e-83ED-8DB156077BC9}";

        public const string UPDATE_PRODUCT_NAME = "OptimUser ";
    }
}
