/*
 * Sample entry point that queries the log database once and prints the results. It registers a
 * handler that traces and logs any unhandled exception, asks LogServerDb for the region that holds
 * Login events with message id 122, and prints every event of a wide fixed time range. It then
 * shows the count and time span of the oldest index file and a LastClen value read from a new
 * configuration provider.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Dorsavan.AppEvents;
using Dorsavan.Configuration.Provider;
using Dorsavan.FileSystem;

namespace Dorsavan.LogServerDatabase
{
    class Program
    {
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            var fileSystemProvider = new FileSystemProvider();
            var provider = new ConfigurationProvider();
            
            var db = LogServerDb.Instance;

            var region = db.CreateDbRegion(Constants.AppEventType.Login, 122);

            var events = region.GetEventList(new DateTime(2000, 1, 1), new DateTime(2020, 1, 1));
            Console.WriteLine("Events count: " + events.Count);
            foreach (var appEvent in events)
            {
                Console.WriteLine(" - Id: {0}, nr: {1}, type: {2}", appEvent.Id, appEvent.Nr, appEvent.Type);
            }

            Console.WriteLine();
            Console.WriteLine();

            AppEventCollectionIndexEx indexEx = region.GetFirstFile();
            if (indexEx != null)
            {
                Console.WriteLine("Count: {0} from: {1}, to: {2}", indexEx.Index.CollectionEventCount, indexEx.Index.CollectionStartTime, indexEx.Index.CollectionEndTime);
            }

            var lastClen = provider.AppData.LogServerService[0].LastClen.GetValue();
            Console.WriteLine("provider.appData.logServerService[0].lastClen = " + lastClen);
        }

        /// <summary>
        /// The exception object is cast to Exception because the logging call takes that type.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Trace.WriteLine(args.ExceptionObject);
            Utils.LogUtils.LogLost((Exception)args.ExceptionObject, true);
        }
    }
}
