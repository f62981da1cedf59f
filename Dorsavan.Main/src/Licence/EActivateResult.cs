namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// Outcome of an activation or a free-licence renewal at the licensing service.
    /// </summary>
    public enum EActivateResult
    {
        Unknown,
        Ok,
        SaveNewLicenceNumberFailed,
        ConnectionToActivationServiceFailed
    }
}
