/*
 * Windows service host that forwards start, stop and shutdown from the service controller to a
 * single SystemService, logging each step and reporting any exception instead of letting it
 * escape.
 */
using System;
using System.ServiceProcess;

using Dorsavan.AppLog;
using Dorsavan.Constants;

namespace Dorsavan.SystemService
{
    public partial class SystemWindowsService : ServiceBase
    {
        SystemService _systemService;

        public SystemWindowsService()
        {
            InitializeComponent();

            // Enables OnShutdown, which reuses OnStop, so the worker thread is signalled and
            // joined at system shutdown.
            CanShutdown = true;
            // Assigned before the SystemService, and with it its own configuration provider, is
            // created.
            LogUtils.ConfigurationPool = new Configuration.ConfigurationPool();
            _systemService = new SystemService();
        }

        // This method call is for debug purpose
        public void StartConsoleApplication(string[] args)
        {
            // Calls the protected handler directly, so the same start path runs outside the
            // service controller.
            OnStart(args);
        }

        // This method call is for debug purpose
        public void StopConsoleApplication()
        {
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                WriteLog("SystemWindowsService.OnStart() start");

                _systemService.Start();

                WriteLog("SystemWindowsService.OnStart() end");
            }
            catch (Exception e)
            {
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }
        }

        protected override void OnStop()
        {
            try
            {
                WriteLog("SystemWindowsService.OnStop() start");

                // Blocks until the worker thread has stopped its plugins and exited.
                _systemService.Stop();

                WriteLog("SystemWindowsService.OnStop() end");
            }
            catch (Exception e)
            {
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }
        }

        protected override void OnShutdown()
        {
            WriteLog("SystemWindowsService.OnShutdown() start");
            this.OnStop();
            WriteLog("SystemWindowsService.OnShutdown() end");
        }

        private void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog(this.GetType().Name, objParams);
        }
    }
}
