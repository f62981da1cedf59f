/*
 * Carries an event number, an optional XML property and a property list across WCF as a data
 * contract. Only the three members marked DataMember are serialized.
 */
using Dorsavan.AppEvents;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Dorsavan.SystemCommunication
{
    [DataContract]
    public class OperationEvent
    {
        #region Constructors

        /// <summary>
        /// Leaves every property at its default, so PropertyCollection stays null until set.
        /// </summary>
        internal OperationEvent()
        {
        }
        public OperationEvent(int eventId, XmlProperty xmlProperty = null, params Property[] properties)
        {
            this.Id = eventId;
            this.XmlProperty = xmlProperty;
            this.PropertyCollection = GetList(properties);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// A null array gives an empty list, and null entries are dropped: a, null, b becomes a, b.
        /// </summary>
        public static List<Property> GetList(Property[] properties)
        {
            List<Property> result = new List<Property>();
            if (properties != null)
            {
                result.AddRange(properties.Where(x => x != null));
            }
            return result;
        }

        #endregion Public Methods

        #region Public Properties

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public XmlProperty XmlProperty { get; set; }

        [DataMember]
        public List<Property> PropertyCollection { get; set; }

        #endregion Public Properties
    }
}
