/*
 * Reads and writes scale services and their links to employees, schedules, rules and operational
 * requirements by building SQL text and passing it to GetFromDB or ExecuteScalar. Most queries
 * start with SET DATEFORMAT ymd so that SQL Server reads the date strings from Parameters in
 * year-month-day order. String arguments pass through SqlText, or SqlListItem for IN lists, before
 * they are placed in the text. Readers return a DataSet, or its first table, when the database
 * returns at least one table; otherwise they log the query and return null. Removals only stamp
 * deletedAt and readers filter on deletedAt IS NULL, so replace-style methods must soft-delete the
 * live links before inserting the new set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using static time.track.utils.Shared;

namespace Data
{
    /// <summary>
    /// Each instance is bound to one connection string through its constructor and holds no other
    /// state, so every method call is a separate round trip to the database.
    /// </summary>
    public class scalesServices : MainObject
    {
        /// <summary>
        /// Passes the connection string to SetConnection before any query method can run on this
        /// instance.
        /// </summary>
        public scalesServices(string conn)
        {
            SetConnection(conn);
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling each apostrophe, so O'Neil
        /// becomes O''Neil, which the server reads back as O'Neil. A null value stays null, and
        /// string.Format renders null as empty text, so the literal becomes ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Turns one list element into a quoted literal for an IN (...) list. The value is trimmed,
        /// one pair of surrounding apostrophes is removed if present, and the rest is escaped and
        /// wrapped again. So abc with or without quotes yields 'abc', o'k yields 'o''k', and null
        /// yields ''. The length test stops a lone apostrophe from counting as both the opening and
        /// the closing quote.
        /// </summary>
        private static string SqlListItem(object value)
        {
            string text = value == null ? string.Empty : value.ToString().Trim();
            if (text.Length >= 2 && text.StartsWith("'") && text.EndsWith("'"))
            {
                text = text.Substring(1, text.Length - 2);
            }
            return "'" + SqlText(text) + "'";
        }

        /// <summary>
        /// Replaces an employee's service links. It first soft-deletes every live
        /// EmployeesScalesServices row of the employee, then inserts one row per id with a fresh
        /// GUID and percentage 100. The delete must run first: its filter matches any live row of
        /// the employee, so the new rows would be stamped too if they existed already. The foreach
        /// casts each element to string, so a non-string element throws InvalidCastException. The
        /// result is always 0.
        /// </summary>
        public int SetEmployeeScalesServices(string idEmployee, ArrayList scalesServicesIds) {
            string query = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeesScalesServices SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees= '{0}'", SqlText(idEmployee), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);

            string queryScalesServices = "";
            foreach (string scalesServicesId in scalesServicesIds) {
                string idEmployeesScalesServices = Guid.NewGuid().ToString();
                // The inserts are joined into one batch, one INSERT per id separated by
                // semicolons, and sent in a single ExecuteScalar call after the delete.
                queryScalesServices += string.Format(@"
                SET DATEFORMAT ymd INSERT INTO [EmployeesScalesServices] (idEmployeesScalesServices, [idEmployees],[id_ScalesServices],[percentage], createdAt) VALUES ('{0}' , '{1}', '{2}', 100, '{3}'); ", idEmployeesScalesServices, SqlText(idEmployee), SqlText(scalesServicesId), Parameters.DateTimeNowToString());
            }
            ExecuteScalar(queryScalesServices, false, false);

            return 0;
        }

        /// <summary>
        /// Lists the live services linked to one employee, with each link's start date, end date
        /// and link id, sorted by service name. Both the service row and the link row must be
        /// undeleted.
        /// </summary>
        public DataSet GetScalesServicesOfEmployee(string idEmployee)
        {
            string query = string.Format(@"
            SET DATEFORMAT ymd 
            SELECT ss.id_ScalesServices, ss.id_Father, ss.name, ss.unitary, ss.description, 
                    ss.minEmpQuant, ss.maxEmpQuant, ss.switchTimeLimit, ss.preferenceTimeLimit, ss.code, 
                    ss.abbreviation, ss.xmlRules, ss.idDepartment, ss.numberOfHoursPerWorkingDay, ess.startDate, ess.endDate, ess.idEmployeesScalesServices
            FROM ScalesServices ss, EmployeesScalesServices ess 
            WHERE ss.deletedAt IS NULL AND ess.deletedAt IS NULL
            AND ss.id_ScalesServices = ess.id_ScalesServices
            AND (ess.idEmployees = '{0}')
            ORDER BY ss.name  ", SqlText(idEmployee));
            DataSet ds = GetFromDB(query);
            // A non-null DataSet with at least one table is returned as is, even when that table
            // has no rows. Only a null result or one with no tables counts as failure; it is
            // logged with the query text and mapped to null.
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Returns every live service with its full set of descriptive columns, sorted by name,
        /// except the one row whose id is fixed in the WHERE clause.
        /// </summary>
        public DataSet GetAllscalesServices()
        {
            string query = @"
            SET DATEFORMAT ymd SELECT id_ScalesServices, id_Father, name, unitary, description, minEmpQuant, maxEmpQuant, switchTimeLimit, preferenceTimeLimit, 
            code, abbreviation, xmlRules, idDepartment, otherText, startDate, endDate, clientName, clientPhone, clientMail, servicePeriod, servType, 
            financeData, contactPerson, inspPeriod, serviceLocal, serviceResp, characterizationPhysicalSpace, deliverReport, reportFrequency, numberOfHoursPerWorkingDay
            FROM [ScalesServices] 
            WHERE deletedAt IS NULL AND id_ScalesServices <> '34ecb278-a5de-463c-b623-f35231f15a07'
            ORDER BY name ";
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Lists the enabled, undeleted employees whose typeOfApproval is 0, 3 or 4 and who are
        /// linked to the service through a live EmployeesScalesServices row. Each row carries that
        /// link's dates, and rows are sorted by employee number. An employee with two live links to
        /// the same service appears once per link.
        /// </summary>
        public DataSet GetScalesServicesEmployee(string idScalesServices)
        {
            string query = @"SET DATEFORMAT ymd 
            SELECT e.idEmployees, e.number, e.name, e.gender, e.dateBirth, e.idDepartment, e.idProfile, 
                    e.fiscalNumber, e.identityTicket, e.identityTicketDate, e.identityTicketCity, e.passportNumber, 
                    e.passportCountry, e.joinDate, e.nationality, e.address, e.postalCode, e.companyMobilePhone, 
                    e.city, e.country, e.personalHousePhone, e.personalMobilePhone, e.personalEmail, e.companyPhone, 
                    e.companyEmail, e.password, e.photo, e.emergencyName1, e.emergencyPhone1, e.emergencyName2, 
                    e.emergencyPhone2, e.bloodType, e.enable, e.oldEmployee, e.notes, e.socialSecurity, 
                    e.idAcademicDegree, e.workType, e.deviceName, e.devicePrivilege, e.minWeekHours, 
                    e.rhEmployeeNumber, e.initials, e.id_ScalesServices, e.idEmployeePreferences, e.idSuperior, 
                    e.activeDirName, e.imported, e.showdata, e.recicleDate, e.quadro, e.workCity, 
                    e.hoursPackage, e.exitDate, ess.startDate, ess.endDate
            FROM Employees e, EmployeesScalesServices ess
            WHERE e.deletedAt IS NULL AND e.enable = 'True' AND (e.typeOfApproval = 0 OR e.typeOfApproval = 3 OR e.typeOfApproval = 4) AND ess.deletedAt IS NULL AND e.idEmployees = ess.idEmployees AND ess.id_ScalesServices = '{0}' ORDER BY e.number";
            query = string.Format(query, SqlText(idScalesServices));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Soft-deletes one service by stamping deletedAt with the current time. Because of the
        /// deletedAt IS NULL filter, a row that is already deleted keeps its first timestamp. This
        /// method leaves the employee links alone; delEmployeeScalesServices handles those.
        /// </summary>
        public int DelScalesServices(string id_ScalesServices)
        {
            string query = @"SET DATEFORMAT ymd UPDATE ScalesServices SET deletedAt = '{1}' WHERE deletedAt IS NULL AND id_ScalesServices= '{0}'";
            query = string.Format(query, SqlText(id_ScalesServices), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Inserts a new service row under a fresh GUID and returns that GUID, so the caller can
        /// attach schedules, rules or employees to it. The 31 placeholders map one to one, in
        /// order, to the formatting arguments. Integers are written inside quotes for the server to
        /// convert. The two DateTime values go through Parameters.DateTimeToString, while createdAt
        /// takes the current time.
        /// </summary>
        public string AddScalesServices(string id_Father, string name, int unitary, string description, int minEmp, int maxEmp, int switchTimeLim, int prefTimeLim, string code, string abbre, string xmlRules,
                                    string idDep, string otherText, DateTime init, DateTime end, string clientName, string clientPhone, string clientMail, int servicePeriod, string servType,
                                    string financeData, string contactPerson, string inspPeriod, string serviceLocal, string serviceResp, string characterizationPhysicalSpace, string deliverReport,
                                    string reportFrequency, int numberOfHoursPerWorkingDay)
        {
            string idScalesServices = Guid.NewGuid().ToString();
            // The abbreviation is cut to its first five characters, so ABCDEFG is stored as ABCDE.
            // A null abbre throws here, before any SQL is built.
            if (abbre.Length > 5)
            {
                abbre = abbre.Substring(0, 5);
            }

            string query = string.Format(@"
            SET DATEFORMAT ymd 
            INSERT INTO [ScalesServices] (id_ScalesServices, [id_Father],[name],[unitary],[description],[minEmpQuant],[maxEmpQuant],[switchTimeLimit],[preferenceTimeLimit],[code], 
            [abbreviation],[xmlRules],[idDepartment],[otherText],[startDate],[endDate],[clientName],[clientPhone],[clientMail],[servicePeriod],[servType],  
            [financeData], [contactPerson], [inspPeriod], [serviceLocal], [serviceResp], [characterizationPhysicalSpace], [deliverReport], [reportFrequency], createdAt, numberOfHoursPerWorkingDay) 
            VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}', '{17}', '{18}', '{19}', '{20}', '{21}', '{22}', 
            '{23}', '{24}', '{25}', '{26}', '{27}', '{28}', '{29}', '{30}') ",
                                                idScalesServices, SqlText(id_Father), SqlText(name), unitary, SqlText(description), minEmp, maxEmp, switchTimeLim, prefTimeLim, SqlText(code), SqlText(abbre), SqlText(xmlRules), SqlText(idDep), SqlText(otherText),
                                                Parameters.DateTimeToString(init), Parameters.DateTimeToString(end), SqlText(clientName), SqlText(clientPhone), SqlText(clientMail), servicePeriod, SqlText(servType),
                                                SqlText(financeData), SqlText(contactPerson), SqlText(inspPeriod), SqlText(serviceLocal), SqlText(serviceResp), SqlText(characterizationPhysicalSpace), SqlText(deliverReport), SqlText(reportFrequency),
                                                Parameters.DateTimeNowToString(), numberOfHoursPerWorkingDay);
            ExecuteScalar(query, false, false);

            return idScalesServices;
        }

        /// <summary>
        /// Soft-deletes every live employee link of one service. It works on the
        /// EmployeesScalesServices table, while DelScalesServices marks the service row itself.
        /// </summary>
        public int delEmployeeScalesServices(string ScalesServices)
        {
            string query = @"SET DATEFORMAT ymd UPDATE EmployeesScalesServices SET deletedAt = '{1}' WHERE deletedAt IS NULL AND id_ScalesServices= '{0}'";
            query = string.Format(query, SqlText(ScalesServices), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Overwrites every editable column of one service and stamps updatedAt. The SET list skips
        /// {12}: argument 12 is the service id and appears only in the WHERE clause, which makes
        /// otherText {13}. Adding or moving a parameter means renumbering both parts together. The
        /// WHERE clause has no deletedAt filter, so a soft-deleted service is updated as well.
        /// </summary>
        public int UpdateScalesServices(string id_ScalesServices, string id_Father, string name, int unitary, string description, int minEmp, int maxEmp, int switchTimeLim, int prefTimeLim,
                                        string code, string abbre, string xmlRules, string idDep, string otherText, DateTime init, DateTime end, string clientName, string clientPhone,
                                        string clientMail, int servicePeriod, string servType, string financeData, string contactPerson, string inspPeriod, string serviceLocal,
                                        string serviceResp, string characterizationPhysicalSpace, string deliverReport, string reportFrequency, int numberOfHoursPerWorkingDay)
        {
            string query = string.Format(@"
            SET DATEFORMAT ymd 
            UPDATE [ScalesServices] SET [id_Father] = '{0}', [name] = '{1}', [unitary] = '{2}', [description] = '{3}',
            [minEmpQuant] = '{4}', [maxEmpQuant] = '{5}', [switchTimeLimit] = '{6}', [preferenceTimeLimit] = '{7}', [code] = '{8}',
            [abbreviation] = '{9}', [xmlRules] = '{10}', [idDepartment] = '{11}', [otherText] = '{13}', [startDate] = '{14}', [endDate] = '{15}',
            [clientName] = '{16}', [clientPhone] = '{17}', [clientMail] = '{18}', [servicePeriod] = '{19}', [servType] = '{20}', [financeData] = '{21}',
            [contactPerson] ='{22}', [inspPeriod] = '{23}', [serviceLocal] = '{24}', [serviceResp] = '{25}', [characterizationPhysicalSpace] = '{26}',
            [deliverReport] = '{27}', [reportFrequency] = '{28}', updatedAt = '{29}', numberOfHoursPerWorkingDay = '{30}'
            WHERE id_ScalesServices= '{12}'",
                                    SqlText(id_Father), SqlText(name), unitary, SqlText(description), minEmp, maxEmp, switchTimeLim, prefTimeLim, SqlText(code), SqlText(abbre), SqlText(xmlRules), SqlText(idDep), SqlText(id_ScalesServices), SqlText(otherText),
                                    Parameters.DateTimeToString(init), Parameters.DateTimeToString(end), SqlText(clientName), SqlText(clientPhone), SqlText(clientMail), servicePeriod, SqlText(servType),
                                    SqlText(financeData), SqlText(contactPerson), SqlText(inspPeriod), SqlText(serviceLocal), SqlText(serviceResp), SqlText(characterizationPhysicalSpace), SqlText(deliverReport), SqlText(reportFrequency),
                                    Parameters.DateTimeNowToString(), numberOfHoursPerWorkingDay);
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Returns a DataSet whose first table holds the live service with this id and all its
        /// columns. The table is empty if the id is unknown or deleted.
        /// </summary>
        public DataSet GetScalesServices(string idScalesServices)
        {
            string query = string.Format(@"
            SET DATEFORMAT ymd 
            SELECT id_ScalesServices, id_Father, name, unitary, description, minEmpQuant, maxEmpQuant, switchTimeLimit, preferenceTimeLimit, code, abbreviation,  
            xmlRules, idDepartment, otherText, startDate, endDate, clientName, clientPhone, clientMail, servicePeriod, servType, financeData, contactPerson, 
            inspPeriod, serviceLocal, serviceResp, characterizationPhysicalSpace, deliverReport, reportFrequency, numberOfHoursPerWorkingDay
            FROM [ScalesServices] 
            WHERE deletedAt IS NULL AND id_ScalesServices = '{0}' 
            ORDER BY name", SqlText(idScalesServices));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Returns every column of the service's live schedule links, plus the schedule name as
        /// schedule, sorted by that name. The join drops links whose schedule is soft-deleted.
        /// </summary>
        public DataSet GetScalesServicesSchedulesInfo(string idScalesServices)
        {
            string query = @"SET DATEFORMAT ymd SELECT sss.*, s.name as schedule FROM ScalesServicesSchedules sss, Schedules s WHERE sss.deletedAt IS NULL AND s.deletedAt IS NULL AND sss.idSchedules = s.idSchedules AND id_ScalesServices= '{0}' ORDER BY s.name";
            query = string.Format(query, SqlText(idScalesServices));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Returns one row per live schedule linked to the service. Each row combines service
        /// columns, the link's seg through dom, fer, vFer, aFer, numberOfEmpl and
        /// numberOfHoursCompensation columns, and the schedule's hours and colors. Schedule columns
        /// whose names clash with service columns are aliased, such as ScheduleName,
        /// minEmpSchedule, maxEmpSchedule and abbreviationSchedule, so both versions survive in the
        /// result.
        /// </summary>
        public DataSet GetScalesServicesSchedules(string idScalesServices)
        {
            string query = @"SET DATEFORMAT ymd
            SELECT ss.id_ScalesServices, ss.id_Father, ss.name, ss.unitary, ss.description, ss.minEmpQuant, ss.maxEmpQuant, ss.switchTimeLimit, 
            ss.preferenceTimeLimit, ss.code,  ss.abbreviation, ss.xmlRules, ss.idDepartment, ss.otherText, ss.startDate, ss.endDate, ss.clientName, ss.clientPhone, 
            ss.clientMail, ss.servicePeriod, ss.servType,  sss.idSchedules, sss.idScalesServicesSchedules, sss.seg, sss.ter, sss.qua, sss.qui, sss.sex, sss.sab, 
            sss.dom, sss.fer, sss.vFer, sss.numberOfEmpl, sss.aFer,  s.isento, s.stopExitHour, s.startExitHour, s.stopEntryHour, s.startEntryHour, s.exitHour, 
            s.entryHour, s.minWorkHours, s.name AS ScheduleName, s.scaleSchedule,   s.color, s.minEmpQuant AS minEmpSchedule, s.maxEmpQuant AS maxEmpSchedule, 
            s.abbreviation AS abbreviationSchedule, s.textColor, sss.numberOfHoursCompensation, ss.numberOfHoursPerWorkingDay, ss.observations

            FROM ScalesServices AS ss, ScalesServicesSchedules AS sss, Schedules AS s

            WHERE ss.deletedAt IS NULL AND sss.deletedAt IS NULL AND s.deletedAt IS NULL 
            AND ss.id_ScalesServices = sss.id_ScalesServices 
            AND sss.idSchedules = s.idSchedules 
            AND ss.id_ScalesServices= '{0}'

            ORDER BY s.name
            ";
            query = string.Format(query, SqlText(idScalesServices));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Returns the Scale rows of one service dated between the two bounds inclusive, for
        /// enabled employees with typeOfApproval 0, 3 or 4. Each row is joined to its schedule for
        /// name, abbreviation and colors, and to its employee for number and name. The bounds are
        /// compared with their time parts as formatted, so an endDate at midnight leaves out later
        /// entries on that day.
        /// </summary>
        public DataSet GetEmployeeScales(string idScalesService, DateTime startDate, DateTime endDate)
        {
            string query = @"SET DATEFORMAT ymd 
            SELECT [idScale], s.[idEmployees], s.[id_scalesServices], s.[idSchedules], [date], h.[name] as scheduleName,  
            h.[abbreviation] as ScheduleAbbrev, h.[color] as ScheduleColor, e.[number] as employeeIni, e.[name] as employeeName, h.[textColor] as textColor 
            FROM [Schedules] h, [Scale] s, [Employees] e
            WHERE h.deletedAt IS NULL AND s.deletedAt IS NULL AND e.deletedAt IS NULL AND e.enable = 'True' AND (e.typeOfApproval = 0 OR e.typeOfApproval = 3 OR e.typeOfApproval = 4)
            AND h.[idSchedules] = s.[idSchedules] AND s.[idEmployees] = e.[idEmployees] 
            AND s.[id_scalesServices] = '{0}' 
            AND (date >= '{1}') AND (date <= '{2}')
            ORDER BY e.number ";
            query = string.Format(query, SqlText(idScalesService), Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error GetEmployeeScales.");
            return null;
        }

        /// <summary>
        /// Lists the operational requirements attached to a service, with each requirement's name
        /// taken from the inner join, and returns the first table. Only the link row is filtered on
        /// deletedAt.
        /// </summary>
        public DataTable getAllOperatRequirementsService(string idService)
        {
            string query = string.Format(@"SET DATEFORMAT ymd SELECT ors.[idOperatRequirementsService], ors.[idOperationalRequirements], ors.[idService], op.[name] FROM [OperatRequirementsService] as ors INNER JOIN [OperationalRequirements] op ON ors.[idOperationalRequirements] = op.[idOperationalRequirements] WHERE ors.deletedAt IS NULL AND [idService] = '{0}'", SqlText(idService));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("Error get GetScaleServiceSkills");
            return null;
        }

        /// <summary>
        /// Soft-deletes every live requirement link of one service. To replace the list, run this
        /// before addOperatRequirementsService, because afterwards it would also stamp the rows
        /// just added.
        /// </summary>
        public int DelOperatRequirementsService(string selectedIdService)
        {
            string query = string.Format(@"SET DATEFORMAT ymd UPDATE OperatRequirementsService SET deletedAt = '{1}' WHERE deletedAt IS NULL AND [idService]= '{0}'", SqlText(selectedIdService), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Inserts one requirement link under a fresh GUID with createdAt set to now. Pairs are not
        /// checked, so adding the same pair twice leaves two live rows.
        /// </summary>
        public int addOperatRequirementsService(string idOperationalRequirements, string idService)
        {
            string idOperatRequirementsService = Guid.NewGuid().ToString();
            string query = string.Format(@"
            SET DATEFORMAT ymd INSERT INTO [OperatRequirementsService](idOperatRequirementsService, [idOperationalRequirements], [idService], createdAt) VALUES('{0}', '{1}', '{2}', '{3}')", idOperatRequirementsService, SqlText(idOperationalRequirements), SqlText(idService), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Rewrites both ids of an existing requirement link, found by its own id, and stamps
        /// updatedAt.
        /// </summary>
        public int updateOperatRequirementsService(string idOperatRequirementsService, string idOperationalRequirements, string idService)
        {
            string query = string.Format(@"
            SET DATEFORMAT ymd UPDATE [OperatRequirementsService]  
            SET [idOperationalRequirements] = '{1}', [idService] = '{2}', updatedAt = '{3}' 
            WHERE idOperatRequirementsService= '{0}'", SqlText(idOperatRequirementsService), SqlText(idOperationalRequirements), SqlText(idService), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        public DataTable GetEmployeeScalesServicesByEmployee(string idEmployee)
        {
            // Joins the employee's live service links to the employee and service rows. Names come
            // back as EmployeeName and ServiceName, together with the service limits, percentage
            // and the link dates.
            string query = string.Format(@"SET DATEFORMAT ymd SELECT EmployeesScalesServices.idEmployeesScalesServices, EmployeesScalesServices.idEmployees, EmployeesScalesServices.id_ScalesServices, Employees.name as EmployeeName, ScalesServices.name as ServiceName, ScalesServices.id_Father, ScalesServices.abbreviation,ScalesServices.unitary,ScalesServices.minEmpQuant,ScalesServices.maxEmpQuant, percentage, ScalesServices.numberOfHoursPerWorkingDay, EmployeesScalesServices.startDate, EmployeesScalesServices.endDate FROM EmployeesScalesServices, Employees,ScalesServices WHERE EmployeesScalesServices.deletedAt IS NULL AND EmployeesScalesServices.deletedAt IS NULL AND  EmployeesScalesServices.idEmployees=Employees.idEmployees AND EmployeesScalesServices.id_ScalesServices=ScalesServices.id_ScalesServices AND EmployeesScalesServices.idEmployees = '{0}'", SqlText(idEmployee));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Soft-deletes every live service link of one employee and always returns 0.
        /// </summary>
        public int DeleleEmployeesScalesServices(string idEmployee)
        {
            string query = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeesScalesServices SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployees = '{0}'", SqlText(idEmployee), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Replaces an employee's links in two steps: soft-delete all live ones, then insert the
        /// given ids. The insert runs only when the delete step returns 0. The result is -1 if the
        /// delete step returns anything else, -2 if the insert step returns a negative value, and 0
        /// otherwise.
        /// </summary>
        public int InsertEmployeesScalesServices(string idEmployee, ArrayList ScalesServices)
        {
            int res = DeleleEmployeesScalesServices(idEmployee);
            if (res == 0)
            {
                int x = InsertEmployeesONScalesServices(idEmployee, ScalesServices);
                if (x < 0)
                {
                    return -2;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Builds one INSERT per element, running each element through SqlText, and sends them all
        /// as a single batch. A null list inserts nothing and returns 0. These rows set only
        /// employee, service and createdAt.
        /// </summary>
        private int InsertEmployeesONScalesServices(string idEmployee, ArrayList ScaleServies)
        {
            if (ScaleServies == null)
            {
                return 0;
            }

            string query = string.Empty;
            foreach (object obj in ScaleServies)
            {
                query += string.Format("SET DATEFORMAT ymd INSERT INTO EmployeesScalesServices (idEmployees, id_ScalesServices, createdAt) VALUES ('{0}', '{1}', '{2}'); ", SqlText(idEmployee), SqlText(obj), Parameters.DateTimeNowToString());
            }
            ExecuteScalar(query, false, false);

            return 0;
        }

        /// <summary>
        /// Collects the live services of a department and of its direct child departments, the ones
        /// whose idFather equals the given id. It stops after that one level and never visits
        /// grandchildren. The department's own services are fetched first, and each child's rows
        /// are then appended to that same table.
        /// </summary>
        public DataTable GetScalesServicesByDepTree(string idDepartment)
        {
            DataTable dtScalesServices = new DataTable();
            DataTable dtScalesServicesAux = new DataTable();
            DataTable dtDepartments = new DataTable();
            string query = "SET DATEFORMAT ymd SELECT id_ScalesServices, id_Father, name, unitary, description, minEmpQuant, maxEmpQuant, switchTimeLimit, preferenceTimeLimit, code, abbreviation, numberOfHoursPerWorkingDay FROM ScalesServices WHERE deletedAt IS NULL AND idDepartment= '{0}' ORDER BY name ";
            string sql = string.Format(query, SqlText(idDepartment));
            DataSet ds = GetFromDB(sql);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    dtScalesServices = ds.Tables[0];
                }
            }

            string query1 = "SET DATEFORMAT ymd SELECT idDepartment, idFather, name, description FROM Department WHERE deletedAt IS NULL AND idFather= '{0}'";
            string sql1 = string.Format(query1, SqlText(idDepartment));
            ds = GetFromDB(sql1);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    dtDepartments = ds.Tables[0];
                }
            }
            // dtDepartments starts as an empty table, so when the department has no children the
            // loop body never runs and only its own services are returned.
            if (dtDepartments != null)
            {
                for (int i = 0; i < dtDepartments.Rows.Count; i++)
                {
                    string idDep = dtDepartments.Rows[i]["idDepartment"].ToString();
                    // Clear empties the table left from the previous child before it is replaced.
                    // Its rows were already copied into dtScalesServices as value arrays, so
                    // clearing it does not remove them.
                    dtScalesServicesAux.Clear();
                    sql = string.Format(query, SqlText(idDep));
                    ds = GetFromDB(sql);
                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            dtScalesServicesAux = ds.Tables[0];
                        }
                    }
                    if (dtScalesServicesAux != null)
                    {
                        for (int j = 0; j < dtScalesServicesAux.Rows.Count; j++)
                        {
                            // Rows.Add with ItemArray creates a new row from the values in column
                            // order. This lines up because the same query template produced both
                            // tables.
                            dtScalesServices.Rows.Add(dtScalesServicesAux.Rows[j].ItemArray);
                        }
                    }
                }
            }
            return dtScalesServices;
        }

        public DataTable GetScalesServicesByID(string idScalesServices)
        {
            string query = string.Format(@"SET DATEFORMAT ymd SELECT id_ScalesServices, id_Father, name, unitary, description, minEmpQuant, maxEmpQuant, switchTimeLimit, preferenceTimeLimit, code, abbreviation, idDepartment, numberOfHoursPerWorkingDay FROM ScalesServices WHERE deletedAt IS NULL AND id_ScalesServices = '{0}' ", SqlText(idScalesServices));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("Error select !");
            return null;
        }

        public int UpdateScalesServicesSchedules(string idServ, List<string> idSchedules)
        {
            int res = DbDelShedulesOfService(idServ);
            for (int i = 0; i < idSchedules.Count; i++)
            {
                res = InsertScheduleScaleService(idSchedules[i], idServ);
            }
            return res;
        }

        private int InsertScheduleScaleService(string idSchedules, string idServ)
        {
            string query = string.Format("SET DATEFORMAT ymd INSERT INTO ScalesServicesSchedules(id_ScalesServices,idSchedules, createdAt) VALUES ('{0}', '{1}', '{2}')", SqlText(idServ), SqlText(idSchedules), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        private int DbDelShedulesOfService(string idServ)
        {
            string query = string.Format(@"SET DATEFORMAT ymd UPDATE ScalesServicesSchedules SET deletedAt = '{1}' WHERE deletedAt IS NULL AND id_ScalesServices = '{0}'", SqlText(idServ), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Returns the employees linked to any of the given service ids, with contact fields and
        /// link dates, sorted by initials. Each id becomes a quoted literal followed by a comma, so
        /// a list holding a and b builds 'a','b',. DISTINCT applies to the whole selected row, so
        /// an employee with two links whose dates differ appears twice.
        /// </summary>
        public DataTable GetEmployeesIdByScalesServices(ArrayList arrayListScalesServices)
        {
            // An empty list returns null at once; otherwise arrayParameter would stay empty and
            // the Substring below would get a length of -1 and throw.
            if (arrayListScalesServices.Count == 0)
            {
                return null;
            }
            string arrayParameter = string.Empty;
            foreach (object p in arrayListScalesServices)
            {
                arrayParameter += SqlListItem(p) + ",";
            }
            // Cuts the single trailing comma, turning 'a','b', into 'a','b' for the IN clause.
            string arrayParameterPurified = arrayParameter.Substring(0, arrayParameter.Length - 1);
            string query = string.Format(@"SET DATEFORMAT ymd SELECT DISTINCT(EmployeesScalesServices.idEmployees), Employees.name, Employees.number, Employees.initials, Employees.personalHousePhone, Employees.personalMobilePhone, Employees.personalEmail, Employees.dateBirth, EmployeesScalesServices.startDate, EmployeesScalesServices.endDate FROM EmployeesScalesServices, Employees WHERE EmployeesScalesServices.deletedAt IS NULL AND Employees.enable = 'True' AND (Employees.typeOfApproval = 0 OR Employees.typeOfApproval = 3 OR Employees.typeOfApproval = 4) AND  Employees.idEmployees=EmployeesScalesServices.idEmployees AND EmployeesScalesServices.id_ScalesServices in({0}) ORDER BY  Employees.initials ", arrayParameterPurified);
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Returns the live services that have at least one live schedule link. The IN subquery
        /// keeps each service to one row however many links it has.
        /// </summary>
        public DataTable GetAllScalesServicesWithSchedule()
        {
            string query = @"SET DATEFORMAT ymd SELECT ss.id_ScalesServices, ss.id_Father, ss.name, ss.unitary, ss.description, ss.minEmpQuant, ss.maxEmpQuant, ss.switchTimeLimit, ss.preferenceTimeLimit, ss.code, ss.abbreviation, ss.xmlRules, ss.idDepartment, ss.numberOfHoursPerWorkingDay FROM ScalesServices ss WHERE ss.deletedAt IS NULL AND ss.id_ScalesServices IN (SELECT sss.id_ScalesServices FROM ScalesServicesSchedules sss WHERE sss.deletedAt IS NULL)";
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Returns every column of the employee's live Scale rows for the calendar day of date.
        /// </summary>
        public DataTable GetEmployeeScale(string idEmployees, DateTime date)
        {
            string query = @"
            SET DATEFORMAT ymd 
            SELECT *
            FROM [Scale] 
            WHERE deletedAt IS NULL AND idEmployees = '{0}' AND date BETWEEN '{1}' AND '{2}'";
            // The bounds run from midnight to one second before the next midnight, so an argument
            // at 14:30 covers 00:00:00 to 23:59:59 of that day, and its time part is ignored.
            string sql = string.Format(query, SqlText(idEmployees), Parameters.DateTimeToString(date.Date), Parameters.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1)));
            DataSet ds = GetFromDB(sql);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Returns all live rows of ScalesRules with every column.
        /// </summary>
        public DataSet GetScalesRules()
        {
            string query = @"
            SET DATEFORMAT ymd 
            SELECT * 
            FROM [ScalesRules] 
            WHERE deletedAt IS NULL ";
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Returns the service's live rule links joined to their rules, sorted by rule name, with
        /// an empty description column added after all the selected columns.
        /// </summary>
        public DataSet GetScalesServicesRules(string idScalesServices)
        {
            string query = string.Format(@"SET DATEFORMAT ymd 
            SELECT *, '' as description
            FROM ScalesServicesRules ssr, ScalesRules sr 
            WHERE ssr.deletedAt IS NULL AND sr.deletedAt IS NULL 
            AND ssr.idScalesRules = sr.idScalesRules 
            AND idScalesServices= '{0}' 
            ORDER BY sr.name", SqlText(idScalesServices));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }

        /// <summary>
        /// Soft-deletes every live rule link of one service. To replace the rules, call this before
        /// AddScalesServicesRules.
        /// </summary>
        public int DeleteScalesServicesRules(string idScaleServices)
        {
            string query = string.Format(@"UPDATE ScalesServicesRules SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idScalesServices= '{0}'", SqlText(idScaleServices), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }


        /// <summary>
        /// Inserts one rule link under a fresh GUID with its restrictions text and its two color
        /// strings. It returns 0 without reading the ExecuteScalar result.
        /// </summary>
        public int AddScalesServicesRules(string idScaleServices, string idScalesRules, string restrictions, string textColor, string backColor)
        {
            string idScalesServicesRules = Guid.NewGuid().ToString();
            string query = string.Format(@"INSERT INTO [ScalesServicesRules] (idScalesServicesRules, [idScalesServices], [idScalesRules], [restrictions], [textColor], [backColor], createdAt)
                                            VALUES('{0}', '{1}','{2}','{3}','{4}','{5}','{6}')", idScalesServicesRules, SqlText(idScaleServices), SqlText(idScalesRules), SqlText(restrictions), SqlText(textColor), SqlText(backColor), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Sums numberOfHoursCompensation over the employee's live Scale entries for one service
        /// between the two bounds inclusive. Each entry is matched to the service's schedule link
        /// by service and schedule. If one entry matches two live links for the same schedule, its
        /// hours are counted twice.
        /// </summary>
        public int GetNumberOfHoursCompensation(string idScalesServices, string idEmployees, DateTime startDate, DateTime endDate)
        {
            string query = string.Format(@"SET DATEFORMAT ymd 
            SELECT SUM(numberOfHoursCompensation)
            FROM ScalesServicesSchedules sss, Scale s
            WHERE sss.deletedAt IS NULL AND s.deletedAt IS NULL
            AND sss.id_ScalesServices = s.id_scalesServices  AND sss.idSchedules = s.idSchedules
            AND s.id_scalesServices = '{0}'
            AND idEmployees = '{1}' 
            AND s.date BETWEEN '{2}' AND '{3}' ", SqlText(idScalesServices), SqlText(idEmployees), Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate));
            DataSet ds = GetFromDB(query);

            // With no matching rows, SUM returns NULL, which arrives as DBNull; that case, like a
            // missing table or row, falls through to the log and returns 0. A found sum is
            // converted with Convert.ToInt32.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !(ds.Tables[0].Rows[0][0] is DBNull))
            {
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }

            Log.Info(query);
            Log.Error("GetTaskManagementUpdatedInLastSector!");
            return 0;
        }

        /// <summary>
        /// Sets only the observations column of one service and stamps updatedAt. No deletedAt
        /// filter is applied.
        /// </summary>
        public int UpdateScalesServicesObservations(string id_ScalesServices, string observations)
        {
            string query = string.Format(@"
            SET DATEFORMAT ymd 
            UPDATE [ScalesServices] SET [observations] = '{0}', updatedAt = '{2}'
            WHERE id_ScalesServices= '{1}'", SqlText(observations), SqlText(id_ScalesServices), Parameters.DateTimeNowToString());
            ExecuteScalar(query, false, false);
            return 0;
        }

        /// <summary>
        /// Inserts one dated employee-service link under a fresh GUID and returns whatever
        /// ExecuteScalar returns, unlike the insert methods that return 0. The text is built by
        /// concatenation rather than string.Format, so every quote around a value is written out by
        /// hand.
        /// </summary>
        public int AddEmployeesScalesServices(string idEmployee, string idScalesServices, DateTime startDate, DateTime endDate)
        {
            string idEmployeesScalesServices = Guid.NewGuid().ToString();
            string query = "SET DATEFORMAT ymd INSERT INTO [EmployeesScalesServices](idEmployeesScalesServices, [idEmployees], [id_ScalesServices], [startDate], [endDate], createdAt) VALUES ('" + idEmployeesScalesServices + "', '" + SqlText(idEmployee) + "','" + SqlText(idScalesServices) + "','" + Parameters.DateTimeToString(startDate) + "','" + Parameters.DateTimeToString(endDate) + "', '" + Parameters.DateTimeNowToString() + "')";
            return ExecuteScalar(query, false, false);
        }

        /// <summary>
        /// Points an existing link, found by its own id, to a service and date range and stamps
        /// updatedAt. There is no deletedAt filter, so a soft-deleted link is changed too.
        /// </summary>
        public int UpdateEmployeesScalesServices(string idEmployeesScalesServices, string idScalesServices, DateTime startDate, DateTime endDate)
        {
            string query = "SET DATEFORMAT ymd UPDATE [EmployeesScalesServices] SET [id_ScalesServices] = '" + SqlText(idScalesServices) + "', [startDate] = '" + Parameters.DateTimeToString(startDate) + "', [endDate] = '" + Parameters.DateTimeToString(endDate) + "', updatedAt = '" + Parameters.DateTimeNowToString() + "' WHERE idEmployeesScalesServices= '" + SqlText(idEmployeesScalesServices) + "'";
            return ExecuteScalar(query, false, false);
        }

        /// <summary>
        /// Soft-deletes one link by its id. There is no deletedAt IS NULL filter, so calling it
        /// again overwrites the earlier deletedAt with the new time.
        /// </summary>
        public int DeleteEmployeesScalesServices(string idEmployeesScalesServices)
        {
            string query = string.Format(@"SET DATEFORMAT ymd UPDATE [EmployeesScalesServices] SET [deletedAt] = '{1}' WHERE idEmployeesScalesServices= '{0}'", SqlText(idEmployeesScalesServices), Parameters.DateTimeNowToString());
            return ExecuteScalar(query, false, false);
        }

        /// <summary>
        /// Returns enabled employees with typeOfApproval 0, 3 or 4 whose live link to the service
        /// overlaps the window from startDate to endDate. The four tests cover each way two ranges
        /// can overlap: the link starts inside the window, ends inside it, or contains the window's
        /// start or end. For a link from day 10 to 20, windows 5 to 12, 15 to 25 and 12 to 15 all
        /// match, while 21 to 25 does not. A link with a NULL end date still matches when its start
        /// falls inside the window.
        /// </summary>
        public DataSet GetEmployeesScalesServicesByDate(string idScalesServices, DateTime startDate, DateTime endDate)
        {
            string query = string.Format(@"SET DATEFORMAT ymd 
            SELECT e.idEmployees, e.number, e.name, e.gender, e.dateBirth, e.idDepartment, e.idProfile, 
                    e.fiscalNumber, e.identityTicket, e.identityTicketDate, e.identityTicketCity, e.passportNumber, 
                    e.passportCountry, e.joinDate, e.nationality, e.address, e.postalCode, e.companyMobilePhone, 
                    e.city, e.country, e.personalHousePhone, e.personalMobilePhone, e.personalEmail, e.companyPhone, 
                    e.companyEmail, e.password, e.photo, e.emergencyName1, e.emergencyPhone1, e.emergencyName2, 
                    e.emergencyPhone2, e.bloodType, e.enable, e.oldEmployee, e.notes, e.socialSecurity, 
                    e.idAcademicDegree, e.workType, e.deviceName, e.devicePrivilege, e.minWeekHours, 
                    e.rhEmployeeNumber, e.initials, e.id_ScalesServices, e.idEmployeePreferences, e.idSuperior, 
                    e.activeDirName, e.imported, e.showdata, e.recicleDate, e.quadro, e.workCity, 
                    e.hoursPackage, e.exitDate, ess.startDate, ess.endDate, e.ignoreHolidays, e.workCity
            FROM Employees e, EmployeesScalesServices ess
            WHERE e.deletedAt IS NULL AND ess.deletedAt IS NULL AND e.enable = 'True' AND (e.typeOfApproval = 0 OR e.typeOfApproval = 3 OR e.typeOfApproval = 4)
            AND e.idEmployees = ess.idEmployees AND ess.id_ScalesServices = '{0}' 
            AND ((ess.startDate BETWEEN '{1}' AND '{2}')
                OR (ess.endDate BETWEEN '{1}' AND '{2}')
                OR ('{1}' BETWEEN ess.startDate AND ess.endDate)
                OR ('{2}' BETWEEN ess.startDate AND ess.endDate))
            ORDER BY e.number ", SqlText(idScalesServices), Parameters.DateTimeToString(startDate), Parameters.DateTimeToString(endDate));
            DataSet ds = GetFromDB(query);
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds;
                }
            }
            Log.Info(query);
            Log.Error("Error getting schedules from enroll number and date.");
            return null;
        }
    }
}
