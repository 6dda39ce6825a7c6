/*
 * Runs the service's periodic outgoing and housekeeping jobs. These build and queue supervisor
 * report workbooks, send queued emails and SMS, confirm SMS delivery, match incoming replies, and
 * process untreated or automatic movements and task approvals. Each job reads its work from
 * Logic.DbMethods as DataTables, acts row by row, and writes the outcome back through the same
 * database methods, so those tables carry state between calls. All jobs but the task-approval one
 * wrap their body in a try/catch that logs with the client id prefix in cloud mode, so a failure
 * ends only that job's pass. Time-of-day gates (08:00, 09:00, just after midnight) and a
 * once-per-day stamp decide when several of them act.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Web.Services.Description;
using time.track.Reporting;
using time.track.framework;
using time.track.logic;
using time.track.utils;
using Shared = time.track.utils.Shared;

namespace time.track
{
    internal partial class timetrackService : ServiceBase
    {
        /// <summary>
        /// Builds one report per distinct superior from the rows in _dtEmployeesReport, exports it
        /// as an .xlsx into SaveReportsFiles and queues an alert email carrying it. The report type
        /// and date window are decided once, from the first row. Each superior's subordinates are
        /// then fed to logicReportGeneral.ConsultData and the result tables are picked by type.
        /// With no rows in _dtEmployeesReport nothing is built, and an uncaught error skips the
        /// remaining superiors and is logged.
        /// </summary>
        private void ProcessPDFs()
        {
            try
            {
                // Distinct idSuperior values in order of first appearance; the Contains check
                // keeps duplicates out, so a superior with five employees yields one report.
                List<string> superiors = new List<string>();
                // Stays 1 (daily) when the first row's report value can't be parsed.
                int reportType = 1;
                for (int i = 0; i < _dtEmployeesReport.Rows.Count; i++)
                {
                    // The report type is read only from row 0 and applied to every superior;
                    // report values on other rows are ignored.
                    if (i == 0)
                    {
                        try
                        {
                            string report = _dtEmployeesReport.Rows[i]["report"].ToString();
                            // A trailing semicolon is stripped before parsing, so "2;" becomes 2;
                            // any other non-numeric text throws into the catch below and leaves
                            // the type at 1.
                            if (report.EndsWith(";"))
                            {
                                report = report.Remove(report.Length - 1);
                            }
                            reportType = Convert.ToInt32(report);
                        }
                        catch (Exception e)
                        {
                            Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                        }
                    }
                    if (!superiors.Contains(_dtEmployeesReport.Rows[i]["idSuperior"].ToString()))
                    {
                        superiors.Add(_dtEmployeesReport.Rows[i]["idSuperior"].ToString());
                    }
                }

                // Fallback window, kept when reportType is none of 1 to 4: from 00:00:00 seven
                // days ago to 23:59:59 yesterday, with today excluded.
                DateTime dtFilterReport = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                dtFilterReport = dtFilterReport.AddDays(-7);
                DateTime dtFilterReport2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                dtFilterReport2 = dtFilterReport2.AddDays(-1);

                // Daily and type 4 cover yesterday only: run on day 10 of a month, the window is
                // day 9 00:00:00 to day 9 23:59:59.
                if (reportType == 1 || reportType == 4)//diario
                {
                    dtFilterReport = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    dtFilterReport = dtFilterReport.AddDays(-1);
                    dtFilterReport2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                    dtFilterReport2 = dtFilterReport2.AddDays(-1);
                }
                else if (reportType == 2)//semanal
                {
                    dtFilterReport = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    dtFilterReport = dtFilterReport.AddDays(-7);
                    dtFilterReport2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                    dtFilterReport2 = dtFilterReport2.AddDays(-1);
                }
                else if (reportType == 3)//mensal
                {
                    dtFilterReport = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    // Monthly steps back one day and then one month: run on day 10, the window
                    // runs from day 9 of the previous month at 00:00:00 to day 9 of this month at
                    // 23:59:59.
                    dtFilterReport = dtFilterReport.AddDays(-1).AddMonths(-1);
                    dtFilterReport2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                    dtFilterReport2 = dtFilterReport2.AddDays(-1);
                }



                // These tables are created once and passed by ref to ConsultData for every
                // superior; only dtEmpl and dtEmplDayResumeMovs are emptied between superiors.
                DataTable dtEmpl = new DataTable();
                DataTable dtPlan = new DataTable();
                DataTable dtHourBank = new DataTable();
                DataTable dtTimeWorkedAndAbsencesTotals = new DataTable();
                DataTable dtHoras = new DataTable();
                DataTable dtEmplDayResume = new DataTable();
                DataTable dtEmplDayResumeMovs = new DataTable();
                DataTable dtMissingPunch = new DataTable();
                DataTable dtTotalDays = new DataTable();
                DataTable dtTaskManagement = new DataTable();

                for (int i = 0; i < superiors.Count; i++)
                {
                    try
                    {
                        // A one-second pause per superior; because the export file name is stamped
                        // to the second, it also keeps successive files from sharing a name.
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch
                    {
                    }
                    dtEmpl.Rows.Clear();
                    dtEmplDayResumeMovs.Rows.Clear();

                    // Rows of this superior: their idEmployees values form the subordinate list
                    // for ConsultData, and row 0 also supplies the mail settings used further
                    // down.
                    DataRow[] employees = _dtEmployeesReport.Select(String.Format("idSuperior = '{0}' ", superiors[i]));
                    ArrayList subordinates = new ArrayList();
                    for (int j = 0; j < employees.Length; j++)
                    {
                        subordinates.Add(employees[j]["idEmployees"].ToString());
                    }

                    Shared.Log.Debug(String.Format("{0} Process report {1}, on dates {2} and {3} to superior {4} ", UseCloud ? ClientId : "", reportType, time.track.logic.Utils.DateTimeToString(dtFilterReport), time.track.logic.Utils.DateTimeToString(dtFilterReport2), superiors[i]));

                    // Fills the ref tables for the subordinates over the chosen window; the Copy
                    // calls right after give this superior its own tables to sort and hand to the
                    // report.
                    logicReportGeneral.ConsultData(Logic, subordinates, dtFilterReport, dtFilterReport2, Logic.Parameters.ShowAbsencesColor, false, false,
                        false, false, false, ref dtEmpl, ref dtPlan, ref dtHourBank, ref dtTimeWorkedAndAbsencesTotals,
                        ref dtHoras, ref dtEmplDayResumeMovs, ref dtEmplDayResume, ref dtMissingPunch, ref dtTotalDays, ref dtTaskManagement, false);


                    DataTable dt = dtEmpl.Copy();
                    DataTable dtMovs = dtEmplDayResumeMovs.Copy();
                    // Types 1 to 3, and any other value, use the employee table with the
                    // day-resume movements; type 4 swaps in dtHoras and dtMissingPunch.
                    switch (reportType)
                    {
                        case 1:
                        case 2:
                        case 3:
                            break;
                        case 4:
                            dt = dtHoras.Copy();
                            dtMovs = dtMissingPunch.Copy();
                            break;
                    }

                    // A superior gets no file or email unless both chosen tables have at least one
                    // row.
                    if (dt.Rows.Count > 0 && dtMovs.Rows.Count > 0)
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " Report has data to process");
                        EmplDayResumeMovsXtraReport xr = new EmplDayResumeMovsXtraReport(Logic);

                        // Sorts by the number column ascending; DefaultView.ToTable returns a new
                        // table in that order, which requires dt to have a number column.
                        DataView dv = dt.DefaultView;
                        dv.Sort = "number asc";
                        DataTable sortedDt = dv.ToTable();
                        dt = sortedDt.Copy();

                        xr.addData(dt.Copy(), dtMovs, dtFilterReport, dtFilterReport2, "", false);
                        String file = "";
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " Save file to folder " + SaveReportsFiles + " ");
                        // With SaveReportsFiles empty, the report is built but neither saved nor
                        // mailed.
                        if (SaveReportsFiles != "")
                        {
                            // The file name is Relatorio_ plus a yyyyMMdd_HHmmss stamp of the
                            // current time.
                            file = SaveReportsFiles + @"\Relatorio_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
                            xr.ExportToXlsx(file);

                            // Subject, body, recipients and the alert id come from the superior's
                            // first employee row; the other rows' values are not consulted.
                            string subject = employees[0]["superiorSubjectTemplate"].ToString();
                            string body = employees[0]["superiorBodyTemplate"].ToString();

                            string sendTo = "";
                            if (Convert.ToBoolean(employees[0]["sendToSuperior"]))
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " Need to send to superior ");
                                DataTable superior = Logic.DbMethods.getEmployee(superiors[i], true);
                                if (superior != null && superior.Rows.Count > 0)
                                {
                                    // companyEmail is used when it has 6 or more characters.
                                    // Otherwise personalEmail is tried under the same length test,
                                    // and the superior is left out if both fail, so a 5-character
                                    // value counts as missing.
                                    string supEmail = superior.Rows[0]["companyEmail"].ToString();
                                    if (supEmail == "" || supEmail.Length < 6)
                                    {
                                        supEmail = superior.Rows[0]["personalEmail"].ToString();
                                    }
                                    if (!(supEmail == "" || supEmail.Length < 6))
                                    {
                                        sendTo += supEmail + ";";
                                    }
                                }
                            }
                            // Any non-empty sendToSpecificEmail is appended as-is; each entry is
                            // followed by ';', so two recipients give "a;b;".
                            if (employees[0]["sendToSpecificEmail"].ToString() != "")
                            {
                                sendTo += employees[0]["sendToSpecificEmail"].ToString() + ";";
                            }
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " Emails to send: " + sendTo + " ");

                            // The email is queued with the exported file as attachment only when
                            // at least one recipient was found; otherwise the .xlsx stays in the
                            // folder and no email is queued.
                            if (sendTo != "")
                            {
                                Logic.DbMethods.AddAlertsEmail(employees[0]["idEmployeesAlerts"].ToString(), sendTo, subject, body, file, false, false, false);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error in worker send email: ", e);
            }
        }

        /// <summary>
        /// Works through the rows from getEmailsToSend and decides per row whether this is an
        /// allowed moment to send. It sends through logic.Utils.SendEmail and records the time with
        /// UpdateAlertsEmail. An exception outside the per-row type check ends the pass, and the
        /// later rows are not handled in this call.
        /// </summary>
        private void CheckEmails()
        {
            try
            {
                DataTable dt = Logic.DbMethods.getEmailsToSend();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    bool processIt = false;
                    // Scheduled rows leave the decision entirely to NeedToExecute with the current
                    // time; the 08:00 rule below doesn't apply to them.
                    bool onlySendOnScheduledTime = Convert.ToBoolean(dt.Rows[i]["onlySendOnScheduledTime"]);
                    if (onlySendOnScheduledTime)
                    {
                        processIt = NeedToExecute(dt.Rows[i], DateTime.Now);
                    }
                    else
                    {
                        // Unscheduled emails go out from 08:00 onwards. Before 08:00, only rows
                        // whose idAlertType is in the list below are sent, and any other row is
                        // left untouched.
                        if (DateTime.Now.Hour >= 8)
                        {
                            processIt = true;
                        }
                        else
                        {
                            try
                            {
                                // Exact, case-sensitive string comparisons against thirteen
                                // identifiers; CheckSMS uses the same thirteen plus one more.
                                if (dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f11" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f10" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f12" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f13" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f16" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "cd5df96e-2a65-42b7-9369-7dde78d2419a" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f18" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f19" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "47234c52-0764-42ae-8202-55e6d168c81e" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "7406a2d9-1f29-4953-8228-e6620f73b735" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f20" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f36")
                                {
                                    processIt = true;
                                }

                            }
                            catch (Exception e)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                            }
                        }
                    }

                    if (processIt)
                    {
                        bool go = true;
                        // When SendAttachEmails is off, rows with an attachPath are not sent, yet
                        // UpdateAlertsEmail below still stamps them with the current time.
                        if (!SendAttachEmails)
                        {
                            if (dt.Rows[i]["attachPath"].ToString() != "")
                            {
                                go = false;
                            }
                        }

                        if (go)
                        {

                            Shared.Log.Debug((UseCloud ? ClientId : "") + " SendEmail");
                            logic.Utils.SendEmail(Logic, dt.Rows[i]["subjecToSend"].ToString(), dt.Rows[i]["bodyToSend"].ToString(), dt.Rows[i]["emailsToSend"].ToString(), dt.Rows[i]["attachPath"].ToString());
                        }

                        // Runs for every processed row, whether or not SendEmail was called;
                        // SendEmail's outcome isn't checked here.
                        Logic.DbMethods.UpdateAlertsEmail(dt.Rows[i]["idAlertsEmail"].ToString(), DateTime.Now);
                    }
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error sendEmails: " + e.Message, e);
            }
        }
        /// <summary>
        /// Handles SMS in five phases on each call: queued alert SMS, delivery confirmation for
        /// manual SMS, then for alert SMS, queued manual SMS, and finally incoming replies when
        /// ProccessReceivedSMS is set. Licence limits are read before each sending phase. An
        /// exception outside the alert-type check ends the remaining phases for this call.
        /// </summary>
        private void CheckSMS()
        {
            try
            {

                DataTable dt = Logic.DbMethods.GetSMSToSend();
                if (dt != null && dt.Rows.Count > 0)
                {

                    // The licence is loaded only when there is something to send. UpdateLicence is
                    // given the assembly folder, and when it returns true the info is read again
                    // so NumberSms reflects the refresh.
                    Licence licence = new Licence();
                    logic.Version version = licence.GetLicenceInfo("Service");
                    if (licence.UpdateLicence(GetCurrentDirectory()))
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " licence updated");
                        version = licence.GetLicenceInfo("Service");
                    }
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS available: " + licence.NumberSms);
                    // In cloud mode the cloud licence info is loaded too, and NumberSMSCloud
                    // becomes a second cap checked after NumberSms.
                    if (UseCloud)
                    {
                        version = licence.GetLicenceInfoCloud(ClientId, Logic, "Service");
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS CLOUD available: " + licence.NumberSMSCloud);
                    }
                    int totalSendSMS = 0;

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        bool processIt = false;

                        // The sent count is re-read for every row, so each successful send counts
                        // against the cap for the next row. With NumberSms 100 and 100 already
                        // sent, this row is deleted rather than held back.
                        int totalSMSAvailable = Logic.DbMethods.GetTotalOfSMSSended();
                        if (totalSMSAvailable >= licence.NumberSms)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from licence available");
                            Logic.DbMethods.DeleteAlertsSMS(dt.Rows[i]["idAlertsSMS"].ToString());
                            continue;
                        }
                        if (UseCloud)
                        {
                            if (totalSMSAvailable >= licence.NumberSMSCloud)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from CLOUD available");
                                Logic.DbMethods.DeleteAlertsSMS(dt.Rows[i]["idAlertsSMS"].ToString());
                                continue;
                            }
                        }

                        // Same time rule as for emails: from 08:00 any alert SMS is sent; before
                        // 08:00 only the listed alert types are, and unlisted rows are left as
                        // they are.
                        if (DateTime.Now.Hour >= 8)
                        {
                            processIt = true;
                        }
                        else
                        {
                            try
                            {
                                // Fourteen exact identifiers: the thirteen checked in CheckEmails
                                // plus one more.
                                if (dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f11" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f10" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f12" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f13" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f16" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f18" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f19" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "47234c52-0764-42ae-8202-55e6d168c81e" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "cd5df96e-2a65-42b7-9369-7dde78d2419a" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "7406a2d9-1f29-4953-8228-e6620f73b735" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f20" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f35" ||
                                    dt.Rows[i]["idAlertType"].ToString() == "08d8268f-7d1f-4cc5-9380-0238302a9f36")
                                {
                                    processIt = true;
                                }
                            }
                            catch (Exception e)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                            }


                        }

                        if (processIt)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " SendSMS");
                            logic.Utils.messageOut messageSend;
                            // Only a successful send is recorded through Licence.AddMessage and
                            // stamped with UpdateAlertsSMS; after a failed send the row is left
                            // unchanged.
                            if (logic.Utils.SendSMS(dt.Rows[i]["numberToSend"].ToString(), dt.Rows[i]["messageToSend"].ToString(), ClientSMS, out messageSend))
                            {
                                Licence.AddMessage("time Alert SMS", dt.Rows[i]["numberToSend"].ToString(), dt.Rows[i]["messageToSend"].ToString(), ClientSMS);
                                Logic.DbMethods.UpdateAlertsSMS(dt.Rows[i]["idAlertsSMS"].ToString(), DateTime.Now);
                            }

                        }
                    }
                }

                // Confirmation pass: each pending manual SMS is looked up by its numeric id with
                // GetMessageOut, and the confirmation is recorded only once dateSend has a value;
                // rows without one stay pending.
                dt = Logic.DbMethods.GetManualSMSPendingConfirmation();
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var newMessage = logic.Utils.GetMessageOut(Convert.ToInt32(dt.Rows[i]["id"]));
                        if (newMessage.dateSend.HasValue)
                        {
                            Logic.DbMethods.UpdateManualSMSConfirmation(dt.Rows[i]["idManualSMS"].ToString(), newMessage.dateSend.Value);
                        }
                    }
                }
                // The same confirmation step for alert SMS, written back by idAlertsSMS.
                dt = Logic.DbMethods.GetAlertsSMSPendingConfirmation();
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var newMessage = logic.Utils.GetMessageOut(Convert.ToInt32(dt.Rows[i]["id"]));
                        if (newMessage.dateSend.HasValue)
                        {
                            Logic.DbMethods.UpdateAlertsSMSConfirmation(dt.Rows[i]["idAlertsSMS"].ToString(), newMessage.dateSend.Value);
                        }
                    }
                }

                // Manual SMS are sent at any hour and without the alert-type list, but under the
                // same licence caps; the licence info is loaded afresh for this phase.
                dt = Logic.DbMethods.GetManualSMSToSend();
                if (dt != null && dt.Rows.Count > 0)
                {
                    Licence licence = new Licence();
                    logic.Version version = licence.GetLicenceInfo("Service");
                    if (licence.UpdateLicence(GetCurrentDirectory()))
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " licence updated");
                        version = licence.GetLicenceInfo("Service");
                    }
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS available: " + licence.NumberSms);
                    if (UseCloud)
                    {
                        version = licence.GetLicenceInfoCloud(ClientId, Logic, "Service");
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " numberOfSMS CLOUD available: " + licence.NumberSMSCloud);
                    }

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // A manual SMS over either cap is deleted with DeleteManualSMS instead of
                        // waiting for more quota.
                        int totalSMSAvailable = Logic.DbMethods.GetTotalOfSMSSended();
                        if (totalSMSAvailable >= licence.NumberSms)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from licence available");
                            Logic.DbMethods.DeleteManualSMS(dt.Rows[i]["idManualSMS"].ToString());
                            continue;
                        }
                        if (UseCloud)
                        {
                            if (totalSMSAvailable >= licence.NumberSMSCloud)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " No SMS from CLOUD available");
                                Logic.DbMethods.DeleteManualSMS(dt.Rows[i]["idManualSMS"].ToString());
                                continue;
                            }
                        }
                        logic.Utils.messageOut messageSend;
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " Send manual SMS");
                        // On success, the outgoing message details from SendSMS are stored with
                        // UpdateManualSMS along with the send time.
                        if (logic.Utils.SendSMS(dt.Rows[i]["number"].ToString(), dt.Rows[i]["message"].ToString(), ClientSMS, out messageSend))
                        {
                            Licence.AddMessage("time Manual SMS", dt.Rows[i]["number"].ToString(), dt.Rows[i]["message"].ToString(), ClientSMS);
                            Logic.DbMethods.UpdateManualSMS(dt.Rows[i]["idManualSMS"].ToString(), DateTime.Now, messageSend);
                        }
                    }
                }

                if (ProccessReceivedSMS)
                {
                    // Each incoming reply is matched to a manual SMS by sender number, using the
                    // first matching row when there are several.
                    List<logic.Utils.messageIn> dtin = logic.Utils.GetMessagesIn();
                    foreach (var messageIn in dtin)
                    {
                        DataTable dtByNumber = Logic.DbMethods.GetManualSMSByNumber(messageIn.number);
                        if (dtByNumber != null && dtByNumber.Rows.Count > 0)
                        {
                            Logic.DbMethods.AddManualSMSResponses(dtByNumber.Rows[0]["idManualSMS"].ToString(), messageIn.number, messageIn.message,
                                messageIn.createdAt.Value);
                            // Setting dateProcessed and client before UpdateMessageIn records
                            // which SMS client handled the reply.
                            messageIn.dateProcessed = DateTime.Now;
                            messageIn.client = ClientSMS;
                            logic.Utils.UpdateMessageIn(messageIn);
                        }
                        else if (messageIn.createdAt.Value < DateTime.Now.Date)
                        {
                            // An unmatched message created before today is marked processed
                            // without storing a response; unmatched messages from today are left
                            // unmarked.
                            messageIn.dateProcessed = DateTime.Now;
                            messageIn.client = ClientSMS;
                            logic.Utils.UpdateMessageIn(messageIn);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error sendSMS: " + e.Message, e);
            }
        }
        /// <summary>
        /// Returns the folder of the running assembly with a trailing backslash, so a file name can
        /// be appended directly; CheckSMS passes it to UpdateLicence.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!currentDirectory.EndsWith(@"\"))
                currentDirectory += @"\";

            return currentDirectory;
        }

        /// <summary>
        /// Calls UpdateInactiveUsersInAccess when NeedToProcessEmployeesDeleted is set and the
        /// clock reads between 00:00 and 00:05:59; every call inside that window runs it again.
        /// </summary>
        private void CheckEmployeesDeleted()
        {
            try
            {
                if (NeedToProcessEmployeesDeleted)
                {
                    if (DateTime.Now.Hour == 0)
                    {
                        if (DateTime.Now.Minute <= 5)
                        {
                            Logic.DbMethods.UpdateInactiveUsersInAccess();
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error update employees deleted: " + e.Message, e);
            }
        }

        /// <summary>
        /// Processes the movements returned by GetMovimentsNotTrated and marks each one treated.
        /// LoadParameters runs first, so AutomaticAnalyseMovs and the core logic see the current
        /// settings.
        /// </summary>
        private void CheckNotTratedMovements()
        {
            try
            {
                if (NeedToProcessNotTratedMoviments)
                {
                    DataTable dt = Logic.DbMethods.GetMovimentsNotTrated();
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " Moviments not trated: " + dt.Rows.Count);

                        LoadParameters();

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // With automatic analysis off, rows are still marked treated below
                            // without being analysed.
                            if (Logic.Parameters.AutomaticAnalyseMovs)
                            {
                                // Rows not manually classified are fed back to NewMoviment with
                                // their device, date, number, workCode, employee id and name.
                                // Manually classified rows go through CheckMovementsParameters
                                // instead, with their latitude and longitude.
                                if (!Convert.ToBoolean(dt.Rows[i]["manualyClassified"]))
                                {
                                    Logic.Core.NewMoviment(dt.Rows[i]["device"].ToString(), 0, Convert.ToDateTime(dt.Rows[i]["date"]),
                                    Convert.ToInt32(dt.Rows[i]["number"]), 0, false, dt.Rows[i]["workCode"].ToString(), true, -1, dt.Rows[i]["idEmployee"].ToString(),
                                    dt.Rows[i]["name"].ToString(), null, null, null, "");
                                }
                                else
                                {
                                    Logic.Core.CheckMovementsParameters(dt.Rows[i]["idEmployee"].ToString(), dt.Rows[i]["workCode"].ToString(),
                                        Convert.ToDateTime(dt.Rows[i]["date"]), dt.Rows[i]["device"].ToString(),
                                        dt.Rows[i]["latitude"].ToString(), dt.Rows[i]["longitude"].ToString(), null, true);
                                }
                            }

                            // Reached only if the analysis call didn't throw; a throw ends the
                            // loop through the outer catch, so this row and later ones are not
                            // marked in this call.
                            Logic.DbMethods.updateMovimentsNotTrated(dt.Rows[i]["idMoviments"].ToString());
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error need to process not trated moviments: " + e.Message, e);
            }
        }
        /// <summary>
        /// Runs verifyAutomaticInsOuts for each employee from
        /// GetEmployeesAutomaticInsOutsGroupWithDate, but only from 09:00 onward, since the test is
        /// Hour &gt; 8.
        /// </summary>
        private void CheckAutomaticInsOuts()
        {
            try
            {
                bool go = true;
                if (DateTime.Now.Hour > 8)
                {
                    // In a cloud demo, processing stops once the movement count exceeds
                    // CloudDemoMovsLimit; a count equal to the limit still passes, and -1 skips
                    // the check.
                    if (UseCloud && Licence.CloudDemo)
                    {
                        int count = Logic.DbMethods.getMovimentsCount();
                        if (count != -1)
                        {
                            if (count > Licence.CloudDemoMovsLimit)
                            {
                                Shared.Log.Warn("Service in cloud demo mode, movement limit reached: " + Licence.CloudDemoMovsLimit);
                                go = false;
                            }
                        }
                    }

                    if (go)
                    {
                        DataTable dt = Logic.DbMethods.GetEmployeesAutomaticInsOutsGroupWithDate();


                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            Logic.Core.verifyAutomaticInsOuts(dt.Rows[i]["idEmployee"].ToString());
                        }

                    }
                }

            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process automatic ins and outs files: " + e.Message, e);
            }
        }

        /// <summary>
        /// When NeedToProcessNotTratedTaskMoviments is set, reloads parameters and lets
        /// Logic.Core.processTaskMoviments handle untreated task movements. Errors are logged with
        /// the same message text as CheckNotTratedMovements, so the stack trace tells them apart.
        /// </summary>
        private void CheckNotTratedTaskMovements()
        {
            try
            {
                if (NeedToProcessNotTratedTaskMoviments)
                {
                    LoadParameters();

                    Logic.Core.processTaskMoviments();

                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error need to process not trated moviments: " + e.Message, e);
            }
        }


        /// <summary>
        /// Approves task management movements older than the configured number of days.
        /// lastApproveTaskManagementMovementsAfterXDays holds the next allowed time, so after a
        /// completed run the next one waits until the following midnight. There is no try/catch, so
        /// an exception goes to the caller and leaves the stamp unchanged, and the next call tries
        /// again.
        /// </summary>
        private void CheckAutomaticalyAppovedTaskMovements()
        {

            if (lastApproveTaskManagementMovementsAfterXDays < DateTime.Now)
            {
                // Parameters are reloaded from the database before
                // AutomaticallyApproveTaskManagementMovementsAfterXDays is read, so a changed
                // setting applies on the next run.
                Logic.Parameters.AllAuxTab.Parameters = Logic.DbMethods.getAllParameters();
                Logic.Parameters.LoadConfigurationParametro("");


                DataTable dt = new DataTable();
                // Zero or a negative value turns approval off. With 3 days, a run on day 10 passes
                // a cutoff of day 7 at 00:00.
                if (Logic.Parameters.AutomaticallyApproveTaskManagementMovementsAfterXDays > 0)
                {
                    dt = Logic.DbMethods.GetTaskManagementMovementsToApprove("", DateTime.Now.Date.AddDays(-Logic.Parameters.AutomaticallyApproveTaskManagementMovementsAfterXDays));
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            Logic.DbMethods.updateMovimentApproved(dr["idMoviments"].ToString(), true);
                        }
                    }
                }
                // Moves the gate to midnight of the next day: a run on day 10 at 14:30 blocks
                // further runs until day 11 at 00:00.
                lastApproveTaskManagementMovementsAfterXDays = DateTime.Now.AddDays(1).Date;
            }

        }
    }
}
