/*
 * Pairs an index file path with the IndexInfo parsed from it; the constructor rejects null for
 * both, and these pairs are what the region code sorts and then opens by path.
 */
namespace Dorsavan.LogServerDatabase
{
    using System;
    using Dorsavan.ClientManagementService;

    public class IndexInfoEx
    {
        public string IndexFileName { get; set; }

        public IndexInfo IndexInfo { get; set; }

        public IndexInfoEx(string indexFileName, IndexInfo indexInfo)
        {
            if (indexFileName == null)
            {
                throw new ArgumentNullException("indexFileName");
            }

            if (indexInfo == null)
            {
                throw new ArgumentNullException("indexInfo");
            }

            IndexFileName = indexFileName;
            IndexInfo = indexInfo;
        }
    }

}
