/*
 * Carries a category's database id and name for matching domains to categories.
 */
namespace Dorsavan.UpdateWebCategories
{
    public class DbCategory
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
