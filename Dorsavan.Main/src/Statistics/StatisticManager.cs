namespace Talderia.Dorsavan.Main.Statistics
{
    using System;
    using System.Globalization;

    using global::Dorsavan.Configuration;

    /// <summary>
    /// Saves statistic information.
    /// </summary>
    public class StatisticManager : IStatisticManager
    {
        /// <summary>
        /// Key to store the run count.
        /// </summary>
        public const string RUN_COUNTER = "appData.gui.statistics.runCounter";

        /// <summary>
        /// Key to store the total run time of GUI.
        /// </summary>
        public const string RUN_TIME_TOTAL = "appData.gui.statistics.runTimeTotal";

        /// <summary>
        /// The run count.
        /// </summary>
        private int _runCount;

        /// <summary>
        /// The total runtime.
        /// </summary>
        private TimeSpan _runTimeTotal;

        /// <summary>
        /// The time the GUI has been started.
        /// </summary>
        private DateTime _runGui;

        /// <summary>
        /// Gets the run count.
        /// </summary>
        public int RunCount
        {
            get { return this._runCount; }
        }

        /// <summary>
        /// Initializes a new instance of the StatisticManager class.
        /// </summary>
        public StatisticManager()
        {
            this.Load();
            // The count is raised after loading so that it includes the current run. It is only
            // written to the registry by StopGui, so a run that never reaches StopGui is not
            // counted.
            this._runCount++;
        }

        /// <summary>
        /// Records the time the GUI has been started.
        /// </summary>
        public void StartGui()
        {
            this._runGui = DateTime.Now;
        }

        /// <summary>
        /// Stops the GUI.
        /// </summary>
        public void StopGui()
        {
            // This adds the span since StartGui to the loaded total and then saves both values.
            this._runTimeTotal += DateTime.Now - this._runGui;
            this.Save();
        }

        /// <summary>
        /// Loads all statistic data from registry.
        /// </summary>
        private void Load()
        {
            this._runCount = this.LoadRunCount();
            this._runTimeTotal = this.LoadRunTimeTotal();
        }

        /// <summary>
        /// Saves all statistic data.
        /// </summary>
        private void Save()
        {
            BasicConfig config = new BasicConfig();

            config[RUN_COUNTER] = this._runCount.ToString();
            // Days print at least two digits and fractional seconds are dropped, so 1 day 2 h 3
            // min 4.5 s is stored as "01.02:03:04". This is a form that TimeSpan.TryParse with the
            // invariant culture reads back in LoadRunTimeTotal.
            config[RUN_TIME_TOTAL] = this._runTimeTotal.ToString("dd\\.hh\\:mm\\:ss", CultureInfo.InvariantCulture);

            config.SaveRegistry();
        }

        /// <summary>
        /// Loads the run counter from the registry.
        /// </summary>
        /// <returns>The run counter number.</returns>
        private int LoadRunCount()
        {
            int runCount = 0;
            BasicConfig config = new BasicConfig();

            string text = config[RUN_COUNTER];
            int parsed;
            // A missing or non-numeric value leaves the count at 0, so the first run becomes 1.
            if (int.TryParse(text, out parsed))
            {
                runCount = parsed;
            }

            return runCount;
        }

        /// <summary>
        /// Loads the run time from the registry.
        /// </summary>
        /// <returns>The run time from the registry.</returns>
        private TimeSpan LoadRunTimeTotal()
        {
            TimeSpan runTimeTotal = TimeSpan.Zero;
            BasicConfig config = new BasicConfig();

            string text = config[RUN_TIME_TOTAL];
            TimeSpan parsed;
            // A missing or unparsable value starts the total from zero.
            if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out parsed))
            {
                runTimeTotal = parsed;
            }

            return runTimeTotal;
        }
    }
}
