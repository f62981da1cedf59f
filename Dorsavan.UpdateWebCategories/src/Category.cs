/*
 * Holds a category's id, name, working type and user-edit flag. Instances are built both from the
 * import file and from database rows.
 */
using System;

namespace Dorsavan.UpdateWebCategories
{
    public enum EType
    {
        Working,
        NonWorking,
        Neutral
    }

    public class Category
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

        /// <summary>
        /// When true, UpdateDb keeps the stored type even if the file names a different one.
        /// </summary>
        public bool IsChangedByUser
        {
            get;
            set;
        }

        public EType Type
        {
            get;
            set;
        }
    }
}
