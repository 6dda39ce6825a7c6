/*
 * Stores warnings for employees in SQL Server and tracks who receives, reads and downloads them.
 * Warnings are linked to employees, departments, scales services, skills and attached documents.
 * Every statement is built as text, with string values passed through EscapeSql and dates
 * formatted by Parameters. It runs through helpers inherited from MainObject. Rows are never
 * removed: deletes stamp deletedAt, and reads filter on deletedAt IS NULL. Update methods replace
 * a warning's links by soft-deleting the live rows and inserting new rows with fresh GUIDs. They
 * report the failed stage through codes: -1 for employees, -2 for services or skills, -3 for the
 * message update.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using static time.track.utils.Shared;

namespace Data {
    /// <summary>
    /// Data access for warnings, built on MainObject, which supplies the connection, ExecuteScalar,
    /// ExecuteNonQuery, GetFromDB, GetFromDBDataTable and Log.
    /// </summary>
    public class Warnings : MainObject {

        /// <summary>
        /// Used only by UpdateWarning, to turn a list of scales service ids into the employee ids
        /// that should receive the warning.
        /// </summary>
        scalesServices scales;

        /// <summary>
        /// Sets this object's connection first, then builds the scales helper from the same
        /// connection string, so both query the same database.
        /// </summary>
        public Warnings(string conn) {
            SetConnection(conn);

            scales = new scalesServices(conn);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, for example
        /// O'Brien becomes O''Brien. A null value comes back as null, and string.Format renders it
        /// as an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value) {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated id list into a quoted SQL IN list. Each item is trimmed, and one
        /// pair of wrapping quotes is removed and its doubled quotes undone. The item is then
        /// escaped and re-quoted. For example a, 'b' becomes 'a','b', and an input of only ""
        /// becomes ''. A null list throws on Split, so callers pass an empty string instead.
        /// </summary>
        private static string ToSqlInList(string list) {
            string[] parts = list.Split(',');
            for (int i = 0; i < parts.Length; i++) {
                string item = parts[i].Trim();
                // Items that are already quoted are unwrapped first, so quoting them again does
                // not double the quotes.
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'') {
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                parts[i] = "'" + EscapeSql(item) + "'";
            }
            return string.Join(",", parts);
        }

        /// <summary>
        ///     Inserta un Warning con Deps.
        /// </summary>
        public string InsertWarningAndEmployeeDeps(string title, string description, DateTime publishDate, DateTime entryDate, DataTable employeesIds, string idEmployees) {

            // InsertWarning returns either the new GUID or the literal "-1", so the string
            // comparison is the success test.
            string AddWarningResult = InsertWarning(title, description, publishDate, entryDate, idEmployees);
            if (AddWarningResult != "-1") {

                // The employee rows point at the GUID just created, so this has to run after the
                // warning insert.
                int addEmployeeResult = AddEmployeeWarningWithDataTable(employeesIds, AddWarningResult);

                if (addEmployeeResult < 0)
                    return "-1";

                return AddWarningResult;
            }

            return "-1";
        }

        /// <summary>
        ///     Actualiza un Warning con categorias por empleados.
        /// </summary>
        public int UpdateWarningCat(string idWarning, string title, string description, DateTime publishDate, DataTable employeesIds, string idSkill) {

            // Same sequence as UpdateWarning, but the recipients are given directly and a single
            // skill id replaces the service links.
            int UpdateWarring = UpdateWarningMessage(idWarning, title, description, publishDate);

            if (UpdateWarring == 0) {

                // Live recipient links are soft-deleted before the new ones are inserted, so a
                // warning never keeps old and new links live at the same time.
                int DeleteEmployees = DeleteEmployeesWarnings(idWarning);

                if (DeleteEmployees != 0)
                    return -1;

                // This check runs after the old links were already soft-deleted, so on this path
                // the warning is left with no live recipients and -1 is returned.
                if (employeesIds.Rows.Count == 0)
                    return -1;

                int addEmployeeResult = AddEmployeeWarningWithDataTable(employeesIds, idWarning);

                if (addEmployeeResult < 0)
                    return -1;

                // The service links are soft-deleted and their result is not checked. A
                // category-based warning therefore keeps only skill links.
                DeleteScalesServicesWarnings(idWarning);

                int DeleteSkills = DeleteSkillsWarnings(idWarning);

                if (DeleteSkills != 0)
                    return -2;

                // Only one skill id is linked per update.
                int addSkillresult = AddSkillsWarnings(idSkill, idWarning);

                if (addSkillresult < 0)
                    return -2;

                return 0;

            } else {
                return -3;
            }
        }

        /// <summary>
        ///     Actualiza un Warning con departmentos por empleados.
        /// </summary>
        public int UpdateWarningDeps(string idWarning, string title, string description, DateTime publishDate, DataTable employeesIds) {

            // Replaces only the message and the recipient list. Department, service and skill
            // links are left untouched.
            int UpdateWarring = UpdateWarningMessage(idWarning, title, description, publishDate);
            if (UpdateWarring == 0) {

                int DeleteEmployees = DeleteEmployeesWarnings(idWarning);

                if (DeleteEmployees != 0)
                    return -1;

                int addEmployeeResult = AddEmployeeWarningWithDataTable(employeesIds, idWarning);

                if (addEmployeeResult < 0)
                    return -1;
                return 0;
            } else {
                return -3;
            }
        }

        /// <summary>
        ///     Actualiza un Warning por servicio.
        /// </summary>
        public int UpdateWarning(string idWarning, string title, string description, DateTime publishDate, ArrayList idServicesAList) {

            // Replaces the message, then rebuilds recipients from the given scales services.
            // Returns 0 on success, -1 if the employee stage fails, -2 if the service stage fails,
            // and -3 if the message update fails.
            int UpdateWarring = UpdateWarningMessage(idWarning, title, description, publishDate);

            if (UpdateWarring == 0) {

                int DeleteEmployees = DeleteEmployeesWarnings(idWarning);

                if (DeleteEmployees != 0)
                    return -1;

                // Recipients are resolved from the services before any service links change. Null
                // or an empty table stops the update with -1, after the old recipient links are
                // already soft-deleted.
                DataTable dtEmployees = scales.GetEmployeesIdByScalesServices(idServicesAList);

                if (dtEmployees == null)
                    return -1;

                if (dtEmployees.Rows.Count == 0)
                    return -1;

                int addEmployeeResult = AddEmployeeWarningWithDataTable(dtEmployees, idWarning);

                if (addEmployeeResult < 0)
                    return -1;

                // The service links are replaced after the recipients, so the stored services
                // match the list that produced the new employee links.
                int DeleteScalesServices = DeleteScalesServicesWarnings(idWarning);

                if (DeleteScalesServices != 0)
                    return -2;

                int addScalesServices = AddScalesServicesWarnings(idServicesAList, idWarning);

                if (addScalesServices < 0)
                    return -2;

                return 0;

            } else {
                return -3;
            }
        }

        /// <summary>
        ///     Agrega un nuevo Warning en la base de datos.
        /// </summary>
        public string InsertWarning(string title, string description, DateTime publishDate, DateTime entryDate, string idEmployees) {

            // The id is generated here rather than by the database, so the caller gets it back
            // without reading the row again.
            string idWarning = System.Guid.NewGuid().ToString();

            // idEmployees is stored on the warning row itself. GetWarningsByDate joins it to
            // Employees for a name, and GetWarningsByEmployee matches warnings on it.
            string sqlquery = string.Format(
                " INSERT INTO Warnings (idWarnings, title,description,publishDate,entryDate, createdAt, idEmployees) VALUES(" +
                "'{0}','{1}','{2}','{3}', '{4}', '{5}', '{6}') ", idWarning, EscapeSql(title),
                EscapeSql(description), Parameters.DateTimeToString(publishDate), Parameters.DateTimeToString(entryDate), Parameters.DateTimeNowToString(), EscapeSql(idEmployees));

            // A result of zero or more counts as success and yields the GUID; anything negative
            // yields "-1".
            if (ExecuteScalar(sqlquery) >= 0) {
                return idWarning;
            }
            else
                return "-1";

        }

        /// <summary>
        ///     Actualiza un Warning.
        /// </summary>
        public int UpdateWarningMessage(string idWarning, string title, string description, DateTime publishDate) {

            // The format indexes are out of order: {3} is the id in the WHERE clause and {4} is
            // the updatedAt timestamp.
            string sqlquery = string.Format(" UPDATE [Warnings] SET [title] ='{0}', [description] = '{1}', [publishDate] = '{2}', updatedAt = '{4}' WHERE Warnings.idWarnings='{3}'",
                EscapeSql(title), EscapeSql(description), Parameters.DateTimeToString(publishDate), EscapeSql(idWarning), Parameters.DateTimeNowToString());

            // The ExecuteScalar result is discarded, and 0 is returned after the statement runs.
            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///     Obtiene todos los Warnings, indicando si fueron enviados al empleado.
        /// </summary>
        public DataTable GetAllWarnings(string idEmployees) {

            // SET DATEFORMAT ymd makes SQL Server read date strings as year-month-day. SendToMe is
            // the text 'TRUE' when a live EmployeeWarnings row links this employee to the warning,
            // otherwise 'FALSE'. Every non-deleted warning is returned, oldest publishDate first.
            string sqlQuery = "SET DATEFORMAT ymd " +
                " SELECT w.*, CASE WHEN EXISTS (SELECT ew.idWarnings FROM EmployeeWarnings ew WHERE ew.deletedAt IS NULL AND ew.idEmployees = '" + EscapeSql(idEmployees) + "' AND ew.idWarnings = w.idWarnings) THEN 'TRUE' ELSE 'FALSE' END AS SendToMe" +

                " FROM Warnings w" +
                " WHERE w.deletedAt IS NULL ORDER BY w.publishDate, w.title ";


            // The same fallback appears in every GetFromDB reader here: the first table is
            // returned if there is one. Otherwise the query is logged and null is returned.
            DataSet ds = GetFromDB(sqlQuery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlQuery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///     Obtiene los warnings publicados hasta la fecha
        /// </summary>
        public DataTable GetWarningsByDate(DateTime date, int numberOfRegisters) {

            // A positive count becomes a TOP clause; for example 5 gives "TOP 5 ". Zero or a
            // negative count leaves it empty, so every matching row is returned.
            string top = "";
            if (numberOfRegisters > 0) {
                top = $"TOP {numberOfRegisters} ";
            }
            // Only warnings published strictly before date are returned, newest first. The LEFT
            // JOIN keeps warnings whose stored employee is missing or deleted, and ISNULL gives
            // them an empty name.
            string sqlQuery = "SET DATEFORMAT ymd " +
                $"SELECT {top} w.*, ISNULL(e.name, '') as name\r\n" +
                "                FROM Warnings w\r\n" +
                "                LEFT JOIN Employees e ON w.idEmployees = e.idEmployees AND e.deletedAt IS NULL\r\n" +
                "                WHERE w.deletedAt IS NULL AND w.publishDate < '" + Parameters.DateTimeToString(date) + "'\r\n" +
                "                ORDER BY w.publishDate DESC, w.title ";


            DataSet ds = GetFromDB(sqlQuery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlQuery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        /// Obtiene los Warnings publicados hasta la fecha para un empleado.
        /// </summary>
        public DataTable GetWarningsByDateAndEmployee(DateTime date, string idEmployees, int numberOfRegisters) {

            // Same TOP rule as GetWarningsByDate: a count of zero or less returns every row.
            string top = "";
            if (numberOfRegisters > 0) {
                top = $"TOP {numberOfRegisters} ";
            }
            // The ew conditions in the WHERE clause drop the rows the LEFT JOIN would add without
            // a link. So only warnings with a live link for this employee come back. They include
            // ew.idEmployeeWarnings, which UpdateWarningsEmployeesReaded expects, and the readed
            // flag.
            string sqlQuery = $"SET DATEFORMAT ymd \r\n" +
                $"            SELECT {top} w.*, ew.idEmployeeWarnings, ew.readed, ew.dateReaded, ISNULL(e.name, '') as name\r\n\r\n" +

                "            FROM Warnings w\r\n" +
                "			LEFT JOIN EmployeeWarnings ew ON ew.idWarnings = w.idWarnings\r\n" +
                "			LEFT JOIN Employees e ON w.idEmployees = e.idEmployees AND e.deletedAt IS NULL\r\n" +
                "\r\n" +
                "            WHERE w.deletedAt IS NULL AND ew.deletedAt IS NULL AND w.publishDate < '" + Parameters.DateTimeToString(date) + "' AND ew.idEmployees = '" + EscapeSql(idEmployees) + "'\r\n" +
                "\r\n" +
                "            ORDER BY w.publishDate DESC, w.title";


            DataSet ds = GetFromDB(sqlQuery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlQuery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///     Obtiene los detalles de un Warning.
        /// </summary>
        public DataTable GetWarningById(string idWarnings) {


            // Reads a single warning by id. If the id is unknown or soft-deleted, the result is an
            // empty table, not null.
            string sqlquery = string.Format(" SELECT idWarnings,title,description,publishDate,entryDate FROM Warnings WHERE deletedAt IS NULL AND Warnings.idWarnings='{0}'",
                EscapeSql(idWarnings));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlquery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///     Obtiene los detalles de un Warning por fecha de publicación.
        /// </summary>
        public DataTable GetWarningByublishDate(DateTime InitDate, DateTime EndDate) {

            // BETWEEN includes both bounds, so warnings published exactly at InitDate or EndDate
            // are included.
            string sqlquery = string.Format("SET DATEFORMAT ymd SELECT idWarnings,title,description,publishDate,entryDate FROM Warnings WHERE deletedAt IS NULL AND publishDate BETWEEN '{0}' AND '{1}'",
                Parameters.DateTimeToString(InitDate), Parameters.DateTimeToString(EndDate));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlquery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///		Inserta empleados con warnings por DataTable en la base de datos
        /// </summary>
        private int AddEmployeeWarningWithDataTable(DataTable employeesIds, string AddWarningResult) {
            // Insertar
            string sqlquery = string.Empty;
            // One INSERT per row is joined with semicolons into a single batch, so the whole table
            // is sent in one ExecuteScalar call. For example, three rows give three INSERTs, each
            // with its own GUID. Each row must have an idEmployees column.
            for (int i = 0; i < employeesIds.Rows.Count; i++) {

                string idEmployeeWarnings = System.Guid.NewGuid().ToString();

                // New links start with active 1 and readed 0. MarkWarning later sets active to 2
                // and DeactivateWarning sets it to 3.
                sqlquery +=
                    string.Format("INSERT INTO EmployeeWarnings (idEmployeeWarnings, idEmployees, idWarnings, active, createdAt, readed) VALUES " +

                    "('{0}', '{1}', '{2}', '{3}', '{4}', '0');",
                    idEmployeeWarnings, EscapeSql(employeesIds.Rows[i]["idEmployees"].ToString()),
                    EscapeSql(AddWarningResult), 1, Parameters.DateTimeNowToString());
            }

            // The batch result is not checked, and 0 is returned, so callers' negative-result
            // branches are not reached from here.
            ExecuteScalar(sqlquery);

            return 0;
        }

        /// <summary>
        ///     Obtiene los departamentos de un Warning.
        /// </summary>
        public DataTable GetDepsByWarnings(string idWarnings) {

            // The format string is filled in on the next line, with the escaped id as its only
            // argument.
            string sqlquery = " SELECT idDepartment FROM WarningsDepartments WHERE deletedAt IS NULL AND idWarnings='{0}'";

            sqlquery = string.Format(sqlquery, EscapeSql(idWarnings));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlquery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///     Obtiene los servicios de un Warning.
        /// </summary>
        public DataTable GetServicesByWarnings(string idWarnings) {

            string sqlquery = string.Format(" SELECT id_ScalesServices FROM ScalesServicesWarnings WHERE deletedAt IS NULL AND idWarnings= '{0}'",
                EscapeSql(idWarnings));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlquery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///     Obtiene las habilidades de un Warning.
        /// </summary>
        public DataTable GetSkillsByWarnings(string idWarnings) {

            string sqlquery = string.Format(" SELECT idSkills FROM SkillsWarnings WHERE deletedAt IS NULL AND idWarnings= '{0}'", EscapeSql(idWarnings));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlquery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///     Obtiene los empleados activos de un Warning.
        /// </summary>
        public DataTable GetEmployeesByWarning(string idWarning) {

            // Only links with active 1 count, so employees whose link was marked (2) or
            // deactivated (3) are left out.
            string sqlquery = string.Format(" SELECT e.[idEmployees], [number], [name] FROM Employees as e, EmployeeWarnings as ew WHERE ew.deletedAt IS NULL AND e.idEmployees=ew.idEmployees AND ew.idWarnings= '{0}' AND ew.active = 1 ",
                EscapeSql(idWarning));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlquery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///     Lista de warnings
        /// </summary>
        public DataTable GetEmployeeWarnings(string idEmployees) {

            // Rows with active 3, set by DeactivateWarning, are excluded; marked rows (2) still
            // appear. Results are sorted newest publishDate first.
            string sqlquery = string.Format(" SELECT [EmployeeWarnings].idEmployees, [EmployeeWarnings].active, [Warnings].idWarnings, [Warnings].title, [Warnings].description, [Warnings].publishDate, [Warnings].entryDate FROM [Warnings], [EmployeeWarnings] WHERE Warnings.deletedAt IS NULL AND [EmployeeWarnings].idWarnings=[Warnings].idWarnings AND [EmployeeWarnings].idEmployees= '{0}' AND [EmployeeWarnings].active!=3 ORDER BY publishDate DESC",
                EscapeSql(idEmployees));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            Log.Info(sqlquery);
            Log.Error("Error select !");

            return null;
        }

        /// <summary>
        ///		Desactiva un Warning por empleado
        /// </summary>
        public int DeactivateWarning(string idEmployee, string idWarning) {

            // Sets active to 3 on every link for this employee and warning pair.
            // GetEmployeeWarnings then hides the warning, and GetEmployeesByWarning no longer
            // lists the employee.
            string sqlquery = string.Format(" UPDATE [EmployeeWarnings] SET active= '{0}', updatedAt = '{3}' WHERE idEmployees='{1}' AND idWarnings='{2}'",
                3, EscapeSql(idEmployee), EscapeSql(idWarning), Parameters.DateTimeNowToString());

            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///		Marca EmployeeWarning en la base de datos
        /// </summary>
        public int MarkWarning(string idEmployee, string idWarning) {

            // Sets active to 2. The warning still appears in GetEmployeeWarnings but drops out of
            // GetEmployeesByWarning, which lists only active 1.
            string sqlquery = string.Format(" UPDATE [EmployeeWarnings] SET active= '{0}', updatedAt = '{3}' WHERE idEmployees='{1}' AND idWarnings='{2}'",
                2, EscapeSql(idEmployee), EscapeSql(idWarning), Parameters.DateTimeNowToString());

            ExecuteScalar(sqlquery);

            return 0;
        }

        /// <summary>
        ///		Elimina los empleados del Warning
        /// </summary>
        public int DeleteEmployeesWarnings(string idWarning) {

            // Only rows that are still live get stamped, so links deleted earlier keep their
            // original deletedAt.
            string sqlquery = string.Format(" UPDATE EmployeeWarnings SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings= '{0}'", EscapeSql(idWarning), Parameters.DateTimeNowToString());

            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///     Eliminar el Warnings por id.
        /// </summary>
        public int DeleteWarnings(string idWarning) {

            // One batch soft-deletes the recipient links, then the department links, then the
            // warning, all with the same timestamp. Service, skill and document rows are not part
            // of this batch.
            string sqlquery = string.Format("UPDATE EmployeeWarnings SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings= '{0}'; UPDATE WarningsDepartments SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings= '{0}'; UPDATE Warnings SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings= '{0}'",
                EscapeSql(idWarning), Parameters.DateTimeNowToString());

            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///		Inserta ScalesServicesWarnings por ArrayList en la base de datos
        /// </summary>
        private int AddScalesServicesWarnings(ArrayList idServicesAList, string AddWarningResult) {

            // Unlike the employee batch, these INSERTs are joined without semicolons. Each one
            // starts with a space, so the statements stay separate in the T-SQL batch.
            string sqlquery = string.Empty;

            foreach (var idScalesServices in idServicesAList) {

                // Each service gets its own link row and GUID. A null list entry becomes an empty
                // id literal.
                string idScalesServicesWarnings = System.Guid.NewGuid().ToString();

                sqlquery +=
                    string.Format(" INSERT INTO ScalesServicesWarnings (idScalesServicesWarnings, idWarnings, id_ScalesServices, createdAt) VALUES " +

                    "('{0}','{1}','{2}', '{3}')",
                    idScalesServicesWarnings, EscapeSql(AddWarningResult), EscapeSql(idScalesServices?.ToString()), Parameters.DateTimeNowToString());
            }

            ExecuteScalar(sqlquery);

            return 0;
        }

        /// <summary>
        ///     Eliminar ScalesServicesWarnings por el id de Warning.
        /// </summary>
        public int DeleteScalesServicesWarnings(string idWarning) {

            string sqlquery = string.Format(" UPDATE ScalesServicesWarnings SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings= '{0}'", EscapeSql(idWarning), Parameters.DateTimeNowToString());
            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///     Eliminar Deps por el id de Warning.
        /// </summary>
        public int DeleteDepsWarnings(string idWarning) {

            // The format string is filled in on the next line with the escaped id and the current
            // timestamp.
            string sqlquery = " UPDATE WarningsDepartments SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings='{0}'";

            sqlquery = string.Format(sqlquery, EscapeSql(idWarning), Parameters.DateTimeNowToString());

            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///     Elimina las habilidades del Warning
        /// </summary>
        private int DeleteSkillsWarnings(string idWarning) {

            string sqlquery = string.Format(" UPDATE SkillsWarnings SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings= '{0}'",
                EscapeSql(idWarning), Parameters.DateTimeNowToString());

            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///     Agregar las habilidades por el id de Warning.
        /// </summary>
        private int AddSkillsWarnings(string idSkill, string idWarning) {

            // Links exactly one skill to the warning per call.
            string idSkillsWarnings = System.Guid.NewGuid().ToString();

            string sqlquery = string.Format(" INSERT INTO SkillsWarnings (idSkillsWarnings, idWarnings,idSkills, createdAt) VALUES " +
                "('{0}', '{1}', '{2}', '{3}')", idSkillsWarnings, EscapeSql(idWarning), EscapeSql(idSkill), Parameters.DateTimeNowToString());
            ExecuteScalar(sqlquery);
            return 0;
        }

        /// <summary>
        ///		Inserta el documento en la base de datos
        /// </summary>
        public int addWarningsDocuments(string filename, byte[] file, string idWarnings, DataTable dtEmployees) {

            // A non-empty filename, a non-null file and a non-empty idWarnings mean insert. Any
            // other combination falls through to the delete branch.
            if (filename != "" && file != null && idWarnings != "") {

                string idWarningsDocuments = System.Guid.NewGuid().ToString();

                // Insertar
                string sqlquery =
                    string.Format("INSERT INTO WarningsDocuments (idWarningsDocuments, [idWarnings], [documentName], [documentBytes], createdAt) VALUES " +

                    "('{0}', '{1}', '{2}', {3}, '{4}')",
                    idWarningsDocuments, EscapeSql(idWarnings), EscapeSql(filename), "@documentBytes", Parameters.DateTimeNowToString());

                try {
                    // VarBinary sized to the file length, so the whole byte array is sent as the
                    // parameter value.
                    SqlParameter fileData = new SqlParameter("@documentBytes", System.Data.SqlDbType.VarBinary, file.Length) {
                        Value = file
                    };

                    using (SqlCommand cmd = new SqlCommand(sqlquery)) {

                        cmd.Parameters.Add(fileData);

                        ExecuteNonQuery(cmd);
                    }

                    // The per-employee rows run after the document insert because they reference
                    // idWarningsDocuments. An exception in either step is logged and returns -1,
                    // and the document row already written stays in place.
                    AddWarningsDocumentsEmployees(dtEmployees, idWarningsDocuments);

                } catch (Exception ex) {
                    Log.Info(sqlquery);
                    Log.Error("Error addWarningsDocuments!", ex);
                    return -1;
                }

                return 0;

            } else {

                // Eliminar
                string sqlquery = String.Format("UPDATE WarningsDocuments SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings = '{0}'", EscapeSql(idWarnings), Parameters.DateTimeNowToString());

                // A filename with a null file or an empty idWarnings narrows the delete to
                // documents with that name. For example, "a.pdf" with a null file removes only the
                // live a.pdf rows.
                if (filename != "") {
                    sqlquery = String.Format("UPDATE WarningsDocuments SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarnings = '{0}' AND documentName = '{2}' ", EscapeSql(idWarnings), Parameters.DateTimeNowToString(), EscapeSql(filename));
                }

                ExecuteScalar(sqlquery);
                return 0;
            }
        }

        /// <summary>
        ///		Elimina el documento de la base de datos (por idWarningsDocuments)
        /// </summary>
        public void deleteWarningsDocuments(string idWarningsDocuments) {
            // Eliminar
            string sqlquery = String.Format("UPDATE WarningsDocuments SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idWarningsDocuments = '{0}'", EscapeSql(idWarningsDocuments), Parameters.DateTimeNowToString());
            // Soft-deletes one document by its own id. The WarningsDocumentsEmployees rows that
            // point to it are not changed.
            ExecuteScalar(sqlquery);
        }

        /// <summary>
        ///	  Obtener Documentos de WarningsDocuments por Warning
        /// </summary>
        public DataTable getWarningsDocumentsByWarning(string idWarnings) {

            // Returns the stored bytes together with the name. Unlike the other readers, a missing
            // result returns null without logging.
            string sqlquery = String.Format("SELECT idWarningsDocuments, idWarnings, documentBytes, documentName FROM WarningsDocuments WHERE deletedAt IS NULL AND idWarnings = '{0}' ", EscapeSql(idWarnings));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        ///	  Obtener Documentos de WarningsDocuments por Id
        /// </summary>
        public DataTable getWarningsDocumentsById(string idWarningsDocuments) {

            // Same columns as getWarningsDocumentsByWarning, looked up by document id instead of
            // warning id.
            string sqlquery = String.Format("SELECT idWarningsDocuments, idWarnings, documentBytes, documentName FROM WarningsDocuments WHERE deletedAt IS NULL AND idWarningsDocuments = '{0}' ", EscapeSql(idWarningsDocuments));

            DataSet ds = GetFromDB(sqlquery);

            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        ///		Insertar el documento en la base de datos
        /// </summary>
        private int AddWarningsDocumentsEmployees(DataTable employeesIds, string idWarningsDocuments) {
            // Insertar
            string sqlquery = string.Empty;
            // One INSERT per employee is batched with semicolons. Each row starts with download 0
            // and readed 0, and the two Update...Download and Update...Readed methods later set
            // these flags.
            for (int i = 0; i < employeesIds.Rows.Count; i++) {

                sqlquery +=
                    string.Format("INSERT INTO WarningsDocumentsEmployees (id, idWarningsDocuments, idEmployees, download, readed, createdAt) VALUES " +

                    "('{0}', '{1}', '{2}', '0', '0', '{3}');",
                    System.Guid.NewGuid(), EscapeSql(idWarningsDocuments), EscapeSql(employeesIds.Rows[i]["idEmployees"].ToString()), Parameters.DateTimeNowToString());
            }

            // Unlike the other batch inserts here, the ExecuteScalar result is passed straight
            // back. addWarningsDocuments ignores it.
            return ExecuteScalar(sqlquery);
        }

        /// <summary>
        ///		Actualiza el registro, marcando el documento como descargado por el colaborador
        /// </summary>
        public int UpdateWarningsDocumentsEmployeesDownload(string id) {

            // Actualiza
            return ExecuteScalar("SET DATEFORMAT ymd UPDATE WarningsDocumentsEmployees SET download = '1', dateDownload = '" + Parameters.DateTimeNowToString() + "', updatedAt = '" + Parameters.DateTimeNowToString() + "' WHERE id = '" + EscapeSql(id) + "'");
        }

        /// <summary>
        ///		Actualiza el registro, marcando el documento como leido por el colaborador
        /// </summary>
        public int UpdateWarningsDocumentsEmployeesReaded(string id) {

            // Actualiza
            return ExecuteScalar("SET DATEFORMAT ymd UPDATE WarningsDocumentsEmployees SET readed = '1', dateReaded = '" + Parameters.DateTimeNowToString() + "', updatedAt = '" + Parameters.DateTimeNowToString() + "' WHERE id = '" + EscapeSql(id) + "'");
        }

        /// <summary>
        ///		Actualiza el registro, marcando el documento como leido por el colaborador
        /// </summary>
        public int UpdateWarningsEmployeesReaded(string idEmployeeWarnings) {

            // The key is idEmployeeWarnings as returned by GetWarningsByDateAndEmployee, not a
            // document id.
            return ExecuteScalar("SET DATEFORMAT ymd UPDATE EmployeeWarnings SET readed = '1', dateReaded = '" + Parameters.DateTimeNowToString() + "', updatedAt = '" + Parameters.DateTimeNowToString() + "' WHERE idEmployeeWarnings = '" + EscapeSql(idEmployeeWarnings) + "'");
        }

        /// <summary>
        ///		Busca un registro por idWarningsDocuments, idEmployees en la tabla WarningsDocumentsEmployees
        /// </summary>
        public DataTable GetWarningsDocumentsEmployees(string idWarningsDocuments, string idEmployees) {

            // Finds an employee's tracking row for one document. Its id column is what the
            // download and readed updates expect.
            string sqlquery = "SET DATEFORMAT ymd SELECT * FROM WarningsDocumentsEmployees WHERE deletedAt IS NULL AND idWarningsDocuments = '" + EscapeSql(idWarningsDocuments) + "' AND idEmployees = '" + EscapeSql(idEmployees) + "' ";

            return GetFromDBDataTable(sqlquery);
        }

        /// <summary>
        ///		Obtiene el estado de lectura y descarga de los Warnings por empleado en un rango de fechas
        /// </summary>
        public DataTable GetWarningsDocumentsEmployeesByWarnings(string listIdWarnings, string listIdEmployees, DateTime startDate, DateTime endDate) {

            // The employee filter is optional; an empty or null list leaves it out, so every
            // recipient is reported.
            string condEmployees = "";
            if (!String.IsNullOrEmpty(listIdEmployees)) {
                condEmployees = " AND wde.idEmployees in (" + ToSqlInList(listIdEmployees) + ")";
            }

            // The warning list is required. A null or empty value becomes IN (''), which only
            // matches an empty id.
            string inWarnings = ToSqlInList(listIdWarnings ?? string.Empty);

            // The first SELECT covers warnings with documents: one row per document and employee,
            // with download and read data. The second covers warnings with no live document, using
            // EmployeeWarnings and filling in '', 'FALSE' and NULL so the columns line up. In
            // both, a row qualifies when its creation, download or read date falls within the
            // inclusive range. UNION also removes duplicate rows, and the final ORDER BY uses the
            // first SELECT's column names across both parts.
            string sqlquery = "SET DATEFORMAT ymd\r\n" +
                "            SELECT w.title, wd.documentName, wde.download, wde.dateDownload, wde.readed, wde.dateReaded, e.number, e.name, d.name as department\r\n" +
                "            FROM Warnings w, WarningsDocuments wd, WarningsDocumentsEmployees wde, Employees e, Department d\r\n" +
                "            WHERE w.deletedAt IS NULL AND wd.deletedAt IS NULL AND wde.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL\r\n" +
                "            AND e.enable = 'True' AND(e.typeOfApproval = 0 OR e.typeOfApproval = 3 OR e.typeOfApproval = 4)\r\n" +
                "            AND w.idWarnings = wd.idWarnings AND wd.idWarningsDocuments = wde.idWarningsDocuments AND wde.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment\r\n" +
                "            AND w.idWarnings IN (" + inWarnings + ") " + condEmployees + " AND (wde.createdAt BETWEEN '" + Parameters.DateTimeToString(startDate) + "' AND '" + Parameters.DateTimeToString(endDate) + "' OR wde.dateDownload BETWEEN '" + Parameters.DateTimeToString(startDate) + "' AND '" + Parameters.DateTimeToString(endDate) + "' OR wde.dateReaded BETWEEN '" + Parameters.DateTimeToString(startDate) + "' AND '" + Parameters.DateTimeToString(endDate) + "')\r\n" +
                "            \r\n" +
                "            UNION \r\n" +
                "            \r\n" +
                "            SELECT w.title, '' as documentName, 'FALSE' as download, NULL as dateDownload, wde.readed, wde.dateReaded, e.number, e.name, d.name as department\r\n" +
                "            FROM Warnings w, EmployeeWarnings wde, Employees e, Department d\r\n" +
                "            WHERE w.deletedAt IS NULL AND wde.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL\r\n" +
                "            AND e.enable = 'True' AND(e.typeOfApproval = 0 OR e.typeOfApproval = 3 OR e.typeOfApproval = 4)\r\n" +
                "            AND w.idWarnings = wde.idWarnings AND wde.idEmployees = e.idEmployees AND e.idDepartment = d.idDepartment AND w.idWarnings NOT IN (SELECT idWarnings FROM WarningsDocuments WHERE deletedAt IS NULL)\r\n" +
                "            AND w.idWarnings IN (" + inWarnings + ") " + condEmployees + " AND (wde.createdAt BETWEEN '" + Parameters.DateTimeToString(startDate) + "' AND '" + Parameters.DateTimeToString(endDate) + "' OR wde.dateReaded BETWEEN '" + Parameters.DateTimeToString(startDate) + "' AND '" + Parameters.DateTimeToString(endDate) + "')\r\n" +

                "\r\n" +
                "            ORDER BY title, documentName, number";

            return GetFromDBDataTable(sqlquery);
        }

        /// <summary>
        ///     Obtiene los Warnings creados por el empleado o enviados a él
        /// </summary>
        public DataTable GetWarningsByEmployee(string idEmployees) {

            // A warning qualifies if the employee is stored on the warning row or has a live
            // EmployeeWarnings link. SendToMe is fixed to 'TRUE' so the columns match
            // GetAllWarnings, in the same ascending order.
            string sqlQuery = "SET DATEFORMAT ymd " +
                " SELECT *, 'TRUE' as SendToMe FROM Warnings WHERE deletedAt IS NULL AND (idEmployees = '" + EscapeSql(idEmployees) + "' OR (idWarnings in (SELECT idWarnings FROM EmployeeWarnings WHERE deletedAt IS NULL AND idEmployees = '" + EscapeSql(idEmployees) + "'))) ORDER BY publishDate, title ";
            return GetFromDBDataTable(sqlQuery);
        }
    }
}
