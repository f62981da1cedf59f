namespace Talderia.Dorsavan.LineChartLibrary.Graph
{
    /// <summary>
    /// ERowType plus Pause: the four layers of the chart.
    /// </summary>
    public enum ERowTypeEx
    {
        Pause,
        NonWorking,
        Neutral,
        Working
    }
}
