/*
 * Stores each workstation's verification string in a SQLite table keyed by the workstation code,
 * using the connection string given at construction. The constructor runs an embedded setup
 * script, so the table exists before any lookup. Each operation opens its own connection and
 * closes it before returning. Save and GetPassword both go through FindByCode, so codes are looked
 * up in the same text form they are written in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Dorsavan.Configuration.Provider;
using Dorsavan.Configuration.Computer;

namespace Dorsavan.ClientManagementService
{
    public class WorkstationCommunicationSecurityProvider : IWorkstationCommunicationSecurityProvider
    {
        private string _connectionString = null;

        /// <summary>
        /// A null, empty or whitespace connection string throws ArgumentNullException before any
        /// database work.
        /// </summary>
        public WorkstationCommunicationSecurityProvider(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;

            // CommunicationSecurityDb.sql makes the file and its table when they are missing.
            using (var stream = typeof(WorkstationCommunicationSecurityProvider).Assembly.GetManifestResourceStream("CommunicationSecurityDb.sql"))
            using (var reader = new System.IO.StreamReader(stream))
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                // The whole script text runs as one command, so it may hold several statements.
                using (SQLiteCommand cmd = new SQLiteCommand(reader.ReadToEnd(), conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns null when no row matches. Codes are stored and compared as Guid.ToString() text,
        /// lowercase with hyphens, and the Code column is turned back into a Guid on read.
        /// </summary>
        public WorkstationCommunicationSecurity FindByCode(Guid workstationCode)
        {
            WorkstationCommunicationSecurity result = null;

            using(SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                try
                {
                    string sql = "select Code, Verification from Workstation where Code = @code;";

                    using SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    cmd.Parameters.AddRange(new SQLiteParameter[] { new SQLiteParameter("@code", workstationCode.ToString()) });
                    
                    // Both are disposed before the connection closes; an open reader keeps the
                    // database locked against a later write.
                    using var reader = cmd.ExecuteReader();

                    // Only the first matching row is read.
                    if(reader.Read())
                    {
                        result = new WorkstationCommunicationSecurity();
                        result.WorkstationCode = new Guid((string)reader["Code"]);
                        result.Verification = (string)reader["Verification"];
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Decides between insert and update by looking the code up first, and the lookup and the
        /// write each use their own connection. An update changes only Verification; the code is
        /// the match key and stays as it is.
        /// </summary>
        public void Save(WorkstationCommunicationSecurity data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            string sql = null;
            WorkstationCommunicationSecurity finded = this.FindByCode(data.WorkstationCode);
            if(finded == null)
            {
                sql = "INSERT INTO [Workstation] ([Code], [Verification])values(@code,@verification);";
            }
            else
            {
                sql = "UPDATE [Workstation] set Verification=@verification where Code=@code;";
            }

            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;

                cmd.Parameters.AddRange(new SQLiteParameter[]
                {
                    new SQLiteParameter("@code", data.WorkstationCode.ToString()),
                    new SQLiteParameter("@verification",data.Verification)
                });

                conn.Open();

                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the stored Verification string, or null when the workstation has no row.
        /// </summary>
        public string GetPassword(Guid workstationGuid)
        {
            string result = null;

            WorkstationCommunicationSecurity finded = this.FindByCode(workstationGuid);

            if (finded != null)
            {
                result = finded.Verification;
            }

            return result;
        }
    }
}
