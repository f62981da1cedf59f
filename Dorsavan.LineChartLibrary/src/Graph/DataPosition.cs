using System;
using System.Collections.Generic;
using System.Linq;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.LineChartLibrary.Graph
{
    /// <summary>
    /// The chart's data with the size it is drawn at: the largest stacked total, the grid step of
    /// the y axis and the x position and label of each point.
    /// </summary>
    public class DataPosition
    {
        // Grid steps in seconds, from 1 s up to 1000 h; the smallest one that gives at most
        // MAX_LINES grid lines is used.
        private static readonly long[] STEPS = { 1, 5, 10, 30, 60, 300, 600, 900, 1800, 3600, 7200, 3 * 3600, 6 * 3600, 12 * 3600, 24 * 3600, 100 * 3600, 1000 * 3600 };
        private const int MAX_LINES = 5;

        public List<SnapShot2> Data { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public DataPosition()
        {
            Data = new List<SnapShot2>();
        }

        /// <summary>
        /// The largest total of Working + Neutral + NonWorking + Pause, in seconds.
        /// </summary>
        public double MaxValue
        {
            get
            {
                if (Data == null || Data.Count == 0) { return 0; }
                return Data.Max(d => (d.Working + d.Neutral + d.NonWorking + d.Pause).TotalSeconds);
            }
        }

        public long YAxisStep
        {
            get
            {
                double max = MaxValue * GraphControlViewModel.MAX_Y_FACTOR;
                foreach (long step in STEPS)
                {
                    if (max / step <= MAX_LINES) { return step; }
                }
                return (long)Math.Ceiling(max / MAX_LINES);
            }
        }

        /// <summary>
        /// The x of point i: the points spread evenly from the y axis to the right edge.
        /// </summary>
        public double GetX(int i)
        {
            double graphWidth = Width - GraphControlViewModel.MARGIN - GraphControlViewModel.MARGIN_GRAPH_X;
            double step = Data.Count > 1 ? graphWidth / (Data.Count - 1) : 0;
            return GraphControlViewModel.MARGIN + GraphControlViewModel.MARGIN_GRAPH_X + i * step;
        }

        /// <summary>
        /// The x-axis label of point i: its date for weeks and days, its hour for hours.
        /// </summary>
        public string GetLegend(int i, ESelectedInterval interval)
        {
            DateTime dateTime = Data[i].DateTime;
            switch (interval)
            {
                case ESelectedInterval.Year:
                case ESelectedInterval.Month:
                    return dateTime.ToString("d.M.");
                case ESelectedInterval.Day:
                    return dateTime.ToString("H:mm");
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
