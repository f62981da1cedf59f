/*
 * Turns the lines of a category file into categories mapped to their pattern lines. A header such
 * as '[News - Working]' starts a category. Each later non-blank line is trimmed and added to it
 * until the next header, and lines starting with '--' are ignored.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dorsavan.UpdateWebCategories
{
    class ImportCategory
    {
        public Dictionary<Category, List<string>> Import(string[] lines)
        {
            var categories = new Dictionary<Category, List<string>>();
            Category category = null;

            foreach (var line in lines)
            {
                // The prefix checks use the untrimmed line, so an indented '--' or '[' line is
                // taken as a pattern.
                if (line.StartsWith("--"))
                {
                }
                else if (line.StartsWith("["))
                {
                    // An unparsable header sets category to null, so lines up to the next valid
                    // header are dropped.
                    category = ParseCategory(line.Trim());
                    if (category != null)
                    {
                        // Category does not override equality, so a repeated header adds a second,
                        // separate entry.
                        categories.Add(category, new List<string>());
                    }
                }
                else if (category != null && line.Trim().Length > 0)
                {
                    categories[category].Add(line.Trim());
                }
            }

            return categories;
        }

        Category ParseCategory(string text)
        {
            Category result = null;

            var regEx = new Regex(@"^\[(?<name>.+) - (?<type>Working|NonWorking|Neutral)\]$",
                 RegexOptions.IgnoreCase);

            var match = regEx.Match(text);

            if (match.Groups.Count == 3)
            {
                // Groups 1 and 2 are the named groups name and type. The type matches
                // case-insensitively, so '[News - working]' yields name 'News' and type Working.
                var name = match.Groups[1].Value.Trim();
                var type = match.Groups[2].Value.Trim();

                EType categoryType;
                // When the line does not match, TryParse fails and null is returned.
                if (Enum.TryParse(type, true, out categoryType))
                {
                    result = new Category()
                    {
                        Name = name,
                        Type = categoryType
                    };
                }
            }

            return result;
        }
    }
}
