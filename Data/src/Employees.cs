/*
 * Data access for employee records: documents, training, pictures, automatic in/out rules,
 * vacation approvals, monthly work resumes and a few single fields, all run through the inherited
 * GetFromDB, ExecuteScalar and ExecuteNonQuery helpers. Reads build a T-SQL string, run it and
 * return the first table, or the whole DataSet for the mobile queries. When no table comes back
 * they log the SQL and return null. Most writes splice values into the SQL through the private
 * Literal helper, which doubles single quotes, while byte arrays and the work resume insert go
 * through SqlParameter objects. The inline read queries skip rows whose deletedAt is set, and the
 * document and training deletes only stamp that column. The two vacation approval methods first
 * call GetEmployeeAllVacationsYear and then update each returned row by its id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.ApplicationBlocks.Data;
using static time.track.utils.Shared;

namespace Data
{
    public partial class Employees : MainObject
	{

        #region RfidCards
        /// <summary>
        /// GetRfidCardsToMobile
        /// </summary>
        /// <returns>RFID cards [DataSet]</returns>
        public DataSet GetRfidCardsToMobile()
        {
            // The query text is a shared constant with no placeholders, so it is run as is. The
            // other three mobile methods below follow the same pattern.
            string sql = SQL_GET_RFIDCardsToMobile;

            DataSet data = GetFromDB(sql);

            // A DataSet with zero tables is treated the same as a null result. Both are logged and
            // turned into a null return, so callers only need a null check.
            if (data != null && data.Tables.Count > 0)
                return data;

            // The SQL is logged at info level before the error, so the failing statement shows up
            // in the log next to it.
            Log.Info(sql);
            Log.Error("Error getting GetRfidCardsToMobile!");
            return null;
        }
        
        /// <summary>
        /// GetEmployeesRfidCardsToMobile
        /// </summary>
        /// <returns>Employees RFID cards [DataSet]</returns>
        public DataSet GetEmployeesRfidCardsToMobile()
        {
            string sql = SQL_GET_EmployeesRFIDCardsToMobile;

            // The whole DataSet is returned rather than its first table, so a caller gets every
            // result set the constant query produces.
            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data;

            Log.Info(sql);
            Log.Error("Error getting GetRfidCardsToMobile!");
            return null;
        }
        
        /// <summary>
        /// GetProfileToMobile
        /// </summary>
        /// <returns>Profiles [DataSet]</returns>
        public DataSet GetProfileToMobile()
        {
            string sql = SQL_GET_ProfileToMobile;

            // The null-or-no-tables check is the only failure signal here. No exception handling
            // wraps GetFromDB in these mobile methods.
            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data;

            Log.Info(sql);
            Log.Error("Error getting GetRfidCardsToMobile!");
            return null;
        }
         
        /// <summary>
        /// GetUserToMobile
        /// </summary>
        /// <returns>Users [DataSet]</returns>
        public DataSet GetUsersToMobile()
        {
            string sql = SQL_GET_UsersToMobile;

            // Same read path as the other mobile queries: a non-empty DataSet is returned
            // unchanged, and anything else is logged and becomes null.
            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data;

            Log.Info(sql);
            Log.Error("Error getting GetRfidCardsToMobile!");
            return null;
        }
        #endregion


        #region EmployeeDocuments
        /// <summary>
        /// Get list of document
        /// </summary>
        /// <param name="idEmployee">idEmployee</param>
        /// <returns></returns>
        public DataTable GetEmployeeDocuments(string idEmployee, string listIdDocumentsType = "")
        {
            // The type filter stays empty unless a list is given, so by default the query returns
            // every live document of the employee regardless of type.
            string listIdType = "";
            // LiteralList quotes and escapes each entry. For example "1, '2'" becomes '1','2' and
            // fits inside the IN clause.
            if(!string.IsNullOrEmpty(listIdDocumentsType))
                listIdType = " AND d.idDocumentsType in (" + LiteralList(listIdDocumentsType) + ") ";

            // The implicit join keeps only documents whose idDocumentsType matches a DocumentsType
            // row, and it exposes that row's name as documentType.
            string sql = @"SELECT d.*, dt.name as documentType FROM [Documents] d, DocumentsType dt WHERE d.deletedAt IS NULL AND d.idDocumentsType = dt.id AND d.[idEmployee] = '" + Literal(idEmployee) + "' " + listIdType;


            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];

            Log.Info(sql);
            Log.Error("Error Get Employee Documents (" + idEmployee + ")!");
            return null;
        }

        /// <summary>
        /// Get document By Id
        /// </summary>
        /// <param name="idDocuments">idDocuments</param>
        /// <returns></returns>
        public DataTable GetEmployeeDocumentsById(string idDocuments)
        {
            // Soft-deleted documents are excluded, so looking up a deleted id gives an empty table
            // rather than null.
            string sql = string.Format(@"SELECT * FROM [Documents] WHERE deletedAt IS NULL AND [idDocuments] = '{0}'", Literal(idDocuments));

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];

            Log.Info(sql);
            Log.Error("Error Get Employee Documents (" + idDocuments + ")!");
            return null;
        }

        /// <summary>
        /// Add new document
        /// </summary>
        /// <param name="idEmployee">idEmployee</param>
        /// <param name="name">name</param>
        /// <param name="path">path</param>
        /// <param name="documentBytes">documentBytes</param>
        public int addEmployeeDocuments(string idEmployee, string name, string path, byte[] documentBytes, DateTime expirationDate, string idDocumentsType)
        {
            // A new GUID is generated here for each call, so two calls with identical data create
            // two separate document rows.
            string idDocuments = Guid.NewGuid().ToString();

            // Name, path, employee, type and bytes are bound as parameters. Only the two
            // timestamps are formatted into the text, and expirationDate goes through
            // DateTimeToString with false.
            string sql = @"INSERT INTO [Documents] (idDocuments, [name], [path], [idEmployee], createdAt, documentBytes, expirationDate, idDocumentsType)
            VALUES(@idDocuments, @name, @path, @idEmployee, '" + Parameters.DateTimeNowToString() + "', @documentBytes, '" + Parameters.DateTimeToString(expirationDate, false) + "', @idDocumentsType)";

            try
            {
                // The VarBinary size is taken from the array length. A null documentBytes fails
                // here inside the try, which is then logged and reported as -1.
                SqlParameter param = new SqlParameter("@documentBytes", SqlDbType.VarBinary, documentBytes.Length) { Value = documentBytes };

                using (SqlCommand cmd = new SqlCommand(sql))
                {
                    cmd.Parameters.Add(param);
                    cmd.Parameters.AddWithValue("@idDocuments", idDocuments);
                    // Null text arguments are stored as empty strings, because AddWithValue cannot
                    // bind a plain null to a parameter.
                    cmd.Parameters.AddWithValue("@name", name ?? string.Empty);
                    cmd.Parameters.AddWithValue("@path", path ?? string.Empty);
                    cmd.Parameters.AddWithValue("@idEmployee", idEmployee ?? string.Empty);
                    cmd.Parameters.AddWithValue("@idDocumentsType", idDocumentsType ?? string.Empty);
                    // Returns 0 when ExecuteNonQuery completes and -1 when any exception is
                    // caught. The exception is logged, not rethrown.
                    ExecuteNonQuery(cmd);
                }
            }
            catch (Exception ex)
            {
                Log.Info(sql);
                Log.Error("Error add new document!", ex);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// UpdateEmployeeDocument
        /// </summary>
        /// <param name="idDocument">idDocument</param>
        /// <param name="expirationDate">expirationDate</param>
        /// <param name="idDocumentsType">idDocumentsType</param>
        /// <returns></returns>
        public int updateEmployeeDocuments(string idDocument, DateTime expirationDate, string idDocumentsType)
        {
            // The row is matched by idDocuments alone. It changes only the expiration date, the
            // type and updatedAt, and leaves the stored bytes, name and path as they are.
            string sql = "UPDATE [Documents] SET [expirationDate] = '" + Parameters.DateTimeToString(expirationDate, false) + "', updatedAt = '" + Parameters.DateTimeNowToString() + "', idDocumentsType = '" + Literal(idDocumentsType) + "' WHERE idDocuments = '" + Literal(idDocument) + "'";
            // The result of ExecuteScalar is ignored, so the method returns 0 whether or not a row
            // matched.
            ExecuteScalar(sql, false, false);
            return 0;
        }

        /// <summary>
        /// delete document
        /// </summary>
        /// <param name="idDocument">idDocument</param>
        public int DelEmployeeDocuments(string idDocument)
        {
            // The deletedAt IS NULL condition keeps the first deletion time. Calling this again on
            // a document that is already deleted changes nothing.
            string sql = string.Format("UPDATE Documents SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idDocuments= '{0}'", Literal(idDocument), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
            return 0;
        }
        #endregion



        #region Employee Training
        /// <summary>
        /// Get all Training
        /// </summary>
        /// <param name="idEmployee">idEmployee</param>
        /// <returns></returns>
        public DataTable GetAllTraining(string idEmployee)
        {
            // Only training rows of the given employee that have not been soft-deleted are
            // returned.
            string sql = string.Format(@"SELECT * FROM [Training] Where deletedAt IS NULL AND [idEmployee] = '{0}'", Literal(idEmployee));

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
            {
                DataTable dt = data.Tables[0];
                // A display column is added to the loaded table itself. It exists only in memory
                // and is never written back.
                dt.Columns.Add("numberOfHoursStr", typeof(string));

                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    // The numberOfHours column is read as a count of minutes and formatted as
                    // hours:minutes. For example, 90 gives a TimeSpan of 1:30.
                    TimeSpan ts = TimeSpan.FromMinutes(Convert.ToInt32(dt.Rows[i]["numberOfHours"]));
                    // (int)TotalHours truncates toward zero and the "mm" custom format prints the
                    // minutes without a sign, so 90 gives "1:30". The Replace then strips any
                    // minus sign, so -90 first becomes "-1:30" and then "1:30".
                    string total = string.Format("{0}:{1:mm}",(int) ts.TotalHours, ts).Replace("-", "");

                    // The hours are padded to two digits: "1:30" becomes "01:30". Ten or more
                    // hours already give five characters, for example 600 gives "10:00".
                    if (total.Length < 5)
                        total = "0" + total;

                    // The sign is decided from the TimeSpan and not from the hours part, so -30
                    // minutes becomes "-00:30" even though (int)TotalHours is 0.
                    if (ts.TotalMinutes < 0)
                        total = "-" + total;

                    dt.Rows[i]["numberOfHoursStr"] = total;
                }

                return dt;
            }

            Log.Info(sql);
            Log.Error("Error GetAllTraining (" + idEmployee + ")!");
            return null;
        }

        /// <summary>
        /// Add new training
        /// </summary>
        /// <param name="idEmployee">idEmployee</param>
        /// <param name="trainingName">trainingName</param>
        /// <param name="trainingDate">trainingDate</param>
        public int addTraining(string idEmployee, string trainingName, DateTime trainingDate, string trainingDescription, int numberOfHours, bool presence, bool efficiency, string area, string initiative, string schedule, string entity, string certified, string theme, string entityName, string valueTraining)
        {

            // Despite its name, this GUID becomes the idTraining of the new row.
            string idEmployeeFormular = Guid.NewGuid().ToString();

            // SET DATEFORMAT ymd makes SQL Server read the date literals in this batch as
            // year-month-day, whatever the session language is. numberOfHours is written as given,
            // so it is the same minute count that GetAllTraining formats.
            string sql = String.Format(@"SET DATEFORMAT ymd 
            INSERT INTO [Training] (idTraining, [name], [dateTraining], [description], [idEmployee], createdAt, numberOfHours, presence, efficiency, area, initiative, schedule, entity, certified, theme, entityName, valueTraining)
            VALUES('{0}','{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}')", idEmployeeFormular, Literal(trainingName), Parameters.DateTimeToString(trainingDate, false), Literal(trainingDescription), Literal(idEmployee), Parameters.DateTimeNowToString(), numberOfHours, Parameters.BoolToInt(presence), Parameters.BoolToInt(efficiency), Literal(area), Literal(initiative), Literal(schedule), Literal(entity), Literal(certified), Literal(theme), Literal(entityName), Literal(valueTraining));
            ExecuteScalar(sql, false, false);
            return 0;
        }

        /// <summary>
        /// Update Training
        /// </summary>
        /// <param name="idTraining">idTraining</param>
        /// <param name="idEmployee">idEmployee</param>
        /// <param name="trainingName">trainingName</param>
        /// <param name="trainingDate">trainingDate</param>
        /// <returns></returns>
        public int updateTraining(string idTraining, string idEmployee, string trainingName, DateTime trainingDate, string trainingDescription, int numberOfHours, bool presence, bool efficiency, string area, string initiative, string schedule, string entity, string certified, string theme, string entityName, string valueTraining)
        {
            // The placeholders are not in table order: {0} is the idTraining in the WHERE clause
            // and {1} is idEmployee. A training row can therefore be moved to another employee by
            // this update.
            string sql = string.Format(@"SET DATEFORMAT ymd 
            UPDATE [Training] SET [name] = '{2}', [dateTraining] = '{3}', [description] = '{4}', [idEmployee] = '{1}', updatedAt = '{5}', numberOfHours = '{6}', presence = '{7}', efficiency = '{8}', area = '{9}', initiative = '{10}', schedule = '{11}', entity = '{12}', certified = '{13}', theme = '{14}', entityName = '{15}', valueTraining = '{16}'
            WHERE [idTraining] = '{0}'", Literal(idTraining), Literal(idEmployee), Literal(trainingName), Parameters.DateTimeToString(trainingDate, false), Literal(trainingDescription), Parameters.DateTimeNowToString(), numberOfHours, Parameters.BoolToInt(presence), Parameters.BoolToInt(efficiency), Literal(area), Literal(initiative), Literal(schedule), Literal(entity), Literal(certified), Literal(theme), Literal(entityName), Literal(valueTraining));
            ExecuteScalar(sql, false, false);
            return 0;
        }

        /// <summary>
        /// Delete Training
        /// </summary>
        /// <param name="idTraining"></param>
        /// <returns></returns>
        public int delTraining(string idTraining)
        {
            // This is a soft delete that keeps the first deletedAt. The row then drops out of
            // GetAllTraining.
            string sql = string.Format("UPDATE Training SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idTraining= '{0}'", Literal(idTraining), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
            return 0;
        }
        #endregion


        /// <summary>
        /// Get vacations type
        /// </summary>
        /// <returns></returns>
        public DataTable GetVacationsType(string idVacations)
        {
            // The shared query constant takes the escaped vacation id as {0}.
            string sql = string.Format(SQL_GET_Vacations_Type, Literal(idVacations));

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];

            Log.Info(sql);
            Log.Error("Error getting all vacations!");
            return null;
        }

        /// <summary>
        /// get Picture from database
        /// </summary>
        /// <param name="fileName">fileName</param>
        /// <param name="idEmployee">idEmployee</param>
        /// <returns>EmployeeType [byte Picture]</returns>
        public DataTable getPictureFromDatabase(string fileName, string idEmployee)
        {
            // Rows are matched on both file name and employee, so the same file name under another
            // employee is not returned. On failure this returns null without logging.
            string sql = string.Format("SELECT imageBytes FROM EmployeesPicture WHERE deletedAt IS NULL AND imageName = '{0}' AND idEmployee = '{1}'", Literal(fileName), Literal(idEmployee));

            DataSet data = GetFromDB(sql);
            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];

            return null;
        }

        /// <summary>
        /// save Picture To Database
        /// </summary>
        /// <param name="filename">filename</param>
        /// <param name="picture">picture</param>
        /// <param name="idEmployee">idEmployee</param>
        public void savePictureToDatabase(string filename, byte[] picture, string idEmployee)
        {
            string idEmployeesPictures = Guid.NewGuid().ToString();

            // The batch inserts the new picture first. Only if that insert raised no error
            // (@@ERROR = 0) does it delete every other picture of the employee, leaving the new
            // one as the employee's only picture.
            string sql = string.Format("INSERT INTO EmployeesPicture (idEmployeesPictures, [idEmployee],[imageName],[imageBytes], createdAt) VALUES (@idEmployeesPictures, @idEmployee, @imageName, {0}, '{1}') IF @@ERROR = 0 DELETE FROM EmployeesPicture WHERE idEmployee = @idEmployee AND idEmployeesPictures <> @idEmployeesPictures", "@imageBytes", Parameters.DateTimeNowToString());

            try
            {
                // The image bytes are bound as VarBinary sized from the array, and the id,
                // employee and name are bound as parameters as well.
                SqlParameter param = new SqlParameter("@imageBytes", SqlDbType.VarBinary, picture.Length) { Value = picture };

                using (SqlCommand cmd = new SqlCommand(sql))
                {
                    cmd.Parameters.Add(param);
                    cmd.Parameters.AddWithValue("@idEmployeesPictures", idEmployeesPictures);
                    cmd.Parameters.AddWithValue("@idEmployee", idEmployee ?? string.Empty);
                    cmd.Parameters.AddWithValue("@imageName", filename ?? string.Empty);
                    ExecuteNonQuery(cmd);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. The method returns void, so callers get no
                // signal that the save failed.
                Log.Info(sql);
                Log.Error("Error add new absences!", ex);
            }
        }

        /// <summary>
        /// delete Picture
        /// </summary>
        /// <param name="idEmployee">idEmployee</param>
        public void deleteEmployeePictureFromDatabase(string idEmployee)
        {
            // This is a hard delete of every picture row of the employee, unlike the soft deletes
            // used for documents and training.
            string sql = string.Format("DELETE FROM EmployeesPicture WHERE idEmployee = '{0}'", Literal(idEmployee), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
        }

        #region EmployeesAutomaticInsOuts

        /// <summary>
        /// GetAllEmployeesAutomaticInsOuts
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllEmployeesAutomaticInsOuts()
        {
            try
            {
                // Rules are sorted by their time column, so callers walk them in time-of-day
                // order, as far as that column sorts that way.
                string sql = @"SET DATEFORMAT ymd SELECT [idEmployeesAutomaticInsOuts], [idEmployee], [accordingToSchedule], movimentType, [time], [beginDate], [endDate], [active], [repeat], [daysToRepeat], [lastRun], onlyAddIfHaveMovements FROM [EmployeesAutomaticInsOuts] WHERE deletedAt IS NULL ORDER BY time";
                DataSet data = GetFromDB(sql);
                if (data != null && data.Tables.Count > 0)
                    return data.Tables[0];
            }
            catch (Exception ex)
            {
                // Any exception from building or running the query is logged, and the method falls
                // through to return null.
                Log.Error("Error GetEmployeesAutomaticInsOuts!", ex);
            }

            return null;
        }
        
        /// <summary>
        /// GetEmployeesAutomaticInsOutsGroup
        /// </summary>
        /// <returns></returns>
        public DataTable GetEmployeesAutomaticInsOutsGroup()
        {
            try
            {
                // The query comes from a shared constant and is run without any formatting.
                string sql = SQL_GET_EmployeesAutomaticaInsOutsGroup;
                DataSet data = GetFromDB(sql);
                if (data != null && data.Tables.Count > 0)
                    return data.Tables[0];
            }
             catch (Exception ex)
             {
                 Log.Info(SQL_GET_EmployeesAutomaticaInsOutsGroup);
                 Log.Error("Error GetEmployeesAutomaticInsOuts!", ex);
            }

            return null;
        }
        
        /// <summary>
        /// GetEmployeesAutomaticInsOutsGroupWithDate
        /// </summary>
        /// <returns></returns>
        public DataTable GetEmployeesAutomaticInsOutsGroupWithDate()
        {
            try
            {
                // lastRun is compared against the second formatted value, which is one second
                // before today's midnight, that is yesterday at 23:59:59. The query returns each
                // employee with at least one live rule last run before that moment, once per
                // employee because of GROUP BY.
                string sql = @"SET DATEFORMAT ymd SELECT [idEmployee] FROM [EmployeesAutomaticInsOuts] WHERE deletedAt IS NULL AND lastRun < '{1}' GROUP BY [idEmployee] ";
                string query = string.Format(sql, Parameters.DateTimeToString(DateTime.Now.AddDays(-1), false), Parameters.DateTimeToString(DateTime.Now.Date.AddSeconds(-1), false));

                DataSet data = GetFromDB(query);
                if (data != null && data.Tables.Count > 0)
                    return data.Tables[0];
            }
            catch (Exception ex)
            {
                Log.Error("Error GetEmployeesAutomaticInsOuts!", ex);
            }

            return null;
        }

        /// <summary>
        /// GetEmployeesAutomaticInsOuts
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetEmployeesAutomaticInsOuts(string idEmployee)
        {
            try
            {
                // Same columns and ordering as GetAllEmployeesAutomaticInsOuts, limited to one
                // escaped employee id.
                string sql = string.Format(@"SET DATEFORMAT ymd SELECT [idEmployeesAutomaticInsOuts], [idEmployee], [accordingToSchedule], movimentType, [time], [beginDate], [endDate], [active], [repeat], [daysToRepeat], [lastRun], onlyAddIfHaveMovements FROM [EmployeesAutomaticInsOuts] WHERE deletedAt IS NULL AND idEmployee = '{0}' ORDER BY time", Literal(idEmployee));
                DataSet data = GetFromDB(sql);
                if (data != null && data.Tables.Count > 0)
                    return data.Tables[0];
            }
            catch (Exception ex)
            {
                Log.Error("Error GetEmployeesAutomaticInsOuts!", ex);
            }

            return null;
        }

        /// <summary>
        /// GetEmployeesAutomaticInsOutsToProcess
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetEmployeesAutomaticInsOutsToProcess(string idEmployee)
        {
            try
            {
                // A rule is due only when it is active, its lastRun is before endDate, and its
                // lastRun is before yesterday at 23:59:59 ({2}). For example, a rule last run
                // today at 08:00 is skipped today and becomes due tomorrow, when the cutoff moves
                // to today at 23:59:59.
                string sql = @"SET DATEFORMAT ymd SELECT [idEmployeesAutomaticInsOuts], [idEmployee], [accordingToSchedule], movimentType, [time], [beginDate], [endDate], [active], [repeat], [daysToRepeat], [lastRun], onlyAddIfHaveMovements FROM [EmployeesAutomaticInsOuts] WHERE deletedAt IS NULL AND active = 1 AND lastRun < endDate AND idEmployee = '{0}' AND lastRun < '{2}' ORDER BY time";
                string query = string.Format(sql, Literal(idEmployee), Parameters.DateTimeToString(DateTime.Now.AddDays(-1), false), Parameters.DateTimeToString(DateTime.Now.Date.AddSeconds(-1), false));

                DataSet data = GetFromDB(query);
                if (data != null && data.Tables.Count > 0)
                    return data.Tables[0];
            }
            catch (Exception ex)
            {
                Log.Error("Error GetEmployeesAutomaticInsOuts!", ex);
            }

            return null;
        }

        /// <summary>
        /// InsertEmployeesAutomaticInsOuts
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="accordingToSchedule"></param>
        /// <param name="movimentType"></param>
        /// <param name="time"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="active"></param>
        /// <param name="repeat"></param>
        /// <param name="daysToRepeat"></param>
        /// <returns></returns>
        public int InsertEmployeesAutomaticInsOuts(string idEmployee, int accordingToSchedule, string movimentType, string time, DateTime beginDate, DateTime endDate, int active, int repeat, string daysToRepeat, DateTime lastRun, bool onlyAddIfHaveMovements)
        {
            // The range is widened to whole days. beginDate becomes midnight, and endDate becomes
            // 23:59:59 of its own day, so a rule ending at 14:00 stays in range until the end of
            // that day.
            beginDate = beginDate.Date;
            endDate = endDate.Date.AddDays(1).AddSeconds(-1);

            string idEmployeesAutomaticInsOuts = Guid.NewGuid().ToString();

            // lastRun is stored as the day before beginDate, not taken from the lastRun argument.
            // That makes it earlier than both endDate and the daily cutoff, so the new rule can
            // pass the due check in GetEmployeesAutomaticInsOutsToProcess.
            string sql = $@"SET DATEFORMAT ymd INSERT INTO EmployeesAutomaticInsOuts (idEmployeesAutomaticInsOuts, idEmployee, accordingToSchedule, movimentType, time, beginDate, endDate, active, repeat, daysToRepeat, lastRun, createdAt, onlyAddIfHaveMovements) Values('{idEmployeesAutomaticInsOuts}', '{Literal(idEmployee)}', '{accordingToSchedule}', '{Literal(movimentType)}', '{Literal(time)}', '{Parameters.DateTimeToString(beginDate, false)}', '{Parameters.DateTimeToString(endDate, false)}', '{active}', '{repeat}', '{Literal(daysToRepeat)}', '{Parameters.DateTimeToString(beginDate.AddDays(-1), false)}', '{Parameters.DateTimeNowToString()}', '{Parameters.BoolToInt(onlyAddIfHaveMovements)}')";
            ExecuteScalar(sql, false, false);
            return 0;
        }
        /// <summary>
        /// Rewrites a rule's settings with the same whole-day normalisation as the insert. lastRun
        /// is left unchanged. In the format string {9} is the WHERE id, {10} is updatedAt and {11}
        /// is the movements flag.
        /// </summary>
        public int UpdateEmployeesAutomaticInsOuts(string idEmployeesAutomaticInsOuts, string idEmployee, int accordingToSchedule, string movimentType, string time, DateTime beginDate, DateTime endDate, int active, int repeat, string daysToRepeat, bool onlyAddIfHaveMovements)
        {
            beginDate = beginDate.Date;
            endDate = endDate.Date.AddDays(1).AddSeconds(-1);

            string sql = string.Format("SET DATEFORMAT ymd UPDATE [EmployeesAutomaticInsOuts] SET idEmployee = '{0}', accordingToSchedule = '{1}', movimentType = '{2}', time = '{3}', beginDate = '{4}', endDate = '{5}', active = '{6}', repeat = '{7}', daysToRepeat = '{8}', updatedAt = '{10}', onlyAddIfHaveMovements = '{11}' WHERE [idEmployeesAutomaticInsOuts] = '{9}'", Literal(idEmployee), accordingToSchedule, Literal(movimentType), Literal(time), Parameters.DateTimeToString(beginDate, false), Parameters.DateTimeToString(endDate, false), active, repeat, Literal(daysToRepeat), Literal(idEmployeesAutomaticInsOuts), Parameters.DateTimeNowToString(), Parameters.BoolToInt(onlyAddIfHaveMovements));
            ExecuteScalar(sql, false, false);
            return 0;
        }
        public int UpdateEmployeesAutomaticInsOutsLastRun(string idEmployeesAutomaticInsOuts, DateTime lastRun)
        {
            // Stamps the run time of one rule. Because the due check compares lastRun with
            // yesterday at 23:59:59, a rule stamped today is not due again until tomorrow.
            string sql = string.Format("SET DATEFORMAT ymd UPDATE [EmployeesAutomaticInsOuts] SET lastRun = '{0}', updatedAt = '{2}' WHERE [idEmployeesAutomaticInsOuts] = '{1}' ", Parameters.DateTimeToString(lastRun, false), Literal(idEmployeesAutomaticInsOuts), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);
            return 0;
        }

        /// <summary>
        /// DeleteEmployeesAutomaticInsOuts
        /// </summary>
        /// <param name="idEmployeesAutomaticInsOuts"></param>
        /// <returns></returns>
        public int DeleteEmployeesAutomaticInsOuts(string idEmployeesAutomaticInsOuts)
        {
            // The shared delete statement gets the escaped rule id as {0} and the current time as
            // {1}.
            string sql = string.Format(SQL_DELETE_EmployeesAutomaticaInsOuts, Literal(idEmployeesAutomaticInsOuts), Parameters.DateTimeNowToString());
            ExecuteScalar(sql, false, false);

            return 0;
        }

        #endregion

        #region boss
        /// <summary>
        /// Get Sup Id By Emp Id
        /// </summary>
        /// <param name="idEmployee">idEmployee</param>
        /// <returns>object [DataTable]</returns>
        public DataTable GetSupIdByEmp(string idEmployee)
        {
            // The shared query constant receives the escaped employee id as {0}. A failure is
            // logged and returns null.
            string sql = string.Format(SQL_GET_SupIdByEmp, Literal(idEmployee));

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];


            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }
        #endregion boss



		/// <summary>
		/// Update a employee (no WrkHour)
		/// </summary>
		/// <param name="number"></param>
		/// <param name="name"></param>
		/// <param name="gender"></param>
		/// <param name="dateBirth"></param>
		/// <param name="idDepartment"></param>
		/// <param name="fiscalNumber"></param>
		/// <param name="identityTicket"></param>
		/// <param name="identityTicketDate"></param>
		/// <param name="identityTicketCity"></param>
		/// <param name="passportNumber"></param>
		/// <param name="nationality"></param>
		/// <param name="address"></param>
		/// <param name="postalCode"></param>
		/// <param name="city"></param>
		/// <param name="personalHousePhone"></param>
		/// <param name="personalMobilePhone"></param>
		/// <param name="personalEmail"></param>
		/// <param name="photo"></param>
		/// <param name="enable"></param>
		/// <param name="idEmployee"></param>
		/// <param name="idProfile"></param>
		/// <param name="socialSecurity"></param>
		/// <param name="idAcademicDegree"></param>
		/// <param name="workType"></param>
		/// <param name="minWeekHours"></param>
		public int UpdateEmployeeWeb(int number, string name, int gender, DateTime dateBirth,
			string idDepartment, string fiscalNumber, string identityTicket, DateTime identityTicketDate, string identityTicketCity,
			string passportNumber, string nationality, string address, string postalCode, string city,
			string personalHousePhone, string personalMobilePhone, string personalEmail, string photo, bool enable,
			string idEmployee, string idProfile, string socialSecurity, string idAcademicDegree, string workType, string minWeekHours,
			string codePrimavera, string initials, string idSup, string workCity, int showdata)
		{
            // The employee number is looked up first. If the first cell of the first row does not
            // equal idEmployee, the number belongs to someone else, and the update is refused with
            // -3.
            DataTable empData = ConfirmEmployeeDataEditEmployeeWeb(number);
            if (empData.Rows[0][0].ToString().CompareTo(idEmployee.ToString()) != 0)
            {
                return -3;
            }


			// The birth date, mobile phone and personal email go through CryptorEngine.Encrypt
			// before being stored. The birth date is formatted to a string before encryption, so
			// the column holds encrypted text rather than a date value.
			string sql = string.Format(SQL_UPDATE_EmployeeWithoutWrkHour,
				number, Literal(name), gender, CryptorEngine.Encrypt(Parameters.DateTimeToString(dateBirth, false)), Literal(idDepartment), Literal(idProfile), Literal(fiscalNumber), Literal(identityTicket), Parameters.DateTimeToString(identityTicketDate, false),
				Literal(identityTicketCity), Literal(nationality), Literal(address), Literal(postalCode), Literal(city),
				Literal(personalHousePhone), Literal(CryptorEngine.Encrypt(personalMobilePhone)), Literal(CryptorEngine.Encrypt(personalEmail)), Literal(photo), Parameters.BoolToInt(enable),
				Literal(socialSecurity), Literal(idAcademicDegree), Literal(minWeekHours),
				Literal(idEmployee), Literal(codePrimavera), Literal(initials), Literal(idSup), Literal(workCity), showdata, Parameters.DateTimeNowToString());

			// When the number check passes, 0 is returned regardless of how many rows the update
			// changed.
			ExecuteScalar(sql, false, false);
			return 0;
		}

        /// <summary>
        /// isEnf
        /// </summary>
        /// <param name="idEmployee">idEmployee</param>
        public bool isEnf(string idEmployee)
        {
            // True when the employee has at least one live EmployeeSkill row with idskill '6'. A
            // failed query and an empty result both give false.
            string sql = @" SELECT       idEmployeeSkill, idEmployee, idSkill, recicleDate
                            FROM EmployeeSkill
                            WHERE deletedAt IS NULL AND idskill='6' and idEmployee='" + Literal(idEmployee) + "'";

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
            {
                if (data.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }



        #region EmployeeVacations
        public DataTable GetEmployeeAllVacationsYear(string idEmployee, int year)
		{
            // The window covers the whole calendar year, from midnight on January 1 to 23:59:59 on
            // December 31. Vacations are filtered on startDate only, so a vacation starting in
            // late December belongs to that year even if it ends in January.
            DateTime yearStart = new DateTime(year, 01, 01);
            DateTime yearEnd = new DateTime(year, 12, 31, 23, 59, 59);

            // ev.idEmployees and e.idEmployees are both bound to the same {0}, so each row carries
            // the employee's own number, name and department next to the vacation columns.
            string sql = string.Format(@"SET DATEFORMAT ymd 
            SELECT Vacations.idVacations, startDate, endDate, observations, approved, e.number, e.name, e.idEmployees, [numberDays], old, approvedByAdmin, approvedBySuperior, e.idDepartment 
            FROM Vacations, EmployeeVacations as ev, Employees as e  
            WHERE Vacations.deletedAt IS NULL AND ev.deletedAt IS NULL AND ev.idEmployees = '{0}' AND ev.idVacations = Vacations.idVacations AND e.idEmployees = '{0}' 
            AND Vacations.startDate >= '{1}' AND Vacations.startDate <= '{2}'
            ORDER BY Vacations.startDate",
					Literal(idEmployee), Parameters.DateTimeToString(yearStart, false), Parameters.DateTimeToString(yearEnd, false));

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];


            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        /// <summary>
        /// Returns the year's vacations as they stood at a given moment. Rows created after
        /// updatedAt, or updated after it, are left out entirely rather than shown in an older
        /// state.
        /// </summary>
        public DataTable GetEmployeeAllVacationsYearByUpdatedAt(string idEmployee, int year, DateTime updatedAt)
        {
            string template = @"SET DATEFORMAT ymd 
                SELECT Vacations.idVacations, startDate, endDate, observations, approved, e.number, e.name, e.idEmployees, [numberDays], old, approvedByAdmin, approvedBySuperior 
                FROM Vacations, EmployeeVacations as ev, Employees as e  
                WHERE Vacations.deletedAt IS NULL 
                AND ev.deletedAt IS NULL 
                AND ev.idEmployees = '{0}' 
                AND ev.idVacations = Vacations.idVacations 
                AND e.idEmployees = '{0}' 
                AND Vacations.startDate >= '{1}' 
                AND Vacations.startDate <= '{2}' 
                AND Vacations.createdAt <= '{3}' 
                AND (Vacations.updatedAt <= '{3}' OR Vacations.updatedAt IS NULL )";
            DateTime yearStart = new DateTime(year, 01, 01);
            // Unlike GetEmployeeAllVacationsYear, yearEnd here has no time part, so it is midnight
            // at the start of December 31.
            DateTime yearEnd = new DateTime(year, 12, 31);

            string sql = string.Format(template, Literal(idEmployee), Parameters.DateTimeToString(yearStart, false), Parameters.DateTimeToString(yearEnd, false), Parameters.DateTimeToString(updatedAt, false));

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];


            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

		/// <summary>
		/// Approve Vacation
		/// </summary>
		/// <param name="idEmployee"></param>
		/// <param name="year"></param>
		/// <param name="approved"></param>
		/// <returns></returns>
		public int approvVacs(string idEmployee, int year, bool approved)
		{
			// get all vacations of year by employee
			DataTable vacsEmplYear = GetEmployeeAllVacationsYear(idEmployee, year);

			// update all in database
			string sql = @"SET DATEFORMAT ymd UPDATE [Vacations] SET approved = '{0}', updatedAt = '{2}' WHERE idVacations = '{1}'";
      
			// The counter counts UPDATE statements issued, one per vacation row. It is 0 when the
			// year has no vacations or when the read returned null.
			int updatedCounter = 0; 
			if(vacsEmplYear != null)
            {
				for (int i = 0; i < vacsEmplYear.Rows.Count; i++)
				{
					string idVac = vacsEmplYear.Rows[i]["idVacations"].ToString();
					// Each row gets its own UPDATE with a fresh timestamp. There is no
					// transaction, so a failure midway can leave some of the year's vacations
					// updated and others not.
					string query = string.Format(sql, Parameters.BoolToInt(approved), idVac, Parameters.DateTimeNowToString());
					ExecuteScalar(query, false, false);
					updatedCounter++;
				}
			}
			
			if (updatedCounter == -1)
				return -2;
            else
				return updatedCounter;
		}

		/// <summary>
		/// Approve Vacation bu new adiministrative approval
		/// </summary>
		/// <param name="idEmployee"></param>
		/// <param name="year"></param>
		/// <param name="approved"></param>
		/// <returns></returns>
		public int approvVacsByAdmin(string idEmployee, int year, bool approved, bool appByAdmin)
        {
            // get all vacations of year by employee
            DataTable vacsEmplYear = GetEmployeeAllVacationsYear(idEmployee, year);

            // update all in database
            string sql = @"SET DATEFORMAT ymd UPDATE [Vacations] SET approved = '{0}', approvedByAdmin = '{1}', updatedAt = '{3}' WHERE idVacations = '{2}'";

            // Works like approvVacs, but each UPDATE also sets approvedByAdmin. The return value
            // is the number of vacation rows for which an update was issued.
            int updatedCounter = 0;
			if(vacsEmplYear != null)
            {
				for (int i = 0; i < vacsEmplYear.Rows.Count; i++)
				{
					string idVac = vacsEmplYear.Rows[i]["idVacations"].ToString();
					// In the format string, {0} is approved, {1} is approvedByAdmin, {2} is the
					// vacation id in the WHERE clause and {3} is updatedAt.
					string query = string.Format(sql, Parameters.BoolToInt(approved), Parameters.BoolToInt(appByAdmin), idVac, Parameters.DateTimeNowToString());
					ExecuteScalar(query, false, false);
					updatedCounter++;
				}
			}

            if (updatedCounter == -1)
                return -2;
            else
                return updatedCounter;
        }
        #endregion


        #region EmployeeWorkResume


        /// <summary>
        /// Returns the employee's workCity as text. The preset value is returned unchanged when the
        /// query fails or no live employee row matches.
        /// </summary>
        public string GetEmployeeWorkCity(string idEmployee)
        {
            string workCity = "34e64f4f-07a3-4723-a660-27a1eef32f0d";

            string sql = @" SELECT workCity
                            FROM Employees
                            WHERE deletedAt IS NULL AND idEmployees='" + Literal(idEmployee) + "'" ;

            DataSet data = GetFromDB(sql);

            DataTable dt = null;
            if (data != null && data.Tables.Count > 0)
                dt = data.Tables[0];


            // A row whose workCity is NULL gives an empty string here, because ToString on DBNull
            // is empty; the preset value is not used in that case.
            if (dt != null && dt.Rows.Count > 0)
                workCity = dt.Rows[0]["workCity"].ToString();

            return workCity;
        }

        /// <summary>
        /// Month and year are ints concatenated directly into the SQL. Only the employee id goes
        /// through Literal.
        /// </summary>
        public DataTable GetEmployeeWorkResume(string idEmployee, int month, int year)
        {

            string sql = @" SELECT idEmployeeWorkResume, idEmployee, EmployeeName, MinWorkHours, EffectiveWorkHours,
                                    ExtraHours, BalanceHours, PackageHours, IgnoredHours, LateTimeHours, CompensationHours,
                                    Approved, Validated, HasErrors, Recalculated, Month, Year
                            FROM EmployeeWorkResume
                            WHERE deletedAt IS NULL AND idEmployee = '" + Literal(idEmployee)+ "' AND Month = " + month + " AND Year = " + year;

            DataSet data = GetFromDB(sql);

            if (data != null && data.Tables.Count > 0)
                return data.Tables[0];


            Log.Info(sql);
            Log.Error("Error select !");
            return null;
        }

        public int InsertEmployeeWorkResume(string idEmployee, string EmployeeName, string MinWorkHours, string EffectiveWorkHours,
            string ExtraHours, string BalanceHours, string PackageHours, string IgnoredHours, string LateTimeHours,
            string CompensationHours, bool Approved, bool Validated, bool HasErrors, bool Recalculated, int month, int year)
        {
            // Before inserting, any live resume for the same employee, month and year is
            // soft-deleted. When every write goes through this method, at most one live resume
            // remains per employee and month.
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeeWorkResume SET deletedAt = '{3}' WHERE deletedAt IS NULL AND idEmployee = '{0}' AND  Month = '{1}' AND Year = '{2}'",
                        Literal(idEmployee), month, year, Parameters.DateTimeNowToString());

            // The soft delete and the parameterised insert are sent as a single batch in one
            // ExecuteScalar call. All insert values, including createdAt, are bound as
            // SqlParameter objects.
            sql += @" INSERT INTO EmployeeWorkResume (idEmployeeWorkResume, idEmployee, EmployeeName, MinWorkHours, EffectiveWorkHours,
                                    ExtraHours, BalanceHours, PackageHours, IgnoredHours, LateTimeHours, CompensationHours,
                                    Approved, Validated, HasErrors, Recalculated, Month, Year, createdAt)
                                    VALUES (@idEmployeeWorkResume, @idEmployee, @EmployeeName, @MinWorkHours, @EffectiveWorkHours, @ExtraHours, @BalanceHours,
                                    @PackageHours, @IgnoredHours, @LateTimeHours, @CompensationHours, @Approved, @Validated, @HasErrors, @Recalculated, @Month, @Year, @createdAt)";

            ExecuteScalar(sql, new SqlParameter("@idEmployeeWorkResume", Guid.NewGuid().ToString()), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@EmployeeName", EmployeeName), new SqlParameter("@MinWorkHours", MinWorkHours), new SqlParameter("@EffectiveWorkHours", EffectiveWorkHours),
                new SqlParameter("@ExtraHours", ExtraHours), new SqlParameter("@BalanceHours", BalanceHours), new SqlParameter("@PackageHours", PackageHours),
                new SqlParameter("@IgnoredHours", IgnoredHours), new SqlParameter("@LateTimeHours", LateTimeHours), new SqlParameter("@CompensationHours", CompensationHours),
                new SqlParameter("@Approved", Parameters.BoolToInt(Approved)), new SqlParameter("@Validated", Parameters.BoolToInt(Validated)),
                new SqlParameter("@HasErrors", Parameters.BoolToInt(HasErrors)), new SqlParameter("@Recalculated", Parameters.BoolToInt(Recalculated)),
                new SqlParameter("@Month", month), new SqlParameter("@Year", year), new SqlParameter("@createdAt", Parameters.DateTimeNowToString()));
            return 0;
        }

        /// <summary>
        /// The row is matched on employee, month and year only. The placeholders are out of
        /// argument order: {13} is the month, {14} is the year, {15} is Recalculated and {16} is
        /// updatedAt.
        /// </summary>
        public int UpdateEmployeeWorkResume(string idEmployee, string EmployeeName, string MinWorkHours, string EffectiveWorkHours,
            string ExtraHours, string BalanceHours, string PackageHours, string IgnoredHours, string LateTimeHours,
            string CompensationHours, bool Approved, bool Validated, bool HasErrors, bool Recalculated, int month, int year)
        {
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeeWorkResume 
                                        SET EmployeeName = '{1}', MinWorkHours = '{2}', EffectiveWorkHours = '{3}', 
                                            ExtraHours = '{4}', BalanceHours = '{5}', PackageHours = '{6}', IgnoredHours = '{7}',
                                            LateTimeHours = '{8}', CompensationHours = '{9}', Approved = '{10}', Validated = '{11}',
                                            HasErrors = '{12}', Recalculated = '{15}', updatedAt = '{16}'
                                        WHERE idEmployee = '{0}' AND  Month = '{13}' AND Year = '{14}'",
                        Literal(idEmployee), Literal(EmployeeName), Literal(MinWorkHours), Literal(EffectiveWorkHours), 
                        Literal(ExtraHours), Literal(BalanceHours), Literal(PackageHours), Literal(IgnoredHours),
                        Literal(LateTimeHours), Literal(CompensationHours), Approved, Validated,
                        HasErrors, month, year, Recalculated, Parameters.DateTimeNowToString());

            ExecuteScalar(sql, false, false);
            return 0;
        }

        public int UpdateRecalcEmployeeWorkResume(string idEmployee, int month, int year)
        {
            // Only the Recalculated flag and updatedAt change. The flag is written as
            // BoolToInt(true), and every other resume column stays as it is.
            string sql = string.Format(@"SET DATEFORMAT ymd UPDATE EmployeeWorkResume 
                                        SET Recalculated = '{0}', updatedAt = '{4}'
                                        WHERE idEmployee = '{1}' AND  Month = '{2}' AND Year = '{3}'",
                        Parameters.BoolToInt(true), Literal(idEmployee), month, year, Parameters.DateTimeNowToString());

            ExecuteScalar(sql, false, false);
            return 0;
        }

        #endregion


        /// <summary>
        /// UpdateEmployeeInitials
        /// </summary>
        /// <param name="initials">initials</param>
        /// <param name="idEmployee">idEmployee</param>
        /// <returns></returns>

        public int UpdateEmployeeInitials(string initials, string idEmployee)
        {
            // The format string takes the escaped initials as {0}, the employee id as {1} and
            // updatedAt as {2}. The method returns 0 whatever the update affected.
            string sql = "SET DATEFORMAT ymd UPDATE [Employees] SET initials = '{0}', updatedAt = '{2}' WHERE idEmployees = '{1}'";

            string query = string.Format(sql, Literal(initials), Literal(idEmployee), Parameters.DateTimeNowToString());

            ExecuteScalar(query, false, false);

            return 0;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted T-SQL string literal.
        /// </summary>
        private static string Literal(string value)
        {
            // Doubling each single quote keeps the value inside a quoted literal, so "it's"
            // becomes "it''s". A null value returns null, and concatenating it into the SQL adds
            // nothing.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Builds a comma separated list of quoted T-SQL string literals.
        /// </summary>
        private static string LiteralList(string values)
        {
            // Each comma-separated entry is trimmed of spaces and outer single quotes, escaped,
            // and wrapped in quotes again. For example "a, 'b'" becomes 'a','b'. A null input
            // would throw at Split, which is why the caller checks for null or empty first.
            return string.Join(",", values.Split(',').Select(v => "'" + Literal(v.Trim().Trim('\'')) + "'"));
        }
    }    
}
