namespace Talderia.Dorsavan.Data
{
    public enum EGraphType
    {
        Pruhy,
        Sloupce
    }
}
