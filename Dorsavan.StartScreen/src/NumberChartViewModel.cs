using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.StartScreen
{
    /// <summary>
    /// The four totals of one chart: working, neutral, non-working and pause time.
    /// </summary>
    public class NumberChartViewModel : ViewModelBase
    {
        public TimeSpan Working { get; private set; }
        public TimeSpan Neutral { get; private set; }
        public TimeSpan NonWorking { get; private set; }
        public TimeSpan Pause { get; private set; }

        /// <summary>
        /// Adds up the chart's points.
        /// </summary>
        public void Set(IEnumerable<SnapShot2> data)
        {
            TimeSpan working = TimeSpan.Zero, neutral = TimeSpan.Zero, nonWorking = TimeSpan.Zero, pause = TimeSpan.Zero;
            foreach (SnapShot2 point in data)
            {
                working += point.Working;
                neutral += point.Neutral;
                nonWorking += point.NonWorking;
                pause += point.Pause;
            }
            Working = working;
            Neutral = neutral;
            NonWorking = nonWorking;
            Pause = pause;
            RaisePropertyChanged(() => Working);
            RaisePropertyChanged(() => Neutral);
            RaisePropertyChanged(() => NonWorking);
            RaisePropertyChanged(() => Pause);
        }
    }
}
