/*
 * Holds the SQL text this part of Employees uses for RFID cards, profiles, users, automatic ins
 * and outs, superiors, absences, vacations and employee updates, plus two helpers. Most queries
 * filter on deletedAt IS NULL, and the delete queries set deletedAt instead of removing rows.
 * Queries with numbered placeholders are composite format strings that must be filled with
 * string.Format before they run. decryptEmployees turns the encrypted employee columns of a loaded
 * table back into plain text in place, and ConfirmEmployeeDataEditEmployeeWeb looks up an
 * employee's id from the employee number.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    public partial class Employees : MainObject
    {
        #region QUERIES
        private const string SQL_GET_RFIDCardsToMobile = @"SELECT idRfidCards, number FROM RfidCards WHERE deletedAt IS NULL ORDER BY number";

        /// <summary>
        /// The comma-separated FROM list with erc.idRfidCards = r.idRfidCards acts as an inner
        /// join, so a link is returned only while both the link row and the card are not deleted.
        /// </summary>
        private const string SQL_GET_EmployeesRFIDCardsToMobile = @"SELECT erc.idEmployees, erc.idRfidCards, r.number 
            FROM EmployeesRfidCards erc, RfidCards r 
            WHERE erc.deletedAt IS NULL AND r.deletedAt IS NULL AND erc.idRfidCards = r.idRfidCards";

        private const string SQL_GET_ProfileToMobile = @"SELECT idProfile, name FROM Profile WHERE deletedAt IS NULL ORDER BY name";

        private const string SQL_GET_UsersToMobile = @"SELECT idUsers, idEmployees, name, username FROM Users WHERE deletedAt IS NULL ORDER BY username";

        /// <summary>
        /// GROUP BY on the single column gives one row per employee, however many automatic in/out
        /// rows that employee has.
        /// </summary>
        private const string SQL_GET_EmployeesAutomaticaInsOutsGroup = @"SET DATEFORMAT ymd SELECT [idEmployee] FROM [EmployeesAutomaticInsOuts] WHERE deletedAt IS NULL GROUP BY [idEmployee] ";

        /// <summary>
        /// {0} is the row id and {1} is the deletion time; SET DATEFORMAT ymd makes SQL Server read
        /// that date text as year-month-day.
        /// </summary>
        private const string SQL_DELETE_EmployeesAutomaticaInsOuts = @"SET DATEFORMAT ymd UPDATE [EmployeesAutomaticInsOuts] SET deletedAt = '{1}' WHERE deletedAt IS NULL AND [idEmployeesAutomaticInsOuts] = '{0}'";

        private const string SQL_GET_SupIdByEmp = @"SELECT idEmployeesSuperior FROM EmployeeSuperior WHERE deletedAt IS NULL AND idEmployees = '{0}'";

        private const string SQL_GET_Vacations_Type = @"SELECT idVacations, typeVacation FROM Vacations WHERE deletedAt IS NULL AND idVacations = '{0}'";

        private const string SQL_GET_ALL_Absences = @"SET DATEFORMAT ymd SELECT [idAbsences], [startDate], [endDate], [numberDays], [reason], [comments], [approved], approvedBySuperior, hours, minutes FROM Absences WHERE deletedAt IS NULL ORDER BY startDate DESC";

        /// <summary>
        /// Each absence is joined through EmployeeAbsences to its employee, department and reason.
        /// An absence whose reason, employee or department row is missing drops out of the result.
        /// </summary>
        private const string SQL_GET_ALL_AbsencesWDetails = @"SET DATEFORMAT ymd 
            SELECT Absences.idAbsences, startDate, endDate, numberDays, r.name as 'nameReason', 
            Absences.approved, Absences.approvedBySuperior, Absences.comments, e.name  as 'nameEmployee', 
            e.idEmployees as 'idEmployee',dp.idDepartment, dp.name as 'department', Absences.hours, Absences.minutes, Absences.justify, 
            r.backColor, r.textColor, r.idReasons, r.countAbsenteeism, r.discountFromExpectedHours, e.idEmployees, r.countToEffectiveHours, 
            r.discountFromCompensatoryBreak, r.isExported, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, 
            r.textColorWhenMovements, r.alertsWhenMovements, e.photo as photoName, r.abbreviation, r.mandatoryAddJustificationDocument, 
            r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            FROM Absences, reasons r, EmployeeAbsences as ea, Employees as e, Department as dp 
            WHERE Absences.deletedAt IS NULL AND ea.deletedAt IS NULL AND Absences.idAbsences = ea.idAbsences 
            AND Absences.reason = r.idReasons AND ea.idEmployee = e.idEmployees AND dp.idDepartment = e.idDepartment 
            ORDER BY startDate DESC";

        private const string SQL_DEL_Absences = @"SET DATEFORMAT ymd UPDATE [Absences] SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idAbsences = '{0}'";

        private const string SQL_DEL_AbsencesWithJustification = @"SET DATEFORMAT ymd UPDATE [Absences] SET deletedAt = '{1}', justify = '{2}' WHERE deletedAt IS NULL AND idAbsences = '{0}'";

        /// <summary>
        /// {0} is the employee id, {1} the year and {2} the month. A row matches only if its start
        /// or end date falls in that month. {3} is pasted in as-is before ORDER BY, so it must be
        /// empty or a fragment that starts with AND.
        /// </summary>
        private const string SQL_GET_Employee_Month_Absences = @"SET DATEFORMAT ymd 
            SELECT a.idAbsences, a.startDate, a.endDate, a.numberDays, a.reason, a.comments, a.approved, a.approvedBySuperior, a.hours, a.minutes 
            FROM Absences as a, EmployeeAbsences as ea 
            WHERE a.deletedAt IS NULL AND ea.deletedAt IS NULL 
            AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
            AND ((DATEPART(year,a.startDate) = '{1}' AND DATEPART(month,a.startDate) = '{2}') OR (DATEPART(year,a.endDate) = '{1}' AND DATEPART(month,a.endDate) = '{2}')) 
            {3} 
            ORDER BY a.startDate ASC";

        private const string SQL_GET_Employee_Month_Vacations = @"SET DATEFORMAT ymd 
            SELECT v.idVacations, v.startDate, v.endDate, v.observations, v.approved, v.approvedBySuperior, [numberDays] 
            FROM Vacations as v, EmployeeVacations as ev 
            WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL 
            AND ev.idEmployees = '{0}' AND ev.idVacations = v.idVacations 
            AND ((DATEPART(year,v.startDate) = '{1}' AND DATEPART(month,v.startDate) = '{2}') OR (DATEPART(year,v.endDate) = '{1}' AND DATEPART(month,v.endDate) = '{2}')) 
            ORDER BY v.startDate ASC";

        /// <summary>
        /// Returns vacations that are still pending for either approver (approved = 0 or
        /// approvedBySuperior = 0) and that start between {1} and {2}; {0} fills both the link
        /// filter and the employee filter.
        /// </summary>
        private const string SQL_GET_Employee_VacationsByPeriodToApprove = @"SET DATEFORMAT ymd 
            SELECT Vacations.idVacations, startDate, endDate, observations, approved, approvedBySuperior, e.number, e.name, e.idEmployees, [numberDays], e.rhEmployeeNumber 
            FROM Vacations, EmployeeVacations as ev, Employees as e 
            WHERE Vacations.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idEmployees = '{0}' AND ev.idVacations = Vacations.idVacations AND e.idEmployees = '{0}' 
            AND (approved = 0 OR approvedBySuperior = 0) AND startDate BETWEEN '{1}' AND '{2}' 
            ORDER BY startDate";

        /// <summary>
        /// Placeholders are not in column order: {5} is the vacation id in WHERE, while {6} and {7}
        /// set typeVacation and updatedAt.
        /// </summary>
        private const string SQL_UPDATE_Vacations = @"SET DATEFORMAT ymd UPDATE [Vacations] SET startDate = '{0}', endDate = '{1}', observations = '{2}', approved = '{3}', numberDays = '{4}', typeVacation = '{6}', updatedAt = '{7}' WHERE idVacations = '{5}'";

        private const string SQL_DEL_Vacations = @"SET DATEFORMAT ymd UPDATE [Vacations] SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idVacations = '{0}'";

        private const string SQL_DEL_VacationsWithJustification = @"SET DATEFORMAT ymd UPDATE [Vacations] SET deletedAt = '{1}', observations = '{2}' WHERE deletedAt IS NULL AND idVacations = '{0}'";

        private const string SQL_DEL_Employee_Vacations = @"SET DATEFORMAT ymd UPDATE [EmployeeVacations] SET deletedAt = '{2}' WHERE deletedAt IS NULL AND idEmployees = '{0}' AND idVacations = '{1}'";

        /// <summary>
        /// {22} is the employee id used in WHERE, and the columns go on with {23} to {28}, so the
        /// arguments must be passed with the id at index 22.
        /// </summary>
        private const string SQL_UPDATE_EmployeeWithoutWrkHour = @"SET DATEFORMAT ymd UPDATE [Employees] SET number = '{0}', name = '{1}', gender = '{2}', dateBirth = '{3}', idDepartment = '{4}', idProfile = '{5}', 
            fiscalNumber = '{6}', identityTicket = '{7}', identityTicketDate = '{8}', identityTicketCity = '{9}', nationality = '{10}', address = '{11}', postalCode = '{12}', city = '{13}', 
            personalHousePhone = '{14}', personalMobilePhone = '{15}', personalEmail = '{16}', photo = '{17}', enable = '{18}', socialSecurity = '{19}', idAcademicDegree = '{20}', 
            minWeekHours = '{21}', rhEmployeeNumber = '{23}', initials = '{24}', idSuperior = '{25}', workCity = '{26}', showdata = '{27}', updatedAt = '{28}' 
            WHERE idEmployees = '{22}'";
        #endregion

        /// <summary>
        /// Employees columns kept encrypted (CryptorEngine) in the database.
        /// </summary>
        private static readonly string[] EncryptedEmployeeColumns = { "dateBirth", "joinDate", "publicFunctionJoinDate", "companyEmail", "personalEmail", "companyMobilePhone", "personalMobilePhone" };

        /// <summary>
        /// Decrypts the encrypted employee columns present in the table (a value that can't be decrypted stays as it is)
        /// </summary>
        /// <param name="dt">employees datatable</param>
        /// <returns>the same datatable, decrypted</returns>
        protected DataTable decryptEmployees(DataTable dt)
        {
            // Loops over the column list first, so columns the query did not select are skipped
            // once each, not once per row.
            foreach (string column in EncryptedEmployeeColumns)
            {
                // Only string columns are touched, because the ciphertext is text and writing it
                // back into a typed column such as DateTime would not fit.
                if (!dt.Columns.Contains(column) || dt.Columns[column].DataType != typeof(string))
                    continue;

                foreach (DataRow row in dt.Rows)
                {
                    // Null database values carry no ciphertext and are left as DBNull.
                    if (row[column] == DBNull.Value)
                        continue;

                    // Any exception from Decrypt leaves that cell unchanged, so a table can mix
                    // encrypted and plain values without the whole call failing.
                    try
                    {
                        // The decrypted text replaces the stored value in the same row, so the
                        // caller gets back its own table changed in place.
                        row[column] = CryptorEngine.Decrypt(row[column].ToString());
                    }
                    catch (Exception)
                    {
                        // not encrypted with this key: keep the stored value
                    }
                }
            }

            // Marks every row as unchanged so the decryption edits are not treated as pending
            // modifications if the table is later passed to a data adapter update.
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Gets the employee that has the number
        /// </summary>
        /// <param name="number">employee number</param>
        /// <returns>idEmployees [DataTable]</returns>
        private DataTable ConfirmEmployeeDataEditEmployeeWeb(int number)
        {
            // The number is passed as a parameter, unlike the formatted queries above.
            // Soft-deleted employees are excluded, so a number reused after a deletion finds only
            // the live employee.
            string sql = "SELECT idEmployees FROM Employees WHERE deletedAt IS NULL AND number = @number";

            // The 0 argument is passed through to GetFromDBDataTable together with the single
            // @number parameter.
            DataTable dt = GetFromDBDataTable(sql, 0, new SqlParameter("@number", number));
            // A non-null table is returned even when it has no rows, so callers must check the row
            // count to see whether the number exists.
            if (dt != null)
                return dt;

            // On a null result the query text and the number are logged and null is returned to
            // the caller.
            Log.Info(sql);
            Log.Error("Error getting employee with number " + number + "!");
            return null;
        }
    }
}
