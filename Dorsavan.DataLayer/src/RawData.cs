using System;
using System.Collections.Generic;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// The chart series of a window, one point per week (Year), day (Month) or hour (Day), kept
    /// apart by source: web domains and applications by working type, and pauses. The values are
    /// seconds.
    /// </summary>
    public class RawData
    {
        public ESelectedInterval Interval { get; set; }
        public List<SnapShot> Web { get; private set; }
        public List<SnapShot> Application { get; private set; }
        public List<SnapShot> Pause { get; private set; }

        public RawData()
        {
            Web = new List<SnapShot>();
            Application = new List<SnapShot>();
            Pause = new List<SnapShot>();
        }

        /// <summary>
        /// The chart points of the selected tabs: the sums of their series, as TimeSpans.
        /// </summary>
        public List<SnapShot2> GetSnapShots(ESelectedTabs tabs)
        {
            List<SnapShot2> result = new List<SnapShot2>();
            for (int i = 0; i < Pause.Count; i++)
            {
                SnapShot2 point = new SnapShot2() { DateTime = Pause[i].DateTime };
                if ((tabs & ESelectedTabs.Web) != 0)
                {
                    Add(point, Web[i]);
                }
                if ((tabs & ESelectedTabs.App) != 0)
                {
                    Add(point, Application[i]);
                }
                if ((tabs & ESelectedTabs.Pause) != 0)
                {
                    Add(point, Pause[i]);
                }
                result.Add(point);
            }
            return result;
        }

        private static void Add(SnapShot2 point, SnapShot value)
        {
            point.Working += TimeSpan.FromSeconds(value.Working);
            point.Neutral += TimeSpan.FromSeconds(value.Neutral);
            point.NonWorking += TimeSpan.FromSeconds(value.NonWorking);
            point.Pause += TimeSpan.FromSeconds(value.Pause);
        }
    }
}
