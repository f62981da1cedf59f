/*
 * Models application events as named string properties plus one XML fragment, and moves them to
 * and from XML text. AppEvent keeps its properties in a list that overwrites the value of a
 * same-name entry instead of appending. Extensions reads those properties back as strings,
 * integers or invariant-culture dates, and falls back to a default when a property is missing or
 * does not parse. AppEventCollection groups events for one XML document, while
 * AppEventCollectionIndex keeps running first and last numbers, earliest and latest times and a
 * count as events are fed to AddEvent. Parameter turns its properties into an order-independent
 * byte sequence, and Utils converts events, collections and indexes through XmlSerializer, a round
 * trip that DeepClone reuses to copy an event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Dorsavan.Configuration.Computer;
using Dorsavan.Constants;
using Dorsavan.Licence;


namespace Dorsavan.AppEvents {

    /// <summary>
    /// Application event.
    /// </summary>
    [DataContract]
    [XmlRoot("EC")]
    public class AppEvent {

        [XmlElement("TYPE")]
        [DataMember]
        public Constants.AppEventType Type { get; set; }

        [XmlElement("ID")]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Declared as UniquePropertyList rather than List&lt;Property&gt;, so Add and AddRange
        /// called through this property overwrite the value of an entry with the same name instead
        /// of adding a second one.
        /// </summary>
        [XmlElement("PC")]
        [DataMember]
        public UniquePropertyList PropertyCollection { get; set; }

        /// <summary>
        /// XmlProperty added in version 1.1.3.
        /// </summary>
        [XmlElement("XPC")]
        [DataMember]
        public XmlProperty XmlProperty { get; set; }

        [XmlElement("NR")]
        [DataMember]
        public int Nr { get; set; }

        [XmlElement("DIA")]
        [DataMember]
        public int DataIntegrityAlgorithm { get; set; }

        [XmlElement("DI")]
        [DataMember]
        public byte[] DataIntegrity { get; set; }

        [XmlElement("PIA")]
        [DataMember]
        public int PositionIntegrityAlgorithm { get; set; }

        /// <summary>
        /// Position Integrity added in version 1.1.4.
        /// </summary>
        [XmlElement("PI")]
        [DataMember]
        public byte[] PositionIntegrity { get; set; }


        /// <summary>
        /// Leaves PropertyCollection and XmlProperty null, unlike the public constructor; they stay
        /// null until a setter or a serializer assigns them.
        /// </summary>
        internal AppEvent() {
        }


        /// <summary>
        /// Builds an event whose XmlProperty is never null and whose property list is new; the
        /// properties go through UniquePropertyList.AddRange rather than being copied in directly.
        /// </summary>
        public AppEvent(Constants.AppEventType type, int id, XmlProperty xmlProperty, params Property[] properties) {
            XmlProperty xmlPropertyToUse = xmlProperty;
            // A null argument is replaced by the shared NullXmlProperty singleton, so every event
            // created without XML points at the same object, and a change to that object's Name or
            // XmlElement shows in all of them.
            if (xmlPropertyToUse == null) {
                xmlPropertyToUse = NullXmlProperty.Instance;
            }
            Type = type;
            Id = id;
            XmlProperty = xmlPropertyToUse;
            PropertyCollection = new UniquePropertyList();
            // params still allows an explicit null array; it is skipped here because Where inside
            // AddRange would throw on a null source.
            if (properties != null) {
                PropertyCollection.AddRange(properties);
            }
        }


        /// <summary>
        /// Does a deep clone of AppEvent class.
        /// </summary>
        /// <remarks>
        /// Because of the nested classes (e.g. PropertyCollection and XmlProperty), 
        /// clone method from MemberwiseClone does not work accourding to my understanding.
        /// Until I find a cleaner solution, I resort to serializing and deserializing.
        /// </remarks>
        /// <returns></returns>
        public AppEvent DeepClone() {

            // The event is written to XML text by Utils and read back, so the copy is built from
            // newly created objects and shares no list or Property with this event.
            string appEventXmlStr = Utils.SerializeAppEvent(this);
            return Utils.DeserializeAppEvent(appEventXmlStr);
        }

        /// <summary>
        /// Its Add and AddRange hide the List&lt;Property&gt; methods rather than override them, so
        /// a call made through a List&lt;Property&gt; reference reaches the base methods and can
        /// add a duplicate name.
        /// </summary>
        public class UniquePropertyList : List<Property> {

            public void Add(Property property) {

                // If property with same name exists ...
                if (AddNotFoundDelegate(property)) {
                    base.Add(property);
                }
            }


            public void AddRange(IEnumerable<Property> properties) {

                // Where is lazy, so each candidate is checked against the list while base.AddRange
                // enumerates it; candidates whose name is already present only update that entry
                // and are left out of the appended items.
                base.AddRange(properties.Where(AddNotFoundDelegate));
            }


            /// <summary>
            /// Predicate with a side effect: for a name already in the list it copies the new value
            /// onto the existing Property and returns false so the caller skips it, otherwise it
            /// returns true. Names match by case-sensitive ==. Example: the list holds
            /// ("Time","a"); adding ("Time","b") leaves one entry whose Value is "b", and the
            /// passed Property object itself is not stored.
            /// </summary>
            private bool AddNotFoundDelegate(Property property) {

                bool isNotFound = true;

                // If property with same name exists ...
                Property foundProperty = this.Get(property.Name);
                if (foundProperty != null) {
                    foundProperty.Value = property.Value;
                    isNotFound = false;
                }
                return isNotFound;
            }
        }

    }


    /// <summary>
    /// Collection of Application Events.
    /// </summary>
    /// <seealso cref="AppEvent"/>
    [XmlRoot("AppEvents")]
    public class AppEventCollection {

        /// <summary>
        /// Default for DataIntegrityInitialVector; a document without an IV element keeps it,
        /// because the constructor runs before the serializer fills in elements.
        /// </summary>
        public const int DATA_INTEGRITY_INITIAL_VECTOR = 0;

        /// <summary>
        /// List of Application Events.
        /// </summary>
        [XmlElement("EC")]
        public List<AppEvent> Events { get; set; }

        /// <summary>
        /// Initial vector for calculating of data integrity numbers.
        /// </summary>
        [XmlElement("IV")]
        public int DataIntegrityInitialVector { get; set; }


        /// <summary>
        /// Has no XmlElement attribute, so XmlSerializer writes it under its own property name.
        /// </summary>
        public Workstation Workstation { get; set; }


        public AppEventCollection() {

            // Initialise poperties to defaults.
            Events = new List<AppEvent>();

            DataIntegrityInitialVector = DATA_INTEGRITY_INITIAL_VECTOR;
        }

    }


    /// <summary>
    /// This class is used as seed for new AppEvents.
    /// Serialization of recent one is done in AppStart.
    /// </summary>
    public class AppEventCollectionIndex {

        /// <summary>
        /// The Collection* fields summarise the events passed to AddEvent since the last
        /// ResetCollection; the remaining fields are only stored and serialized by this class.
        /// </summary>
        [XmlElement("CFEN")]
        public int CollectionFirstEventNr { get; set; }

        [XmlElement("CLEN")]
        public int CollectionLastEventNr { get; set; }

        [XmlElement("CES")]
        public int CollectionEventCount { get; set; }

        [XmlElement("CST")]
        public DateTime CollectionStartTime { get; set; }

        [XmlElement("CET")]
        public DateTime CollectionEndTime { get; set; }

        [XmlElement("CI")]
        public byte[] CollectionIntegrity { get; set; }
        [XmlElement("CIA")]
        public int CollectionIntegrityAlgorithm { get; set; }

        [XmlElement("CFN")]
        public string CollectionFileName { get; set; }

        [XmlElement("NR")]
        public int Nr { get; set; }

        [XmlElement("DI")]
        public byte[] DataIntegrity { get; set; }
        [XmlElement("DIA")]
        public int DataIntegrityAlgorithm { get; set; }
        [XmlElement("PI")]
        public byte[] PositionIntegrity { get; set; }
        [XmlElement("PIA")]
        public int PositionIntegrityAlgorithm { get; set; }


        /// <summary>
        /// Sets all three algorithm selectors to 1 and then clears the running summary.
        /// </summary>
        public AppEventCollectionIndex() {

            CollectionIntegrityAlgorithm = 1;
            DataIntegrityAlgorithm = 1;
            PositionIntegrityAlgorithm = 1;

            ResetCollection();
        }

        /// <summary>
        /// Start is set to the latest possible time and end to the earliest, so an empty summary
        /// reads as an inverted range; AddEvent checks CollectionEventCount for the first event
        /// rather than relying on these values. Integrity and file name fields are not touched.
        /// </summary>
        public void ResetCollection() {

            CollectionStartTime = DateTime.MaxValue;
            CollectionEndTime = DateTime.MinValue;
            CollectionFirstEventNr = CollectionLastEventNr = 0;
            CollectionEventCount = 0;
        }

        /// <summary>
        /// Widens the summary to include one event. Example: after a reset, an event with Nr 5 at
        /// 10:00 sets first and last to 5 and both times to 10:00. A second event with Nr 3 at
        /// 09:00 lowers first to 3 and start to 09:00, while last stays 5, end stays 10:00 and the
        /// count becomes 2.
        /// </summary>
        public void AddEvent(AppEvent appEvent) {

            // An event without a Time property, or with one that does not parse, contributes
            // DateTime.MinValue, which then becomes the start time.
            DateTime eventTime = appEvent.GetPropertyDateTime("Time");
            if (CollectionEventCount == 0 || eventTime < CollectionStartTime) {
                CollectionStartTime = eventTime;
            }
            if (CollectionEventCount == 0 || eventTime > CollectionEndTime) {
                CollectionEndTime = eventTime;
            }
            if (CollectionEventCount == 0 || CollectionFirstEventNr > appEvent.Nr) {
                CollectionFirstEventNr = appEvent.Nr;
            }
            // Unlike the first-number check, this has no first-event case, so it relies on
            // ResetCollection having set 0; events whose Nr is zero or negative leave
            // CollectionLastEventNr at 0.
            if (CollectionLastEventNr < appEvent.Nr) {
                CollectionLastEventNr = appEvent.Nr;
            }
            // Passing the same event twice counts it twice; nothing checks for repeats.
            CollectionEventCount += 1;
        }
    }


    /// <summary>
    /// Contains extension methods.
    /// </summary>
    public static class Extensions {

        /// <summary>
        /// Same lookup AddEvent uses, so an absent or unparsable Time gives DateTime.MinValue.
        /// </summary>
        public static DateTime GetTime(this AppEvent appEvent) {

            return appEvent.GetPropertyDateTime("Time");
        }


        /// <summary>
        /// These string getters return null when the property is absent, since they use the
        /// overload without a default.
        /// </summary>
        public static string GetUserName(this AppEvent appEvent) {

            return appEvent.GetPropertyValue("Cp.UserName");
        }


        public static string GetUserSid(this AppEvent appEvent) {

            return appEvent.GetPropertyValue("Cp.UserSid");
        }


        public static string GetUserDomain(this AppEvent appEvent) {

            return appEvent.GetPropertyValue("Cp.UserDomain");
        }


        public static int GetPauseDuration(this AppEvent appEvent) {

            // Returns 0 both when the property is missing and when its text is not an integer, so
            // those cases look the same as a stored 0.
            return appEvent.GetPropertyInt("Cp.PausDura");
        }


        public static bool IsComputed(this AppEvent appEvent) {

            // True only when the value parses to 1, such as "1" or "01"; text such as "True" does
            // not parse as an int and gives false.
            return appEvent.GetPropertyInt("IsComputed") == 1;
        }


        public static Property GetProperty(this AppEvent appEvent, string name) {

            // Returns the first property with exactly this name, or null.
            return appEvent.PropertyCollection.Get(name);
        }

        public static string GetPropertyValue(this AppEvent appEvent, string name) {

            // The null default lets callers tell a missing property from one whose value is empty.
            return appEvent.GetPropertyValue(name, null);
        }


        public static string GetPropertyValue(this AppEvent appEvent, string name, string defaultValue) {

            Property existingProperty = appEvent.GetProperty(name);
            if (existingProperty == null) {
                return defaultValue;
            }
            else {
                return existingProperty.Value;
            }
        }

        public static int GetPropertyInt(this AppEvent appEvent, string name) {

            return appEvent.GetPropertyInt(name, 0);
        }


        /// <summary>
        /// The default covers two cases: no property of that name, and a value that ToInt cannot
        /// parse.
        /// </summary>
        public static int GetPropertyInt(this AppEvent appEvent, string name, int defaultValue) {

            Property existingProperty = appEvent.GetProperty(name);
            if (existingProperty == null) {
                return defaultValue;
            }
            else {
                return existingProperty.ToInt(defaultValue);
            }
        }


        public static DateTime GetPropertyDateTime(this AppEvent appEvent, string name) {

            return appEvent.GetPropertyDateTime(name, DateTime.MinValue);
        }


        /// <summary>
        /// Parsing is left to ToDateTime, so it uses the invariant culture and falls back to
        /// defaultValue on text it cannot read.
        /// </summary>
        public static DateTime GetPropertyDateTime(this AppEvent appEvent, string name, DateTime defaultValue) {

            Property existingProperty = appEvent.GetProperty(name);
            if (existingProperty == null) {
                return defaultValue;
            }
            else {
                return existingProperty.ToDateTime(defaultValue);
            }
        }

        public static string GetWebSiteUrl(this AppEvent appEvent) {

            return GetWebSiteUrl(appEvent, null);
        }

        public static string GetWebSiteUrl(this AppEvent appEvent, string defaultValue) {

            if (appEvent.Id != 1006) {
                return defaultValue;
            }

            string wwwDoma = appEvent.GetPropertyValue("Cp.WwwDoma", string.Empty);

            // The "<No Domain>" marker is returned as it is, without protocol or rest.
            if (wwwDoma != "<No Domain>") {
                string prot = appEvent.GetPropertyValue("Cp.Prot");
                string wwwDomaRest = appEvent.GetPropertyValue("Cp.WwwDomaRest");

                // Blank or whitespace-only parts are skipped, so no separator is added for them.
                if (!string.IsNullOrWhiteSpace(prot)) {
                    // Only the two slashes are added here, so any colon must already be part of
                    // Cp.Prot.
                    wwwDoma = prot + "//" + wwwDoma;
                }

                if (!string.IsNullOrWhiteSpace(wwwDomaRest)) {
                    wwwDoma = wwwDoma + "/" + wwwDomaRest;
                }
            }

            return wwwDoma;
        }

        public static Property Get(this List<Property> properties, string name) {

            // Linear search with case-sensitive == on Name; List.Find returns null when nothing
            // matches, and the earliest entry wins if names repeat.
            return properties.Find(item => item.Name == name);
        }


        public static int ToInt(this Property property) {

            return property.ToInt(0);
        }


        /// <summary>
        /// int.TryParse here uses the current culture's number format; a null Value simply fails to
        /// parse.
        /// </summary>
        public static int ToInt(this Property property, int defaultValue) {

            string value = property.Value;
            int result = defaultValue;
            if (!int.TryParse(value, out result)) {
                // TryParse sets its out value to 0 on failure, overwriting the earlier assignment,
                // so the default has to be restored here.
                result = defaultValue;
            }

            return result;
        }



        public static DateTime ToDateTime(this Property property) {

            return property.ToDateTime(DateTime.MinValue);
        }


        public static DateTime ToDateTime(this Property property, DateTime defaultValue) {

            string value = property.Value;
            // Culture have to be input independent, because it is parsed later on
            // from stored XML data which can have been created in different cultures.
            DateTime result = defaultValue;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) {
                // Same reason as in ToInt: a failed TryParse leaves DateTime.MinValue in result,
                // not defaultValue.
                result = defaultValue;
            }

            return result;
        }

    }

    /// <summary>
    /// XmlProperty compared to Property, can contain sub properties.
    /// </summary>
    /// <see cref="Property"/>
    [KnownType(typeof(NullXmlProperty))]
    [XmlInclude(typeof(NullXmlProperty))]
    [DataContract]
    public class XmlProperty {

        private string _name;
        [DataMember]
        public string Name {
            get {
                return _name;
            }
            set {
                // An instance made by the internal constructor has a null Name until it is set;
                // after that, this setter keeps it non-null.
                if (value == null) { throw new ArgumentNullException("value"); }
                _name = value;
            }
        }

        private XmlElement _xmlElement;
        [DataMember]
        public XmlElement XmlElement {
            get {
                return _xmlElement;
            }
            set {
                if (value == null) { throw new ArgumentNullException("value"); }
                _xmlElement = value;
            }
        }

        internal XmlProperty() { }

        public XmlProperty(string name, XmlElement xmlElement) {
            Name = name;
            XmlElement = xmlElement;
        }

        /// <summary>
        /// Serializes only the XmlElement, not Name, as an indented fragment without an XML
        /// declaration; a new XmlSerializer is built on every call.
        /// </summary>
        public virtual string SerializeToString() {

            // NullXmlProperty overrides this.

            StringBuilder stringBuilder = new StringBuilder();
            XmlSerializer serializer = new XmlSerializer(typeof(XmlElement));

            using (XmlWriter writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true, Encoding = Encoding.UTF8 })) {
                serializer.Serialize(writer, XmlElement);
            }

            return stringBuilder.ToString();
        }
    }

    public class NullXmlProperty : XmlProperty {
        private static NullXmlProperty _instance;

        /// <summary>
        /// Created on first access and then reused; the public AppEvent constructor hands this one
        /// object to every event made without XML.
        /// </summary>
        public static NullXmlProperty Instance {
            get {
                if (_instance == null) {
                    _instance = CreateDefaultXmlProperty();
                }
                return _instance;
            }
        }

        internal NullXmlProperty() { }

        private static string _serializedInstance;
        /// <summary>
        /// The cache field is static, so after the first call every NullXmlProperty instance
        /// returns the text produced for whichever instance was serialized first.
        /// </summary>
        public override string SerializeToString() {

            if (_serializedInstance == null) {
                _serializedInstance = base.SerializeToString();
            }

            return _serializedInstance;
        }

        /// <summary>
        /// Name and XmlElement are assigned through the checking setters, so the placeholder meets
        /// the same non-null rule as any XmlProperty.
        /// </summary>
        private static NullXmlProperty CreateDefaultXmlProperty() {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("auxXmlProperty");

            // Adding attribute to avoid an empty element which
            // will be not serialized as full element tag (with end tag ex. <label></label>).
            XmlAttribute attribute = doc.CreateAttribute("nonsense");
            element.Attributes.Append(attribute);

            NullXmlProperty instance = new NullXmlProperty() { Name = "nullXmlProperty", XmlElement = element };
            return instance;
        }
    }



    /// <summary>
    /// Contains input arguments for application event.
    /// </summary>
    [DataContract]
    public class Parameter {

        [DataMember]
        public List<Property> PropertyCollection { get; set; }

        /// <summary>
        ///  XmlProperty added in version 1.1.3.
        /// </summary>
        [DataMember]
        public List<XmlProperty> XmlPropertyCollection { get; set; }



        /// <summary>
        /// Both lists start empty, so AddProperty and AddXmlProperty can call Find without a null
        /// check.
        /// </summary>
        public Parameter() {

            PropertyCollection = new List<Property>();
            XmlPropertyCollection = new List<XmlProperty>();
        }


        /// <summary>
        /// Produces bytes that depend only on the set of properties, not on their insertion order,
        /// and leaves out any property named "Inte". Example: ("b","2") and ("a","1") sort to a, b
        /// and yield the UTF-8 bytes of "a1b2"; an empty collection yields an empty array.
        /// </summary>
        public byte[] ToBytes() {

            using (var memStream = new MemoryStream()) {
                using (var writer = new BinaryWriter(memStream)) {

                    // Canonical list, by sorting it to guarantee consistent serialization.
                    var properties = PropertyCollection
                        .Where(x => x.Name != "Inte")
                        .OrderBy(a => a, new PropertyComparer());

                    // Serialize the Parameter.
                    foreach (var property in properties) {
                        // Name and Value are joined with no separator, and the bytes are UTF-8, the
                        // same as ASCII for ASCII text. Writing the byte array adds no length
                        // prefix.
                        var propertyBytes = Encoding.UTF8.GetBytes(property.Name + property.Value);

                        writer.Write(propertyBytes);
                    }
                }

                memStream.Flush();

                // ToArray still works after the BinaryWriter has closed the stream on disposal,
                // which is why the bytes are read after the inner using block ends.
                return memStream.ToArray();
            }
        }


        /// <summary>
        /// Adds the property to the property collection.
        /// </summary>
        /// <param name="property"></param>
        public void AddProperty(Property property) {

            // Merges by exact Name in the same way as UniquePropertyList: an existing entry keeps
            // its object and takes the new Value, so the passed Property is stored only when its
            // name is new.
            Property existingProperty = PropertyCollection.Find(x => x.Name == property.Name);
            if (existingProperty != null) {
                existingProperty.Value = property.Value;
            }
            else {
                PropertyCollection.Add(property);
            }
        }

        /// <summary>
        /// Adds the XmlProperty to the XmlProperty collection.
        /// </summary>
        /// <param name="xmlProperty"></param>
        public void AddXmlProperty(XmlProperty xmlProperty) {

            // Same merge rule for XML properties; only XmlElement is copied onto the existing
            // entry, so the passed object is stored only when its name is new.
            XmlProperty existingProperty = XmlPropertyCollection.Find(x => x.Name == xmlProperty.Name);
            if (existingProperty != null) {
                existingProperty.XmlElement = xmlProperty.XmlElement;
            }
            else {
                XmlPropertyCollection.Add(xmlProperty);
            }
        }
    }

    public class PropertyComparer : IComparer<Property> {
        public int Compare(Property x, Property y) {
            // Ordinal, so the sort order, and with it the ToBytes output, is the same in every
            // culture.
            var result = string.CompareOrdinal(x.Name, y.Name);
            // Equal names fall back to comparing values, so repeated names are also put in a fixed
            // order and ToBytes output stays stable.
            if (result == 0) {
                result = string.CompareOrdinal(x.Value, y.Value);
            }
            return result;
        }
    }


    /// <summary>
    /// A property is a key value pair.
    /// </summary>
    [DataContract]
    public class Property {

        private string _name;
        [DataMember]
        public string Name {
            get {
                return _name;
            }
            set {
                // An instance made by the internal constructor has null Name and Value until they
                // are set; after that, these setters keep both non-null.
                if (value == null) { throw new ArgumentNullException("value"); }
                _name = value;
            }
        }

        private string _value;
        [DataMember]
        public string Value {
            get {
                return _value;
            }
            set {
                if (value == null) { throw new ArgumentNullException("value"); }
                _value = value;
            }
        }

        internal Property() { }

        public Property(string name, string value) {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Formatted with the current culture, the same culture ToInt parses with.
        /// </summary>
        public Property(string name, int value)
            : this(name, value.ToString()) {
        }

        /// <summary>
        /// bool.ToString stores "True" or "False", which ToInt cannot parse.
        /// </summary>
        public Property(string name, bool value)
            : this(name, value.ToString()) {
        }

        public Property(string name, DateTime value)
            : this(name, value.ToLogFormat()) {
        }

        public override string ToString() {
            return string.Format("Property: {0} = {1}", Name, Value);
        }


    }

    /// <summary>
    /// Provdes method for deserialisation of xml data.
    /// </summary>
    public static class Utils {

        /// <summary>
        /// Produces the indented text that DeserializeAppEvent and DeepClone read back, with no XML
        /// declaration. A null event throws ArgumentNullException.
        /// </summary>
        public static string SerializeAppEvent(AppEvent appEvent) {

            if (appEvent == null) { throw new ArgumentNullException("appEvent"); }

            XmlSerializer serializer = new XmlSerializer(typeof(AppEvent));

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);     // supress xmlns:xsd and xmlns:xsi

            StringBuilder stringBuilder = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true, Encoding = Encoding.UTF8 })) {
                serializer.Serialize(writer, appEvent, namespaces);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Malformed XML, or a root element other than EC, makes XmlSerializer throw
        /// InvalidOperationException.
        /// </summary>
        public static AppEvent DeserializeAppEvent(string data) {

            if (data == null) { throw new ArgumentNullException("data"); }

            AppEvent appEvent;

            XmlSerializer serializer = new XmlSerializer(typeof(AppEvent));

            using (TextReader reader = new StringReader(data)) {
                appEvent = (AppEvent)serializer.Deserialize(reader);
            }

            return appEvent;
        }


        /// <summary>
        /// Unlike the other writers in this class, this one emits an XML declaration.
        /// </summary>
        public static string SerializeAppEventCollectionIndex(AppEventCollectionIndex index) {

            if (index == null) { throw new ArgumentNullException("index"); }

            XmlSerializer serializer = new XmlSerializer(typeof(AppEventCollectionIndex));

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);     // supress xmlns:xsd and xmlns:xsi

            StringBuilder stringBuilder = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 })) {
                // The declaration is written by hand so that it names UTF-8; the one the writer
                // adds on its own when writing to a StringBuilder names UTF-16.
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                serializer.Serialize(writer, index, namespaces);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads the whole file as text. File errors propagate unchanged, while an
        /// InvalidOperationException from parsing is rethrown with the path added to its message
        /// and the original as inner exception.
        /// </summary>
        public static AppEventCollectionIndex DeserializeAppEventCollectionIndexFromFile(string path) {

            if (path == null) { throw new ArgumentNullException("path"); }

            string data = File.ReadAllText(path);
            try {
                return DeserializeAppEventCollectionIndex(data);
            }
            catch (InvalidOperationException ex) {
                throw new InvalidOperationException(string.Format("{0} File: {1}", ex.Message, path), ex);
            }
        }

        public static AppEventCollectionIndex DeserializeAppEventCollectionIndex(string data) {

            if (data == null) { throw new ArgumentNullException("data"); }

            AppEventCollectionIndex index;

            XmlSerializer serializer = new XmlSerializer(typeof(AppEventCollectionIndex));

            using (TextReader reader = new StringReader(data)) {
                index = (AppEventCollectionIndex)serializer.Deserialize(reader);
            }

            return index;
        }


        /// <summary>
        /// Same writer settings as SerializeAppEvent; because of the XmlElement attribute on
        /// Events, each event becomes an EC element directly under the AppEvents root, with no
        /// wrapping list element.
        /// </summary>
        public static string SerializeAppEvents(AppEventCollection appEventCollection) {

            if (appEventCollection == null) { throw new ArgumentNullException("appEventCollection"); }

            XmlSerializer serializer = new XmlSerializer(typeof(AppEventCollection));

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);     // supress xmlns:xsd and xmlns:xsi

            StringBuilder stringBuilder = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true, Encoding = Encoding.UTF8 })) {
                serializer.Serialize(writer, appEventCollection, namespaces);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same error handling as DeserializeAppEventCollectionIndexFromFile.
        /// </summary>
        public static AppEventCollection DeserializeAppEventsFromFile(string path) {

            if (path == null) { throw new ArgumentNullException("path"); }

            string data = File.ReadAllText(path);
            try {
                return DeserializeAppEvents(data);
            }
            catch (InvalidOperationException ex) {
                throw new InvalidOperationException(string.Format("{0} File: {1}", ex.Message, path), ex);
            }
        }

        public static AppEventCollection DeserializeAppEvents(string data) {

            if (data == null) { throw new ArgumentNullException("data"); }

            AppEventCollection appEventCollection;

            XmlSerializer serializer = new XmlSerializer(typeof(AppEventCollection));

            using (TextReader reader = new StringReader(data)) {
                appEventCollection = (AppEventCollection)serializer.Deserialize(reader);
            }

            return appEventCollection;
        }
    }
}
