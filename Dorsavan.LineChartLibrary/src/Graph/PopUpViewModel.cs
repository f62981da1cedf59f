using System;
using GalaSoft.MvvmLight;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.LineChartLibrary.Graph
{
    /// <summary>
    /// The chart's hover tooltip: the time the point covers and its four totals.
    /// </summary>
    public class PopUpViewModel : ViewModelBase
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            private set { _title = value; RaisePropertyChanged(() => Title); }
        }

        private string _working, _neutral, _nonWorking, _pause;
        public string Working { get { return _working; } private set { _working = value; RaisePropertyChanged(() => Working); } }
        public string Neutral { get { return _neutral; } private set { _neutral = value; RaisePropertyChanged(() => Neutral); } }
        public string NonWorking { get { return _nonWorking; } private set { _nonWorking = value; RaisePropertyChanged(() => NonWorking); } }
        public string Pause { get { return _pause; } private set { _pause = value; RaisePropertyChanged(() => Pause); } }

        /// <summary>
        /// A week point covers seven days, cut at the chart's end date; a day point its date; an
        /// hour point that hour.
        /// </summary>
        public void Set(SnapShot2 data, ESelectedInterval interval, DateTime to)
        {
            DateTime from = data.DateTime;
            switch (interval)
            {
                case ESelectedInterval.Year:
                    // Year step: a point starts a week, and its end is the sixth day after it or
                    // the chart's end date, whichever is earlier. E.g. from 28.12 with to 30.12
                    // gives "28.12 - 30.12".
                    DateTime weekTo = from.Date.AddDays(6);
                    Title = string.Format("{0:d} - {1:d}", from, weekTo < to.Date ? weekTo : to.Date);
                    break;
                case ESelectedInterval.Month:
                    Title = from.ToString("d");
                    break;
                default:
                    // Every other step, Day included, is one hour, e.g. "4.3.2024 9:00 - 10:00".
                    Title = string.Format("{0:d} {0:H:mm} - {1:H:mm}", from, from.AddHours(1));
                    break;
            }
            Working = Format(data.Working);
            Neutral = Format(data.Neutral);
            NonWorking = Format(data.NonWorking);
            Pause = Format(data.Pause);
        }

        private static string Format(TimeSpan time)
        {
            // Hours come from TotalHours and are not cut at 24, so 26 h 5 min 3 s shows as
            // "26:05:03".
            return string.Format("{0}:{1:mm\\:ss}", (int)time.TotalHours, time);
        }
    }
}
