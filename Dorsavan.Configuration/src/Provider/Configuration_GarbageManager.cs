/*
 * Exposes the garbage manager's schedule text and log age limit from the configuration part of the
 * key space. Each item is created on first read.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_GarbageManager
    {
        #region Private fields

        /// <summary>
        /// Unlike the same field in the other classes, this one is protected, so derived classes
        /// can reach the provider directly.
        /// </summary>
        protected IConfigurationProvider _configuration;

        #endregion

        #region Public properties

        private StringItem _cleanCron;
        public StringItem CleanCron
        {
            // The cron text is kept as a plain string; this class neither parses nor validates it.
            get { return _cleanCron ?? (_cleanCron = new StringItem(_configuration, "configuration.garbageManager.cleanCron", "0 0 12 * * ? *")); }
        }

        private Int32Item _logsAge;
        public Int32Item LogsAge
        {
            // The number is passed as written, and this class states no unit for it.
            get { return _logsAge ?? (_logsAge = new Int32Item(_configuration, "configuration.garbageManager.logsAge", 2592000)); }
        }
        #endregion

        #region Constructors

        public Configuration_GarbageManager(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}
