namespace Talderia.Dorsavan.Data
{
    public enum ESelectedInterval
    {
        Hour,
        Day,
        Week
    }
}
