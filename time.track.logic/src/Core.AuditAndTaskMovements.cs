/*
 * Part of the Core class that queues alert emails and SMS, writes localized audit rows, picks
 * attendance-map cell colors, refreshes yearly vacation totals, flags odd daily movement counts,
 * recalculates data per employee, turns raw task readings into movements and adds
 * schedule-boundary movements after an off-schedule rejection. Every method except GetColorForCell
 * wraps its body in a try/catch that logs through Shared.Log, prefixing the account id when cloud
 * mode is on, so failures are logged rather than thrown to the caller. Data is read and written
 * through _logic.DbMethods, and settings come from _logic.Parameters. The parameterless
 * processTaskMoviments feeds each pending row to its overload. RefreshVacationsResume calls
 * CalcVacationsResume only when no summary row exists yet.
 */
using DataLayer;
using System;
using System.Data;
using time.track.utils;
using System.Collections.Generic;
using log4net;
using System.Collections;
using System.Linq;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Sends one alert type for one employee to up to three recipient groups per configured
        /// alert row: the employee, the employee's superiors and fixed extra recipients. Nothing is
        /// sent directly; messages are queued through AddAlertsEmail and AddAlertsSMS. The template
        /// arguments are passed unchanged to Utils.replaceStringTemplates for every subject and
        /// body.
        /// </summary>
        public void needToSendAlert(string idEmployee, string idAlertsType, DateTime occurrenceDate, string movimentFailure, string alertLimit, string hoursTotal, string daysTotal, string documentType, string idGeneral, string strApprovedDeleted, string urlPath, string listOfDates, string timetrackPortalURL, string absencesVacationsMovements = "")
        {
            try
            {
                // MailBox runs first and unconditionally, before and independently of whether any
                // alert configuration exists for this employee and type.
                MailBox(idEmployee, idAlertsType, occurrenceDate, strApprovedDeleted);

                // Each returned row is one configured alert for this employee and type. Each row's
                // flags decide, independently, which recipient groups get a message.
                DataTable dtAlerts = _logic.DbMethods.getEmployeesAlertsByEmployeeAndType(idEmployee, idAlertsType);
                if (dtAlerts != null && dtAlerts.Rows.Count > 0)
                {
                    // The employee row is the source for the template placeholders and for the
                    // employee's own contact data; without it no alert row is processed at all.
                    DataTable dtUserEmployee = _logic.DbMethods.getEmployee(idEmployee, true);
                    if (dtUserEmployee != null && dtUserEmployee.Rows.Count > 0)
                    {
                        for (int a = 0; a < dtAlerts.Rows.Count; a++)
                        {
                            if (Convert.ToBoolean(dtAlerts.Rows[a]["sendToEmployees"]) || Convert.ToBoolean(dtAlerts.Rows[a]["sendToEmployeesSMS"]))
                            {
                                // Subject and body are rendered once from the employee templates
                                // and shared by email and SMS; the SMS only uses the body text.
                                string subject = Utils.replaceStringTemplates(dtUserEmployee, dtAlerts.Rows[a]["employeesSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements);
                                string text = Utils.replaceStringTemplates(dtUserEmployee, dtAlerts.Rows[a]["employeesBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements);
                                
                                if (Convert.ToBoolean(dtAlerts.Rows[a]["sendToEmployees"]))
                                {
                                    string mail = dtUserEmployee.Rows[0]["companyEmail"].ToString();
                                    if (mail == "" || mail.Length < 6)
                                    {
                                        mail = dtUserEmployee.Rows[0]["personalEmail"].ToString();
                                    }

                                    if (mail != "" && mail.Length >= 6)
                                    {
                                        // One email per alert row goes to the employee; the row's
                                        // mergeEmailsIntoOne flag is handed on to the queue.
                                        _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[a]["idEmployeesAlerts"].ToString(), mail, subject, text, "", false, false, Convert.ToBoolean(dtAlerts.Rows[a]["mergeEmailsIntoOne"]));
                                    }
                                }
                                if (Convert.ToBoolean(dtAlerts.Rows[a]["sendToEmployeesSMS"]))
                                {
                                    // Same fallback rule as for email: the company mobile is used
                                    // unless it is empty or shorter than 6 characters, and the
                                    // result must still be at least 6 characters long.
                                    string number = dtUserEmployee.Rows[0]["companyMobilePhone"].ToString();
                                    if (number == "" || number.Length < 6)
                                    {
                                        number = dtUserEmployee.Rows[0]["personalMobilePhone"].ToString();
                                    }

                                    if (number != "" && number.Length >= 6)
                                    {
                                        _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[a]["idEmployeesAlerts"].ToString(), number, text, false);
                                    }
                                }
                            }
                            // Superiors are handled only when the row asks for superior email or
                            // superior SMS.
                            if (Convert.ToBoolean(dtAlerts.Rows[a]["sendToSuperior"]) || Convert.ToBoolean(dtAlerts.Rows[a]["sendToSuperiorSMS"]))
                            {
                                // Turns a semicolon list into a quoted-list fragment, e.g. "A;B;"
                                // loses its trailing ";" to give "A;B", then becomes "A','B".
                                // idGeneral is reassigned, so later alert rows see the converted
                                // value, which holds no ";" and passes through unchanged.
                                if (idGeneral.Contains(";"))
                                {
                                    if (idGeneral.EndsWith(";"))
                                    {
                                        idGeneral = idGeneral.Remove(idGeneral.Length - 1);
                                    }
                                    idGeneral = idGeneral.Replace(";", "','");
                                }

                                // May return several superiors; each row carries its level and
                                // typeOfLevel, which the filters below use.
                                DataTable dt_Superior = _logic.DbMethods.GetEmployeeSuperior(idEmployee);
                                if (dt_Superior != null && dt_Superior.Rows.Count > 0)
                                {
                                    DataTable dtApprovals = null;

                                    // Level filtering applies only when both approval-by-levels
                                    // parameters are on and there is an approval id to look up.
                                    // Otherwise dtApprovals stays null and every superior passes
                                    // this stage.
                                    if (_logic.Parameters.ApprovalByLevels && _logic.Parameters.ApprovalLevelUp && idGeneral != "")
                                    {
                                        dtApprovals = _logic.DbMethods.GetApprovalsById(idGeneral);
                                        if (dtApprovals != null && dtApprovals.Rows.Count > 0)
                                        {
                                            string type = dtApprovals.Rows[0]["typeOfApproval"].ToString();
                                            // When the per-type switch for the approval's type is
                                            // off, the approval rows are discarded so that level
                                            // filtering is skipped and all superiors stay
                                            // eligible.
                                            if ((type == "vacations" && !_logic.Parameters.ApprovalByLevelsVacations) ||
                                                (type == "absences" && !_logic.Parameters.ApprovalByLevelsAbsences) ||
                                                (type == "moviments" && !_logic.Parameters.ApprovalByLevelsMoviments) ||
                                                (type == "extraHours" && !_logic.Parameters.ApprovalExtraHoursRequired))
                                            {
                                                dtApprovals = null;
                                            }
                                        }
                                    }

                                    // Superior templates are rendered with the employee's data,
                                    // not the superior's, so every superior receives the same
                                    // subject and text.
                                    string subject = Utils.replaceStringTemplates(dtUserEmployee, dtAlerts.Rows[a]["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements);
                                    string text = Utils.replaceStringTemplates(dtUserEmployee, dtAlerts.Rows[a]["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements);

                                    // Collects the email addresses of all eligible superiors,
                                    // separated by ";", so that they get one queued email instead
                                    // of one each.
                                    string mails = "";
                                    for (int a2 = 0; a2 < dt_Superior.Rows.Count; a2++)
                                    {
                                        // A superior starts as eligible. With approval rows
                                        // loaded, it must match the next level above one of them.
                                        bool send = true;
                                        if (dtApprovals != null)
                                        {
                                            send = false;
                                            foreach (DataRow dr in dtApprovals.Rows)
                                            {
                                                // Eligible when the superior's level is exactly one
                                                // above an approval's levelOfApproval. For example,
                                                // an approval at level 1 lets only level-2 superiors
                                                // through.
                                                if (Convert.ToInt32(dt_Superior.Rows[a2]["level"]) == Convert.ToInt32(dr["levelOfApproval"]) + 1)
                                                {
                                                    send = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (send)
                                        {
                                            // aprovacaoExtraHoras = 0, aprovacaoFaltas = 1, aprovacaoMovimentos = 2
                                            string lav = dt_Superior.Rows[a2]["typeOfLevel"].ToString();
                                            // This branch runs unless typeOfLevel contains all
                                            // three digits. A superior whose typeOfLevel holds
                                            // "0", "1" and "2" keeps the result of the level check
                                            // for every alert type.
                                            if (!lav.Contains("0") || !lav.Contains("1") || !lav.Contains("2"))
                                            {
                                                // Only the seven listed approval-request alert types
                                                // are filtered by typeOfLevel. Other alert types
                                                // keep the level-check result.
                                                if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc" || // Email Approval extra hours request
                                                    idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6" || // Email Approval justificaded hours request
                                                    idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb" || // Email Approval Absence request
                                                    idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190" || // Sms Approval extra hours request
                                                    idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03" || // Sms Approval justificaded hours request
                                                    idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567" || // Sms Approval Absence request
                                                    idAlertsType == "08d8268f-7d1f-4cc5-9380-0238302a9f21")   // Email Approval Movement request
                                                {
                                                    send = false;

                                                    // Maps the alert type to the digit that typeOfLevel
                                                    // must contain. The extra-hours ids give "0", the
                                                    // absence and movement request ids give "1", and the
                                                    // justified-hours ids give "2". All seven ids in the
                                                    // outer condition are covered, so ai is always set
                                                    // here.
                                                    string ai = "";
                                                    if (idAlertsType == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc" || idAlertsType == "c843159b-7162-46b3-93fa-6620b5e95190")
                                                    {
                                                        ai = "0";
                                                    }
                                                    else if (idAlertsType == "48dedf33-5a46-4842-a112-01c15a3f46bb" || idAlertsType == "520c60be-a294-4a5d-a37a-e2b20fafb567" || idAlertsType == "08d8268f-7d1f-4cc5-9380-0238302a9f21")
                                                    {
                                                        ai = "1";
                                                    }
                                                    else if (idAlertsType == "9b2888f4-b719-4c9c-9201-3964eab4e3e6" || idAlertsType == "6534b33a-e945-432a-90fa-645669c3eb03")
                                                    {
                                                        ai = "2";
                                                    }
                                                    if (ai != "")
                                                    {
                                                        // The superior receives the alert only if
                                                        // typeOfLevel contains that digit. For example, with
                                                        // typeOfLevel "02" an absence request ("1") is not
                                                        // sent.
                                                        if (lav.Contains(ai))
                                                        {
                                                            send = true;
                                                        }
                                                        else
                                                        {
                                                            send = false;
                                                        }
                                                    }
                                                } 
                                            }
                                        }

                                        if (send)
                                        {
                                            if (Convert.ToBoolean(dtAlerts.Rows[a]["sendToSuperior"]))
                                            {
                                                // Same company-then-personal fallback and
                                                // 6-character minimum as for the employee. Valid
                                                // addresses are only appended here; the email is
                                                // queued after the loop.
                                                string mail = dt_Superior.Rows[a2]["companyEmail"].ToString();
                                                if (mail == "" || mail.Length < 6)
                                                {
                                                    mail = dt_Superior.Rows[a2]["personalEmail"].ToString();
                                                }
                                                if (mail != "" && mail.Length >= 6)
                                                {
                                                    mails += mail + ";";
                                                }
                                            }
                                            if (Convert.ToBoolean(dtAlerts.Rows[a]["sendToSuperiorSMS"]))
                                            {
                                                // SMS, unlike email, is queued immediately for each
                                                // eligible superior.
                                                string number = dt_Superior.Rows[a2]["companyMobilePhone"].ToString();
                                                if (number == "" || number.Length < 6)
                                                {
                                                    number = dt_Superior.Rows[a2]["personalMobilePhone"].ToString();
                                                }
                                                if (number != "" && number.Length >= 6)
                                                {
                                                    _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[a]["idEmployeesAlerts"].ToString(), number, text, false);
                                                }
                                            }
                                        }
                                    }

                                    // If no superior had a usable address, no email is queued.
                                    if (mails != "")
                                    {
                                        _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[a]["idEmployeesAlerts"].ToString(), mails, subject, text, "", false, false, Convert.ToBoolean(dtAlerts.Rows[a]["mergeEmailsIntoOne"]));
                                    }
                                }
                            }
                            // Fixed extra recipients from the alert row get the superior
                            // templates, rendered with the employee's data.
                            if (dtAlerts.Rows[a]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[a]["sendToSpecificSMS"].ToString() != "")
                            {
                                string subject = Utils.replaceStringTemplates(dtUserEmployee, dtAlerts.Rows[a]["superiorSubjectTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements);
                                string text = Utils.replaceStringTemplates(dtUserEmployee, dtAlerts.Rows[a]["superiorBodyTemplate"].ToString(), occurrenceDate, movimentFailure, alertLimit, hoursTotal, daysTotal, documentType, null, strApprovedDeleted, urlPath, "", listOfDates, timetrackPortalURL, string.Empty, absencesVacationsMovements);

                                if (dtAlerts.Rows[a]["sendToSpecificEmail"].ToString() != "")
                                {
                                    // The specific email field is passed to the queue exactly as
                                    // stored, without the length checks used for other addresses.
                                    _logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[a]["idEmployeesAlerts"].ToString(), dtAlerts.Rows[a]["sendToSpecificEmail"].ToString(), subject, text, "", false, false, Convert.ToBoolean(dtAlerts.Rows[a]["mergeEmailsIntoOne"]));
                                }
                                
                                if (dtAlerts.Rows[a]["sendToSpecificSMS"].ToString() != "")
                                {
                                    // The SMS field is a ";" separated list, and empty pieces are
                                    // skipped. For example, "911;922;" queues two SMS.
                                    foreach (string phone in dtAlerts.Rows[a]["sendToSpecificSMS"].ToString().Split(new[] { ';' }))
                                    {
                                        if (phone != "")
                                        {
                                            _logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[a]["idEmployeesAlerts"].ToString(), phone, text, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here stops the remaining alert rows for this call; whatever was
                // already queued stays queued.
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error process alert: "), ex);
            }
        }

        /// <summary>
        /// Adicionar registo de auditoria
        /// </summary>
        /// <param name="oid">Oid do tipo da ação</param>
        /// <param name="descriptionPT">Descrição em português</param>
        /// <param name="descriptionEN">Descrição em inglsês</param>
        /// <param name="descriptionFR">Descrição em francês</param>
        /// <param name="descriptionES">Descrição em espanhol</param>
        /// <param name="user">Oid do utilizador que efectuou a ação</param>
        /// <param name="app">Aplicação que originou a ação: Web, ZKLibrary, Daemon, Desktop</param>
        public void addSystemAudit(string oid, string descriptionPT, string descriptionEN, string descriptionFR, string descriptionES, string user, string app)
        {
            // Writes one audit row whose four language texts come from a per-audit-type resource
            // format with the caller's description filled in as its argument.
            try
            {
                // Audit entries for this one fixed user id are never written.
                if (user == "4a4ba34f-3395-4544-843c-db227dd9c1fc")
                {
                    return;
                }

                string res = "";
                // Finds the audit type in the cached auxiliary table to get its resource key. The
                // filter is built by plain string formatting.
                DataRow[] dr = _logic.Parameters.AllAuxTab.SystemAuditType.Select(string.Format("idSystemAuditType = '{0}'", oid));
                if (dr != null && dr.Length > 0)
                {
                    res = dr[0]["resources"].ToString();
                }

                // Each language uses its own resource format with the matching description as
                // argument {0}. A format error lands in the catch, and no audit row is written.
                // The timestamp is the local DateTime.Now.
                _logic.DbMethods.insertSystemAudit(user, oid, DateTime.Now, string.Format(Shared.Rm_GetString(res, "PT"), descriptionPT), string.Format(Shared.Rm_GetString(res, "EN"), descriptionEN), string.Format(Shared.Rm_GetString(res, "FR"), descriptionFR), string.Format(Shared.Rm_GetString(res, "ES"), descriptionES), app);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers here, the exception message is also added to the
                // logged text.
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error add system audit: " + ex.Message), ex);
            }
        }

        /// <summary>
        /// Definir a cor de fundo e texto da cela no mapa de assiduidade
        /// </summary>
        /// <param name="cellText">Texto da cela</param>
        /// <param name="backColor">Definir a cor de texto true ou cor de fundo false</param>
        public System.Drawing.Color GetColorForCell(string cellText, bool backColor)
        {
            // Lower-casing and removing spaces lets "F. 3" and "f.3" match alike. Prefixes are
            // tested in order, so "f." is tried before "f-".
            string text = cellText.ToLower();
            text = text.Replace(" ", "");

            // Vacation cells are the only case whose colors come from parameters; FromHtml parses
            // the configured strings.
            if (text.StartsWith("f."))
            {
                // férias
                if (backColor)
                {
                    return System.Drawing.ColorTranslator.FromHtml(_logic.Parameters.VacationsBackColor);
                }
                else
                {
                    return System.Drawing.ColorTranslator.FromHtml(_logic.Parameters.VacationsTextColor);
                }
            }
            else if (text.StartsWith("j-"))
            {
                // folga
                if (backColor)
                {
                    // The folga and feriado cases are the only ones besides vacations that give
                    // different back and text colors: a white background with a colored text.
                    return System.Drawing.Color.FromArgb(255, 255, 255);
                }
                else
                {
                    return System.Drawing.Color.FromArgb(124, 146, 202);
                }
            }
            else if (text.StartsWith("i-"))
            {
                // feriado
                if (backColor)
                {
                    return System.Drawing.Color.FromArgb(255, 255, 255);
                }
                else
                {
                    return System.Drawing.Color.FromArgb(231, 78, 52);
                }
            }
            else if (text.StartsWith("h-"))
            {
                // falta justificada refere ao n.º de horas em falta
                return System.Drawing.Color.FromArgb(234, 132, 62);
            }
            else if (text.StartsWith("f-"))
            {
                // falta
                return System.Drawing.Color.FromArgb(234, 216, 79);
            }
            else if (text.StartsWith("a-"))
            {
                // férias
                return System.Drawing.Color.FromArgb(124, 146, 202);
            }
            else if (text == "e")
            {
                // entrada 
                return System.Drawing.Color.FromArgb(176, 99, 168);
            }
            else
            {
                // Any text without a known prefix, including an empty one, gets white background
                // and black text.
                if (backColor)
                {
                    return System.Drawing.Color.White;
                }
                else
                {
                    return System.Drawing.Color.Black;
                }
            }
        }

        /// <summary>
        /// Recomputes the days used for one employee and year and writes them into the existing
        /// yearly summary row. Total, older and code are copied back unchanged. Passing notes as
        /// "-1" keeps the stored notes; any other value replaces them.
        /// </summary>
        public void RefreshVacationsResume(string idEmployee, int year, string notes = "-1")
        {
            try
            {
                double numberdays = 0; // Dias utilizados (Marcações das ausências com o parâmetro Gerar Mapa de Ausência = Férias
                // Vacation records add their stored numberDays as-is, so fractional values are
                // kept.
                DataTable dt_Vacations = _logic.DbMethods.GetEmployeeAllVacationsYear(idEmployee, year);
                for (int a = 0; a < dt_Vacations.Rows.Count; a++)
                {
                    numberdays += Convert.ToDouble(dt_Vacations.Rows[a]["numberDays"]);
                }

                // Absences that discount vacations are converted from hours and minutes into days.
                DataTable dt_Absences = _logic.DbMethods.GetEmployeeAbsencesDiscountVacations(idEmployee, year, -1);
                if (dt_Absences != null)
                {
                    foreach (DataRow dr in dt_Absences.Rows)
                    {
                        // Verificar se a ausência é de 5 horas ou menos, caso seja conta meio dia, senão conta um dia
                        TimeSpan ts = new TimeSpan(Convert.ToInt32(dr["hours"]), Convert.ToInt32(dr["minutes"]), 0);
                        // More than 300 minutes (5 hours) counts as a full day; anything up to and
                        // including 300 counts as half a day. For example, 4h30 (270) adds 0.5,
                        // 5h00 (300) adds 0.5 and 5h01 (301) adds 1.
                        if (ts.TotalMinutes > 300)
                        {
                            numberdays += 1;
                        }
                        else
                        {
                            numberdays += 0.5;
                        }
                    }
                }

                DataTable dt = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year);
                // When no summary exists for the year, CalcVacationsResume builds it and it is
                // read again. If it is still missing, nothing is updated and the computed days are
                // dropped.
                if (dt == null || dt.Rows.Count == 0)
                {
                    CalcVacationsResume(idEmployee, year);
                    dt = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, year);
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the used-days value and, optionally, notes change. The other figures
                    // are the ones just read.
                    _logic.DbMethods.UpdateVacationsResume(dt.Rows[0]["idVacationsResume"].ToString(), idEmployee, year, Convert.ToDouble(dt.Rows[0]["total"]), numberdays, Convert.ToDouble(dt.Rows[0]["older"]), dt.Rows[0]["code"].ToString(), notes == "-1" ? dt.Rows[0]["notes"].ToString() : notes);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error refresh vacations resume" + ex.Message), ex);
            }
        }

        /// <summary>
        /// Verificar se existe uma exceção no dia
        /// </summary>
        public void CheckExceptions(string idEmployee, DateTime date, DataTable todayMoviments)
        {
            // An odd number of movements for the day means some entry or exit lacks its pair. The
            // exception is tied to the first movement row. Zero movements count as even and add
            // nothing.
            try
            {
                // Utilizador com movimentos impares
                if (todayMoviments.Rows.Count % 2 != 0)
                {
                    // The exception text is stored in Portuguese as given here, not taken from
                    // resources.
                    _logic.DbMethods.addException(date, idEmployee, todayMoviments.Rows[0]["idMoviments"].ToString(), "24c92363-f52f-44f1-b8c0-c10a09961cd8", 1, "O funcionário tem movimentos ímpares!");
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + ""), ex);
            }
        }

        /// <summary>
        /// Fazer o recálculo dos dados
        /// </summary>
        public void ReportRecalData(ArrayList selectedIdEmployees, DateTime startDate, DateTime endDate)
        {
            // The try encloses the whole loop, so an exception from one employee stops
            // recalculation for the employees after it.
            try
            {
                // Every element of the list is cast to string; a non-string element throws and
                // ends the loop.
                foreach (string idEmployee in selectedIdEmployees)
                {
                    RecalcData(null, idEmployee, startDate, endDate, true, true);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + ""), ex);
            }
        }

        /// <summary>
        /// Tratar os movimentos de tarefas que ainda não foram processados
        /// </summary>
        public void processTaskMoviments()
        {
            try
            {
                // Fetches the task readings still to be handled; each row goes to the overload
                // below, which catches its own errors, so one bad row does not stop the rest.
                DataTable dtMoviments = _logic.DbMethods.GetTaskMoviments(1, "");
                if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                {
                    Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Task moviments not trated: " + dtMoviments.Rows.Count.ToString());

                    for (int a = 0; a < dtMoviments.Rows.Count; a++)
                        processTaskMoviments(dtMoviments.Rows[a]["idTaskManagementMoviments"].ToString(), dtMoviments.Rows[a]["cardNumber"].ToString(), dtMoviments.Rows[a]["taskNumber"].ToString(), Convert.ToDateTime(dtMoviments.Rows[a]["date"]), dtMoviments.Rows[a]["ip"].ToString());
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + ""), ex);
            }
        }

        /// <summary>
        /// Provesso dos movimentos de tarefas
        /// </summary>
        public void processTaskMoviments(string idTaskManagementMoviments, string cardNumber, string taskNumber, DateTime date, string ip)
        {
            // Turns one raw task reading into a movement for the card's employee. The reading's
            // status is set to 1 when the movement is created and to 2 when no employee matches
            // the card. In every other case it is left unchanged.
            try
            {
                Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "taskNumber before: " + taskNumber);
                // Keeps only the digits GetNumbers returns and then strips any "%", so the code
                // compared below is numeric text.
                taskNumber = Utils.GetNumbers(taskNumber).Replace("%", "");
                Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "taskNumber after: " + taskNumber);

                // Fixed device and cost center ids are used unless the reading's IP matches a
                // known device, whose own ids then replace both.
                string idDevices = "1b427d1e-48e0-43b4-b960-30020af78eaa";
                string idCostCenter = "623e6c22-5f51-469d-851e-818b95d5bf32";

                DataTable dt = _logic.DbMethods.GetDeviceByIp(ip);
                if (dt != null && dt.Rows.Count > 0)
                {
                    idDevices = dt.Rows[0]["idDevices"].ToString();
                    idCostCenter = dt.Rows[0]["idCostCenter"].ToString();
                }

                DataTable dt2 = _logic.DbMethods.GetEmployeeFromCardNumberWithoutUser(cardNumber);
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    string numTask = "";

                    // The task is matched by code first, then by barcode. A barcode match maps to
                    // that task's code, because the movement stores the code.
                    DataTable dt3 = _logic.DbMethods.getTaskManagementByCode(taskNumber);
                    if (dt3 != null && dt3.Rows.Count > 0)
                    {
                        numTask = taskNumber;
                    }
                    else
                    {
                        dt3 = _logic.DbMethods.getTaskManagementByBarcodeNumber(taskNumber);
                        if (dt3 != null && dt3.Rows.Count > 0)
                        {
                            numTask = dt3.Rows[0]["code"].ToString();
                        }
                        else
                        {
                            // With no match, a task is created whose code, names and barcode all
                            // use the cleaned number. A result other than "-1" is taken as
                            // success, and the new code is used.
                            string res = _logic.DbMethods.AddOrUpdateTaskManagement("-1", taskNumber, taskNumber, "0c478f84-30b1-4ee7-a636-295799c9be24", 1, taskNumber, "", "", "00000000-0000-0000-0000-000000000000", 0, 0, 0, 0.0, idCostCenter, taskNumber, "", DateTime.Now.Date, "", "", null, "", "", "", "", "", "", "", "", "", "", false);
                            if(res != "-1")
                            {
                                numTask = taskNumber;
                            } 
                        }
                    }

                    if (numTask != "")
                    {
                        // A movement is recorded only when a task code was found or created. The
                        // employee's number, id and name come from the card lookup, and the device
                        // comes from the IP lookup.
                        if (_logic.Core.NewMoviment(idDevices, 0, date, Convert.ToInt32(dt2.Rows[0]["number"]), 0, false, numTask, false, -1, dt2.Rows[0]["idEmployees"].ToString(), dt2.Rows[0]["name"].ToString()))
                        {
                            // Marked as handled only when NewMoviment succeeds; otherwise the
                            // reading keeps its current status.
                            _logic.DbMethods.UpdateTaskManagementMoviments(idTaskManagementMoviments, 1);
                        }
                    }
                }
                else
                {
                    // An unknown card marks the reading with status 2 and creates no movement.
                    _logic.DbMethods.UpdateTaskManagementMoviments(idTaskManagementMoviments, 2);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + ""), ex);
            }
        }

        /// <summary>
        /// Verificar se foram rejeitados movimentos fora de horário e criar um para o horário programado
        /// </summary>
        public void CheckRejectedMovementsOutsideScheduleCreateMovementOnSchedule(string idEmployees, string idMoviments, DataTable dtMovements)
        {
            try
            {
                // The global setting applies unless the employee has its own parameters. In that
                // case a matching per-employee row overrides it, and the last matching row wins.
                bool active = _logic.Parameters.RejectedMovementsOutsideScheduleCreateMovementOnSchedule;

                DataTable dt_E = _logic.DbMethods.getEmployee(idEmployees, false);
                if (dt_E != null && dt_E.Rows.Count > 0 && Convert.ToBoolean(dt_E.Rows[0]["differentParameters"]))
                {
                    DataTable dt = _logic.DbMethods.GetEmployeesParameters(idEmployees);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i]["name"].ToString() == "rejectedMovementsOutsideScheduleCreateMovementOnSchedule")
                            {
                                active = _logic.Parameters.ConvertToBolean(dt.Rows[i]);
                            }
                        }
                    }
                }

                if (active)
                {
                    // The rejected movement must be present in the passed table; otherwise nothing
                    // happens.
                    DataRow[] dr = dtMovements.Select(string.Format("idMoviments = '{0}'", idMoviments));
                    if (dr.Length > 0)
                    {
                        DateTime date = Convert.ToDateTime(dr[0]["date"]);
                        string movimentType = dr[0]["movimentType"].ToString();

                        DataTable dt_ = null;
                        bool halfTimeSchedule, freeday;
                        // Needs a schedule for the movement's date, and this one fixed schedule id
                        // is excluded.
                        if (_logic.Core.HasEmployeeSchedule(idEmployees, date, out dt_, out halfTimeSchedule, out freeday) && dt_ != null && dt_.Rows.Count > 0 && dt_.Rows[0]["idSchedules"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
                        {
                            Schedules schedule = new Schedules(_logic, dt_.Rows[0]["idSchedules"].ToString());

                            // The schedule day starts at the day-change hour on the movement's
                            // date, or a day earlier if the schedule starts the previous day, and
                            // lasts one day minus a second. For example, with a change hour of
                            // 04:00 the window runs from 04:00 to 03:59:59 the next day.
                            DateTime minScheduleDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            minScheduleDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            minScheduleDate = minScheduleDate.AddHours(schedule.HourToChangeDaySchedule.Hour);
                            minScheduleDate = minScheduleDate.AddMinutes(schedule.HourToChangeDaySchedule.Minute);
                            if (schedule.StartPreviousDay)
                            {
                                minScheduleDate = minScheduleDate.AddDays(-1);
                            }

                            DateTime maxScheduleDate = minScheduleDate.AddDays(1).AddSeconds(-1);

                            // Entry and exit are placed inside that window: with the 04:00 window,
                            // an 08:00 entry stays on the same day, while a 02:00 exit falls
                            // before the start and moves to 02:00 the next day.
                            DateTime EntryHour = new DateTime(date.Year, date.Month, date.Day, schedule.EntryHour.Hour, schedule.EntryHour.Minute, schedule.EntryHour.Second);
                            if (EntryHour < minScheduleDate)
                                EntryHour = EntryHour.AddDays(1);
                            if (EntryHour > maxScheduleDate)
                                EntryHour = EntryHour.AddDays(-1);

                            // The entry tolerance window spans from EntryHour minus StartEntryHour
                            // to EntryHour plus StopEntryHour. For example, entry 09:00 with
                            // tolerances 01:00 and 00:30 gives 08:00 to 09:30; the exit window is
                            // built the same way around ExitHour.
                            DateTime startEntryHour = EntryHour.AddHours(-schedule.StartEntryHour.Hour).AddMinutes(-schedule.StartEntryHour.Minute).AddSeconds(-schedule.StartEntryHour.Second);
                            DateTime stopEntryHour = EntryHour.AddHours(schedule.StopEntryHour.Hour).AddMinutes(schedule.StopEntryHour.Minute).AddSeconds(schedule.StopEntryHour.Second);

                            DateTime ExitHour = new DateTime(date.Year, date.Month, date.Day, schedule.ExitHour.Hour, schedule.ExitHour.Minute, schedule.ExitHour.Second);
                            if (ExitHour < minScheduleDate)
                                ExitHour = ExitHour.AddDays(1);
                            if (ExitHour > maxScheduleDate)
                                ExitHour = ExitHour.AddDays(-1);

                            DateTime startExitHour = ExitHour.AddHours(-schedule.StartExitHour.Hour).AddMinutes(-schedule.StartExitHour.Minute).AddSeconds(-schedule.StartExitHour.Second);
                            DateTime stopExitHour = ExitHour.AddHours(schedule.StopExitHour.Hour).AddMinutes(schedule.StopExitHour.Minute).AddSeconds(schedule.StopExitHour.Second);

                            // A rejected movement before the entry window adds an entry at
                            // EntryHour, but only if no movement already lies in the entry window.
                            // A null query result also adds nothing.
                            if (date < startEntryHour)
                            {
                                DataTable dt__ = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startEntryHour, stopEntryHour, false);
                                if (dt__ != null && dt__.Rows.Count == 0)
                                {
                                    // entrada no início do horário
                                    _logic.DbMethods.addMoviment(EntryHour, idEmployees, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false, true, 0, false);
                                }
                            }
                            else if (date > stopExitHour)
                            {
                                DataTable dt__ = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, startExitHour, stopExitHour, false);
                                if (dt__ != null && dt__.Rows.Count == 0)
                                {
                                    // saida fim do horário
                                    _logic.DbMethods.addMoviment(ExitHour, idEmployees, "15fdeb65-f005-4af2-bce3-b65007b2044a", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false, true, 0, false);
                                }
                            }
                            else if (movimentType == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" || movimentType == "0570cc01-35b1-4060-a64b-dc047fcb5276")
                            {
                                // Breaks are loaded for the same schedule-day window, so their
                                // hours line up with the entry and exit computed above.
                                schedule.LoadScheduleBreaks(minScheduleDate, maxScheduleDate);

                                foreach (Breaks breaks in schedule.BreaksList)
                                {
                                    // Each break is checked on its own. A movement before a
                                    // break's entry window adds that break's entry, and one after
                                    // its exit window adds its exit, each only if the matching
                                    // window holds no movement yet.
                                    if (date < breaks.StartEntryHour)
                                    {
                                        DataTable dt__ = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, breaks.StartEntryHour, breaks.StopEntryHour, false);
                                        if (dt__ != null && dt__.Rows.Count == 0)
                                        {
                                            // entrada break
                                            _logic.DbMethods.addMoviment(breaks.EntryHour, idEmployees, "0570cc01-35b1-4060-a64b-dc047fcb5276", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false, true, 0, false);
                                        }
                                    }
                                    else if (date > breaks.StopExitHour)
                                    {
                                        DataTable dt__ = _logic.DbMethods.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, breaks.StartExitHour, breaks.StopExitHour, false);
                                        if (dt__ != null && dt__.Rows.Count == 0)
                                        {
                                            // saida break
                                            _logic.DbMethods.addMoviment(breaks.ExitHour, idEmployees, "e1129b5a-e175-4e50-8a4c-01a4f89d5a53", "1b427d1e-48e0-43b4-b960-30020af78eaa", "", _logic.Parameters.UserAutentication.IdUser, "Movimento criado com a rejeição de um movimento fora do horário", "0", "", "", true, true, false, true, 0, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing column in the passed table, is logged with an
                // empty message besides the account prefix, and no movement is added after that
                // point.
                Shared.Log.Error(((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + ""), ex);
            }
        }
    }
}
