/*
 * Message id entry for one fixed number: IsNumber compares for equality, and ToString gives the
 * number for Region.ToString.
 */
namespace Dorsavan.LogServerDatabase
{
    public class NumberItem : IItem
    {
        private int _number;

        public NumberItem(int number)
        {
            _number = number;
        }

        public bool IsNumber(int number)
        {
            return number == _number;
        }

        public bool IsAsterisk()
        {
            return false;
        }

        public override string ToString()
        {
            return _number.ToString();
        }
    }
}
