/*
 * Contract the plugin server drives for each plugin: init, start, stop with optional wait, join,
 * and running status.
 */
namespace Dorsavan.ServicePluginManager
{
    public interface IPlugin
    {
        bool IsRunning();

        int Init();
        int Start();

        int Stop();
        int Stop(bool join);

        void Join(); // wait to die ! :)
    }
}
