/*
 * Reads and writes employee, visitor, group and employee-record rows (skills, contracts, career
 * functions, aptitude exams, activations and scale-service links) by building SQL text with
 * string.Format. String arguments pass through EscapeSql so embedded quotes stay inside their
 * literals, and dates pass through Parameters.DateTimeToString, with SET DATEFORMAT ymd so the
 * server reads them year-month-day. Reads go through GetFromDB and hand back the first table, or
 * the whole DataSet for the mobile queries. Writes go through ExecuteScalar and return 0. Removal
 * is a soft delete that stamps deletedAt, and most reads skip rows where deletedAt is set.
 */
namespace Data
{
    #region Using Directives

    using System;
    using System.Data;
    using static time.track.utils.Shared;

    #endregion

    /// <summary>
    /// Summary description for Employees.
    /// </summary>
    public partial class Employees : MainObject
    {
        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // A null value stays null; string.Format then writes it as an empty string, so a null
            // id becomes the literal ''. Example: it's becomes it''s, which SQL Server reads back
            // as it's.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Gets the Employees in Devices, with idEmployee and idDevice
        /// </summary>
        /// <param name="idEmployee">Employee ID</param>
        /// <param name="idDevice">Device Id</param>
        /// <returns></returns>
        public DataTable GetEmployeesInDevices(string idEmployee, string idDevice)
        {
            // Returns only link rows that match both the employee and the device. Tables[0] is
            // read with no check of the DataSet, unlike the methods in the Employee - Extended
            // region, which log and return null when there is no table.
            return this.GetFromDB(string.Format(
                "SELECT Id_UsersInDevice, Id_Device, Id_Employees " +
                "FROM UsersInDevice WHERE deletedAt IS NULL AND Id_Employees = '{0}' and Id_Device = '{1}'",
                EscapeSql(idEmployee), EscapeSql(idDevice))).Tables[0];
        }

        /// <summary>
        /// Gets the visitors in Devices, with idEmployee and idDevice
        /// </summary>
        /// <param name="idVisitors"></param>
        /// <param name="idDevice"></param>
        /// <returns></returns>
        public DataTable GetVisitorsInDevices(string idVisitors, string idDevice)
        {
            // Joins the link table to Visitors through the WHERE clause. Placeholder {0} takes the
            // device and {1} the visitor, the reverse of the parameter order. Only the link row's
            // deletedAt is tested; the visitor row's is not.
            return this.GetFromDB(string.Format(
                @"SELECT vDev.idVisitorsInDevice ,vDev.idVisitors, vDev.idDevices,v.number as 'visitorNumber', v.name as 'visitorName', vDev.doorsInBio, vDev.privilege, vDev.hasPassword, vDev.hasCard, vDev.hasFingerPrint, vDev.hasFace, vDev.hasPalm, vDev.enable, vDev.number as numberInDevice 
            FROM VisitorsInDevice vDev, Visitors v
            WHERE vDev.deletedAt IS NULL AND vDev.idVisitors = v.idVisitors AND vDev.idDevices = '{0}' AND v.idVisitors = '{1}'",
                EscapeSql(idDevice), EscapeSql(idVisitors))).Tables[0];
        }

        /// <summary>
        /// Finds an employee's active time-zone schedules on one device whose start-to-end window
        /// covers the given date.
        /// </summary>
        public DataTable GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(string idEmployee, DateTime date, string idDevices)
        {
            // {1} appears twice, so one date literal is compared with both bounds. The range is
            // inclusive at each end: a schedule whose startDate or endDate equals the date
            // matches.
            string script = @"SET DATEFORMAT ymd SELECT * FROM  TimeZonesEmployeesSchedules WHERE deletedAt IS NULL AND idEmployees = '{0}' AND startDate <= '{1}' AND endDate >= '{1}' AND idDevices = '{2}' ";

            // Every date in this file is converted with DateTimeToString(…, false), so the literal
            // follows the same layout everywhere.
            string comm = string.Format(script, EscapeSql(idEmployee), Parameters.DateTimeToString(date, false), EscapeSql(idDevices));
            return this.GetFromDB(comm).Tables[0];
        }


        /// <summary>
        /// Lists the active groups an employee belongs to. A membership row is dropped if either it
        /// or its group is soft-deleted. idEmployees is not qualified and is matched against the
        /// single column of that name in the join.
        /// </summary>
        public DataTable GetAllGroupsFromOneEmployee(string idEmployee)
        {
            string script = @" SET DATEFORMAT ymd 
            SELECT gE.idGroupsEmployees, gE.idGroups, gE.idEmployees, g.name as 'groupName', g.code, g.description,g.enable 
            FROM GroupsEmployees gE , Groups g 
            WHERE g.idGroups = gE.idGroups AND idEmployees = '{0}' AND g.deletedAt IS NULL AND gE.deletedAt IS NULL";

            string comm = string.Format(script, EscapeSql(idEmployee));

            return this.GetFromDB(comm).Tables[0];
        }

        /// <summary>
        /// Lists the active groups a visitor belongs to, with the group's code, name, description
        /// and enable flag.
        /// </summary>
        public DataTable GetAllGroupsFromOneVisitor(string idVisitors)
        {
            // The escaped visitor id is joined straight into the text instead of going through a
            // {0} placeholder.
            string script = @" SELECT gV.idGroupsVisitors, gV.idGroups, gV.idVisitors, g.code, g.name, g.description,g.enable FROM GroupsVisitors gV, Groups g WHERE gV.deletedAt IS NULL AND g.deletedAt IS NULL AND gV.idGroups = g.idGroups AND [idVisitors] = '" + EscapeSql(idVisitors) + "' ";

            string comm = string.Format(script, idVisitors);

            return this.GetFromDB(comm).Tables[0];
        }

        /// <summary>
        /// Same inclusive date-window query as the employee version, but on
        /// TimeZonesVisitorsSchedules, and the parameters come in a different order: visitor,
        /// device, then date.
        /// </summary>
        public DataTable GetTimeZonesVisitorsSchedulesDate(string idVisitors, string idDevices, DateTime date)
        {
            string script = @"SET DATEFORMAT ymd SELECT * FROM TimeZonesVisitorsSchedules WHERE deletedAt IS NULL AND idVisitors = '{0}' AND startDate <= '{1}' AND endDate >= '{1}' AND idDevices = '{2}' ";

            string comm = string.Format(script, EscapeSql(idVisitors), Parameters.DateTimeToString(date, false), EscapeSql(idDevices));
            return this.GetFromDB(comm).Tables[0];
        }

        /// <summary>
        /// Filters on the group id and the device only; no employee id takes part, so callers pass
        /// a group id as the first argument.
        /// </summary>
        public DataTable GetTimeZonesGroupSchedulesFromEmployeeAndDeviceAndDate(string idGroups, DateTime date, string idDevices)
        {
            // Same inclusive window as the employee and visitor queries: startDate <= date and
            // endDate >= date.
            string script = @"SET DATEFORMAT ymd SELECT * FROM  TimeZonesGroupsSchedules WHERE deletedAt IS NULL AND idGroups = '{0}' AND startDate <= '{1}' AND endDate >= '{1}' AND idDevices = '{2}' ";

            string comm = string.Format(script, EscapeSql(idGroups), Parameters.DateTimeToString(date, false), EscapeSql(idDevices));
            return this.GetFromDB(comm).Tables[0];
        }

        /// <summary>
        /// Returns all active schedules of a group across every device and date, with no window
        /// test.
        /// </summary>
        public DataTable GetTimeZonesGroups(string idGroups)
        {
            string script = @"SET DATEFORMAT ymd SELECT * FROM  TimeZonesGroupsSchedules WHERE deletedAt IS NULL AND idGroups = '{0}' ";
            string comm = string.Format(script, EscapeSql(idGroups));

            return this.GetFromDB(comm).Tables[0];
        }

        /// <summary>
        /// Visitor counterpart of GetTimeZonesGroups: all active schedules of the visitor on any
        /// device.
        /// </summary>
        public DataTable GetTimeZonesVisitors(string idVisitors)
        {
            string script = @"SET DATEFORMAT ymd SELECT * FROM  TimeZonesVisitorsSchedules WHERE deletedAt IS NULL AND idVisitors = '{0}' ";
            string comm = string.Format(script, EscapeSql(idVisitors));

            return this.GetFromDB(comm).Tables[0];
        }

        #region Employee - Extended

        /// <summary>
        /// Active skills sorted by name. A query with no matching rows still returns an empty
        /// table, not null.
        /// </summary>
        public DataTable getAllSkills()
        {
            string sqlComm = "SELECT idSkill, name " +
                "FROM Skill WHERE deletedAt IS NULL ORDER BY name ";

            DataSet userSet = this.GetFromDB(sqlComm);

            // Null is returned only when GetFromDB yields no DataSet or a DataSet with no tables;
            // the SQL text is then logged at Info, followed by the error.
            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get Skills");

            return null;
        }


        /// <summary>
        /// Returns a table, not a row: zero rows if the id is unknown or soft-deleted, so callers
        /// must check Rows.Count.
        /// </summary>
        public DataTable getSkillById(string idSkill)
        {
            string sqlComm = string.Format("SELECT idSkill, name " +
                      "FROM Skill WHERE deletedAt IS NULL AND idSkill = '{0}' ", EscapeSql(idSkill));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get Skills");

            return null;
        }

        /// <summary>
        /// The inner join drops any link whose skill id has no Skill row. Skill.deletedAt is not
        /// tested, so a soft-deleted skill still shows by name on existing links. Rows are ordered
        /// by dateEnd, earliest first.
        /// </summary>
        public DataTable GetEmployeeSkills(string idEmployee)
        {
            string sqlComm = string.Format("SELECT     ES.idEmployeeSkill, ES.idEmployee, ES.idSkill, ES.dateEnd, Skill.name" +
                                            @"
                                            FROM EmployeeSkill as ES INNER JOIN
                                                        Skill ON ES.idSkill = Skill.idSkill
                                            WHERE ES.deletedAt IS NULL AND (ES.idEmployee = '{0}') ORDER BY ES.dateEnd", EscapeSql(idEmployee));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            // The unescaped employee id goes into the log message as given.
            Log.Error("Error get Employee Skill (" + idEmployee + ")!");

            return null;
        }

        /// <summary>
        /// The link table here names its employee column idEmployees (plural) and its skill column
        /// idOperationalRequirements, unlike EmployeeSkill. Ordering is by dateEnd, as for ordinary
        /// skills.
        /// </summary>
        public DataTable GetEmployeeOperationalSkills(string idEmployee)
        {
            string sqlComm = string.Format("SELECT     ES.idEmployeeOperationalSkill, ES.idEmployees, ES.idOperationalRequirements, ES.dateEnd, OperationalRequirements.name" +
                                            @"
                                            FROM EmployeeOperationalSkill as ES INNER JOIN
                                                        OperationalRequirements ON ES.idOperationalRequirements = OperationalRequirements.idOperationalRequirements
                                            WHERE ES.deletedAt IS NULL AND (ES.idEmployees = '{0}') ORDER BY ES.dateEnd ", EscapeSql(idEmployee));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get Employee Skill (" + idEmployee + ")!");

            return null;
        }


        /// <summary>
        /// No ORDER BY, so the row order is whatever the server returns.
        /// </summary>
        public DataTable getAllContracts()
        {
            string sqlComm = "SELECT idContract, name " +
                "FROM Contracts WHERE deletedAt IS NULL ";

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get Contracts");

            return null;
        }

        /// <summary>
        /// Returns zero rows for an unknown or soft-deleted contract id; null only when no table
        /// comes back.
        /// </summary>
        public DataTable getContractById(string idContract)
        {
            string sqlComm = string.Format("SELECT idContract, name " +
                    "FROM Contracts WHERE deletedAt IS NULL AND idContract = '{0}' ", EscapeSql(idContract));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get Contracts");

            return null;
        }

        /// <summary>
        /// Joins each contract link to its contract name and orders by startDate, earliest first;
        /// Contracts.deletedAt is not tested.
        /// </summary>
        public DataTable GetEmployeeContracts(string idEmployee)
        {
            string sqlComm = string.Format(@"SELECT      EmployeeContract.idEmployeeContract, EmployeeContract.idContract, EmployeeContract.idEmployee, EmployeeContract.startDate, 
                                                        EmployeeContract.endDate, Contracts.name
                                            FROM EmployeeContract INNER JOIN
                                                            Contracts ON EmployeeContract.idContract = Contracts.idContract
                                            WHERE EmployeeContract.deletedAt IS NULL AND (EmployeeContract.idEmployee = '{0}') ORDER BY EmployeeContract.startDate", EscapeSql(idEmployee));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get Employee Contracts (" + idEmployee + ")!");

            return null;
        }

        /// <summary>
        /// Soft delete that stamps deletedAt with the current time. Because of the deletedAt IS
        /// NULL test, deleting an already deleted row changes nothing and its first timestamp
        /// stays.
        /// </summary>
        public int DelEmployeeSkill(string selectedIdEmpSkill)
        {
            int retVal = 0;

            // {1} (the timestamp) appears before {0} (the id) in the text; the argument order is
            // id, then timestamp.
            string comm = string.Format("UPDATE EmployeeSkill SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeeSkill='{0}'", EscapeSql(selectedIdEmpSkill), Parameters.DateTimeNowToString());

            // The scalar result is not read, so the method returns 0 whatever the statement
            // affects, including zero rows for an unknown id.
            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Same soft-delete pattern as DelEmployeeSkill, on EmployeeOperationalSkill; returns 0 in
        /// every case.
        /// </summary>
        public int DelEmployeeOperationalSkill(string selectedIdEmpSkill)
        {
            int retVal = 0;
            string comm = string.Format("UPDATE EmployeeOperationalSkill SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeeOperationalSkill= '{0}'", EscapeSql(selectedIdEmpSkill), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Soft-deletes one contract link; a second call on the same id leaves the first deletedAt
        /// in place.
        /// </summary>
        public int DelEmployeeContracts(string selectedIdEmpContracts)
        {
            int retVal = 0;

            string comm = string.Format("UPDATE EmployeeContract SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeeContract= '{0}'", EscapeSql(selectedIdEmpContracts), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// The new row's key is a fresh GUID string that is never returned, so a caller must
        /// re-read GetEmployeeSkills to find it. Nothing checks for an existing active link, so
        /// adding the same skill twice gives two active rows.
        /// </summary>
        public int addEmployeeSkill(string idEmployee, string idSkill, DateTime dateTime)
        {
            int retVal = 0;

            var id = Guid.NewGuid().ToString();

            // Lower-case set dateformat ymd has the same effect as the upper-case form; SQL
            // keywords are not case-sensitive.
            string comm = string.Format(@"set dateformat ymd
                                            INSERT INTO [EmployeeSkill] (idEmployeeSkill, [idEmployee],[idSkill] ,[dateEnd], createdAt)
                                            VALUES ('{0}','{1}','{2}', '{3}', '{4}')", id, EscapeSql(idEmployee), EscapeSql(idSkill), Parameters.DateTimeToString(dateTime, false), Parameters.DateTimeNowToString());


            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// The idSkill argument is stored in idOperationalRequirements, and the employee goes into
        /// idEmployees.
        /// </summary>
        public int addEmployeeOperationalSkill(string idEmployee, string idSkill, DateTime dateTime)
        {
            int retVal = 0;

            var id = Guid.NewGuid().ToString();

            string comm = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeeOperationalSkill] (idEmployeeOperationalSkill, [idEmployees],[idOperationalRequirements] ,[dateEnd], createdAt)
                VALUES ('{0}', '{1}','{2}','{3}', '{4}')", id, EscapeSql(idEmployee), EscapeSql(idSkill), Parameters.DateTimeToString(dateTime, false), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// The parameters come as employee then contract, but the columns list contract first; the
        /// argument order after the format string follows the columns, so {1} is the contract and
        /// {2} the employee.
        /// </summary>
        public int addEmployeeContracts(string idEmployee, string idContract, DateTime dateInit, DateTime dateEnd)
        {
            int retVal = 0;

            var id = Guid.NewGuid().ToString();

            string comm = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeeContract] (idEmployeeContract, [idContract],[idEmployee],[startDate],[endDate], createdAt)
                    VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')", id, EscapeSql(idContract), EscapeSql(idEmployee), Parameters.DateTimeToString(dateInit, false), Parameters.DateTimeToString(dateEnd, false), Parameters.DateTimeNowToString());


            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// The WHERE clause tests only the key, not deletedAt, so a soft-deleted contract link can
        /// still be rewritten. {4} is the link id and {5} the updatedAt stamp, placed after the
        /// four SET values.
        /// </summary>
        public int updateEmployeeContracts(string selectedIdEmpContra, string idEmployee, string idContr, DateTime dateTimeStart, DateTime dateTimeEnd)
        {
            int retVal = 0;

            string comm = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeeContract]
                                               SET [idContract] = '{0}'
                                                  ,[idEmployee] = '{1}'
                                                  ,[startDate] = '{2}'
                                                  ,[endDate] = '{3}', updatedAt = '{5}'
                                             WHERE idEmployeeContract='{4}'", EscapeSql(idContr), EscapeSql(idEmployee), Parameters.DateTimeToString(dateTimeStart, false), Parameters.DateTimeToString(dateTimeEnd, false), EscapeSql(selectedIdEmpContra), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Rewrites employee, skill and dateEnd of one link and stamps updatedAt; {3} is the link
        /// id and {4} the timestamp.
        /// </summary>
        public int updateEmployeeSkills(string selectedIdEmpSkill, string idEmployee, string idSkill, DateTime dateTime)
        {
            int retVal = 0;

            string comm = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeeSkill]
                                               SET [idEmployee] = '{0}'
                                                  ,[idSkill] = '{1}'
                                                  ,[dateEnd] = '{2}', updatedAt = '{4}'
                                             WHERE idEmployeeSkill='{3}'", EscapeSql(idEmployee), EscapeSql(idSkill), Parameters.DateTimeToString(dateTime, false), EscapeSql(selectedIdEmpSkill), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Same shape as updateEmployeeSkills, but writes the plural idEmployees and
        /// idOperationalRequirements columns.
        /// </summary>
        public int updateEmployeeOperationalSkills(string selectedIdEmpSkill, string idEmployee, string idSkill, DateTime dateTime)
        {
            int retVal = 0;

            string comm = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeeOperationalSkill]
                                               SET [idEmployees] = '{0}'
                                                  ,[idOperationalRequirements] = '{1}'
                                                  ,[dateEnd] = '{2}', updatedAt = '{4}'
                                             WHERE idEmployeeOperationalSkill= '{3}'", EscapeSql(idEmployee), EscapeSql(idSkill), Parameters.DateTimeToString(dateTime, false), EscapeSql(selectedIdEmpSkill), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// All active career functions, in no set order; null only when no table comes back.
        /// </summary>
        public DataTable getAllCareerFunctions()
        {
            string sqlComm = "SELECT idCareerFunction, name " +
                "FROM CareerFunction WHERE deletedAt IS NULL ";

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get CareerFunctions");

            return null;
        }

        public DataTable getCareerFunctionsById(string idCareerFunction)
        {
            string sqlComm = string.Format("SELECT idCareerFunction, name " +
                    "FROM CareerFunction WHERE deletedAt IS NULL AND idCareerFunction = '{0}' ", EscapeSql(idCareerFunction));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get CareerFunctions");

            return null;
        }

        /// <summary>
        /// Exact equality on name, so a differently cased or spaced name may not match, depending
        /// on the column's collation. Several active rows with the same name all come back.
        /// </summary>
        public DataTable getCareerFunctionsByName(string name)
        {
            string sqlComm = string.Format("SELECT idCareerFunction, name " +
                    "FROM CareerFunction WHERE deletedAt IS NULL AND name = '{0}' ", EscapeSql(name));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get CareerFunctions");

            return null;
        }

        /// <summary>
        /// Career-function history of one employee, earliest startDate first, with the function
        /// name from the join.
        /// </summary>
        public DataTable GetEmployeeCareerFunction(string idEmployee)
        {
            string sqlComm = string.Format(@"SELECT     ecf.idEmployeeCareerFunction, ecf.idEmployee, ecf.idCareerFunction, ecf.startDate, ecf.endDate, CareerFunction.name
                                            FROM EmployeeCareerFunction AS ecf INNER JOIN
                                                       CareerFunction ON ecf.idCareerFunction = CareerFunction.idCareerFunction
                                            WHERE ecf.deletedAt IS NULL AND (ecf.idEmployee = '{0}') ORDER BY ecf.startDate", EscapeSql(idEmployee));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get GetEmployeeCareerFunction");

            return null;
        }

        /// <summary>
        /// Soft-deletes one career-function link; already deleted rows are left as they are.
        /// </summary>
        public int DelEmployeeCareerFunction(string selectedIdEmpFunc)
        {
            int retVal = 0;

            string comm = string.Format("UPDATE EmployeeCareerFunction SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployeeCareerFunction= '{0}'", EscapeSql(selectedIdEmpFunc), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Rewrites all four fields of one link with no deletedAt test; {4} is the link id and {5}
        /// the updatedAt stamp.
        /// </summary>
        public int updateEmployeeCareerFunction(string selectedIdEmpFunc, string idEmployee, string idCarrF, DateTime dateTimeStart, DateTime dateTimeEnd)
        {
            int retVal = 0;

            string comm = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [EmployeeCareerFunction]
                                               SET [idEmployee] = '{0}'
                                                  ,[idCareerFunction] = '{1}'
                                                  ,[startDate] = '{2}'
                                                  ,[endDate] = '{3}', updatedAt = '{5}'
                                             WHERE idEmployeeCareerFunction= '{4}'", EscapeSql(idEmployee), EscapeSql(idCarrF), Parameters.DateTimeToString(dateTimeStart, false), Parameters.DateTimeToString(dateTimeEnd, false), EscapeSql(selectedIdEmpFunc), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Inserts a new active link with a fresh GUID key and createdAt set to now; the key is not
        /// handed back.
        /// </summary>
        public int addEmployeeCareerFunction(string idEmployee, string idCarrF, DateTime dateInit, DateTime dateEnd)
        {
            int retVal = 0;

            var id = Guid.NewGuid().ToString();

            string comm = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeeCareerFunction] (idEmployeeCareerFunction, [idEmployee],[idCareerFunction],[startDate],[endDate], createdAt)
                    VALUES ('{0}', '{1}','{2}','{3}','{4}', '{5}')", id, EscapeSql(idEmployee), EscapeSql(idCarrF), Parameters.DateTimeToString(dateInit, false), Parameters.DateTimeToString(dateEnd, false), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// All active aptitude exam types, unordered.
        /// </summary>
        public DataTable getAllAptitudeExams()
        {
            string sqlComm = "SELECT idAptitudeExams, name " +
                "FROM AptitudeExams WHERE deletedAt IS NULL ";

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get getAllAptitudeExams");

            return null;
        }


        /// <summary>
        /// Zero rows mean the exam id is unknown or soft-deleted.
        /// </summary>
        public DataTable getAptitudeExamsById(string idAptitudeExams)
        {
            string sqlComm = string.Format("SELECT idAptitudeExams, name " +
                    "FROM AptitudeExams WHERE deletedAt IS NULL AND idAptitudeExams = '{0}' ", EscapeSql(idAptitudeExams));

            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get getAllAptitudeExams");

            return null;
        }



        /// <summary>
        /// The join pairs AptitudeExamsEmployee.idAptitudeExam (singular) with
        /// AptitudeExams.idAptitudeExams (plural). Rows are ordered by exameDate, earliest first.
        /// </summary>
        public DataTable getAllAptitudeExamsEmployee(string idEmployee)
        {
            string sqlComm = @"SELECT    AptitudeExamsEmployee.idAptitudeExamsEmployee, AptitudeExamsEmployee.idAptitudeExam, AptitudeExamsEmployee.idEmployee, 
                                        AptitudeExamsEmployee.expirationDate, AptitudeExams.name, AptitudeExamsEmployee.exameDate, AptitudeExamsEmployee.description
                              FROM AptitudeExamsEmployee INNER JOIN
                                        AptitudeExams ON AptitudeExamsEmployee.idAptitudeExam = AptitudeExams.idAptitudeExams
                              WHERE AptitudeExamsEmployee.deletedAt IS NULL AND AptitudeExamsEmployee.idEmployee= '{0}' ORDER BY AptitudeExamsEmployee.exameDate";
            // Formatting happens after the literal is built, so the logged sqlComm is the final
            // text with the id filled in.
            sqlComm = string.Format(sqlComm, EscapeSql(idEmployee));
            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get getAllAptitudeExamsEmployee");

            return null;
        }

        /// <summary>
        /// Soft-deletes one exam record of an employee; returns 0 in every case.
        /// </summary>
        public int DelEmployeeAptitudeExam(string selectedIdAptitudeExamsEmployee)
        {
            int retVal = 0;

            string comm = string.Format("UPDATE AptitudeExamsEmployee SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idAptitudeExamsEmployee= '{0}'", EscapeSql(selectedIdAptitudeExamsEmployee), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// dateTime is stored as expirationDate and exameDate as the exam date. The free-text
        /// description is escaped like the ids, and a null description is stored as an empty
        /// string.
        /// </summary>
        public int addEmployeeAptitudeExams(string idEmployee, string idExam, DateTime dateTime, DateTime exameDate, string description)
        {
            int retVal = 0;

            var id = Guid.NewGuid().ToString();


            string comm = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [AptitudeExamsEmployee] (idAptitudeExamsEmployee, [idAptitudeExam],[idEmployee],[expirationDate], [exameDate], [description], createdAt)
                        VALUES('{0}', '{1}','{2}','{3}','{4}','{5}', '{6}')", id, EscapeSql(idExam), EscapeSql(idEmployee), Parameters.DateTimeToString(dateTime, false), Parameters.DateTimeToString(exameDate, false), EscapeSql(description), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// The placeholders are out of order: {3} is the record id in the WHERE clause, {4} the
        /// exam date and {5} the description. Keep the argument list in step with those numbers
        /// when editing. The WHERE clause does not test deletedAt.
        /// </summary>
        public int updateEmployeeExams(string selectedIdEmpExam, string idEmployee, string idExams, DateTime dateTime, DateTime exameDate, string description)
        {
            int retVal = 0;

            string comm = string.Format(@"SET DATEFORMAT ymd
                                            UPDATE [AptitudeExamsEmployee]
                                               SET [idAptitudeExam] = '{0}'
                                                  ,[idEmployee] = '{1}'
                                                  ,[expirationDate] = '{2}'
                                                  ,[exameDate] = '{4}'
                                                  ,[description] = '{5}', updatedAt = '{6}'
                                             WHERE idAptitudeExamsEmployee= '{3}'", EscapeSql(idExams), EscapeSql(idEmployee), Parameters.DateTimeToString(dateTime, false), EscapeSql(selectedIdEmpExam), Parameters.DateTimeToString(exameDate, false), EscapeSql(description), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Activation history of one employee, newest data value first, with state returned as the
        /// stored text.
        /// </summary>
        public DataTable getAllActivationsEmploy(string idEmployee)
        {
            string sqlComm = @"SELECT    idActivation, state, data, idEmployee
                              FROM EmployeeActivation
                              WHERE deletedAt IS NULL AND idEmployee= '{0}'
                              ORDER BY data DESC";
            sqlComm = string.Format(sqlComm, EscapeSql(idEmployee));
            DataSet userSet = this.GetFromDB(sqlComm);

            if (userSet != null)
            {
                if (userSet.Tables.Count > 0)
                {
                    return userSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get getAllActivationsEmploy");

            return null;
        }

        /// <summary>
        /// Soft-deletes one activation row by idActivation.
        /// </summary>
        public int DelEmployeeActivation(string selectedIdActiv)
        {
            int retVal = 0;

            string comm = string.Format("UPDATE EmployeeActivation SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idActivation= '{0}'", EscapeSql(selectedIdActiv), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// activ is stored in state and startDate in the data column. Each call adds a row rather
        /// than replacing the last one.
        /// </summary>
        public int addEmployeeActivation(string idEmployee, string activ, DateTime startDate)
        {
            int retVal = 0;
            var id = Guid.NewGuid().ToString();

            string comm = string.Format(@"SET DATEFORMAT ymd
                INSERT INTO [EmployeeActivation] (idActivation, [state],[data],[idEmployee], createdAt)
                        VALUES('{0}','{1}', '{2}', '{3}', '{4}')", id, EscapeSql(activ), Parameters.DateTimeToString(startDate, false), EscapeSql(idEmployee), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Active skills required by one scale service, named through the Skill join.
        /// </summary>
        public DataTable GetScaleServiceSkills(string idScaleServices)
        {
            string script = @"SELECT     sss.idScalesServicesSkills, sss.idSkill, sss.id_ScalesServices, Skill.name
                              FROM ScalesServicesSkills as sss INNER JOIN
                                           Skill ON sss.idSkill = Skill.idSkill
                              WHERE sss.deletedAt IS NULL AND sss.id_ScalesServices= '{0}'";

            string sqlComm = string.Format(script, EscapeSql(idScaleServices));
            DataSet dSet = this.GetFromDB(sqlComm);

            if (dSet != null)
            {
                if (dSet.Tables.Count > 0)
                {
                    return dSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get GetScaleServiceSkills");

            return null;
        }

        /// <summary>
        /// Soft-deletes every active skill link of the scale service in one statement; zero links
        /// is not an error.
        /// </summary>
        public int DelAllScaleServiceSkills(string idScaleServices)
        {
            int retVal = 0;

            string comm = string.Format("UPDATE ScalesServicesSkills SET deletedAt = '{1}' WHERE deletedAt IS NULL AND id_ScalesServices= '{0}'", EscapeSql(idScaleServices), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Adds one skill link with a new GUID key. Nothing checks for an existing active link with
        /// the same skill.
        /// </summary>
        public int AddScaleServiceSkills(string idScaleServices, string skill)
        {
            int retVal = 0;
            var id = Guid.NewGuid().ToString();

            string comm = string.Format(@"INSERT INTO [ScalesServicesSkills] (idScalesServicesSkills, [idSkill],[id_ScalesServices], createdAt)
                                            VALUES('{0}', '{1}', '{2}', '{3}')", id, EscapeSql(skill), EscapeSql(idScaleServices), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// s.name is selected twice, once aliased scheduleName and once as name, so callers can
        /// read either column. The day and holiday flags, headcount and compensation hours come
        /// from the link row; the hour windows and limits come from Schedules.
        /// </summary>
        public DataTable GetScaleServiceSchedules(string idScaleServices)
        {
            string script = @"SELECT     sss.id_ScalesServices, sss.idSchedules, sss.seg, sss.ter, sss.qua, sss.qui, sss.sex, sss.sab, sss.dom, sss.fer, sss.vFer, sss.aFer, sss.numberOfEmpl, 
                                         s.name AS scheduleName, sss.idScalesServicesSchedules, s.name, s.minWorkHours, s.entryHour, s.exitHour, s.startEntryHour, s.stopEntryHour, s.startExitHour, 
                                         s.stopExitHour, s.isento, s.scaleSchedule, s.color, s.minEmpQuant, s.maxEmpQuant, sss.numberOfHoursCompensation
                              FROM ScalesServicesSchedules AS sss INNER JOIN Schedules AS s ON sss.idSchedules = s.idSchedules
                              WHERE sss.deletedAt IS NULL AND sss.id_ScalesServices= '{0}'";

            string sqlComm = string.Format(script, EscapeSql(idScaleServices));

            DataSet dSet = this.GetFromDB(sqlComm);

            if (dSet != null)
            {
                if (dSet.Tables.Count > 0)
                {
                    return dSet.Tables[0];
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error get GetScaleServiceSchedules");

            return null;
        }

        /// <summary>
        /// Soft-deletes every active schedule link of the scale service at once.
        /// </summary>
        public int DelAllScaleServiceSchedules(string idScaleServices)
        {
            int retVal = 0;

            string comm = string.Format("UPDATE ScalesServicesSchedules SET deletedAt = '{1}' WHERE deletedAt IS NULL AND id_ScalesServices= '{0}'", EscapeSql(idScaleServices), Parameters.DateTimeNowToString());

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// The argument list passes fer before vFer, matching the column order, although the
        /// parameters declare vFer first. Swapping those two arguments would store each flag in the
        /// other's column.
        /// </summary>
        public int AddScaleServiceSchedules(string idScaleServices, string idSchedules, bool seg, bool ter, bool qua, bool qui, bool sex, bool sab, bool dom, bool vFer, bool fer, bool aFer, int numberOfEmpl, int numberOfHoursCompensation)
        {
            int retVal = 0;
            var id = Guid.NewGuid().ToString();

            // Each bool is formatted as True or False inside quotes, which SQL Server converts to
            // a bit value. The integers are quoted too and converted by the server.
            string comm = string.Format(@"INSERT INTO [ScalesServicesSchedules] (idScalesServicesSchedules, [id_ScalesServices],[idSchedules],[seg],[ter],[qua],[qui],[sex],[sab],[dom],[fer],[vFer],[aFer],[numberOfEmpl], createdAt, numberOfHoursCompensation) VALUES('{0}', '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}','{13}', '{14}', '{15}')", id, EscapeSql(idScaleServices), EscapeSql(idSchedules), seg, ter, qua, qui, sex, sab, dom, fer, vFer, aFer, numberOfEmpl, Parameters.DateTimeNowToString(), numberOfHoursCompensation);

            this.ExecuteScalar(comm, false, false);

            return retVal;
        }

        /// <summary>
        /// Builds a single-id filter through the same append-then-trim steps as the DataTable
        /// overload. Unlike that overload, this query also returns photo, has no enable or
        /// typeOfApproval filter, and has no deletedAt test.
        /// </summary>
        public DataSet getAllEmployeesDetailsToMobile(string idUsers)
        {
            string sqlComm = "SET DATEFORMAT ymd SELECT idEmployees, number, name,  gender, idDepartment, enable, oldEmployee, personalMobilePhone, address, personalEmail, postalCode, idProfile, deviceNumber, photo FROM Employees WHERE ";

            sqlComm += "idEmployees = '" + EscapeSql(idUsers) + "' OR ";
            // Removing the last three characters drops the trailing OR and its space, leaving
            // "idEmployees = 'x' " before ORDER BY.
            sqlComm = sqlComm.Substring(0, sqlComm.Length - 3);

            sqlComm += " ORDER BY number ";

            // The whole DataSet is returned rather than its first table.
            DataSet dSet = this.GetFromDB(sqlComm);

            if (dSet != null)
            {
                if (dSet.Tables.Count > 0)
                {
                    return dSet;
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error getting getAllEmployeesDetailsToMobile!");

            return null;
        }

        public DataSet getAllEmployeesDetailsToMobile(DataTable idUsers)
        {
            // Only enabled employees with typeOfApproval 0, 3 or 4 are returned; photo is not
            // selected here.
            string sqlComm = "SET DATEFORMAT ymd SELECT idEmployees, number, name,  gender, idDepartment, enable, oldEmployee, personalMobilePhone, address, personalEmail, postalCode, idProfile, deviceNumber FROM Employees WHERE enable = 'True' AND (typeOfApproval = 0 OR typeOfApproval = 3 OR typeOfApproval = 4) ";
            // With no rows in idUsers the AND clause is never added, so the query returns every
            // enabled employee that passes the approval filter.
            if (idUsers.Rows.Count > 0)
            {
                sqlComm += "AND (";
            }

            // Only the first column of each row is read as the id. Convert.ToString turns a DBNull
            // cell into an empty string, which matches no real id.
            for (int i = 0; i < idUsers.Rows.Count; i++)
            {
                sqlComm += "idEmployees = '" + EscapeSql(Convert.ToString(idUsers.Rows[i][0])) + "' OR ";
            }

            // For two ids a and b the text ends in 'b' OR before trimming; cutting three
            // characters and adding the bracket gives AND (idEmployees = 'a' OR idEmployees = 'b'
            // ).
            if (idUsers.Rows.Count > 0)
                sqlComm = sqlComm.Substring(0, sqlComm.Length - 3);

            if (idUsers.Rows.Count > 0)
            {
                sqlComm += ")";
            }

            sqlComm += " ORDER BY number ";

            // As in the string overload, the caller receives the DataSet and must read Tables[0]
            // itself.
            DataSet dSet = this.GetFromDB(sqlComm);

            if (dSet != null)
            {
                if (dSet.Tables.Count > 0)
                {
                    return dSet;
                }
            }

            Log.Info(sqlComm);
            Log.Error("Error getting getAllEmployeesDetailsToMobile!");

            return null;
        }

        #endregion



    }

}
