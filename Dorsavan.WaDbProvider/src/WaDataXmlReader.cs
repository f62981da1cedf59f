using System.Linq;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider
{
    /// <summary>
    /// Backup or parse data from oa to webapp
    /// </summary>
    public class WaDataXmlReader
    {
        /// <summary>
        /// Set only by the one-argument constructor; stays null after the parameterless one.
        /// </summary>
        string _xmlFileName;

        public WaDataXmlReader()
        {
        }
        public WaDataXmlReader(string fileName)
        {
            _xmlFileName = fileName;
        }
    }
}
