using System;
using System.Collections.Generic;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Constants;
using Dorsavan.Licence;
using Dorsavan.SystemCommunication;
using System.Timers;
using Dorsavan.ServicePluginManager;

namespace Dorsavan.SensMonitor
{
    /// <summary>
    /// Turns session events forwarded by the service into user session events, and sends periodic
    /// running and locked events.
    /// </summary>
    internal class SensMonitorPlugin : LicenceDependentPlugin, IEventReceiver
    {
        private const int REFRESH_INTERVAL = 5 * 1000;
        /// <summary>
        /// Passed to SendEvent for logoff events only, so the send can wait before the session
        /// ends.
        /// </summary>
        private const int LOGOFF_SEND_TIMEOUT = 5;

        private AppEvent lockedEvent;
        private System.Timers.Timer lockedLogTimer;

        private AppEvent runningEvent;
        private System.Timers.Timer runningLogTimer;

        public SensMonitorPlugin()
        {
            ModuleName = "SensMonitor";
        }

        public override int Init()
        {
            // Without a valid licence, no timers are created and no subscription is made, yet Init
            // still reports 0.
            if (!LicenceChecker.IsValid())
            {
                return 0;
            }
            return InitIntern();
        }

        /// <summary>
        /// The init past the licence check.
        /// </summary>
        internal int InitIntern()
        {
            // Stays 0 because no step below changes it.
            int rval = 0;
            WriteLog(ModuleName + " init start");

            // Initialize lockLogging
            lockedLogTimer = new System.Timers.Timer(30 * 60 * 1000);
            lockedLogTimer.Elapsed += new ElapsedEventHandler(_lockedLogTimer_Elapsed);

            // Initialize runningLogging
            runningLogTimer = new System.Timers.Timer(Common.SYSTEMRUNNING_LOG_INTERVAL);
            runningLogTimer.Elapsed += new ElapsedEventHandler(_runningLogTimer_Elapsed);
            // Built once and sent again on every running tick. Only the locked event carries the
            // user's details.
            runningEvent = AppLogClient.CreateWaEvent(
                (int)TimestampId.CP_SENSOR_RUN, null,
                new Property("Cp.Continuous", true.ToString())
            );

            // Subscribe last so that ReceiveEvent cannot run before both timers exist, since
            // LogSensEvent uses lockedLogTimer.
            CommunicationFactory.GetForwarder().AddSubscription(this);

            WriteLog(ModuleName + " init end");
            return rval;
        }

        public override void Run(object objParam)
        {
            #region Run

            WriteLog("SensMonitor - start");
            // Start time for periodically logging SensMonitor is installed
            runningLogTimer.Start();

            // Blocks until the plugin is told to stop. The running timer keeps firing on pool
            // threads meanwhile.
            DieSignal.WaitOne();
            // Stop running logging
            runningLogTimer.Stop();
            Uninit();
            WriteLog("SensMonitor - end");

            #endregion
        }

        public void Uninit()
        {
            // Unsubscribe before disposing the timers so that no new event reaches LogSensEvent
            // after lockedLogTimer is set to null.
            CommunicationFactory.GetForwarder().RemoveSubscription(this);
            if (runningLogTimer != null)
            {
                runningLogTimer.Dispose();
                runningLogTimer = null;
            }
            if (lockedLogTimer != null)
            {
                lockedLogTimer.Dispose();
                lockedLogTimer = null;
            }
        }

        #region settings


        /// <summary>
        /// Logs a running event periodically
        /// </summary>
        private void _runningLogTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Aplication is running
            LogEvent(runningEvent);
        }

        /// <summary>
        /// Logs a lock event periodically
        /// </summary>
        private void _lockedLogTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed can still fire once after Stop or after lockedEvent is cleared on unlock.
            // Stopping here ends the repeat instead of sending a null event. The field is read once,
            // as an unlock may clear it meanwhile.
            AppEvent locked = lockedEvent;
            if (locked == null)
            {
                // Should not happen, but to be sure stop periodic lock event logging
                lockedLogTimer.Stop();
                return;
            }
            
            LogEvent(locked);
        }

        #endregion


        #region IEventReceiver Members

        public void ReceiveEvent(OperationEvent operationEvent)
        {
            // Checked on every event, not only in Init, so events stop being logged once the
            // licence is no longer valid.
            if (!LicenceChecker.IsValid())
            {
                return;
            }
            ReceiveEventIntern(operationEvent);
        }

        /// <summary>
        /// The receive past the licence check.
        /// </summary>
        internal void ReceiveEventIntern(OperationEvent operationEvent)
        {
            try
            {

                if (operationEvent == null)
                {
                    return;
                }

                WriteLog("SensMonitor - dostal jsem zpravu id: " + operationEvent.Id);


                // Only the four system session events are handled. Any other id is logged and
                // ignored.
                switch (operationEvent.Id)
                {
                    case (int)TimestampId.SYSTEM_LOGON:
                        {
                            WriteLog("SensMonitor - USER_LOGON");

                            int sessionId;
                            string userDomain;
                            string userName;
                            string userSid;
                            GetUserInfo(operationEvent, out sessionId, out userDomain, out userName, out userSid);
                            LogSensEvent((int)TimestampId.USER_LOGON, sessionId, userDomain, userName, userSid);
                            WriteLog("SensMonitor - zprava end");
                            break;
                        }

                    case (int)TimestampId.SYSTEM_LOGOFF:
                        {
                            WriteLog("SensMonitor - USER_LOGOFF");

                            int sessionId;
                            string userDomain;
                            string userName;
                            string userSid;
                            GetUserInfo(operationEvent, out sessionId, out userDomain, out userName, out userSid);
                            LogSensEvent((int)TimestampId.USER_LOGOFF, sessionId, userDomain, userName, userSid);
                            
                            // Logoff is the only case that flushes the client queue, so that
                            // events queued earlier also leave before the session ends.
                            using (AppLogClient appLogClient = new AppLogClient()) 
                            {
                                // force flushing data from client queue because user is logging off and need to send as soon as possible
                                appLogClient.FlushData(AppEventType.AppLogEvent, 0);
                            }

                            WriteLog("SensMonitor - zprava end");
                            break;
                        }



                    case (int)TimestampId.SYSTEM_SESSIONLOCK:
                        {
                            WriteLog("SensMonitor - USER_LOCK");

                            int sessionId;
                            string userDomain;
                            string userName;
                            string userSid;
                            GetUserInfo(operationEvent, out sessionId, out userDomain, out userName, out userSid);
                            LogSensEvent((int)TimestampId.USER_LOCK, sessionId, userDomain, userName, userSid);
                            WriteLog("SensMonitor - zprava end");
                            break;
                        }

                    case (int)TimestampId.SYSTEM_SESSIONUNLOCK:
                        {
                            WriteLog("SensMonitor - USER_UNLOCK");

                            int sessionId;
                            string userDomain;
                            string userName;
                            string userSid;
                            GetUserInfo(operationEvent, out sessionId, out userDomain, out userName, out userSid);
                            LogSensEvent((int)TimestampId.USER_UNLOCK, sessionId, userDomain, userName, userSid);
                            WriteLog("SensMonitor - zprava end");
                            break;
                        }


                }
                WriteLog("SensMonitor - ReceiveEvent END");
            }
            catch (Exception ex)
            {
                // Any failure, such as a non-numeric Cp.UserId, is logged and reported here, so
                // the forwarder never sees an exception.
                WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        public void CancelSubscription()
        {
            WriteLog("SensMonitorPlugin.CancelSubscription() start");
        }

        #endregion




        /// <summary>
        /// Gets the parts of the username and SID from an OperationEvent
        /// </summary>
        /// <param name="operationEvent">The OperationEvent passed to this plugin by the service</param>
        /// <param name="sessionId">found idSession</param>
        /// <param name="userDomain">Found userDomain</param>
        /// <param name="userName">Found username</param>
        /// <param name="userSid">Found userSid</param>
        private static void GetUserInfo(OperationEvent operationEvent, out int sessionId, out string userDomain, out string userName, out string userSid)
        {
            // The SID is looked up by domain and name, so it depends on both properties being
            // present in the event.
            GetUserInfo(operationEvent.PropertyCollection, out sessionId, out userDomain, out userName);

            userSid = UserInfo.GetUserSid(userDomain, userName);
        }
        private static void GetUserInfo(List<Property> propertyCollection, out int sessionId, out string userDomain, out string userName)
        {
            // Defaults when a property is missing: session -1 and empty strings. These values are
            // logged and sent as they are.
            sessionId = -1;
            userDomain = string.Empty;
            userName = string.Empty;

            // If a name appears more than once, the last value wins.
            foreach (Property property in propertyCollection)
            {
                if (property.Name == "Cp.UserId")
                {
                    // Throws on a non-numeric value. The caller's catch then drops the whole
                    // event.
                    sessionId = Convert.ToInt32(property.Value);
                }

                if (property.Name == "Cp.UserName")
                {
                    userName = property.Value;
                }

                if (property.Name == "Cp.UserDomain")
                {
                    userDomain = property.Value;
                }
            }

        }


        /// <summary>
        /// Logs a user session event as an AppEvent
        /// </summary>
        /// <param name="eventId">The id of the event to log</param>
        /// <param name="sessionId">The session id of the user</param>
        /// <param name="userDomain">The domain of the user</param>
        /// <param name="userName">The name of the user</param>
        /// <param name="userSid">The SID of the user</param>
        private void LogSensEvent(int eventId, int sessionId, string userDomain, string userName, string userSid)
        {
            WriteLog("SensMonitor - session id: " + sessionId);
            WriteLog("SensMonitor - user domain: " + userDomain);
            WriteLog("SensMonitor - user name: " + userName);
            WriteLog("SensMonitor - user SID: " + userSid);

            // Init new event
            AppEvent appEvent = CreateSensEvent(eventId, sessionId, userDomain, userName, userSid);


            // Stop the repeat before sending the unlock or logoff, so no further locked event follows it.
            if (appEvent.Id == (int)TimestampId.USER_UNLOCK || appEvent.Id == (int)TimestampId.USER_LOGOFF)
            {
                lockedLogTimer.Stop();
                lockedEvent = null;
            }
            // Logoff goes through the send with a timeout inside LogEvent. Everything else is sent
            // without one.
            LogEvent(appEvent);

            // If lock event, start periodical logging by restarting timer
            if (appEvent.Id == (int)TimestampId.USER_LOCK)
            {
                // Built from the lock's own user data. For example, a lock in session 2 repeats as
                // CP_SENSOR_LOCK with Cp.UserId 2 every 30 minutes.
                lockedEvent = CreateSensEvent((int)TimestampId.CP_SENSOR_LOCK, sessionId, userDomain, userName, userSid);
                lockedEvent.PropertyCollection.Add(new Property("Cp.Continuous", true.ToString()));
                
                // The first repeat comes 30 minutes after the lock, not at once. A second lock
                // replaces the event, and the timer keeps its running interval.
                lockedLogTimer.Start();
            }
        }

        private static AppEvent CreateSensEvent(int eventId, int sessionId, string userDomain, string userName, string userSid)
        {
            Property[] properties = new Property[4];
            // The order here decides the property order in the sent event. GetUserInfo matches
            // properties by name and ignores their order.
            properties[0] = new Property("Cp.UserId", sessionId);
            properties[1] = new Property("Cp.UserDomain", userDomain);
            properties[2] = new Property("Cp.UserName", userName);
            properties[3] = new Property("Cp.UserSid", userSid);
            
            return AppLogClient.CreateWaEvent(eventId, null, properties);
        }

        private static void LogEvent(AppEvent appEvent)
        {
            using (AppLogClient client = new AppLogClient())
            {
                // Matched by event id, so only USER_LOGOFF events use LOGOFF_SEND_TIMEOUT.
                if (appEvent.Id == (int)TimestampId.USER_LOGOFF)
                {
                    // On logoff we have to try to send it and wait enough to send event before log off
                    client.SendEvent(appEvent, LOGOFF_SEND_TIMEOUT);
                }
                else
                {
                    client.SendEvent(appEvent);
                }
            }
        }
    }
}
