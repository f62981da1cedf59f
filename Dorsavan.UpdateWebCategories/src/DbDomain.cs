/*
 * Carries a web domain's database id and name, as read by LoadDomains.
 */
namespace Dorsavan.UpdateWebCategories
{
    public class DbDomain
    {
        public long Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }
    }
}
