/*
 * Runs a single-instance host that starts plugins and keeps them running until it is told to stop.
 * Main checks the licence and then calls Run. Run uses a named mutex (or ServiceState under Mono)
 * to make sure it is the first instance. Init reads the die signal name and an optional parent pid
 * from the arguments and builds the plugin server from configuration. Run then waits on the die
 * signal in two-second steps until it is set by another process, by the parent exiting, or through
 * ServiceState under Mono. After that it stops the plugins and Uninit releases the static state
 * that Init filled.
 */
using System;
using System.Diagnostics;
using Dorsavan.ServicePluginManager;
using Dorsavan.Configuration;
using System.Configuration;
using System.Threading;
using Dorsavan.Constants;
using Dorsavan.AppLog;
using Dorsavan.AppEvents;
using Dorsavan.Licence;
using Dorsavan.Configuration.Provider;

namespace Dorsavan.UserService
{
  public class UserServiceMaster
  {
    /// <summary>
    /// Wait step in milliseconds; under Mono it also sets how often ServiceState is polled for a
    /// stop.
    /// </summary>
    private const int TIMEOUT = 2000;
    /// <summary>
    /// The first process to create a mutex with this name becomes the only running instance; under
    /// Mono the same name is registered in ServiceState.
    /// </summary>
    private const string PROCESS_SINGLETON_NAME = "DORSAVAN UserService Singleton {C3873EA5-EC33-49ca-837A-21DEE62100C0}";

    private static PluginServer _pluginServer;
    private static Process _parentProcess;
    private static EventWaitHandle _dieSignal;
    /// <summary>
    /// Held for the life of the process; closing it in Uninit lets a later instance start.
    /// </summary>
    private static Mutex _processSingletonObject;
    /// <summary>
    /// Under Mono named mutexes and events do not cross processes: there the singleton and a die
    /// signal set by another process are announced through ServiceState instead.
    /// </summary>
    private static string _dieSignalName;

    private static void Main(string[] args)
    {
      // Registered first so that failures in the licence check and in Init are logged too.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      LogUtils.ConfigurationPool = new Dorsavan.Configuration.ConfigurationPool();
      WriteLog("UserServiceMaster.Main() start");
      if (!LicenceChecker.IsValid())
      {
        WriteLog("UserServiceMaster.Main() invalid licence");
        return;
      }
      Run(args);
    }

    /// <summary>
    /// The run past the licence check.
    /// </summary>
    internal static void Run(string[] args)
    {
      if (!IsFirst())
      {
        WriteLog("UserServiceMaster.Main() another UserService running");
        return;
      }

      // Makes relative paths resolve against the executable's folder, whatever working directory
      // the launcher used.
      System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
      Init(args);
            
      WriteLog("UserServiceMaster.Main() plugins start");
      _pluginServer.Start();
      // The empty body waits inside the condition: WaitOne blocks up to TIMEOUT each pass, and the
      // loop ends when the event is set or Mono's ServiceState reports the die signal name as
      // running.
      do
      {}
      while (_dieSignal == null || !_dieSignal.WaitOne(TIMEOUT) && !(Constants.Wcf.WcfObject.IsMono && new ServiceState.ServiceState().IsRunning(_dieSignalName)));

      WriteLog("UserServiceMaster.Main() plugins stop");
      _pluginServer.Stop();
      
      WriteLog("UserServiceMaster.Main() uninit");
      Uninit();
      WriteLog("UserServiceMaster.Main() end");
    }

    private static bool IsFirst()
    {
      bool result = false;
      // Under Mono the mutex alone does not cross processes, so ServiceState is checked first.
      if (Constants.Wcf.WcfObject.IsMono && new ServiceState.ServiceState().IsRunning(PROCESS_SINGLETON_NAME))
        return false;
      // result is true only if this call created the mutex, meaning no other process holds the
      // name.
      _processSingletonObject = new Mutex(false, PROCESS_SINGLETON_NAME, out result);
      if (Constants.Wcf.WcfObject.IsMono && result)
        new ServiceState.ServiceState().NotifyOfStart(PROCESS_SINGLETON_NAME);
      return result;
    }
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
      WriteLog(args.ExceptionObject);
      AppLogClient.QuickSendException((Exception)args.ExceptionObject, true);
    }
    private static void Init(string[] args)
    {
      WriteLog("UserServiceMaster.Init() parse arguments");
      int parentPid = 0;
      // Default used when there are no arguments. For example, args {"X", "1234"} give signal X
      // and parent pid 1234. A non-numeric second argument leaves parentPid at 0, so no parent is
      // watched.
      string dieSignalName = @"Global\DORSAVAN UserService die signal {812BBC52-51E6-4ee7-8325-BEAE1B82BC76}";
      if (args.Length > 0)
      {
        dieSignalName = args[0];
        if (args.Length > 1 && !int.TryParse(args[1], out parentPid))
        {
          parentPid = 0;
        }
      }
      WriteLog("UserServiceMaster.Init() die signal name", dieSignalName);
      _dieSignalName = dieSignalName;
      bool createdNew = false;
      // Manual reset keeps the event signalled once it is set; if it already existed, createdNew
      // is false and the event is shared with the process that created it.
      _dieSignal = new EventWaitHandle(false, EventResetMode.ManualReset, dieSignalName, out createdNew);
      LogServiceStart();
      WriteLog("Die signaled existed", !createdNew);


      if (parentPid != 0)
      {
        try
        {
          WriteLog("UserServiceMaster.Init() parent pid", parentPid);
          _parentProcess = Process.GetProcessById(parentPid);
          // Exited is raised only after EnableRaisingEvents is true; the handler is attached
          // first, so an exit at that moment is not raised to no handler.
          _parentProcess.Exited += OnParentDie;
          _parentProcess.EnableRaisingEvents = true;
        }
        catch (ArgumentException e)
        {
          // GetProcessById throws ArgumentException when no process has that pid; this exception
          // escapes Run before the plugins start.
          throw new Exception("Neběží rodičovský proces (pid " + parentPid + ").", e);
        }
      }


      ConfigurationProvider configuration = new ConfigurationProvider();
      var plugins = configuration.Local.UserService.Clients.GetValue();
      WriteLog("UserServiceMaster.Init() plugins (count ", plugins.Length, ")");
      _pluginServer = new PluginServer(plugins);

      // Plugin init failures are logged and reported but not rethrown, so Run still starts the
      // server.
      try
      {
        WriteLog("UserServiceMaster.Init() plugins init");
        _pluginServer.Init();
      }
      catch (Exception e)
      {
        WriteLog(e);
        AppLogClient.QuickSendException(e);
      }
    }
    /// <summary>
    /// Logs the stop, disposes the plugins and the parent handle, then closes the mutex and clears
    /// the Mono ServiceState entry so another instance can start; always returns true.
    /// </summary>
    private static bool Uninit()
    {
      WriteLog("UserServiceMaster.Uninit() dispose");
      LogServiceStop();

      if (_pluginServer != null)
        _pluginServer.Dispose();
      if (_parentProcess != null)
        _parentProcess.Dispose();
      if (_processSingletonObject != null)
        _processSingletonObject.Close();
      if (Constants.Wcf.WcfObject.IsMono)
        new ServiceState.ServiceState().NotifyOfStop(PROCESS_SINGLETON_NAME);
      return true;
    }
    /// <summary>
    /// Raised when the watched parent exits; setting the event ends the wait loop in Run.
    /// </summary>
    private static void OnParentDie(object sender, EventArgs args)
    {
      WriteLog("UserServiceMaster.OnParentDie() start");
      if (_dieSignal != null)
      {
        _dieSignal.Set();
      }
    }
    /// <summary>
    /// Send errors are logged and reported, not thrown, so start-up continues without the event.
    /// </summary>
    private static void LogServiceStart()
    {
      try
      {
        using (AppLogClient appLogClient = new AppLogClient())
        {
          appLogClient.SendAppEvent(
            (int)AppEventPriorityEnum.AEP_ServiceStart,
            null,
            new Property("Cp.SerName", "UserService")
            );
        }
      }
      catch (Exception e)
      {
        WriteLog("DoSomeWorkMethod() - " + e.ToString());
        AppLogClient.QuickSendException(e);
      }
    }
    private static void LogServiceStop()
    {
      try
      {
        using (AppLogClient appLogClient = new AppLogClient())
        {
          appLogClient.SendAppEvent(
            (int)AppEventPriorityEnum.AEP_ServiceStop,
            null,
            new Property("Cp.SerName", "UserService")
            );
        }
      }
      catch (Exception e)
      {
        WriteLog(e);
        AppLogClient.QuickSendException(e);
      }
    }

    public static void WriteLog(params object[] objParams)
    {
      LogUtils.WriteLog("UserService", objParams);
    }
  }
}
