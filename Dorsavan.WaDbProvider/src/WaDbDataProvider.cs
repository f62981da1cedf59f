using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Dorsavan.WaDbProvider.Entities;
using Dorsavan.WaDbProvider.Providers;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Context;

namespace Dorsavan.WaDbProvider
{
    /// <summary>
    /// Entry point of the library: makes the WaDb tables that are missing (WaDb.sql), builds one
    /// SQLite session factory from the connection string and hands it to the entity providers.
    /// The providers work on the session bound to the current (thread static) context.
    /// </summary>
    public class WaDbDataProvider : ISessionFactoryProvider, IDisposable
    {
        private ISessionFactory _sessionFactory;

        public ISessionFactory SessionFactory
        {
            get { return _sessionFactory; }
        }

        public WaDbNameProvider<WaDbDomain> DbDomain { get; private set; }
        public WaDbWorkstationProvider DbWorkstation { get; private set; }
        public WaDbTimeFrameProvider DbTimeFrame { get; private set; }
        public WaDbWorkstationTimeFrameProvider DbWorkstationTimeFrame { get; private set; }
        public WaDbNameProvider<WaDbUserDomain> DbUserDomain { get; private set; }
        public WaDbUserProvider DbUser { get; private set; }
        public WaDbEntityProvider<WaDbUserTimeFrame> DbUserTimeFrame { get; private set; }
        public WaDbPauseProvider DbPause { get; private set; }
        public WaDbNameProvider<WaDbDriveName> DbDriveName { get; private set; }
        public WaDbNameProvider<WaDbDirectory> DbDirectory { get; private set; }
        public WaDbNameProvider<WaDbApplication> DbApplication { get; private set; }
        public WaDbNameProvider<WaDbAppProductName> DbAppProductName { get; private set; }
        public WaDbNameProvider<WaDbAppDescription> DbAppDescription { get; private set; }
        public WaDbNameProvider<WaDbAppCopyright> DbAppCopyright { get; private set; }
        public WaDbForegroundApplicationProvider DbForegroundApplication { get; private set; }
        public WaDbNameProvider<WaDbBrowser> DbBrowser { get; private set; }
        public WaDbNameProvider<WaDbWebDomain> DbWebDomain { get; private set; }
        public WaDbNameProvider<WaDbProtocol> DbProtocol { get; private set; }
        public WaDbNameProvider<WaDbLocation> DbLocation { get; private set; }
        public WaDbNameProvider<WaDbIpAddress> DbIpAddress { get; private set; }
        public WaDbWebBrowsingProvider DbWebBrowsing { get; private set; }
        public WaDbNameProvider<WaDbLoggingAction> DbLoggingAction { get; private set; }
        public WaDbNameProvider<WaDbRemote> DbRemote { get; private set; }
        public WaDbUserLoggingProvider DbUserLogging { get; private set; }
        public WaDbNameProvider<WaDbPowerAction> DbPowerAction { get; private set; }
        public WaDbWorkstationActionProvider DbWorkstationAction { get; private set; }
        public WaDbWebDomainWebCategoryDomainProvider DbWebDomainWebCategory { get; private set; }
        public WaDbWebDomainWorkingTypeProvider DbWebDomainWorkingType { get; private set; }

        public WaDbDataProvider(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentException("connectionString");
            }

            CreateDatabase(connectionString);

            _sessionFactory = Fluently.Configure()
                .Mappings(m => m.FluentMappings.AddFromAssemblyOf<WaDbDataProvider>())
                .CurrentSessionContext<ThreadStaticSessionContext>()
                .Database(SQLiteConfiguration.Standard
                    .ConnectionString(connectionString)
                    .IsolationLevel(IsolationLevel.ReadCommitted))
                .BuildSessionFactory();

            DbDomain = new WaDbNameProvider<WaDbDomain>(this);
            DbWorkstation = new WaDbWorkstationProvider(this);
            DbTimeFrame = new WaDbTimeFrameProvider(this);
            DbWorkstationTimeFrame = new WaDbWorkstationTimeFrameProvider(this);
            DbUserDomain = new WaDbNameProvider<WaDbUserDomain>(this);
            DbUser = new WaDbUserProvider(this);
            DbUserTimeFrame = new WaDbEntityProvider<WaDbUserTimeFrame>(this);
            DbPause = new WaDbPauseProvider(this);
            DbDriveName = new WaDbNameProvider<WaDbDriveName>(this);
            DbDirectory = new WaDbNameProvider<WaDbDirectory>(this);
            DbApplication = new WaDbNameProvider<WaDbApplication>(this);
            DbAppProductName = new WaDbNameProvider<WaDbAppProductName>(this);
            DbAppDescription = new WaDbNameProvider<WaDbAppDescription>(this);
            DbAppCopyright = new WaDbNameProvider<WaDbAppCopyright>(this);
            DbForegroundApplication = new WaDbForegroundApplicationProvider(this);
            DbBrowser = new WaDbNameProvider<WaDbBrowser>(this);
            DbWebDomain = new WaDbNameProvider<WaDbWebDomain>(this);
            DbProtocol = new WaDbNameProvider<WaDbProtocol>(this);
            DbLocation = new WaDbNameProvider<WaDbLocation>(this);
            DbIpAddress = new WaDbNameProvider<WaDbIpAddress>(this);
            DbWebBrowsing = new WaDbWebBrowsingProvider(this);
            DbLoggingAction = new WaDbNameProvider<WaDbLoggingAction>(this);
            DbRemote = new WaDbNameProvider<WaDbRemote>(this);
            DbUserLogging = new WaDbUserLoggingProvider(this);
            DbPowerAction = new WaDbNameProvider<WaDbPowerAction>(this);
            DbWorkstationAction = new WaDbWorkstationActionProvider(this);
            DbWebDomainWebCategory = new WaDbWebDomainWebCategoryDomainProvider(this);
            DbWebDomainWorkingType = new WaDbWebDomainWorkingTypeProvider(this);
        }

        /// <summary>
        /// Runs WaDb.sql on the database: a missing file is made, missing tables, the view and the
        /// working types are added, and what exists is left as it is.
        /// </summary>
        private static void CreateDatabase(string connectionString)
        {
            string script;
            using (var stream = typeof(WaDbDataProvider).Assembly.GetManifestResourceStream("WaDb.sql"))
            using (var reader = new StreamReader(stream))
            {
                script = reader.ReadToEnd();
            }

            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(script, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            if (_sessionFactory != null)
            {
                _sessionFactory.Dispose();
                _sessionFactory = null;
            }
        }
    }
}
