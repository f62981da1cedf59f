/*
 * Entry of a region's message id list: either a specific number or a wildcard.
 */
namespace Dorsavan.LogServerDatabase
{
    public interface IItem
    {
        bool IsNumber(int number);

        bool IsAsterisk();
    }
}
