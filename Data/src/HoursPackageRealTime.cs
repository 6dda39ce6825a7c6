/*
 * Stores and reads an employee's hour-bank figures across several SQL tables. Each method builds
 * SQL text with string.Format and runs it through the inherited GetFromDB or ExecuteScalar.
 * HoursPackageRealTime holds one typed minute count per employee per day.
 * HoursPackageRealTimeResume holds a running total per employee, type, year and month, and
 * InsertHourBalanceDate keeps these two tables in step. The remaining methods read and write
 * HoursPackageResume, HoursPackage and the manual-adjustment tables. Deletes set deletedAt instead
 * of removing rows, and every SELECT filters on deletedAt IS NULL. Several readers add a formatted
 * balanceStr column before returning the table.
 */
using System;
using System.Data;
using log4net;
using Microsoft.ApplicationBlocks.Data;
using static time.track.utils.Shared;

namespace Data
{
    /// <summary>
    /// GetFromDB, ExecuteScalar, SetConnection, Parameters and Log are not declared in this class.
    /// They come from MainObject or from the statically imported Shared members. Every method here
    /// relies on them to format values and to reach the database.
    /// </summary>
    public class HoursPackageRealTime : MainObject
    {
        public HoursPackageRealTime(string conn)
        {
            // Every query method uses the connection configured here. The constructor is the only
            // setup step, so an instance is ready to query as soon as it is built.
            SetConnection(conn);
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value cannot close the '...' delimiters that wrap
            // it in the templates below. For example, O'Neil becomes O''Neil. A null input stays
            // null, and string.Format renders a null argument as empty text, so the SQL receives
            // ''.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Adiciona um valor de horas no horario real
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="idType"></param>
        /// <param name="date"></param>
        /// <param name="nMinutes"></param>
        /// <returns></returns>
        public int InsertHourBalanceDate(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            // Stays -1 only when the day lookup returns null. Every branch that writes to the
            // database sets it to 1, whatever ExecuteScalar reports.
            int inserted = -1;

            // Verificar se existem horas no registo resumo do tipo no dia
            DataTable dtResume = this.GetRealHourBalanceByEmployeeTotalByTypeDT(idEmployee, idType, date);

            // Caso se não existir registo no resume, cria registo
            if (dtResume.Rows.Count <= 0)
            {
                // Creates the month's total row with Total 0 for this type.
                // UpdateHourPackageRealResumeOfEmpAndTypeDB only updates rows matched by employee,
                // type, year and month. Without this row, the later updates for idType would
                // change nothing and the minutes would be lost from the monthly total.
                InsertHourPackageRealTimeResumeDB(idEmployee, idType, 0, date);
            }

            // Verificar se existe horas no registo do dia
            DataTable dtRealInitial = this.GetRealHourBalanceByEmployeeDate(idEmployee, date);

            // Every database write below depends on the day lookup returning a table. A null
            // result skips everything and returns -1.
            if (dtRealInitial != null)
            {
                // Only Rows[0] is read, so at most one live row per employee per day is expected.
                // Same-type case: if the month total is 300, the stored day value is 60 and the
                // new value is 90, the total becomes 300 - 60 + 90 = 330. The day row is then
                // rewritten to 90. The day value is replaced, not added to.
                if (dtRealInitial.Rows.Count > 0)
                {
                    // Verificar o tipo que se guardou
                    string type = dtRealInitial.Rows[0]["idType"].ToString();

                    // Verificar se é igual ao tipo atual
                    if (type == idType)
                    {
                        // Get Resume de horas atual

                        int totalResume = this.GetRealHourBalanceByEmployeeTotalByTypeAndDate(idEmployee, idType, date);

                        // Diminuir os minutos anteriores guardados no dia
                        totalResume -= Convert.ToInt32(dtRealInitial.Rows[0]["nMinutes"]);

                        // Somar os minutos adicionais
                        totalResume += nMinutes;

                        // Atualizar dia
                        UpdateHourPackageRealDB(dtRealInitial.Rows[0]["idHoursPackageRealTime"].ToString(), idEmployee, idType, date, nMinutes);

                        // Atualizar Resume
                        UpdateHourPackageRealResumeOfEmpAndTypeDB(idEmployee, idType, totalResume, date);
                        // Marks success once the day row and the monthly total have both been
                        // rewritten.
                        inserted = 1;
                    }
                    else
                    {
                        // Caso o tipo seja diferente criar novo registo do tipo atual

                        // Get Resume antigo
                        int totalResumeOld = this.GetRealHourBalanceByEmployeeTotalByTypeAndDate(idEmployee, type, date);

                        // Diminuir os minutos guardados no dia
                        totalResumeOld -= Convert.ToInt32(dtRealInitial.Rows[0]["nMinutes"]);

                        // Atualizar o resume antigo
                        UpdateHourPackageRealResumeOfEmpAndTypeDB(idEmployee, type, totalResumeOld, date);

                        // Deletar registo antigo do dia
                        DeleteHourPackageRealDB(dtRealInitial.Rows[0]["idHoursPackageRealTime"].ToString());

                        // Inserir registo novo no dia
                        this.InsertHourPackageRealTimeDB(idEmployee, idType, date, nMinutes);

                        // Atualizar resume atual
                        int totalResumeNew = this.GetRealHourBalanceByEmployeeTotalByTypeAndDate(idEmployee, idType, date);
                        // Different-type case: the old minutes leave the old type's total, the old
                        // day row is soft-deleted, and a new day row is inserted. The new type's
                        // total then gains nMinutes. Example: the day held 60 of type A, with A's
                        // total at 200, and 45 of type B arrives while B's total is 100. A becomes
                        // 140 and B becomes 145. Totals are never recomputed from day rows, so
                        // adding nMinutes explicitly is required here.
                        UpdateHourPackageRealResumeOfEmpAndTypeDB(idEmployee, idType, totalResumeNew + nMinutes, date);

                        inserted = 1;
                    }
                }
                else
                {
                    // Caso Inexistente criar novo registo

                    // Adicionar no dia
                    this.InsertHourPackageRealTimeDB(idEmployee, idType, date, nMinutes);

                    // Get resume
                    int totalResume = this.GetRealHourBalanceByEmployeeTotalByTypeAndDate(idEmployee, idType, date);

                    // Adicionar minutos no resume
                    this.UpdateHourPackageRealResumeOfEmpAndTypeDB(idEmployee, idType, totalResume + nMinutes, date);
                    // New-day case: the minutes are both stored on the day and added to the month
                    // total. A total of 120 plus 30 new minutes becomes 150.
                    inserted = 1;
                }
            }

            // Gives 1 when any branch ran and -1 only on a null day table. It does not report
            // database errors.
            return inserted;
        }

        /// <summary>
        /// Obter registo de um dia específico
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable GetRealHourBalanceByEmployeeDate(string idEmployee, DateTime date)
        {
            // Returns every live row for that day regardless of type. Matching is by equality on
            // the text from Parameters.DateTimeToString(date, false). InsertHourPackageRealTimeDB
            // uses the same formatting when it writes, which keeps reads and writes aligned.
            string sql = string.Format(@"SELECT   idHoursPackageRealTime, idEmployees, idType, date, nMinutes
                  FROM HoursPackageRealTime
                  WHERE deletedAt IS NULL AND date='{0}' and idEmployees='{1}'", Parameters.DateTimeToString(date, false), SqlText(idEmployee));

            DataSet dataSet = GetFromDB(sql);
            // Returns the first result table directly, with no null or table-count check, unlike
            // the readers further down.
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Obter registo com períodos
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="dateInit"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        public DataTable GetRealHourBalanceByEmployeeBetweenDate(string idEmployee, DateTime dateInit, DateTime dateEnd)
        {
            // Both bounds are inclusive, so rows dated exactly dateInit or dateEnd are included.
            string sql = string.Format(@"SELECT   idHoursPackageRealTime, idEmployees, idType, date, nMinutes
                  FROM HoursPackageRealTime
                  WHERE deletedAt IS NULL AND date>='{0}' and date<='{1}' and idEmployees='{2}'",
                  Parameters.DateTimeToString(dateInit, false), Parameters.DateTimeToString(dateEnd, false), SqlText(idEmployee));

            DataSet dataSet = GetFromDB(sql);
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Obter registo de um dia do tipo específico
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable GetRealHourBalanceByEmployeeDateType(string idEmployee, DateTime date, string idType)
        {
            // Same as GetRealHourBalanceByEmployeeDate but narrowed to one type, so it yields only
            // that type's row for the day.
            string sql = string.Format(@"SELECT   idHoursPackageRealTime, idEmployees, idType, date, nMinutes
                  FROM HoursPackageRealTime
                  WHERE deletedAt IS NULL AND date='{0}' and idEmployees='{1}' and idType='{2}'", Parameters.DateTimeToString(date, false), SqlText(idEmployee), SqlText(idType));

            DataSet dataSet = GetFromDB(sql);
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Insert Hour Package Real Time DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="idType"></param>
        /// <param name="date"></param>
        /// <param name="nMinutes"></param>
        /// <returns></returns>
        public string InsertHourPackageRealTimeDB(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            //Cria idHoursPackageRealResume
            string idHoursPackageRealResume = Guid.NewGuid().ToString();

            // "set dateformat ymd" makes SQL Server read the date literals in this batch as
            // year-month-day. The id is generated on the client with Guid.NewGuid, so the caller
            // can reference the new day row without reading it back.
            string query = string.Format(@"set dateformat ymd 
                    INSERT INTO HoursPackageRealTime (idHoursPackageRealTime, [idEmployees],[idType],[date],[nMinutes], createdAt)
                    VALUES ('{0}','{1}','{2}','{3}','{4}', '{5}')", idHoursPackageRealResume, SqlText(idEmployee), SqlText(idType), Parameters.DateTimeToString(date, false), nMinutes, Parameters.DateTimeNowToString());
            // The ExecuteScalar result is ignored. The generated id is returned even if the insert
            // changed nothing.
            ExecuteScalar(query);
            return idHoursPackageRealResume;
        }

        /// <summary>
        /// Update Hour Package real DB
        /// </summary>
        /// <param name="id"></param>
        /// <param name="idEmployee"></param>
        /// <param name="idType"></param>
        /// <param name="date"></param>
        /// <param name="nMinutes"></param>
        /// <returns></returns>
        public int UpdateHourPackageRealDB(string id, string idEmployee, string idType, DateTime date, int nMinutes)
        {
            // The placeholders are not in argument order: {4} is the id and {5} is the update
            // timestamp. Keep the index mapping aligned when editing. Employee, type, date and
            // minutes are all overwritten, not just the minutes.
            string query = string.Format(@"set dateformat ymd 
                    UPDATE HoursPackageRealTime
                    SET [idEmployees] = '{0}', [idType] = '{1}', [date] = '{2}', [nMinutes] = '{3}', updatedAt = '{5}'
                    WHERE idHoursPackageRealTime = '{4}'", SqlText(idEmployee), SqlText(idType), Parameters.DateTimeToString(date, false), nMinutes, SqlText(id), Parameters.DateTimeNowToString());
            // Returns whatever ExecuteScalar produces for the batch. InsertHourBalanceDate does
            // not inspect it.
            return ExecuteScalar(query);
        }

        /// <summary>
        /// Delete Hour Package Real DB
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DeleteHourPackageRealDB(string id)
        {
            // Soft delete. The deletedAt IS NULL guard means a repeat call leaves the first
            // deletion timestamp unchanged. It always returns 1.
            string query = string.Format(@"UPDATE HoursPackageRealTime SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idHoursPackageRealTime = '{0}' ", SqlText(id), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 1;
        }

        /// <summary>
        /// Obter o resumo por tipo de horas
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetRealHourBalanceByEmployeeTotalByTypeDT(string idEmployee, string type, DateTime date)
        {
            // The total row is monthly, so only the year and month of date take part and the day
            // is ignored. InsertHourBalanceDate checks whether this table is empty to decide
            // whether a row must be created.
            string sql = string.Format(@"SELECT   idHoursPackageRealResume, idEmployees, idType, Total
                  FROM HoursPackageRealTimeResume
                  WHERE deletedAt IS NULL AND idEmployees = '{0}' and idType= '{1}' and year= '{2}' and month= '{3}'", SqlText(idEmployee), SqlText(type), date.Year, date.Month);

            DataSet dataSet = GetFromDB(sql);
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Obter total bancos de horas por tipo (lembrar que deve ser criado por mês)
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetRealHourBalanceByEmployeeTotalByType(string idEmployee, int type)
        {
            // Takes the type as an int, unlike the string type used elsewhere, and formats it as
            // text in the SQL. It sums Total across all months for the employee and type. GROUP BY
            // idEmployees gives at most one row.
            string sql = string.Format(@"SELECT     idEmployees, SUM(Total) AS Total
                  FROM HoursPackageRealTimeResume
                  WHERE deletedAt IS NULL AND (idEmployees = '{0}') AND (idType = '{1}')
                  GROUP BY idEmployees", SqlText(idEmployee), type);

            DataSet dataSet = GetFromDB(sql);
            // With no matching rows the grouped query returns no row, so the method yields 0
            // instead of reading Rows[0].
            if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0)
                return Convert.ToInt32(dataSet.Tables[0].Rows[0]["Total"]);
            else
                return 0;
        }

        /// <summary>
        /// Obter total bancos de horas por tipo e DATA(yyyy, mm) (lembrar que deve ser criado por mês)
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="type"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public int GetRealHourBalanceByEmployeeTotalByTypeAndDate(string idEmployee, string type, DateTime date)
        {
            // Limited to the year and month of date. If more than one live row exists for the same
            // month, SUM adds them; rows of 100 and 50 give 150. With no rows the result is 0.
            string sql = string.Format(@"SELECT     idEmployees, SUM(Total) AS Total
                  FROM HoursPackageRealTimeResume
                  WHERE deletedAt IS NULL AND (idEmployees = '{0}') AND (idType = '{1}') AND year='{2}' AND month='{3}'
                  GROUP BY idEmployees", SqlText(idEmployee), SqlText(type), date.Year, date.Month);

            DataSet dataSet = GetFromDB(sql);
            if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0)
                return Convert.ToInt32(dataSet.Tables[0].Rows[0]["Total"]);
            else
                return 0;
        }

        /// <summary>
        /// Obter o resumo
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetRealHourBalanceByEmployeeTotal(string idEmployee)
        {
            // Returns the live monthly totals for every type and month of the employee, with no
            // year or month filter.
            string sql = string.Format(@"SELECT   idHoursPackageRealResume, idEmployees, idType, Total
                  FROM HoursPackageRealTimeResume
                  WHERE deletedAt IS NULL AND idEmployees = '{0}'", SqlText(idEmployee));

            DataSet dataSet = GetFromDB(sql);
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Insert Hour Package real Time Resume DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="idType"></param>
        /// <param name="nMinutes"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public string InsertHourPackageRealTimeResumeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            //Cria idHoursPackageRealResume
            string idHoursPackageRealResume = Guid.NewGuid().ToString();

            // nMinutes becomes the starting Total. InsertHourBalanceDate always passes 0 and adds
            // minutes later through updates. Year and month are stored as separate columns, and
            // the monthly lookups match on them.
            string query = string.Format(@"INSERT INTO [HoursPackageRealTimeResume] (idHoursPackageRealResume, [idEmployees], [idType], [Total], [year], [month], createdAt)
                  VALUES ('{0}','{1}','{2}','{3}','{4}','{5}', '{6}')",
                                    idHoursPackageRealResume, SqlText(idEmployee), SqlText(idType), nMinutes, date.Year, date.Month, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return idHoursPackageRealResume;
        }

        /// <summary>
        /// Update Hour Package real Time Resume DB
        /// </summary>
        /// <param name="id"></param>
        /// <param name="idEmployee"></param>
        /// <param name="idType"></param>
        /// <param name="nMinutes"></param>
        /// <returns></returns>
        public string UpdateHourPackageRealResumeDB(string id, string idEmployee, string idType, int nMinutes)
        {
            // Selects the row by id and rewrites employee, type and Total. Year and month stay as
            // they were.
            string query = string.Format(@"UPDATE HoursPackageRealTimeResume
                  SET [idEmployees] = '{0}',[idType] = '{1}',[Total] = '{2}', updatedAt = '{4}'
                  WHERE idHoursPackageRealResume='{3}'",
                               SqlText(idEmployee), SqlText(idType), nMinutes, SqlText(id), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return id;
        }

        /// <summary>
        /// Update Hour Package real Time Resume DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="idType"></param>
        /// <param name="nMinutes"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public string UpdateHourPackageRealResumeOfEmpAndTypeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            // Matches by employee, type, year and month with no deletedAt condition, so it sets
            // Total on every matching row. The value written is an absolute total, not a delta;
            // callers compute it first.
            string query = string.Format(@"UPDATE HoursPackageRealTimeResume
                  SET  [Total] = '{2}', updatedAt = '{5}'
                  WHERE idEmployees='{0}' and idType='{1}' and year='{3}' and month='{4}'",
                               SqlText(idEmployee), SqlText(idType), nMinutes, date.Year, date.Month, Parameters.DateTimeNowToString());
            // Converts the ExecuteScalar result to text, because this method returns a string.
            return ExecuteScalar(query).ToString();
        }


        /// <summary>
        /// Delete Hour Package Real Resume DB
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DeleteHourPackageRealResumeDB(string id)
        {
            // Soft-deletes one monthly total row by id. It returns 1 whatever the outcome.
            string query = string.Format(@"UPDATE HoursPackageRealTimeResume SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idHoursPackageRealResume = '{0}' ", SqlText(id), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 1;
        }

        /// <summary>
        /// Insert Hours Package resume
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="total"></param>
        /// <param name="date"></param>
        /// <param name="approved"></param>
        /// <param name="idTypeHourPackageReal"></param>
        /// <returns></returns>
        public string InsertHoursPackageResume(string idEmployee, int total, DateTime date, bool approved, string idTypeHourPackageReal, bool justificationByEmployee)
        {
            // The id is generated here and returned so the caller can update or delete this exact
            // row later.
            string idHoursPackageResume = Guid.NewGuid().ToString();

            // The date is stored both whole and split into day, month and year. The day-based
            // delete and lookup use the split columns, and the range queries use the date column.
            // approved is formatted by bool.ToString as True or False, while
            // justificationByEmployee goes through Parameters.BoolToInt.
            string query = string.Format(@"INSERT INTO [HoursPackageResume] (idHoursPackageResume, [idEmployee], [total], [date], [day], [month], [year], createdAt, approved, idTypeHourPackageReal, justificationByEmployee)
                  VALUES ('{0}','{1}','{2}','{3}','{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}')",
                                    idHoursPackageResume, SqlText(idEmployee), total, Parameters.DateTimeToString(date, false), date.Day, date.Month, date.Year, Parameters.DateTimeNowToString(), approved, SqlText(idTypeHourPackageReal), Parameters.BoolToInt(justificationByEmployee));

            // Returns the new id when ExecuteScalar gives zero or more. A negative result gives
            // the string "-1".
            int result = ExecuteScalar(query);
            if (result >= 0)
            {
                return idHoursPackageResume;
            }
            return "-1";
        }

        /// <summary>
        /// Delete Hour Package Resume DB
        /// </summary>
        /// <param name="idHoursPackageResume"></param>
        /// <returns></returns>
        public int DeleteHoursPackageResumeById(string idHoursPackageResume)
        {
            // Soft-deletes a single row by id. It always returns 0.
            string query = string.Format(@"UPDATE HoursPackageResume SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idHoursPackageResume = '{0}' ", SqlText(idHoursPackageResume), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Delete Hour Package Resume DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public int DeleteHoursPackageResume(string idEmployee, DateTime date)
        {
            // Soft-deletes every live row of the employee on that calendar day, matched on the
            // split day, month and year columns rather than on date.
            string query = string.Format(@"UPDATE HoursPackageResume SET deletedAt = '{4}' WHERE deletedAt IS NULL AND idEmployee = '{0}' AND day = '{1}' AND month = '{2}' AND year = '{3}'", SqlText(idEmployee)
                   , date.Day, date.Month, date.Year, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// UpdateHoursPackageResume
        /// </summary>
        /// <param name="idHoursPackageResume"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public int UpdateHoursPackageResume(string idHoursPackageResume, int total)
        {
            // Changes only total and updatedAt. There is no deletedAt condition, so a soft-deleted
            // row with this id is also updated.
            string query = string.Format(@"UPDATE HoursPackageResume SET total = '{1}', updatedAt = '{2}' WHERE idHoursPackageResume = '{0}' ", SqlText(idHoursPackageResume), total, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// UpdateHoursPackageResumeTypeAndLocked
        /// </summary>
        /// <param name="idHoursPackageResume"></param>
        /// <param name="idTypeHourPackageReal"></param>
        /// <param name="locked"></param>
        /// <returns></returns>
        public int UpdateHoursPackageResumeTypeAndLocked(string idHoursPackageResume, string idTypeHourPackageReal, bool locked)
        {
            // Sets the type id and the locked flag together. locked goes through
            // Parameters.BoolToInt, and the placeholders run {0} id, {1} type, {2} timestamp, {3}
            // locked.
            string query = string.Format(@"UPDATE HoursPackageResume SET idTypeHourPackageReal = '{1}', updatedAt = '{2}', locked = '{3}' WHERE idHoursPackageResume = '{0}' ", 
                SqlText(idHoursPackageResume), SqlText(idTypeHourPackageReal), Parameters.DateTimeNowToString(), Parameters.BoolToInt(locked));
            ExecuteScalar(query);
            return 0;
        }


        /// <summary>
        /// UpdateHoursPackageResumeApproved
        /// </summary>
        /// <param name="idHoursPackageResume"></param>
        /// <param name="approved"></param>
        /// <returns></returns>
        public int UpdateHoursPackageResumeApproved(string idHoursPackageResume, bool approved, string idTypeHourPackageReal)
        {
            // Approval and type are written in the same statement, so callers must always supply
            // the type id, even when only changing approval.
            string query = string.Format(@"UPDATE HoursPackageResume SET approved = '{1}', updatedAt = '{2}', idTypeHourPackageReal = '{3}' WHERE idHoursPackageResume = '{0}' ", 
                SqlText(idHoursPackageResume), Parameters.BoolToInt(approved), Parameters.DateTimeNowToString(), SqlText(idTypeHourPackageReal));
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// UpdateHoursPackageResumeJustificationAndNotesByEmployee
        /// </summary>
        /// <param name="idHoursPackageResume"></param>
        /// <param name="justificationByEmployee"></param>
        /// <param name="notesByEmployee"></param>
        /// <returns></returns>
        public int UpdateHoursPackageResumeJustificationAndNotesByEmployee(string idHoursPackageResume, bool justificationByEmployee, string notesByEmployee)
        {
            // query first holds an optional SET fragment and is then overwritten with the full
            // statement. When justificationByEmployee is false, ", locked = '1'" is spliced in
            // through {3}, so the row is also locked. When it is true, locked is left as it was.
            string query = "";
            if (!justificationByEmployee) {
                query = ", locked = '1'";
            }
            query = string.Format(@"UPDATE HoursPackageResume SET justificationByEmployee = '{0}', notesByEmployee = '{1}', updatedAt = '{2}'{3} WHERE idHoursPackageResume = '{4}' ", 
                Parameters.BoolToInt(justificationByEmployee), SqlText(notesByEmployee), Parameters.DateTimeNowToString(), query, SqlText(idHoursPackageResume));
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Get Hours Package Resume DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageResume(string idEmployee, DateTime startDate, DateTime endDate, bool onlyPackageHours, bool all)
        {
            // onlyPackageHours keeps rows whose type is the fixed id literal or has no type.
            string query1 = "";
            if (onlyPackageHours)
            {
                query1 = " AND (hpr.idTypeHourPackageReal = '28e78659-e182-484f-9a16-3db0aaffd012' OR hpr.idTypeHourPackageReal IS NULL)";
            }
            string query2 = "";
            // Unless all is true, rows explicitly marked approved 'false' are excluded. Rows with
            // a null approved still count.
            if (!all)
            {
                query2 = "AND (hpr.approved = 'true' OR hpr.approved IS NULL)";
            }

            // Joins Employees to add name and number. Only rows already justified by the employee
            // are returned. BETWEEN is inclusive at both ends, and results are sorted by date
            // ascending.
            string sql = string.Format(@"SELECT hpr.idHoursPackageResume, hpr.idEmployee, hpr.total, hpr.date, hpr.day, hpr.month, hpr.year, hpr.approved, hpr.idTypeHourPackageReal, e.name, e.number, hpr.locked, hpr.manual, hpr.totalManual, hpr.justificationByEmployee, hpr.notesByEmployee FROM HoursPackageResume hpr, Employees e WHERE hpr.deletedAt IS NULL AND hpr.idEmployee = '{0}'AND hpr.date BETWEEN '{1}' AND '{2}' AND e.idEmployees = hpr.idEmployee AND hpr.justificationByEmployee = 'true' {3} {4} ORDER BY hpr.date ASC ", SqlText(idEmployee),
               Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false), query1, query2);

            // Callers must handle null, which is returned when GetFromDB yields no DataSet or no
            // tables. In that case the SQL is logged at Info level and a fixed label at Error
            // level.
            DataSet dataSet = GetFromDB(sql);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("GetHoursPackageToApprove");

            return null;
        }

        /// <summary>
        /// Get Hours Package To Approve DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageToApprove(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Lists rows still waiting for approval: approved is 'false' and the employee has
            // justified them. It has no type filter and no ordering.
            string query = string.Format(@"SELECT hpr.idHoursPackageResume, hpr.idEmployee, hpr.total, hpr.date, hpr.day, hpr.month, hpr.year, e.name, e.number, hpr.locked, hpr.approved, hpr.totalManual, hpr.justificationByEmployee, hpr.notesByEmployee FROM HoursPackageResume hpr, Employees e WHERE hpr.deletedAt IS NULL AND hpr.idEmployee = '{0}'AND hpr.date BETWEEN '{1}' AND '{2}' AND hpr.approved = 'false' AND e.idEmployees = hpr.idEmployee AND hpr.justificationByEmployee = 'true' ", SqlText(idEmployee),
               Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }
            Log.Info(query);
            Log.Error("GetHoursPackageToApprove");

            return null;
        }

        /// <summary>
        /// Get Hours Package To Justification By Employee DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageToJustificationByEmployee(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Lists rows the employee has not yet justified and that are not locked. These are the
            // opposite of the justified rows returned by the approval and resume queries.
            string query = string.Format(
                @"SELECT hpr.idHoursPackageResume, hpr.idEmployee, hpr.total, hpr.date, hpr.day, hpr.month, hpr.year, e.name, e.number, hpr.locked, hpr.approved, hpr.totalManual, hpr.justificationByEmployee, hpr.notesByEmployee FROM HoursPackageResume hpr, Employees e WHERE hpr.deletedAt IS NULL AND hpr.idEmployee = '{0}'AND hpr.date BETWEEN '{1}' AND '{2}' AND hpr.justificationByEmployee = 'false' AND e.idEmployees = hpr.idEmployee AND hpr.locked = 'false' ", SqlText(idEmployee),
               Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetHoursPackageToApprove");

            return null;
        }

        /// <summary>
        /// Saber se existe horas no banco no dia atual
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageResumeDay(string idEmployee, DateTime date)
        {
            // Matches the day through the split day, month and year columns and returns every
            // column. The table may hold several rows for the day.
            string query = string.Format(@"SELECT * FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployee = '{0}'AND day = '{1}' AND month = '{2}' AND year = '{3}' ", SqlText(idEmployee)
                   , date.Day, date.Month, date.Year);

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetHoursPackageResumeDay");

            return null;
        }

        /// <summary>
        /// Obter o total de bancos de horas manuais de um mes de um utilizador
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="month"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageManualFromMonthOfEmployee(string idEmployee, int month, int year)
        {
            // Restricted to rows flagged manual = 1 that are approved or unapproved-null, with the
            // fixed type id or no type. It returns every column for the month.
            string query = string.Format(@"SELECT * FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployee = '{0}' AND month = '{1}' AND year = '{2}' AND (approved IS NULL OR approved = 'true' ) AND (idTypeHourPackageReal IS NULL OR idTypeHourPackageReal = '28e78659-e182-484f-9a16-3db0aaffd012' ) AND manual = 1 ", SqlText(idEmployee)
                   , month, year);

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetTotalHoursPackageFromMonthOfEmployee: idEmployee  " + idEmployee + "  month " + month + "  year  " + year);

            return null;
        }

        /// <summary>
        /// Obter o total de bancos de horas de um mes de um utilizador
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="month"></param>
        /// <param name="year"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public DataTable GetTotalHoursPackageFromMonthOfEmployee(string idEmployee, int month, int year, int day = -1)
        {
            // The default of -1 adds no day filter. Any other value leaves that day out of the
            // month. For example, day 15 sums every qualifying day of the month except the 15th.
            string specificDay = "";
            if (day != -1) {
                specificDay = string.Format("AND day <> '{0}'", day);
            }
            // Returns a one-row, one-column table. When no row qualifies, SQL's SUM yields NULL,
            // so the cell holds DBNull instead of 0, and callers must check for it.
            string query = string.Format(@"SELECT SUM(total) FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployee = '{0}' AND month = '{1}' AND year = '{2}' AND (approved IS NULL OR approved = 'true' ) AND (idTypeHourPackageReal IS NULL OR idTypeHourPackageReal = '28e78659-e182-484f-9a16-3db0aaffd012' ) AND justificationByEmployee = 'true' {3} ", SqlText(idEmployee)
                   , month, year, specificDay);

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetTotalHoursPackageFromMonthOfEmployee: idEmployee  " + idEmployee + "  month " + month + "  year  " + year);

            return null;
        }


        /// <summary>
        /// Obter o total de bancos de horas de um utilizador
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetTotalHoursPackageFromEmployee(string idEmployee)
        {
            // Sums all justified rows of the employee across every date. It ignores approval and
            // type, unlike the monthly total.
            string query = string.Format(@"SELECT SUM(total) FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployee = '{0}' AND justificationByEmployee = 'true'", SqlText(idEmployee));

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetTotalHoursPackageFromEmployee: idEmployee  " + idEmployee);

            return null;
        }

        /// <summary>
        /// Insert Hours Package Banco de Horas
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <param name="balance"></param>
        /// <returns></returns>
        public int InsertHoursPackage(string idEmployee, DateTime date, int balance)
        {
            string idHoursPackage = Guid.NewGuid().ToString();

            // Writes one monthly balance row keyed by employee, month and year, with the full date
            // kept as well. It returns 0 whatever ExecuteScalar reports.
            string query = string.Format(@"INSERT INTO [HoursPackage] (idHoursPackage, [idEmployee], [date], [month], [year], balance, createdAt)
                  VALUES ('{0}','{1}','{2}','{3}','{4}','{5}', '{6}')",
                                    idHoursPackage, SqlText(idEmployee), Parameters.DateTimeToString(date, false),
                   date.Month, date.Year, balance, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Update Hours Package Banco de Horas
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <param name="balance"></param>
        /// <returns></returns>
        public int UpdateHoursPackage(string idEmployee, DateTime date, int balance)
        {
            // Finds the row by employee, month and year, not by id. It has no deletedAt condition,
            // so soft-deleted rows for that month are updated too.
            string query = string.Format(@"UPDATE [HoursPackage] SET balance = '{0}', updatedAt = '{1}' WHERE idEmployee = '{2}' AND month = '{3}' AND year = '{4}' ", balance, Parameters.DateTimeNowToString(), SqlText(idEmployee)
                   , date.Month, date.Year);
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Delete Hours Package Banco de Horas
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public int DeleteHoursPackage(string idEmployee, DateTime date)
        {
            // Soft-deletes the employee's balance rows for the month of date. The day part of date
            // is ignored.
            string query = string.Format(@"UPDATE HoursPackage SET deletedAt = '{3}' WHERE deletedAt IS NULL AND idEmployee = '{0}' AND month = '{1}' AND year = '{2}'", SqlText(idEmployee), date.Month, date.Year, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Get (BH) bancos de Horas
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllHoursPackage()
        {
            // Returns live balance rows for all employees, in no stated order.
            string query = string.Format(@"SELECT idHoursPackage, idEmployee, date, month, year, balance FROM HoursPackage WHERE deletedAt IS NULL ");
            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetAllHoursPackage");

            return null;
        }

        /// <summary>
        /// Get (BH) bancos de Horas
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="month"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndDate(string idEmployee, int month, int year)
        {
            // Filters by the integer month and year columns. It returns raw balances without the
            // balanceStr column added by the other HoursPackage readers.
            string query = string.Format(@"SELECT idHoursPackage, idEmployee, date, month, year, balance FROM HoursPackage WHERE deletedAt IS NULL AND idEmployee = '{0}' AND month = '{1}' AND year = '{2}'", SqlText(idEmployee), month, year);

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetAllHoursPackage");

            return null;
        }

        /// <summary>
        /// Get (BH) bancos de Horas
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetAllHoursPackageFiltrerByIdEmployee(string idEmployee)
        {
            string query = string.Format(@"SELECT idHoursPackage, idEmployee, date, month, year, balance FROM HoursPackage WHERE deletedAt IS NULL AND idEmployee = '{0}' ORDER BY date DESC", SqlText(idEmployee));

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    DataTable dtHours = dataSet.Tables[0];

                    // The column exists only in the returned in-memory table and is never written
                    // back to HoursPackage.
                    dtHours.Columns.Add("balanceStr", typeof(string));

                    for (int i = 0; i < dtHours.Rows.Count; i++)
                    {
                        // balance is read as minutes, so every row must hold a convertible,
                        // non-null value. Convert.ToInt32 throws on DBNull.
                        TimeSpan t = TimeSpan.FromMinutes(Convert.ToInt32( dtHours.Rows[i]["balance"]));
                        // (int)TotalHours truncates toward zero, and the custom mm format prints
                        // the minute part without a sign. Any minus sign is then stripped so the
                        // sign can be re-added in front. Example: -125 minutes gives -2 and 05,
                        // which becomes "-2:05", then "2:05" after stripping.
                        string strr =
                                    $"{(int)t.TotalHours}:{t:mm}"
                                        .Replace("-","");
                        // Pads single-digit hours to two digits: "2:05" becomes "02:05". Values of
                        // 100 hours or more, such as "100:00", are already long enough and stay as
                        // they are.
                        if (strr.Length < 5) {
                            strr = "0" + strr;
                        }
                        // Restores the sign once, in front. -125 minutes ends as "-02:05". -30
                        // minutes truncates to 0 hours and ends as "-00:30", keeping the sign even
                        // though the hour part is zero.
                        if (t.TotalMinutes < 0) {
                            strr = "-" + strr;
                        }
                        dtHours.Rows[i]["balanceStr"] = strr;
                    }

                    // Tables[0] is the same object as dtHours, so the added balanceStr values are
                    // included.
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetAllHoursPackage");

            return null;
        }

        /// <summary>
        /// Get (BH) bancos de Horas
        /// </summary>
        /// <param name="idEmployeesList"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable GetAllHoursPackageFiltrerByAllEmployeesMonth(string idEmployeesList, DateTime startDate, DateTime endDate)
        {
            // idEmployeesList is placed verbatim inside IN (...), so callers must pass an
            // already-quoted, comma-separated list such as 'a','b'. Deleted employees and
            // departments are left out. Rows are sorted by employee number, then by date.
            string query = string.Format(@"SELECT hp.idHoursPackage, hp.idEmployee, hp.date, hp.month, hp.year, hp.balance, e.number, e.name, d.name AS depName, e.rhEmployeeNumber FROM HoursPackage hp, Employees e, Department d
                WHERE hp.deletedAt IS NULL AND e.deletedAt IS NULL AND d.deletedAt IS NULL AND hp.idEmployee IN ({0}) AND hp.idEmployee = e.idEmployees AND hp.date BETWEEN '{1}' AND '{2}' AND e.idDepartment = d.idDepartment
                ORDER BY e.number, hp.date", idEmployeesList, Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    DataTable dtHours = dataSet.Tables[0];

                    dtHours.Columns.Add("balanceStr", typeof(string));

                    for (int i = 0; i < dtHours.Rows.Count; i++)
                    {
                        // Same minutes-to-text conversion as in
                        // GetAllHoursPackageFiltrerByIdEmployee. -125 becomes "-02:05" and 65
                        // becomes "01:05".
                        TimeSpan t = TimeSpan.FromMinutes(Convert.ToInt32( dtHours.Rows[i]["balance"]));
                        string strr =
                                    $"{(int)t.TotalHours}:{t:mm}"
                                        .Replace("-","");
                        if (strr.Length < 5) {
                            strr = "0" + strr;
                        }
                        if (t.TotalMinutes < 0) {
                            strr = "-" + strr;
                        }
                        dtHours.Rows[i]["balanceStr"] = strr;
                    }

                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetAllHoursPackage");

            return null;
        }

        /// <summary>
        /// Get (BH) bancos de Horas
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(string idEmployee, DateTime date)
        {
            // For month 3 of year Y, the first branch keeps months 1 and 2 of years up to Y, and
            // year < Y keeps every month of earlier years. Together they select months strictly
            // before the one in date, newest first.
            string query = string.Format(@"SELECT idHoursPackage, idEmployee, date, month, year, balance FROM HoursPackage WHERE deletedAt IS NULL AND idEmployee = '{0}' AND ((month < '{1}' AND year <= '{2}') OR (year < '{2}')) ORDER BY date DESC ", SqlText(idEmployee), date.Month, date.Year);

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(query);
            Log.Error("GetAllHoursPackage");

            return null;
        }

        /// <summary>
        /// Reset HoursPackage
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public int ClearHoursPackage(string idEmployee)
        {
            // Two statements in one batch soft-delete every live HoursPackage and
            // HoursPackageResume row of the employee with the same timestamp. Real-time rows and
            // manual adjustments are not touched.
            string query = string.Format(@"UPDATE HoursPackage SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployee = '{0}'; UPDATE HoursPackageResume SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idEmployee = '{0}';  ", SqlText(idEmployee), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Get Hours Package Resume DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageResume(string idEmployee)
        {
            // Overload with no date range: it returns all justified rows that are approved or have
            // a null approval, of any type, oldest first. Its callers must also handle a null
            // result.
            string sql = string.Format(@"SELECT hpr.idHoursPackageResume, hpr.idEmployee, hpr.total, hpr.date, hpr.day, hpr.month, hpr.year, hpr.approved, hpr.idTypeHourPackageReal, e.name, e.number, hpr.locked, hpr.justificationByEmployee, hpr.notesByEmployee FROM HoursPackageResume hpr, Employees e WHERE hpr.deletedAt IS NULL AND hpr.idEmployee = '{0}' AND (hpr.approved = 'true' OR hpr.approved IS NULL) AND e.idEmployees = hpr.idEmployee AND hpr.justificationByEmployee = 'true' ORDER BY hpr.date ASC ", SqlText(idEmployee));

            DataSet dataSet = GetFromDB(sql);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }
            Log.Info(sql);
            Log.Error("GetHoursPackageToApprove");

            return null;
        }

        /// <summary>
        /// Get Hours Package Manual Adjustments DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageManualAdjustments(string idEmployee)
        {
            // Returns all of the employee's manual adjustments with a balanceStr column. balance
            // is treated as minutes, as in HoursPackage.
            string sql = string.Format(@"SELECT * FROM HoursPackageManualAdjustments WHERE deletedAt IS NULL AND idEmployees = '{0}'", SqlText(idEmployee));

            DataSet dataSet = GetFromDB(sql);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    DataTable dtHours = dataSet.Tables[0];

                    dtHours.Columns.Add("balanceStr", typeof(string));
                    for (int i = 0; i < dtHours.Rows.Count; i++) {
                        // Same formatting as the HoursPackage readers, with the sign applied
                        // inline. -90 minutes gives -1 and 30, becoming "1:30", then "01:30", then
                        // "-01:30".
                        TimeSpan t = TimeSpan.FromMinutes(Convert.ToInt32(dtHours.Rows[i]["balance"]));
                        string strr =
                                    $"{(int)t.TotalHours}:{t:mm}".Replace("-", "");
                        if (strr.Length < 5) {
                            strr = "0" + strr;
                        }

                        dtHours.Rows[i]["balanceStr"] = (t.TotalMinutes < 0 ? "-" + strr :
                             strr);
                    }

                    return dataSet.Tables[0];
                }
            }

            Log.Info(sql);
            Log.Error("GetTotalHoursPackageFromEmployee: idEmployee  " + idEmployee);

            return null;
        }

        /// <summary>
        /// Get Hours Package Manual Adjustments
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="month"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        public DataTable GetHoursPackageManualAdjustmentsByDate(string idEmployee, int month, int year)
        {
            // Returns the month's adjustments without balanceStr. Callers that need the text form
            // must format it themselves.
            string sql = string.Format(@"SELECT * FROM HoursPackageManualAdjustments WHERE deletedAt IS NULL AND idEmployees = '{0}' AND month = '{1}' AND year = '{2}'", SqlText(idEmployee), month, year);

            DataSet dataSet = GetFromDB(sql);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    return dataSet.Tables[0];
                }
            }

            Log.Info(sql);
            Log.Error("GetTotalHoursPackageFromEmployee: idEmployee  " + idEmployee);

            return null;
        }

        /// <summary>
        /// Insert Hours Package Manual Adjustments
        /// </summary>
        /// <param name="idEmployees"></param>
        /// <param name="month"></param>
        /// <param name="year"></param>
        /// <param name="balance"></param>
        /// <returns></returns>
        public int InsertHoursPackageManualAdjustments(string idEmployees, int month, int year, int balance)
        {
            string idHoursPackageManualAdjustments = Guid.NewGuid().ToString();

            // Adjustments are keyed by month and year, not by day.
            // GetTotalHoursPackageFromEmployeeAndDate sums them by month when includeManual is
            // set.
            string query = string.Format(@"INSERT INTO [HoursPackageManualAdjustments] (idHoursPackageManualAdjustments, [idEmployees], [month], [year], balance, createdAt)
                  VALUES ('{0}','{1}','{2}','{3}','{4}','{5}')", idHoursPackageManualAdjustments, SqlText(idEmployees), month,
                   year, balance, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Delete Hours Package Manual Adjustments
        /// </summary>
        /// <param name="idHoursPackageManualAdjustments"></param>
        /// <returns></returns>
        public int DeleteHoursPackageManualAdjustments(string idHoursPackageManualAdjustments)
        {
            // Soft-deletes one adjustment by id. It returns 0 whatever the outcome.
            string query = string.Format(@"UPDATE HoursPackageManualAdjustments SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idHoursPackageManualAdjustments = '{0}' ", SqlText(idHoursPackageManualAdjustments), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// UpdateHoursPackageResumeLocked
        /// </summary>
        /// <param name="idHoursPackageResume"></param>
        /// <param name="locked"></param>
        /// <returns></returns>
        public int UpdateHoursPackageResumeLocked(string idHoursPackageResume, bool locked)
        {
            // Changes only locked and updatedAt. locked is stored through Parameters.BoolToInt, as
            // in the other lock updates.
            string query = string.Format(@"UPDATE HoursPackageResume SET locked = '{1}', updatedAt = '{2}' WHERE idHoursPackageResume = '{0}' ", SqlText(idHoursPackageResume), Parameters.BoolToInt(locked), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Sums approved, justified rows that have the fixed type id or no type, within the date
        /// range. option 1 keeps only positive totals, option 2 only negative ones, and any other
        /// value keeps all. Unlike other readers, approved must be exactly 'true' here.
        /// </summary>
        public int GetTotalHoursPackageFromEmployeeAndDate(string idEmployee, DateTime startDate, DateTime endDate, int option, bool includeManual)
        {
            int total = 0;

            string query1 = "";
            if (option == 1) {
                query1 = " AND total > 0 ";
            } else if (option == 2) {
                query1 = " AND total < 0 ";
            }
            string query = string.Format(@"SELECT SUM(total) as total FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployee = '{0}' AND date BETWEEN '{1}' AND '{2}' AND approved = 'true' AND justificationByEmployee = 'true' AND (idTypeHourPackageReal IS NULL OR idTypeHourPackageReal = '28e78659-e182-484f-9a16-3db0aaffd012' )  {3} ", SqlText(idEmployee),
               Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate.Date.AddDays(1).AddSeconds(-1), false), query1);

            DataSet dataSet = GetFromDB(query);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    // Skips the conversion when SUM came back NULL, which ToString renders as
                    // empty text. The total then stays 0.
                    if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Rows[0][0].ToString() != "") {
                        total = Convert.ToInt32(dataSet.Tables[0].Rows[0][0]);
                    }
                }
            }
            // Adds all manual adjustments up to and including endDate's month, with no lower bound
            // from startDate and no sign filter from option. For month 6 of year Y, this covers
            // months 1 to 6 of Y plus every month of earlier years.
            if (includeManual) {
                //Buscar manuais
                query = string.Format(
                    @"SELECT SUM(balance) as total FROM HoursPackageManualAdjustments WHERE deletedAt IS NULL AND idEmployees = '{0}' AND ((month <= '{1}' AND year <= '{2}') OR year < '{2}')", SqlText(idEmployee),
                   endDate.Month, endDate.Year);

                dataSet = GetFromDB(query);
                if (dataSet != null) {
                    if (dataSet.Tables.Count > 0) {
                        if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Rows[0][0].ToString() != "") {
                            total += Convert.ToInt32(dataSet.Tables[0].Rows[0][0]);
                        }
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Works in seconds, summing compensatoryBreakSeconds from WorkResume. onlyManual skips
        /// WorkResume entirely. includeManual adds adjustments dated before endDate. onlyManual
        /// adds adjustments between startDate and endDate. If both flags are true, both adjustment
        /// sums are added to the total.
        /// </summary>
        public int GetTotalCompensatoryBreakFromEmployeeAndDate(string idEmployee, DateTime startDate, DateTime endDate, int option, bool includeManual, bool onlyManual)
        {
            int total = 0;
            string query1 = "";
            string query;
            if (!onlyManual) {
                if (option == 1) {
                    query1 = " AND compensatoryBreakSeconds > 0 ";
                } else if (option == 2) {
                    query1 = " AND compensatoryBreakSeconds < 0 ";
                }
                // Uses the same end-of-day upper bound as the hour-package total. option 1 keeps
                // positive rows, option 2 negative rows, and any other value keeps all.
                query = string.Format(@"SELECT SUM(compensatoryBreakSeconds) as total FROM WorkResume WHERE deletedAt IS NULL AND idEmployee = '{0}' AND date BETWEEN '{1}' AND '{2}' {3} ", SqlText(idEmployee),
                   Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate.Date.AddDays(1).AddSeconds(-1), false), query1);

                DataSet dataSet = GetFromDB(query);
                if (dataSet != null) {
                    if (dataSet.Tables.Count > 0) {
                        if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Rows[0][0].ToString() != "") {
                            total = Convert.ToInt32(dataSet.Tables[0].Rows[0][0]);
                        }
                    }
                }
            }
            if (includeManual) {
                //Buscar manuais
                query = string.Format(
                    @"SELECT SUM(balance) as total FROM CompensatoryBreakManualAdjustments WHERE deletedAt IS NULL AND idEmployees = '{0}' AND date < '{1}'", SqlText(idEmployee),
                   Parameters.DateTimeToString(endDate, false));

                DataSet dataSet2 = GetFromDB(query);
                if (dataSet2 != null) {
                    if (dataSet2.Tables.Count > 0) {
                        if (dataSet2.Tables[0] != null && dataSet2.Tables[0].Rows.Count > 0 && dataSet2.Tables[0].Rows[0][0].ToString() != "") {
                            total += Convert.ToInt32(dataSet2.Tables[0].Rows[0][0]);
                        }
                    }
                }
            }

            if (onlyManual) {
                query = string.Format(
                   @"SELECT SUM(balance) as total FROM CompensatoryBreakManualAdjustments WHERE deletedAt IS NULL AND idEmployees = '{0}' AND date BETWEEN '{1}' AND '{2}' ", SqlText(idEmployee),
                  Parameters.DateTimeToString(startDate, false), Parameters.DateTimeToString(endDate, false));

                DataSet dataSet2 = GetFromDB(query);
                if (dataSet2 != null) {
                    if (dataSet2.Tables.Count > 0) {
                        if (dataSet2.Tables[0] != null && dataSet2.Tables[0].Rows.Count > 0 && dataSet2.Tables[0].Rows[0][0].ToString() != "") {
                            total += Convert.ToInt32(dataSet2.Tables[0].Rows[0][0]);
                        }
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Get Compensatory Break manual Adjustments DB
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <returns></returns>
        public DataTable GetCompensatoryBreakManualAdjustments(string idEmployee)
        {
            string sql = string.Format(@"SELECT * FROM CompensatoryBreakManualAdjustments WHERE deletedAt IS NULL AND idEmployees = '{0}'", SqlText(idEmployee));

            DataSet dataSet = GetFromDB(sql);
            if (dataSet != null) {
                if (dataSet.Tables.Count > 0) {
                    DataTable dtHours = dataSet.Tables[0];

                    dtHours.Columns.Add("balanceStr", typeof(string));

                    for (int i = 0; i < dtHours.Rows.Count; i++) {
                        // balance is read here as seconds, not minutes. The mm format drops
                        // leftover seconds: 5400 seconds becomes "01:30", and 90 seconds becomes
                        // "00:01".
                        TimeSpan t = TimeSpan.FromSeconds(Convert.ToInt32(dtHours.Rows[i]["balance"]));
                        string strr =
                                    $"{(int)t.TotalHours}:{t:mm}"
                                        .Replace("-", "");
                        if (strr.Length < 5) {
                            strr = "0" + strr;
                        }
                        // Negative balances get their sign back in front after padding. -5400
                        // seconds becomes "-01:30".
                        if (t.TotalMinutes < 0) {
                            strr = "-" + strr;
                        }
                        dtHours.Rows[i]["balanceStr"] = strr;
                    }

                    return dataSet.Tables[0];
                }
            }

            Log.Info(sql);
            Log.Error("GetTotalHoursPackageFromEmployee: idEmployee  " + idEmployee);

            return null;
        }

        /// <summary>
        /// Insert Compensatory Break Manual Adjustments
        /// </summary>
        /// <param name="idEmployees"></param>
        /// <param name="date"></param>
        /// <param name="balance"></param>
        /// <returns></returns>
        public int InsertCompensatoryBreakManualAdjustments(string idEmployees, DateTime date, int balance)
        {
            string idCompensatoryBreakManualAdjustments = Guid.NewGuid().ToString();

            // Unlike hour-package adjustments, these are dated by a full date, which the
            // date-based filters in GetTotalCompensatoryBreakFromEmployeeAndDate compare against.
            string query = string.Format(@"INSERT INTO [CompensatoryBreakManualAdjustments] (idCompensatoryBreakManualAdjustments, [idEmployees], [date], balance, createdAt)
                  VALUES ('{0}','{1}','{2}','{3}','{4}')", idCompensatoryBreakManualAdjustments, SqlText(idEmployees), Parameters.DateTimeToString(date, false),
                   balance, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        /// <summary>
        /// Delete Compensatory Break Manual Adjustments
        /// </summary>
        /// <param name="idCompensatoryBreakManualAdjustments"></param>
        /// <returns></returns>
        public int DeleteCompensatoryBreakManualAdjustments(string idCompensatoryBreakManualAdjustments)
        {
            string query = string.Format(@"UPDATE CompensatoryBreakManualAdjustments SET deletedAt = '{1}' WHERE deletedAt IS NULL AND idCompensatoryBreakManualAdjustments = '{0}' ", SqlText(idCompensatoryBreakManualAdjustments), Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }

        public int UpdateHoursPackageResumeManual(string idHoursPackageResume, bool manual, int totalManual)
        {
            // The id is escaped once here and then passed to string.Format unchanged.
            idHoursPackageResume = SqlText(idHoursPackageResume);
            // Also forces justificationByEmployee to 'true'. The row then passes the justification
            // filters in the resume and total queries, and drops out of
            // GetHoursPackageToJustificationByEmployee.
            string query = string.Format(@"UPDATE HoursPackageResume SET manual = '{1}', totalManual = '{2}', updatedAt = '{3}', justificationByEmployee = 'true' WHERE idHoursPackageResume = '{0}' ", idHoursPackageResume, 
                Parameters.BoolToInt(manual), totalManual, Parameters.DateTimeNowToString());
            ExecuteScalar(query);
            return 0;
        }
    }
}
