/*
 * Holds two GUI statistics settings, a run counter and an accumulated run time. Each is a typed
 * item over the provider given to the constructor and is built the first time its property is
 * read.
 */
namespace Dorsavan.Configuration.Provider
{
    using System;

    public class AppData_Gui_Statistics
    {
        #region Private fields

        private IConfigurationProvider _configuration;

        #endregion

        #region Public Properties

        private Int32Item _runCounter;
        public Int32Item RunCounter
        {
            // Created lazily with 0 as the third argument; repeated reads return the same
            // Int32Item.
            get { return _runCounter ?? (_runCounter = new Int32Item(_configuration, "appData.gui.statistics.runCounter", 0)); }
        }

        private TimeSpanItem _runTimeTotal;
        public TimeSpanItem RunTimeTotal
        {
            // TimeSpan.Zero is passed the same way for the total, which is a TimeSpanItem rather
            // than a number.
            get { return _runTimeTotal ?? (_runTimeTotal = new TimeSpanItem(_configuration, "appData.gui.statistics.runTimeTotal", TimeSpan.Zero)); }
        }

        #endregion

        #region Constructors

        public AppData_Gui_Statistics(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        #endregion
    }
}
