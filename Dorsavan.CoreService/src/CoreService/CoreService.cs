/*
 * Runs the core service as a Windows service whose real work happens on one worker thread, which
 * protects the database folders, waits for the log server, starts the configured plugins and then
 * sleeps until told to stop. CoreWindowsService forwards service start, stop and shutdown to
 * CoreService. CoreService creates and joins that thread under one instance lock. A configuration
 * change whose name matches the licence pattern feeds a delayed job, and when that job elapses the
 * service restarts, but only if a worker is running. Stopping sets the worker's die event and
 * waits for the thread, which then stops and disposes the plugins.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Runtime.CompilerServices;

using Dorsavan.ServicePluginManager;
using Dorsavan.ServiceState;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;

using Dorsavan.AppLog;

using System.IO;

namespace Dorsavan.CoreService
{
  class CoreService
  {
    const int RESTART_CONFIGURATION_DELAY = 5000; // 1h = 3600000, 5s = 5000

    /// <summary>
    /// The pattern is anchored and the dot is escaped, so it matches names that begin with the
    /// literal text "configuration.licence", such as "configuration.licence.key", but not
    /// "xconfiguration.licence".
    /// </summary>
    const String RESTART_CONFIGURATION = "^configuration\\.licence";

    private Thread _workerThread;
    private WorkerClass _workerObject;

    private Dorsavan.Configuration.Provider.IConfigurationProvider _configuration;
    private Dorsavan.Configuration.IConfigurationChangedNotifier _changeNotifier;

    /// <summary>
    /// This field initializer runs before the constructor body, so the delayer already exists when
    /// its handlers are attached below.
    /// </summary>
    ConfigurationDelayedJob _delayer = new ConfigurationDelayedJob(RESTART_CONFIGURATION_DELAY);

    public CoreService() : this(new ConfigurationProvider())
    {
    }
    
    /// <summary>
    /// Links the configuration notifier to the delayer, and the delayer's Elapsed event to Restart;
    /// nothing is started here.
    /// </summary>
    public CoreService(IConfigurationProvider configurationProvider)
    {
      _configuration = configurationProvider;

      _changeNotifier = _configuration.ConfigurationPool.GetChangedNotifier(new Regex(RESTART_CONFIGURATION));
      _changeNotifier.ChangeEvent += _delayer.ConfigurationHandler;

      _delayer.Elapsed += new System.Timers.ElapsedEventHandler(_delayer_Elapsed);
    }

    /// <summary>
    /// Synchronized locks on this instance, so Start, Stop(bool) and Restart never overlap; Start
    /// returns as soon as the thread is launched, without waiting for the plugins.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Start()
    {
      WriteLog("CoreService.Start() start");

      _workerObject = new WorkerClass();
      _workerThread = new Thread(_workerObject.DoSomeWork);

      _workerThread.Start();
      WriteLog("CoreService.Start() stop");
    }

    public void Stop()
    {
      Stop(false);
    }

    /// <summary>
    /// Shutdown must be set before DieSignal, because the worker reads the flag only after its wait
    /// returns. Join blocks until the plugins are stopped and disposed. With no worker, the null
    /// checks skip straight to the stop notification.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Stop(bool shutdown)
    {
      WriteLog("CoreService.Stop() start");
      if (shutdown && _workerObject != null) 
      {
        _workerObject.Shutdown = true;
      }
      if (_workerObject != null)
      {
        _workerObject.DieSignal.Set();
      }
      WriteLog("CoreService.Stop() die set");

      if (_workerThread != null)
      {
        _workerThread.Join();
      }
      // Clearing both references is what makes Restart treat the service as not running.
      _workerThread = null;
      _workerObject = null;

      WriteLog("CoreService.Stop() thread joined");
      ServiceState.ServiceState state = new ServiceState.ServiceState();
      state.NotifyOfStop("DORSAVAN_CORE_SERVICE");
      WriteLog("CoreService.Stop() service state stop notified");

      WriteLog("CoreService.Stop() end");
    }
    
    /// <summary>
    /// Runs under the same lock as Start and Stop, and restarts only a running service.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Restart()
    {
      WriteLog("CoreService.Restart() start");
      if (_workerObject == null)
        return;

      // The monitor taken by Synchronized is re-entrant, so these nested synchronized calls on the
      // same thread do not deadlock.
      Stop();
      Start();

      WriteLog("CoreService.Restart() end");
    }
    
    /// <summary>
    /// A failed restart is logged and reported here rather than thrown back into the delayer's
    /// event.
    /// </summary>
    void _delayer_Elapsed(object sender, System.Timers.ElapsedEventArgs args)
    {
      try
      {
        WriteLog("_delayer_Elapsed() start");

        Restart();

        WriteLog("_delayer_Elapsed() end");
      }
      catch (Exception ex)
      {
        WriteLog(ex);
        AppLogClient.QuickSendException(ex);
      }
    }


    private void WriteLog(params object[] objParams) { LogUtils.WriteLog(GetType().Name, objParams); }
  }

  class WorkerClass
  {
    // This method will be called when the thread is started.
    public ThreadStart DoSomeWork { get { return DoSomeWorkMethod; } }
    /// <summary>
    /// A manual-reset event stays set once signalled; each Start creates a new WorkerClass, so a
    /// set event is never reused.
    /// </summary>
    public System.Threading.ManualResetEvent DieSignal = new ManualResetEvent(false);  // when this event signal, stop everything.
    /// <summary>
    /// When true, the worker skips the service-stop app event; only Stop(true) sets it.
    /// </summary>
    public bool Shutdown;

    public WorkerClass() { }

    /// <summary>
    /// Order: directory protection, wait for the log server, start event, plugin start, then block
    /// on DieSignal, and finally stop and dispose the plugins. The outer catch reports anything
    /// that escapes.
    /// </summary>
    public void DoSomeWorkMethod()
    {
      try
      {
        WriteLog("DoSomeWorkMethod() - start");

        SetupDbProtection();

        ServiceState.ServiceState state = new ServiceState.ServiceState();
        // On timeout the exception is thrown and caught at once, only so it is logged and
        // reported; startup then carries on without the log server.
        if (!state.WaitForStart("DORSAVAN_LOG_SERVER", 30))
        {
          try
          {
            throw new TimeoutException("LogService is not running.");
          }
          catch (Exception ex)
          { WriteLog(ex); AppLogClient.QuickSendException(ex); }
        }

        WriteLog("DoSomeWorkMethod() - po cekani na logserver");

        LogServiceStart();

        WriteLog("DoSomeWorkMethod() - po cekani");

        {
          var provider = new ConfigurationProvider();
          string[] pluginList = provider.Local.CoreService.Clients.GetValue();
          WriteLog("DoSomeWorkMethod() - plugin list count", pluginList.Length);
          PluginServer pluginServer = new PluginServer(pluginList);
          // If Init or Start throws, the start notification is skipped but the thread still waits
          // for DieSignal, so Stop's Join returns only after a stop request and Stop and Dispose
          // are still called.
          try
          {
            pluginServer.Init();
            WriteLog("DoSomeWorkMethod() - inicializace");
            pluginServer.Start();
            WriteLog("DoSomeWorkMethod() - start pluginu");

            state.NotifyOfStart("DORSAVAN_CORE_SERVICE");
            WriteLog("DoSomeWorkMethod() - notifikace");
          }
          catch (Exception ex)
          {
            WriteLog("DoSomeWorkMethod() - vyjimka ", ex.ToString());
            AppLogClient.QuickSendException(ex);
          }
          // Blocks here until Stop sets DieSignal.
          DieSignal.WaitOne();                                              // Sleep on this thread waiting for a signal to die.
          WriteLog("DoSomeWorkMethod() - Die set");
          pluginServer.Stop();
          WriteLog("DoSomeWorkMethod() - plugins stopped");
          pluginServer.Dispose();
          WriteLog("DoSomeWorkMethod() - plugin service stopped");
        }

        // During system shutdown (Stop(true)) the stop event is not sent.
        if (!Shutdown)
        {
          LogServiceStop();
        }
      }
      catch (Exception ex)
      {
        WriteLog(ex);
        AppLogClient.QuickSendException(ex);
      }
    }

    /// <summary>
    /// Sends a service-start app event tagged with the service name; failures are logged and
    /// reported, never rethrown.
    /// </summary>
    private void LogServiceStart()
    {
      try
      {
        using (AppLogClient client = new AppLogClient())
        {
          client.SendAppEvent((int)AppEvents.AppEventPriorityEnum.AEP_ServiceStart,
                              null,
                              new AppEvents.Property("Cp.SerName", "CoreService"));
        }
      }
      catch (Exception ex)
      {
        WriteLog("DoSomeWorkMethod() - " + ex.ToString());
        AppLogClient.QuickSendException(ex);
      }
    }

    /// <summary>
    /// Counterpart of LogServiceStart with the stop priority; failures are likewise swallowed after
    /// reporting.
    /// </summary>
    private void LogServiceStop()
    {
      try
      {
        using (AppLogClient client = new AppLogClient())
        {
          client.SendAppEvent((int)AppEvents.AppEventPriorityEnum.AEP_ServiceStop,
                              null,
                              new AppEvents.Property("Cp.SerName", "CoreService"));
        }
      }
      catch (Exception ex)
      {
        WriteLog(ex);
        AppLogClient.QuickSendException(ex);
      }
    }

    /// <summary>
    /// Collects the folders of three database data sources into a set, so a folder shared by
    /// several databases is protected once. A data source with no folder part, such as "app.db",
    /// gives an empty string and is skipped. A failure here is reported and never stops the worker.
    /// </summary>
    private void SetupDbProtection()
    {
      try
      {
        var protectedDirs = new HashSet<string>();

        ConfigurationProvider configurationProvider = new ConfigurationProvider();
        string appDb = Dorsavan.Utils.DbUtils.GetDataSource(configurationProvider.Local.Data2Db.AppDbConnectionString.GetValue());
        string dir = System.IO.Path.GetDirectoryName(appDb);
        if (!string.IsNullOrEmpty(dir))
          protectedDirs.Add(dir);

        string waDb = Dorsavan.Utils.DbUtils.GetDataSource(configurationProvider.Local.Data2Db.WaDbConnectionString.GetValue());
        dir = System.IO.Path.GetDirectoryName(waDb);
        if (!string.IsNullOrEmpty(dir))
          protectedDirs.Add(dir);

        string commSecDb = Dorsavan.Utils.DbUtils.GetDataSource(configurationProvider.Local.ClientManagementService.CommunicationSecurityDb.GetValue());
        dir = System.IO.Path.GetDirectoryName(commSecDb);
        if (!string.IsNullOrEmpty(dir))
          protectedDirs.Add(dir);

        try
        {
          WriteLog("SetupDbProtection() dirs", protectedDirs);
          // The whole array and its length are passed as the allowed processes. A nonzero combined
          // code becomes an exception only so it is reported.
          int retval = FMonOu.ProtectDirectories(protectedDirs, FMonOu.DefaultAllowedProcesses, FMonOu.DefaultAllowedProcesses.Length);
          if (retval != 0)
            throw new Exception(string.Format("FMonOu.ProtectDirectories returns error code {0}.", retval));
        }
        catch (Exception ex)
        {
          AppLogClient.QuickSendException(ex);
        }
      }
      catch (Exception ex)
      {
        AppLogClient.QuickSendException(ex);
      }
    }

    public void WriteLog(params object[] objParams) { LogUtils.WriteLog("CoreService.WorkerClass", objParams); }

  }

  public class CoreWindowsService : System.ServiceProcess.ServiceBase
  {
    private System.ComponentModel.IContainer components = null;
    private CoreService _coreService;

    public CoreWindowsService()
    {
      InitializeComponent();
      // Without CanShutdown the service manager would not call OnShutdown on system shutdown.
      CanShutdown = true;

      // Assigned in the constructor so logging already has its configuration pool when OnStart
      // runs.
      LogUtils.ConfigurationPool = new ConfigurationPool();
      _coreService = new CoreService();
    }
    /// <summary>
    /// Lets a console host drive the same start and stop path as the service manager.
    /// </summary>
    public void StartConsoleApplication(string[] args) { OnStart(args); }
    public void StopConsoleApplication() { OnStop(); }

    protected override void OnStart(string[] args)
    {
      try
      {
        WriteLog(GetType().Name + ".OnStart() start");
        _coreService.Start();
        WriteLog(GetType().Name + ".OnStart() stop");
      }
      catch (Exception ex)
      {
        WriteLog(ex);
        AppLogClient.QuickSendException(ex);
      }
    }

    protected override void OnStop()
    {
      try
      {
        WriteLog(GetType().Name + ".OnStop() start");
        _coreService.Stop();
        WriteLog(GetType().Name + ".OnStop() end");
      }
      catch (Exception ex)
      {
        WriteLog(ex);
        AppLogClient.QuickSendException(ex);
      }
    }

    protected override void OnShutdown()
    {
      try
      {
        WriteLog(GetType().Name + ".OnShutdown() start");
        // Unlike OnStop, passes true so the worker skips the stop app event.
        _coreService.Stop(true);
        WriteLog(GetType().Name + ".OnShutdown() end");
      }
      catch (Exception ex)
      {
        WriteLog(ex);
        AppLogClient.QuickSendException(ex);
      }
    }
    
    public void WriteLog(params object[] objParams) { LogUtils.WriteLog(GetType().Name, objParams); }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) { components.Dispose(); }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.ServiceName = "CoreService";
    }
  }

  /// <summary>
  /// Functions from the dll file NASF_FControl_Unmanaged.dll
  /// </summary>
  static class FMonOu
  {
    /// <summary>
    /// Both defaults are passed to ProtectDirectoryEx2 by ProtectDirectories' caller.
    /// </summary>
    public static readonly string[] DefaultAllowedProcesses = { "Optimuser.exe", "SysTray.exe" };

    // int ProtectDirectory(
    //   LPCWSTR directory)
    [System.Runtime.InteropServices.DllImport("NASF_FControl_Unmanaged.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int ProtectDirectory(string directory);

    // int ProtectDirectoryEx(
    //   LPCWSTR directory, 
    //   LPCWSTR* allowedProcesses, 
    //   int processCount) 
    [System.Runtime.InteropServices.DllImport("NASF_FControl_Unmanaged.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int ProtectDirectoryEx(string directory, string[] allowedProcesses, int processCount);

    // int ProtectDirectoryEx2(
    //   bool removeOldProtection,
    //   LPCWSTR directory,
    //   LPCWSTR* allowedProcesses,
    //   int processCount) 
    [System.Runtime.InteropServices.DllImport("NASF_FControl_Unmanaged.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern int ProtectDirectoryEx2(bool removeOldProtection, string directory, string[] allowedProcesses, int processCount);

    /// <summary>
    /// The first directory is protected with removeOld true and every later one with false, so old
    /// protection is cleared once and then each directory is added. The result is the last nonzero
    /// code that differs from the one held: codes 0, 5, 0, 7 give 7, and 5, 0 gives 5. An empty set
    /// makes no native call and returns 0.
    /// </summary>
    public static int ProtectDirectories(IEnumerable<string> directories, string[] allowedProcesses, int processCount)
    {
      int retVal = 0;
      bool removeOld = true;

      foreach (string directory in directories)
      {
        int result = ProtectDirectoryEx2(removeOld, directory, allowedProcesses, processCount);
        if (result != 0 && result != retVal)
          retVal = result;

        // Cleared after the first call so later directories add to, rather than replace, the
        // protection just set.
        removeOld = false;
      }

      return retVal;
    }
  }

}
