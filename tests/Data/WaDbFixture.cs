using System;
using System.Data.SQLite;
using System.IO;
using Dorsavan.WaDbProvider;

namespace Dorsavan.Tests.Data
{
    /// <summary>
    /// A WaDb of its own in a temporary folder, made the way the program makes it (WaDbDataProvider
    /// runs WaDb.sql), with a small query helper for the checks.
    /// </summary>
    internal sealed class TempDb : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "DorsavanDataTests", Guid.NewGuid().ToString("N"));
        public string ConnectionString { get; }

        public TempDb(string fileName = "WaDb.db", bool makeWaDb = true)
        {
            Directory.CreateDirectory(Folder);
            ConnectionString = "Data Source=" + Path.Combine(Folder, fileName);
            if (makeWaDb)
            {
                new WaDbDataProvider(ConnectionString).Dispose();
            }
        }

        public object Scalar(string sql)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    return command.ExecuteScalar();
                }
            }
        }

        public long Count(string table) { return (long)Scalar("SELECT COUNT(*) FROM " + table); }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
