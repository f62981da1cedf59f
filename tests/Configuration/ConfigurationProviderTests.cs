using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Configuration.Security;
using Dorsavan.Scheduler.Triggers;
using Microsoft.Win32;
using Xunit;

namespace Dorsavan.Tests.Configuration
{
    public class ConfigurationProviderTests
    {
        /// <summary>
        /// A provider over a registry key of its own, so the tests leave the real settings alone.
        /// </summary>
        private static ConfigurationProvider CreateProvider(string basePath)
        {
            // The pool reads and writes under HKEY_CURRENT_USER\basePath.
            return new ConfigurationProvider(new ConfigurationPool(new ConfigurationPoolRegistry(Registry.CurrentUser, basePath)));
        }

        private static string NewBasePath()
        {
            return @"Software\DorsavanTests\" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void SettingsWrittenByOneProviderAreReadByANewOneAndDeletedOnesReadTheirDefault()
        {
            string basePath = NewBasePath();
            var writer = CreateProvider(basePath);
            writer.Local.Common.Email.SetValue("mail@example.org");
            // A multi-valued item. Its property name ends with '#', as the deletes below show.
            writer.Local.CoreService.Clients.SetValue(new[] { "name-0", "name-1", "name-2" });
            writer.Local.Common.FirstRun.SetValue(false);
            try
            {
                var reader = CreateProvider(basePath);
                Assert.Equal("mail@example.org", reader.Local.Common.Email.GetValue());
                Assert.Equal(new[] { "name-0", "name-1", "name-2" }, reader.Local.CoreService.Clients.GetValue());
                Assert.False(reader.Local.Common.FirstRun.GetValue());

                // The reader sees the shorter list without being built again.
                writer.Local.CoreService.Clients.SetValue(new[] { "name-0" });
                Assert.Equal(new[] { "name-0" }, reader.Local.CoreService.Clients.GetValue());
            }
            finally
            {
                writer.ConfigurationPool.DeleteProperty("local.common.email");
                writer.ConfigurationPool.DeleteProperty("local.coreService.clients#");
                writer.ConfigurationPool.DeleteProperty("local.common.firstRun");
            }
            // A new provider, so nothing read before the deletes can count: each item must read
            // its default.
            var fresh = CreateProvider(basePath);
            Assert.Equal(string.Empty, fresh.Local.Common.Email.GetValue());
            Assert.Equal(fresh.Local.CoreService.Clients.DefaultValue, fresh.Local.CoreService.Clients.GetValue());
            Assert.True(fresh.Local.Common.FirstRun.GetValue());
            Registry.CurrentUser.DeleteSubKeyTree(basePath);
        }

        [Fact]
        public void TypedItemsReadTheFormsOtherWritersUse()
        {
            string basePath = NewBasePath();
            var provider = CreateProvider(basePath);
            var pool = provider.ConfigurationPool;
            // "0" and "False" both read as false.
            pool.SetSingleValue("configuration.common.monitoringEnabled", "0");
            Assert.False(provider.Configuration.Common.MonitoringEnabled.GetValue());
            pool.SetSingleValue("configuration.common.monitoringEnabled", "False");
            Assert.False(provider.Configuration.Common.MonitoringEnabled.GetValue());
            // A value that is not a boolean reads true.
            pool.SetSingleValue("configuration.common.monitoringEnabled", "not a bool");
            Assert.True(provider.Configuration.Common.MonitoringEnabled.GetValue());

            // Days.hours:minutes:seconds, so "02.03:04:05" is 2 days, 3 h, 4 min and 5 s.
            pool.SetSingleValue("appData.gui.statistics.runTimeTotal", "02.03:04:05");
            Assert.Equal(new TimeSpan(2, 3, 4, 5), provider.AppData.Gui.Statistics.RunTimeTotal.GetValue());

            // An item of the group indexed 3. The bytes are read back through a new provider.
            provider.AppData.LogServerService[3].LastDi.SetValue(new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, CreateProvider(basePath).AppData.LogServerService[3].LastDi.GetValue());
            Registry.CurrentUser.DeleteSubKeyTree(basePath);
        }

        [Fact]
        public void ChangeNotifierNamesTheChangedKeysAndDelayedJobRunsOnceForABurst()
        {
            string basePath = NewBasePath();
            var provider = CreateProvider(basePath);
            var keys = new List<string>();
            int elapsed = 0;
            using (var changed = new ManualResetEvent(false))
            using (var job = new ConfigurationDelayedJob(1500))
            using (IConfigurationChangedNotifier notifier = provider.ConfigurationPool.GetChangedNotifier(new Regex(@"^configuration\.cloud")))
            {
                notifier.ChangeEvent += (sender, args) => { lock (keys) keys.AddRange(args.Keys); changed.Set(); };
                // The job runs 1500 ms after a change.
                notifier.ChangeEvent += job.ConfigurationHandler;
                job.Elapsed += (sender, args) => Interlocked.Increment(ref elapsed);

                var other = CreateProvider(basePath);
                other.Local.Common.Email.SetValue("not watched");
                other.Configuration.Cloud.AS3Bucket.SetValue("first");
                Assert.True(changed.WaitOne(5000));
                // The second change comes about 700 ms after the first was seen, within the job's
                // 1500 ms. The job must therefore run once, not twice.
                Thread.Sleep(700);
                other.Configuration.Cloud.AS3Bucket.SetValue("second");
                // Leaves time for the job's 1500 ms after the last change, plus the notifier
                // noticing it.
                Thread.Sleep(4000);
            }
            lock (keys)
            {
                // The key keeps its capitals in the event.
                Assert.Contains("configuration.cloud.AS3Bucket", keys);
                Assert.DoesNotContain("local.common.email", keys);
            }
            Assert.Equal(1, elapsed);
            Registry.CurrentUser.DeleteSubKeyTree(basePath);
        }

        [Fact]
        public void ImportWritesTheSetAndClearsWhatItsRegexMatchesAndExportGivesItBack()
        {
            string basePath = NewBasePath();
            var pool = CreateProvider(basePath).ConfigurationPool;
            pool.SetSingleValue("configuration.cloud.AS3Bucket", "old");
            pool.SetSingleValue("configuration.cloud.AS3Key", "stale");
            pool.SetSingleValue("local.common.email", "kept");

            // ClearRegex removes the matching settings that are not in the set, here AS3Key.
            // local.common.email does not match and stays.
            pool.ImportConfigurationPropertySet(new ConfigurationPropertySet
            {
                PropertyArray = new[]
                {
                    new ConfigurationProperty("configuration.cloud.AS3Bucket", "new"),
                    new ConfigurationProperty("configuration.clientManagementService.endPoint#", "master", "backup")
                },
                ClearRegex = new Regex(@"^configuration\.")
            });

            // Names are compared without case, since a registry may return them in another case.
            var exported = pool.ExportToPropertyArray(new Regex(@"^configuration\.")).ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
            // AS3Bucket and endPoint# only: the stale AS3Key was cleared.
            Assert.Equal(2, exported.Count);
            Assert.Equal(new[] { "new" }, exported["configuration.cloud.AS3Bucket"]);
            Assert.Equal(new[] { "master", "backup" }, exported["configuration.clientManagementService.endPoint#"]);
            Assert.Equal("kept", pool.GetSingleValue("local.common.email", null));
            Registry.CurrentUser.DeleteSubKeyTree(basePath);
        }

        /// <summary>
        /// Threads of one process read and write settings of one key at once while a change
        /// notifier polls it.
        /// </summary>
        [Fact]
        public void SettingsWrittenAndReadByManyThreadsAtOnceKeepTheirValues()
        {
            string basePath = NewBasePath();
            var pool = CreateProvider(basePath).ConfigurationPool;
            var failures = new List<string>();
            // The notifier polls the key while the threads write.
            using (pool.GetChangedNotifier(new Regex(@"^configuration\.threads\.")))
            {
                // Eight threads write 50 values each, each to a value of its own. Every read must
                // give that thread's last write, so a lost or mixed write shows up as a failure.
                var threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
                {
                    for (int i = 0; i < 50; i++)
                    {
                        try
                        {
                            pool.SetSingleValue("configuration.threads.value" + t, i.ToString());
                            string read = pool.GetSingleValue("configuration.threads.value" + t, null);
                            // List<T> is not thread-safe, so every Add is made under the lock.
                            if (read != i.ToString())
                                lock (failures) failures.Add("read " + read + " for " + i);
                        }
                        catch (Exception ex)
                        {
                            // Collected so the assert after Join reports them.
                            lock (failures) failures.Add(ex.Message);
                        }
                    }
                })).ToList();
                threads.ForEach(thread => thread.Start());
                threads.ForEach(thread => thread.Join());
            }
            Assert.Empty(failures);
            Registry.CurrentUser.DeleteSubKeyTree(basePath);
        }

        [Fact]
        public void SettingsWithoutAGroupAndGroupsWithAHyphenAreWrittenReadExportedAndDeleted()
        {
            string basePath = NewBasePath();
            var pool = CreateProvider(basePath).ConfigurationPool;
            // A name with no group, and a group with a hyphen in it.
            pool.SetSingleValue("topLevel", "top");
            pool.SetSingleValue("configuration.my-group.value", "grouped");
            Assert.Equal("top", pool.GetSingleValue("topLevel", null));
            Assert.Equal("grouped", pool.GetSingleValue("configuration.my-group.value", null));

            var exported = pool.ExportToPropertyArray(null).ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(new[] { "top" }, exported["topLevel"]);
            Assert.Equal(new[] { "grouped" }, exported["configuration.my-group.value"]);

            pool.DeleteProperty("topLevel");
            // A deleted setting reads the default that was passed, here null.
            Assert.Null(pool.GetSingleValue("topLevel", null));
            Registry.CurrentUser.DeleteSubKeyTree(basePath);
        }

        [Fact]
        public void AMemoryNotifierDisposedInItsHandlerLeavesTheOtherNotifiersTheirChange()
        {
            // A pool in memory, with no registry.
            var pool = new ConfigurationPoolMemory();
            var keys = new List<string>();
            IConfigurationChangedNotifier first = pool.GetChangedNotifier(new Regex("^local"));
            IConfigurationChangedNotifier second = pool.GetChangedNotifier(new Regex("^local"));
            // The first notifier disposes itself while the change is being delivered. The second
            // must still get the change.
            first.ChangeEvent += (sender, args) => first.Dispose();
            second.ChangeEvent += (sender, args) => keys.AddRange(args.Keys);
            pool.SetSingleValue("local.common.email", "mail@example.org");
            Assert.Equal(new[] { "local.common.email" }, keys);
        }

        /// <summary>
        /// The defaults are read through the scheduler's own conversion of random(a,b) and Quartz's
        /// order of fields: second, minute, hour, day, month, weekday, year.
        /// </summary>
        [Fact]
        public void DefaultCloudCheckAndPackageSchedulesFireOnceADayInTheirHours()
        {
            var configuration = CreateProvider(NewBasePath()).Configuration;
            AssertDaily(configuration.ClientManagementService.TriggerCloudCheck.GetValue(), 19, 23);
            AssertDaily(configuration.DataManager.TriggerCronCreatePackage.GetValue(), 7, 8);
        }

        private static void AssertDaily(string schedule, int firstHour, int lastHour)
        {
            // The schedule is read through the scheduler's conversion of random(a,b).
            var cron = new Quartz.CronExpression(TriggerFactory.CreateCronTrigger("daily", schedule).CronExpression);
            DateTime first = cron.GetNextValidTimeAfter(DateTimeOffset.Now).Value.LocalDateTime;
            // The next firing after the first.
            DateTime second = cron.GetNextValidTimeAfter(first).Value.LocalDateTime;
            Assert.InRange(first.Hour, firstHour, lastHour);
            // One day apart at the same time of day, so the random value was fixed once, not drawn
            // again for each firing.
            Assert.Equal(first.Date.AddDays(1), second.Date);
            Assert.Equal(first.TimeOfDay, second.TimeOfDay);
        }

        [Fact]
        public void PasswordManagerAcceptsOnlyTheSavedPassword()
        {
            string basePath = NewBasePath();
            var manager = new PasswordManager(CreateProvider(basePath));
            Assert.False(manager.IsPasswordSet());
            // Before any save there is no hash, and GetPasswordHash throws instead of returning
            // one.
            Assert.Throws<PasswordNotFoundException>(() => manager.GetPasswordHash());

            manager.SaveUserPassword(ToSecure("secret"));

            var other = new PasswordManager(CreateProvider(basePath));
            Assert.True(other.IsPasswordSet());
            Assert.True(other.IsPasswordValid(ToSecure("secret")));
            // Case counts, and a password of the same length with other characters fails as well.
            Assert.False(other.IsPasswordValid(ToSecure("Secret")));
            Assert.False(other.IsPasswordValid(ToSecure("secXXX")));
            // The stored value does not hold the password in plain text.
            Assert.DoesNotContain("secret", CreateProvider(basePath).Local.Common.Unibase.GetValue());
            Registry.CurrentUser.DeleteSubKeyTree(basePath);
        }

        private static SecureString ToSecure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text) secure.AppendChar(c);
            return secure;
        }
    }
}
