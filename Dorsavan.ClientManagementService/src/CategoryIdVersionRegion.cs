namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// One settings set of a GetSetting reply (CateIdVersRegi): its category, version and the regex
    /// of the settings it covers.
    /// </summary>
    public class CategoryIdVersionRegion
    {
        public string Id { get; set; }
        public string Regex { get; set; }
        public string ServerVersion { get; set; }

        public override string ToString()
        {
            return string.Format("{0};{1};{2}", Id, ServerVersion, Regex);
        }
    }
}
