/*
 * Holds the email address that the free-licence renewal request sends.
 */
namespace Talderia.Dorsavan.Main.Licence
{
    public class FreeLicenceRenewalModel
    {
        public string Email { get; set; }
    }
}
