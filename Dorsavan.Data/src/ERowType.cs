/*
 * Three-way classification of activity as non-working, neutral or working.
 */
namespace Talderia.Dorsavan.Data
{
    public enum ERowType
    {
        NonWorking,
        Neutral,
        Working
    }
}
