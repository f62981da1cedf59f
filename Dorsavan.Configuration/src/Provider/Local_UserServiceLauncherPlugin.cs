/*
 * Exposes the user service launcher plugin's path setting as a string item keyed under
 * local.userServiceLauncherPlugin and created on first read.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Local_UserServiceLauncherPlugin
    {
        private IConfigurationProvider _configuration;
        
        private StringItem _pathToUserService;
        public StringItem PathToUserService
        {
            // Null is passed as the third argument, where the other local groups pass
            // string.Empty.
            get { return _pathToUserService ?? (_pathToUserService = new StringItem(_configuration, "local.userServiceLauncherPlugin.pathToUserService", null)); }
        }

        public Local_UserServiceLauncherPlugin(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }
    }
}
