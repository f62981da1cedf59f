/*
 * Reads all web domains and all web categories from SQLite into Id/Name lists. Each method opens
 * its own connection from the stored connection string and disposes it before returning, so these
 * reads do not join a transaction held on another connection. UpdateDefaultDomainWorkingType uses
 * the two lists to pair each domain with a category.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Dorsavan.UpdateWebCategories
{
    public class Database
    {
        private string _connectionString;

        public Database(string connectionString)
        {
            // Fails at construction rather than at the first query.
            if (connectionString == null)
            throw new ArgumentNullException("connectionString");

            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns every row of tbl_WebDomain with no filter; an empty table gives an empty list.
        /// </summary>
        public List<DbDomain> LoadDomains()
        {
            var result = new List<DbDomain>();

            using (var connection = new SQLiteConnection(_connectionString))
            {
                connection.Open();
                var sqlCommand = @"
SELECT [Id], [Name]
FROM [tbl_WebDomain]";

                using (var command = new SQLiteCommand(sqlCommand, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The casts expect Id as a 64-bit integer and Name as text; a NULL in
                        // either column throws InvalidCastException.
                        var id = (long)reader["Id"];
                        var name = (string)reader["Name"];

                        var item = new DbDomain()
                        {
                            Id = id,
                            Name = name
                        };

                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns every row of tbl_WebCategory with no filter; DomainToCategoryAlgorithm later
        /// looks these rows up by name.
        /// </summary>
        public List<DbCategory> FindCategory()
        {
            var result = new List<DbCategory>();

            using (var connection = new SQLiteConnection(_connectionString))
            {
                connection.Open();
                var sqlCommand = @"
SELECT [Id], [Name]
FROM [tbl_WebCategory]";

                using (var command = new SQLiteCommand(sqlCommand, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = (long)reader["Id"];
                        var name = (string)reader["Name"];

                        var item = new DbCategory()
                        {
                            Id = id,
                            Name = name
                        };

                        result.Add(item);
                    }
                }
            }

            return result;
        }
    }
}
