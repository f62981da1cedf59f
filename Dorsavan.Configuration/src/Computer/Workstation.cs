using System;
using System.Runtime.Serialization;
using System.Text;
using Dorsavan.Configuration.Provider;

namespace Dorsavan.Configuration.Computer
{
    /// <summary>
    /// Describes this computer as the local.workstation settings name it; it travels with the
    /// events and the client management calls.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Workstation
    {
        [DataMember]
        public string WorkstationCode { get; set; }

        [DataMember]
        public string WorkstationName { get; set; }

        [DataMember]
        public string Wsid { get; set; }

        [DataMember]
        public string Dsid { get; set; }

        [DataMember]
        public string WorkgroupName { get; set; }

        /// <summary>
        /// Fills the description from the local settings of this computer.
        /// </summary>
        public Workstation()
            : this(new ConfigurationProvider())
        {
        }

        public Workstation(IConfigurationProvider configuration)
        {
            Local_Workstation local = configuration.Local.Workstation;
            WorkstationCode = local.WorkstationCode.GetValue();
            WorkstationName = local.WorkstationName.GetValue();
            Wsid = local.Wsid.GetValue();
            Dsid = local.Dsid.GetValue();
            WorkgroupName = local.WorkgroupName.GetValue();
        }

        /// <summary>
        /// The canonical bytes for integrity hashes: the fields in a fixed order, each closed by a
        /// NUL, as UTF-8.
        /// </summary>
        public byte[] GetBytes()
        {
            var text = new StringBuilder();
            foreach (string field in new[] { WorkstationCode, WorkstationName, Wsid, Dsid, WorkgroupName })
            {
                text.Append(field).Append('\0');
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }
    }
}
