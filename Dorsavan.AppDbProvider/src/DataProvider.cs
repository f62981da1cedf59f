/*
 * Builds one NHibernate session factory for an SQLite database and hands it to three entity
 * providers, for workstations, events and app data events, which the class then exposes. The
 * constructor runs the whole setup. The shared configuration loads the fluent mappings from this
 * assembly, runs an embedded SQL script against the database while the factory is built, and ties
 * current sessions to the calling thread. Because of that thread binding, a session must be bound
 * to the thread through CurrentSessionContext before any provider method that takes no session
 * argument is called.
 */
using System;
using System.Data;

using Dorsavan.AppDbProvider.Entities;
using Dorsavan.AppDbProvider.Mappings;
using Dorsavan.AppDbProvider.Providers;

using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;

using NHibernate;
using NHibernate.Cfg;
using NHibernate.Context;
using NHibernate.Tool.hbm2ddl;



namespace Dorsavan.AppDbProvider
{
    /// <summary>
    /// Each new instance builds a new factory and reruns the schema script, so keeping one instance
    /// per database avoids repeating that work.
    /// </summary>
    public class DataProvider
    {
        private ISessionFactory _sessionFactory;

        public WorkstationDataProvider Workstations { get; private set; } //만들어지고 나서는 "제품"취급. 변경할 수없다. /프로퍼티 
        public EventDataProvider Events { get; private set; }
        public AppDataEventProvider AppDataEvents { get; private set; }

        public ISessionFactory SessionFactory //ISessionFactory = 그것의 대표(_sessionFactory의 공용변수)	이미 만들어진걸 반환.
        {
            get { return _sessionFactory; }
        }


        //DataProvider 생성자: connectionString 이라는 이름의 문자열을 인자로 받아서
        //_sessionFactory = CreateSessionFactory(connectionString); 가 구체화된다.
        //_sessionFactory를 각각의 개체(Entities) Provider에 전달
        public DataProvider(string connectionString)
        {
            // Null and empty strings are rejected here, before any database work; a string of only
            // whitespace passes this check.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentException("connectionString");
            }
            // The factory must exist before the providers are made, since each provider stores
            // this reference. All three share it, and with it the thread's current session.
            _sessionFactory = CreateSessionFactory(connectionString);
            Workstations = new WorkstationDataProvider(_sessionFactory);
            Events = new EventDataProvider(_sessionFactory);
            AppDataEvents = new AppDataEventProvider(_sessionFactory);
        }

        /// <summary>
        /// CreateSessionFctory
        /// </summary>
        private static ISessionFactory CreateSessionFactory(string connectionString)
        {
            // Delegates to the SQLite builder, so every DataProvider built by this constructor
            // talks to SQLite.
            return CreateSessionFactorySQLite(connectionString);
        }


        /// <summary>
        /// ReadCommitted is set as the default isolation level for transactions opened on this
        /// factory's sessions.
        /// </summary>
        private static ISessionFactory CreateSessionFactorySQLite(string connectionString)
        {
            return GetGeneralConfiguration()
                .Database(SQLiteConfiguration.Standard
                    .ConnectionString(connectionString)
                    .IsolationLevel(IsolationLevel.ReadCommitted))
                .BuildSessionFactory();
        }


        /// <summary>
        /// Uses the same shared configuration with the SQL Server 2008 dialect and driver, and sets
        /// no isolation level.
        /// </summary>
        private static ISessionFactory CreateSessionFactoryMsSql2008(string connectionString)
        {
            return GetGeneralConfiguration()
                    .Database(MsSqlConfiguration.MsSql2008.ConnectionString(connectionString))
                    .BuildSessionFactory();
        }

        private static ISessionFactory CreateSessionFactoryMsSql2012(string connectionString)
        {
            return GetGeneralConfiguration()
                    .Database(MsSqlConfiguration.MsSql2012.ConnectionString(connectionString))
                    .BuildSessionFactory();
        }


        /// <summary>
        /// AddFromAssemblyOf&lt;DataProvider&gt; picks up every ClassMap in this assembly, such as
        /// WorkstationMap. ExposeConfiguration hands the built NHibernate configuration to
        /// BuildSchema before the factory is created, so the script runs once per factory build.
        /// ThreadStaticSessionContext keeps one current session per thread.
        /// </summary>
        private static FluentConfiguration GetGeneralConfiguration()
        {
            return Fluently.Configure()
                    .Mappings(m =>
                    {
                        m.FluentMappings.AddFromAssemblyOf<DataProvider>();
                    })
                    .ExposeConfiguration(BuildSchema)
                    .CurrentSessionContext<ThreadStaticSessionContext>();
        }

        private static void BuildSchema(NHibernate.Cfg.Configuration config)
        {
            // Runs when every factory is built: AppDb.sql makes the file and the tables that are
            // missing, and leaves existing tables and their rows as they are.
            string script;
            // The script comes from the embedded resource with exactly this name. If there is no
            // such resource, the stream is null, the StreamReader constructor throws, and the
            // factory build stops.
            using (var stream = typeof(DataProvider).Assembly.GetManifestResourceStream("AppDb.sql"))
            using (var reader = new System.IO.StreamReader(stream))
            {
                script = reader.ReadToEnd();
            }
            // The connection string is read back from the configuration, so it is the one passed
            // to the constructor. This is a separate connection, not one of NHibernate's, and it
            // is closed on leaving the block.
            using (var connection = new System.Data.SQLite.SQLiteConnection(config.GetProperty(NHibernate.Cfg.Environment.ConnectionString)))
            {
                connection.Open();
                // The whole script text is sent as a single command.
                using (var command = new System.Data.SQLite.SQLiteCommand(script, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }


    }
}
