/*
 * Maps each row of tbl_WebBrowsing to a browsing record. The user time frame, browser, domain,
 * protocol, location and IP address are kept as raw ids next to Duration.
 */
using FluentNHibernate.Mapping;
using Dorsavan.WaDbProvider.Entities;

namespace Dorsavan.WaDbProvider.Mappings
{
    public class WaDbWebBrowsingMap : ClassMap<WaDbWebBrowsing>
    {
        public WaDbWebBrowsingMap()
        {
            Table("tbl_WebBrowsing");
            Id(x => x.Id);
            Map(x => x.UserTimeFrameId);
            Map(x => x.BrowserId);
            Map(x => x.WebDomainId);
            Map(x => x.ProtocolId);
            Map(x => x.LocationId);
            Map(x => x.IpAddressId);
            Map(x => x.Duration);
        }
    }
}
