/*
 * Holds string constants, each equal to its own name, so code can refer to these services by
 * constant rather than by string literal.
 */
using System;

namespace Dorsavan.Constants
{
    public class ServiceName
    {
        public const String DORSAVAN_LOG_SERVER = "DORSAVAN_LOG_SERVER";
        public const String DORSAVAN_SUBSCRIPTION_SERVER = "DORSAVAN_SUBSCRIPTION_SERVER";
        public const String DORSAVAN_CORE_SERVICE = "DORSAVAN_CORE_SERVICE";
        public const String DORSAVAN_RUNNING = "DORSAVAN_RUNNING";
    }
}
