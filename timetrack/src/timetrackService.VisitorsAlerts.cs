/*
 * Turns alert rows into queued email and SMS entries and sets when each visitor alert runs next.
 * ProcessAlertsVisitors walks visitor alert rows. For some type ids it runs a date or movement
 * check, and it calls NeedToSendEmailsVisitors when a check fires. Either way it writes the row's
 * next processing time back through Logic.DbMethods. NeedToSendEmails queues messages for an
 * employee alert row: to the employee, the employee's superiors and fixed addresses. It can
 * instead gather superior and fixed-address mail into row 0 of the shared
 * _dtEmployeesMissingSchedule table. ProcessAccessReport groups the shared _dtAccessReport rows by
 * recipient, writes one Excel movement sheet per recipient into SaveReportsFiles and queues an
 * email that carries it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using time.track.logic;
using time.track.utils;
using Shared = time.track.utils.Shared;
using time.track.framework;
using DevExpress.XtraReports.UI;
using System.Diagnostics;
using ClosedXML.Excel;
using ExcelDataReader;



namespace time.track
{
    partial class timetrackService
    {

        // Processar alertas do visitors
        private void ProcessAlertsVisitors(DataTable dtAlerts)
        {
            // Each visitor alert row is handled once per call. Most type ids only get their row
            // dated one year ahead, while five ids run a visitor check and are restamped with
            // the next day's 04:00. Errors inside each check are swallowed. An exception thrown outside
            // those blocks jumps to the outer catch and leaves the remaining rows for the next
            // call.
            try
            {
                // Taken once for the whole pass and handed only to NeedToExecute. The checks below
                // read DateTime.Now again, so a pass that runs across midnight can see two
                // different days.
                DateTime dtNow = DateTime.Now;
                // This is the stamp for rows checked today and for gated rows that were not due:
                // the next day's 04:00.
                DateTime dtProxRun = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 4, 0, 0).AddDays(1);
                

                // Rows are handled in table order. Each branch below makes at most one
                // UpdateVisitorsAlertsLastProcess call for the row, keyed by idVisitorsAlerts.
                for (int i = 0; i < dtAlerts.Rows.Count; i++)
                {
                    // The type id is compared as an exact, case-sensitive string against the
                    // literals below. An id stored in a different case, or with braces, matches no
                    // branch, and its row is not updated at all in this pass.
                    string tipoAlerta = dtAlerts.Rows[i]["idAlertType"].ToString();
                    

                    // Starts as true, so every type outside the three ids on the next line goes
                    // straight to its branch without a schedule check.
                    bool execute = true;
                    if (tipoAlerta == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5" || tipoAlerta == "47234c52-0764-42ae-8202-55e6d168c81e" || tipoAlerta == "cd5df96e-2a65-42b7-9369-7dde78d2419a")
                    {
                        // Only these three ids ask NeedToExecute, using the pass's dtNow. When it
                        // returns true, their own branches below just date the row one year ahead.
                        // When it returns false, the else at the bottom of the loop restamps them
                        // for the next day's 04:00.
                        execute = NeedToExecute(dtAlerts.Rows[i], dtNow);
                    }

                    if (execute)
                    {
                        // Read for every row but used only by the five check branches; the
                        // year-ahead branches ignore it.
                        string idVisitor = dtAlerts.Rows[i]["idVisitors"].ToString();
                        DateTime dataConsideracao = DateTime.Now.AddDays(-1);


                        // The plain branches in this chain do nothing but write DateTime.Now plus
                        // one year for the row. They differ only in the id they match, so adding
                        // another plain type means adding one more branch of the same shape.
                        if (tipoAlerta == "f2c5c798-6c3f-45f2-b943-00db280ca1a1")
                        {
                            // AddYears(1) from a 29 February lands on 28 February of the next
                            // year. Otherwise the same month, day and time of day are kept one
                            // year on.
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "76fb09a9-5686-4a33-931c-6aa55d710ecc")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "3aea44ce-39e5-4fba-b13c-4493a5fb3071")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "a3c091dd-6fb4-44cd-9ee7-561ff38df8e2")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "a09ef9a1-0b2a-45eb-a11d-9d55572efee1")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "85c40452-0eb8-40b8-a3b1-2ab9791e5391")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "85651ab8-fb3b-4f41-b106-16970aef36bf")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "99212d54-b58a-46dd-9ea5-1459cf96f003")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "47234c52-0764-42ae-8202-55e6d168c81e")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        } 
                        else if (tipoAlerta == "cd5df96e-2a65-42b7-9369-7dde78d2419a")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "3610e268-2b8a-44ae-9ece-647569501c4a")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "27e955cd-6bda-4490-96e9-c1e7c53a4f1d")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "27e955cd-6bda-4490-96e9-c1e7c53a4f1e")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "27e955cd-6bda-4490-96e9-c1e7c53a4f1f")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "520c60be-a294-4a5d-a37a-e2b20fafb567")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "48dedf33-5a46-4842-a112-01c15a3f46bb")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "c843159b-7162-46b3-93fa-6620b5e95190")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "6534b33a-e945-432a-90fa-645669c3eb03")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "9b2888f4-b719-4c9c-9201-3964eab4e3e6")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }

                        else if (tipoAlerta == "c9426b24-ab5c-4660-a798-914547a27bd3")
                        {
                            // The check and any alert it raises sit inside this try. The empty
                            // catch drops every error, including a missing or non-date lastPayment
                            // and a non-numeric properties value, so the restamp after the block
                            // still runs.
                            try
                            {
                                // Verificar pagamentos 
                                DataTable dt = Logic.DbMethods.getVisitor(idVisitor);
                                // A null result or an empty table means no visitor row was found.
                                // No check runs and the row is only restamped.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Only the first returned row is read. Convert.ToDateTime
                                    // throws on DBNull, so a visitor without a lastPayment value
                                    // never raises this alert; the throw is swallowed by the catch
                                    // below.
                                    DateTime dataUltimoPagamento = Convert.ToDateTime(dt.Rows[0]["lastPayment"]);
                                    // For this type, properties holds a number of days and must
                                    // convert to an int. DBNull or text such as an empty string
                                    // throws, and the throw is swallowed.
                                    int numDiasSemPagamento = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                    // Example: lastPayment ten days ago with properties 7 gives a
                                    // date three days ago. Its date part is before today, so the
                                    // email is queued. With properties 10 the result is today,
                                    // which is not before today, so nothing is sent until a later
                                    // day.
                                    dataUltimoPagamento = dataUltimoPagamento.AddDays(numDiasSemPagamento);

                                    // Enviar email ao visitor
                                    if (dataUltimoPagamento.Date < DateTime.Now.Date)
                                    {
                                        // Passes the whole alert row with the current time as
                                        // occurrence date; the five empty strings leave those
                                        // template fields blank. Nothing here records that the
                                        // alert was sent, so a later pass over the same row raises
                                        // it again while the date is still overdue.
                                        NeedToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Placed after the try, so the row moves to the next day's 04:00
                            // whether the check fired, found nothing or failed.
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), dtProxRun);
                        }
                        else if (tipoAlerta == "b8641594-5837-4310-bd12-a21d1ccc7c5d")
                        {
                            // Same layout as the branch above: the check and its alert are inside
                            // a try with an empty catch, and the restamp follows unconditionally.
                            try
                            {
                                // Verificar Mensalidade
                                DataTable dt = Logic.DbMethods.getVisitor(idVisitor);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // The stored year and time of annuity are thrown away on the
                                    // next line; only the month and day survive.
                                    DateTime mensalidade = Convert.ToDateTime(dt.Rows[0]["annuity"]);
                                    // Example: an annuity whose month and day match today's fires
                                    // on that day every year, whatever its stored year. A 29
                                    // February value throws here in a non-leap year; the empty
                                    // catch swallows it, so no alert is raised that year.
                                    mensalidade = new DateTime(DateTime.Now.Year, mensalidade.Month, mensalidade.Day, 0, 0, 0);

                                    // Enviar email ao visitor
                                    if (mensalidade.Date == DateTime.Now.Date)
                                    {
                                        // Fires at most on the one matching day of the year.
                                        // Outside that day the branch only restamps the row.
                                        NeedToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Restamped for the next day's 04:00 even when the email was queued.
                            // The next day no longer matches the month and day, so no repeat
                            // follows.
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), dtProxRun);
                        }
                        else if (tipoAlerta == "773eaf06-ac37-4f37-b3e3-e32aef851850")
                        {
                            try
                            {
                                // Verificar aniversário 
                                DataTable dt = Logic.DbMethods.getVisitor(idVisitor);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Same month-and-day rule as the annuity branch, applied to
                                    // the dateBirth column. The same throw on a 29 February value
                                    // in a non-leap year applies, and it is swallowed the same
                                    // way.
                                    DateTime aniversario = Convert.ToDateTime(dt.Rows[0]["dateBirth"]);
                                    aniversario = new DateTime(DateTime.Now.Year, aniversario.Month, aniversario.Day, 0, 0, 0);
                                    // Enviar email ao visitor
                                    if (aniversario.Date == DateTime.Now.Date)
                                    {
                                        NeedToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Restamped for the next day's 04:00, whether or not today matched the
                            // month and day.
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), dtProxRun);
                        }
                        else if (tipoAlerta == "18ef1359-54ce-4099-ba75-6ad3ed7779d7")
                        {
                            try
                            {
                                // Verificar pagamento mensal
                                DataTable dt = Logic.DbMethods.getVisitor(idVisitor);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // The time part of monthlyPayment is ignored by the date
                                    // comparison below; only the date counts.
                                    DateTime mensalidade = Convert.ToDateTime(dt.Rows[0]["monthlyPayment"]);
                                    int dias = Convert.ToInt32(dtAlerts.Rows[i]["properties"]);
                                    // Moves the stored date back by properties days. Example:
                                    // monthlyPayment five days from now with properties 5 lands on
                                    // today, so the email is queued today. The test is an exact
                                    // date match, so the alert fires on that single day only. A
                                    // negative properties value moves the date later instead.
                                    mensalidade = mensalidade.AddDays((dias * (-1)));
                                    // Enviar email ao visitor
                                    if (mensalidade.Date == DateTime.Now.Date)
                                    {
                                        NeedToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Restamped for the next day's 04:00, whether the email was queued,
                            // skipped or the conversion failed.
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), dtProxRun);
                        }
                        else if (tipoAlerta == "956b1344-83c3-4a40-bdb6-8fb4583d92e8")
                        {
                            try
                            {
                                // Verificar se rotina cumpriu número de dias
                                int dias = Convert.ToInt32(dtAlerts.Rows[i]["properties"]) ;

                                // Example: properties 3 gives a start at 00:00 three days ago. The
                                // end set below is 23:59:59 yesterday, so the window covers three
                                // whole days and excludes today. properties 0 puts the start at
                                // today 00:00, after the end.
                                DateTime dataConsiderarInicio = DateTime.Now.AddDays((dias * (-1)));
                                dataConsiderarInicio = new DateTime(dataConsiderarInicio.Year, dataConsiderarInicio.Month, dataConsiderarInicio.Day, 0, 0, 0);

                                DateTime dataConsiderarFim = DateTime.Now.AddDays(-1);
                                // The end is always yesterday at 23:59:59, whatever properties
                                // holds, so movements made today never count.
                                dataConsiderarFim = new DateTime(dataConsiderarFim.Year, dataConsiderarFim.Month, dataConsiderarFim.Day, 23, 59, 59);

                                // Only the number of returned rows matters. A null result sends
                                // nothing, while an empty table means no movements in the window
                                // and queues the email.
                                DataTable dt = Logic.DbMethods.getVisitorMoviments(idVisitor, dataConsiderarInicio, dataConsiderarFim);
                                if (dt != null)
                                {
                                    // Enviar email ao visitor
                                    if (dt.Rows.Count == 0)
                                    {
                                        NeedToSendEmailsVisitors(dtAlerts.Rows[i], DateTime.Now, "", "", "", "", "");
                                    }
                                }
                            }
                            catch { }

                            // Restamped for the next day's 04:00, so the window slides forward one
                            // day per day on later runs.
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), dtProxRun);
                        }
                        else if (tipoAlerta == "cc298845-8754-4c4b-9227-28c1364be6db")
                        {
                            // The branches from here to the end of the chain are year-ahead only,
                            // like the earlier plain ones.
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "08d8268f-7d1f-4cc5-9380-0238302a9f14")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "ffcf7be3-257b-488b-bca7-2fea19a3353e")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "08d8268f-7d1f-4cc5-9380-0238302a9f22")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                        else if (tipoAlerta == "08d8268f-7d1f-4cc5-9380-0238302a9f23")
                        {
                            Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), DateTime.Now.AddYears(1));
                        }
                    }
                    else
                    {
                        // This is reached only by the three gated types when NeedToExecute returns
                        // false. The row is restamped with the next day's 04:00.
                        Logic.DbMethods.UpdateVisitorsAlertsLastProcess(dtAlerts.Rows[i]["idVisitorsAlerts"].ToString(), dtProxRun);
                    }
                }
            }
            catch (Exception e)
            {
                // The ClientId prefix is added only when UseCloud is set; otherwise the message
                // starts with a space.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + e.Message, e);
            }
    }





        
        // Preparar emails
        //   2 - To monitors
        //   3 - To specifec email and sms
        //   4 - To Supperior
        private void NeedToSendEmails(DataRow drAlert,  DateTime occurrenceDate, string movimentFailure = "", string alertLimit = "", string hoursTotal = "", string daysTotal = "", string attachPath = "", bool checkOnlyEmail = false, bool checkEmailSendOnDate = false, string documentType = "", bool sendEmailScheduleFailure = true, string deviceName = "", string lateTotalTime = "")
        {
            // Everything runs inside one try. A failure at any step stops the remaining recipients
            // and is only logged; entries already queued by earlier calls are not undone here.
            // Such failures include a missing column, a DBNull flag, or an empty
            // _dtEmployeesMissingSchedule.
            try
            {
                // drAlert is read for idEmployees, idEmployeesAlerts, the four send flags, the
                // employee and superior templates, sendToSpecificEmail, sendToSpecificSMS and
                // mergeEmailsIntoOne. A column that is missing or DBNull where it is converted
                // throws into the catch below.
                string idEmployee = drAlert["idEmployees"].ToString();
                // The second argument true is passed unchanged to getEmployee. A null or empty
                // result skips every recipient group without any log entry.
                DataTable dtEmployee = Logic.DbMethods.getEmployee(idEmployee, true);
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    // Send Email and SMS to employee ?? 
                    if (Convert.ToBoolean(drAlert["sendToEmployees"]) || Convert.ToBoolean(drAlert["sendToEmployeesSMS"]))
                    {
                        // Montar subject
                        string employeeSubject = Utils.replaceStringTemplates(
                            dtEmployee,
                            drAlert["employeesSubjectTemplate"].ToString(),
                            occurrenceDate,
                            movimentFailure,
                            alertLimit,
                            hoursTotal,
                            daysTotal,
                            documentType,
                            null,
                            "",
                            "",
                            deviceName,
                            "",
                            TimetrackPortalURL,
                            lateTotalTime
                            );

                        // Montar body
                        string employeeBody = Utils.replaceStringTemplates(
                            dtEmployee,
                            drAlert["employeesBodyTemplate"].ToString(),
                            occurrenceDate,
                            movimentFailure,
                            alertLimit,
                            hoursTotal,
                            daysTotal,
                            documentType,
                            null,
                            "",
                            "",
                            deviceName,
                            "",
                            TimetrackPortalURL,
                            lateTotalTime
                            );

                        // Accionar envio de email
                        if (Convert.ToBoolean(drAlert["sendToEmployees"]))
                        {

                            // The company address is tried first. The personal one is used only
                            // when the company value is shorter than 6 characters, empty included.
                            // Example: a 5-character company value falls back to the personal one;
                            // if that is also under 6 characters, no email is queued.
                            string employeeEmail = dtEmployee.Rows[0]["companyEmail"].ToString();
                            if (employeeEmail == "" || employeeEmail.Length < 6)
                            {
                                employeeEmail = dtEmployee.Rows[0]["personalEmail"].ToString();
                            }
                            if (employeeEmail != "" && employeeEmail.Length >= 6)
                            {
                                // attachPath and both check flags come straight from the caller.
                                // mergeEmailsIntoOne is converted from the alert row.
                                Logic.DbMethods.AddAlertsEmail(
                                drAlert["idEmployeesAlerts"].ToString(),
                                employeeEmail,
                                employeeSubject,
                                employeeBody,
                                attachPath,
                                checkOnlyEmail,
                                checkEmailSendOnDate,
                                Convert.ToBoolean(drAlert["mergeEmailsIntoOne"])
                                );
                            }
                        }

                        // Accionar envio de sms 
                        if(Convert.ToBoolean(drAlert["sendToEmployeesSMS"]))
                        {
                            // Same 6-character fallback as the email, from companyMobilePhone to
                            // personalMobilePhone. The SMS carries the employee body without the
                            // subject and passes checkEmailSendOnDate through.
                            string employeeSMS = dtEmployee.Rows[0]["companyMobilePhone"].ToString();
                            if (employeeSMS == "" || employeeSMS.Length < 6)
                            {
                                employeeSMS = dtEmployee.Rows[0]["personalMobilePhone"].ToString();
                            }
                            if (employeeSMS != "" && employeeSMS.Length >= 6)
                            {
                                Logic.DbMethods.AddAlertsSMS(
                                drAlert["idEmployeesAlerts"].ToString(),
                                employeeSMS,
                                employeeBody,
                                checkEmailSendOnDate
                                );
                            }
                        }
                    }


                    // Send Email and SMS to employee Superior ?? 
                    if (Convert.ToBoolean(drAlert["sendToSuperior"]) || Convert.ToBoolean(drAlert["sendToSuperiorSMS"]))
                    {
                        // Get supervisor
                        DataTable dtSuper = Logic.DbMethods.GetEmployeeSuperior(idEmployee);
                        // With no superior rows, nothing is built or queued for this group, even
                        // when both superior flags are set.
                        if (dtSuper != null && dtSuper.Rows.Count > 0)
                        {
                            // Montar subject
                            string superiorSubject = Utils.replaceStringTemplates(
                                dtEmployee,
                                drAlert["superiorSubjectTemplate"].ToString(),
                                occurrenceDate,
                                movimentFailure,
                                alertLimit,
                                hoursTotal,
                                daysTotal,
                                documentType,
                                null,
                                "",
                                "",
                                deviceName,
                                "",
                                TimetrackPortalURL,
                                lateTotalTime
                                );

                            // Montar body
                            string superiorBody = Utils.replaceStringTemplates(
                                dtEmployee,
                                drAlert["superiorBodyTemplate"].ToString(),
                                occurrenceDate,
                                movimentFailure,
                                alertLimit,
                                hoursTotal,
                                daysTotal,
                                documentType,
                                null,
                                "",
                                "",
                                deviceName,
                                "",
                                TimetrackPortalURL,
                                lateTotalTime
                                );

                            // Supervisor email                            
                            string superiorEmail = "";

                            // Each superior is loaded as an employee by idEmployeesSuperior.
                            // Emails are gathered into one ';'-joined string and queued with a
                            // single call after the loop. Each SMS is queued inside the loop, one
                            // per superior. The templates above were filled from dtEmployee, the
                            // alerted employee, not from the superior.
                            for (int s = 0; s < dtSuper.Rows.Count; s++)
                            {
                                // SuperiorSMS para cada supervisor
                                // SuperiorEmail ver o Merge dos emais...
                                DataTable dtSuperEmployee = Logic.DbMethods.getEmployee(dtSuper.Rows[s]["idEmployeesSuperior"].ToString(), true);
                                // A superior id that getEmployee cannot resolve is skipped, and
                                // the loop carries on with the next one.
                                if (dtSuperEmployee != null && dtSuperEmployee.Rows.Count > 0)
                                {
                                    // Send email?
                                    if (Convert.ToBoolean(drAlert["sendToSuperior"]))
                                    {
                                        // Same company-then-personal fallback and 6-character
                                        // minimum as for the employee. A superior that fails both
                                        // is left out of the list while the others still get the
                                        // email.
                                        string superiorEmailAux = dtSuperEmployee.Rows[0]["companyEmail"].ToString();
                                        if (superiorEmailAux == "" || superiorEmailAux.Length < 6)
                                        {
                                            superiorEmailAux = dtSuperEmployee.Rows[0]["personalEmail"].ToString();
                                        }
                                        if (superiorEmailAux != "" && superiorEmailAux.Length >= 6)
                                        {
                                            // Every accepted address is followed by ';'. Example:
                                            // two valid superiors give "a;b;", which is passed on
                                            // as one recipient string.
                                            superiorEmail = superiorEmail + superiorEmailAux + ";";
                                        }
                                    }


                                    // Send sms
                                    if (Convert.ToBoolean(drAlert["sendToSuperiorSMS"]))
                                    {
                                        // The SMS number follows the same fallback and minimum
                                        // length. Each superior with a usable number gets the
                                        // superior body as the message.
                                        string superiorSMS = dtSuperEmployee.Rows[0]["companyMobilePhone"].ToString();
                                        if (superiorSMS == "" || superiorSMS.Length < 6)
                                        {
                                            superiorSMS = dtSuperEmployee.Rows[0]["personalMobilePhone"].ToString();
                                        }
                                        if (superiorSMS != "" && superiorSMS.Length >= 6)
                                        {
                                            Logic.DbMethods.AddAlertsSMS(
                                            drAlert["idEmployeesAlerts"].ToString(),
                                            superiorSMS,
                                            superiorBody,
                                            checkEmailSendOnDate
                                            );
                                        }
                                    }
                                }
                            }

                            // Email
                            if (superiorEmail != "")
                            {
                                // When sendEmailScheduleFailure is false, nothing is queued here.
                                // The mail is folded into row 0 of _dtEmployeesMissingSchedule,
                                // which collects alert id, subject, body and recipients across
                                // calls.
                                if (sendEmailScheduleFailure)
                                {
                                    Logic.DbMethods.AddAlertsEmail(
                                    drAlert["idEmployeesAlerts"].ToString(),
                                    superiorEmail,
                                    superiorSubject,
                                    superiorBody,
                                    attachPath,
                                    checkOnlyEmail,
                                    checkEmailSendOnDate,
                                    Convert.ToBoolean(drAlert["mergeEmailsIntoOne"])
                                    );
                                }
                                else
                                {
                                    // Row 0 must already exist in _dtEmployeesMissingSchedule;
                                    // with an empty table this throws and the outer catch logs it.
                                    // The first alert id and the first subject seen are kept, and
                                    // later calls leave them as they are.
                                    if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                    }

                                    if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                    {
                                        _dtEmployeesMissingSchedule.Rows[0]["subject"] = superiorSubject;
                                    }

                                    DataRow dr = _dtEmployeesMissingSchedule.Rows[0];
                                    // Each body is appended with two <br/> tags after it, so row 0
                                    // grows with every call made in this mode.
                                    dr["body"] = dr["body"]?.ToString() + $"{superiorBody}<br/><br/>";
                                    // Splitting "a;b;" yields a, b and a trailing empty string.
                                    // The empty string is never appended, because every string
                                    // contains it.
                                    string[] emails = superiorEmail.Split(';');
                                    if (emails != null && emails.Length > 0)
                                    {
                                        foreach (string email in emails)
                                        {
                                            // A substring test on the accumulated list, so an
                                            // address already present is not added a second time
                                            // when later calls collect it again.
                                            if (!_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Contains(email))
                                            {
                                                dr = _dtEmployeesMissingSchedule.Rows[0];
                                                dr["emails"] = dr["emails"]?.ToString() + $"{email};";
                                            }
                                        }
                                    }

                                }

                            }
                        }
                    }

                    // Send emais and sms to specific email and sms  
                    if (drAlert["sendToSpecificEmail"].ToString() != "" || drAlert["sendToSpecificSMS"].ToString() != "")
                    {
                        // Montar subject
                        string subject = Utils.replaceStringTemplates(
                             dtEmployee,
                             drAlert["superiorSubjectTemplate"].ToString(),
                             occurrenceDate,
                             movimentFailure,
                             alertLimit,
                             hoursTotal,
                             daysTotal,
                             documentType,
                             null,
                             "",
                             "",
                             deviceName,
                             "",
                             TimetrackPortalURL,
                             lateTotalTime
                             );

                        // Montar body
                        string body = Utils.replaceStringTemplates(
                            dtEmployee,
                            drAlert["superiorBodyTemplate"].ToString(),
                            occurrenceDate,
                            movimentFailure,
                            alertLimit,
                            hoursTotal,
                            daysTotal,
                            documentType,
                            null,
                            "",
                            "",
                            deviceName,
                            "",
                            TimetrackPortalURL,
                            lateTotalTime
                         );


                        // Email pre definido
                        if (drAlert["sendToSpecificEmail"].ToString() != "" && subject != "" && body != "")
                        {
                            // The fixed-address block runs twice: this first pass fills the
                            // superior templates, and the second pass further down fills the
                            // employee templates. Each pass queues its own email and SMS. A pass
                            // whose subject or body comes out empty queues no email, but its SMS
                            // still goes out. No attachment is passed here.
                            if (sendEmailScheduleFailure)
                            {
                                // Commas in sendToSpecificEmail are turned into ';' before
                                // queuing, so both separators work in that column.
                                Logic.DbMethods.AddAlertsEmail(
                                    drAlert["idEmployeesAlerts"].ToString(),
                                    drAlert["sendToSpecificEmail"].ToString().Replace(',', ';'),
                                    subject,
                                    body,
                                    "",
                                    checkOnlyEmail,
                                    checkEmailSendOnDate,
                                    Convert.ToBoolean(drAlert["mergeEmailsIntoOne"])
                                    );
                            }
                            else
                            {
                                // Same row-0 accumulation as in the superior branch, except that
                                // each body is followed by two newlines instead of <br/> tags.
                                if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                }

                                if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["subject"] = subject;
                                }

                                DataRow dr = _dtEmployeesMissingSchedule.Rows[0];
                                dr["body"] = dr["body"]?.ToString() + $"{body}\n\n";

                                // Commas are replaced before splitting, so "a,b" and "a;b" give
                                // the same list. The same substring test keeps repeated addresses
                                // out.
                                string[] emails = drAlert["sendToSpecificEmail"].ToString().Replace(',', ';').Split(';');
                                if (emails != null && emails.Length > 0)
                                {
                                    foreach (string email in emails)
                                    {
                                        if (!_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Contains(email))
                                        {                                            
                                            dr = _dtEmployeesMissingSchedule.Rows[0];
                                            dr["emails"] = dr["emails"]?.ToString() + $"{email};";
                                        }
                                    }
                                }
                            }
                        }

                        //SMS pre definido 
                        if (drAlert["sendToSpecificSMS"].ToString() != "")
                        {
                            // Only ';' separates numbers here; commas are not converted as they
                            // are for the email list. Empty entries from doubled or trailing
                            // separators are skipped. Each number gets this pass's body.
                            string[] emails = drAlert["sendToSpecificSMS"].ToString().Split(';');
                            foreach (string email in emails)
                            {
                                if (email != "")
                                {
                                    Logic.DbMethods.AddAlertsSMS(
                                       drAlert["idEmployeesAlerts"].ToString(),
                                       email,
                                       body,
                                       checkEmailSendOnDate
                                       );
                                }
                            }
                        }

                        // Montar subject 
                        subject = Utils.replaceStringTemplates(
                            dtEmployee,
                            drAlert["employeesSubjectTemplate"].ToString(),
                            occurrenceDate,
                            movimentFailure,
                            alertLimit,
                            hoursTotal,
                            daysTotal,
                            documentType,
                            null,
                            "",
                            "",
                            deviceName,
                            "",
                            TimetrackPortalURL,
                            lateTotalTime
                            );

                        // Second pass over the fixed recipients, now with the employee templates.
                        // Everything below mirrors the first pass, so with both templates filled
                        // each fixed address receives two emails and each fixed number two SMS per
                        // call.
                        body = Utils.replaceStringTemplates(
                            dtEmployee,
                            drAlert["employeesBodyTemplate"].ToString(),
                            occurrenceDate,
                            movimentFailure,
                            alertLimit,
                            hoursTotal,
                            daysTotal,
                            documentType,
                            null,
                            "",
                            "",
                            deviceName,
                            "",
                            TimetrackPortalURL,
                            lateTotalTime
                        );

                        // Email pre definido
                        if (drAlert["sendToSpecificEmail"].ToString() != "" && subject != "" && body != "")
                        {
                            // The same switch as in the first pass decides between queuing now and
                            // folding into row 0 of _dtEmployeesMissingSchedule.
                            if (sendEmailScheduleFailure)
                            {
                                Logic.DbMethods.AddAlertsEmail(
                                    drAlert["idEmployeesAlerts"].ToString(),
                                    drAlert["sendToSpecificEmail"].ToString().Replace(',', ';'),
                                    subject,
                                    body,
                                    "",
                                    checkOnlyEmail,
                                    checkEmailSendOnDate,
                                    Convert.ToBoolean(drAlert["mergeEmailsIntoOne"])
                                    );
                            }
                            else
                            {
                                // The first alert id and the first subject seen stay in place, so
                                // in this mode the second pass only adds its body and any new
                                // addresses.
                                if (_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"] = drAlert["idEmployeesAlerts"].ToString();
                                }

                                if (_dtEmployeesMissingSchedule.Rows[0]["subject"].ToString() == "")
                                {
                                    _dtEmployeesMissingSchedule.Rows[0]["subject"] = subject;
                                }

                                DataRow dr = _dtEmployeesMissingSchedule.Rows[0];
                                dr["body"] = dr["body"]?.ToString() + $"{body}\n\n";

                                // Addresses already collected by the first pass are skipped by the
                                // substring test, so row 0 lists each one once.
                                string[] emails = drAlert["sendToSpecificEmail"].ToString().Replace(',', ';').Split(';');
                                if (emails != null && emails.Length > 0)
                                {
                                    foreach (string email in emails)
                                    {
                                        if (!_dtEmployeesMissingSchedule.Rows[0]["emails"].ToString().Contains(email))
                                        {
                                            dr = _dtEmployeesMissingSchedule.Rows[0];
                                            dr["emails"] = dr["emails"]?.ToString() + $"{email};";
                                        }
                                    }
                                }
                            }
                        }

                        //SMS pre definido 
                        if (drAlert["sendToSpecificSMS"].ToString() != "")
                        {
                            // Same ';'-only split and empty-entry skip as in the first pass, now
                            // sending the employee-template body.
                            string[] emails = drAlert["sendToSpecificSMS"].ToString().Split(';');
                            foreach (string email in emails)
                            {
                                if (email != "")
                                {
                                    Logic.DbMethods.AddAlertsSMS(
                                       drAlert["idEmployeesAlerts"].ToString(),
                                       email,
                                       body,
                                       checkEmailSendOnDate
                                       );
                                }
                            }
                        }

                    }

                }
            }
            catch (Exception e)
            {
                // Same prefixed log entry as the other methods in this class; the caller gets no
                // sign that the call failed.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + e.Message, e);
            }
        }

        // Preparar emails Visitors
        private void NeedToSendEmailsVisitors(DataRow drAlert, DateTime occurrenceDate, string movimentFailure, string alertLimit, string hoursTotal, string daysTotal, string attachPath)
        {
            // Visitor form of NeedToSendEmails that reaches only the visitor's own email address.
            // The visitor is looked up by idVisitors, and the alert row supplies the templates,
            // sendToEmployees and mergeEmailsIntoOne. The templates receive no employee table; the
            // visitor row goes in its place further along the argument list.
            try
            {
                // The id is read from the alert row rather than taken as an argument, so callers
                // pass the whole alert row.
                string idEmployee = drAlert["idVisitors"].ToString();
                DataTable dtEmployee = Logic.DbMethods.getVisitor(idEmployee);
                // When no visitor row is found, nothing is queued and nothing is logged.
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    // Send Email to visitor
                    if (Convert.ToBoolean(drAlert["sendToEmployees"]))
                    {

                        // Montar subject
                        string employeeSubject = Utils.replaceStringTemplates(
                            null,
                            drAlert["employeesSubjectTemplate"].ToString(),
                            occurrenceDate,
                            movimentFailure,
                            alertLimit,
                            hoursTotal,
                            daysTotal,
                            "",
                            dtEmployee.Rows[0],
                            "",
                            "",
                            "",
                            "",
                            TimetrackPortalURL,
                            "",
                            ""
                            );

                        // Montar body
                        string employeeBody = Utils.replaceStringTemplates(
                            null,
                            drAlert["employeesBodyTemplate"].ToString(),
                            occurrenceDate,
                            movimentFailure,
                            alertLimit,
                            hoursTotal,
                            daysTotal,
                            "",
                            dtEmployee.Rows[0],
                            "",
                            "",
                            "",
                            "",
                            TimetrackPortalURL,
                            "",
                            ""
                            );


                        // Accionar envio de email
                        string employeeEmail = dtEmployee.Rows[0]["email"].ToString();
                        // Only the visitor's email column is tried, with the same 6-character
                        // minimum as the employee addresses. There is no fallback column and no
                        // SMS.
                        if (employeeEmail != "" && employeeEmail.Length >= 6)
                        {
                            // Keyed by idVisitorsAlerts. Both check flags are fixed to false. The
                            // attachment comes from the caller, and every call in
                            // ProcessAlertsVisitors passes an empty string.
                            Logic.DbMethods.AddAlertsEmail(
                            drAlert["idVisitorsAlerts"].ToString(),
                            employeeEmail,
                            employeeSubject,
                            employeeBody,
                            attachPath,
                            false,
                            false,
                            Convert.ToBoolean(drAlert["mergeEmailsIntoOne"])
                            );
                        }
                    }

                    if (Convert.ToBoolean(drAlert["sendToSuperior"]))
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Failures inside this method are logged here and never reach
                // ProcessAlertsVisitors, so that loop carries on with the restamp.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process alerts: " + e.Message, e);
            }
        }










        
        // Send access report to all who need
        private void ProcessAccessReport()
        {
            // Works only from the rows already held in _dtAccessReport; nothing in this method
            // loads or clears that table.
            try
            {

                // Without a folder there is nowhere to write the workbook, so the method logs at
                // debug level and returns before any file is made or email queued.
                if(SaveReportsFiles == "")
                {
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " saveReportFiles is not defined");
                    return;
                }


                // Distinct recipient strings in first-seen order. The comparison is exact, so
                // "a;b" and "b;a" count as two recipients and get separate files and emails.
                List<string> _toSend = new List<string>();

                for (int i = 0; i < _dtAccessReport.Rows.Count; i++)
                {
                    // A DBNull sendToSpecificEmail becomes an empty string, which is collected
                    // like any other value.
                    if (!_toSend.Contains(_dtAccessReport.Rows[i]["sendToSpecificEmail"].ToString()))
                    {
                        _toSend.Add(_dtAccessReport.Rows[i]["sendToSpecificEmail"].ToString());
                    }
                }


                // The window runs from 00:00 yesterday to 23:59:59 today. Example: run at 10:00 on
                // day D, it covers D-1 00:00 through D 23:59:59, so it spans two calendar days.
                DateTime dStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                dStart = dStart.AddDays(-1);

                DateTime dStop = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                // A single table is reused for every recipient. Its six headings become the header
                // row of each sheet.
                DataTable dt = new DataTable();
                dt.Columns.Add("Número", typeof(string));
                dt.Columns.Add("Nome", typeof(string));
                dt.Columns.Add("Departamento", typeof(string));
                dt.Columns.Add("Data", typeof(string));
                dt.Columns.Add("Hora", typeof(string));
                dt.Columns.Add("Terminal", typeof(string));

                // One workbook and at most one email per distinct recipient string.
                for (int email2 = 0; email2 < _toSend.Count; email2++)
                {

                    try
                    {
                        // Waits a second before each recipient. The file name below has one-second
                        // resolution, so this keeps consecutive names apart. The catch guards only
                        // the sleep.
                        Thread.Sleep(1000);
                    }
                    catch { }

                    // Cleared first because the table is shared across recipients; without this,
                    // each workbook would also hold the rows of earlier recipients.
                    dt.Rows.Clear();
                    // Single quotes are doubled so that a value containing one stays a valid
                    // filter literal. Each matching row stands for one alerted employee whose
                    // movements go into this recipient's sheet.
                    DataRow[] drS = _dtAccessReport.Select(string.Format("sendToSpecificEmail = '{0}' ", _toSend[email2].Replace("'", "''")));
                    foreach (DataRow drE in drS)
                    {

                        string[] fdIds = drE["report"].ToString().Split('|');
                        string fdIdsIn = "";
                        if (fdIds.Length > 1)
                        {
                            string[] listFD = fdIds[1].Split(';');
                            foreach (string fdidex in listFD)
                            {
                                if (fdidex != "")
                                {
                                    if (fdIdsIn != "")
                                    {
                                        fdIdsIn = fdIdsIn + ", ";
                                    }
                                    fdIdsIn = fdIdsIn + string.Format("'{0}'", fdidex);
                                }
                            }
                        }

                        // Obter acessos do dia anterior
                        DataTable dtA = Logic.DbMethods.GetAccessMovimentsFrominterval(
                           drE["idEmployees"].ToString(),
                           dStart,
                           dStop
                           );
                        // Each employee's movements in the window are appended in the order
                        // returned. Several employees' rows end up in one sheet, and an employee
                        // with no rows adds nothing.
                        if (dtA != null && dtA.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtA.Rows.Count; i++)
                            {
                                string number = dtA.Rows[i]["number"].ToString();
                                string name = dtA.Rows[i]["name"].ToString();
                                string depName = dtA.Rows[i]["depName"].ToString();

                                // Throws if the date is DBNull or not convertible; that aborts the
                                // whole report through the outer catch.
                                DateTime dateMov = Convert.ToDateTime(dtA.Rows[i]["date"]);
                                string deviceName = dtA.Rows[i]["deviceName"].ToString();

                                // Date and time go into two separate columns as yyyy-MM-dd and
                                // HH:mm:ss text, so the cells hold strings rather than date
                                // values.
                                dt.Rows.Add(new object[] {
                                          number,
                                          name,
                                          depName,
                                          dateMov.ToString("yyyy-MM-dd"),
                                          dateMov.ToString("HH:mm:ss"),
                                          deviceName
                                        });
                            }
                        }

                    }

                    // Criar Excel 

                    var wb = new XLWorkbook();
                    // A new workbook per recipient. The sheet is written even when dt has no rows.
                    wb.Worksheets.Add(dt, "Mapa de movimentos");

                    // File name is Mapa_ followed by the local time to the second and .xlsx,
                    // placed in SaveReportsFiles after a backslash.
                    string pathExcel = SaveReportsFiles + @"\Mapa_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";

                    // Saved before the email is queued, because the queued email points at this
                    // path. A file error here jumps to the catch and stops all remaining
                    // recipients.
                    wb.SaveAs(pathExcel);


                    // Subject, body and alert id come from the first matching row only. The
                    // templates are passed as stored, with no placeholder replacement as in the
                    // alert methods.
                    string emailSubject = drS[0]["employeesSubjectTemplate"].ToString();
                    string emailBody = drS[0]["employeesBodyTemplate"].ToString();

                    string email = _toSend[email2];
                    // An empty recipient string still gets its file written above, but no email.
                    if (email != "")
                    {
                        // Registar pedido de envio de email
                        Logic.DbMethods.AddAlertsEmail(
                            drS[0]["idEmployeesAlerts"].ToString(),
                            email,
                            emailSubject,
                            emailBody,
                            pathExcel,
                            false,
                            false,
                            false
                            );
                    }
                }
            }
            catch (Exception e)
            {
                // Logs only the client prefix and the exception; any recipients left in the loop
                // are not processed in this call.
                Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
            }
        }




    }
}
