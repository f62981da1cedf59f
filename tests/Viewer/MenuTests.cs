using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Licence;
using Microsoft.Win32;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Main.Debug;
using Talderia.Dorsavan.Main.Licence;
using Talderia.Dorsavan.Main.ServiceReference;
using Talderia.Dorsavan.Main.ViewModels;
using Xunit;

namespace Dorsavan.Tests.Viewer
{
    /// <summary>
    /// The view models of the viewer's menu windows and licence screens (028), past their WPF
    /// windows: what they store is read back as the program reads it. WaDb is made from the shipped
    /// schema with the computers PC1 (with a recorded time frame), PC2 and PC3 and the web category
    /// Business (Working).
    /// </summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a class instance per test, so each test gets its own database file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "wadb-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly SQLiteDataProvider _provider;
        /// <summary>
        /// Kept so Dispose can put the shared licence configuration back.
        /// </summary>
        private readonly IConfigurationProvider _licenceConfiguration = LicenceUtils.Configuration;

        public MenuTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder until the shipped schema is found.
            while (!File.Exists(Path.Combine(dir, "Dorsavan.WaDbProvider", "src", "WaDb.sql")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            using (var connection = new SQLiteConnection("Data Source=" + _file))
            using (var cmd = new SQLiteCommand(File.ReadAllText(Path.Combine(dir, "Dorsavan.WaDbProvider", "src", "WaDb.sql")) +
                @"INSERT INTO tbl_Workstation (Id, Name) VALUES (1, 'PC1'), (2, 'PC2'), (3, 'PC3');
                  INSERT INTO tbl_TimeFrame (Id, DateTimeFrom, DateTimeTo) VALUES (1, '2024-03-04 09:00:00', '2024-03-04 10:00:00');
                  INSERT INTO tbl_WorkstationTimeFrame (Id, WorkstationId, TimeFrameId) VALUES (1, 1, 1);
                  INSERT INTO tbl_WebCategory (Id, Name, WorkingTypeId) VALUES (1, 'Business', (SELECT Id FROM tbl_WorkingType WHERE Name = 'Working'));", connection))
            {
                connection.Open();
                cmd.ExecuteNonQuery();
            }
            _provider = new SQLiteDataProvider("Data Source=" + _file, new DateTimeProvider());
            // No licence is stored: Licence reads its settings from an empty pool.
            LicenceUtils.Configuration = new ConfigurationProvider(new ConfigurationPoolMemory());
        }

        public void Dispose()
        {
            LicenceUtils.Configuration = _licenceConfiguration;
            // Pooled connections keep the file open; clearing them lets the delete succeed.
            SQLiteConnection.ClearAllPools();
            File.Delete(_file);
        }

        [Fact]
        public void WithNoLicenceStoredTheStateIsUndefinedAndNoCountLimitsTheComputers()
        {
            var manager = new LicenceManager(new DorsavanConfiguration(), new DateTimeProvider());

            Assert.Equal(ELicenceStateAdvanced.Undefined, manager.LicenceInfo.LicenceState);
            Assert.Equal(Talderia.Dorsavan.Resources.Resources.LicenceInfo_LicenceState_Undefined, manager.LicenceInfo.LicenceStateText);
            Assert.False(manager.HasNotifyPanel);
            Assert.False(manager.IsComputerOverload(_provider.GetComputers().Count));
        }

        /// <summary>
        /// The reminder of a state pops up when its notify time is missing or a day old, and stores
        /// the time; a state without a notify time has none.
        /// </summary>
        [Fact]
        public void TheReminderPopsUpOnceADayByTheNotifyTimeOfTheState()
        {
            using (new MachineSettings("appData.gui.notify.lastExpiredTrial"))
            {
                using (var pool = new ConfigurationPoolRegistry())
                    pool.DeleteProperty("appData.gui.notify.lastExpiredTrial");
                var configuration = new DorsavanConfiguration();
                var clock = new DateTimeProvider();
                var now = new DateTime(2024, 3, 4, 9, 0, 0);
                clock.Set(now);
                var licence = new LicenceInfoModel { LicenceState = ELicenceStateAdvanced.ExpiredTrial };
                var manager = new PopUpManager(configuration, clock, () => licence);
                var shown = new List<ELicenceStateAdvanced>();

                // The popup stores the current time as the notify time.
                Assert.True(manager.CheckReminder(l => shown.Add(l.LicenceState)));
                Assert.Equal(now, configuration.LoadLastExpiredTrial());
                // 23 hours is less than a day, so no popup.
                clock.Set(now.AddHours(23));
                Assert.False(manager.CheckReminder(l => shown.Add(l.LicenceState)));
                // Exactly one day later the reminder pops up again.
                clock.Set(now.AddDays(1));
                Assert.True(manager.CheckReminder(l => shown.Add(l.LicenceState)));
                // Full has no notify time, so even five days later nothing pops up.
                licence.LicenceState = ELicenceStateAdvanced.Full;
                clock.Set(now.AddDays(5));
                Assert.False(manager.CheckReminder(l => shown.Add(l.LicenceState)));

                Assert.Equal(2, shown.Count);
                Assert.All(shown, state => Assert.Equal(ELicenceStateAdvanced.ExpiredTrial, state));
            }
        }

        /// <summary>
        /// Licence refuses a malformed number: the window says so, stores nothing and stays open.
        /// </summary>
        [Fact]
        public void AMalformedLicenceNumberIsRefusedAndNothingIsStored()
        {
            Func<object> stored = () =>
            {
                // Read straight from the registry; a missing key gives null.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TALDERIA\OptimUser\configuration\licence"))
                    return key == null ? null : key.GetValue("licenceNumber-0");
            };
            // Compared with the value before, since a licence may already be stored on the
            // machine.
            object before = stored();
            var vm = new InsertLicenceNumberViewModel(new DorsavanConfiguration()) { LicenceNumber = "AAAAAA-BBBBBB-CCCCCC" };
            string message = null;
            bool changed = false, closed = false;
            vm.RequestShowMessageBox = (title, text) => message = text;
            vm.AfterLicenceNumberChangeHandler += () => changed = true;
            vm.RequestClose = () => closed = true;

            vm.ApplyCommand.Execute(null);

            Assert.Equal(Talderia.Dorsavan.Resources.Resources.InsertLicenceNumber_Line5, message);
            Assert.False(changed);
            Assert.False(closed);
            Assert.Equal(before, stored());
        }

        /// <summary>
        /// Too many computers for the licence: once enough are chosen, they are removed from WaDb.
        /// </summary>
        [Fact]
        public void TheChosenComputersAreRemovedFromWaDbUntilTheLicenceCoversTheRest()
        {
            // Three computers and a licence for one, so CountToRemove is 3 - 1 = 2.
            var vm = new Licence2Viewodel(_provider.GetComputers(), _provider, 1);
            Assert.Equal(2, vm.CountToRemove);
            vm.GetSelectedItems1 = () => vm.Computers.Where(c => c.Name != "PC2").Take(1).ToList();
            vm.RemoveCommand.Execute(null);
            // One of the two needed is chosen, so Continue stays disabled.
            Assert.False(vm.ContinueCommand.CanExecute(null));
            vm.GetSelectedItems1 = () => vm.Computers.Where(c => c.Name == "PC3").ToList();
            vm.RemoveCommand.Execute(null);
            Assert.True(vm.ContinueCommand.CanExecute(null));

            vm.RemoveComputers();

            // WaDb is checked only after RemoveComputers.
            Assert.Equal(new[] { "PC2" }, _provider.GetComputers().Select(c => c.Name));
            // SQLite returns COUNT as a 64-bit integer, hence 0L.
            Assert.Equal(0L, _provider.ExecuteCommand("SELECT COUNT(*) FROM tbl_WorkstationTimeFrame").Rows[0][0]);
        }

        [Fact]
        public void TheCategorySettingsStoreTheChangedWorkingTypes()
        {
            var vm = new DefaultCategoriesSettingViewModel(_provider);
            bool closed = false;
            vm.RequestClose += delegate { closed = true; };

            // IsNonWorking true is stored as ERowType.NonWorking.
            vm.Categories.Single(c => c.Name == "Business").IsNonWorking = true;
            vm.OkCommand.Execute(null);

            Assert.True(closed);
            Assert.Equal(ERowType.NonWorking, _provider.LoadWebCategories().Single(c => c.Name == "Business").Type);
        }

        [Fact]
        public void TheDebugDatabaseQueryShowsItsRowsOrItsError()
        {
            var vm = new DebugViewModel(_provider) { CommandText = "SELECT Name FROM tbl_Workstation ORDER BY Name" };
            vm.ExecuteCommand.Execute(null);
            Assert.Equal(new object[] { "PC1", "PC2", "PC3" }, vm.Rows.Cast<System.Data.DataRowView>().Select(r => r[0]));

            vm.CommandText = "SELECT * FROM tbl_NoSuchTable";
            vm.ExecuteCommand.Execute(null);
            // A failed query clears Rows and puts the error text, naming the table, in Message.
            Assert.Null(vm.Rows);
            Assert.Contains("tbl_NoSuchTable", vm.Message);
        }
    }
}
