/*
 * Stores a pair of comparable bounds and tests whether another pair falls entirely within them.
 */
using System;
using System.Linq;

namespace Dorsavan.LogServerDatabase
{
    public class Interval<T> where T : IComparable
    {
        public T From { get; set; }

        public T To { get; set; }

        public Interval(T from, T to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Both ends are inclusive. [1,10] contains [1,10] and [2,9], but not [0,5] or [5,11].
        /// </summary>
        public bool ContainsWhole(Interval<T> other)
        {
            // The second test reads as To >= other.To, so equal end points count as contained.
            return (From.CompareTo(other.From) <= 0) && !(To.CompareTo(other.To) < 0);
        }
    }
}
