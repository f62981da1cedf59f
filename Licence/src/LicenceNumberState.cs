/*
 * CheckLicenceNumber's outcome: a usable number, an unparsable or undatable one, or an expired
 * one.
 */
namespace Licence
{
    public enum LicenceNumberState
    {
        VALID = 0,
        INVALID_FORMAT = 1,
        EXPIRED = 2
    }
}
