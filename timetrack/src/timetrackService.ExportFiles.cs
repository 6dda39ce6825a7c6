/*
 * Builds payroll and attendance export files and sends threshold-based alert emails for a
 * time-tracking service. The Primavera export gathers extra hours, absences and vacation days per
 * employee into a string DataTable and hands it to primavera.generateFile. The Renova export turns
 * each movement into device, card, entry/exit, date and time fields, and its caller retries it on
 * failure. The InfosMULTI export can first import movements and log in to a network folder, then
 * writes fixed-layout lines straight to a text file. ProcessAlertsSAP checks each employee of one
 * fixed group against lateness, absence and extra-hour limits and calls ProcessEmail, which mails
 * that employee's superiors. All methods share the class's log prefix (ClientId when UseCloud is
 * set), its Logic data access and its configuration fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using log4net;
using log4net.Config;
using System.Threading;
using System.Globalization;
using Microsoft.ApplicationBlocks.Data;
using time.track.framework;
using time.track.logic;
using time.track.utils;
using System.Text;
using static time.track.utils.Shared;

namespace time.track
{
    partial class timetrackService
    {
        #region Export Files methods
        /// <summary>
        /// Collects extra hours, absences and vacation days for every employee row over the last
        /// daysBack days and writes them as one Primavera movement file. Returns true only when the
        /// whole table was built and generateFile returned; any exception from any employee's query
        /// or conversion is logged and gives false, and no file is generated in that case.
        /// </summary>
        private bool ProcessPrimaveraFiles(int daysBack, DataTable dtEmployees)
        {
            Log.Debug((UseCloud ? ClientId : "") + " Start export Primavera files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            try
            {
                // Every column is typed string, so the numeric values assigned below (1, 0,
                // duration) are stored as their text form in the export.
                DataTable dt = new DataTable();
                dt.Columns.Add("HorasFaltas", typeof(string));
                dt.Columns.Add("Funcionario", typeof(string));
                dt.Columns.Add("Data", typeof(string));
                dt.Columns.Add("Codigo", typeof(string));
                dt.Columns.Add("Duracao", typeof(string));
                dt.Columns.Add("Horas", typeof(string));
                dt.Columns.Add("Subs.Alimentacao", typeof(string));
                dt.Columns.Add("Subs.Turno", typeof(string));
                dt.Columns.Add("ExcluiEstatisticas", typeof(string));
                dt.Columns.Add("ExcluiProcessamento", typeof(string));

                DateTime aux = DateTime.Now.AddDays(-daysBack);
                DateTime beginDate = new DateTime(aux.Year, aux.Month, aux.Day, 0, 0, 0);
                // The window covers whole past days and excludes today: with daysBack 3 it runs
                // from 00:00 three days ago to 23:59:59 yesterday. With daysBack 0 the end falls
                // one second before the start, so the window is empty.
                DateTime endDate = beginDate.AddDays(daysBack).AddSeconds(-1);

                string reason = "";
                string start = "";

                // Each employee costs three queries (extra hours, absences, vacations), and their
                // rows are appended to the same table in that order.
                for (int e = 0; e < dtEmployees.Rows.Count; e++)
                {
                    int subsAlimento;
                    string idEmployeesTemp = dtEmployees.Rows[e]["idEmployees"].ToString();

                    DataTable extraHours = Logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployeesTemp, beginDate, endDate).Tables[0];
                    if (extraHours != null && extraHours.Rows.Count > 0)
                    {
                        for (int j = 0; j < extraHours.Rows.Count; j++)
                        {
                            // Rows without an RH employee number are dropped, since the
                            // Funcionario column of the file needs that number.
                            if (extraHours.Rows[j]["rhEmployeeNumber"].ToString().Trim() == string.Empty)
                                continue;

                            // The row is appended first and then filled through the last index, so
                            // every field below targets the row just added.
                            dt.Rows.Add();
                            // "H" marks an extra-hours line; absence and vacation lines below use
                            // "F".
                            dt.Rows[dt.Rows.Count - 1]["HorasFaltas"] = "H";
                            dt.Rows[dt.Rows.Count - 1]["Funcionario"] = extraHours.Rows[j]["rhEmployeeNumber"];
                            dt.Rows[dt.Rows.Count - 1]["Data"] = extraHours.Rows[j]["date"];
                            dt.Rows[dt.Rows.Count - 1]["Codigo"] = extraHours.Rows[j]["code"];
                            // The quantity is copied as its plain text, unlike absence and
                            // vacation durations, which are rounded and get a comma decimal
                            // separator.
                            dt.Rows[dt.Rows.Count - 1]["Duracao"] = extraHours.Rows[j]["quantity"].ToString();
                            // Horas is 1 on every line this method writes; for extra hours the
                            // meal, shift and exclusion flags are fixed at 0.
                            dt.Rows[dt.Rows.Count - 1]["Horas"] = 1;
                            dt.Rows[dt.Rows.Count - 1]["Subs.Alimentacao"] = 0;
                            dt.Rows[dt.Rows.Count - 1]["Subs.Turno"] = 0;
                            dt.Rows[dt.Rows.Count - 1]["ExcluiEstatisticas"] = 0;
                            dt.Rows[dt.Rows.Count - 1]["ExcluiProcessamento"] = 0;
                        }
                    }

                    DataTable absences = Logic.DbMethods.GetEmployeeDatePeriodAbsencesAll(idEmployeesTemp, beginDate, endDate, true);
                    if (absences != null && absences.Rows.Count > 0)
                    {
                        if (absences != null && absences.Rows.Count > 0)
                        {
                            for (int j = 0; j < absences.Rows.Count; j++)
                            {
                                if (absences.Rows[j]["rhEmployeeNumber"].ToString().Trim() == string.Empty)
                                    continue;

                                dt.Rows.Add();
                                dt.Rows[dt.Rows.Count - 1]["HorasFaltas"] = "F";
                                dt.Rows[dt.Rows.Count - 1]["Funcionario"] = absences.Rows[j]["rhEmployeeNumber"];
                                // The absence is dated by its endDate column, not its start.
                                dt.Rows[dt.Rows.Count - 1]["Data"] = absences.Rows[j]["endDate"];
                                dt.Rows[dt.Rows.Count - 1]["Codigo"] = absences.Rows[j]["codeReason"];

                                // Hours and minutes become decimal hours: 3 h 45 min gives 3.75,
                                // which rounds to 3.75 and is written as "3,75".
                                TimeSpan duration = new System.TimeSpan(Convert.ToInt32(absences.Rows[j]["hours"]), Convert.ToInt32(absences.Rows[j]["minutes"]), 0);

                                double hours = duration.TotalHours;
                                hours = Math.Round(hours, 2);

                                // Replacing '.' by ',' gives a comma decimal separator when the
                                // current culture formats with a point; with a comma culture the
                                // text is already in that form.
                                dt.Rows[dt.Rows.Count - 1]["Duracao"] = hours.ToString().Replace('.', ',');
                                dt.Rows[dt.Rows.Count - 1]["Horas"] = 1;

                                // The meal-allowance flag is 1 when the absence's whole-hour part
                                // is below 8, so 7 h 59 min gives 1 and 8 h gives 0.
                                if (Convert.ToInt32(absences.Rows[j]["hours"].ToString()) < 8)
                                {
                                    subsAlimento = 1;
                                }
                                else
                                {
                                    subsAlimento = 0;
                                }

                                dt.Rows[dt.Rows.Count - 1]["Subs.Alimentacao"] = subsAlimento.ToString();
                                dt.Rows[dt.Rows.Count - 1]["Subs.Turno"] = 0;
                                dt.Rows[dt.Rows.Count - 1]["ExcluiEstatisticas"] = 0;
                                dt.Rows[dt.Rows.Count - 1]["ExcluiProcessamento"] = 0;
                            }
                        }
                    }

                    // Vacations reuse the absences variable; each returned record produces at most
                    // one line.
                    absences = Logic.DbMethods.getEmployeeVacationsByPeriodToPrimavera(idEmployeesTemp, beginDate, endDate);
                    if (absences != null && absences.Rows.Count > 0)
                    {
                        for (int j = 0; j < absences.Rows.Count; j++)
                        {
                            if (absences.Rows[j]["rhEmployeeNumber"].ToString().Trim() == string.Empty)
                                continue;

                            // Only the record's startDate is exported, so a multi-day record still
                            // yields a single line for its first day.
                            DateTime currentDate = Convert.ToDateTime(absences.Rows[j]["startDate"]);
                            double numberDays = Convert.ToDouble(absences.Rows[j]["numberDays"]);

                            DataTable schedule = new DataTable();
                            // Records whose start day has no schedule for the employee are
                            // skipped; the returned schedule supplies the duration below.
                            if (!Logic.Core.HasEmployeeSchedule(idEmployeesTemp, currentDate, out schedule, out var hasJustification, out var hasHolidayOrWeekEnd))
                                continue;

                            // A start day that VerifyHolidays reports as a holiday for this
                            // employee is skipped; the out values are not used here.
                            if (Logic.Core.VerifyHolidays(currentDate, idEmployeesTemp, out _, out start))
                                continue;

                            // DayOfWeek.ToString returns the English enum names whatever the
                            // culture, so this comparison skips Saturday and Sunday starts.
                            if (currentDate.DayOfWeek.ToString().Equals("Saturday") || currentDate.DayOfWeek.ToString().Equals("Sunday"))
                                continue;
                            
                            dt.Rows.Add();
                            dt.Rows[dt.Rows.Count - 1]["HorasFaltas"] = "F";
                            dt.Rows[dt.Rows.Count - 1]["Funcionario"] = absences.Rows[j]["rhEmployeeNumber"];
                            dt.Rows[dt.Rows.Count - 1]["Data"] = currentDate.ToString();
                            // Vacation lines always carry the fixed code F50 instead of a reason
                            // code from the data.
                            dt.Rows[dt.Rows.Count - 1]["Codigo"] = "F50";

                            // Converte o formato do horário para formato contendo horas e minutos do total do horário
                            DateTime schedule2 = Convert.ToDateTime(schedule.Rows[0]["minWorkHours"]);
                            // Only the time-of-day part of minWorkHours is used as the day's
                            // length: 08:00:00 gives 8 hours.
                            TimeSpan duration = new System.TimeSpan(schedule2.Hour, schedule2.Minute, schedule2.Second);
                            double hours = duration.TotalHours;

                            // A record with numberDays below 1 counts as half a day: 8 hours
                            // become 4, and 7:30 becomes 3.75.
                            if(numberDays < 1)
                                hours = hours / 2;

                            hours = System.Math.Round(hours, 2);

                            dt.Rows[dt.Rows.Count - 1]["Duracao"] = hours.ToString().Replace('.', ',');
                            dt.Rows[dt.Rows.Count - 1]["Horas"] = 1;

                            // Convert.ToInt32 rounds numberDays to the nearest integer (ties to
                            // even), so 7.4 gives 7 and flag 1, while 7.5 gives 8 and flag 0.
                            if (Convert.ToInt32(absences.Rows[j]["numberDays"]) < 8)
                            {
                                subsAlimento = 1;
                            }
                            else
                            {
                                subsAlimento = 0;
                            }

                            dt.Rows[dt.Rows.Count - 1]["Subs.Alimentacao"] = subsAlimento.ToString();
                            dt.Rows[dt.Rows.Count - 1]["Subs.Turno"] = 0;
                            dt.Rows[dt.Rows.Count - 1]["ExcluiEstatisticas"] = 0;
                            dt.Rows[dt.Rows.Count - 1]["ExcluiProcessamento"] = 0;
                        }
                    }
                }

                Log.Debug((UseCloud ? ClientId : "") + " Generate file of moviments");
                // The file is only generated after all employees are processed, so an exception
                // anywhere leaves no partial file from this method.
                primavera.generateFile(dt, PrimaveraFilename, PrimaveraFolderLocation, "", true);

                return true;
            }
            catch (Exception e)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error processing Out Files", e);
                return false;
            }
            finally
            {
                // The finish line is logged whether the export succeeded or failed.
                Log.Debug((UseCloud ? ClientId : "") + " Finish export Primavera files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Runs the Renova export for one service configuration row, retrying a failed run every 60
        /// seconds up to 20 more times, so a persistent failure blocks this thread for about 20
        /// minutes before giving up. Errors outside the export are logged with an empty prefix.
        /// </summary>
        private void ProcessExportFilesRenova(DataRow serviceRow)
        {
            try
            {
                Log.Debug((UseCloud ? ClientId : "") + " Start export Renova files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                int i = 0;

                int daysBack = Convert.ToInt32(serviceRow["numberDaysBack"]);
                // The employee list is read once and reused for every retry.
                DataTable dtEmployees = GetEmployees(serviceRow);

                bool res = ProcessOutRenovaFiles(FolderRenovaExport, daysBack, dtEmployees);

                while (!res && i < 20)
                {
                    Thread.Sleep(60000);

                    res = ProcessOutRenovaFiles(FolderRenovaExport, daysBack, dtEmployees);
                    i++;
                }

                Log.Debug((UseCloud ? ClientId : "") + " Finish export Renova files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }
        }


        /// <summary>
        /// Builds one line per movement (device, 12-digit card, entry/exit type, yyMMdd date,
        /// HHmmss time) for every employee and writes them to the configured Renova file. Returns
        /// false if any step throws, which the caller treats as a reason to retry.
        /// </summary>
        private bool ProcessOutRenovaFiles(string folderRenovaExport, int daysBack, DataTable dtEmployees)
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("device", typeof(string));
                dt.Columns.Add("card", typeof(string));
                dt.Columns.Add("entryExit", typeof(string));
                dt.Columns.Add("date", typeof(string));
                dt.Columns.Add("time", typeof(string));

                DateTime aux = DateTime.Now.AddDays(-daysBack);
                // The window starts at 03:00 rather than midnight: with daysBack 1 it runs from
                // 03:00 yesterday to 02:59:59 today.
                DateTime beginDate = new DateTime(aux.Year, aux.Month, aux.Day, 3, 0, 0);
                DateTime endDate = beginDate.AddDays(daysBack).AddSeconds(-1);

                for (int e = 0; e < dtEmployees.Rows.Count; e++)
                {
                    string idEmployeesTemp = dtEmployees.Rows[e]["idEmployees"].ToString();

                    DataTable moviments = null;
                    // In created-at mode the window is ignored and movements are selected from
                    // 07:00 daysBack days ago by their creation time, with no end bound passed.
                    if (MovimentsByCreatedAt)
                    {
                        DateTime tempDate = DateTime.Now.AddDays(-daysBack);
                        tempDate = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day, 7, 0, 0);

                        moviments = renova.getMovimentsByCreatedDate(idEmployeesTemp, tempDate);
                    }
                    else
                    {
                        moviments = renova.getMoviments(idEmployeesTemp, beginDate, endDate);
                    }

                    // A null movement table throws here, and the whole run ends in false.
                    for (int i = 0; i < moviments.Rows.Count; i++)
                    {
                        dt.Rows.Add();
                        dt.Rows[dt.Rows.Count - 1]["device"] = moviments.Rows[i]["codeDevice"].ToString();
                        string card = "";

                        // The card table is read again for every movement of the same employee;
                        // only its first row is used.
                        DataTable tableCards = Logic.DbMethods.GetEmployeeRfidCards(idEmployeesTemp, true);
                        if (tableCards.Rows.Count > 0)
                        {
                            try
                            {
                                // A stored number of "-1" counts as no card; an error while
                                // reading the number is ignored and also leaves the card empty.
                                if (tableCards.Rows[0]["number"].ToString() != "-1")
                                {
                                    card = tableCards.Rows[0]["number"].ToString();
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }

                        // With ConvertCardRenova on, the card's bytes are reversed: its decimal
                        // value is taken as hexadecimal, split into byte pairs from the right and
                        // joined in reverse. A non-numeric card makes long.Parse throw and fails
                        // the run.
                        if (card.ToString() != "" && ConvertCardRenova)
                        {
                            long longCardNumber = long.Parse(card);
                            string shex = longCardNumber.ToString("x");
                            string nhex = shex;

                            string rhex = "";
                            // An odd-length remainder is padded with a leading zero: 2748 is
                            // "abc", giving "bc" then "0a", so "bc0a" = 48138. 305419896
                            // ("12345678") becomes "78563412" = 2018915346.
                            while (nhex.Length > 0)
                            {
                                if (nhex.Length == 1)
                                {
                                    nhex = "0" + nhex;
                                }
                                rhex += nhex.Substring(nhex.Length - 2, 2);
                                nhex = nhex.Substring(0, nhex.Length - 2);
                            }

                            card = long.Parse(rhex, NumberStyles.HexNumber).ToString();
                        }

                        // Cards are left-padded with zeros to 12 characters; an empty card becomes
                        // twelve zeros and longer values are kept as they are.
                        while (card.Length < 12)
                        {
                            card = "0" + card;
                        }

                        dt.Rows[dt.Rows.Count - 1]["card"] = card;
                        dt.Rows[dt.Rows.Count - 1]["entryExit"] = moviments.Rows[i]["movimentTypeRenova"].ToString();
                        dt.Rows[dt.Rows.Count - 1]["date"] = Convert.ToDateTime(moviments.Rows[i]["date"]).ToString("yyMMdd");
                        dt.Rows[dt.Rows.Count - 1]["time"] = Convert.ToDateTime(moviments.Rows[i]["date"]).ToString("HHmmss");
                    }
                }

                Log.Debug((UseCloud ? ClientId : "") + " Generate file of moviments");
                // The folder and file name are joined with a backslash, so the path follows
                // Windows separators.
                renova.generateFileRenova(folderRenovaExport + "\\" + NameFileRenova, dt);

                return true;
            }
            catch (Exception e)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error processing Out Files", e);
                return false;
            }
        }

        /// <summary>
        /// Runs the InfosMULTI export for one service configuration row: works out the time window,
        /// optionally imports movements first, optionally logs in to the target network folder,
        /// then writes the file and records a service task only when the write succeeded. Any other
        /// exception is logged with an empty prefix.
        /// </summary>
        private void ProcessExportFilesInfos(DataRow serviceRow)
        {
            try
            {
                Log.Debug((UseCloud ? ClientId : "") + " Start export InfosMULTI files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                string idCloudService = serviceRow["idCloudService"].ToString();
                
                int daysBack = Convert.ToInt32(serviceRow["numberDaysBack"]);
                DateTime aux = DateTime.Now.AddDays(-daysBack);

                // By default the window runs from midnight daysBack days ago up to the current
                // moment, so today's movements are included.
                DateTime beginDate = new DateTime(aux.Year, aux.Month, aux.Day, 0, 0, 0);
                DateTime endDate = DateTime.Now;

                string companyCode = serviceRow["companyCode"].ToString();

                // With onlyFromLastExport, row 1's createdAt becomes the start and row 0's the
                // end, so the window is the gap between the two task rows in the order the query
                // returns; with fewer than two rows the default window stays.
                if (Convert.ToBoolean(serviceRow["onlyFromLastExport"]))
                {
                    DataTable dtTimeTrackTasks = Logic.DbMethods.GetCloudServiceTaskByName(serviceRow["name"].ToString());
                    if (dtTimeTrackTasks != null && dtTimeTrackTasks.Rows.Count > 1)
                    {
                        beginDate = Convert.ToDateTime(dtTimeTrackTasks.Rows[1]["createdAt"]);
                        endDate = Convert.ToDateTime(dtTimeTrackTasks.Rows[0]["createdAt"]);
                    }
                }
                Log.Debug(string.Format("{2} startDate: {0:yyyy-MM-dd HH:mm},  endDate: {1:yyyy-MM-dd HH:mm}", beginDate, endDate, (UseCloud ? ClientId : "")));

                try
                {
                    if (ImportMovementsBeforeExport)
                    {
                        Log.Debug((UseCloud ? ClientId : "") + " Need to import before export");
                        // The service row's time is attached to today's date; a value
                        // DateTime.Parse cannot read throws into the catch below and the export
                        // continues without importing.
                        DateTime dtEXport = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd ") + serviceRow["time"].ToString());

                        if (lastImportMovements < dtEXport)
                        {
                            Log.Debug((UseCloud ? ClientId : "") + " last import was before the date of process, start import: " + lastImportMovements.ToString("yyyy-MM-dd HH:mm") + " " + dtEXport.ToString("yyyy-MM-dd HH:mm"));
                            // The timestamp is updated before ImportMovements runs, so it stays
                            // updated even if the import throws.
                            lastImportMovements = DateTime.Now;
                            ImportMovements(1);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures of the import step are only logged and do not stop the export.
                    Log.Error((UseCloud ? ClientId : "") + " " , e);
                }

                if (NeedNetworkCredentials)
                {
                    string fileName = serviceRow["fileName"].ToString();
                    // Credentials are set up for the directory part of the configured file name,
                    // not for the file itself.
                    string pathFile = Path.GetDirectoryName(fileName);
                    Log.Debug((UseCloud ? ClientId : "") + " trying to login in path: " + pathFile);
                    using (UNCAccessWithCredentials.UNCAccessWithCredentials unc = new UNCAccessWithCredentials.UNCAccessWithCredentials())
                    {
                        // If the login fails, only the error is logged: no file is written and no
                        // service task is recorded.
                        if (unc.NetUseWithCredentials(pathFile, NetworkCredentialsLogin, NetworkCredentialsDomain, NetworkCredentialsPassword))
                        {
                            Log.Debug((UseCloud ? ClientId : "") + " succes in login on folder");

                            if (ProcessInfosMULTIFiles(beginDate, endDate, companyCode, GetEmployees(serviceRow), serviceRow["fileName"].ToString()))
                            {
                                // A service task is recorded only when ProcessInfosMULTIFiles
                                // returns true.
                                Logic.DbMethods.AddServiceTask(idCloudService, true);
                            }
                        }
                        else
                        {
                            Log.Debug((UseCloud ? ClientId : "") + " error in login on folder: " + unc.LastError);
                        }
                    }
                }
                else
                {
                    if (ProcessInfosMULTIFiles(beginDate, endDate, companyCode, GetEmployees(serviceRow), serviceRow["fileName"].ToString()))
                    {
                        Logic.DbMethods.AddServiceTask(idCloudService, true);
                    }
                }

                Log.Debug((UseCloud ? ClientId : "") + " Finish export InfosMULTI files " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }
        }

        /// <summary>
        /// Writes one fixed-layout line per movement created between startDate and endDate for the
        /// given employees. Returns false, without creating a file, when the query returns null;
        /// returns false on any exception while writing.
        /// </summary>
        private bool ProcessInfosMULTIFiles(DateTime startDate, DateTime endDate, string companyCode, DataTable dtEmployees, string fileName)
        {
            try
            {
                DateTime date = DateTime.Now;
                
                // Employee ids are collected so movements for all employees come from a single
                // query.
                List<string> lstIdEmployees = new List<string>();                
                foreach (DataRow dr in dtEmployees.Rows)
                {
                    lstIdEmployees.Add(dr["idEmployees"].ToString());
                }

                // Placeholders in the name are replaced with the current time in this order;
                // Replace is case-sensitive, so "MM" is the month and "mm" the minute.
                // "mov_HHmmss.txt" at 14:05:09 becomes "mov_140509.txt".
                fileName = fileName.Replace("yyyy", date.ToString("yyyy")).Replace("MM", date.ToString("MM")).Replace("dd", date.ToString("dd")).Replace("HH", date.ToString("HH")).Replace("mm", date.ToString("mm")).Replace("ss", date.ToString("ss"));

                DataTable moviments = Logic.DbMethods.GetMovimentsFromIntervalByCreatedAt(lstIdEmployees, startDate, endDate);

                if (moviments == null)
                {
                    return false;
                }

                // A name without a backslash is treated as relative and placed in the InfosMULTI
                // folder.
                if (!fileName.Contains("\\"))
                {
                    fileName = InfosMULTIFolderLocation + @"\" + fileName;
                }

                // File.CreateText overwrites an existing file of the same name.
                StreamWriter sw = File.CreateText(fileName);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < moviments.Rows.Count; i++)
                {
                    // Each line is "@", the shifted device character, "0", "B1" or "B2", "1",
                    // yyMMddHHmm, "0", six zeros, a two-character company code and the employee
                    // number: 30 characters for a five-digit number.
                    sb.Append("@");

                    char ra;
                    // Only the first character of the device number is used, shifted up by 16 code
                    // points: '1' (49) becomes 'A' (65) and '0' becomes '@'. An empty device
                    // number throws and the method returns false.
                    ra = moviments.Rows[i]["deviceNumber"].ToString()[0];
                    int iln;
                    iln = Convert.ToInt32(ra);
                    iln = iln + 16;
                    ra = Convert.ToChar(iln);

                    sb.Append(ra);
                    sb.Append("0");

                    // The three listed movement-type ids are written as B1; every other type is
                    // written as B2.
                    if (moviments.Rows[i]["movimentType"].ToString() == "47dbbf47-5a16-4c7b-85eb-f85f88e83cce" || moviments.Rows[i]["movimentType"].ToString() == "e1129b5a-e175-4e50-8a4c-01a4f89d5a53" || moviments.Rows[i]["movimentType"].ToString() == "efbee471-0088-4938-b963-2d3ef7b63a55")
                    {
                        sb.Append("B1");
                    }
                    else
                    {
                        sb.Append("B2");
                    }

                    sb.Append("1");
                    DateTime dataTemp;

                    dataTemp = Convert.ToDateTime(moviments.Rows[i]["date"]);
                    // Year, month, day, hour and minute are written as two digits each; seconds
                    // are not written.
                    sb.Append(String.Format("{0:yy}", dataTemp));
                    sb.Append(String.Format("{0:MM}", dataTemp));
                    sb.Append(String.Format("{0:dd}", dataTemp));
                    sb.Append(String.Format("{0:HH}", dataTemp));
                    sb.Append(String.Format("{0:mm}", dataTemp));
                    sb.Append("0");
                    sb.Append("000000");

                    // The company code is cut to its first two characters or left-padded with
                    // zeros: "7" becomes "07" and "ABC" becomes "AB".
                    string codeTemp = companyCode;
                    if (codeTemp.Length > 2)
                    {
                        codeTemp = codeTemp.Substring(0, 2);
                    }
                    while (codeTemp.Length < 2)
                    {
                        codeTemp = "0" + codeTemp;
                    }
                    sb.Append(codeTemp);

                    int numberEmp = Convert.ToInt32(moviments.Rows[i]["number"]);
                    // The format "#00000" gives at least five digits: 42 becomes "00042", while
                    // 1234567 stays "1234567" and lengthens the line.
                    sb.Append(numberEmp.ToString("#00000"));

                    sw.WriteLine(sb);
                    // The builder is replaced after each line so the next line starts empty.
                    sb = new System.Text.StringBuilder("");
                }

                if (moviments != null)
                {
                    moviments.Dispose();
                }
                if (sw != null)
                {
                    sw.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error processing Out Files", e);
                return false;
            }
        }
        #endregion

        #region Process Alerts
        /// <summary>
        /// Checks each employee of one fixed group against six limits measured up to the end of
        /// yesterday and sends an alert mail for each limit crossed. The try covers the whole loop,
        /// so an exception for one employee stops the checks for all remaining employees.
        /// </summary>
        private void ProcessAlertsSAP()
        {
            try
            {
                Log.Debug((UseCloud ? ClientId : "") + " Start Process alerts SAP " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // All checks are based on yesterday, so a run early in a month or year still looks
                // at the previous day.
                DateTime date = DateTime.Now.AddDays(-1);

                DataTable dtEmployees = Logic.DbMethods.getAllEmployeesDetails("4a4ba34f-3395-4544-843c-db227dd9c1fb", false, false);
                
                for (int i = 0; i < dtEmployees.Rows.Count; i++)
                {
                    string idEmployee = dtEmployees.Rows[i]["idEmployees"].ToString();
                    // Lateness is read from a 30-day window ending with the end value
                    // SharedUtils.GetEndDay returns for yesterday.
                    DateTime startDate = date.AddDays(-30);
                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);

                    DateTime endDate = SharedUtils.GetEndDay(date);

                    DataTable dtWorkResume = Logic.DbMethods.GetWorkResume(startDate, endDate, idEmployee, "", false, false, false, false, false, false);

                    int days = 0;
                    // Counting stops at the first row from the end that is not late; flags ending
                    // in false, true, true, true, true, true give 5 and trigger the alert, while a
                    // single false among the last five rows keeps the count below 5.
                    for (int j = dtWorkResume.Rows.Count - 1; j >= 0; j--) //Começa na última data e vai voltando até que tenha um dia que não tenha atrasos
                    {
                        if (Convert.ToBoolean(dtWorkResume.Rows[j]["late"]))
                            days++;
                        else
                            break;
                    }

                    if (days >= 5)
                        ProcessEmail(idEmployee, "ConsecutiveLates");

                    // The month check runs from the first day of yesterday's month.
                    startDate = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
                    endDate = SharedUtils.GetEndDay(date);

                    DataTable dtAbsences = Logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbb");

                    // More than three absence rows of the fixed reason are needed, so the alert
                    // starts at the fourth.
                    if (dtAbsences != null && dtAbsences.Rows.Count > 3)
                    {
                        ProcessEmail(idEmployee, "MonthFaults");
                    }

                    // The year check runs from 1 January of yesterday's year.
                    startDate = new DateTime(date.Year, 1, 1, 0, 0, 0);
                    endDate = SharedUtils.GetEndDay(date);

                    dtAbsences = Logic.DbMethods.GetEmployeeDatePeriodAbsencesByReason(idEmployee, startDate, endDate, "64696ecc-4ffd-4e76-b646-67b947444cbb");

                    // More than twelve rows are needed, so the yearly alert starts at the
                    // thirteenth.
                    if (dtAbsences != null && dtAbsences.Rows.Count > 12)
                    {
                        ProcessEmail(idEmployee, "YearFaults");
                    }

                    // The daily extra-hours check covers only yesterday.
                    startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                    endDate = SharedUtils.GetEndDay(date);
                    int hoursAlert = 2;
                    DataTable dtExtraHours = sap.getExtraHours(idEmployee, startDate, endDate);
                    
                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {
                        double totalExtraHours = 0;
                        for (int j = 0; j < dtExtraHours.Rows.Count; j++)
                        {
                            totalExtraHours += Convert.ToDouble(dtExtraHours.Rows[j]["quantity"]);
                        }

                        // The limit is exclusive: 1.5 + 1.0 = 2.5 hours alerts, exactly 2 does
                        // not.
                        if (totalExtraHours > hoursAlert)
                            ProcessEmail(idEmployee, "ExtraHoursDay");
                    }

                    startDate = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
                    endDate = SharedUtils.GetEndDay(date);

                    // The monthly extra-hours limit is more than 40 hours since the first of the
                    // month.
                    hoursAlert = 40;

                    dtExtraHours = sap.getExtraHours(idEmployee, startDate, endDate);

                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {
                        double totalExtraHours = 0;
                        for (int j = 0; j < dtExtraHours.Rows.Count; j++)
                        {
                            totalExtraHours += Convert.ToDouble(dtExtraHours.Rows[j]["quantity"]);
                        }

                        if (totalExtraHours > hoursAlert)
                            ProcessEmail(idEmployee, "ExtraHoursMonth");
                    }

                    startDate = new DateTime(date.Year, 1, 1, 0, 0, 0);
                    endDate = SharedUtils.GetEndDay(date);

                    // The yearly extra-hours limit is more than 200 hours since 1 January.
                    hoursAlert = 200;

                    dtExtraHours = sap.getExtraHours(idEmployee, startDate, endDate);

                    if (dtExtraHours != null && dtExtraHours.Rows.Count > 0)
                    {
                        double totalExtraHours = 0;
                        for (int j = 0; j < dtExtraHours.Rows.Count; j++)
                        {
                            totalExtraHours += Convert.ToDouble(dtExtraHours.Rows[j]["quantity"]);
                        }

                        if (totalExtraHours > hoursAlert)
                            ProcessEmail(idEmployee, "ExtraHoursYear");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error processing alerts: ", e);
            }
            finally
            {
                Log.Debug((UseCloud ? ClientId : "") + " Finish Process alerts SAP " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Mails an alert of the given type about one employee to all of that employee's superiors.
        /// Nothing is sent when the employee or its superiors are not found, or when the type is
        /// not one of the six handled below; errors are logged.
        /// </summary>
        private void ProcessEmail(string idEmployee, string type)
        {
            try
            {
                Log.Debug((UseCloud ? ClientId : "") + " Employee with ID: " + idEmployee + ", have an alert. Type of alert: " + type + " ");
                DataTable dtEmployee = Logic.DbMethods.getEmployee(idEmployee, true);
                DataTable dtSuperior = Logic.DbMethods.GetEmployeeSuperior(idEmployee);
                if (dtSuperior != null && dtSuperior.Rows.Count > 0 && dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    string emails = "";
                    for (int i = 0; i < dtSuperior.Rows.Count; i++)
                    {
                        DataTable dt = Logic.DbMethods.getEmployee(dtSuperior.Rows[i]["idEmployeesSuperior"].ToString(), true);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            string email = dt.Rows[0]["companyEmail"].ToString();
                            // The company address is replaced by the personal one when it is empty
                            // or shorter than 6 characters; the result is kept only if it has at
                            // least 6 characters.
                            if (email == "" || email.Length < 6)
                                email = dt.Rows[0]["personalEmail"].ToString();
                            if (email != "" && email.Length >= 6)
                            {
                                emails += email + ";";
                                Log.Debug((UseCloud ? ClientId : "") + " Send mail to: " + email);
                            }
                        }
                    }

                    string name = dtEmployee.Rows[0]["name"].ToString();
                    string rhNumber = dtEmployee.Rows[0]["rhEmployeeNumber"].ToString();
                    string subject = "";
                    string body = "";

                    switch (type)
                    {
                        case "ConsecutiveLates":
                            subject = "Aviso de atrasos";
                            body = "Bom dia, o funcionário " + name + ", com o número " + rhNumber + " teve atrasos em 5 dias consecutivos!";
                            break;
                        case "MonthFaults":
                            subject = "Aviso de faltas mensais";
                            body = "Bom dia, o funcionário " + name + ", com o número " + rhNumber + " teve 3 faltas injustificadas este mês!";
                            break;
                        case "YearFaults":
                            subject = "Aviso de faltas anuais";
                            body = "Bom dia, o funcionário " + name + ", com o número " + rhNumber + " teve 12 faltas injustificadas este ano!";
                            break;
                        case "ExtraHoursDay":
                            subject = "Aviso de horas extra";
                            body = "Bom dia, o funcionário " + name + ", com o número " + rhNumber + " atingiu o limite de horas extra diárias permitidas por lei!";
                            break;
                        case "ExtraHoursMonth":
                            subject = "Aviso de horas extra";
                            body = "Bom dia, o funcionário " + name + ", com o número " + rhNumber + " atingiu o limite de horas extra mensais permitidas por lei!";
                            break;
                        case "ExtraHoursYear":
                            subject = "Aviso de horas extra";
                            body = "Bom dia, o funcionário " + name + ", com o número " + rhNumber + " atingiu o limite de horas extra anuais permitidas por lei!";
                            break;
                        // Any other type ends the method without sending, even though the
                        // superiors' addresses were already read.
                        default:
                            return;
                    }

                    Utils.SendEmail(Logic, subject, body, emails, "");
                }
            }
            catch (Exception e)
            {
                Log.Error((UseCloud ? ClientId : "") + " Error send email: ", e);
            }
        }
        #endregion

        #region Init Alerts variables
        /// <summary>
        /// Creates the three shared alert tables with all columns typed string; calling it again
        /// replaces them with new empty tables.
        /// </summary>
        private void LoadAlertsVariables()
        {
            _dtEmployeesReport = new DataTable();
            _dtEmployeesReport.Columns.Add("idEmployees", typeof(string));
            _dtEmployeesReport.Columns.Add("idSuperior", typeof(string));
            _dtEmployeesReport.Columns.Add("sendToEmployees", typeof(string));
            _dtEmployeesReport.Columns.Add("employeesSubjectTemplate", typeof(string));
            _dtEmployeesReport.Columns.Add("employeesBodyTemplate", typeof(string));
            _dtEmployeesReport.Columns.Add("idEmployeesAlerts", typeof(string));
            _dtEmployeesReport.Columns.Add("sendToSuperior", typeof(string));
            _dtEmployeesReport.Columns.Add("superiorSubjectTemplate", typeof(string));
            _dtEmployeesReport.Columns.Add("superiorBodyTemplate", typeof(string));
            _dtEmployeesReport.Columns.Add("report", typeof(string));
            _dtEmployeesReport.Columns.Add("sendToSpecificEmail", typeof(string));

            _dtAccessReport = new DataTable();
            _dtAccessReport.Columns.Add("idEmployees", typeof(string));
            _dtAccessReport.Columns.Add("sendToEmployees", typeof(string));
            _dtAccessReport.Columns.Add("employeesSubjectTemplate", typeof(string));
            _dtAccessReport.Columns.Add("employeesBodyTemplate", typeof(string));
            _dtAccessReport.Columns.Add("idEmployeesAlerts", typeof(string));
            _dtAccessReport.Columns.Add("sendToSuperior", typeof(string));
            _dtAccessReport.Columns.Add("superiorSubjectTemplate", typeof(string));
            _dtAccessReport.Columns.Add("superiorBodyTemplate", typeof(string));
            _dtAccessReport.Columns.Add("report", typeof(string));
            _dtAccessReport.Columns.Add("sendToSpecificEmail", typeof(string));

            _dtEmployeesMissingSchedule = new DataTable();
            _dtEmployeesMissingSchedule.Columns.Add("idEmployeesAlerts", typeof(string));
            _dtEmployeesMissingSchedule.Columns.Add("subject", typeof(string));
            _dtEmployeesMissingSchedule.Columns.Add("body", typeof(string));
            _dtEmployeesMissingSchedule.Columns.Add("emails", typeof(string));
            // The missing-schedule table starts with one row holding four empty strings, while the
            // other two tables start with no rows.
            _dtEmployeesMissingSchedule.Rows.Add("", "", "", "");
        }
        #endregion
    }
}
