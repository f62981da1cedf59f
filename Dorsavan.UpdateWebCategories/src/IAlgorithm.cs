/*
 * Defines domain-to-category lookup and its result: the matched pattern and category.
 */
namespace Dorsavan.UpdateWebCategories
{
    public interface IAlgorithm
    {
        IMaskItem FindMatchingCategory(string domain);
    }

    public interface IMaskItem
    {
        string Mask { get; }
        DbCategory Category { get; }
    }
}
