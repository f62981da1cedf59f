namespace Dorsavan.ClientManagementService
{
    /// <summary>
    /// One "id;version" entry (CateIdVers) of a GetSetting request.
    /// </summary>
    public class CategoryVersionParameter
    {
        public string Id { get; set; }
        public string ServerVersion { get; set; }
    }
}
