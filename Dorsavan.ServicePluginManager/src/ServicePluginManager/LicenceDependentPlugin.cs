/*
 * Plugin base that does not start its worker thread unless the licence check passes, but still
 * returns the success code 0.
 */
using Dorsavan.Licence;

namespace Dorsavan.ServicePluginManager
{
    public class LicenceDependentPlugin : PluginCore
    {
        public override int Start()
        {
            if (!LicenceChecker.IsValid())
            {
                return 0;
            }

            return base.Start();
        }
    }
}
