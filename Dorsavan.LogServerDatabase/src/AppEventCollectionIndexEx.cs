/*
 * Pairs an index file path with the collection index read from it, so callers such as the region
 * deletion code can later find the data file beside that path.
 */
namespace Dorsavan.LogServerDatabase
{
    using System;
    using Dorsavan.AppEvents;

    public class AppEventCollectionIndexEx
    {
        public string IndexFileName { get; set; }

        public AppEventCollectionIndex Index { get; set; }

        public AppEventCollectionIndexEx(string indexFileName, AppEventCollectionIndex index)
        {
            if (indexFileName == null)
            {
                throw new ArgumentNullException("indexFileName");
            }

            if (index == null)
            {
                throw new ArgumentNullException("index");
            }

            IndexFileName = indexFileName;
            Index = index;
        }
    }
}
