/*
 * Wraps a region's message id entries and answers whether any entry matches a number or is a
 * wildcard; GetRegionId asks both questions in turn.
 */
namespace Dorsavan.LogServerDatabase
{
    using System.Collections.Generic;
    using System.Linq;

    public class MessageIdCollection : IEnumerable<IItem>
    {
        private IItem[] _messageIds;

        public MessageIdCollection(IItem[] items)
        {
            _messageIds = items;
        }

        /// <summary>
        /// True when any entry's IsNumber accepts the number; a wildcard entry never does, so it is
        /// not counted here.
        /// </summary>
        public bool Contains(int number)
        {
            return _messageIds.FirstOrDefault(x => x.IsNumber(number)) != null;
        }

        public bool ContainsAsterisk()
        {
            return _messageIds.FirstOrDefault(x => x.IsAsterisk()) != null;
        }

        #region IEnumerable<IItem> Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _messageIds.GetEnumerator();
        }

        IEnumerator<IItem> IEnumerable<IItem>.GetEnumerator()
        {
            foreach (var item in _messageIds)
            {
                yield return item;
            }
        }
        #endregion
    }
}
