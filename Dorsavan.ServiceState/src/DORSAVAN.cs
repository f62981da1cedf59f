namespace Dorsavan.ServiceState
{
    /// <summary>
    /// The names under which the services announce their state; the same values as
    /// Dorsavan.Constants.ServiceName.
    /// </summary>
    public static class DORSAVAN
    {
        public const string DORSAVAN_LOG_SERVER = Constants.ServiceName.DORSAVAN_LOG_SERVER;
        public const string DORSAVAN_SUBSCRIPTION_SERVER = Constants.ServiceName.DORSAVAN_SUBSCRIPTION_SERVER;
        public const string DORSAVAN_CORE_SERVICE = Constants.ServiceName.DORSAVAN_CORE_SERVICE;
        public const string DORSAVAN_RUNNING = Constants.ServiceName.DORSAVAN_RUNNING;
    }
}
