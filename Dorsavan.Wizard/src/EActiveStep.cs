namespace Talderia.Dorsavan.Wizard
{
    /// <summary>
    /// The wizard's pages: introduction (1), what the client installation holds (2), copying it to
    /// a flash disk (5), done (4), not done because the client installation is missing (6), and
    /// the licence.
    /// </summary>
    public enum EActiveStep
    {
        Step1,
        Step2,
        Step4,
        Step5,
        Step6,
        StepMyLicence
    }
}
