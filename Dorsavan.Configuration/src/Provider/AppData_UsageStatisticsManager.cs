/*
 * Keeps two values for the usage statistics manager: when data was last sent and a hash of that
 * data. Both are typed items built lazily over one shared provider.
 */
namespace Dorsavan.Configuration.Provider
{
    using System;

    public class AppData_UsageStatisticsManager
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private DateTimeItem _lastSendTime;
        public DateTimeItem LastSendTime
        {
            // DateTime.MinValue, the earliest value DateTime can hold, is passed as the third
            // argument.
            get { return _lastSendTime ?? (_lastSendTime = new DateTimeItem(_configuration, "appData.usageStatisticsManager.lastSendTime", DateTime.MinValue)); }
        }

        private Int32Item _lastSentDataHash;
        public Int32Item LastSentDataHash
        {
            // Stored as a 32-bit integer with 0 as the third argument; nothing in this class
            // computes the hash.
            get { return _lastSentDataHash ?? (_lastSentDataHash = new Int32Item(_configuration, "appData.usageStatisticsManager.lastSentDataHash", 0)); }
        }

        #endregion

        #region Constructors

        public AppData_UsageStatisticsManager(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}
