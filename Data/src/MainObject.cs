using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Data
{
    /// <summary>
    /// Base of every Data class: holds the connection string and runs the T-SQL batches.
    /// </summary>
    public abstract class MainObject
    {
        private string connectionString;

        public bool UseCloud { get; set; }

        public string AccountID { get; set; } = "";

        protected static log4net.ILog Log
        {
            get { return time.track.utils.Shared.Log; }
        }

        protected string ConnectionString
        {
            get { return connectionString; }
        }

        public void SetConnection(string conn)
        {
            connectionString = conn;
        }

        private string LogPrefix
        {
            get { return UseCloud ? AccountID + " " : ""; }
        }

        /// <summary>
        /// Runs the whole text as one batch and returns its result sets (null on error).
        /// </summary>
        protected DataSet GetFromDB(string sql, params SqlParameter[] parameters)
        {
            try
            {
                return SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Info(LogPrefix + sql);
                Log.Error(LogPrefix + "Error getting data from database!", ex);
                return null;
            }
        }

        /// <summary>
        /// Runs the batch and returns the result set at tableIndex (null on error or when missing).
        /// </summary>
        protected DataTable GetFromDBDataTable(string sql, int tableIndex = 0)
        {
            return GetFromDBDataTable(sql, tableIndex, new SqlParameter[0]);
        }

        protected DataTable GetFromDBDataTable(string sql, int tableIndex, params SqlParameter[] parameters)
        {
            DataSet ds = GetFromDB(sql, parameters);

            if (ds != null && ds.Tables.Count > tableIndex)
                return ds.Tables[tableIndex];

            return null;
        }

        /// <summary>
        /// Runs an INSERT/UPDATE batch and returns the rows affected (-1 on error). Every caller passes false for the first flag.
        /// </summary>
        protected int ExecuteScalar(string sql, bool unused = false, bool logQuery = false)
        {
            if (logQuery)
                Log.Debug(LogPrefix + sql);

            return ExecuteScalar(sql, new SqlParameter[0]);
        }

        protected int ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            try
            {
                return SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Info(LogPrefix + sql);
                Log.Error(LogPrefix + "Error executing query!", ex);
                return -1;
            }
        }

        /// <summary>
        /// Runs a command built without a connection (its text and parameters); throws on error.
        /// </summary>
        protected int ExecuteNonQuery(SqlCommand cmd)
        {
            SqlParameter[] parameters = new SqlParameter[cmd.Parameters.Count];
            cmd.Parameters.CopyTo(parameters, 0);
            cmd.Parameters.Clear();

            return SqlHelper.ExecuteNonQuery(connectionString, cmd.CommandType, cmd.CommandText, parameters);
        }

        /// <summary>
        /// Runs a batch of statements; returns the rows affected, or -1 on error.
        /// </summary>
        public int ExecuteQueries(string sql, bool logQuery)
        {
            return ExecuteScalar(sql, false, logQuery);
        }
    }
}
