/*
 * Helpers the alert checks use to decide whether an alert row is due, whether an employee is
 * skipped or can be processed yet, and to send document-expiry alerts. NeedToExecute matches the
 * row's monthly day, weekday list or single date, then its hour and minute, against dateToStart.
 * CheckAndSendAlertsDocumentsEnding maps each code character to one document table and hands it to
 * ProcessDocuments. ProcessDocuments, like the identity-card case, calls NeedToSendEmails when a
 * date equals warningDate. The other helpers read through Logic.DbMethods and Logic.Core, and
 * errors are logged with the client id prefixed when UseCloud is set.
 */
using DataLayer;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using time.track.logic;
using time.track.utils;
using Shared = time.track.utils.Shared;

namespace time.track
{
    partial class timetrackService : ServiceBase
    {
        /// <summary>
        /// The date part of dateToStart picks which rule applies, and only its hour and minute are
        /// compared with the row's time, so seconds never matter. Any conversion error, such as a
        /// null flag column, is logged and the row is treated as not due.
        /// </summary>
        private bool NeedToExecute(DataRow dr, DateTime dateToStart)
        {
            var res = false;
            try
            {
                // oneTimePerMonth takes precedence over repeat. Such a row is due on the day of
                // the month held in dayOfMonth, so 15 matches every 15th, and a value of 31 never
                // matches in a shorter month.
                var oneTimePerMonth = Convert.ToBoolean(dr["oneTimePerMonth"]);
                if (oneTimePerMonth)
                {
                    var dayOfMonth = Convert.ToInt32(dr["dayOfMonth"]);
                    if (dateToStart.Day == dayOfMonth)
                    {
                        res = true;
                    }
                }
                else
                {
                    // A repeating row checks the weekday list. A non-repeating row falls to the
                    // single-date check further down.
                    var repeat = Convert.ToBoolean(dr["repeat"]);
                    if (repeat)
                    {
                        var daysToRepeat = dr["daysToRepeat"].ToString();
                        // Weekdays are numbered Sunday = 1 through Saturday = 7, and daysToRepeat
                        // is searched as plain text. For example, '2,4,6' matches a Wednesday
                        // because it contains '4'. The initial "1" only stands until the switch
                        // sets the real value.
                        var dayOfWeek = "1";
                        switch (dateToStart.DayOfWeek.ToString())
                        {
                            case "Sunday":
                                dayOfWeek = "1";
                                break;
                            case "Monday":
                                dayOfWeek = "2";
                                break;
                            case "Tuesday":
                                dayOfWeek = "3";
                                break;
                            case "Wednesday":
                                dayOfWeek = "4";
                                break;
                            case "Thursday":
                                dayOfWeek = "5";
                                break;
                            case "Friday":
                                dayOfWeek = "6";
                                break;
                            case "Saturday":
                                dayOfWeek = "7";
                                break;
                        }

                        if (daysToRepeat.Contains(dayOfWeek))
                        {
                            res = true;
                        }
                    }
                    else
                    {
                        //apenas uma vez
                        var date = Convert.ToDateTime(dr["date"]);
                        // A one-off row is due only on the exact calendar day of its date column.
                        if (date.Day == dateToStart.Day && date.Month == dateToStart.Month && date.Year == dateToStart.Year)
                        {
                            res = true;
                        }
                    }
                }
                if (res)
                {
                    var allTime = dr["time"].ToString();
                    var time = allTime.Split(':');
                    // The time column is split on ':' and any missing part counts as 0, so '8:30'
                    // gives 08:30:00. A non-numeric part throws, ends in the catch, and the method
                    // returns false.
                    var realTime = new DateTime(dateToStart.Year, dateToStart.Month, dateToStart.Day, time.Length > 0 ? Convert.ToInt32(time[0]) : 0, time.Length > 1 ? Convert.ToInt32(time[1]) : 0, time.Length > 2 ? Convert.ToInt32(time[2]) : 0);
                    if (realTime.Hour == dateToStart.Hour && realTime.Minute == dateToStart.Minute)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // The log line carries ClientId only when UseCloud is set, as in every log call of
                // these partial classes.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error function needToExecute: " + e.Message, e);
            }
            return false;
        }

        /// <summary>
        /// A true result means skip the employee. It happens only when the filter is on and
        /// GetEmployeeFingerPrint returns null or an empty table. With the filter off, the method
        /// is always false.
        /// </summary>
        private bool NeedFingerPrintToSendAlert(bool onlySendIfEmployeeHasFingerPrint, string idEmployees)
        {
            if (onlySendIfEmployeeHasFingerPrint)
            {
                var dtFingerprints = Logic.DbMethods.GetEmployeeFingerPrint(idEmployees);
                if (dtFingerprints == null || dtFingerprints.Rows.Count == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for exactly five fixed alert-type ids. Any other id, including an empty string,
        /// gives false.
        /// </summary>
        private bool AlertsToCheckExecution(string typeAlert)
        {
            return typeAlert == "d22cd6a4-51f5-4ad0-b1bf-921ac7d277c5"
                   || typeAlert == "47234c52-0764-42ae-8202-55e6d168c81e"
                   || typeAlert == "cd5df96e-2a65-42b7-9369-7dde78d2419a"
                   || typeAlert == "7406a2d9-1f29-4953-8228-e6620f73b735"
                   || typeAlert == "08d8268f-7d1f-4cc5-9380-0238302a9f20";
        }

        /// <summary>
        /// Checks whether the employee's scheduled day has already ended.
        /// </summary>
        private bool AlertCanBeProcessed(string idEmployees, DateTime dateProcess, out DataTable dtSchedule)
        {
            bool isDayOff, isMonthWithoutSchedule;
            // With a schedule, the alert may run only once DateTime.Now is past endOfDay of the
            // first schedule row. Without a schedule it may run at once. dtSchedule comes from
            // HasEmployeeSchedule in both cases, and the other two out values are discarded.
            if (Logic.Core.HasEmployeeSchedule(idEmployees, dateProcess, out dtSchedule, out isDayOff, out isMonthWithoutSchedule))
            {
                if (DateTime.Now > Convert.ToDateTime(dtSchedule.Rows[0]["endOfDay"]))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads 'key=id:template'. For example, 'emp=42:ABC' gives (42, "ABC"). A non-numeric id
        /// yields 0 through TryParse, and input without ':' yields (0, empty). The first piece must
        /// contain '=', otherwise the index [1] throws.
        /// </summary>
        private (int employeeId, string fingerPrintTemplate) ParseProperties(string properties)
        {
            var props = properties.Split(':');
            if (props.Length > 1)
            {
                int.TryParse(props[0].Split('=')[1], out var employeeId);
                var fingerPrintTemplate = props[1];
                return (employeeId, fingerPrintTemplate);
            }
            return (0, string.Empty);
        }

        private void CheckAndSendAlertsDocumentsEnding(DataRow drEmployeesAlerts, string idEmployees, string documents, DateTime warningDate, DataTable dtEmployee)
        {
            // Commas are dropped and each remaining character is one document code. For example,
            // '1,4,7' checks contracts, aptitude exams and documents, in that order. Characters
            // other than '1'–'7' match no case and are ignored.
            documents = documents.Replace(",", "");
            foreach (var doc in documents)
            {
                switch (doc)
                {
                    case '1'://Contratios
                        ProcessDocuments(drEmployeesAlerts, idEmployees, warningDate, Logic.DbMethods.GetEmployeeContracts(idEmployees), "endDate");
                        break;
                    case '2'://Competencias
                        ProcessDocuments(drEmployeesAlerts, idEmployees, warningDate, Logic.DbMethods.GetEmployeeSkills(idEmployees), "dateEnd");
                        break;
                    case '3'://Procedimentos
                        ProcessDocuments(drEmployeesAlerts, idEmployees, warningDate, Logic.DbMethods.GetEmployeeCareerFunction(idEmployees), "endDate");
                        break;
                    case '4'://Aptidao Medica
                        ProcessDocuments(drEmployeesAlerts, idEmployees, warningDate, Logic.DbMethods.getAllAptitudeExamsEmployee(idEmployees), "expirationDate");
                        break;
                    case '5'://Operacoes
                        ProcessDocuments(drEmployeesAlerts, idEmployees, warningDate, Logic.DbMethods.GetEmployeeOperationalSkills(idEmployees), "dateEnd");
                        break;
                    case '6'://Expiracao Cartao de Identidade
                        // Code '6' reads identityTicketDate from the first row of dtEmployee, so
                        // that table needs a row with a convertible date. A DBNull value there
                        // throws out of this method.
                        var identityCardDate = Convert.ToDateTime(dtEmployee.Rows[0]["identityTicketDate"]);
                        if (identityCardDate.Date == warningDate.Date)
                        {
                            NeedToSendEmails(drEmployeesAlerts, identityCardDate.Date, "", "", "", "", "", false, false, "", true, "", "");
                        }
                        break;
                    case '7'://Documentos
                        ProcessDocuments(drEmployeesAlerts, idEmployees, warningDate, Logic.DbMethods.GetEmployeeDocuments(idEmployees, ""), "expirationDate");
                        break;
                }
            }
        }

        /// <summary>
        /// Each document table is scanned by the date column named by the caller, because the
        /// tables name their end dates differently.
        /// </summary>
        private void ProcessDocuments(DataRow drEmployeesAlerts, string idEmployees, DateTime warningDate, DataTable dtDocuments, string dateColumnName)
        {
            if (dtDocuments != null && dtDocuments.Rows.Count > 0)
            {
                foreach (DataRow dr in dtDocuments.Rows)
                {
                    // Rows whose date column is null or blank are skipped instead of failing the
                    // conversion.
                    if (dr.IsNull(dateColumnName) || string.IsNullOrWhiteSpace(dr[dateColumnName].ToString())) continue;
                    var date = Convert.ToDateTime(dr[dateColumnName]);
                    if (date.Date == warningDate.Date)
                    {
                        NeedToSendEmails(drEmployeesAlerts, date.Date, "", "", "", "", "", false, false, "", true, "", "");
                        // The scan stops at the first document dated on warningDate, so each table
                        // leads to at most one NeedToSendEmails call per check.
                        break;
                    }
                }
            }
        }
    }
}
