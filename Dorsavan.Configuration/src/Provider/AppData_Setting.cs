namespace Dorsavan.Configuration.Provider
{
    /// <summary>
    /// Settings group for the setting distribution; it holds no item yet.
    /// </summary>
    public class AppData_Setting
    {
        private IConfigurationProvider _configuration;

        public AppData_Setting(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
    }
}
