using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Dorsavan.AppEvents;
using Dorsavan.ClientManagementService;
using Dorsavan.Cloud;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Computer;
using Dorsavan.Configuration.Provider;
using Dorsavan.Configuration.Security;
using Dorsavan.Constants;
using Dorsavan.FileSystem;
using Dorsavan.SettingManager;
using Dorsavan.SystemCommunication;
using FakeS3;
using Microsoft.Win32;
using Xunit;
using CmsHelper = Dorsavan.ClientManagementServiceCommunicationHelper.ClientManagementServiceCommunicationHelper;

namespace Dorsavan.Tests.ClientManagement
{
    /// <summary>
    /// A master (the ClientManagementService's WCF server, settings file and cloud upload) and a
    /// client computer (005 helper, SettingManager) on this computer, each over a registry key of
    /// its own; one test runs the master as the real service under mono-service, with a registry
    /// of its own. The service's port is fixed (26523): these tests run one at a time.
    /// </summary>
    public class ClientManagementTests : IDisposable
    {
        // Made for these tests only (openssl, RSA 1024): the master's certificate with its private
        // key (PKCS#12, no password) and the same certificate as the clients keep it.
        private const string MASTER_CERT = "MIIGNQIBAzCCBf8GCSqGSIb3DQEHAaCCBfAEggXsMIIF6DCCAucGCSqGSIb3DQEHBqCCAtgwggLUAgEAMIICzQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIqouWHaafPpgCAggAgIICoB4Kiqg9EtANFV1RWKvukOnHagfb0UgBWF89NFR2mxQlgXU14UPcbjr2IfdqjZxy+VAfwdU+RK5Mjw4hNQalOKZBWVvaRmteJF9iCc7J4qJAKhHImJ3SsjcPTIBIy+rmexD8nRZo8qLcopplXFevX7BY4TOQhGsssragkm7ygNYqtQqOqIfeDCzAie5I5isDZapn2BsZOCGXkc2OPKT/fxFnIXqhxrhc6SBgxQiayi+PRCZGpJyAEF/GYR8giaTKszrujiv8QILoYNZaw7MrIvjztQJbaQRfp2wyGL4CdEcLEhJ8SEvF/BdszYhyQsyS0uBTz/HftUP2dDTxZDYUIKUkC3GE6nqrLOaL4lYtDwxb3U3qz/TmLTqWoZVR1om9W9ZJVE2eMR5pG9Awx4FKTzSGg/atwhtjh58UXi6bkxqULmNWJbzu1p2BdlWfsRINzrbvmNBZhIEh/7PMMvsK9m5YDSfR4QpvvSgPaQzWmtAzy0uP6SZJL3JOrogftY7oTJ8JI3xa73zffKrTwPw2A6yvmo+iskH7YVuz3/T+us3hUltIdqsQ2dPW3Fg/v4usBvhRJyvgOk3buVaJ/09ZdYUquCjC2aFWXKPw72Q5pnnAdyZ4EuiRa2wO4BtbFQybOwaHtIxxK0Z4OS2sEEh+Lf/dwwpuWTfBlw5rbU1aY+Pya/YQbdyeq+fnl7mHBdl0DIDM1Lq8jvfZVfMwLlnDncmcf0Xgdc+gtxs5NNzcWqE4m9YeaeE7OZ/0Yk10jpWoTmLKo8y+hdqUNsTdqHcg89dRw6Z2gOc7wzu9ak9lMOIHAHVaK6zCT7EtPrfw30nGJurcVzecCzayyBRqOclix0asWlIlj5eiWuBRdPG+wfi183PTIl5oXzu/zvpZbocZpDCCAvkGCSqGSIb3DQEHAaCCAuoEggLmMIIC4jCCAt4GCyqGSIb3DQEMCgECoIICpjCCAqIwHAYKKoZIhvcNAQwBAzAOBAgHZG7Wmw8UVgICCAAEggKABrN0hOsUgjq/Cg03iggjqZaI2upvx0FD53dMYiZs1qrILeiwcu1SkOw6/TUxAJx1aIVAZY8V9E8axbYp1OhNrmJEj3K/kYGwPQsskL0RYOjY86ImB7kCZ0KKtUndChi+Cpo++UkBVglmLmUri2PMcD2Kv2VtbaBscIhQgR4NQFqasYKjfHZfMYW4/R8oK0hf2tv/J5UyuiKCp5NYFVlknEd/XiOlV4KdtE7EMZ49c5AiCezjYHvWq023ZIfgWIYibaT3f3+7lnH5cazL1Jf/Vkz0FOoWksoLyK1aeHOtOnevF4mY+1PZWvuRpW9buHIk1tHvCnRiEIIUo+UNag/Db8GNqVAKH5p2NosKDl6WTQp7EgobVX9x+Xp0Q19jjT0iJO1alD2SHk6yYIXyP9uoVJWQBMeSH06dU2zUU26NlUbvzD5yndRY7NEZGfwr2tMAWnTeVm5AIusfaD3QP0/j2+oYgnagctt7qHo85+C4k3yLOVPTXiQY+gibC+pjHd0AaFi4lhsdiYQWo3ZsPJBVKYG2e8j+gfR+8+vUO4lbWZMAMcctLuuZNz2/v1/TG7k9m48eLAB4/KOSSbt7Aw9VX2UpRYB2pfutosRAlViojYeZMneijwpV2vELUoLzSw1qT4J7y1RkoYhYDKhPOWPY/c2gy8iRZuHUlnWbIvJk4hDu5y3E5jtlm6IAdLyd5we1zRqKCdVm72I9jrpOy61VTwaedktXyebdLf6n12i8ntNghP6yFNoOh3hLSkcL8o4o8SsGVoaJBpxze65dsX4r1IbvYOMUcQbjshKWFJFQwS4TmXGiXgcgXZpHrSaTZwT1BFcRVEodGRe1Jf16dcaHPDElMCMGCSqGSIb3DQEJFTEWBBRVJlJWpXeDckEAR38qAXEpsWjOwDAtMCEwCQYFKw4DAhoFAAQUiJiaQfrTEkDgJ0ltHV1kFzQzZdAECIV+V+uJR3DK";
        private const string CLIENT_CERT = "MIICPjCCAaegAwIBAgIUC/HwM/5cYU5wBVx0TTWAy2verGswDQYJKoZIhvcNAQELBQAwMDEuMCwGA1UEAwwlRG9yc2F2YW4gQ2xpZW50TWFuYWdlbWVudFNlcnZpY2UgdGVzdDAgFw0yNjEyMTQwNDIxMTBaGA8yMTI2MTEyMDA0MjExMFowMDEuMCwGA1UEAwwlRG9yc2F2YW4gQ2xpZW50TWFuYWdlbWVudFNlcnZpY2UgdGVzdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAoHPBIvIOvFyPrXiPrM9qJ4l74EP+FehbkVmtFRWy+xa/gso2Trs3LwxohU9H7rA6WdFHOVb+gc9GGUWTYKoS5IKxnMWxCFMXTVg2zXRovHC+AB4Dc+kFVB/3OHWmRN3vMQBP4qkZtbr08Wpe/mqx9BZVYN3sUdGFHmLlmidKiXkCAwEAAaNTMFEwHQYDVR0OBBYEFLlOLyXmKj2CQq+K3dbuI/GxnW6wMB8GA1UdIwQYMBaAFLlOLyXmKj2CQq+K3dbuI/GxnW6wMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAhuLzeGHKUH5Xbe03zNr4JTKWTqJUNlVd+PJB3A46EvONFOekGtIHwvvs+0pqRsSv1HjAT4RsgqTRW5LdZGhksNBZbFUpcI1/DvHzW6GvjqolYujodoAVwS6caZUQLLxhanEfOSaXa0EHS1mbUsKWjKSlOQoiHGneU/0RY9ethwE=";
        private const int SERVICE_PORT = 26523;

        /// <summary>
        /// Exactly one separator at the end whether BaseDirectory has one or not, so file names can
        /// be appended directly, as in "-r:" + Bin + "Dorsavan.Configuration.dll".
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own registry key and
        /// its own folder, both removed in Dispose.
        /// </summary>
        private readonly string _basePath = @"Software\DorsavanTests\" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Ends with a separator: the code appends file names to it directly, as _dir +
        /// "settings.cs".
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dorsavan-cms-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly FileSystemProvider _fs = new FileSystemProvider();
        private readonly ConfigurationProvider _master;
        private readonly ConfigurationProvider _client;

        public ClientManagementTests()
        {
            _master = Provider("master");
            _client = Provider("client");
            // Both computers share the group code, the data password and the path of the client
            // settings file. Folder("setting") gives the same folder for both.
            foreach (ConfigurationProvider computer in new[] { _master, _client })
            {
                computer.Local.Common.GroupCode.SetValue("group");
                computer.Configuration.Common.DataPassword.SetValue("data password");
                computer.Local.ClientManagementService.ClientSettingFileName.SetValue(new[] { Folder("setting") + "monitor.xml" });
            }
            // A connection string, so the file name follows "Data Source=".
            _master.Local.ClientManagementService.CommunicationSecurityDb.SetValue("Data Source=" + _dir + "CommunicationSecurity.db");
            _master.Local.ClientManagementService.CommunicationSecurityCert.SetValue(MASTER_CERT);
            _master.Local.ClientManagementService.WaDataPath.SetValue(Folder("WaData"));
            _master.Local.ClientManagementService.AppDataPath.SetValue(Folder("AppData"));
            // The SecureString is disposed as soon as the password is saved.
            using (SecureString password = Encoding.UTF8.GetBytes("master password").ToSecureString())
            {
                new PasswordManager(_master).SaveUserPassword(password);
            }

            _client.Configuration.Common.Rank.SetValue("client");
            // The client reaches the master on this computer, where StartMaster or mono-service
            // listens.
            _client.Configuration.ClientManagementService.EndPoint.SetValue(new[] { "127.0.0.1" });
            _client.Local.ClientManagementService.CommunicationSecurityClientCert.SetValue(CLIENT_CERT);
            // A fresh workstation code for each test, so no secret stored by an earlier test
            // matches it.
            _client.Local.Workstation.WorkstationCode.SetValue(Guid.NewGuid().ToString());
        }

        public void Dispose()
        {
            // With false, a missing key raises no exception.
            Registry.CurrentUser.DeleteSubKeyTree(_basePath, false);
            // The constructor always creates folders under _dir, so the folder exists here.
            Directory.Delete(_dir, true);
        }

        private ConfigurationProvider Provider(string computer)
        {
            // Each computer sits under its own subkey of _basePath, so the one DeleteSubKeyTree in
            // Dispose removes them all, including "defaults".
            return new ConfigurationProvider(new ConfigurationPool(new ConfigurationPoolRegistry(Registry.CurrentUser, _basePath + @"\" + computer)));
        }

        private string Folder(string name)
        {
            // CreateDirectory returns an existing folder without error, so the same name can be
            // asked for more than once, as TwoSettingsFiles does.
            return Directory.CreateDirectory(_dir + name).FullName + Path.DirectorySeparatorChar;
        }

        private WcfServerStarter StartMaster()
        {
            // Callers dispose the starter when their calls are done.
            var starter = new WcfServerStarter(_fs, _master, new WorkstationCommunicationSecurityProvider(_master.Local.ClientManagementService.CommunicationSecurityDb.GetValue()));
            starter.Start();
            return starter;
        }

        /// <summary>
        /// An AppEvents file as the clients send their data.
        /// </summary>
        private byte[] AppEvents(int count)
        {
            var collection = new AppEventCollection { Workstation = new Workstation(_client) };
            for (int i = 0; i < count; i++)
            {
                collection.Events.Add(new AppEvent(AppEventType.AppLogEvent, 9008, null, new Property("Probe", "event " + i)));
            }
            // UTF-8 bytes of the serialized text. The service test compares the stored file with
            // them byte for byte.
            return Encoding.UTF8.GetBytes(Dorsavan.AppEvents.Utils.SerializeAppEvents(collection));
        }

        private static string Protect(string value)
        {
            // The cloud settings hold values in this form; for example, "logs" becomes "bG9ncw==".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        private static bool WaitFor(Func<bool> condition, int milliseconds = 30000)
        {
            // Only the sleeps are counted, so the time spent in condition adds to the real wait.
            // The default is up to 30 s in steps of 100 ms.
            for (int waited = 0; waited < milliseconds && !condition(); waited += 100)
            {
                Thread.Sleep(100);
            }
            // Checked once more, so a condition that turns true during the last sleep still
            // counts.
            return condition();
        }

        private static bool Listens(int port)
        {
            try
            {
                using (var tcp = new TcpClient())
                {
                    // A connection made means something accepts on the port. A refused connection
                    // throws SocketException and yields false.
                    tcp.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// The settings of one computer written into the registry of the programs started with
        /// MONO_REGISTRY_PATH=registry, by Mono's C# shell.
        /// </summary>
        private void CopySettings(ConfigurationProvider computer, string registry)
        {
            // With no arguments the pool writes to the registry that MONO_REGISTRY_PATH points the
            // csharp process at.
            var script = new StringBuilder("var pool = new Dorsavan.Configuration.ConfigurationPoolRegistry();\n");
            // A null regex exports every property.
            foreach (ConfigurationProperty property in computer.ConfigurationPool.ExportToPropertyArray(null))
            {
                // {{ and }} give literal braces. Values become verbatim strings with quotes
                // doubled, so a"b is written as @"a""b".
                script.AppendFormat("pool.SetMultipleValue(@\"{0}\", new string[] {{ {1} }});\n", property.Name,
                    string.Join(", ", property.Value.Select(v => "@\"" + v.Replace("\"", "\"\"") + "\"")));
            }
            File.WriteAllText(_dir + "settings.cs", script.ToString());
            // -r: references the configuration assembly for the script, and MONO_PATH lets Mono
            // find the assemblies it loads from Bin.
            var start = new ProcessStartInfo("csharp", "-r:" + Bin + "Dorsavan.Configuration.dll " + _dir + "settings.cs") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["MONO_PATH"] = Bin;
            using (Process csharp = Process.Start(start))
            {
                // A script that fails or hangs fails the test here instead of leaving the service
                // with missing settings.
                Assert.True(csharp.WaitForExit(60000));
                Assert.Equal(0, csharp.ExitCode);
            }
        }

        [Fact]
        public void TheServiceUnderMonoServiceTakesAWorkstationsSecretAndAcceptsOnlyCallsThatCarryIt()
        {
            // The port is fixed, so a service already running would answer the calls instead of
            // the one started here.
            Assert.False(Listens(SERVICE_PORT), "Another ClientManagementService runs on this computer.");
            // Set before CopySettings, which copies only what is set by then.
            _master.Local.LogServerDatabase.RootPath.SetValue(Folder("log"));
            CopySettings(_master, _dir + "registry");
            string lockFile = _dir + "service.lock";
            // --no-daemon keeps the service in this Process. The lock file given with -l: holds
            // the PID that the finally block reads.
            var start = new ProcessStartInfo("mono-service", "--no-daemon -d:" + Bin + " -l:" + lockFile + " Dorsavan.ClientManagementService.exe") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = _dir + "registry";
            // Keeps the service's temporary files under _dir, which Dispose deletes.
            start.EnvironmentVariables["TMPDIR"] = Folder("tmp");
            using (Process service = Process.Start(start))
            {
                try
                {
                    Assert.True(WaitFor(() => Listens(SERVICE_PORT)));
                    byte[] data = AppEvents(3);

                    // The secret must be set up first, because StoreWaData carries it.
                    Assert.Equal(0, new CmsHelper(_client).NewComunicationSecurity());
                    Assert.Equal(0, new CmsHelper(_client).StoreWaData(data, true));
                    // Single: exactly one file, holding exactly the bytes sent.
                    string stored = Directory.GetFiles(_master.Local.ClientManagementService.WaDataPath.GetValue(), "*.xml").Single();
                    Assert.Equal(data, File.ReadAllBytes(stored));

                    // A secret the master never issued. The call must return 1 and store nothing.
                    _client.AppData.ClientManagementService.Password.SetValue(Convert.ToBase64String(new byte[16]));
                    Assert.Equal(1, new CmsHelper(_client).StoreWaData(data, true));
                    // Counts every file, not only *.xml, so the rejected call left nothing behind.
                    Assert.Single(Directory.GetFiles(_master.Local.ClientManagementService.WaDataPath.GetValue()));
                }
                finally
                {
                    if (File.Exists(lockFile))
                    {
                        // kill sends the PID from the lock file a stop request. The lock file is
                        // absent if the service never got that far.
                        Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
                    }
                    // Kill only as a last resort, so the fixed port is free for the next test.
                    if (!service.WaitForExit(20000))
                    {
                        service.Kill();
                    }
                }
            }
        }

        [Fact]
        public void SettingManagerOfAClientTakesTheMastersSettingsAndPasswordHashDirectly()
        {
            // A group code that differs from the "group" both computers got in the constructor, so
            // finding it on the client proves the transfer.
            _master.Local.Common.GroupCode.SetValue("group of the master");
            new SettingsUpdater(_master).Update();

            using (StartMaster())
            {
                // Inside the using block, while the master still listens.
                new SettingManagerPlugin(_client).TriggerGetSetting();
            }

            Assert.Equal("group of the master", _client.Local.Common.GroupCode.GetValue());
            using (SensitiveByteArray master = new PasswordManager(_master).GetPasswordHash())
            using (SensitiveByteArray client = new PasswordManager(_client).GetPasswordHash())
            {
                // Only the master saved a password, so an equal hash on the client came from the
                // master.
                Assert.Equal(master.Data, client.Data);
            }
        }

        [Fact]
        public void AppDataSentInPartsArrivesAsOneFileForData2DbAlsoAfterTheSecretChanged()
        {
            byte[] data = AppEvents(100);
            // The assert keeps the data larger than 4096 bytes, the size this test relies on to
            // make the data go in parts.
            Assert.True(data.Length > 4096);

            using (StartMaster())
            {
                var helper = new CmsHelper(_client);
                Assert.Equal(0, helper.NewComunicationSecurity());
                // The secret changes before the data is sent, so the parts must arrive under the
                // new one.
                Assert.Equal(0, helper.ChangeCommunicationSecurity(DateTime.Now));
                Assert.Equal(0, helper.StoreAppData(data, false));
            }

            string stored = Directory.GetFiles(_master.Local.ClientManagementService.AppDataPath.GetValue()).Single();
            // All 100 events come back from one file, so no part was lost or stored apart.
            Assert.Equal(100, Dorsavan.AppEvents.Utils.DeserializeAppEventsFromFile(stored).Events.Count);
        }

        /// <summary>
        /// A helper given the master's address works with this computer's settings, as the one
        /// built from them does.
        /// </summary>
        [Fact]
        public void AHelperGivenTheMastersAddressSetsUpItsSecretAndSendsData()
        {
            using (new MachineSettings("appData.clientManagementService.password", "local.clientManagementService.communicationSecurityClientCert", "local.workstation.workstationCode"))
            using (StartMaster())
            {
                // This computer's settings, as the summary says; the three changed here are the
                // ones named to MachineSettings.
                var machine = new ConfigurationProvider();
                // An empty secret, so NewComunicationSecurity has to set one up.
                machine.AppData.ClientManagementService.Password.SetValue(string.Empty);
                machine.Local.ClientManagementService.CommunicationSecurityClientCert.SetValue(CLIENT_CERT);
                machine.Local.Workstation.WorkstationCode.SetValue(Guid.NewGuid().ToString());

                // Built from the address alone, with no provider passed.
                var helper = new CmsHelper("net.tcp://127.0.0.1:" + SERVICE_PORT + "/wcfService");
                Assert.Equal(0, helper.NewComunicationSecurity());
                Assert.Equal(0, helper.StoreWaData(AppEvents(3), true));
            }
            Assert.Single(Directory.GetFiles(_master.Local.ClientManagementService.WaDataPath.GetValue()));
        }

        [Fact]
        public void OneCertificateEncryptsAndDecryptsMoreThanOnce()
        {
            // The certificate was saved without a password, so the bytes alone load it together
            // with its private key.
            var certificate = new X509Certificate2(Convert.FromBase64String(MASTER_CERT));
            string first = CertificateUtils.Encrypt("first", certificate);
            string second = CertificateUtils.Encrypt("second", certificate);

            Assert.Equal("first", CertificateUtils.Decrypt(first, certificate));
            Assert.Equal("second", CertificateUtils.Decrypt(second, certificate));
        }

        /// <summary>
        /// Two client settings files: the master's file and a copy of it.
        /// </summary>
        private string[] TwoSettingsFiles()
        {
            // Both files lie in the same folder the constructor created.
            string[] files = { Folder("setting") + "monitor.xml", Folder("setting") + "second.xml" };
            _master.Local.ClientManagementService.ClientSettingFileName.SetValue(files);
            new SettingsUpdater(_master).Update();
            // Copied after Update so the second file holds what was written to the first.
            // File.Copy throws if the target exists, but _dir is new for each test.
            File.Copy(files[0], files[1]);
            return files;
        }

        [Fact]
        public void TheMasterAnswersASettingsRequestWithTheRegionOfEachSettingsFile()
        {
            TwoSettingsFiles();
            // Called in-process, with no WCF channel between client and server.
            var server = new WcfServer(_fs, _master, new WorkstationCommunicationSecurityProvider(_master.Local.ClientManagementService.CommunicationSecurityDb.GetValue()));
            var param = new Parameter();
            param.AddProperty(new Property("CateIdVers", "1;"));
            param.AddProperty(new Property("Inte", string.Empty));
            ConfigurationPropertySet[] sets;

            server.GetSetting(new Workstation(_client), ref param, out sets);

            Assert.Equal("0", param.PropertyCollection.Get("Stat").Value);
            Assert.Equal(2, sets.Length);
            // One region for each of the two settings files.
            Assert.Equal(2, param.PropertyCollection.Count(property => property.Name == "CateIdVersRegi"));
        }

        /// <summary>
        /// A fake S3 server on a free port, and both computers set to take the settings from it.
        /// </summary>
        private FakeS3Server StartCloud()
        {
            // Port 0 makes the system pick a free port. The listener stops at once so FakeS3Server
            // can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var s3 = new FakeS3Server(port);
            s3.Start();
            foreach (ConfigurationProvider computer in new[] { _master, _client })
            {
                computer.Configuration.Common.ClientCommunicationType.SetValue("cloud");
                computer.Configuration.Cloud.AS3ServiceUrl.SetValue("http://127.0.0.1:" + port + "/");
                // The cloud values are stored in the form Protect gives.
                computer.Configuration.Cloud.AS3Key.SetValue(Protect("key id"));
                computer.Configuration.Cloud.AS3SecretKey.SetValue(Protect("secret key"));
                computer.Configuration.Cloud.AS3Bucket.SetValue(Protect("logs"));
                computer.Configuration.Cloud.AS3SettingsBucket.SetValue(Protect("settings"));
            }
            using (SensitiveByteArray hash = new PasswordManager(_master).GetPasswordHash())
            {
                // With no master to call, the client gets the master's password hash here.
                new PasswordManager(_client).SavePasswordHash(hash);
            }
            return s3;
        }

        [Fact]
        public void CloudSenderUploadsAtStartAndOnEvent3101AndAClientFallsBackToTheVersionBeforeAnUnreadableOne()
        {
            using (StartCloud())
            {
                var sender = new CloudSender(_fs, _master);
                var settingManager = new SettingManagerPlugin(_client);

                _master.Configuration.ClientManagementService.EndPoint.SetValue(new[] { "master-1" });
                new SettingsUpdater(_master).Update();
                // The upload at start, before any event.
                sender.CheckSettingSent();
                settingManager.TriggerGetSetting();
                Assert.Equal(new[] { "master-1" }, _client.Configuration.ClientManagementService.EndPoint.GetValue());

                _master.Configuration.ClientManagementService.EndPoint.SetValue(new[] { "master-2" });
                new SettingsUpdater(_master).Update();
                // Event 3101 makes the sender upload the newer settings.
                sender.ReceiveEvent(new OperationEvent(3101));
                // Three bytes that are no zip become the newest version. The client must fall back
                // to the master-2 version before them.
                new CloudClient(_master).PutSetting(new MemoryStream(new byte[] { 1, 2, 3 }), "monitor.xml.zip");
                settingManager.TriggerGetSetting();
                Assert.Equal(new[] { "master-2" }, _client.Configuration.ClientManagementService.EndPoint.GetValue());
            }
        }

        [Fact]
        public void AClientWhoseSettingsHaveNoReadableVersionGivesUpAfterTheOldest()
        {
            using (StartCloud())
            {
                var cloud = new CloudClient(_master);
                // Two versions, neither readable.
                cloud.PutSetting(new MemoryStream(new byte[] { 1 }), "monitor.xml.zip");
                cloud.PutSetting(new MemoryStream(new byte[] { 2 }), "monitor.xml.zip");

                // Task.Run bounds the call to 60 s: the client must give up rather than keep
                // asking.
                Assert.True(System.Threading.Tasks.Task.Run(() => new SettingManagerPlugin(_client).TriggerGetSetting()).Wait(60000));
            }
        }

        [Fact]
        public void CloudSenderSendsAgainWhileOneSettingsFileFailedToUpload()
        {
            using (StartCloud())
            using (var sender = new CloudSender(_fs, _master))
            {
                // An XML file with no closing tag, which fails to upload, so the sender must not
                // report the settings as sent.
                File.WriteAllText(TwoSettingsFiles()[1], "<XmlSetting>");

                sender.SendSettings();
                Assert.False(sender.IsSettingSent());
            }
        }

        /// <summary>
        /// The settings go whole to the settings bucket and their second copy to the logs bucket,
        /// from a stream left at its end after writing, and, with no settings bucket set, both
        /// copies to the logs bucket.
        /// </summary>
        [Fact]
        public void SettingsPutFromAStreamReachTheBucketsWhole()
        {
            using (StartCloud())
            {
                var cloud = new CloudClient(_master);
                var written = new MemoryStream();
                // The stream is left at position 3, its end. PutSetting must still send all three
                // bytes.
                written.Write(new byte[] { 1, 2, 3 }, 0, 3);
                cloud.PutSetting(written, "monitor.xml.zip");
                var setting = new CloudClient.DataId { Key = cloud.GetSettingsPath("monitor.xml.zip") };
                Assert.Equal(new byte[] { 1, 2, 3 }, cloud.GetSetting(setting));
                // The second copy, read from the logs bucket under the same key.
                Assert.Equal(new byte[] { 1, 2, 3 }, cloud.GetWaData(setting));

                _master.Configuration.Cloud.AS3SettingsBucket.SetValue("");
                cloud = new CloudClient(_master);
                cloud.PutSetting(new MemoryStream(new byte[] { 4, 5 }), "monitor.xml.zip");
                Assert.Equal(new byte[] { 4, 5 }, cloud.GetWaData(setting));
                // With no settings bucket, both copies are in the logs bucket: one under the
                // settings key and one under the key GetNextSetting gives for it.
                Assert.Equal(new byte[] { 4, 5 }, cloud.GetWaData(cloud.GetNextSetting(setting)));
            }
        }

        /// <summary>
        /// The whole settings file; null while it is being written.
        /// </summary>
        private static string ReadSettingsFile(string file)
        {
            try
            {
                string text = File.ReadAllText(file);
                // Without the closing tag the file is still being written, and null makes WaitFor
                // try again.
                return text.Contains("</XmlSetting>") ? text : null;
            }
            catch (IOException)
            {
                // Thrown while the writer holds the file.
                return null;
            }
        }

        /// <summary>
        /// The endpoint's section has capitals, which Mono's registry gives back in lower case; an
        /// empty endpoint is left out of the file.
        /// </summary>
        [Fact]
        public void SettingsUpdaterRewritesTheClientSettingsFileWhenAWatchedSettingChanges()
        {
            string file = _master.Local.ClientManagementService.ClientSettingFileName.GetValue()[0];
            using (var updater = new SettingsUpdater(_master))
            {
                updater.Start();
                _master.Configuration.ClientManagementService.EndPoint.SetValue(new[] { "master-1" });
                // Null while the file is being written, so "" stands in to make Contains false.
                Assert.True(WaitFor(() => (ReadSettingsFile(file) ?? "").Contains("master-1")));

                string text = null;
                // One empty endpoint, which the summary says is left out of the file.
                _master.Configuration.ClientManagementService.EndPoint.SetValue(new[] { "" });
                // text keeps the last complete read for the assert below.
                Assert.True(WaitFor(() => (text = ReadSettingsFile(file)) != null && !text.Contains("master-1")));
                Assert.DoesNotContain("endPoint#", text);
            }
        }

        [Fact]
        public void WithTheDefaultsTheClientSettingsFileIsWrittenInTheProgramsFolder()
        {
            string file = Bin + "setting\\monitor.xml";
            try
            {
                // Nothing is set under this subkey, so every setting reads its default, which puts
                // the file in the program's folder.
                new SettingsUpdater(Provider("defaults")).Update();
                Assert.True(File.Exists(file));
            }
            finally
            {
                // Outside _dir, so Dispose would not remove it.
                File.Delete(file);
            }
        }
    }
}
