/*
 * Publishes and queries per-service start state shared between processes. NotifyOfStart raises a
 * service's state (events on Windows, a process-id file under Mono) and NotifyOfStop clears it.
 * IsRunning and WaitForStart only read that state, so any number of processes can poll while one
 * process announces. Event handles opened by NotifyOfStart are kept in a static dictionary shared
 * by all instances for the life of the process, which keeps the named events alive after the call
 * returns. Each public method chooses the Mono or Windows path from the same flag on every call.
 */
using Dorsavan.Constants;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Dorsavan.ServiceState
{
    /// <summary>
    /// Signals service state across processes through named kernel events in the Global namespace,
    /// one "_OK" and one "_RUNNING" event per service. Under Mono, where named events do not cross
    /// processes, a state file per service in a shared folder holds the id of the announcing
    /// process instead; it counts only while that process lives, as the events live only while
    /// their creator holds them.
    /// </summary>
    public class ServiceState : IServiceState
    {
        private const string GLOBAL_PREFIX = @"Global\";
        private const string IS_RUNNING_SUFFIX = "_RUNNING";
        private const string IS_OK_SUFFIX = "_OK";
        /// <summary>
        /// Optional sink for exceptions caught in NotifyOfStop; when it is null those exceptions go
        /// only to LogUtils.
        /// </summary>
        public static ILogger Logger;

        /// <summary>
        /// NotifyOfStart creates this folder on demand, and processes see the same states only if
        /// they resolve the same temp path.
        /// </summary>
        private static readonly string STATE_FOLDER = Path.Combine(Path.GetTempPath(), "Dorsavan.ServiceState");

        private static readonly object _activeHandlesLock = new object();
        /// <summary>
        /// Handles keyed by full event name, held open so each named event outlives the
        /// NotifyOfStart call that created it; this class never removes entries.
        /// </summary>
        private static Dictionary<string, EventWaitHandle> _activeHandles;
        /// <summary>
        /// Time of the latest NotifyOfStart per service name on Windows; each repeat call
        /// overwrites it.
        /// </summary>
        private static Dictionary<string, DateTime> _serviceStartTimeDictionary;
        private static readonly object _serviceStartTimeDictionaryLock = new object();

        public ServiceState()
        {
            // The first instance creates the static collections, each under its own lock, so
            // concurrent constructors cannot each create one and lose entries.
            lock (_activeHandlesLock)
            {
                if (_activeHandles == null)
                {
                    _activeHandles = new Dictionary<string, EventWaitHandle>();
                }
            }
            lock (_serviceStartTimeDictionaryLock)
            {
                if (_serviceStartTimeDictionary == null)
                {
                    _serviceStartTimeDictionary = new Dictionary<string, DateTime>();
                }
            }
        }

        public bool IsRunning(string serviceName)
        {
            // Under Mono only the state file counts and no event is consulted.
            if (Constants.Wcf.WcfObject.IsMono)
                return IsStateFileRunning(serviceName);

            var handleNameIsRunning = GLOBAL_PREFIX + serviceName + IS_RUNNING_SUFFIX;
            return IsEventSignaled(handleNameIsRunning);
        }

        public bool WaitForStart(string serviceName)
        {
            // -1 means no limit in both the Mono and the Windows path.
            return WaitForStart(serviceName, -1);
        }

        public bool WaitForStart(string serviceName, int secondsTimeout)
        {
            if (Constants.Wcf.WcfObject.IsMono)
            {
                // Polls every 100 ms until the file names a live process. With 5 seconds the
                // deadline is now plus 5 s, about 50 polls; 0, or any negative value other than
                // -1, gives a deadline already passed, so one check decides.
                var deadline = secondsTimeout == -1 ? DateTime.MaxValue : DateTime.Now.AddSeconds(secondsTimeout);
                while (!IsStateFileRunning(serviceName))
                {
                    if (DateTime.Now >= deadline)
                        return false;
                    Thread.Sleep(100);
                }
                return true;
            }

            var handleNameIsRunning = GLOBAL_PREFIX + serviceName + IS_RUNNING_SUFFIX;

            EventWaitHandle eventIsRunning = null;

            try
            {
                // Phase one counts down in whole seconds while the event does not exist yet. With
                // secondsTimeout 3 and no event, three failed opens with a 1 s sleep each bring
                // currentSecond to 0, and the method returns false.
                var currentSecond = secondsTimeout;
                do
                {
                    try
                    {
                        // Synchronize is enough to wait on the event; success ends the countdown.
                        eventIsRunning = EventWaitHandle.OpenExisting(handleNameIsRunning, EventWaitHandleRights.Synchronize);
                        currentSecond = 0;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(1000);
                        // With no limit the loop retries once a second until the event appears.
                        if (secondsTimeout == -1)
                            continue;

                        currentSecond--;
                    }
                } while (secondsTimeout == -1 ? eventIsRunning == null : currentSecond > 0);

                if (eventIsRunning == null)
                    return false;

                // Phase two waits with the full timeout again, so with 3 seconds the call can take
                // about 3 s to find the event plus 3000 ms for it to be set. A value of 0 makes
                // one open attempt and then only tests the current state.
                var timeOutInMilliseconds = secondsTimeout == -1 ? -1 : secondsTimeout * 1000;

                return eventIsRunning.WaitOne(timeOutInMilliseconds, false);
            }
            catch (Exception ex)
            {
                // Any exception from the wait, such as WaitOne rejecting a negative timeout other
                // than -1, is logged and reported as not started.
                WriteLog(ex);
                return false;
            }
            finally
            {
                // Closing drops only this process's handle; the event lives on while its creator
                // keeps its own handle.
                if (eventIsRunning != null)
                    eventIsRunning.Close();
            }
        }

        public void NotifyOfStart(string serviceName)
        {
            if (Constants.Wcf.WcfObject.IsMono)
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(STATE_FOLDER);
                // Overwrites any earlier file, so the latest caller's process id wins.
                File.WriteAllText(GetStateFile(serviceName), Process.GetCurrentProcess().Id.ToString());
                WriteLog("StateFileSet: " + serviceName);
                return;
            }

            var handleNameOk = GLOBAL_PREFIX + serviceName + IS_OK_SUFFIX;
            var handleNameIsRunning = GLOBAL_PREFIX + serviceName + IS_RUNNING_SUFFIX;

            bool createdNew;
            // If a handle to this name already exists anywhere, the existing event is opened and
            // the security argument has no effect; createdNew is not read.
            var eventOk = CreateEventWaitHandle(handleNameOk, out createdNew);

            // A repeat NotifyOfStart for the same service closes the duplicate handle and reuses
            // the stored one, so the dictionary keeps one handle per name.
            lock (_activeHandlesLock)
                if (!_activeHandles.ContainsKey(handleNameOk)) _activeHandles.Add(handleNameOk, eventOk);
                else { eventOk.Close(); eventOk = _activeHandles[handleNameOk]; }

            // The OK event is set before the running event, and nothing in this class resets it.
            eventOk.Set();
            WriteLog("EventSet: " + handleNameOk);

            var eventIsRunning = CreateEventWaitHandle(handleNameIsRunning, out createdNew);

            lock (_activeHandlesLock)
                if (!_activeHandles.ContainsKey(handleNameIsRunning)) _activeHandles.Add(handleNameIsRunning, eventIsRunning);
                else { eventIsRunning.Close(); eventIsRunning = _activeHandles[handleNameIsRunning]; }

            lock (_serviceStartTimeDictionaryLock)
            {
                if (_serviceStartTimeDictionary.ContainsKey(serviceName))
                {
                    _serviceStartTimeDictionary[serviceName] = DateTime.Now;
                }
                else
                {
                    _serviceStartTimeDictionary.Add(serviceName, DateTime.Now);
                }
            }

            // Set last, after the start time is recorded; as a manual-reset event it releases
            // every current and later waiter until NotifyOfStop resets it.
            eventIsRunning.Set();
            WriteLog("EventSet: " + handleNameIsRunning);
        }

        public void NotifyOfStop(string serviceName)
        {
            var handleNameIsRunning = GLOBAL_PREFIX + serviceName + IS_RUNNING_SUFFIX;

            try
            {
                if (Constants.Wcf.WcfObject.IsMono)
                {
                    // File.Delete does not throw for an absent file, so stopping a service that
                    // never announced itself passes quietly here.
                    File.Delete(GetStateFile(serviceName));
                    WriteLog("StateFileDeleted: " + serviceName);
                    return;
                }

                // Reset needs Modify, which CreateEventWaitHandle does not grant to World, so a
                // process running as another account than the creator can fail to open the event.
                var eventWaitHandleRights = EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize;

                // If no process holds the event, OpenExisting throws and the exception is logged
                // rather than raised.
                using (var eventIsRunning = EventWaitHandle.OpenExisting(handleNameIsRunning, eventWaitHandleRights))
                {
                    // The handle kept in _activeHandles stays open, so the event persists in the
                    // unsignaled state and IsRunning reports false.
                    eventIsRunning.Reset();
                }
                WriteLog("EventReset: " + handleNameIsRunning);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        private static bool IsEventSignaled(string handleName)
        {
            EventWaitHandle eventHandle = null;
            try
            {
                eventHandle = EventWaitHandle.OpenExisting(handleName, EventWaitHandleRights.Synchronize);
                // A zero timeout tests the state without blocking, and a manual-reset event stays
                // signaled after the test.
                return eventHandle.WaitOne(TimeSpan.Zero, false);
            }
            catch
            {
                // A missing event, or one this process may not open, counts as not running.
                return false;
            }
            finally
            {
                if (eventHandle != null)
                {
                    eventHandle.Close();
                }
            }
        }

        private static string GetStateFile(string serviceName)
        {
            // One file per service, named after the service plus the running suffix.
            return Path.Combine(STATE_FOLDER, serviceName + IS_RUNNING_SUFFIX);
        }

        /// <summary>
        /// A missing or unreadable file, or a process id that no longer runs, counts as not running.
        /// </summary>
        private static bool IsStateFileRunning(string serviceName)
        {
            try
            {
                // int.Parse rejects anything but a plain number, and GetProcessById throws for an
                // id with no process; both end in the catch.
                using (var process = Process.GetProcessById(int.Parse(File.ReadAllText(GetStateFile(serviceName)))))
                {
                    return !process.HasExited;
                }
            }
            catch
            {
                return false;
            }
        }

        private static EventWaitHandle CreateEventWaitHandle(string handleName, out bool createdNew)
        {
            EventWaitHandleSecurity eventSecurity;
            EventWaitHandleAccessRule accessRule;

            eventSecurity = new EventWaitHandleSecurity();

            // Everyone may open the event to wait on it or read its security, but not to set or
            // reset it.
            accessRule = new EventWaitHandleAccessRule(
                                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                    EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.Synchronize,
                                    AccessControlType.Allow);
            eventSecurity.AddAccessRule(accessRule);

            // The current user gets FullControl, which includes the Modify right that NotifyOfStop
            // needs.
            accessRule = new EventWaitHandleAccessRule(
                                    WindowsIdentity.GetCurrent().User,
                                    EventWaitHandleRights.FullControl,
                                    AccessControlType.Allow);
            eventSecurity.AddAccessRule(accessRule);

            // Created unsignaled and manual-reset, so a set state stays until an explicit Reset
            // rather than being consumed by one waiter.
            return new EventWaitHandle(false, EventResetMode.ManualReset, handleName, out createdNew, eventSecurity);
        }

        private void LogException(Exception ex)
        {
            // Exceptions go to the external logger when it is set, and always to LogUtils.
            if (Logger != null) Logger.LogException(ex);
            WriteLog(ex);
        }

        private void WriteLog(params object[] objParams)
        {
            // GetType().Name tags entries with the runtime type, so a subclass logs under its own
            // name.
            LogUtils.WriteLog(GetType().Name, objParams);
        }
    }
}
