using System;
using System.Data;
using System.Data.SqlClient;
using Data;
using static time.track.utils.Shared;

namespace DataLayer
{
    public partial class DataLayer
    {
        #region Scheduled services

        /// <summary>
        /// Active services that are due: no next run yet (only to get one), or a next run that has come and
        /// that they have not run since.
        /// </summary>
        public DataTable GetServicesToRun()
        {
            string sql = @"SET DATEFORMAT ymd SELECT cs.* FROM CloudService cs 
                WHERE cs.deletedAt IS NULL AND cs.active = 1 
                AND (cs.nextRun IS NULL OR (cs.nextRun <= @now AND (cs.lastRun IS NULL OR cs.lastRun < cs.nextRun))) 
                ORDER BY cs.nextRun";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@now", Parameters.DateTimeNowToString()));
        }

        public void UpdateServiceLastRun(string idCloudService, DateTime lastRun)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [CloudService] SET lastRun = @lastRun, updatedAt = @updatedAt WHERE idCloudService = @idCloudService";
            ExecuteScalar(sql, new SqlParameter("@lastRun", Parameters.DateTimeToString(lastRun)), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                new SqlParameter("@idCloudService", idCloudService));
        }

        public void UpdateServiceNextRun(string idCloudService, DateTime nextRun)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [CloudService] SET nextRun = @nextRun, updatedAt = @updatedAt WHERE idCloudService = @idCloudService";
            ExecuteScalar(sql, new SqlParameter("@nextRun", Parameters.DateTimeToString(nextRun)), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()),
                new SqlParameter("@idCloudService", idCloudService));
        }

        /// <summary>
        /// The employees chosen for the service, ordered by number.
        /// </summary>
        public DataTable GetCloudServiceEmployees(string idCloudService)
        {
            string sql = @"SELECT emp.* FROM CloudServiceEmployees cse INNER JOIN Employees emp ON emp.idEmployees = cse.idEmployees 
                WHERE cse.deletedAt IS NULL AND emp.deletedAt IS NULL AND cse.idCloudService = @idCloudService ORDER BY emp.number";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idCloudService", idCloudService));
        }

        #endregion

        #region Devices and their movements

        /// <summary>
        /// The punches read from the device, oldest first: only those not yet imported when onlyNotImported,
        /// only those between startDate and endDate when filterPeriod.
        /// </summary>
        public DataTable GetMovimentsFromDevice(string idDevice, bool onlyNotImported, bool filterPeriod, DateTime startDate, DateTime endDate)
        {
            string sql = @"SET DATEFORMAT ymd SELECT mfd.* FROM MovimentsFromDevice mfd 
                WHERE mfd.deletedAt IS NULL AND mfd.idDevices = @idDevices AND (@onlyNotImported = 0 OR ISNULL(mfd.imported, 0) = 0) 
                AND (@filterPeriod = 0 OR mfd.dwDate BETWEEN @startDate AND @endDate) ORDER BY mfd.dwDate";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@idDevices", idDevice), new SqlParameter("@onlyNotImported", onlyNotImported),
                new SqlParameter("@filterPeriod", filterPeriod), new SqlParameter("@startDate", Parameters.DateTimeToString(startDate)),
                new SqlParameter("@endDate", Parameters.DateTimeToString(endDate)));
        }

        /// <summary>
        /// The device's newest movement.
        /// </summary>
        public DataTable GetDeviceLastMoviment(string idDevice)
        {
            string sql = @"SELECT TOP 1 m.* FROM Moviments m WHERE m.deletedAt IS NULL AND m.device = @device ORDER BY m.date DESC";
            return GetFromDBDataTable(sql, 0, new SqlParameter("@device", idDevice));
        }

        /// <summary>
        /// The tasks (work codes) to send to the devices.
        /// </summary>
        public DataTable getAllTaskManagement()
        {
            return GetFromDBDataTable("SELECT tm.* FROM TaskManagement tm WHERE tm.deletedAt IS NULL ORDER BY tm.code");
        }

        #endregion

        #region Movements

        /// <summary>
        /// Approved movements of the employee in the interval, time and access ones, ordered by date.
        /// </summary>
        public DataTable GetAllLastEmployeeMovimentsFrominterval(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return GetLastEmployeeMovimentsFrominterval(idEmployee, startDate, endDate, true);
        }

        /// <summary>
        /// Movements not treated yet, with the employee's number and name, oldest first.
        /// </summary>
        public DataTable GetMovimentsNotTrated()
        {
            string sql = @"SELECT m.*, e.number, e.name FROM Moviments m INNER JOIN Employees e ON e.idEmployees = m.idEmployee 
                WHERE m.deletedAt IS NULL AND m.trated = 0 ORDER BY m.date";
            return GetFromDBDataTable(sql);
        }

        public void updateMovimentsNotTrated(string idMoviments)
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [Moviments] SET trated = 1, updatedAt = @updatedAt WHERE idMoviments = @idMoviments";
            ExecuteScalar(sql, new SqlParameter("@updatedAt", Parameters.DateTimeNowToString()), new SqlParameter("@idMoviments", idMoviments));
        }

        /// <summary>
        /// Number of movements, -1 on error.
        /// </summary>
        public int getMovimentsCount()
        {
            DataTable dt = GetFromDBDataTable("SELECT COUNT(*) AS total FROM Moviments WHERE deletedAt IS NULL");
            if (dt == null || dt.Rows.Count == 0)
                return -1;
            return Convert.ToInt32(dt.Rows[0]["total"]);
        }

        /// <summary>
        /// Task movements (work code of a task) not approved yet, dated before date; of one employee, or of all when idEmployee is "".
        /// </summary>
        public DataTable GetTaskManagementMovementsToApprove(string idEmployee, DateTime date)
        {
            string sql = @"SET DATEFORMAT ymd SELECT m.* FROM Moviments m 
                WHERE m.deletedAt IS NULL AND m.approved = 0 AND m.date < @date AND (@idEmployee = '' OR m.idEmployee = @idEmployee) 
                AND m.workCode IN (SELECT tm.code FROM TaskManagement tm WHERE tm.deletedAt IS NULL) ORDER BY m.date";

            return GetFromDBDataTable(sql, 0, new SqlParameter("@date", Parameters.DateTimeToString(date)), new SqlParameter("@idEmployee", idEmployee ?? ""));
        }

        #endregion

        #region Employees

        /// <summary>
        /// Takes the access away from the employees that are no longer active (disabled, deleted or past their exit date):
        /// hasAccess off and their places in the devices removed.
        /// </summary>
        public void UpdateInactiveUsersInAccess()
        {
            string sql = @"SET DATEFORMAT ymd UPDATE [Employees] SET hasAccess = 0, updatedAt = @updatedAt 
                WHERE hasAccess = 1 AND (enable = 0 OR deleted = 1 OR deletedAt IS NOT NULL OR exitDate < @today);
                UPDATE [UsersInDevice] SET deletedAt = @updatedAt WHERE deletedAt IS NULL AND Id_Employees IN 
                (SELECT emp.idEmployees FROM Employees emp WHERE emp.enable = 0 OR emp.deleted = 1 OR emp.deletedAt IS NOT NULL OR emp.exitDate < @today)";

            if (ExecuteScalar(sql, new SqlParameter("@today", Parameters.DateTimeToString(DateTime.Now.Date)), new SqlParameter("@updatedAt", Parameters.DateTimeNowToString())) < 0)
                Log.Error("Error updating the access of the inactive employees!");
        }

        #endregion
    }
}
