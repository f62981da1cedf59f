using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

namespace Dorsavan.Tests.Plugins
{
    /// <summary>
    /// An application domain whose .config holds the given system.serviceModel section, as a host
    /// program's .config names the remote services the plug-ins call.
    /// </summary>
    internal sealed class PluginDomain : IDisposable
    {
        private readonly AppDomain _domain;
        /// <summary>
        /// GetTempFileName already creates the file, so Dispose deletes it even if it is never
        /// rewritten.
        /// </summary>
        private readonly string _config = Path.GetTempFileName();

        public PluginDomain(string serviceModel)
        {
            string testConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dorsavan.Tests.dll.config");
            // The test assembly's own config is the starting point, so its settings carry into the
            // new domain. Without one, a bare configuration root is used.
            XDocument config = File.Exists(testConfig) ? XDocument.Load(testConfig) : new XDocument(new XElement("configuration"));
            // The section is appended as given, so it must be a single well-formed element.
            config.Root.Add(XElement.Parse(serviceModel));
            config.Save(_config);
            // A domain's configuration file is fixed when the domain is made, hence a new domain
            // per config. The same ApplicationBase lets it load the test assemblies.
            _domain = AppDomain.CreateDomain("Plugins", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = _config });
        }

        public T Create<T>() where T : MarshalByRefObject
        {
            // T must be MarshalByRefObject so that calls run inside the new domain and the plug-in
            // reads that domain's config.
            return (T)_domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped before returning, so
            // the port is only known to be free at that moment.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // The domain is unloaded before its config file is deleted.
            AppDomain.Unload(_domain);
            File.Delete(_config);
        }
    }
}
