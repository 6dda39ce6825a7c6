/*
 * Reads and writes employee-linked records in SQL Server: zone and task links, biometric soft
 * deletes, access flags, overtime details, monthly balances, QR codes, absences, plates and
 * filtered employee lists. Each method builds one SQL string, usually with string.Format, and runs
 * it through the inherited ExecuteScalar, GetFromDB or ExecuteNonQuery. Rows are removed by
 * stamping deletedAt instead of deleting, and nearly every read filters on deletedAt IS NULL, so a
 * soft-deleted row drops out of later reads. Add methods return a fresh GUID string or "-1", and
 * most reads return null and log when no table comes back. Results that carry employee columns can
 * be passed through decryptEmployees before they are returned.
 */
using System.Data;
using System.Data.SqlClient;
using static time.track.utils.Shared;

namespace Data
{
    public partial class Employees : MainObject
    {
        /// <summary>
        /// Expression-bodied property, so every read of aux builds a new AuxTables on the current
        /// ConnectionString; getAllEmployeesDetailsSample reads it several times and so works with
        /// several separate instances.
        /// </summary>
        private AuxTables aux => new AuxTables(ConnectionString);

        //Employees Zones

        #region "Employees Zones Methods"

        public string AddEmployeesZones(string idEmployees, string idZones)
        {
            // The GUID is made here rather than by the database so that the caller can be given
            // the new row's key without reading it back.
            string id = System.Guid.NewGuid().ToString();
            // SET DATEFORMAT ymd makes SQL Server read the createdAt literal in year-month-day
            // order, whatever the session language.
            string sql = string.Format(@"SET DATEFORMAT ymd INSERT INTO EmployeesZones (idEmployeesZones, idEmployees, idZones, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}') ", id, idEmployees, idZones, Parameters.DateTimeNowToString());

            // Any ExecuteScalar result of zero or above counts as success; a negative result turns
            // into the string "-1", which callers must test for instead of a null.
            if (ExecuteScalar(sql) >= 0)
            {
                return id;
            }
            else
            {
                return "-1";
            }
        }

        /// <summary>
        /// Soft delete of a single link. The deletedAt IS NULL guard keeps the first timestamp, so
        /// a second call on the same id changes nothing.
        /// </summary>
        public int DeleteEmployeesZones(string idEmployeesZones)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE [EmployeesZones] SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idEmployeesZones = '{1}'", Parameters.DateTimeNowToString(), idEmployeesZones);
            return ExecuteScalar(sql);
        }

        /// <summary>
        /// Returns only links whose own row and whose zone are both not soft-deleted, sorted by
        /// zone name. SELECT * across both tables puts columns from EmployeesZones and Zones side
        /// by side in one row.
        /// </summary>
        public DataTable GetEmployeesZones(string idEmployees)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT * FROM EmployeesZones ez, Zones z WHERE ez.deletedAt IS NULL AND z.deletedAt IS NULL AND ez.idZones = z.idZones AND ez.idEmployees = '{0}' ORDER BY z.name ", idEmployees);
            return GetFromDBDataTable(sql);
        }

        #endregion

        //Employees Task Management

        #region "Employees Task Management Methods"

        public string AddEmployeesTaskManagement(string idEmployees, string idTaskManagement)
        {
            // New link key, returned on success exactly as AddEmployeesZones does.
            string id = System.Guid.NewGuid().ToString();
            string sql = string.Format(@"SET DATEFORMAT ymd INSERT INTO EmployeesTaskManagement (idEmployeesTaskManagement, idEmployees, idTaskManagement, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}') ", id, idEmployees, idTaskManagement, Parameters.DateTimeNowToString());

            // Same success rule as the other Add methods: a result of zero or above returns the
            // id, anything else returns "-1".
            if (ExecuteScalar(sql) >= 0)
            {
                return id;
            }
            else
            {
                return "-1";
            }
        }
        /// <summary>
        /// Soft-deletes one employee–task link by its own id; calling it again on that id changes
        /// nothing.
        /// </summary>
        public int DeleteEmployeesTaskManagement(string idEmployeesTaskManagement)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE [EmployeesTaskManagement] SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idEmployeesTaskManagement = '{1}'", Parameters.DateTimeNowToString(), idEmployeesTaskManagement);
            return ExecuteScalar(sql);
        }

        public DataTable GetEmployeesTaskManagement(string idEmployees)
        {
            // codeName joins code and name with " - ", so code "T1" and name "Pack" give "T1 -
            // Pack". Under SQL Server's default null concatenation a NULL code or name makes
            // codeName NULL.
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT *, (tm.[code] + ' - ' + tm.[name]) as codeName FROM EmployeesTaskManagement ez, TaskManagement tm WHERE ez.deletedAt IS NULL AND ez.idTaskManagement = tm.idTaskManagement AND ez.idEmployees = '{0}' ORDER BY tm.name ", idEmployees);
            DataSet ds = GetFromDB(sql);
            // A missing DataSet or an empty Tables collection is logged and reported as null. An
            // empty result set still comes back as a table with zero rows.
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];

            Log.Error("Error getting GetEmployeesTaskManagement");
            return null;
        }

        #endregion

        /// <summary>
        /// Soft-deletes every live visible-light face record for the employee. After it runs, the
        /// faceVisibleLight flag in GetEmployeesDetailAccess becomes 0 for that employee.
        /// </summary>
        public int DeleteEmployeeFaceVisibleLightAll(string idEmployee)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeesFaceVisibleLight SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", idEmployee, Parameters.DateTimeNowToString());
            return ExecuteScalar(sql);
        }

        /// <summary>
        /// Soft-deletes every live bio photo of the employee, which clears the bioPhoto flag in
        /// GetEmployeesDetailAccess.
        /// </summary>
        public int DeleteEmployeeBioPhotoAll(string idEmployee)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeesBioPhoto SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", idEmployee, Parameters.DateTimeNowToString());
            return ExecuteScalar(sql);

        }

        /// <summary>
        /// Soft-deletes every live palm record of the employee, which clears hasPalm in
        /// GetEmployeesDetailAccess.
        /// </summary>
        public int DeleteEmployeePalmAll(string idEmployee)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE Palm SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", idEmployee, Parameters.DateTimeNowToString());
            return ExecuteScalar(sql);

        }



        /// <summary>
        /// funciton to get a datatable of employee details access
        /// <returns>Returns employee details access</returns>
        /// </summary>
        public DataTable GetEmployeesDetailAccess()
        {
            // Gives one row per enabled employee with bit flags for each credential kind. Each
            // flag is an EXISTS over live rows, so it is 1 when at least one such record is
            // present and 0 otherwise. password is 0 when the stored value is '0', empty or NULL,
            // and passwordData keeps the raw value. One fixed employee id is left out, and only
            // typeOfApproval 0, 3 or 4 is included.
            string sql = @"SET DATEFORMAT ymd 
            SELECT e.idEmployees, e.number, e.name, e.deviceName, e.idDepartment,  e.devicePrivilege as [privilege], e.password as passwordData,
            password = case when e.password = '0' or e.password = '' or e.password is null then cast(0 as bit) else cast(1 as bit) end, 
            card = case when exists (select * from EmployeesRfidCards where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            fingerPrint = case when exists (select * from EmployeesFingerPrint where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            e.hasAccess, 
            face = case when exists (select * from EmployeesFace where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            faceVisibleLight = case when exists (select * from EmployeesFaceVisibleLight where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            bioPhoto = case when exists (select * from EmployeesBioPhoto where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end, 
            hasPalm = case when exists (select * from Palm where deletedAt IS NULL AND idEmployees = e.idEmployees) then Cast(1 as bit) else Cast(0 as bit) end 

            FROM Employees e 

            WHERE e.enable = 1 AND e.idEmployees != '2f890c23-f934-4b95-ad6d-8a7cbda52b22' AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) 

            ORDER BY e.number";

            // No decryption is applied here, unlike the overtime and employee reads further down.
            DataSet ds = GetFromDB(sql);
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];

            // On failure the SQL text is logged and null is returned, with no error entry.
            Log.Info(sql);

            return null;
        }


        /// <summary>
        /// function to get WorkResumeExtraHours details by employee
        /// </summary>
        /// <param name="listIdEmployees">listIdEmployees</param>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <param name="onlyApproved">onlyApproved</param>
        /// <returns>datatable of workResume</returns>
        public DataTable GetWorkResumeExtraHoursDetails(string listIdEmployees, System.DateTime startDate, System.DateTime endDate, bool onlyApproved)
        {
            // Starts empty so that, with onlyApproved false, the {3} slot adds no filter at all.
            string strOnlyApproved = "";
            if (onlyApproved)
            {
                strOnlyApproved = " AND wreh.extraHoursApproved = 1 ";
            }

            // The result is placed straight inside IN (...), so it has to end up as a list of id
            // literals that SQL Server accepts there.
            listIdEmployees = Parameters.CheckGuidStartAndEndChars(listIdEmployees);

            // Joins overtime rows to their work resume, employee and department and keeps dates
            // within the inclusive range. HoursExtra turns the extraHours time into minutes: 02:30
            // gives 2 * 60 + 30 = 150. Seconds are dropped, so 00:00:59 gives 0.
            string sql = string.Format(@"SET DATEFORMAT ymd 
            SELECT wreh.idWorkResumeExtraHours, wr.idWorkResume, wr.idEmployee, date, [day], [month], [year], wr.idWorkInformation, e.Name as emplName, e.Number as number, dep.name as depName, [expectedBreakHours], [breakHours], wr.absenceHours,  wr.absenceMinutes, wr.removeBreakHour, [closed], e.rhEmployeeNumber, wreh.extraHours, wreh.extraStart, wreh.extraEnd, wreh.extraHoursApproved, wreh.compensation, wreh.fundament, wreh.validationObs, e.professionalSituation, e.numberProfessionalSituation, e.idEmployees, CAST(DATEPART(hour, wreh.[extraHours]) as float) * 60 + CAST(DATEPART(minute, wreh.[extraHours]) as float) as HoursExtra, wr.closedToEmployees

            FROM WorkResumeExtraHours wreh, WorkResume as wr, Employees as e, Department as dep

            WHERE wr.deletedAt IS NULL AND wreh.deletedAt IS NULL 
            AND wr.idEmployee in ({0}) AND e.idEmployees = wr.idEmployee AND dep.idDepartment = e.idDepartment AND date BETWEEN '{1}' AND '{2}' 
            AND wreh.idWorkResume = wr.idWorkResume 
            {3}

            ORDER BY wr.idEmployee, date ASC", listIdEmployees, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false), strOnlyApproved);
            // Rows are sorted by employee and then date, which lets callers group per employee in
            // a single pass.
            DataSet ds = GetFromDB(sql);

            // Employee columns go through decryptEmployees before the table is returned.
            if (ds != null && ds.Tables.Count > 0)
                return decryptEmployees(ds.Tables[0]);

            Log.Info(sql);

            Log.Error("Error getting employee date period resume.");
            return null;
        }


        /// <summary>
        /// function to get WorkResumeExtraHours details by employee
        /// </summary>
        /// <param name="idWorkResume">idWorkResume</param>
        /// <returns>datatable of workResume</returns>
        public DataTable GetWorkResumeExtraHoursDetailsWithEmployee(string idWorkResume)
        {

            // Same columns and HoursExtra minute count as GetWorkResumeExtraHoursDetails, limited
            // to a single work resume. Sorting also by extraStart puts that day's overtime blocks
            // in time order.
            string sql = string.Format(@"SET DATEFORMAT ymd 
            SELECT wreh.idWorkResumeExtraHours, wr.idWorkResume, wr.idEmployee, date, [day], [month], [year], wr.idWorkInformation, e.Name as emplName, e.Number as number, dep.name as depName, [expectedBreakHours], [breakHours], wr.absenceHours,  wr.absenceMinutes, wr.removeBreakHour, [closed], e.rhEmployeeNumber, wreh.extraHours, wreh.extraStart, wreh.extraEnd, wreh.extraHoursApproved, wreh.compensation, wreh.fundament, wreh.validationObs, e.professionalSituation, e.numberProfessionalSituation, e.idEmployees, CAST(DATEPART(hour, wreh.[extraHours]) as float) * 60 + CAST(DATEPART(minute, wreh.[extraHours]) as float) as HoursExtra, wr.closedToEmployees

            FROM WorkResumeExtraHours wreh, WorkResume as wr, Employees as e, Department as dep

            WHERE wr.deletedAt IS NULL AND wreh.deletedAt IS NULL 
            AND e.idEmployees = wr.idEmployee AND dep.idDepartment = e.idDepartment
            AND wreh.idWorkResume = wr.idWorkResume AND wreh.idWorkResume = '{0}' 

            ORDER BY wr.idEmployee, date ASC, extraStart", idWorkResume);
            // Read result handling matches the list version: decrypt on success, and log then
            // return null otherwise.
            DataSet ds = GetFromDB(sql);

            if (ds != null && ds.Tables.Count > 0)
                return decryptEmployees(ds.Tables[0]);

            Log.Info(sql);

            Log.Error("Error GetWorkResumeExtraHours.");
            return null;
        }

        #region "Employees Month Balance Methods"

        public string AddEmployeesMonthBalance(string idEmployees, int balance, int month, int year)
        {
            // New key for the month balance row; the other Add methods make theirs the same way.
            string id = System.Guid.NewGuid().ToString();
            // balance, month and year are written as quoted literals, so SQL Server converts the
            // strings back to the column types. No check stops a second live row for the same
            // employee, month and year.
            string sql = string.Format(@"SET DATEFORMAT ymd INSERT INTO EmployeesMonthBalance (idEmployeesMonthBalance, idEmployees, balance, month, year, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}') ", id, idEmployees, balance, month, year, Parameters.DateTimeNowToString());

            if (ExecuteScalar(sql) >= 0)
            {
                return id;
            }
            else
            {
                return "-1";
            }
        }

        /// <summary>
        /// Overwrites balance, month and year and stamps updatedAt. There is no deletedAt filter,
        /// so a soft-deleted row can still be changed.
        /// </summary>
        public int UpdateEmployeesMonthBalance(string idEmployeesMonthBalance, int balance, int month, int year)
        {
            // Placeholder {1} is the row id in the WHERE clause, while {2} to {4} hold the new
            // values.
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE [EmployeesMonthBalance] SET updatedAt = '{0}', balance = '{2}', month = '{3}', year = '{4}' WHERE idEmployeesMonthBalance = '{1}'", Parameters.DateTimeNowToString(), idEmployeesMonthBalance, balance, month, year);

            return ExecuteScalar(sql);
        }

        /// <summary>
        /// Soft delete; a second call on the same id matches no row.
        /// </summary>
        public int DeleteEmployeesMonthBalance(string idEmployeesMonthBalance)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE [EmployeesMonthBalance] SET deletedAt = '{0}' WHERE deletedAt IS NULL AND idEmployeesMonthBalance = '{1}'", Parameters.DateTimeNowToString(), idEmployeesMonthBalance);
            return ExecuteScalar(sql);
        }

        public DataTable GetEmployeesMonthBalance(string idEmployees)
        {
            // Balances come back in chronological order, sorted by year and then by month.
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT * FROM EmployeesMonthBalance WHERE deletedAt IS NULL AND idEmployees = '{0}' ORDER BY year, month ", idEmployees);
            DataSet ds = GetFromDB(sql);
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];

            Log.Error("Error getting GetEmployeesTaskManagement");
            return null;
        }

        /// <summary>
        /// Can return more than one row when several live balances share a month and year, since
        /// AddEmployeesMonthBalance does not stop duplicates.
        /// </summary>
        public DataTable GetEmployeesMonthBalanceByMonthAndYear(string idEmployees, int month, int year)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT * FROM EmployeesMonthBalance WHERE deletedAt IS NULL AND idEmployees = '{0}' AND month = '{1}' AND year = '{2}' ORDER BY year, month ", idEmployees, month, year);
            DataSet ds = GetFromDB(sql);
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];

            Log.Error("Error getting GetEmployeesTaskManagement");
            return null;
        }


        /// <summary>
        /// function to get the max level of employee superiors
        /// </summary>
        /// <returns>Returns the max level of employee superior</returns>
        public int GetMaxEmployeeSuperior()
        {
            // MAX over the live hierarchy rows. With no live rows, MAX still gives one row holding
            // NULL.
            string sql = string.Format(@"SELECT MAX(level)

                                        FROM EmployeeSuperior

                                        WHERE deletedAt IS NULL ");

            DataSet dsMaxLevel = GetFromDB(sql);

            // The NULL from an empty table turns into an empty string through ToString, which
            // fails this check and falls through to 0.
            if (dsMaxLevel != null && dsMaxLevel.Tables.Count > 0 && dsMaxLevel.Tables[0].Rows.Count > 0 && !string.IsNullOrEmpty(dsMaxLevel.Tables[0].Rows[0][0].ToString()))
            {
                int level = 0;
                // A value that does not parse as int also ends up as 0, so callers cannot tell
                // that apart from having no levels at all.
                if (int.TryParse(dsMaxLevel.Tables[0].Rows[0][0].ToString(), out level))
                    return level;
            }

            return 0;
        }

        #endregion

        #region "Employees QR Code"

        public DataTable GetEmployeesQRCode(string idEmployees)
        {
            // Returns the live QR code of an employee who is enabled, not deleted and has
            // typeOfApproval 0, 3 or 4. No SET DATEFORMAT is needed because the query holds no
            // date literals.
            string sql = string.Format(@"
            SELECT * 
            FROM EmployeesQRCode eq, Employees e
            WHERE eq.deletedAt IS NULL AND e.deletedAt IS NULL
            AND eq.idEmployees = e.idEmployees
            AND e.enable = 1 AND (e.typeOfApproval = 0 OR e.typeOfApproval = 3 OR e.typeOfApproval = 4) 
            AND e.idEmployees = '{0}' ", idEmployees);

            DataSet ds = GetFromDB(sql);
            // Unlike most reads here, an empty result returns null instead of an empty table, so
            // callers test for null to find "no QR code".
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0];
            }
            else return null;
        }

        public void DeleteEmployeesQRCode(string idEmployee)
        {
            // Soft-deletes every live QR code of the employee. The method returns nothing, so the
            // caller gets no result from it.
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeesQRCode SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' AND deletedAt IS NULL ", idEmployee, Parameters.DateTimeNowToString());
            ExecuteScalar(sql);
        }

        public void AddEmployeesQRCode(string text, byte[] picture, string idEmployee)
        {
            // A null picture or an empty text means "remove the QR code" and goes to the else
            // branch. A null text passes this test, because null != "" is true, and is stored as
            // DBNull below.
            if (picture != null && text != "")
            {
                // Key for the new QR row.
                string idQRCode = System.Guid.NewGuid().ToString();

                // Soft-deletes the old code and inserts the new one in one transaction, so the
                // employee keeps at most one live code. XACT_ABORT ON rolls back both statements
                // if either one fails. {2} and {3} receive the parameter names, not values, so the
                // name and bytes reach the server as parameters.
                string sql = string.Format(@"SET XACT_ABORT ON SET DATEFORMAT ymd BEGIN TRANSACTION UPDATE EmployeesQRCode SET deletedAt = '{4}' WHERE deletedAt IS NULL AND idEmployees = '{1}' INSERT INTO EmployeesQRCode (idEmployeesQRCode, [idEmployees], [imageName], [imageBytes], createdAt) VALUES ('{0}', '{1}', {2}, {3}, '{4}') COMMIT TRANSACTION", idQRCode, idEmployee, "@imageName", "@imageBytes", Parameters.DateTimeNowToString());

                try
                {
                    // The size is set to picture.Length so the whole byte array goes to the server
                    // as varbinary.
                    SqlParameter parImage = new SqlParameter("@imageBytes", SqlDbType.VarBinary, picture.Length);
                    parImage.Value = picture;
                    SqlParameter parName = new SqlParameter("@imageName", SqlDbType.NVarChar);
                    // Turns a null text into DBNull, because a null Value is not sent as SQL NULL.
                    parName.Value = (object)text ?? System.DBNull.Value;
                    using (SqlCommand cmd = new SqlCommand(sql))
                    {

                        cmd.Parameters.Add(parImage);
                        cmd.Parameters.Add(parName);
                        // Runs the whole batch as one command. Any exception is logged together
                        // with the SQL and then swallowed, so the caller gets no sign of failure.
                        ExecuteNonQuery(cmd);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Info(sql);
                    Log.Error("Error add new absences!", ex);
                }
            }
            else
            {
                // Clearing goes through the same soft delete as DeleteEmployeesQRCode.
                DeleteEmployeesQRCode(idEmployee);
            }
        }

        #endregion

        public DataSet GetEmployeeAbsencesToRemove(string idEmployee, System.DateTime startDate, System.DateTime endDate, System.DateTime date, bool isento, bool all, bool approved)
        {
            // start and end mark the search window. st and en widen it to the full calendar day of
            // date, so a date at 14:20 gives st at 00:00:00 and en at 23:59:59.
            System.DateTime start = startDate;
            System.DateTime end = endDate;
            System.DateTime st = new System.DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            System.DateTime en = new System.DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            string strIsento = "";

            // isento adds an OR branch that also picks up absences lying wholly inside that single
            // day, even when they fall outside the start–end window.
            if (isento)
            {
                strIsento = string.Format(" OR (a.startDate >= '{0}' AND a.endDate <= '{1}')", Parameters.DateTimeToString(st, false), Parameters.DateTimeToString(en, false));
            }

            // By default only absences approved both directly and by the superior are kept.
            string strApproved = "AND approved = 1 AND approvedBySuperior = 1 ";
            if (all)
            {
                // all turns off approval filtering and wins over approved.
                strApproved = "";
            }
            else if (!approved)
            {
                // With approved false, only absences with both flags at 0 are kept; partly
                // approved ones, with one flag set, are left out.
                strApproved = "AND approved = 0 AND approvedBySuperior = 0 ";
            }

            // An absence overlaps the window when it lies inside it or when it spans start or end.
            // For a window from the 10th to the 12th, an absence from the 8th to the 11th matches
            // through the third test. Joined reason columns carry colors and counting rules for
            // each row.
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT ea.idEmployee, a.idAbsences, a.startDate, a.endDate, a.numberDays, 
            a.comments, a.reason as idReason , r.name as reasonName, r.description as reasonDescription,a.hours,a.minutes,a.approved, 
            r.backColor, r.textColor, a.approvedBySuperior, r.countAbsenteeism, r.discountFromExpectedHours, r.discountFromPackageHours, r.addToEffectiveHours, r.countToMealAllowance, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.isExported,
            a.updatedAt, r.code as codereason, r.backColorYellowExportGerhup, r.differentColorsWhenMovements, r.backColorWhenMovements, r.textColorWhenMovements, r.alertsWhenMovements, r.abbreviation, r.mandatoryAddJustificationDocument, r.absenceTimeIsAddedToTheEffectiveHoursColumn, r.addAbsencesOnHolidaysIfHaveSchedule, r.countAsDayOff
            FROM EmployeeAbsences as ea, Absences as a, Reasons as r  
            WHERE ea.deletedAt IS NULL AND a.deletedAt IS NULL AND ea.idEmployee = '{0}' AND ea.idAbsences = a.idAbsences 
            AND ((a.startDate >= '{1}' AND a.endDate <= '{2}') OR ('{1}' BETWEEN a.startDate AND a.endDate) OR ('{2}' BETWEEN a.startDate AND a.endDate){5}) AND a.reason = r.idReasons 
            {6}
            ORDER BY a.startDate", idEmployee, Parameters.DateTimeToString(start, false), Parameters.DateTimeToString(end, false), Parameters.DateTimeToString(st, false),
            Parameters.DateTimeToString(en, false), strIsento, strApproved);

            // The whole DataSet is returned, not just the first table, unlike most reads here.
            DataSet ds = GetFromDB(sql);
            if (ds != null && ds.Tables.Count > 0)
                return ds;

            Log.Info(sql);
            Log.Error("Error get employee absences from date.");
            return null;
        }

        /// <summary>
        /// funciton to get datatable of an Employee
        /// </summary>
        /// <param name="idEmployees">the idEmployees</param>
        /// <param name="decrypt">a boolean value to tell if encrypted columns need to be decrypted</param>
        /// <returns>Returns the datatable of Employee</returns>
        public DataTable GetEmployeeFromId(string idEmployees, bool decrypt)
        {
            // Picks one live employee by id with its full column set. decrypt decides whether the
            // row goes through decryptEmployees or comes back as stored.
            string sql = string.Format(@"SET DATEFORMAT ymd SELECT [idEmployees], [enable], [number], [name], [gender], [deficiency], [dateBirth], [idDepartment], [idProfile], [fiscalNumber], [identityTicket], [identityTicketDate], [identityTicketCity], [passportNumber], [passportCountry], [joinDate], [nationality], [address], [postalCode], [companyMobilePhone], [city], [country], [personalHousePhone], [personalMobilePhone], [personalEmail], [companyPhone], [companyEmail], [password], [photo], [emergencyName1], [emergencyPhone1], [emergencyName2], [emergencyPhone2], [bloodType], [enable], [oldEmployee], [notes], [socialSecurity], [idAcademicDegree], [workType], [rhEmployeeNumber],[activeDirName], [dependenceNumber], nib, nib2, nib3, nib4, deviceName, maritalStatus, ignoreHolidays, devicePrivilege, minWeekHours, hoursPackage, vigilantNumber, typeID1, typeID2, initials, removeLunchHour, price, removeLunchHourWithoutMoviments, workCity, publicFunctionJoinDate, professionalSituation, numberProfessionalSituation, ignoreExtraHours, taskManagementDifferentValue, taskManagementIndexType, taskManagementIndexValue, typeOfApproval, differentPackageHoursConfigurations, differentParameters, deviceNumber, exitDate, a1, differentTypeExtraHours, dislocated, measure, measureDescription, humanResourcesArea, humanResourcesAreaDescription, humanResourcesSubarea, humanResourcesSubareaDescription, employeeGroup, employeeGroupDescription, employeeSubgroup, employeeSubgroupDescription, processingArea, processingAreaDescription, position, positionDescription, profession, professionDescription, isPensioner, isDeceased
                                            FROM [Employees] 
                                            WHERE idEmployees = '{0}' AND deletedAt IS NULL", idEmployees);

            // With no match the result is an empty table, not null; null only means the read
            // failed.
            DataSet ds = GetFromDB(sql);

            if (ds != null && ds.Tables.Count > 0)
            {
                if (decrypt)
                {
                    return decryptEmployees(ds.Tables[0]);
                }

                return ds.Tables[0];
            }


            // The id is written into the error message so the failing lookup can be traced in the
            // log.
            Log.Error("Error getting employee from idEmployees(" + idEmployees + ")!");
            return null;
        }

        /// <summary>
        /// funciton to get datatable of an employee sample
        /// </summary>
        /// <param name="idDepartment">the idDepartment</param>
        /// <returns>Returns the datatable of employee</returns>
        public DataTable GetEmployeesDetailsByIdDepartmentSample(string idDepartment, bool decrypt = false)
        {
            // The comma joins act as inner joins. City and Country are each joined twice,
            // unaliased for the identity-ticket city and passport country and as city1/country1
            // for the address. An employee with any of these links, nationality, academic degree
            // or profile missing is left out. Only enabled employees of the given department with
            // typeOfApproval 0, 3 or 4 are returned, and one fixed id is excluded.
            string sql = @"SET DATEFORMAT ymd SELECT emp.idEmployees ,emp.number ,emp.name ,emp.gender ,emp.dateBirth ,dep.name as department ,p.idProfile, p.name as 'profileName' ,nat.name as nationality ,emp.address ,emp.postalCode ,city1.name as city ,country1.name as country ,emp.companyPhone ,emp.companyMobilePhone ,emp.companyEmail ,emp.password ,emp.photo ,emp.enable
FROM Employees as emp ,Department as dep ,City ,Country ,City as city1 ,Country as country1 ,Nationality as nat, AcademicDegree as acaDegree, Profile p 
WHERE p.idProfile = emp.idProfile AND emp.idEmployees <> '2f890c23-f934-4b95-ad6d-8a7cbda52b22' AND emp.idDepartment = dep.idDepartment AND emp.identityTicketCity = city.idCity AND emp.passportCountry = country.idCountry AND emp.nationality = nat.idNationality AND emp.city = city1.idCity AND emp.country = country1.idCountry AND emp.idAcademicDegree = acaDegree.idAcademicDegree AND enable = 'True' AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) AND dep.idDepartment = '" + idDepartment + "' ORDER BY number";
            // The department id is joined into the string and not passed through string.Format.
            DataSet ds = GetFromDB(sql);

            if (ds != null && ds.Tables.Count > 0)
            {
                if (decrypt)
                {
                    return decryptEmployees(ds.Tables[0]);
                }

                return ds.Tables[0];
            }

            // On failure the SQL is logged before the error message, and null is returned.
            Log.Info(sql);

            Log.Error("Error GetEmployeesDetailsByIdEmployees!");
            return null;
        }
        /// <summary>
        /// funciton to get employee from rfid card number
        /// </summary>
        /// <param name="cardNumber">rfid card number</param>
        /// <param name="decrypt">decrypt all results</param>
        /// <returns>employee data table</returns>
        public DataTable GetEmployeeByRfidCardNumber(string cardNumber, bool decrypt)
        {
            // Walks from card number to card row to employee link to employee through scalar
            // subqueries. The card number is escaped before insertion, unlike most ids here. If a
            // '=' subquery matches more than one live row, SQL Server raises an error instead of
            // picking one.
            string sql = string.Format(" SELECT idEmployees, number, password, name, photo, paymentDate, lunchAllowed, lunchEntryAllowed FROM Employees WHERE deletedAt IS NULL AND idEmployees = (SELECT idEmployees FROM EmployeesRfidCards WHERE deletedAt IS NULL AND idRfidCards = (SELECT idRfidCards FROM RfidCards WHERE deletedAt IS NULL AND number = '{0}' )) ", EscapeSqlLiteral(cardNumber));
            DataSet ds = GetFromDB(sql);
            // A null DataSet or one with no tables gives a null table; decrypt is then skipped and
            // null is returned.
            DataTable dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;



                if (decrypt && dt != null)
                    return decryptEmployees(dt);
                else
                    return dt;
        }

        /// <summary>
        /// funciton to update the employee enable data field on the database
        /// </summary>
        /// <param name="idEmployees">identificator</param>
        /// <param name="enable">enable boolean</param>
        /// <returns>Returns 1 if successful or -1 if not</returns>
        public int UpdateEmployeeEnable(string idEmployees, bool enable)
        {
            // The bool is stored as the int from Parameters.BoolToInt. updatedAt is stamped and
            // there is no deletedAt filter, so soft-deleted employees can also be enabled or
            // disabled.
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE [Employees] SET enable = '{1}', updatedAt = '{2}' WHERE idEmployees = '{0}'", idEmployees, Parameters.BoolToInt(enable), Parameters.DateTimeNowToString());

            // Collapses ExecuteScalar's result to 1 or -1, so a call that matched no row still
            // returns 1 as long as the result is not negative.
            if (ExecuteScalar(sql) < 0)
                return -1;
            else
                return 1;
        }

        #region "Employee Plates Methods"

        public string AddPlate(string plate, string idEmployee)
        {
            // New plate key, returned on success.
            string idPlate = System.Guid.NewGuid().ToString();
            // Plates are stored upper-cased and escaped. No createdAt is written, unlike the other
            // inserts here.
            string sql = string.Format(@"INSERT INTO Plates (idPlates, idEmployees, plate) VALUES ('{0}', '{1}', '{2}')", idPlate, EscapeSqlLiteral(idEmployee), EscapeSqlLiteral(plate.ToUpper()));

            if (ExecuteScalar(sql) >= 0)
            {
                return idPlate;
            }
            else
            {
                return "-1";
            }

        }

        /// <summary>
        /// Can move a plate to another employee and rewrite its text, again upper-cased. Returns
        /// the given id on success and "-1" on failure.
        /// </summary>
        public string UpdatePlate(string plate, string idEmployee, string idPlates)
        {
            string sql = string.Format(@"UPDATE Plates SET idEmployees = '{0}', plate = '{1}' WHERE idPlates = '{2}'", EscapeSqlLiteral(idEmployee), EscapeSqlLiteral(plate.ToUpper()), EscapeSqlLiteral(idPlates));

            if (ExecuteScalar(sql) >= 0)
            {
                return idPlates;
            }
            else
            {
                return "-1";
            }

        }

        /// <summary>
        /// Soft-deletes every live plate of one employee; DeletePlateId below removes a single
        /// plate.
        /// </summary>
        public int DeletePlate(string idEmployee)
        {
            string sql = string.Format(@"UPDATE Plates SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}' ", idEmployee, Parameters.DateTimeNowToString());
            return ExecuteScalar(sql);
        }


        /// <summary>
        /// Soft-deletes one plate by its own id.
        /// </summary>
        public int DeletePlateId(string idPlates)
        {
            string sql = string.Format(@"UPDATE Plates SET deletedAt = '{1}'  WHERE deletedAt IS NULL AND idPlates = '{0}' ", idPlates, Parameters.DateTimeNowToString());
            return ExecuteScalar(sql);
        }

        public DataSet GetPlateOfEmployee(string idEmployees)
        {

            // No deletedAt filter, so plates removed by DeletePlate or DeletePlateId are also
            // returned.
            string sql = string.Format("SELECT * FROM Plates WHERE idEmployees = '{0}'", idEmployees);


            DataSet ds = GetFromDB(sql);
            // Only a null DataSet counts as failure; an empty DataSet is returned as is.
            if (ds != null)
                return ds;

            Log.Info(sql);
            Log.Error("Error getting Plate!");
            return null;
        }

        public DataSet GetEmployeePlate(string plate)
        {
            // Matches the stored plate as given or with its hyphens removed, so the input "AB12CD"
            // finds a stored "AB-12-CD". The input itself is neither upper-cased nor stripped of
            // hyphens, and rows with deletedAt set are included too.
            string sql = string.Format("SELECT * FROM Plates WHERE plate = '{0}' OR REPLACE(plate, '-', '')  = '{0}'", EscapeSqlLiteral(plate));


            DataSet ds = GetFromDB(sql);
            // The caller receives the whole DataSet and has to check the first table's rows for a
            // match.
            if (ds != null)
                return ds;

            Log.Info(sql);
            Log.Error("Error getting Plate!");
            return null;
        }

        #endregion

        /// <summary>
        /// funciton to get all Employees details sample
        /// </summary>
        /// <returns>Returns the datatable of employees</returns>
        public DataTable getAllEmployeesDetailsSample(
            string idUser, 
            bool disable,
            bool decrypt = false)
        {
            // Set only when the user's role id equals one fixed value. Admins skip all department
            // and self restrictions.
            bool isAdmin = false;

            // Same joins and exclusions as GetEmployeesDetailsByIdDepartmentSample. The {0}
            // placeholder stays in the string while filters are appended and is filled only at the
            // end, so no appended text may contain braces.
            string sql = @"SET DATEFORMAT ymd SELECT emp.idEmployees ,emp.number ,emp.name ,emp.gender ,emp.dateBirth ,dep.name as department ,p.idProfile, p.name as 'profileName' ,nat.name as nationality ,emp.address ,emp.postalCode ,city1.name as city ,country1.name as country ,emp.companyPhone ,emp.companyMobilePhone ,emp.companyEmail ,emp.password ,emp.photo ,emp.enable
FROM Employees as emp ,Department as dep ,City ,Country ,City as city1 ,Country as country1 ,Nationality as nat, AcademicDegree as acaDegree, Profile p 
WHERE p.idProfile = emp.idProfile AND emp.idEmployees <> '2f890c23-f934-4b95-ad6d-8a7cbda52b22' AND emp.idDepartment = dep.idDepartment AND emp.identityTicketCity = city.idCity AND emp.passportCountry = country.idCountry AND emp.nationality = nat.idNationality AND emp.city = city1.idCity AND emp.country = country1.idCountry AND emp.idAcademicDegree = acaDegree.idAcademicDegree AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) {0} ";

            // Without disable, only enabled employees are listed; disable removes that filter so
            // that disabled ones appear too.
            string strEnable = "AND enable = 'True'";
            if (disable)
            {
                strEnable = "";
            }

            bool isOnlyData = false;
            // The first role row decides both restrictions, so later rows are never read.
            DataSet dsUser = aux.GetUserRoles(idUser);
            if (dsUser.Tables.Count > 0 && dsUser.Tables[0].Rows.Count > 0)
            {
                // A user flagged onlyIsData sees only the employee linked to their own user id.
                if (System.Convert.ToInt32(dsUser.Tables[0].Rows[0]["onlyIsData"]) == 1)
                {
                    isOnlyData = true;
                    sql += " AND emp.idEmployees = '" + aux.getIdEmployee(idUser) + "' ";
                }
                // The role id is lower-cased before the compare, so a stored id differing only in
                // letter case still matches.
                if (dsUser.Tables[0].Rows[0]["idRoles"].ToString().ToLower() == "d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d")
                {
                    isAdmin = true;
                }
            }

            // Users who are neither admin nor self-only get filtered by department permissions.
            if (!isAdmin && !isOnlyData)
            {
                DataSet dsDepartment = aux.getUserDepartments(idUser);

                // A missing departments table is treated as an error: it is logged and null is
                // returned before any query runs.
                if (dsDepartment.Tables.Count > 0)
                {
                    string idEmployeeUser = aux.getIdEmployee(idUser);

                    if (dsDepartment.Tables[0].Rows.Count > 0)
                    {
                        // Department filtering is delegated to
                        // Parameters.AddUserDepartmentsPermissions with the "emp" alias and the
                        // user's own employee id.
                        sql = Parameters.AddUserDepartmentsPermissions(sql, dsDepartment.Tables[0], "emp", idEmployeeUser, true);
                    }
                    else
                    {
                        // A user with no departments sees only themselves and the employees whose
                        // superior they are in the EmployeeSuperior table.
                        sql += string.Format(@" AND (emp.idEmployees = '{0}' OR emp.idEmployees IN (SELECT idEmployees FROM EmployeeSuperior WHERE deletedAt IS NULL AND idEmployeesSuperior = '{0}')) ", idEmployeeUser);
                    }
                }
                else
                {
                    Log.Error("Error finding allowed departments for user: " + idUser + "!");
                    return null;
                }

            }

            // Filling {0} only here lets every filter above be appended first. ORDER BY must come
            // after this, as it closes the statement.
            sql = string.Format(sql, strEnable);
            sql += " ORDER BY number";
            DataSet ds = GetFromDB(sql);

            if (ds != null && ds.Tables.Count > 0)
            {
                // Optional decryption mirrors the other employee reads; the default leaves the
                // columns as stored.
                if (decrypt)
                {
                    return decryptEmployees(ds.Tables[0]);
                }

                return ds.Tables[0];
            }
            // Failure logs the full SQL, including the user-based filters, and then returns null.
            Log.Info(sql);

            Log.Error("Error getting all employees!");
            return null;
        }
    }
}
