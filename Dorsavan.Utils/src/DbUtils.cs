using System.Data.Common;

namespace Dorsavan.Utils
{
    public static class DbUtils
    {
        /// <summary>
        /// The database file of a connection string ("Data Source=..."), or null when it names none.
        /// </summary>
        public static string GetDataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object dataSource;
            return builder.TryGetValue("Data Source", out dataSource) ? (string)dataSource : null;
        }
    }
}
