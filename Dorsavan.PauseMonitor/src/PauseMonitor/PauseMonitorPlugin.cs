/*
 * Polls the Windows last-input tick count on a worker loop and reports idle pauses as application
 * events tagged with the session user's name, domain and SID. Run keeps a pause start and a next
 * checkpoint, and any new input restarts that window from the current time. Each time an idle
 * window reaches the minimum pause duration, a continuous pause is logged and a new window starts
 * at that checkpoint. Input arriving after such a checkpoint logs the remainder as a
 * non-continuous pause. The loop ends when DieSignal is set.
 */
using System;
using System.Runtime.InteropServices;
using Dorsavan.AppEvents;
using Dorsavan.Constants;
using Dorsavan.Licence;
using Dorsavan.ServicePluginManager;

namespace Dorsavan.PauseMonitor
{
    class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwTime;

            /// <summary>
            /// Computed once; GetLastInputInfo requires cbSize to hold the structure size before
            /// each call.
            /// </summary>
            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        [DllImport("user32.dll")]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO pLii);
    }

    class PauseMonitorPlugin : LicenceDependentPlugin
    {
        /// <summary>
        /// Milliseconds between polls, used as the DieSignal wait timeout.
        /// </summary>
        private const int REFRESH_INTERVAL = 500;

        private string _userName;
        private string _userDomain;
        private string _userSid;

        private AppEvents.AppEvent _pauseEvent;

        /// <summary>
        /// The user identity is resolved once here and reused in every pause event.
        /// </summary>
        public PauseMonitorPlugin()
        {
            ModuleName = "PauseMonitor";
            _userSid = UserInfo.GetUserSidBySessionId();
            _userName = UserInfo.GetUserNameBySid(_userSid);
            _userDomain = UserInfo.GetUserDomainBySid(_userSid);
        }

        public override void Run(object objParam)
        {
            WriteLog("PauseMonitor - start");

            // Baseline so the first poll compares against the input state at start-up.
            UInt32 lastInputTicks = GetLastInputTicks();

            DateTime idlePauseStart = GetTimeNow();
            DateTime nextPausePoint = idlePauseStart.AddMilliseconds(Common.PAUSE_MIN_DURATION);

            bool wasPausePoint = false;

            while (!DieSignal.WaitOne(REFRESH_INTERVAL))
            {
                // Skipped passes update neither the tick baseline nor the times, so the first
                // valid pass compares against older values.
                if (!LicenceChecker.IsValid())
                    continue;

                bool idleInterupted = IsIdleInterrupted(ref lastInputTicks);
                DateTime timeNow = GetTimeNow();

                // With minimum duration D and idle since t0, the pass at t0+D logs D as continuous
                // and moves the start to t0+D; input 3 s later logs about 3 s as non-continuous
                // and clears the flag.
                if (wasPausePoint && idleInterupted)
                {
                    LogPause(idlePauseStart, timeNow, !idleInterupted);
                    wasPausePoint = false;
                }

                else if (timeNow >= nextPausePoint)
                {
                    LogPause(idlePauseStart, timeNow, !idleInterupted);

                    idlePauseStart = timeNow;
                    nextPausePoint = timeNow.AddMilliseconds(Common.PAUSE_MIN_DURATION);
                    // A pause that input ended at this point is already logged as ended.
                    wasPausePoint = !idleInterupted;
                }
                
                //Úplně přerušení idle
                if (idleInterupted)
                {
                    // Input always restarts the idle window from now, overriding the checkpoint
                    // reset above.
                    idlePauseStart = timeNow;
                    nextPausePoint = timeNow.AddMilliseconds(Common.PAUSE_MIN_DURATION);
                }
            }

            WriteLog("PauseMonitor - end");
        }

        private static DateTime GetTimeNow()
        {
            return DateTime.Now.Round(new TimeSpan(0, 0, 0, 0, 1));
        }

        private void LogPause(DateTime startTime, DateTime endTime, bool isCountinuous)
        {
            int pauseDuration = (int)Math.Round((endTime - startTime).TotalMilliseconds);
            LogPause(endTime, pauseDuration, isCountinuous);
        }

        private void LogPause(DateTime endTime, int pauseDuration, bool isCountinuous)
        {
            WriteLog("PauseEnd", pauseDuration);

            try
            {
                // One event object is created lazily and reused, with properties added to it on
                // each call.
                if (_pauseEvent == null)
                {
                    _pauseEvent = AppLog.AppLogClient.CreateWaEvent(1005, null,
                        new AppEvents.Property("Cp.UserName", _userName),
                        new AppEvents.Property("Cp.UserDomain", _userDomain),
                        new AppEvents.Property("Cp.UserSid", _userSid));
                }

                _pauseEvent.PropertyCollection.Add(new AppEvents.Property("Time", endTime.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)));
                _pauseEvent.PropertyCollection.Add(new AppEvents.Property("Cp.PausDura", pauseDuration.ToString()));

                if (isCountinuous)
                    _pauseEvent.PropertyCollection.Add(new AppEvents.Property("Cp.Continuous", isCountinuous.ToString()));

                else
                    _pauseEvent.PropertyCollection.Remove(_pauseEvent.PropertyCollection.Get("Cp.Continuous"));

                // A separate client is created and disposed for each send.
                using (var log = new AppLog.AppLogClient())
                    log.SendEvent(_pauseEvent);
            }
            catch (Exception ex)
            {
                WriteLog("Chyba", ex);
                // Errors are logged and reported here rather than rethrown, so the polling loop
                // keeps running.
                AppLog.AppLogClient.QuickSendException(ex,
                    new AppEvents.Property("EndTime", endTime),
                    new AppEvents.Property("PauseDuration", pauseDuration));
            }
        }

        /// <summary>
        /// Provede kontrolu zda od posledního volání po GetLastintputTicks nedošlo k přerušení pauzy
        /// </summary>
        public bool IsIdleInterrupted(ref UInt32 lastInputTicks)
        {
            UInt32 currentTicks = GetLastInputTicks();

            // Only equality is tested, so any change in the tick value counts as input.
            bool interupted = currentTicks != lastInputTicks;
            lastInputTicks = currentTicks;

            return interupted;
        }

        /// <summary>
        /// Vrací dobu , po kterou není uživatelem nic prováděno
        /// </summary>
        public uint GetIdleDuration()
        {
            int TickCount = Environment.TickCount; //čas, kdy byl zjištěn idle stav
            uint LastTickCount = GetLastInputTicks(); //čas od systémového inputu

            // Unsigned subtraction stays correct across tick wraparound: current 100 and last
            // input 4294967000 give 396.
            uint IdleTime = ((uint)TickCount - LastTickCount); //rozdíl mezi procesorem a inputem

            return IdleTime; //doba idle statu
        }

        public uint GetLastInputTicks()
        {
            var lii = new NativeMethods.LASTINPUTINFO();

            lii.cbSize = (uint)NativeMethods.LASTINPUTINFO.SizeOf;
            lii.dwTime = 0;
            // The return value is not checked; if the call fails, dwTime keeps the 0 set above.
            NativeMethods.GetLastInputInfo(ref lii);
            return lii.dwTime;
        }
    }
}
