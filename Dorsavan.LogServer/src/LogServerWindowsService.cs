/*
 * Runs the log server as a Windows service, mapping service start, stop, power and shutdown
 * notifications onto LogServer calls. Each handler writes start and end entries to the log.
 * Handler exceptions are logged and passed to LogLost rather than thrown. OnShutdown sets a flag
 * before calling OnStop, so a shutdown stops with a short timeout while a normal stop uses the
 * default Stop.
 */
using System;
using System.ServiceProcess;

using Dorsavan.Configuration;
using Dorsavan.Constants;

namespace Dorsavan.LogServer {
    class LogServerWindowsService : ServiceBase {
        /// <summary>
        /// Becomes a TimeSpan of 0 h 0 m 1 s for Stop during a machine shutdown.
        /// </summary>
        const int SHUTDOWN_TIMEOUT = 1; // sec


        LogServer _logServer;
        bool _shutdown = false;
        public LogServerWindowsService() {

            CanHandlePowerEvent = true;
            CanShutdown = true;

          
            // The configuration pool is assigned before the LogServer is constructed.
            LogUtils.ConfigurationPool = new ConfigurationPool();

            _logServer = new LogServer();
        }
        // dlya otladki
        public void StartConsoleApplication(string[] args) {
            // Calls the protected service handlers directly, so the server can run outside the
            // service control manager.
            this.OnStart(args);
        }
        public void StopConsoleApplication() {
            this.OnStop();
        }

        /// <summary>
        /// On Windows Service Start
        /// </summary>
        /// <param name="args">
        ///     param list 
        /// </param>
        protected override void OnStart(string[] args) {
            try {
                WriteLog("OnStart() start");
                _logServer.Start();
                WriteLog("OnStart() end");
            }
            catch (Exception e) {
                WriteLog(e);
                Utils.LogUtils.LogLost(e);
            }
        }
        /// <summary>
        /// On Windows Service Stop
        /// </summary>
        protected override void OnStop() {
            try {
                WriteLog("OnStop() start");
                if (_shutdown) {
                    _logServer.Stop(new TimeSpan(0, 0, SHUTDOWN_TIMEOUT));
                }
                else {
                    _logServer.Stop();
                }
                WriteLog("OnStop() end");
            }
            catch (Exception e) {
                WriteLog(e);
                Utils.LogUtils.LogLost(e);
            }
        }

        /// <summary>
        /// On WinService PowerEvent.
        /// Запуск и остановка сервиса при переводе компьютера(БР)
        /// из режима спячки и в спячку
        /// </summary>
        /// <param name="powerStatus">
        /// значение соответствует message <see cref="WM_POWERBROADCAST"/>.
        /// </param>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus) {
            try {
                WriteLog("OnPowerEvent() start ", powerStatus);
                // Only Suspend and ResumeAutomatic reach the server. Every other power status is
                // just logged.
                switch (powerStatus) {
                    case PowerBroadcastStatus.Suspend:
                        _logServer.Suspend();
                        break;

                    case PowerBroadcastStatus.ResumeAutomatic:
                        _logServer.Resume();
                        break;
                }
                WriteLog("OnPowerEvent() end");
            }
            catch (Exception e) {
                WriteLog(e);
                Utils.LogUtils.LogLost(e);
            }
            // True is returned for every status, including when a handler threw.
            return true;
        }
        /// <summary>
        /// Вызывается при выключени компьютера
        /// </summary>
        protected override void OnShutdown() {
            WriteLog("OnShutdown() start");
            // The flag must be set before OnStop, which reads it to choose the timed Stop.
            _shutdown = true;
            this.OnStop();
            WriteLog("OnShutdown() end");
        }

        public void WriteLog(params object[] objParams) {
            Constants.LogUtils.WriteLog(this.GetType().Name, objParams);
        }
    }
}
