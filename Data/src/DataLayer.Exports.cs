using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Data;
using static time.track.utils.Shared;

namespace DataLayer
{
    public partial class DataLayer
    {
        #region Service tasks

        /// <summary>
        /// Records a run of the scheduled service (its createdAt is the moment of the run).
        /// </summary>
        public void AddServiceTask(string idCloudService, bool success)
        {
            string sql = @"SET DATEFORMAT ymd INSERT INTO CloudServiceTask (idCloudServiceTask, idCloudService, success, createdAt) 
                VALUES (@idCloudServiceTask, @idCloudService, @success, @createdAt)";

            if (ExecuteScalar(sql, new SqlParameter("@idCloudServiceTask", Guid.NewGuid().ToString()), new SqlParameter("@idCloudService", idCloudService),
                new SqlParameter("@success", success), new SqlParameter("@createdAt", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error adding service task (" + idCloudService + ")!");
            }
        }

        /// <summary>
        /// The recorded runs of the scheduled services of that name, newest first.
        /// </summary>
        public DataTable GetCloudServiceTaskByName(string name)
        {
            string sql = @"SELECT t.* FROM CloudServiceTask t, CloudService s 
                WHERE t.deletedAt IS NULL AND s.deletedAt IS NULL AND t.idCloudService = s.idCloudService AND s.name = @name ORDER BY t.createdAt DESC";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@name", name));
        }

        #endregion

        #region Exports

        /// <summary>
        /// The employee's cards (idRfidCards, number, createdAt of the assignment), the newest assignment first when newestFirst.
        /// </summary>
        public DataTable GetEmployeeRfidCards(string idEmployee, bool newestFirst)
        {
            string sql = @"SELECT r.idRfidCards, r.number, erc.createdAt FROM EmployeesRfidCards erc, RfidCards r 
                WHERE erc.deletedAt IS NULL AND r.deletedAt IS NULL AND erc.idRfidCards = r.idRfidCards AND erc.idEmployees = @idEmployees 
                ORDER BY erc.createdAt " + (newestFirst ? "DESC" : "ASC");
            return GetFromDBDataTable(sql, 0, new SqlParameter("@idEmployees", idEmployee));
        }

        /// <summary>
        /// Movements of the employees created in the interval, with the employee's number and name and the number of the device
        /// (deviceNumber, 0 for a movement of no device), ordered by date.
        /// </summary>
        public DataTable GetMovimentsFromIntervalByCreatedAt(List<string> employees, DateTime startDate, DateTime endDate)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string names = InParameters(employees, "idEmployees", parameters);
            parameters.Add(new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)));
            parameters.Add(new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));

            string sql = @"SET DATEFORMAT ymd SELECT m.*, e.number, e.name, ISNULL(d.number, 0) as deviceNumber 
                FROM Moviments m INNER JOIN Employees e ON m.idEmployee = e.idEmployees LEFT JOIN Devices d ON d.idDevices = m.device 
                WHERE m.deletedAt IS NULL AND m.idEmployee IN (" + names + @") 
                AND m.createdAt BETWEEN @startDate AND @endDate ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, parameters.ToArray());
        }

        /// <summary>
        /// The task periods of the employees (or machines) that ended in the interval: task code and name, employee number, start and end, ordered by start.
        /// </summary>
        public DataTable GetTaskManagementEmployeesMovementsEnded(DateTime startDate, DateTime endDate)
        {
            string sql = @"SET DATEFORMAT ymd SELECT t.code, t.name, e.number, tm.startDate, tm.endDate 
                FROM TaskManagementEmployeesOrMachinesMovements tm INNER JOIN TaskManagement t ON t.idTaskManagement = tm.idTaskManagement 
                INNER JOIN Employees e ON e.idEmployees = tm.idEmployees 
                WHERE tm.deletedAt IS NULL AND tm.endDate BETWEEN @startDate AND @endDate ORDER BY tm.startDate";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)), new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// Writes a full backup of the database to the file (SQL Server's BACKUP DATABASE); false on error.
        /// </summary>
        public bool BackupDatabase(string file)
        {
            SqlCommand cmd = new SqlCommand("BACKUP DATABASE @database TO DISK = @file WITH INIT");
            cmd.Parameters.Add(new SqlParameter("@database", new SqlConnectionStringBuilder(ConnectionString).InitialCatalog));
            cmd.Parameters.Add(new SqlParameter("@file", file));
            try
            {
                ExecuteNonQuery(cmd);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error backing up the database to " + file + "!", ex);
                return false;
            }
        }

        #endregion

        #region Imports

        /// <summary>
        /// Adds the machine of the code or updates its name; returns its id ("-1" on error).
        /// </summary>
        public string AddOrUpdateMachine(string code, string name)
        {
            DataTable dt = GetFromDBDataTable("SELECT idMachines FROM Machines WHERE deletedAt IS NULL AND code = @code", 0, new SqlParameter("@code", code));
            if (dt == null)
                return "-1";

            string idMachines = dt.Rows.Count > 0 ? dt.Rows[0]["idMachines"].ToString() : Guid.NewGuid().ToString();
            string sql = dt.Rows.Count > 0
                ? "SET DATEFORMAT ymd UPDATE Machines SET name = @name, updatedAt = @now WHERE idMachines = @idMachines"
                : "SET DATEFORMAT ymd INSERT INTO Machines (idMachines, code, name, createdAt) VALUES (@idMachines, @code, @name, @now)";

            if (ExecuteScalar(sql, new SqlParameter("@idMachines", idMachines), new SqlParameter("@code", code), new SqlParameter("@name", name),
                new SqlParameter("@now", Parameters.DateTimeNowToString())) < 0)
            {
                Log.Error("Error adding or updating machine (" + code + ")!");
                return "-1";
            }

            return idMachines;
        }

        /// <summary>
        /// Sets whether the employee of the number may use the canteen (lunch, and entering it); returns the rows updated (-1 on error).
        /// </summary>
        public int UpdateEmployeeCanteen(int number, bool lunchAllowed, bool lunchEntryAllowed)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [Employees] SET lunchAllowed = @lunchAllowed, lunchEntryAllowed = @lunchEntryAllowed, updatedAt = @now 
                WHERE deletedAt IS NULL AND number = @number";
            return ExecuteScalar(sql, new SqlParameter("@lunchAllowed", lunchAllowed), new SqlParameter("@lunchEntryAllowed", lunchEntryAllowed),
                new SqlParameter("@now", Parameters.DateTimeNowToString()), new SqlParameter("@number", number));
        }

        /// <summary>
        /// Sets the date up to which the employee of the number has paid the canteen; returns the rows updated (-1 on error).
        /// </summary>
        public int UpdateEmployeePaymentDate(int number, DateTime paymentDate)
        {
            string sql = "SET DATEFORMAT ymd UPDATE [Employees] SET paymentDate = @paymentDate, updatedAt = @now WHERE deletedAt IS NULL AND number = @number";
            return ExecuteScalar(sql, new SqlParameter("@paymentDate", Parameters.DateTimeToString(paymentDate)), new SqlParameter("@now", Parameters.DateTimeNowToString()),
                new SqlParameter("@number", number));
        }

        /// <summary>
        /// The canteen meals not exported yet (idCanteenMoviments, date, the employee's number), ordered by date.
        /// </summary>
        public DataTable GetCanteenMovimentsToExport()
        {
            string sql = @"SELECT c.idCanteenMoviments, c.date, e.number FROM CanteenMoviments c INNER JOIN Employees e ON e.idEmployees = c.idEmployees 
                WHERE c.deletedAt IS NULL AND c.exported = 0 ORDER BY c.date";
            return GetFromDBDataTable(sql);
        }

        public int UpdateCanteenMovimentExported(string idCanteenMoviments)
        {
            string sql = "SET DATEFORMAT ymd UPDATE CanteenMoviments SET exported = 1, updatedAt = @now WHERE idCanteenMoviments = @idCanteenMoviments";
            return ExecuteScalar(sql, new SqlParameter("@now", Parameters.DateTimeNowToString()), new SqlParameter("@idCanteenMoviments", idCanteenMoviments));
        }

        #endregion
    }
}
