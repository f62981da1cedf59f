namespace Talderia.Dorsavan.Main.Statistics
{
    /// <summary>
    /// Counts the GUI's runs and adds up its run time.
    /// </summary>
    public interface IStatisticManager
    {
        int RunCount { get; }
        void StartGui();
        void StopGui();
    }
}
