/*
 * Receives Windows logon-session notifications through the ISensLogon and ISensLogon2 interfaces
 * and forwards some of them as operation events. The forwarding handlers each follow the same
 * path: write a trace line through LogUtils, split the full user name into domain and user, build
 * an OperationEvent, and send it through CommunicationFactory. A failed send is caught, traced and
 * reported through AppLogClient rather than rethrown. The one-argument Logon and Logoff and the
 * screen-saver handlers only trace, and the shell and session handlers do nothing. The only state
 * is the logoff timeout constant and a process-wide exception hook added by the constructor.
 */
namespace Dorsavan.Sens
{
    using System;
    using SensEvents;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.EnterpriseServices;
    using Dorsavan.Constants;
    using Dorsavan.SystemCommunication;
    using Dorsavan.AppLog;
    using System.Security.Principal;
    using Dorsavan.AppEvents;
    using System.ServiceModel;

    /// <summary>
    /// The fixed Guid and ProgId give the class a stable COM identity, and ClassInterfaceType.None
    /// means COM clients see only the implemented interfaces.
    /// </summary>
    [Guid("97AD08F9-0611-459c-B38E-08BF489E2AB3")]
    [ProgId("Dorsavan.Sens.Sens")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable]
    public class Sens : ISensLogon, ISensLogon2, IDisposable
    {
        /// <summary>
        /// Passed both to the event send and to the exception report in the session logoff handler;
        /// the unit is defined by those callees.
        /// </summary>
        private const int LOGOFF_SEND_TIMEOUT = 5;

        public Sens()
        {
            // The subscription is AppDomain-wide and is added once per construction, so with
            // several instances the static handler runs once for each.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is cast to Exception, so a non-Exception object here would make the
            // cast itself throw.
            AppLogClient.QuickSendException((Exception)args.ExceptionObject, true);
        }

        public void WriteDownUserName(string userName, string action)
        {
            // Writes one record under the "Sens" category with two key-value pairs: the action
            // label and the user name.
            LogUtils.WriteLog("Sens", "ActionType", action, "UserName", userName);
        }

        private void LogException(Exception ex)
        {
            AppLogClient.QuickSendException(ex);
        }

        /// <summary>
        /// Lets the caller attach extra properties, such as the raw user name, to the exception
        /// report.
        /// </summary>
        private void LogException(Exception ex, params Dorsavan.AppEvents.Property[] args)
        {
            AppLogClient.QuickSendException(ex, args);
        }

        #region ISensLogon Members

        public void DisplayLock(string fullUserName)
        {
            // The "- 1" and "- 3" markers bracket the handler, so a log containing only the first
            // marker shows that processing stopped between them.
            this.WriteDownUserName(fullUserName, "DisplayLock - 1");

            string userDomain, userName;
            // This runs outside the try block, so a parsing exception reaches the caller instead
            // of being logged.
            ParseFullUserName(fullUserName, out userDomain, out userName);

            int eventId = (int)Dorsavan.AppEvents.LogonEvents.DisplayLock;

            OperationEvent operationEvent = new OperationEvent(eventId, null
                , new Property("Cp.UserName", userName)
                , new Property("Cp.UserDomain", userDomain)
                );
            try
            {
                // Only the send is guarded; on failure a marker, the full exception text and a
                // report carrying the unparsed name are written.
                CommunicationFactory.SendEvent(operationEvent);
            }
            catch (Exception ex)
            {
                this.WriteDownUserName(fullUserName, "Chyba: DisplayLock");
                this.WriteDownUserName(fullUserName, ex.ToString());
                LogException(ex, new Property("FullUserName", fullUserName));
            }
            // Written whether or not the send succeeded.
            this.WriteDownUserName(fullUserName, "DisplayLock - 3 ");
        }

        public void DisplayUnlock(string fullUserName)
        {
            this.WriteDownUserName(fullUserName, "DisplayUnlock - 1");

            string userDomain, userName;
            ParseFullUserName(fullUserName, out userDomain, out userName);

            // Same flow as DisplayLock, with the unlock event id.
            int eventId = (int)Dorsavan.AppEvents.LogonEvents.DisplayUnlock;

            OperationEvent operationEvent = new OperationEvent(eventId, null
                , new Property("Cp.UserName", userName)
                , new Property("Cp.UserDomain", userDomain)
                );
            try
            {
                CommunicationFactory.SendEvent(operationEvent);
            }
            catch (Exception ex)
            {
                this.WriteDownUserName(fullUserName, "Chyba: DisplayUnlock");
                this.WriteDownUserName(fullUserName, ex.ToString());
                LogException(ex, new Property("FullUserName", fullUserName));
            }
            this.WriteDownUserName(fullUserName, "DisplayUnlock - 3 ");
        }

        public void Logon(string fullUserName)
        {
            // Only traces; the logon event itself is sent by the ISensLogon2 overload that also
            // receives the session id.
            this.WriteDownUserName(fullUserName, "Logon");
        }

        public void Logoff(string bstrUserName)
        {
            this.WriteDownUserName(bstrUserName, "Logoff");
        }

        public void StartScreenSaver(string fullUserName)
        {
            this.WriteDownUserName(fullUserName, "StartScreenSaver");
        }

        public void StartShell(string fullUserName)
        {
            //do nothing
        }

        public void StopScreenSaver(string fullUserName)
        {
            this.WriteDownUserName(fullUserName, "StopScreenSaver");
        }
        #endregion

        #region ISensLogon2 Members


        public void Logon(string fullUserName, uint sessionId)
        {
            this.WriteDownUserName(fullUserName, "Logon2 - 1 ");

            string userDomain, userName;
            ParseFullUserName(fullUserName, out userDomain, out userName);

            int eventId = (int)Dorsavan.AppEvents.LogonEvents.UserLogon;

            // The session id is sent as the Cp.UserId string property.
            OperationEvent operationEvent = new OperationEvent(eventId, null
                , new Property("Cp.UserName", userName)
                , new Property("Cp.UserDomain", userDomain)
                , new Property("Cp.UserId", sessionId.ToString()));
            try
            {
                CommunicationFactory.SendEvent(operationEvent);
            }
            catch (Exception ex)
            {
                this.WriteDownUserName(fullUserName, "Chyba: Logon2");
                this.WriteDownUserName(fullUserName, ex.ToString());
                // The unchecked cast maps large session ids to negative numbers, for example
                // 4294967295 becomes -1.
                LogException(ex, new Property("FullUserName", fullUserName), new Property("SessionId", (int)sessionId));
            }
            this.WriteDownUserName(fullUserName, "Logon2-end 3 " + sessionId.ToString());
        }

        public void Logoff(string fullUserName, uint sessionId)
        {
            this.WriteDownUserName(fullUserName, "Logoff2 - 1 ");

            string userDomain, userName;
            ParseFullUserName(fullUserName, out userDomain, out userName);

            int eventId = (int)Dorsavan.AppEvents.LogonEvents.UserLogoff;

            OperationEvent operationEvent = new OperationEvent(eventId, null
                , new Property("Cp.UserName", userName)
                , new Property("Cp.UserDomain", userDomain)
                , new Property("Cp.UserId", sessionId.ToString()));
            try
            {
                // This is the only send that uses the timeout overload.
                CommunicationFactory.SendEvent(operationEvent, LOGOFF_SEND_TIMEOUT);
            }
            catch (Exception ex)
            {
                this.WriteDownUserName(fullUserName, ex.ToString());
                // Unlike the other handlers, the report carries no user properties and no marker
                // line is written first.
                AppLogClient.QuickSendException(ex, LOGOFF_SEND_TIMEOUT);
            }
            this.WriteDownUserName(fullUserName, "Logoff2-end 3 " + sessionId.ToString());
        }

        public void PostShell(string fullUserName, uint sessionId)
        {
            //do nothing
        }

        public void SessionDisconnect(string fullUserName, uint sessionId)
        {
            //do nothing
        }

        public void SessionReconnect(string fullUserName, uint sessionId)
        {
            //do nothing
        }

        #endregion

        /// <summary>
        /// Split is limited to two parts, so only the first backslash separates: "DOMAIN\a\b" gives
        /// domain "DOMAIN" and user "a\b", while "alice" gives an empty domain and user "alice". An
        /// empty string yields an empty user name, and a null argument throws.
        /// </summary>
        private static void ParseFullUserName(string fullUserName, out string userDomain, out string userName)
        {
            //string = "DOMAIN\user"
            string[] splitted = fullUserName.Split(new char[] { '\\' }, 2);

            if (splitted.Length > 1)
            {
                userDomain = splitted[0];
                userName = splitted[1];
            }
            else
            {
                userDomain = string.Empty;
                userName = splitted[0];
            }
        }

        /// <summary>
        /// Holds no resources and leaves the UnhandledException subscription in place.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
