/*
 * Holds the GUI settings that DorsavanConfiguration.Load fills from the store and Save writes
 * back: a from/to time pair, a set of weekdays, a graph type, a company name and whether the side
 * bar is docked.
 */
using System;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Configuration
{
    public class ConfigModel
    {
        public TimeSpan FromTime
        {
            get;
            set;
        }
        public TimeSpan ToTime
        {
            get;
            set;
        }

        public EDayOfWeek DaysOfWeek
        {
            get;
            set;
        }

        public EGraphType GraphType
        {
            get;
            set;
        }

        public string CompanyName
        {
            get;
            set;
        }

        public bool IsDockedSideBar
        {
            get;
            set;
        }
    }
}
