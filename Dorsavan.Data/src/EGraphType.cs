/*
 * Defines two graph kinds, area and bar, as enum values.
 */
namespace Talderia.Dorsavan.Data
{
    public enum EGraphType
    {
        Area,   // Pruhy
        Bar     // Sloupce
    }
}
