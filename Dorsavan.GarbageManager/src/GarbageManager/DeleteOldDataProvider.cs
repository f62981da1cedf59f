/*
 * Deletes time-tracking rows whose time frame ended more than a set number of months ago, from a
 * SQLite database. The public DeleteOldData works out the cutoff from the current local time. It
 * passes that cutoff to a private overload, which runs one transactional SQL script with the
 * cutoff bound as a parameter.
 */
using System;
using System.Data.SQLite;

namespace Dorsavan.GarbageManager
{
    public class DeleteOldDataProvider
    {
        private string _connectionString;
        /// <summary>
        /// Age limit in months, read each time DeleteOldData runs. With 6, frames that ended more
        /// than six months before now are removed.
        /// </summary>
        public int HOW_OLD_RECORD_REMOVE_FROM_DB = 6;

        public DeleteOldDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }
            _connectionString = connectionString;
        }

        public void DeleteOldData()
        {
            // The cutoff is in local time because it uses DateTime.Now. It is compared against
            // [DateTimeTo] values as stored.
            DateTime deleteOlderThan = DateTime.Now.AddMonths(-(HOW_OLD_RECORD_REMOVE_FROM_DB)); 

            DeleteOldData(deleteOlderThan);
        }

        private void DeleteOldData(DateTime deleteOlderThan) 
        { 
            // Child tables are deleted before their parents because each child's subquery finds
            // its rows through tbl_WorkstationTimeFrame and tbl_TimeFrame. Deleting a parent first
            // would empty those subqueries and leave the children behind. BEGIN/COMMIT makes the
            // six deletes apply together.
            string CULL = @"
BEGIN TRANSACTION;

-- tbl_ForegroundApplication
DELETE FROM [tbl_ForegroundApplication]
WHERE [UserTimeFrameId] IN
(
  SELECT [Id]
  FROM [tbl_UserTimeFrame]
  WHERE [WorkstationTimeFrameId] IN
  (
    SELECT [Id]
    FROM [tbl_WorkstationTimeFrame]
    WHERE [TimeFrameId] IN
    (
      SELECT [Id]
      FROM [tbl_TimeFrame]
      WHERE [DateTimeTo] < @deleteOlderThan
    )
  )
);

-- tbl_WebBrowsing
DELETE FROM tbl_WebBrowsing
WHERE [UserTimeFrameId] IN
(
  SELECT [Id]
  FROM [tbl_UserTimeFrame]
  WHERE [WorkstationTimeFrameId] IN
  (
    SELECT [Id]
    FROM [tbl_WorkstationTimeFrame]
    WHERE [TimeFrameId] IN
    (
      SELECT [Id]
      FROM [tbl_TimeFrame]
      WHERE [DateTimeTo] < @deleteOlderThan
    )
  )
);

-- tbl_UserTimeFrame
DELETE FROM [tbl_UserTimeFrame]
WHERE [WorkstationTimeFrameId] IN
(
  SELECT [Id]
  FROM [tbl_WorkstationTimeFrame]
  WHERE [TimeFrameId] IN
  (
    SELECT [Id]
    FROM [tbl_TimeFrame]
    WHERE [DateTimeTo] < @deleteOlderThan
  )
);

-- tbl_WorkstationAction
DELETE FROM [tbl_WorkstationAction]
WHERE [WorkstationTimeFrameId] IN
(
  SELECT [Id]
  FROM [tbl_WorkstationTimeFrame]
  WHERE [TimeFrameId] IN
  (
    SELECT [Id]
    FROM [tbl_TimeFrame]
    WHERE [DateTimeTo] < @deleteOlderThan
  )
);

-- tbl_WorkstationTimeFrame
DELETE FROM [tbl_WorkstationTimeFrame]
WHERE [TimeFrameId] IN
(
  SELECT [Id]
  FROM [tbl_TimeFrame]
  WHERE [DateTimeTo] < @deleteOlderThan
);

-- tbl_TimeFrame
DELETE FROM [tbl_TimeFrame]
WHERE [DateTimeTo] < @deleteOlderThan;

COMMIT;"; 

            using (SQLiteConnection connection = new SQLiteConnection(_connectionString)) 
            { 
                connection.Open(); 

                using (SQLiteCommand command = new SQLiteCommand(CULL, connection)) 
                { 
                    // A single parameter binding serves every @deleteOlderThan in the script.
                    command.Parameters.AddWithValue("@deleteOlderThan", deleteOlderThan); 

                    // One call runs the whole multi-statement script.
                    command.ExecuteNonQuery();
                } 
            } 
        } 
    } 
}
