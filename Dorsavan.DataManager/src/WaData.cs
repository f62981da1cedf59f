using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorsavan.DataManager
{
    /// <summary>
    /// The statistics of one user on one workstation in one time frame: the payload of event 2000
    /// that Data2Db imports into WaDb. The times are strings in the invariant culture.
    /// </summary>
    [DataContract]
    public class WaData
    {
        [DataMember] public string WorkstationDomain { get; set; }
        [DataMember] public Guid WorkstationId { get; set; }
        [DataMember] public string WorkstationWsid { get; set; }
        [DataMember] public string WorkstationDsid { get; set; }
        [DataMember] public string WorkstationName { get; set; }
        [DataMember] public string Workgroup { get; set; }
        [DataMember] public string DateTimeFrom { get; set; }
        [DataMember] public string DateTimeTo { get; set; }
        [DataMember] public string UserDomain { get; set; }
        [DataMember] public string UserSid { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public PauseSummary Pause { get; set; }
        [DataMember] public List<AppSummary> ForegroundApplication { get; set; }
        [DataMember] public List<WebSummary> WebBrowsing { get; set; }
        [DataMember] public List<ChronologyData> ComputerUserChronology { get; set; }
    }

    /// <summary>
    /// Time in one foreground application; equal when all its names are equal.
    /// </summary>
    [DataContract]
    public class AppSummary : StatisticSummary
    {
        [DataMember] public string ApplicationDriveName { get; set; }
        [DataMember] public string ApplicationDirectory { get; set; }
        [DataMember] public string ApplicationName { get; set; }
        [DataMember] public string ProductName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Copyright { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as AppSummary;
            return other != null && ApplicationDriveName == other.ApplicationDriveName && ApplicationDirectory == other.ApplicationDirectory
                && ApplicationName == other.ApplicationName && ProductName == other.ProductName
                && Description == other.Description && Copyright == other.Copyright;
        }

        public override int GetHashCode()
        {
            return (ApplicationDirectory + "|" + ApplicationName + "|" + ProductName).GetHashCode();
        }
    }

    /// <summary>
    /// Time on one web domain in one browser; equal when all its names are equal.
    /// </summary>
    [DataContract]
    public class WebSummary : StatisticSummary
    {
        [DataMember] public string BrowserId { get; set; }
        [DataMember] public string WebDomain { get; set; }
        [DataMember] public string WebProtocol { get; set; }
        [DataMember] public string WebLocation { get; set; }
        [DataMember] public string WebIpAddress { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as WebSummary;
            return other != null && BrowserId == other.BrowserId && WebDomain == other.WebDomain && WebProtocol == other.WebProtocol
                && WebLocation == other.WebLocation && WebIpAddress == other.WebIpAddress;
        }

        public override int GetHashCode()
        {
            return (BrowserId + "|" + WebDomain).GetHashCode();
        }
    }

    /// <summary>
    /// One logon, logoff, lock, unlock (1000-1003), system start or end (1903, 1904) and its time.
    /// </summary>
    [DataContract]
    public class ChronologyData
    {
        [DataMember] public int IdAction { get; set; }
        [DataMember] public DateTime Time { get; set; }
    }
}
