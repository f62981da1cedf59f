/*
 * Contract for announcing a named service's start and stop, and for checking or awaiting its
 * start.
 */
namespace Dorsavan.ServiceState
{
    public interface IServiceState
    {
        bool IsRunning(string serviceName);

        void NotifyOfStart(string serviceName);

        void NotifyOfStop(string serviceName);

        bool WaitForStart(string serviceName, int secondsTimeout);
    }
}
