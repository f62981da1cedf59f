/*
 * The kind of licence read from a parsed LicenceNumber; UPGRADE is handled like FULL when states
 * are derived.
 */
namespace Licence
{
    public enum LicenceType
    {
        TRIAL   = 0,
        FULL    = 1,
        UPGRADE = 2,
        SALES   = 3,
    }
}
