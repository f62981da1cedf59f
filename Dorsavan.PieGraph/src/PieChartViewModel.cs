using System;
using GalaSoft.MvvmLight;

namespace Talderia.Dorsavan.PieGraph
{
    /// <summary>
    /// The totals of the shown interval: working, neutral, non-working and pause time.
    /// </summary>
    public class PieChartViewModel : ViewModelBase
    {
        public TimeSpan WorkingTimeSpan { get; private set; }
        public TimeSpan NeutralTimeSpan { get; private set; }
        public TimeSpan NonWorkingTimeSpan { get; private set; }
        public TimeSpan PauseTimeSpan { get; private set; }

        public void Set(TimeSpan working, TimeSpan neutral, TimeSpan nonWorking, TimeSpan pause)
        {
            WorkingTimeSpan = working;
            NeutralTimeSpan = neutral;
            NonWorkingTimeSpan = nonWorking;
            PauseTimeSpan = pause;
            RaisePropertyChanged(() => WorkingTimeSpan);
            RaisePropertyChanged(() => NeutralTimeSpan);
            RaisePropertyChanged(() => NonWorkingTimeSpan);
            RaisePropertyChanged(() => PauseTimeSpan);
        }
    }
}
