/*
 * Finds the category of a domain by matching it against wildcard patterns of the form '*suffix'.
 * The constructor strips the star from each such pattern, reverses the rest and sorts the results,
 * which turns suffix tests into exact lookups in one sorted list. FindMatchingCategory reverses
 * each tail of the domain, longest first, binary-searches for it and returns the first hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorsavan.UpdateWebCategories
{
    public class DomainToCategoryAlgorithm : IAlgorithm
    {
        private class MaskItem : IComparable<MaskItem>, IMaskItem
        {
            public string Mask
            { get; set; }
            public DbCategory Category
            { get; set; }

            public int CompareTo(MaskItem other)
            {
                // Sort and BinarySearch both use this string order, so lookups stay consistent
                // with how the list was sorted.
                return this.Mask.CompareTo(other.Mask);
            }
        }

        public DomainToCategoryAlgorithm(Dictionary<Category, List<string>> categories, List<DbCategory> dbCategories)
        {
            foreach (var category in categories.Keys)
            {
                foreach (var item in categories[category])
                {
                    // Patterns without a leading star are skipped and never take part in matching.
                    if (item.Trim().StartsWith("*"))
                    {
                        var maskReverse = StringUtils.Reverse(item.Trim().Substring(1));

                        var newItem = new MaskItem()
                        {
                            Mask = maskReverse,
                            Category = dbCategories.Find(x => x.Name == category.Name)
                        };
                        _sortedReversedMaskList.Add(newItem);
                    }
                }
            }

            // If two categories share a pattern, BinarySearch may return either one.
            _sortedReversedMaskList.Sort();
        }

        List<MaskItem> _sortedReversedMaskList = new List<MaskItem>();

        public IMaskItem FindMatchingCategory(string domain)
        {
            // Example: pattern '*.b.com' is stored as 'moc.b.'. For 'x.b.com', the tail of length
            // 7 reversed is 'moc.b.x' (miss), and length 6 gives 'moc.b.' (hit). An empty domain
            // returns null.
            for (int i = domain.Length; i > 0; i--)
            {
                string part = domain.Substring(domain.Length - i);
                var domainMask = new MaskItem();
                domainMask.Mask = StringUtils.Reverse(part);

                var index = _sortedReversedMaskList.BinarySearch(domainMask);
                if (index >= 0)
                {
                    // Reverses the mask again and restores the star, so callers see the pattern as
                    // written, trimmed.
                    var mask = StringUtils.Reverse(_sortedReversedMaskList[index].Mask);
                    var category = _sortedReversedMaskList[index].Category;
                    return new MaskItem()
                    {
                        Mask = "*" + mask,
                        Category = category
                    };
                }
            }

            return null;
        }
    }
}
