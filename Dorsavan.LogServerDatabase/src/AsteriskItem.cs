/*
 * Wildcard message id entry: it never matches a specific number and is found only through
 * IsAsterisk.
 */
namespace Dorsavan.LogServerDatabase
{
    public class AsteriskItem : IItem
    {
        public bool IsNumber(int number)
        {
            return false;
        }

        public bool IsAsterisk()
        {
            return true;
        }

        public override string ToString()
        {
            return "*";
        }
    }
}
