/*
 * Orders index file entries by their parsed date and, for equal dates, by Nr, giving the
 * oldest-first order the region code walks.
 */
namespace Dorsavan.LogServerDatabase
{
    using System;
    using System.Collections.Generic;

    public class IndexInfoComparer : IComparer<IndexInfoEx>
    {
        public int Compare(IndexInfoEx x, IndexInfoEx y)
        {
            var result = x.IndexInfo.Date.CompareTo(y.IndexInfo.Date);
            if (result == 0)
            {
                result = x.IndexInfo.Nr.CompareTo(y.IndexInfo.Nr);
            }

            return result;
        }
    }
}
