using Dorsavan.Configuration;

namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// Reply to a settings request: category entries, property sets and an integrity value.
    /// </summary>
    public class GetSettingResult
    {
        public CategoryIdVersionRegion[] CategoryIdVersionRegion { get; set; }
        public ConfigurationPropertySet[] ConfigurationPropertySet { get; set; }
        public byte[] Integrity { get; set; }
    }
}
