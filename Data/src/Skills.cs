/*
 * Reads and rewrites skill links for employees and for scale services, all through SQL text built
 * with string.Format on the base class's GetFromDB and ExecuteScalar. Each argument is
 * quote-escaped by SqlText before it is placed into a quoted literal. Reads return the first table
 * of the result set, or log the SQL and return null when no table comes back. The Update methods
 * first soft-delete every active link of an employee or service by stamping deletedAt, then insert
 * one new row per skill, so the given list replaces the old set. The NotWorking readers compare
 * skill holders against Scale rows in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static time.track.utils.Shared;

namespace Data
{
    public class Skills : MainObject
    {
        /// <summary>
        /// The connection string goes to the base class before any query method runs.
        /// </summary>
        public Skills(string conn)
        {
            SetConnection(conn);
        }

        #region QUERIES
        /// <summary>
        /// Employee skills come with their recicleDate; only rows where both the skill and the link
        /// have a null deletedAt are returned.
        /// </summary>
        private readonly string SQL_Get_SkillByEmployee = "SELECT s.idSkill,s.name, empS.recicleDate FROM Skill as s, EmployeeSkill as empS Where s.deletedAt IS NULL AND empS.deletedAt IS NULL AND s.idSkill=empS.idSkill and empS.idEmployee= '{0}'";
        private readonly string SQL_Get_AllSkills = "SELECT s.idSkill,s.name FROM Skill as s WHERE deletedAt IS NULL ";
        private readonly string SQL_Get_SkillsByService = "SELECT s.idSkill,s.name FROM Skill as s, ScalesServicesSkills as sss WHERE s.deletedAt IS NULL AND sss.idSkill=s.idSkill AND sss.id_scalesServices= '{0}'";
        private readonly string SQL_Get_EmployeeBySkill = "SELECT idEmployees,number,name,idDepartment,idProfile,initials,id_ScalesServices,idSuperior FROM Employees e, EmployeeSkill es WHERE es.deletedAt IS NULL AND e.idEmployees=es.idEmployee AND es.idSkill= '{0}'";
        private readonly string SQL_Insert_Skill = "INSERT INTO EmployeeSkill (idSkill,idEmployee,recicleDate, createdAt) VALUES ('{0}', '{1}', '{2}', '{3}')";
        private readonly string SQL_Insert_Skill_Service = "INSERT INTO ScalesServicesSkills ([idSkill],[id_ScalesServices], createdAt) VALUES ('{0}', '{1}', '{2}')";
        /// <summary>
        /// Placeholder {1} is the deletion timestamp and {0} the employee, so string.Format
        /// arguments go in that order.
        /// </summary>
        private readonly string SQL_Del_SkillOfEmployee = "UPDATE EmployeeSkill SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployee='{0}' ";
        private readonly string SQL_Del_SkillOfService = "UPDATE ScalesServicesSkills SET deletedAt = '{1}' WHERE deletedAt IS NULL AND id_ScalesServices='{0}' ";
        #endregion QUERIES

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, which string.Format writes as an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region METHODS
        #region GET
        /// <summary>
        /// Replaces the employee's skill set: every active link is soft-deleted, then each
        /// idSills[i] is inserted with recicleDates[i]. recicleDates needs at least as many items
        /// as idSills, or the index read throws partway through, after the delete has already run.
        /// An empty list only clears the links. The result is 0, because the delete and insert
        /// helpers both return 0.
        /// </summary>
        public int UpdateEmpSkill(string idEmp, List<string> idSills, List<DateTime> recicleDates)
        {
            int res = DelSkillsOfEmployee(idEmp);

            for (int i = 0; i < idSills.Count; i++)
            {
                res = InsertSkill(idSills[i], idEmp, recicleDates[i]);
            }

            return res;
        }

        /// <summary>
        /// Same replace pattern as UpdateEmpSkill, with service links and no dates; an empty list
        /// just removes every active link of the service.
        /// </summary>
        public int UpdateServSkill(string idServ, List<string> idSills)
        {
            int res = DelSkillsOfService(idServ);

            for (int i = 0; i < idSills.Count; i++)
            {
                res = InsertSkillService(idSills[i], idServ);
            }

            return res;
        }

        /// <summary>
        /// Collects the skillID column from DBGetRequestedServiceSkills. With all true, that query
        /// cross joins, so IDs repeat: 2 active service rows and 5 skills yield 10 entries, each
        /// skill twice. A failed query gives an empty list, not null.
        /// </summary>
        public List<string> GetRequestedSkills(string idScalesServices, bool all)
        {
            List<string> list = new System.Collections.Generic.List<string>();

            System.Data.DataTable dtSkilsRequest = DBGetRequestedServiceSkills(idScalesServices, all);

            if (dtSkilsRequest == null)
                return list;

            foreach (System.Data.DataRow drr in dtSkilsRequest.Rows)
            {
                list.Add(drr["skillID"].ToString());
            }

            // The table was only read into the list, so it is disposed before returning.
            dtSkilsRequest.Dispose();

            return list;
        }

        /// <summary>
        /// Lists employees holding the skill through a link whose deletedAt is null; null and a log
        /// entry when no table comes back.
        /// </summary>
        public DataTable GetEmployeeBySkill(string idSkill)
        {
            string sql = string.Format(this.SQL_Get_EmployeeBySkill, SqlText(idSkill));

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error select Devices!");
            return null;
        }

        /// <summary>
        /// Skill holders with no active Scale row on the given date, which is written by
        /// Parameters.DateTimeToString; distinct keeps one row per employee when several links
        /// match.
        /// </summary>
        public DataTable GetEmployeeBySkillNotWorking(string idSkill, DateTime date)
        {
            string sql = "SELECT distinct(e.idEmployees),number,name,idDepartment,idProfile,initials, e.id_ScalesServices,idSuperior FROM Employees e, EmployeeSkill es WHERE es.deletedAt IS NULL AND e.idEmployees=es.idEmployee AND es.idSkill= '{0}' AND e.idEmployees NOT IN (SELECT sc.idEmployees FROM Scale sc WHERE sc.deletedAt IS NULL AND sc.date = '{1}')";
            sql = string.Format(sql, SqlText(idSkill), Parameters.DateTimeToString(date, false));

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error select!");
            return null;
        }

        /// <summary>
        /// Builds the same date-filtered query as GetEmployeeBySkillNotWorking and returns its
        /// first table, or null after logging.
        /// </summary>
        public DataTable GetEmployeeNotWorkingSkill(string idSkill, DateTime date)
        {
            string sql = "SELECT distinct(e.idEmployees),number,name,idDepartment,idProfile,initials, e.id_ScalesServices,idSuperior FROM Employees e, EmployeeSkill es WHERE es.deletedAt IS NULL AND e.idEmployees=es.idEmployee AND es.idSkill= '{0}' AND e.idEmployees NOT IN (SELECT sc.idEmployees FROM Scale sc WHERE sc.deletedAt IS NULL AND sc.date = '{1}')";
            sql = string.Format(sql, SqlText(idSkill), Parameters.DateTimeToString(date, false));

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error select!");
            return null;
        }

        /// <summary>
        /// Returns holders of the skill who have no active Scale row on any date. Both lists are
        /// fetched and compared in memory: holders {A, B, C} and scheduled {B} give A and C.
        /// </summary>
        public DataTable GetEmployeeNotWorkingSkillNoDate(string idSkill)
        {
            DataTable dtEmpWithSkill = new DataTable();

            string sql = "SELECT distinct(e.idEmployees),number,name,idDepartment,idProfile,initials, e.id_ScalesServices,idSuperior FROM Employees e, EmployeeSkill es WHERE es.deletedAt IS NULL AND e.idEmployees=es.idEmployee AND es.idSkill= '{0}'";
            sql = string.Format(sql, SqlText(idSkill));

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    dtEmpWithSkill = ds.Tables[0];
                }
            }

            // Every employee with at least one active Scale row, on any date.
            DataTable dtAllEmp = new DataTable();

            sql = "SELECT distinct(e.idEmployees),number,name,idDepartment,idProfile,initials, e.id_ScalesServices,idSuperior FROM Employees e, Scale sc WHERE sc.deletedAt IS NULL AND sc.idEmployees=e.idEmployees";

            ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    dtAllEmp = ds.Tables[0];
                }
            }

            // Copy then Clear keeps the scheduled table's columns with no rows, so holder rows,
            // which share the same column list, can be added by ItemArray.
            DataTable dtEmployeeNotWorkingSkill = dtAllEmp.Copy();
            dtEmployeeNotWorkingSkill.Clear();

            if (dtEmpWithSkill != null && dtAllEmp != null)
            {
                // Nested scan compares IDs as strings; cost grows with holders times scheduled
                // employees.
                for (int e = 0; e < dtEmpWithSkill.Rows.Count; e++)
                {
                    Boolean encontrado = false;

                    for (int i = 0; i < dtAllEmp.Rows.Count; i++)
                    {
                        if (dtAllEmp.Rows[i]["idEmployees"].ToString() == dtEmpWithSkill.Rows[e]["idEmployees"].ToString())
                        {
                            encontrado = true;
                            break;
                        }
                    }
                    if (!encontrado)
                    {
                        dtEmployeeNotWorkingSkill.Rows.Add(dtEmpWithSkill.Rows[e].ItemArray);
                    }
                }
            }

            return dtEmployeeNotWorkingSkill;
        }

        /// <summary>
        /// Returns employees holding any active skill who have no active Scale row on the given
        /// date, using the same in-memory comparison as GetEmployeeNotWorkingSkillNoDate.
        /// </summary>
        public DataTable GetEmployeeNotWorkingAnySkill(DateTime date)
        {
            DataTable dtAllEmpWithSkills = new DataTable();

            //Get all employees with skills on system
            string sql = "SELECT distinct(e.idEmployees),number,name,idDepartment,idProfile,initials, e.id_ScalesServices,idSuperior FROM Employees e, EmployeeSkill es WHERE es.deletedAt IS NULL AND e.idEmployees=es.idEmployee";

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    dtAllEmpWithSkills = ds.Tables[0];
                }
            }

            // Employees scheduled on the date; an employee with several Scale rows that day
            // appears once because of distinct.
            DataTable dtAllEmpWorking = new DataTable();

            //get employee of the day
            sql = "SELECT distinct(e.idEmployees),number,name,idDepartment,idProfile,initials, e.id_ScalesServices,idSuperior FROM Employees e, Scale sc WHERE sc.deletedAt IS NULL AND sc.idEmployees=e.idEmployees AND sc.date='{0}'";
            sql = string.Format(sql, Parameters.DateTimeToString(date, false));
            ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    dtAllEmpWorking = ds.Tables[0];
                }
            }

            DataTable dtEmployeeNotWorkingSkill = dtAllEmpWorking.Copy();
            dtEmployeeNotWorkingSkill.Clear();

            // Holders {A, B} with only B scheduled that day leave A in the result.
            if (dtAllEmpWithSkills != null && dtAllEmpWorking != null)
            {
                for (int e = 0; e < dtAllEmpWithSkills.Rows.Count; e++)
                {
                    Boolean encontrado = false;

                    for (int i = 0; i < dtAllEmpWorking.Rows.Count; i++)
                    {
                        if (dtAllEmpWorking.Rows[i]["idEmployees"].ToString() == dtAllEmpWithSkills.Rows[e]["idEmployees"].ToString())
                        {
                            encontrado = true;
                            break;
                        }
                    }
                    if (!encontrado)
                    {
                        dtEmployeeNotWorkingSkill.Rows.Add(dtAllEmpWithSkills.Rows[e].ItemArray);
                    }
                }
            }

            return dtEmployeeNotWorkingSkill;
        }

        /// <summary>
        /// Returns every employee with at least one active skill link, with no Scale filter; null
        /// and a log entry when no table comes back.
        /// </summary>
        public DataTable GetEmployeeNotWorkingAnySkillNoDate()
        {
            string sql = "SELECT distinct(e.idEmployees),number,name,idDepartment,idProfile,initials, e.id_ScalesServices,idSuperior FROM Employees e, EmployeeSkill es WHERE es.deletedAt IS NULL AND e.idEmployees=es.idEmployee";

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        public DataTable GetSkillByEmployee(string idEmp)
        {
            string sql = string.Format(this.SQL_Get_SkillByEmployee, SqlText(idEmp));

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        public DataTable GetAllSkills()
        {
            // The query has no placeholders, so Format returns it unchanged.
            string sql = string.Format(this.SQL_Get_AllSkills);

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Skills linked to the service; only the skill's deletedAt is filtered, not the link's.
        /// </summary>
        public DataTable GetAllSkillsByService(string idServ)
        {
            string sql = string.Format(this.SQL_Get_SkillsByService, SqlText(idServ));

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Maps idSkill to name for the service. Unlike the table readers, a failed query gives an
        /// empty dictionary instead of null. Dictionary.Add throws if the query returns the same
        /// idSkill twice, as when two rows link one skill to the service.
        /// </summary>
        public Dictionary<string, string> GetSkillsDictByService(string idServ)
        {
            DataTable dataTable = null;
            Dictionary<string, string> dict = new Dictionary<string, string>();

            string sql = string.Format(this.SQL_Get_SkillsByService, SqlText(idServ));

            DataSet ds = GetFromDB(sql);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    dataTable = ds.Tables[0];
                }
            }

            if (dataTable != null)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                    dict.Add(dataTable.Rows[i]["idSkill"].ToString(), dataTable.Rows[i]["name"].ToString());
            }

            return dict;
        }
        #endregion

        #region INSERT
        /// <summary>
        /// Adds one link with the recicle date and a creation stamp from
        /// Parameters.DateTimeNowToString; returns 0 whatever ExecuteScalar yields.
        /// </summary>
        public int InsertSkill(string idSkill, string idEmployee, DateTime recicleDate)
        {

            string sql = string.Format(this.SQL_Insert_Skill, SqlText(idSkill), SqlText(idEmployee), Parameters.DateTimeToString(recicleDate, false), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
            return 0;
        }

        /// <summary>
        /// Adds one service-skill link stamped with the current time; returns 0.
        /// </summary>
        private int InsertSkillService(string idSkill, string idServ)
        {
            string sql = string.Format(this.SQL_Insert_Skill_Service, SqlText(idSkill), SqlText(idServ), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
            return 0;
        }

        /// <summary>
        /// With all false, each active link of the service is joined to its own skill. With all
        /// true, a CROSS JOIN pairs every active link with every skill, so skillID then covers all
        /// skills, repeated once per link, and a service with no links still returns no rows.
        /// </summary>
        public DataTable DBGetRequestedServiceSkills(string idScalesServices, bool all)
        {
            string sSQL;
            if (all)

                sSQL = "  SELECT     ssk.idScalesServicesSkills, ssk.idSkill, ssk.id_ScalesServices, s.name AS 'skillName', s.idSkill AS 'skillID' FROM ScalesServicesSkills AS ssk CROSS JOIN Skill AS s WHERE ssk.deletedAt IS NULL AND (ssk.id_ScalesServices = '" + SqlText(idScalesServices) + "')";
            else
                sSQL = @"SELECT     ssk.idScalesServicesSkills, ssk.idSkill, ssk.id_ScalesServices, s.name AS 'skillName', s.idSkill AS 'skillID' FROM ScalesServicesSkills AS ssk JOIN Skill s on(s.idSkill=ssk.idSkill) WHERE ssk.deletedAt IS NULL AND (ssk.id_ScalesServices = '" + SqlText(idScalesServices) + "')";
            DataSet ds = GetFromDB(sSQL);

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            Log.Info(sSQL);
            Log.Error("Error select !");
            return null;
        }
        #endregion

        #region DELETE

        /// <summary>
        /// Soft-deletes every active skill link of the employee by setting deletedAt to now; rows
        /// already deleted keep their old stamp. Returns 0.
        /// </summary>
        public int DelSkillsOfEmployee(string idEmp)
        {
            string sql = string.Format(this.SQL_Del_SkillOfEmployee, SqlText(idEmp), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
            return 0;
        }

        /// <summary>
        /// Soft-deletes every active skill link of the service in the same way; returns 0.
        /// </summary>
        private int DelSkillsOfService(string idServ)
        {
            string sql = string.Format(this.SQL_Del_SkillOfService, SqlText(idServ), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
            return 0;
        }

        #endregion
        #endregion METHODS
    }
}
