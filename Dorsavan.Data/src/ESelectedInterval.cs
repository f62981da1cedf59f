namespace Talderia.Dorsavan.Data
{
    public enum ESelectedInterval
    {
        Year,   // one item per week
        Month,  // one item per day
        Day     // one item per hour; an hour can be selected
    }
}
