namespace Dorsavan.AppEvents {

    /// <summary>
    /// The session events that the SENS subscriber sends on the system bus.
    /// </summary>
    public enum LogonEvents {
        UserLogon = 1000,
        UserLogoff = 1001,
        DisplayLock = 1002,
        DisplayUnlock = 1003
    }

    /// <summary>
    /// Ids of the time-stamped session events: the SYSTEM_ ids are the ones received from the
    /// system bus, the USER_ ids the ones logged, each with the same value as its LogonEvents id.
    /// </summary>
    public enum TimestampId {
        SYSTEM_LOGON = LogonEvents.UserLogon,
        USER_LOGON = LogonEvents.UserLogon,
        SYSTEM_LOGOFF = LogonEvents.UserLogoff,
        USER_LOGOFF = LogonEvents.UserLogoff,
        SYSTEM_SESSIONLOCK = LogonEvents.DisplayLock,
        USER_LOCK = LogonEvents.DisplayLock,
        SYSTEM_SESSIONUNLOCK = LogonEvents.DisplayUnlock,
        USER_UNLOCK = LogonEvents.DisplayUnlock,
        /// <summary>Repeated while the session stays locked.</summary>
        CP_SENSOR_LOCK = 1901,
        /// <summary>Repeated while the sensor runs.</summary>
        CP_SENSOR_RUN = 1905
    }

    /// <summary>
    /// Ids of the application events of the services.
    /// </summary>
    public enum AppEventPriorityEnum {
        AEP_ServiceStart = 3,
        AEP_ServiceStop = 4
    }

    /// <summary>
    /// Ids of the application events of the services, as the system service names them.
    /// </summary>
    public enum ApplBaseAppEvents {
        ServiceStart = AppEventPriorityEnum.AEP_ServiceStart,
        ServiceStop = AppEventPriorityEnum.AEP_ServiceStop
    }

    /// <summary>
    /// Ids of the events on the system bus.
    /// </summary>
    public static class EventFactory {
        public static class EVENT_ID {
            /// <summary>The program runs for the first time on this computer.</summary>
            public const int FIRST_RUN = 1910;
        }
    }

    /// <summary>
    /// Ids of the events that the log server writes, by event type.
    /// </summary>
    public static class AppEventStatusCode {
        public enum Log {
            ServiceStart = AppEventPriorityEnum.AEP_ServiceStart,
            ServiceEnd = AppEventPriorityEnum.AEP_ServiceStop
        }

        public enum DORSAVANTrayStart {
            SystemStart = 1903,
            SystemEnd = 1904
        }

        /// <summary>
        /// Entering sleep starts a pause and leaving it ends the pause.
        /// </summary>
        public enum Sleep {
            SystemEnter = 1900,
            SystemExit = 1902
        }
    }
}
