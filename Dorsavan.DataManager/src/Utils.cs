using System.Runtime.Serialization;
using System.Xml;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// WaData to and from the XmlElement that event 2000 carries as its XmlProperty.
    /// </summary>
    public static class Utils
    {
        public static XmlElement SerializeWaData(WaData waData)
        {
            var document = new XmlDocument();
            // AppendChild writes into the empty document, and disposing the writer completes it,
            // so the serialized WaData becomes DocumentElement only after the using block.
            using (XmlWriter writer = document.CreateNavigator().AppendChild())
            {
                new DataContractSerializer(typeof(WaData)).WriteObject(writer, waData);
            }
            return document.DocumentElement;
        }

        public static WaData DeserializeWaData(XmlElement xmlElement)
        {
            using (var reader = new XmlNodeReader(xmlElement))
            {
                // The element must hold a WaData root as SerializeWaData writes it, or ReadObject
                // throws.
                return (WaData)new DataContractSerializer(typeof(WaData)).ReadObject(reader);
            }
        }
    }
}
