/*
 * Base plugin that runs its work on one dedicated thread and uses a manual-reset event as the stop
 * request. Start resets the event and launches RunWrapper, which calls the overridable Run and
 * logs any exception so it does not escape the thread. Stop sets the event and, by default, joins
 * the thread. Stopping relies on Run noticing DieSignal, since nothing else in this class ends the
 * thread. Start and Stop return 0 on success and 1 when they caught an exception.
 */
using System;
using System.Threading;
using Dorsavan.AppLog;
using Dorsavan.Constants;
using Dorsavan.Licence;

namespace Dorsavan.ServicePluginManager
{
    public class PluginCore : IPlugin
    {
        public ManualResetEvent DieSignal { get; set; }
        protected Thread _workerThread;

        public string ModuleName { get; protected set; }

        public PluginCore()
        {
            DieSignal = new ManualResetEvent(false);
        }

        public virtual int Init()
        {
            WriteLog("PluginCore.Init() start");
            return 0;
        }

        public virtual int Start()
        {
            int ret = 0;

            // A second Start while the thread is alive does nothing and returns 0.
            if (IsRunning())
                return ret;

            try
            {
                // A thread that has finished cannot be started again, so a new one is created; an
                // existing thread that has never started is reused.
                if (_workerThread == null || (_workerThread.ThreadState & ThreadState.Stopped) != 0)
                {
                    _workerThread = new Thread(new ParameterizedThreadStart(RunWrapper));
                }

                WriteLog("PluginCore.Start() start thread");

                // Reset before launch so that a signal left set by an earlier Stop does not end
                // the new run at once.
                DieSignal.Reset();

                _workerThread.Start();

                WriteLog("PluginCore.Start() start thread succesfull");

            }
            catch (Exception e)
            {
                ret = 1;
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }

            return ret;
        }

        public int Stop()
        {
            return Stop(true);
        }

        public virtual int Stop(bool join)
        {
            int ret = 0;

            // Stop on a plugin that is not running returns 0 without touching the signal.
            if (!IsRunning())
                return ret;

            try
            {
                WriteLog("PluginCore.Stop() set die signal");
                DieSignal.Set();

                if (join)
                    Join();
            }
            catch (Exception e)
            {
                ret = 1;
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }

            return ret;
        }

        public void Join()
        {
            if (_workerThread != null)
            {
                _workerThread.Join();
            }
        }

        public bool IsRunning()
        {
            WriteLog("PluginCore.IsRunning() thread state", _workerThread == null ? ThreadState.Unstarted.ToString() : _workerThread.ThreadState.ToString());
           
            // Running means started and not yet finished: Unstarted or Stopped gives false, while
            // Running or WaitSleepJoin gives true.
            return _workerThread != null && (_workerThread.ThreadState &  (ThreadState.Unstarted | ThreadState.Stopped)) == 0;
        }

        /// <summary>
        /// Thread entry point: exceptions from Run are logged and reported here, after which the
        /// thread ends and IsRunning turns false.
        /// </summary>
        public void RunWrapper(object objParam)
        {
            try
            {
                Run(objParam);
            }
            catch (Exception e)
            {
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }

        }

        virtual public void Run(object objParam)
        {

        }

        public void WriteLog(params Object[] objParams)
        {
            LogUtils.WriteLog(GetType().Name, objParams);
        }

    }
}
