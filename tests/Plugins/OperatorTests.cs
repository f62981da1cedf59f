using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.Operator;
using Dorsavan.WaDbProvider;
using FakeS3;
using Licence.LicensingReference;
using LicensingServer;
using Xunit;

namespace Dorsavan.Tests.Plugins
{
    /// <summary>
    /// The Operator plug-in (not licence-gated) on a master: the web categories from the fake S3
    /// server into WaDb, the first-run event, and the licensing calls that the stand-in refuses.
    /// </summary>
    public class OperatorTests
    {
        private static IConfigurationProvider Configuration()
        {
            var configuration = new ConfigurationProvider(new ConfigurationPoolMemory());
            // Off, so only the test that turns it on takes the first-run path.
            configuration.Local.Common.FirstRun.SetValue(false);
            return configuration;
        }

        private static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
        }

        private static string Protect(string value)
        {
            // The cloud and category settings below are stored in this form.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        [Fact]
        public void WebCategoriesFromCloudStorageAreLoadedIntoWaDb()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Dorsavan.Tests.Operator." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            int port = PluginDomain.FreePort();
            using (var s3 = new FakeS3Server(port))
            {
                s3.Start();
                var upload = new MemoryStream();
                // leaveOpen keeps the MemoryStream usable. Disposing the gzip stream writes its
                // end before ToArray.
                using (var gzip = new GZipStream(upload, CompressionMode.Compress, true))
                {
                    // Two categories with one pattern each, hence two rows in tbl_WebCategory.
                    byte[] text = Encoding.UTF8.GetBytes("[News - Working]\r\n*.news.example\r\n\r\n[Games - NonWorking]\r\n*.play.example\r\n");
                    gzip.Write(text, 0, text.Length);
                }
                // The path is the bucket, then the key, matching AS3Bucket and AS3Path below.
                new WebClient().UploadData("http://127.0.0.1:" + port + "/categories/web/categories.gz", "PUT", upload.ToArray());

                IConfigurationProvider configuration = Configuration();
                configuration.Configuration.Cloud.AS3ServiceUrl.SetValue("http://127.0.0.1:" + port + "/");
                configuration.Configuration.Cloud.AS3Key.SetValue(Protect("key"));
                configuration.Configuration.Cloud.AS3SecretKey.SetValue(Protect("secret"));
                configuration.Configuration.WebCategories.AS3Bucket.SetValue(Protect("categories"));
                configuration.Configuration.WebCategories.AS3Path.SetValue("web/categories.gz");
                string connectionString = "Data Source=" + Path.Combine(folder, "WaDb.db");
                configuration.Local.Data2Db.WaDbConnectionString.SetValue(connectionString);
                new WaDbDataProvider(connectionString).Dispose();

                var plugin = new OperatorPlugin(configuration);
                plugin.Start();
                // WaitFor gives up silently after 30 s; the assert below then reports the timeout.
                WaitFor(() => !configuration.AppData.Operator.DownloadWebCategories.GetValue());
                plugin.Stop(true);

                Assert.False(configuration.AppData.Operator.DownloadWebCategories.GetValue());
                using (var connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();
                    Assert.Equal(2L, new SQLiteCommand("SELECT COUNT(*) FROM tbl_WebCategory", connection).ExecuteScalar());
                }
            }
            // Pooled connections keep the database file open, and Directory.Delete could fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheFirstRunEventIsSentOnceTheSystemRuns()
        {
            IConfigurationProvider configuration = Configuration();
            configuration.Local.Common.FirstRun.SetValue(true);
            configuration.Configuration.Common.Rank.SetValue("slave");
            var state = new ServiceState.ServiceState();
            // Announced so the plug-in sees the system running; withdrawn in the finally.
            state.NotifyOfStart(ServiceName.DORSAVAN_RUNNING);
            try
            {
                new OperatorPlugin(configuration).Start();
                WaitFor(() => !configuration.Local.Common.FirstRun.GetValue());
            }
            finally
            {
                state.NotifyOfStop(ServiceName.DORSAVAN_RUNNING);
            }

            Assert.False(configuration.Local.Common.FirstRun.GetValue());
        }

        /// <summary>
        /// Counts the calls that reach the licensing stand-in.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class CountingLicensing : ILicensing
        {
            private readonly LicensingService _service = new LicensingService();
            public int InstallationEndedCalls;
            public int RegisterCalls;

            public LicenseActivationResponse Activate(LicenseActivationRequest request) { return _service.Activate(request); }
            public RenewalFreeLicenceResponse RenewalFreeLicence(RenewalFreeLicenceRequest request) { return _service.RenewalFreeLicence(request); }
            public LicenseValidationResponse Validate(LicenseValidationRequest request) { return _service.Validate(request); }

            public LicenseRegistrationResponse Register(LicenseRegistrationRequest request)
            {
                Interlocked.Increment(ref RegisterCalls);
                return _service.Register(request);
            }

            public InstallationInformationResponse InstallationEnded(InstallationInformationRequest request)
            {
                Interlocked.Increment(ref InstallationEndedCalls);
                return _service.InstallationEnded(request);
            }
        }

        /// <summary>
        /// Created in the plug-in domain and called through a proxy, so the client endpoint config
        /// applies only in there.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            private OperatorPlugin _plugin;

            public void Start()
            {
                IConfigurationProvider configuration = Configuration();
                configuration.Local.Setup.InstallStatus.SetValue(1);
                configuration.Local.Setup.TryRegisterAgain.SetValue(true);
                // Static, but set only inside the plug-in domain.
                global::Licence.LicenceUtils.Configuration = configuration;
                // Mono's WCF is not safe when two threads make the first client of a configured
                // endpoint at once, as both jobs do here (the loser is retried an hour later).
                new LicensingClient().Abort();
                _plugin = new OperatorPlugin(configuration);
                _plugin.Start();
            }

            /// <summary>
            /// The delays to the next try of the install-information and registration jobs.
            /// </summary>
            public double[] NextTries()
            {
                return new[] { "_installInfoJob", "_registerInstallationJob" }.Select(job =>
                {
                    object mustSuccessJob = typeof(OperatorPlugin).GetField(job, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_plugin);
                    var timer = (DelayedJob)mustSuccessJob.GetType().GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mustSuccessJob);
                    // A stopped timer is reported as 0, so the wait below goes on until both are
                    // armed.
                    return timer.Enabled ? timer.Interval : 0;
                }).ToArray();
            }

            public void Stop()
            {
                _plugin.Stop(true);
            }
        }

        [Fact]
        public void TheRefusedInstallInformationAndRegistrationAreTriedAgainInAnHour()
        {
            var licensing = new CountingLicensing();
            string address = "http://127.0.0.1:" + PluginDomain.FreePort() + "/Licensing";
            var host = new ServiceHost(licensing);
            host.AddServiceEndpoint(typeof(ILicensing), new BasicHttpBinding(), address);
            host.Open();
            // The using encloses the try/finally, so the settings are put back after the host is
            // closed.
            using (new MachineSettings("local.setup.isInstallationInformationSent", "local.setup.isRegistered"))
            try
            {
                using (var domain = new PluginDomain("<system.serviceModel><client><endpoint address='" + address + "' binding='basicHttpBinding' contract='LicensingReference.ILicensing' /></client></system.serviceModel>"))
                {
                    Runner runner = domain.Create<Runner>();
                    runner.Start();
                    // 60 * 60 * 1000 ms = 3,600,000 ms, one hour.
                    WaitFor(() => runner.NextTries().All(delay => delay == 60 * 60 * 1000));
                    double[] nextTries = runner.NextTries();
                    runner.Stop();

                    Assert.Equal(new double[] { 3600000, 3600000 }, nextTries);
                    // Exactly one call each: a refusal is not retried straight away.
                    Assert.Equal(1, licensing.InstallationEndedCalls);
                    Assert.Equal(1, licensing.RegisterCalls);
                }
            }
            finally
            {
                host.Close();
            }
        }
    }
}
