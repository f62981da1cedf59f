/*
 * Gathers five workstation identity settings under the local.workstation key path: name, wsid,
 * dsid, workgroup name and code. Each property is a string item created on its first read with
 * string.Empty as the third argument, then cached in its own field. The items are independent, so
 * reading one never builds another. All of them go to the single provider stored by the
 * constructor.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local_Workstation
    {
        /// <summary>
        /// Set only in the constructor and passed unchanged to every item; no null check is made
        /// here.
        /// </summary>
        private IConfigurationProvider _configuration;

        private StringItem _workstationName;
        public StringItem WorkstationName
        {
            get
            {
                if (_workstationName == null)
                {
                    _workstationName = new StringItem(_configuration, "local.workstation.workstationName", string.Empty);
                }
                return _workstationName;
            }
        }

        private StringItem _wsid;
        public StringItem Wsid
        {
            get
            {
                if (_wsid == null)
                {
                    // The key segment is kept exactly as wsid, matching the property name in lower
                    // case.
                    _wsid = new StringItem(_configuration, "local.workstation.wsid", string.Empty);
                }
                return _wsid;
            }
        }

        private StringItem _dsid;
        public StringItem Dsid
        {
            get
            {
                if (_dsid == null)
                {
                    _dsid = new StringItem(_configuration, "local.workstation.dsid", string.Empty);
                }
                return _dsid;
            }
        }

        private StringItem _workgroupName;

        public StringItem WorkgroupName
        {
            get
            {
                if (_workgroupName == null)
                {
                    _workgroupName = new StringItem(_configuration, "local.workstation.workgroupName", string.Empty);
                }
                return _workgroupName;
            }
        }

        private StringItem _workstationCode;

        public StringItem WorkstationCode
        {
            get
            {
                if (_workstationCode == null)
                {
                    _workstationCode = new StringItem(_configuration, "local.workstation.workstationCode", string.Empty);
                }
                return _workstationCode;
            }
        }


        /// <summary>
        /// Only stores the provider; no item exists until a property is read.
        /// </summary>
        public Local_Workstation(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
    }
}
