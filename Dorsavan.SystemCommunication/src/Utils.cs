using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Dorsavan.AppEvents;

namespace Dorsavan.SystemCommunication
{
    public static class Utils
    {
        /// <summary>
        /// serializes an OperationEvent into a string
        /// </summary>
        /// <param name="opEvent"></param>
        /// <returns>the OperationEvent in XML form</returns>
        public static String SerializeOperationEvent(OperationEvent opEvent)
        {
            if (opEvent == null)
                throw new ArgumentNullException("appEvent");

            XmlSerializer xmlSerializer = new XmlSerializer(opEvent.GetType());

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(String.Empty, String.Empty);

            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings {OmitXmlDeclaration = true, Indent = true, Encoding = Encoding.UTF8}))
            {
                xmlSerializer.Serialize(writer, opEvent, ns);
            }

            return sb.ToString();
        }
    }
}
