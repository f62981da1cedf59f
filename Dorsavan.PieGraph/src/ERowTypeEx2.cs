namespace Talderia.Dorsavan.PieGraph
{
    /// <summary>
    /// The four parts of the totals, as PercentConverter's parameter: the value is the index into
    /// the converter's values.
    /// </summary>
    public enum ERowTypeEx2
    {
        Pause,
        NonWorking,
        Neutral,
        Working
    }
}
