/*
 * Loads plugin classes named by strings of the form name;version;class, creates one instance of
 * each, and fans Init, Start and Stop out to all of them on thread-pool threads, blocking until
 * every call returns. PluginAssemblyInfo parses each string. The constructor loads each assembly
 * and wraps the new instance in a PluginRecord with a sequential id. RunParallel queues one work
 * item per record and waits on a shared countdown and event. Failures in parsing, loading or a
 * single plugin call are logged and reported, and the remaining plugins continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;

namespace Dorsavan.ServicePluginManager
{

    /// <summary>
    /// Per-plugin bookkeeping: the created instance, its sequential id, the assembly and class it
    /// came from, and whether Init has completed for it.
    /// </summary>
    class PluginRecord
    {
        public IPlugin Receiver;

        public PluginRecord(int pluginID, AssemblyName assemblyName, string className, IPlugin receiver)
        {
            PluginID = pluginID;
            AssemblyName = assemblyName;
            ClassName = className;
            Receiver = receiver;
            IsInitialized = false;
        }

        public int PluginID 
        {
            get;
            set;
        }

        public AssemblyName AssemblyName
        {
            get;
            set;
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        public string ClassName
        {
            get;
            set;
        }

    }


    public class PluginServer: IDisposable
    {
        /// <summary>
        /// Interval between repeated warnings while RunParallel waits for its queued calls to
        /// finish.
        /// </summary>
        private const int NOTDONE_MESSAGE_TIMEOUT = 30000; // miliSeconds

        public class PluginAssemblyInfo
        {
            public AssemblyName AssemblyName { get; set; }
            public string ClassName { get; set; }

            public PluginAssemblyInfo(AssemblyName assemblyName, string className)
            {
                AssemblyName = assemblyName;
                ClassName = className;
            }

            public PluginAssemblyInfo(string pluginAssemblyClassInfo)
            {
                string[] tokens = pluginAssemblyClassInfo.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);

                if (tokens.Length >= 3)
                {
                    try
                    {
                        AssemblyName = new AssemblyName();
                        AssemblyName.Name = tokens[0];
                        // A malformed version makes the Version constructor throw, and that error
                        // is rethrown below as a FormatException that carries the whole input
                        // string.
                        AssemblyName.Version = new Version(tokens[1]);

                        // Invariant culture makes the name match a culture-neutral assembly when
                        // it is loaded.
                        AssemblyName.CultureInfo = System.Globalization.CultureInfo.InvariantCulture;
                        ClassName = tokens[2];
                    }
                    catch (Exception e)
                    {
                        throw new FormatException(String.Format("Bad plugin string format: {0}", pluginAssemblyClassInfo), e);
                    }
                }
            }
        }




        /// <summary>
        /// Parsed descriptors in input order, including ones with too few tokens, whose fields are
        /// null.
        /// </summary>
        List<PluginAssemblyInfo> _pluginAssemblyInfoList;
        /// <summary>
        /// Plugins that were created successfully; entries are added only in the constructor.
        /// </summary>
        List<PluginRecord> _pluginList;

        /// <summary>
        /// Last id handed out; ids start at 1 because GetNextPluginId increments the value before
        /// returning it.
        /// </summary>
        int _pluginID;

        // .ctor
        public PluginServer(string[] assembliesToLoad)
        {
            _pluginAssemblyInfoList = new List<PluginAssemblyInfo>();
            _pluginList = new List<PluginRecord>();
            _pluginID = 0;

            if (assembliesToLoad != null)
            {
                // load assemblies with plugins names
                foreach (string pluginAssemblyInfo in assembliesToLoad)
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(pluginAssemblyInfo))
                            // if not empty add assembly name with class name
                            _pluginAssemblyInfoList.Add(new PluginAssemblyInfo(pluginAssemblyInfo));
                    }
                    catch (Exception e)
                    {
                        WriteLog(e);
                        AppLogClient.QuickSendException(e, new Property("AssemblyInfo", pluginAssemblyInfo));
                    }
                }

                // create plugins
                foreach (PluginAssemblyInfo pluginAssemblyInfo in _pluginAssemblyInfoList)
                {
                    try
                    {
                        WriteLog("Pugin assembly", pluginAssemblyInfo.AssemblyName, pluginAssemblyInfo.ClassName);
                        // A descriptor that parsed with too few tokens has a null AssemblyName, so
                        // loading throws here, and that entry is logged and skipped.
                        Assembly pluginAssembly = Assembly.Load(pluginAssemblyInfo.AssemblyName);

                        // Passing true makes a missing class throw instead of returning null; the
                        // cast below throws if the class does not implement IPlugin.
                        Type type = pluginAssembly.GetType(pluginAssemblyInfo.ClassName, true);
                        IPlugin plugin = (IPlugin)pluginAssembly.CreateInstance(type.FullName, true);

                        // An id is used only when a plugin is actually created, so the ids in the
                        // list stay consecutive.
                        PluginRecord pluginRecord = new PluginRecord(GetNextPluginId(), pluginAssemblyInfo.AssemblyName, pluginAssemblyInfo.ClassName, plugin);
                        _pluginList.Add(pluginRecord);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                        // The null checks stop the report itself from throwing when a descriptor
                        // has missing fields.
                        AppLogClient.QuickSendException(ex, new Property("PluginAssemblyCodeBase", pluginAssemblyInfo != null && pluginAssemblyInfo.AssemblyName != null && pluginAssemblyInfo.AssemblyName.CodeBase != null ? pluginAssemblyInfo.AssemblyName.CodeBase : "(null)"),
                            new Property("PluginAssemblyClassName", pluginAssemblyInfo != null && pluginAssemblyInfo.ClassName != null ? pluginAssemblyInfo.ClassName : "(null)"));
                    }
                }
            }
        }

        /// <summary>
        /// A record is marked initialised once its Init call returns, whatever code it returns. If
        /// Init throws, the flag stays false and the failure is logged in RunParallelDelegate.
        /// </summary>
        public void Init()
        {
            WriteLog("Init() start");
            RunParallel(
                delegate(PluginRecord rec)
                {
                    WriteLog("Init() delegate() start", rec.ClassName);
                    rec.Receiver.Init();
                    rec.IsInitialized = true;
                    WriteLog("Init() delegate() end", rec.ClassName);
                    return;
                });

            WriteLog("Init() end");
        }

        /// <summary>
        /// Return codes from each plugin's Start are ignored; the method returns only after every
        /// plugin's Start has returned.
        /// </summary>
        public void Start()
        {
            WriteLog("Start() start");

            RunParallel(
                delegate(IPlugin plugin)
                {
                    WriteLog("Start() delegate() start", plugin.GetType().Name);
                    plugin.Start();
                    WriteLog("Start() delegate() end", plugin.GetType().Name);
                    return;
                });

            WriteLog("Start() end");
        }

        /// <summary>
        /// For PluginCore plugins, the no-argument Stop joins the worker thread, so this waits
        /// until every such thread has ended.
        /// </summary>
        public void Stop()
        {
            WriteLog("Stop() start");
            RunParallel(
                delegate(IPlugin plugin)
                {
                    WriteLog("Stop() delegate() start", plugin.GetType().Name);
                    plugin.Stop();
                    WriteLog("Stop() delegate() end", plugin.GetType().Name);
                    return;
                });

            WriteLog("Stop() end");
        }

        /// <summary>
        /// Interlocked keeps ids unique even when this is called from several threads.
        /// </summary>
        protected int GetNextPluginId()
        {
            return Interlocked.Increment(ref _pluginID);
        }

        /// <summary>
        /// Adapts an action on the plugin instance to the overload that takes the record.
        /// </summary>
        public void RunParallel(Action<IPlugin> func)
        {
            RunParallel(delegate(PluginRecord rec) { func(rec.Receiver); });
        }

        /// <summary>
        /// Shared by all work items of one RunParallel call. Count holds how many items have not
        /// finished, and the item that brings it to zero sets IsAllDone.
        /// </summary>
        protected class RunParallelCounter
        {
            public int Count;
            public ManualResetEvent IsAllDone;
        }

        /// <summary>
        /// Everything one queued work item needs, passed to the thread pool as its state object.
        /// </summary>
        protected class RunParallelParam
        {
            public RunParallelCounter Counter;
            internal Action<PluginRecord> Func;
            internal PluginRecord Rec;
        }

        internal void RunParallel(Action<PluginRecord> func)
        {
            WriteLog("RunParallel() start");

            // The count below is taken from this snapshot, so it matches the number of items
            // queued from it.
            List<PluginRecord> plugins = new List<PluginRecord>(_pluginList); // copy, can be modified
            
            WriteLog("RunParralel() plugins count", plugins.Count);

            // With no plugins nothing is queued, so no item would ever set the event; returning
            // here avoids waiting on it.
            if (plugins.Count <= 0) // no threads
                return;

            RunParallelCounter counter = new RunParallelCounter();
            counter.Count = plugins.Count;

            // The using block disposes the event only after the wait below ends, which is after
            // the last item has called Set.
            using(counter.IsAllDone = new ManualResetEvent(false))
            {
                foreach (PluginRecord plugin in plugins)
                {
                    try
                    {
                        RunParallelParam param = new RunParallelParam();
                        param.Counter = counter;
                        param.Func = func;
                        param.Rec = plugin;
                        ThreadPool.QueueUserWorkItem(RunParallelDelegate, param);
                    }
                    catch (Exception e)
                    {
                        WriteLog(e);
                        AppLogClient.QuickSendException(e,
                            new Property("PluginAssemblyName", plugin.AssemblyName.CodeBase),
                            new Property("PluginClassName", plugin.ClassName),
                            new Property("PluginFunc", func.ToString()));
                    }
                }

                // Each 30-second timeout only logs a warning and waits again; the method returns
                // only once IsAllDone is set.
                while (!counter.IsAllDone.WaitOne(NOTDONE_MESSAGE_TIMEOUT))
                {
                    WriteLog("RunParallel() tasks takes too long");
                }

                WriteLog("RunParallel() end");
            }
            
           
        }

        /// <summary>
        /// Runs on a pool thread. It calls the action for one record, then decrements the shared
        /// count whether or not the action threw, and the item that reaches zero releases the wait
        /// in RunParallel.
        /// </summary>
        private void RunParallelDelegate(object o)
        {
            try
            {
                RunParallelParam param = null;

                try
                {
                    param = (RunParallelParam)o;
                    WriteLog("RunParallelDelegate() start", param.Rec.ClassName);
                    param.Func(param.Rec);

                    WriteLog("RunParallelDelegate() delegate finished", param.Rec.ClassName);
                }
                catch (Exception e)
                {
                    WriteLog(e);
                    AppLogClient.QuickSendException(e,
                        new Property("PluginAssemblyName", param.Rec.AssemblyName.CodeBase ?? "<null>"),
                        new Property("PluginClassName", param.Rec.ClassName),
                        new Property("PluginFunc", param.Func.ToString()));
                }

                if (param == null)
                {
                    return;
                }

                // The decrement runs after a failed action too, so a plugin that throws still
                // counts as finished. For example, with 3 plugins the count goes 3, 2, 1, 0, and
                // only the last item to finish sets the event.
                if (Interlocked.Decrement(ref param.Counter.Count) == 0)
                {
                    WriteLog("RunParallelDelegate() last one", param.Rec.ClassName);

                    param.Counter.IsAllDone.Set();
                }

                WriteLog("RunParallelDelegate() end", param.Rec.ClassName);
            }
            catch (Exception e)
            {
                WriteLog(e);
                AppLogClient.QuickSendException(e);
            }
        }

        /// <summary>
        /// Disposing stops every plugin and waits for it, in the same way as Stop.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }


        /// <summary>
        /// Static so the constructor and pool threads can log through it; every line is tagged with
        /// the fixed source name PluginServer.
        /// </summary>
        public static void WriteLog(params Object[] objParams)
        {
            Dorsavan.Constants.LogUtils.WriteLog("PluginServer", objParams);
        }


        /// <summary>
        /// Counts records whose Init call returned without throwing.
        /// </summary>
        public int InitializedPluginCount()
        {
            int ret = 0;
            foreach (PluginRecord pluginRecord in _pluginList)
            {
                try
                {
                    if (pluginRecord.IsInitialized)
                    {
                        ret++;
                    }
                }
                catch (Exception e)
                {
                    WriteLog(e);
                    AppLogClient.QuickSendException(e, new Property("PluginAssemblyCodeBase", pluginRecord.AssemblyName.CodeBase), 
                        new Property("PluginAssemblyClassName", pluginRecord.ClassName));
                }
            }

            return ret;
        }

        /// <summary>
        /// Asks each plugin for its state at the moment of the call, so the result can change as
        /// threads finish. A plugin whose IsRunning throws is reported and not counted.
        /// </summary>
        public int RunningPluginCount()
        {
            int ret = 0;
            foreach (PluginRecord pluginRecord in _pluginList)
            {
                try
                {
                    if (pluginRecord.Receiver != null && pluginRecord.Receiver.IsRunning())
                    {
                        ret++;
                    }
                }
                catch (Exception e)
                {
                    WriteLog(e);
                    AppLogClient.QuickSendException(e, new Property("PluginAssemblyCodeBase", pluginRecord.AssemblyName.CodeBase),
                        new Property("PluginAssemblyClassName", pluginRecord.ClassName));
                }
            }

            return ret;
        }

        /// <summary>
        /// Counts plugins that were created, not descriptors given; entries that failed to parse or
        /// load are not included.
        /// </summary>
        public int LoadedPluginCount()
        {
            return _pluginList.Count;
        }


    }
}
