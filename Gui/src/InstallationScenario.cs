namespace Gui
{
    /// <summary>
    /// Scénář instalace. The names are the values of InstallationScenario in config.ini.
    /// </summary>
    public enum InstallationScenario
    {
        Installation,
        Upgrade,
        Downgrade,
        Repair,
        Uninstallation,
        ShowUninstallationAcknowledgementDialogOnly
    }
}
