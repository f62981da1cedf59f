using System.Data;

namespace Dorsavan.Configuration
{
    public static partial class Utils
    {
        /// <summary>
        /// The working type a new web domain gets from the web categories of WaDb: the type of the
        /// category whose longest pattern (*.example.com) the domain ends with; webCategoryDomainId
        /// is that category's Id (tbl_WebCategory, as UpdateWebCategories links domains). With no matching pattern
        /// it is null and the type is Neutral. Runs on the caller's open connection.
        /// </summary>
        public static long GetDefaultWorkingTypeForDomain(IDbConnection connection, string domainName, out long? webCategoryDomainId)
        {
            webCategoryDomainId = null;
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
SELECT wc.[Id], wc.[WorkingTypeId]
FROM [tbl_WebCategoryDomain] wcd
JOIN [tbl_WebCategory] wc ON wc.[Id] = wcd.[CategoryId]
WHERE substr(wcd.[Domain], 1, 1) = '*' AND length(wcd.[Domain]) > 1
  AND substr(@domain, length(@domain) - length(wcd.[Domain]) + 2) = substr(wcd.[Domain], 2)
ORDER BY length(wcd.[Domain]) DESC
LIMIT 1";
                AddParameter(command, "@domain", domainName);
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        webCategoryDomainId = reader.GetInt64(0);
                        return reader.GetInt64(1);
                    }
                }
            }
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT [Id] FROM [tbl_WorkingType] WHERE [Name] = @name";
                AddParameter(command, "@name", "Neutral");
                return (long)command.ExecuteScalar();
            }
        }

        private static void AddParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
