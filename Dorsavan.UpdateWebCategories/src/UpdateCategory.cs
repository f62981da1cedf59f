/*
 * Replaces the stored category patterns with the contents of a category file, then links known web
 * domains to categories. UpdateDb parses the file and, in one transaction, deletes every pattern
 * row, finds or creates each category, adjusts its working type and inserts its patterns. After
 * commit it deletes categories left without patterns and calls UpdateDefaultDomainWorkingType. The
 * private helpers each run one SQL statement on a connection the caller opened. Working types are
 * stored as ids into tbl_WorkingType and converted to and from EType by name.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace Dorsavan.UpdateWebCategories
{
    public class UpdateCategory
    {
        /// <summary>
        /// Used for the connections this class opens itself; _databaseProvider opens separate
        /// connections from the same string.
        /// </summary>
        string _connectionString;

        Database _databaseProvider;

        public UpdateCategory(string connectionString)
        {
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            _connectionString = connectionString;
            _databaseProvider = new Database(connectionString);
        }

        public void UpdateDb(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            var importText = File.ReadAllText(fileName);
            // Splitting on both CR and LF with empty entries removed accepts CRLF or LF endings
            // and drops blank lines.
            var lines = importText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var importProvider = new ImportCategory();
            var categories = importProvider.Import(lines);

            using (var connection = new SQLiteConnection(_connectionString))
            {
                connection.Open();
                // Deleting and re-adding patterns inside one transaction means an exception before
                // Commit leaves the old patterns in place, because disposing an uncommitted
                // transaction rolls it back.
                using (var transaction = connection.BeginTransaction())
                {
                    // All patterns are removed first, so afterwards each category keeps only the
                    // patterns the file lists.
                    DeleteDomains(connection, transaction);

                    foreach (var categoryItem in categories)
                    {
                        Category category;

                        var storedCategory = FindCategory(categoryItem.Key.Name, connection);
                        if (storedCategory == null)
                        {
                            category = CreateCategory(
                                categoryItem.Key.Name,
                                categoryItem.Key.Type,
                                connection,
                                transaction);
                        }
                        else
                        {
                            category = storedCategory;
                            // A user-edited category keeps its stored type: one stored as Neutral
                            // with IsChangedByUser set stays Neutral even if the file says
                            // Working.
                            if (!storedCategory.IsChangedByUser && (categoryItem.Key.Type != storedCategory.Type))
                            {
                                UpdateCategoryType(storedCategory.Id, categoryItem.Key.Type, connection, transaction);
                                // Keeps the in-memory copy in step with the row just updated.
                                category.Type = categoryItem.Key.Type;
                            }
                        }

                        foreach (var domain in categoryItem.Value)
                        {
                            // Insert failures are swallowed inside CreateDomain, so a rejected
                            // pattern is skipped without aborting the transaction.
                            CreateDomain(category.Id, domain, connection, transaction);
                        }
                    }

                    transaction.Commit();
                }

                // Runs after commit, outside a transaction. A category absent from the file, or
                // listed with no pattern lines, has no patterns left and is deleted here.
                DeleteCategoriesWithoutDomains(connection);
            }

            // Receives the parsed file so the algorithm can build its pattern list from it.
            UpdateDefaultDomainWorkingType(categories);
        }

        public void UpdateDefaultDomainWorkingType(Dictionary<Category, List<string>> categories)
        {
            using (var connection = new SQLiteConnection(_connectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    // These reads go through Database, which opens its own connections, after
                    // UpdateDb has committed.
                    var dbCategories = _databaseProvider.FindCategory();
                    var algorithm = new DomainToCategoryAlgorithm(categories, dbCategories);

                    var domains = _databaseProvider.LoadDomains();

                    foreach (var domain in domains)
                    {
                        var matchingMask = algorithm.FindMatchingCategory(domain.Name);
                        // Domains that match no pattern get no row.
                        if (matchingMask != null)
                        {
                            var webDomainCategoryId = matchingMask.Category.Id;
                            InsertDefaultDomainWorkingType(connection, transaction, domain.Id, webDomainCategoryId);
                        }
                    }


                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Looks up a category by exact name and takes the first row. It converts the type id
        /// through a second query on the same connection, and returns null when no row has that
        /// name.
        /// </summary>
        Category FindCategory(string name, SQLiteConnection connection)
        {
            Category result = null;

            var sqlCommand = @"
SELECT [Id], [IsChangedByUser], [WorkingTypeId]
FROM [tbl_WebCategory]
WHERE [Name] = @name";

            using (var command = new SQLiteCommand(sqlCommand, connection))
            {
                command.Parameters.AddWithValue("@name", name);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var id = (long)reader["Id"];
                        // The casts expect IsChangedByUser as a boolean and WorkingTypeId as a
                        // 64-bit integer; a NULL in either throws.
                        var isChangedByUser = (bool)reader["IsChangedByUser"];
                        var workingTypeId = (long)reader["WorkingTypeId"];

                        var type = TypeIdToType(workingTypeId, connection);

                        result = new Category()
                        {
                            Id = id,
                            Name = name, 
                            IsChangedByUser = isChangedByUser,
                            Type = type
                        };
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Inserts the category as not user-edited, then reads it back by name to get its generated
        /// id and stored type.
        /// </summary>
        Category CreateCategory(string name, EType type, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            var sqlCommand = @"
INSERT INTO [tbl_WebCategory] ([Name], [IsChangedByUser], [WorkingTypeId])
VALUES (@name, 0, @workingTypeId)";

            using (var command = new SQLiteCommand(sqlCommand, connection, transaction))
            {
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@workingTypeId", TypeToTypeId(type.ToString(), connection));
                command.ExecuteNonQuery();
            }

            return FindCategory(name, connection);
        }

        void UpdateCategoryType(long categoryId, EType type, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            var sqlCommand = @"
UPDATE [tbl_webcategory]
SET [WorkingTypeId] = @workingTypeId
WHERE [Id] = @categoryId";

            using (var command = new SQLiteCommand(sqlCommand, connection, transaction))
            {
                command.Parameters.AddWithValue("@categoryId", categoryId);
                command.Parameters.AddWithValue("@workingTypeId", TypeToTypeId(type, connection));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keeps every category whose name appears in a category-domain join row and deletes the
        /// rest. Because the match is by name, a row without patterns survives if another row with
        /// the same name has some.
        /// </summary>
        void DeleteCategoriesWithoutDomains(SQLiteConnection connection)
        {
            var sqlCommand = @"
DELETE FROM [tbl_WebCategory]
WHERE [Name] NOT IN (
  SELECT wc.[Name]
  FROM [tbl_webcategory] wc
  JOIN [tbl_webcategoryDomain] wcd ON wc.[Id] = wcd.[CategoryId]
  GROUP BY wc.[Name]
)";

            using (var command = new SQLiteCommand(sqlCommand, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        void CreateDomain(long categoryId, string domain, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            var sqlcommand = @"
INSERT INTO [tbl_WebCategoryDomain] ([CategoryId], [Domain])
VALUES (@categoryId, @domain)";

            using (var command = new SQLiteCommand(sqlcommand, connection, transaction))
            {
                command.Parameters.AddWithValue("@categoryId", categoryId);
                command.Parameters.AddWithValue("@domain", domain);

                // Any insert failure is swallowed, so that pattern is skipped and the import
                // continues.
                try
                {
                    command.ExecuteNonQuery();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes the rows of tbl_WebCategoryDomain for all categories, not just those in the
        /// file.
        /// </summary>
        void DeleteDomains(SQLiteConnection connection, SQLiteTransaction transaction)
        {
            var sqlCommand = @"DELETE FROM [tbl_WebCategoryDomain]";
            using (var command = new SQLiteCommand(sqlCommand, connection, transaction))
            {
                command.ExecuteNonQuery();
            }
        }

        EType TypeIdToType(long typeId, SQLiteConnection connection)
        {
            var sqlCommand = @"
SELECT [name]
FROM [tbl_WorkingType]
WHERE [id] = @typeId";

            using (var command = new SQLiteCommand(sqlCommand, connection))
            {
                command.Parameters.AddWithValue("@typeId", typeId);

                var name = (string)command.ExecuteScalar();
                // Enum.Parse is case-sensitive here, so the tbl_WorkingType name must spell an
                // EType member exactly. A missing row yields null, and Parse throws.
                return (EType)Enum.Parse(typeof(EType), name);
            }
        }

        /// <summary>
        /// Converts through the member name: EType.NonWorking looks up the row named 'NonWorking'.
        /// </summary>
        long TypeToTypeId(EType type, SQLiteConnection connection)
        {
            return TypeToTypeId(type.ToString(), connection);
        }

        long TypeToTypeId(string name, SQLiteConnection connection)
        {
            var sqlCommand = @"
SELECT [Id]
FROM [tbl_WorkingType]
WHERE [Name] = @name";

            using (var command = new SQLiteCommand(sqlCommand, connection))
            {
                command.Parameters.AddWithValue("@name", name);

                // If no row has that name, ExecuteScalar returns null and unboxing it to long
                // throws.
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Adds one row pairing a web domain id with the id of the category whose pattern matched
        /// that domain.
        /// </summary>
        void InsertDefaultDomainWorkingType(SQLiteConnection connection, SQLiteTransaction transaction, long webDomainId, long webCategoryDomainId)
        {
            var sqlCommand = @"
INSERT INTO [tbl_WebDomainWebCategoryDomain] ([WebDomainId], [WebCategoryDomainId])
VALUES (@webDomainId, @webCategoryDomainId)";

            using (var command = new SQLiteCommand(sqlCommand, connection, transaction))
            {
                command.Parameters.AddWithValue("@webDomainId", webDomainId);
                command.Parameters.AddWithValue("@webCategoryDomainId", webCategoryDomainId);

                command.ExecuteNonQuery();
            }
        }
    }
}
