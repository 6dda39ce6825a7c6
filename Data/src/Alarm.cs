/*
 * Saves, reads and soft-deletes alarm rows in an Alarm table by building SQL text and running it
 * through inherited helpers. Text values pass through SqlText before being placed inside quoted
 * literals. One save method inserts when the id is "-1" and updates otherwise, returning string
 * status codes. Deletion stamps deletedAt, and every read here skips rows where it is set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using static time.track.utils.Shared;

namespace Data
{
    public class Alarm : MainObject
    {
        public Alarm(string conn)
        {
            SetConnection(conn);
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted literal, e.g. O'Hara becomes
        /// O''Hara; null stays null, which string.Format writes as empty text.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string newOrUpdateAlarm(string idAlarm, string name, string strTime, DateTime date, int active, int repeat, string daysToRepeat, int secondsToPlay, bool allDevices, string devicesIds, int relay)
        {
            // "-1" marks a new alarm; any other id is taken as an existing row to update.
            if (idAlarm == "-1")
            {
                try
                {
                    // The id is generated here rather than by the database, so the caller gets it
                    // back after the insert.
                    string guid = System.Guid.NewGuid().ToString();
                    // SET DATEFORMAT ymd makes the server read the date strings as year-month-day;
                    // allDevices is written as True or False.
                    string SQL = string.Format(@"SET DATEFORMAT ymd 
                    INSERT INTO Alarm (idAlarm, name, time, date, active, repeat, daysToRepeat, secondsToPlay, allDevices, devicesIds, relay, createdAt) 
                    Values('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}')"
                    , guid, SqlText(name), SqlText(strTime), Parameters.DateTimeToString(date, false), active, repeat, SqlText(daysToRepeat), secondsToPlay, allDevices, SqlText(devicesIds), relay, Parameters.DateTimeNowToString());

                    ExecuteScalar(SQL, false, false);
                    return guid;
                }
                catch (Exception ex)
                {
                    Log.Error("Error add new alarm!", ex);
                    // The caller tells outcomes apart by the result: a guid for an insert, "-2"
                    // for a failed insert, "0" for an update, "-3" for a failed update.
                    return "-2";
                }
            }
            else
            {
                try
                {
                    string SQL = string.Format(@"SET DATEFORMAT ymd 
                    UPDATE Alarm SET name = '{0}', time = '{1}', date = '{2}', active = '{3}', repeat = '{4}', daysToRepeat = '{5}', secondsToPlay = '{6}', allDevices = '{7}', devicesIds = '{8}', relay = '{9}', updatedAt = '{10}' WHERE idAlarm = '{11}'"
                    , SqlText(name), SqlText(strTime), Parameters.DateTimeToString(date, false), active, repeat, SqlText(daysToRepeat), secondsToPlay, allDevices, SqlText(devicesIds), relay, Parameters.DateTimeNowToString(), SqlText(idAlarm));

                    ExecuteScalar(SQL, false, false);
                }
                catch (Exception ex)
                {
                    Log.Error("Error change alarm!", ex);
                    return "-3";
                }

                return "0";
            }
        }

        public DataTable getAlarmById(string idAlarm)
        {
            string SQL = string.Format(@"SET DATEFORMAT ymd SELECT * FROM Alarm WHERE idAlarm = '{0}' AND deletedAt IS NULL", SqlText(idAlarm));
            return GetFromDBDataTable(SQL, 0);
        }

        public DataTable getAlarmByName(string name)
        {
            string SQL = string.Format(@"SET DATEFORMAT ymd SELECT * FROM Alarm WHERE name = '{0}' AND deletedAt IS NULL", SqlText(name));
            return GetFromDBDataTable(SQL, 0);
        }

        public DataTable getAllAlarm(bool includeDisable)
        {
            // When includeDisable is false, only rows with active = '1' are returned.
            string active = includeDisable ? "" : " AND active = '1'";
            string SQL = @"SET DATEFORMAT ymd SELECT * FROM Alarm WHERE deletedAt IS NULL" + active + " ORDER BY name";
            return GetFromDBDataTable(SQL, 0);
        }

        public int deleteAlarm(string idAlarm)
        {
            // The row stays in the table but drops out of every read; a row that was already
            // deleted keeps its first deletedAt.
            string SQL = string.Format(@"SET DATEFORMAT ymd UPDATE Alarm SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idAlarm = '{0}'", SqlText(idAlarm), Parameters.DateTimeNowToString());
            ExecuteScalar(SQL, false, false);
            // Returns 0 whether or not any row matched.
            return 0;
        }
    }
}
