/*
 * Web browsing record for a user time frame. The browser, web domain, protocol, location and IP
 * address are referenced by integer Ids, and a Duration is kept alongside them. Members are
 * virtual for proxying, and Id has a protected setter. ToString prints all eight values in order.
 */
namespace Dorsavan.WaDbProvider.Entities
{
    public class WaDbWebBrowsing
    {
        public virtual int Id { get; protected set; }
        public virtual int UserTimeFrameId { get; set; }
        public virtual int BrowserId { get; set; }
        public virtual int WebDomainId { get; set; }
        public virtual int ProtocolId { get; set; }
        public virtual int LocationId { get; set; }
        public virtual int IpAddressId { get; set; }
        public virtual int Duration { get; set; }

        public override string ToString()
        {
            return string.Format(
                    "WaDbWebBrowsing: Id = {0}, UserTimeFrameId = {1}, BrowserId = {2}, WebDomainId = {3}, ProtocolId = {4}, LocationId = {5}, IpAddressId = {6}, Duration = {7}",
                    Id, UserTimeFrameId, BrowserId, WebDomainId, ProtocolId, LocationId, IpAddressId, Duration);
        }
    }
}
