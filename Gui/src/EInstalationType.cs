namespace Gui
{
    /// <summary>
    /// Typ instalace zvolený na kroku InstallationTypeStep.
    /// </summary>
    public enum EInstalationType
    {
        Default,
        Custom
    }
}
