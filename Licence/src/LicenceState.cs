/*
 * States returned by DetermineLicenceState; EXPIRED_MINUS_30 marks a FULL or UPGRADE licence that
 * expires within 30 days.
 */
namespace Licence
{
    public enum LicenceState
    {
        TRIAL              = 0,
        EXPIRED_TRIAL      = 1,

        SALES              = 2,
        EXPIRED_SALES      = 3,

        FULL               = 4,
        EXPIRED_FULL       = 5,

        EXPIRED_MINUS_30   = 6
    }
}
