/*
 * Supplies the core service's client list as one StringListItem, built on first read from the
 * provider given to the constructor and then reused.
 */
namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Client list for the core service ("AssemblyName;Version;Full.Class.Name"); by default the plug-ins it hosts.
    /// </summary>
    public class Local_CoreService
    {
        public StringListItem Clients
        {
            get
            {
                // The item is made only while _clients is null, so every later read returns the
                // same cached item.
                if (_clients == null)
                {
                    _clients = new StringListItem(_configuration, "local.coreService.clients#", new[] { "Dorsavan.Data2Db;1.0.0.0;Dorsavan.Data2Db.Data2DbPlugin", "Dorsavan.GarbageManager;1.0.0.0;Dorsavan.GarbageManager.GarbageManagerPlugin", "Dorsavan.Operator;1.0.0.0;Dorsavan.Operator.OperatorPlugin", "Dorsavan.SettingManager;1.0.0.0;Dorsavan.SettingManager.SettingManagerPlugin", "Dorsavan.UpdateManager;1.0.0.0;Dorsavan.UpdateManager.UpdateManagerPlugin", "Dorsavan.UsageStatisticsManager;1.0.0.0;Dorsavan.UsageStatisticsManager.UsageStatisticsManagerPlugin" });
                }
                return _clients;
            }
        }
        StringListItem _clients;

    private IConfigurationProvider _configuration;

    public Local_CoreService(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}
