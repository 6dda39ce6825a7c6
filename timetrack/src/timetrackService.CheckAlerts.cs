/*
 * Runs one pass of the service's alert processing. It handles employee alerts due since their last
 * process, then visitor alerts, then each system alert row, which is dispatched on its idAlertType
 * string to one of the branches below. Employee alerts go through ProcessEmployeesAlerts; the
 * shared tables _dtEmployeesReport, _dtAccessReport and _dtEmployeesMissingSchedule are then read
 * to build PDFs, access-report mails and a missing-schedule mail. System alert branches produce
 * output through Logic.DbMethods.AddAlertsEmail, AddAlertsSMS or NeedToSendEmails, and each ends
 * with UpdateAlertsLastProcess. The fields lastTemperatureNotificationCheck,
 * lastImmediateWhenMovementsOutsideSchedule and lastEntryExitDependencies carry query-window
 * starts from one pass to the next.
 */
using DataObj;
using System;
using System.Configuration.Install;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using static time.track.utils.Shared;


namespace time.track
{
    partial class timetrackService
    {
        #region CHECK_ALERTS

		/// <summary>
		/// Everything sits under one outer try. An exception that escapes a branch's own try, for
		/// example from UpdateAlertsLastProcess or a null dtAccessZones, ends the whole pass, so
		/// the remaining alert rows wait for the next call.
		/// </summary>
		private void CheckAlerts()
		{
			try
			{
				// Called at the start of every pass, before any alert table is queried.
				LoadAlertsVariables();

                //Alertas de colaboradores
                DateTime dtNow = DateTime.Now;
				// dtNow is read once and shared by the employee and visitor alert queries, so both
				// select against the same instant.
				DataTable dt = Logic.DbMethods.getEmployeesAlertsByLastProcess(dtNow);
				if (dt != null && dt.Rows.Count > 0)
				{
                    // The debug line is written only when at least one employee alert row is due.
                    Log.Debug((UseCloud ? ClientId : "") + " Process alerts");
					// ProcessEmployeesAlerts runs before the three shared tables are inspected, so
					// their contents reflect this pass's employee alerts.
					ProcessEmployeesAlerts(dt);

					if (_dtEmployeesReport.Rows.Count > 0)
					{
                        Log.Debug((UseCloud ? ClientId : "") + " dtEmployeesReport have data");
						// PDFs are produced only when the employee report table has rows.
						ProcessPDFs();
					}

					//Gera email para relatios de acessos aos quais alguem se deve responder
					if (_dtAccessReport.Rows.Count > 0)
					{
						// Access-report mails are built only when _dtAccessReport has rows.
						ProcessAccessReport();
					}

					// _dtEmployeesMissingSchedule must hold at least one row here, because Rows[0]
					// is read without a count check. An empty idEmployeesAlerts in that row means
					// no missing-schedule mail is added.
					if(_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString() != "")
                    {
						// The mail uses the emails, subject and body stored in that first row as
						// they are, with no template replacement at this point.
						Logic.DbMethods.AddAlertsEmail(_dtEmployeesMissingSchedule.Rows[0]["idEmployeesAlerts"].ToString(), _dtEmployeesMissingSchedule.Rows[0]["emails"].ToString()
							, _dtEmployeesMissingSchedule.Rows[0]["subject"].ToString(), _dtEmployeesMissingSchedule.Rows[0]["body"].ToString(), "", false, false, false);
					}
				}

                //Alertas de visitantes
                dt = Logic.DbMethods.getVisitorsAlertsByLastProcess(dtNow);
                // A null visitor table is handled like an empty one, and nothing is processed.
                if (dt != null && dt.Rows.Count > 0)
                {
                    ProcessAlertsVisitors(dt);
                }

                //Alertas gerais do sistema
                DataTable dtAlerts = Logic.DbMethods.getAlertsByLastProcess(DateTime.Now, true);
                // This query takes a fresh DateTime.Now rather than dtNow, so it can see a later
                // instant than the two queries above.
                if (dtAlerts != null && dtAlerts.Rows.Count > 0)
                {
                    // Alert rows are handled one at a time in table order, and each runs only the
                    // branch whose fixed id equals its idAlertType. Rows with an id that matches
                    // no branch are neither processed nor have their last process updated.
                    for (int i = 0; i < dtAlerts.Rows.Count; i++)
                    {
                        // Taken per alert row; this value is what UpdateAlertsLastProcess stores.
                        // Several branches also use it as the current time when placing schedule
                        // windows, so every time computed within a branch shares one instant.
                        DateTime dtUpdateLastProcess = DateTime.Now;

                        string idAlertType = dtAlerts.Rows[i]["idAlertType"].ToString();
                        // The flag is read once per alert and passed to NeedFingerPrintToSendAlert
                        // in the employee-based branches. When it is set, employees without any
                        // fingerprint record are skipped.
                        bool onlySendIfEmployeeHasFingerPrint = logic.Utils.GetBoolFromString(dtAlerts.Rows[i]["onlySendIfEmployeeHasFingerPrint"].ToString(), false);

                        #region CUSTOMER_VISIT

                        //Customer visit
                        if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f10")
                        {
                            try
                            {
                                DateTime lastProcess = Convert.ToDateTime(dtAlerts.Rows[i]["lastProcess"]);
                                // GetVisitorsToNotify takes no time bound. Which visitors come
                                // back is decided by the query itself together with the per-row
                                // UpdateVisitorsNotification call below.
                                DataTable dtVisitorsToNotify = Logic.DbMethods.GetVisitorsToNotify();
                                // Re-read after the visitor fetch, so the last process stored for
                                // this alert is the moment just after the query.
                                dtUpdateLastProcess = DateTime.Now;
                                if ( dtVisitorsToNotify != null && dtVisitorsToNotify.Rows.Count > 0)
                                {
                                    for (int firstI = 0; firstI < dtVisitorsToNotify.Rows.Count; firstI++)
                                    {
                                        // The recipient is the row's companyEmail, decrypted. When
                                        // that decrypts to an empty string, personalEmail is tried
                                        // next.
                                        string superiorEmails = Data.CryptorEngine.Decrypt(dtVisitorsToNotify.Rows[firstI]["companyEmail"].ToString());
                                        if(superiorEmails == "")
                                        {
                                            superiorEmails = Data.CryptorEngine.Decrypt(dtVisitorsToNotify.Rows[firstI]["personalEmail"].ToString());
                                        }

                                        // If both decrypted addresses are empty, this visitor gets
                                        // neither email nor SMS, yet it is still marked further
                                        // down.
                                        if (superiorEmails != "")
                                        {
                                            // No employee table is passed here. The visitor row
                                            // fills the data-row slot, and the portal URL is
                                            // always supplied.
                                            string superiorSubject = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now
                                                , "", "", "", "", "", dtVisitorsToNotify.Rows[firstI], "", "", "", "", TimetrackPortalURL, "", "");

                                            string superiorBody = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now
                                                , "", "", "", "", "", dtVisitorsToNotify.Rows[firstI], "", "", "", "", TimetrackPortalURL, "", "");

                                            // An email is added only when both subject and body
                                            // come out non-empty. An empty template therefore
                                            // silences the email but not the SMS, which only needs
                                            // a body.
                                            if (superiorSubject != "" && superiorBody != "")
                                            {
                                                Logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), superiorEmails, superiorSubject, superiorBody, "", false, false, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                            }

                                            if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && superiorBody != "")
                                            {
                                                // The alert's fixed phone list is split on ';' and
                                                // empty entries are skipped. For example, 'a;b;'
                                                // gives two messages, each with the body text.
                                                string[] phones = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                                foreach (string phone in phones)
                                                {
                                                    if (phone != "")
                                                    {
                                                        Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), phone, superiorBody, false);
                                                    }
                                                }
                                            }
                                        }

                                        // Each returned row is marked with its
                                        // idVisitorsNotification once handled, whether or not a
                                        // recipient was found.
                                        Logic.DbMethods.UpdateVisitorsNotification(dtVisitorsToNotify.Rows[firstI]["idVisitorsNotification"].ToString());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Branch errors are logged with an empty message plus the
                                // exception, and processing goes on to the last-process update
                                // below.
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }

                            // Outside the try, so the alert's last process advances even when the
                            // branch threw. The same holds for every branch below.
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                            
                        }

                        #endregion

                        #region EMPLOYEE_ON_VISITOR_TIMETRACK

                        //EMPLOYEE Visitor timetrack alert of restriction
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f11")
                        {
                            try
                            {
                                // The alert's stored lastProcess opens the window, so each pass
                                // reports denied movements between the previous run and now.
                                DateTime lastProcess = Convert.ToDateTime(dtAlerts.Rows[i]["lastProcess"]);
                                // The first query covers denied employee movements; the second
                                // block below repeats the pattern for denied visitor movements.
                                DataTable dtEmployeeTimetrack = Logic.DbMethods.GetMovimentsDenied(lastProcess, DateTime.Now);
                                if (dtEmployeeTimetrack != null && dtEmployeeTimetrack.Rows.Count > 0)
                                {
                                    for (int firstI = 0; firstI < dtEmployeeTimetrack.Rows.Count; firstI++)
                                    {
                                        // Nothing is built for a movement unless the alert has a
                                        // specific email or SMS target. Superior addresses play no
                                        // part in this branch.
                                        if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "")
                                        {
                                            // An employee id that returns no row is skipped
                                            // silently.
                                            DataTable dtEmployee = Logic.DbMethods.getEmployee(dtEmployeeTimetrack.Rows[firstI]["idEmployee"].ToString(), true);
                                            if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                            {
                                                var deviceName = dtEmployeeTimetrack.Rows[firstI]["deviceName"].ToString();
                                                // doorID stays -1 when the column is null or not
                                                // numeric, because the conversion error is
                                                // swallowed. Only positive ids look up a door name.
                                                var doorID = -1;
                                                try
                                                {
                                                    doorID = Convert.ToInt32(dtEmployeeTimetrack.Rows[firstI]["doorID"]);
                                                }
                                                catch { }
                                                if (doorID > 0)
                                                {
                                                    // The door name is looked up by the movement's
                                                    // device together with the door number.
                                                    var dtDoorName = Logic.DbMethods.GetInbioDoorName(dtEmployeeTimetrack.Rows[firstI]["device"].ToString(), doorID);
                                                    if(dtDoorName != null && dtDoorName.Rows.Count > 0)
                                                    {
                                                        // For example, device 'Gate' with a door named
                                                        // 'North' gives 'Gate - North', which fills the
                                                        // device slot of the templates.
                                                        deviceName += " - " + dtDoorName.Rows[0]["doorName"].ToString();
                                                    }
                                                }
                                                
                                                string superiorSubject = logic.Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now
                                                    , "", "", "", "", "", null, "", "", deviceName, "", TimetrackPortalURL, "", "");

                                                string superiorBody = logic.Utils.replaceStringTemplates(dtEmployee, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now
                                                    , "", "", "", "", "", null, "", "", deviceName, "", TimetrackPortalURL, "", "");

                                                // The email needs a specific address plus non-empty
                                                // subject and body; the SMS below needs only a phone
                                                // list and a body.
                                                if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && superiorSubject != "" && superiorBody != "")
                                                {
                                                    // Commas in sendToSpecificEmail become ';', so
                                                    // either separator works in the configured list.
                                                    Logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), superiorSubject, superiorBody, "", false, false, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                                }

                                                if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && superiorBody != "")
                                                {
                                                    string[] phones = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                                    foreach (string phone in phones)
                                                    {
                                                        if (phone != "")
                                                        {
                                                            Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), phone, superiorBody, false);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // The same lastProcess window is queried for denied visitor
                                // movements. Note that lastProcess was read before the first
                                // query, so both blocks cover the same span.
                                dtEmployeeTimetrack = Logic.DbMethods.GetMovimentsVisitorsDenied(lastProcess, DateTime.Now);
                                if (dtEmployeeTimetrack != null && dtEmployeeTimetrack.Rows.Count > 0)
                                {
                                    for (int firstI = 0; firstI < dtEmployeeTimetrack.Rows.Count; firstI++)
                                    {
                                        if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSms"].ToString() != "")
                                        {
                                            // The visitor row fills the data-row slot of the
                                            // templates, and no employee table is passed.
                                            DataTable dtEmployee = Logic.DbMethods.getVisitor(dtEmployeeTimetrack.Rows[firstI]["idVisitors"].ToString());
                                            if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                                            {
                                                string superiorSubject = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now
                                                    , "", "", "", "", "", dtEmployee.Rows[0], "", "", "", "", TimetrackPortalURL, "", "");

                                                string superiorBody = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now
                                                    , "", "", "", "", "", dtEmployee.Rows[0], "", "", "", "", TimetrackPortalURL, "", "");

                                                if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && superiorSubject != "" && superiorBody != "")
                                                {
                                                    Logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), superiorSubject, superiorBody, "", false, false, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                                }

                                                if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && superiorBody != "")
                                                {
                                                    string[] phones = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                                    foreach (string phone in phones)
                                                    {
                                                        if (phone != "")
                                                        {
                                                            Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), phone, superiorBody, false);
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
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }

                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region DEVICE_NOT_SYNC

                        //Device not sync
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f13")
                        {
                            try
                            {
                                // Defaults: 30 minutes without contact counts as offline, every
                                // device is watched, and repeat mails are at least 30 minutes
                                // apart.
                                int minutesOff = 30;
                                string idDevices = "";
                                int minutesBetweenEmails = 30;
                                // properties has the form
                                // 'minutesOff|idDevices|minutesBetweenEmails', for example
                                // '45|idA,idB|60'. Parsing stops at the first bad value and the
                                // rest keep their defaults. An empty string splits into one empty
                                // piece, which fails the first conversion, so all three defaults
                                // stay.
                                string[] properties = dtAlerts.Rows[i]["properties"].ToString().Split('|');
                                try
                                {
                                    if (properties.Length >= 1) minutesOff = Convert.ToInt32(properties[0]);
                                    if (properties.Length >= 2) idDevices = properties[1];
                                    if (properties.Length >= 3) minutesBetweenEmails = Convert.ToInt32(properties[2]);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error((UseCloud ? ClientId : "") + " ", ex);
                                }

                                // Every device is read on each pass, and the filter below decides
                                // which ones are checked.
                                var dtDevices = Logic.DbMethods.getAllDevices();
                                if (dtDevices != null && dtDevices.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtDevices.Rows)
                                    {
                                        string lastCommunication = dr["lastCommunication"].ToString();
                                        // idDevices is tested by substring, so any list format
                                        // containing the device id selects it. One fixed device id
                                        // is always excluded, as are disabled devices and any with
                                        // an empty lastCommunication.
                                        if ((idDevices == "" || idDevices.Contains(dr["idDevices"].ToString())) && dr["idDevices"].ToString() != "1b427d1e-48e0-43b4-b960-30020af78eaa" && Convert.ToBoolean(dr["enable"]) && lastCommunication != "")
                                        {
                                            DateTime actualDateTime = DateTime.Now;
                                            DateTime lastCommunicationDateTime = Convert.ToDateTime(lastCommunication);
                                            // For example, a lastCommunication of 10:00 with
                                            // minutesOff 30 counts as offline only from just after
                                            // 10:30.
                                            if (actualDateTime > lastCommunicationDateTime.AddMinutes(minutesOff))
                                            {
                                                string lastEmailSend = dr["lastEmailSend"].ToString();
                                                // A device with no recorded lastEmailSend is treated
                                                // as last mailed a year ago, so its first offline
                                                // alert is not held back unless minutesBetweenEmails
                                                // exceeds a year. An unreadable value keeps this
                                                // default and is logged.
                                                DateTime lastEmailSendDateTime = DateTime.Now.AddYears(-1);
                                                try
                                                {
                                                    if (lastEmailSend != "")
                                                    {
                                                        lastEmailSendDateTime = Convert.ToDateTime(lastEmailSend);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Error((UseCloud ? ClientId : "") + " ", ex);
                                                }

                                                // For example, with a 60-minute spacing and a last
                                                // mail at 11:00, the next alert for the device is
                                                // possible only after 12:00.
                                                if (DateTime.Now > lastEmailSendDateTime.AddMinutes(minutesBetweenEmails))
                                                {
                                                    // The device's lastEmailSend is stamped before the
                                                    // message is built. The throttle therefore restarts
                                                    // even when the alert has no specific recipient and
                                                    // nothing is added.
                                                    Logic.DbMethods.UpdateLastEmailSend(dr["idDevices"].ToString());
                                                    if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "")
                                                    {

                                                        // The device's name fills the device slot of the
                                                        // templates.
                                                        string superiorSubject = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now
                                                            , "", "", "", "", "", null, "", "", dr["name"].ToString(), "", TimetrackPortalURL, "", "");

                                                        string superiorBody = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now
                                                            , "", "", "", "", "", null, "", "", dr["name"].ToString(), "", TimetrackPortalURL, "", "");

                                                        if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && superiorSubject != "" && superiorBody != "")
                                                        {
                                                            Logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), superiorSubject, superiorBody, "", false, true, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                                        }

                                                        if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && superiorBody != "")
                                                        {
                                                            string[] phones = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                                            foreach (string phone in phones)
                                                            {
                                                                if (phone != "")
                                                                {
                                                                    Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), phone, superiorBody, false);
                                                                }
                                                            }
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
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region LATE_OUT

                        //Late out
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f12")
                        {
                            try
                            {
                                // Only employees linked to this alert are considered.
                                // calcStatistics runs once per alert, and only when such employees
                                // exist.
                                DataTable dtEmployees = Logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                if (dtEmployees != null && dtEmployees.Rows.Count > 0)
                                {
                                    Logic.Core.calcStatistics();
                                    foreach (DataRow dr in dtEmployees.Rows)
                                    {
                                        // A true result from the fingerprint check means the
                                        // employee is skipped.
                                        if (NeedFingerPrintToSendAlert(onlySendIfEmployeeHasFingerPrint, dr["idEmployees"].ToString()))
                                            continue;
                                        // An employee is reported when its id is among
                                        // Core.EmployeesLATEOUT as filled by the calcStatistics
                                        // call above.
                                        if (Logic.Core.EmployeesLATEOUT.Contains(dr["idEmployees"].ToString()))
                                            NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, true, "", true, "", "");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region TEMPERAURE_ALERT

                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f16")
                        {
                            try
                            {
                                // Records are read from lastTemperatureNotificationCheck, a field
                                // kept across passes, up to now.
                                DataTable dtTemperatureRecord = Logic.DbMethods.GetTemperatureRecord(1, lastTemperatureNotificationCheck, DateTime.Now);
                                if (dtTemperatureRecord != null && dtTemperatureRecord.Rows.Count > 0)
                                {
                                    Log.Debug((UseCloud ? ClientId : "") + " Have temperature records to notify");
                                    for (int firstI = 0; firstI < dtTemperatureRecord.Rows.Count; firstI++)
                                    {
                                        // Each record with any specific target produces one email
                                        // and SMS set, so several records in one pass give several
                                        // messages.
                                        if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "")
                                        {
                                            // The record's device column fills the device slot of
                                            // the templates.
                                            string superiorSubject = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now
                                                , "", "", "", "", "", null, "", "", dtTemperatureRecord.Rows[firstI]["device"].ToString(), "", TimetrackPortalURL, "", "");

                                            string superiorBody = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now
                                                , "", "", "", "", "", null, "", "", dtTemperatureRecord.Rows[firstI]["device"].ToString(), "", TimetrackPortalURL, "", "");

                                            if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && superiorSubject != "" && superiorBody != "")
                                            {
                                                Log.Debug(string.Format("{0} Send email to {1}, body {2} ", UseCloud ? ClientId : "", dtAlerts.Rows[i]["sendToSpecificEmail"], superiorBody));
                                                Logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), superiorSubject, superiorBody, "", false, true, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                            }

                                            if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && superiorBody != "")
                                            {
                                                string[] phones = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                                foreach (string phone in phones)
                                                {
                                                    if (phone != "")
                                                    {
                                                        Log.Debug((UseCloud ? ClientId : "") + " Send SMS to " + phone + ", body " + superiorBody + " ");
                                                        Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), phone, superiorBody, false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Inside the try, so the window start moves forward only when the
                                // branch completes. After an exception the next pass queries from
                                // the same start again.
                                lastTemperatureNotificationCheck = DateTime.Now;
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region SCHEDULE_OUTSIDE_MOVIMENT

                        //Schedule outside moviment
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f18")
                        {
                            try
                            {
                                DataTable dtEmployees = Logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                if (dtEmployees != null && dtEmployees.Rows.Count > 0)
                                {
                                    // Ids are built into a quoted, comma-separated list such as
                                    // 'a', 'b' for the movement query. Employees skipped by the
                                    // fingerprint rule are left out.
                                    string employeesToSearch = "";
                                    foreach (DataRow dr in dtEmployees.Rows)
                                    {
                                        if (NeedFingerPrintToSendAlert(onlySendIfEmployeeHasFingerPrint, dr["idEmployees"].ToString()))
                                            continue;

                                        employeesToSearch += employeesToSearch == "" ? string.Format("'{0}'", dr["idEmployees"].ToString()) : string.Format(", '{0}'", dr["idEmployees"].ToString());
                                    }

                                    // When every employee is skipped the list stays empty and no
                                    // movement query is made.
                                    if (employeesToSearch != "")
                                    {
                                        // Movements are read from
                                        // lastImmediateWhenMovementsOutsideSchedule to this
                                        // alert's dtUpdateLastProcess, so consecutive passes cover
                                        // adjacent windows.
                                        DataTable dtMoviments = Logic.DbMethods.GetEmployeesMovimentsWithoutWorkCodeFrominterval(employeesToSearch, lastImmediateWhenMovementsOutsideSchedule, dtUpdateLastProcess, false);
                                        if (dtMoviments != null && dtMoviments.Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in dtMoviments.Rows)
                                            {
                                                DateTime movimentDateTime = Convert.ToDateTime(dr["date"]);

                                                // Each movement is matched back to its
                                                // employee-alert row, which is the row handed to
                                                // NeedToSendEmails.
                                                DataRow[] drEmployees = dtEmployees.Select(string.Format("idEmployees = '{0}' ", dr["idEmployees"].ToString()));

                                                if (drEmployees.Length > 0)
                                                {
                                                    DataTable dtSchedules;
                                                    bool isHoliday = false, isHolidayWorkingDay, proccessTimeWithoutSchedule;
                                                    string holidayName = null;

                                                    // If VerifyHolidays returns true or
                                                    // HasEmployeeSchedule returns false, the else branch
                                                    // below reports the movement. When both checks pass,
                                                    // an exempt schedule (isento) reports nothing.
                                                    if (!Logic.Core.VerifyHolidays(dtUpdateLastProcess, dr["idEmployees"].ToString(), out isHoliday, out holidayName) && Logic.Core.HasEmployeeSchedule(dr["idEmployees"].ToString(), dtUpdateLastProcess, out dtSchedules, out isHolidayWorkingDay, out proccessTimeWithoutSchedule))
                                                    {
                                                        if (!Convert.ToBoolean(dtSchedules.Rows[0]["isento"]))
                                                        {
                                                            // Schedule hours are anchored to the date of
                                                            // dtUpdateLastProcess, not to the movement's date.
                                                            // The tolerance columns are times of day used as
                                                            // durations. For example, entryHour 09:00 with
                                                            // startEntryHour 00:30 and stopEntryHour 00:15 gives
                                                            // an entry window of 08:30 to 09:15.
                                                            DateTime entryHour = Convert.ToDateTime(dtSchedules.Rows[0]["entryHour"]);
                                                            entryHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);

                                                            DateTime startEntryHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["startEntryHour"]);
                                                            DateTime startEntryHour = entryHour.AddHours(-startEntryHourAux.Hour).AddMinutes(-startEntryHourAux.Minute).AddSeconds(-startEntryHourAux.Second);

                                                            DateTime stopEntryHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["stopEntryHour"]);
                                                            DateTime stopEntryHour = entryHour.AddHours(stopEntryHourAux.Hour).AddMinutes(stopEntryHourAux.Minute).AddSeconds(stopEntryHourAux.Second);

                                                            DateTime exitHour = Convert.ToDateTime(dtSchedules.Rows[0]["exitHour"]);
                                                            // The exit window is built the same way around
                                                            // exitHour, e.g. 18:00 with 00:30 on both sides
                                                            // gives 17:30 to 18:30.
                                                            exitHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);

                                                            DateTime startExitHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["startExitHour"]);
                                                            DateTime startExitHour = exitHour.AddHours(-startExitHourAux.Hour).AddMinutes(-startExitHourAux.Minute).AddSeconds(-startExitHourAux.Second);

                                                            DateTime stopExitHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["stopExitHour"]);
                                                            DateTime stopExitHour = exitHour.AddHours(stopExitHourAux.Hour).AddMinutes(stopExitHourAux.Minute).AddSeconds(stopExitHourAux.Second);

                                                            // By movement time: before startEntryHour it is
                                                            // reported; inside the entry window nothing happens;
                                                            // between stopEntryHour and startExitHour it is
                                                            // reported unless it is within a break window;
                                                            // inside the exit window nothing happens; after
                                                            // stopExitHour it is reported. With the example
                                                            // windows, 08:10 and 18:40 are reported, while 17:45
                                                            // is not.
                                                            if (movimentDateTime < startEntryHour)
                                                            {
                                                                NeedToSendEmails(drEmployees[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                            }
                                                            else if (movimentDateTime > stopEntryHour && movimentDateTime < startExitHour)
                                                            {
                                                                // With no breaks defined, every movement in the gap
                                                                // between the entry and exit windows is reported.
                                                                DataTable dtBreaks = Logic.DbMethods.getSchedulesBreaks(dtSchedules.Rows[0]["idSchedules"].ToString());
                                                                if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                                                {
                                                                    bool isOutside = true;
                                                                    foreach (DataRow drBreak in dtBreaks.Rows)
                                                                    {
                                                                        DateTime breakExitHour = Convert.ToDateTime(drBreak["exitHour"]);
                                                                        breakExitHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, breakExitHour.Hour, breakExitHour.Minute, breakExitHour.Second);

                                                                        DateTime breakEntryHour = Convert.ToDateTime(drBreak["entryHour"]);
                                                                        breakEntryHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, breakEntryHour.Hour, breakEntryHour.Minute, breakEntryHour.Second);

                                                                        DateTime breakStartExitHourAux = Convert.ToDateTime(drBreak["startExitHour"]);
                                                                        DateTime breakStartExitHour = breakExitHour.AddHours(-breakStartExitHourAux.Hour).AddMinutes(-breakStartExitHourAux.Minute).AddSeconds(-breakStartExitHourAux.Second);

                                                                        DateTime breakStopExitHourAux = Convert.ToDateTime(drBreak["stopExitHour"]);
                                                                        DateTime breakStopExitHour = breakExitHour.AddHours(breakStopExitHourAux.Hour).AddMinutes(breakStopExitHourAux.Minute).AddSeconds(breakStopExitHourAux.Second);

                                                                        DateTime breakStartEntryHourAux = Convert.ToDateTime(drBreak["startEntryHour"]);
                                                                        DateTime breakStartEntryHour = breakEntryHour.AddHours(-breakStartEntryHourAux.Hour).AddMinutes(-breakStartEntryHourAux.Minute).AddSeconds(-breakStartEntryHourAux.Second);

                                                                        DateTime breakStopEntryHourAux = Convert.ToDateTime(drBreak["stopEntryHour"]);
                                                                        DateTime breakStopEntryHour = breakEntryHour.AddHours(breakStopEntryHourAux.Hour).AddMinutes(breakStopEntryHourAux.Minute).AddSeconds(breakStopEntryHourAux.Second);

                                                                        // A movement within either tolerance window of any
                                                                        // break, with both bounds inclusive, is not outside.
                                                                        // One match ends the search. For example, a break
                                                                        // exitHour of 13:00 with 00:10 on each side accepts
                                                                        // 12:50 to 13:10.
                                                                        if (movimentDateTime >= breakStartExitHour && movimentDateTime <= breakStopExitHour)
                                                                        {
                                                                            isOutside = false;
                                                                            break;
                                                                        }

                                                                        if (movimentDateTime >= breakStartEntryHour && movimentDateTime <= breakStopEntryHour)
                                                                        {
                                                                            isOutside = false;
                                                                            break;
                                                                        }
                                                                    }

                                                                    if (isOutside)
                                                                    {
                                                                        NeedToSendEmails(drEmployees[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    NeedToSendEmails(drEmployees[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                                }
                                                            }
                                                            else if (movimentDateTime > stopExitHour)
                                                            {
                                                                NeedToSendEmails(drEmployees[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        NeedToSendEmails(drEmployees[0], DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }
                            // Set after the catch, so the window start advances even when this
                            // branch failed. Movements of a failed window are not read again by
                            // this branch.
                            lastImmediateWhenMovementsOutsideSchedule = dtUpdateLastProcess;
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region SCHEDULE_OUTSIDE_MOVIMENTS

                        //Schedule outside moviments
                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f19")
                        {
                            try
                            {
                                DataTable dtEmployees = Logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                if (dtEmployees != null && dtEmployees.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtEmployees.Rows)
                                    {
                                        if (NeedFingerPrintToSendAlert(onlySendIfEmployeeHasFingerPrint, dr["idEmployees"].ToString()))
                                            continue;

                                        DataTable dtSchedules;
                                        bool isHolidayWorkingDay = false, proccessTimeWithoutSchedule;
                                        string holidayName = null;
                                        // Holidays and days without a schedule are skipped here,
                                        // unlike the branch above, which reports them.
                                        if (!Logic.Core.VerifyHolidays(dtUpdateLastProcess, dr["idEmployees"].ToString(), out isHolidayWorkingDay, out holidayName) && Logic.Core.HasEmployeeSchedule(dr["idEmployees"].ToString(), dtUpdateLastProcess, out dtSchedules, out isHolidayWorkingDay, out proccessTimeWithoutSchedule))
                                        {
                                            // An exempt schedule (isento) is never checked for
                                            // missing movements.
                                            if (!Convert.ToBoolean(dtSchedules.Rows[0]["isento"]))
                                            {
                                                DateTime entryHour = Convert.ToDateTime(dtSchedules.Rows[0]["entryHour"]);
                                                entryHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);

                                                DateTime startEntryHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["startEntryHour"]);
                                                DateTime startEntryHour = entryHour.AddHours(-startEntryHourAux.Hour).AddMinutes(-startEntryHourAux.Minute).AddSeconds(-startEntryHourAux.Second);

                                                DateTime stopEntryHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["stopEntryHour"]);
                                                DateTime stopEntryHour = entryHour.AddHours(stopEntryHourAux.Hour).AddMinutes(stopEntryHourAux.Minute).AddSeconds(stopEntryHourAux.Second);

                                                DateTime exitHour = Convert.ToDateTime(dtSchedules.Rows[0]["exitHour"]);
                                                exitHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);

                                                DateTime startExitHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["startExitHour"]);
                                                DateTime startExitHour = exitHour.AddHours(-startExitHourAux.Hour).AddMinutes(-startExitHourAux.Minute).AddSeconds(-startExitHourAux.Second);

                                                DateTime stopExitHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["stopExitHour"]);
                                                DateTime stopExitHour = exitHour.AddHours(stopExitHourAux.Hour).AddMinutes(stopExitHourAux.Minute).AddSeconds(stopExitHourAux.Second);

                                                // Each check fires only while dtUpdateLastProcess
                                                // lies in the minute after a window end. For
                                                // example, stopEntryHour 09:15 makes a pass at
                                                // 09:15:20 look for any movement between
                                                // startEntryHour and 09:15, and report the employee
                                                // when there is none. A pass at 09:16:05 does
                                                // nothing for that window.
                                                if (dtUpdateLastProcess > stopEntryHour && dtUpdateLastProcess < stopEntryHour.AddMinutes(1))
                                                {
                                                    DataTable dtLastMovimentBeforeStopEntryTimeToleranceIsOnly1 = Logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(dr["idEmployees"].ToString(), startEntryHour, stopEntryHour, false);
                                                    // A null result reports nothing; only an empty table
                                                    // counts as a missing movement.
                                                    if(dtLastMovimentBeforeStopEntryTimeToleranceIsOnly1 != null && dtLastMovimentBeforeStopEntryTimeToleranceIsOnly1.Rows.Count == 0)
                                                    {
                                                        NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                    }
                                                }
                                                else if (dtUpdateLastProcess > stopExitHour && dtUpdateLastProcess < stopExitHour.AddMinutes(1))
                                                {
                                                    DataTable dtLastMovimentAfterStopExitTimeToleranceIsOnly1 = Logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(dr["idEmployees"].ToString(), startExitHour, stopExitHour, false);
                                                    if(dtLastMovimentAfterStopExitTimeToleranceIsOnly1 != null && dtLastMovimentAfterStopExitTimeToleranceIsOnly1.Rows.Count == 0)
                                                    {
                                                        NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                    }
                                                }
                                                else if (dtUpdateLastProcess > stopEntryHour && dtUpdateLastProcess < startExitHour)
                                                {
                                                    // Between the entry and exit windows, each break is
                                                    // checked the same way, once in the minute after its
                                                    // exit window and once in the minute after its entry
                                                    // window. Each missing movement reports the
                                                    // employee.
                                                    DataTable dtBreaks = Logic.DbMethods.getSchedulesBreaks(dtSchedules.Rows[0]["idSchedules"].ToString());
                                                    if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                                    {
                                                        foreach (DataRow drBreak in dtBreaks.Rows)
                                                        {
                                                            DateTime breakExitHour = Convert.ToDateTime(drBreak["exitHour"]);
                                                            breakExitHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, breakExitHour.Hour, breakExitHour.Minute, breakExitHour.Second);

                                                            DateTime breakEntryHour = Convert.ToDateTime(drBreak["entryHour"]);
                                                            breakEntryHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, breakEntryHour.Hour, breakEntryHour.Minute, breakEntryHour.Second);

                                                            DateTime breakStartExitHourAux = Convert.ToDateTime(drBreak["startExitHour"]);
                                                            DateTime breakStartExitHour = breakExitHour.AddHours(-breakStartExitHourAux.Hour).AddMinutes(-breakStartExitHourAux.Minute).AddSeconds(-breakStartExitHourAux.Second);

                                                            DateTime breakStopExitHourAux = Convert.ToDateTime(drBreak["stopExitHour"]);
                                                            DateTime breakStopExitHour = breakExitHour.AddHours(breakStopExitHourAux.Hour).AddMinutes(breakStopExitHourAux.Minute).AddSeconds(breakStopExitHourAux.Second);

                                                            DateTime breakStartEntryHourAux = Convert.ToDateTime(drBreak["startEntryHour"]);
                                                            DateTime breakStartEntryHour = breakEntryHour.AddHours(-breakStartEntryHourAux.Hour).AddMinutes(-breakStartEntryHourAux.Minute).AddSeconds(-breakStartEntryHourAux.Second);

                                                            DateTime breakStopEntryHourAux = Convert.ToDateTime(drBreak["stopEntryHour"]);
                                                            DateTime breakStopEntryHour = breakEntryHour.AddHours(breakStopEntryHourAux.Hour).AddMinutes(breakStopEntryHourAux.Minute).AddSeconds(breakStopEntryHourAux.Second);

                                                            // For example, a break exitHour of 13:00 with 00:10
                                                            // tolerances is checked by a pass between 13:10 and
                                                            // 13:11 for a movement from 12:50 to 13:10.
                                                            if (dtUpdateLastProcess > breakStopExitHour && dtUpdateLastProcess < breakStopExitHour.AddMinutes(1))
                                                            {
                                                                DataTable dtLastMovimentBeforeBreakStopExitTimeToleranceIsOnly1 = Logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(dr["idEmployees"].ToString(), breakStartExitHour, breakStopExitHour, false);
                                                                if(dtLastMovimentBeforeBreakStopExitTimeToleranceIsOnly1 != null && dtLastMovimentBeforeBreakStopExitTimeToleranceIsOnly1.Rows.Count == 0)
                                                                {
                                                                    NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                                }
                                                            }
                                                            else if (dtUpdateLastProcess > breakStopEntryHour && dtUpdateLastProcess < breakStopEntryHour.AddMinutes(1))
                                                            {
                                                                DataTable dtLastMovimentAfterBreakStopEntryTimeToleranceIsOnly1 = Logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(dr["idEmployees"].ToString(), breakStartEntryHour, breakStopEntryHour, false);
                                                                if (dtLastMovimentAfterBreakStopEntryTimeToleranceIsOnly1 != null && dtLastMovimentAfterBreakStopEntryTimeToleranceIsOnly1.Rows.Count == 0)
                                                                {
                                                                    NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                                }
                                                            }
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
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }

                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region BELLOW_LACKS_ALERT

                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f24")
                        {
                            try
                            {
                                DataTable dtEmployees = Logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                if (dtEmployees != null && dtEmployees.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtEmployees.Rows)
                                    {
                                        if (NeedFingerPrintToSendAlert(onlySendIfEmployeeHasFingerPrint, dr["idEmployees"].ToString()))
                                            continue;

                                        DataTable dtSchedules;
                                        bool isHoliday = false, isHolidayWorkingDay, proccessTimeWithoutSchedule;
                                        string holidayName = null;
                                        int exemption = 0;
                                        string idEmployee = dr["idEmployees"].ToString();
                                        // The employee is skipped on a holiday, without a schedule
                                        // for the day, or while on vacation.
                                        if (!Logic.Core.VerifyHolidays(dtUpdateLastProcess, idEmployee, out isHoliday, out holidayName) && Logic.Core.HasEmployeeSchedule(dr["idEmployees"].ToString(), dtUpdateLastProcess, out dtSchedules, out isHolidayWorkingDay, out proccessTimeWithoutSchedule) && !Logic.Core.IsEmployeeOnVacations(idEmployee, dtUpdateLastProcess, out exemption))
                                        {
                                            if (!Convert.ToBoolean(dtSchedules.Rows[0]["isento"]))
                                            {
                                                // startOfDay and endOfDay bound the whole schedule
                                                // day and are used both for the movement query and
                                                // for the absence query.
                                                DateTime startOfDay = Convert.ToDateTime(dtSchedules.Rows[0]["startOfDay"]);
                                                DateTime endOfDay = Convert.ToDateTime(dtSchedules.Rows[0]["endOfDay"]);
                                                bool startPreviousDay = Convert.ToBoolean(dtSchedules.Rows[0]["startPreviousDay"]);

                                                // The day's movements are read once and reused by
                                                // every check below. Each check reads Rows.Count
                                                // directly, so this query is expected to return a
                                                // table rather than null.
                                                DataTable dtMovimentsNotWorkCode = Logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployee, startOfDay, endOfDay, false);

                                                // The entry and exit windows are built as in the
                                                // branches above, anchored to the date of
                                                // dtUpdateLastProcess.
                                                DateTime entryHour = Convert.ToDateTime(dtSchedules.Rows[0]["entryHour"]);
                                                entryHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);

                                                DateTime lastEntry = Convert.ToDateTime(dtSchedules.Rows[0]["startEntryHour"]);
                                                DateTime startEntryHour = entryHour.AddHours(-lastEntry.Hour).AddMinutes(-lastEntry.Minute).AddSeconds(-lastEntry.Second);

                                                DateTime stopEntryHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["stopEntryHour"]);
                                                DateTime stopEntryHour = entryHour.AddHours(stopEntryHourAux.Hour).AddMinutes(stopEntryHourAux.Minute).AddSeconds(stopEntryHourAux.Second);

                                                DateTime exitHour = Convert.ToDateTime(dtSchedules.Rows[0]["exitHour"]);
                                                exitHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);

                                                DateTime lastExit = Convert.ToDateTime(dtSchedules.Rows[0]["startExitHour"]);
                                                DateTime startExitHour = exitHour.AddHours(-lastExit.Hour).AddMinutes(-lastExit.Minute).AddSeconds(-lastExit.Second);

                                                DateTime stopExitHourAux = Convert.ToDateTime(dtSchedules.Rows[0]["stopExitHour"]);
                                                DateTime stopExitHour = exitHour.AddHours(stopExitHourAux.Hour).AddMinutes(stopExitHourAux.Minute).AddSeconds(stopExitHourAux.Second);

                                                // Any absence found in the day span skips the
                                                // employee before any minute check runs.
                                                DataTable dtEmployeeAbsences = Logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, startOfDay, endOfDay, dtUpdateLastProcess.Date, Convert.ToBoolean(dtSchedules.Rows[0]["isento"]), false, true);
                                                if (dtEmployeeAbsences != null && dtEmployeeAbsences.Rows.Count > 0)
                                                {
                                                    continue;
                                                }

                                                // In the minute after stopEntryHour, the employee is
                                                // reported only when the day has no movement at all.
                                                if (dtUpdateLastProcess > stopEntryHour && dtUpdateLastProcess < stopEntryHour.AddMinutes(1))
                                                {
                                                    if (dtMovimentsNotWorkCode.Rows.Count == 0)
                                                    {
                                                        NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                    }
                                                }
                                                else if (dtUpdateLastProcess > stopExitHour && dtUpdateLastProcess < stopExitHour.AddMinutes(1))
                                                {
                                                    if (dtMovimentsNotWorkCode.Rows.Count == 0)
                                                    {
                                                        NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                    }
                                                    else
                                                    {
                                                        DateTime dtStopEntry = stopEntryHour;
                                                        // Expected movements are one entry and one exit plus
                                                        // two per break. One break gives 4 and two breaks
                                                        // give 6.
                                                        int numberOfMovimentByDay = 2;
                                                        DataTable dtBreaks = Logic.DbMethods.getSchedulesBreaks(dtSchedules.Rows[0]["idSchedules"].ToString());
                                                        if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                                            numberOfMovimentByDay = 2 + (dtBreaks.Rows.Count * 2);

                                                        if (dtMovimentsNotWorkCode.Rows.Count != numberOfMovimentByDay)
                                                        {
                                                            // On a count mismatch, the employee is still spared
                                                            // when any movement falls between two hours before
                                                            // startExitHour and stopExitHour. For example, exit
                                                            // 18:00 with 00:30 tolerances gives 15:30 to 18:30.
                                                            // The bounds are formatted to the minute.
                                                            DataRow[] drMoves = dtMovimentsNotWorkCode.Select(string.Format("date <= '{0:yyyy-MM-dd HH:mm}' AND date >= '{1:yyyy-MM-dd HH:mm}'", stopExitHour, startExitHour.AddHours(-2)));
                                                            if (drMoves.Length == 0)
                                                            {
                                                                NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (dtUpdateLastProcess > stopEntryHour && dtUpdateLastProcess < startExitHour)
                                                {
                                                    // Between the windows, each break is checked in the
                                                    // minute after its entry window ends.
                                                    DataTable dtBreaks = Logic.DbMethods.getSchedulesBreaks(dtSchedules.Rows[0]["idSchedules"].ToString());
                                                    if (dtBreaks != null && dtBreaks.Rows.Count > 0)
                                                    {
                                                        int count = 0;
                                                        foreach (DataRow drBreak in dtBreaks.Rows)
                                                        {
                                                            // Breaks flagged proccessTimeAndMovs are left out of
                                                            // this check.
                                                            if (Convert.ToBoolean(drBreak["proccessTimeAndMovs"]))
                                                            {
                                                                continue;
                                                            }

                                                            DateTime breakExitHour = Convert.ToDateTime(drBreak["exitHour"]);
                                                            breakExitHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, breakExitHour.Hour, breakExitHour.Minute, breakExitHour.Second);

                                                            DateTime breakEntryHour = Convert.ToDateTime(drBreak["entryHour"]);
                                                            breakEntryHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, breakEntryHour.Hour, breakEntryHour.Minute, breakEntryHour.Second);

                                                            DateTime breakStartExitHourAux = Convert.ToDateTime(drBreak["startExitHour"]);
                                                            DateTime breakStartExitHour = breakExitHour.AddHours(-breakStartExitHourAux.Hour).AddMinutes(-breakStartExitHourAux.Minute).AddSeconds(-breakStartExitHourAux.Second);

                                                            DateTime breakStopExitHourAux = Convert.ToDateTime(drBreak["stopExitHour"]);
                                                            DateTime breakStopExitHour = breakExitHour.AddHours(breakStopExitHourAux.Hour).AddMinutes(breakStopExitHourAux.Minute).AddSeconds(breakStopExitHourAux.Second);

                                                            DateTime breakStartEntryHourAux = Convert.ToDateTime(drBreak["startEntryHour"]);
                                                            DateTime breakStartEntryHour = breakEntryHour.AddHours(-breakStartEntryHourAux.Hour).AddMinutes(-breakStartEntryHourAux.Minute).AddSeconds(-breakStartEntryHourAux.Second);

                                                            DateTime breakStopEntryHourAux = Convert.ToDateTime(drBreak["stopEntryHour"]);
                                                            DateTime breakStopEntryHour = breakEntryHour.AddHours(breakStopEntryHourAux.Hour).AddMinutes(breakStopEntryHourAux.Minute).AddSeconds(breakStopEntryHourAux.Second);

                                                            // A day with no movement at all is reported at that
                                                            // minute.
                                                            if (dtUpdateLastProcess > breakStopEntryHour && dtUpdateLastProcess < breakStopEntryHour.AddMinutes(1))
                                                            {
                                                                if (dtMovimentsNotWorkCode.Rows.Count == 0)
                                                                {
                                                                    NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                                }
                                                                else
                                                                {
                                                                    // Otherwise, fewer than two movements from
                                                                    // breakStartExitHour to breakStopEntryHour means the
                                                                    // break's out or in is missing. For example, a break
                                                                    // from 13:00 to 14:00 with 00:10 tolerances checks
                                                                    // 12:50 to 14:10, and the check fires in the minute
                                                                    // after 14:10.
                                                                    DataRow[] drMoves = dtMovimentsNotWorkCode.Select(string.Format("date >= '{0:yyyy-MM-dd HH:mm}' AND date <= '{1:yyyy-MM-dd HH:mm}'", breakStartExitHour, breakStopEntryHour));
                                                                    if (drMoves.Length < 2)
                                                                    {
                                                                        NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, false, "", true, "", "");
                                                                    }
                                                                }
                                                            }

                                                            count++;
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
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }

                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region ACCESS RESTRICTION

                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f32" || idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f33")
                        {
                            try
                            {
                                int countPeopleRegisterVinculatedToAccessZone = 0;
                                int minutsToResend = 0;
                                // properties has the form 'threshold|minutesToResend', for example
                                // '10|60'. A bad first value leaves both at 0, and a bad second
                                // leaves minutsToResend at 0, which turns the resend check off.
                                string[] properties = dtAlerts.Rows[i]["properties"].ToString().Split('|');
                                try
                                {
                                    if (properties.Length >= 1) countPeopleRegisterVinculatedToAccessZone = Convert.ToInt32(properties[0]);
                                    if (properties.Length >= 2) minutsToResend = Convert.ToInt32(properties[1]);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error((UseCloud ? ClientId : "") + " ", ex);
                                }

                                if (minutsToResend > 0)
                                {
                                    // Only row 0 of GetAlertsEmailByAlert is checked. If its
                                    // dateSend is within minutsToResend of now, continue moves on
                                    // to the next alert row, which also skips
                                    // UpdateAlertsLastProcess for this alert. An unreadable
                                    // dateSend is ignored and processing goes on.
                                    DataTable dtAlertsEmail = Logic.DbMethods.GetAlertsEmailByAlert(dtAlerts.Rows[i]["idAlerts"].ToString());
                                    if (dtAlertsEmail != null && dtAlertsEmail.Rows.Count > 0)
                                    {
                                        try
                                        {
                                            var dateSend = Convert.ToDateTime(dtAlertsEmail.Rows[0]["dateSend"]);
                                            if (DateTime.Now <= dateSend.AddMinutes(minutsToResend))
                                            {
                                                continue;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }

                                // The default threshold of 0 still passes; only a negative
                                // threshold skips the zone scan.
                                if (countPeopleRegisterVinculatedToAccessZone >= 0)
                                {
                                    var dtAccessZones = Logic.DbMethods.GetAllAcessZones();
                                    // Every access zone is evaluated on its own. A zone without
                                    // devices is skipped.
                                    foreach(DataRow accessZone in dtAccessZones.Rows)
                                    {              
                                        var dtDevices = Logic.DbMethods.GetAllAccessZonesDevices(accessZone["idAccessZones"].ToString());
                                        if(dtDevices != null && dtDevices.Rows.Count > 0)
                                        {
                                            // Device ids are joined into a quoted, comma-separated
                                            // list, such as 'd1', 'd2', for the counter query.
                                            string idDevices = "";
                                            foreach(DataRow device in dtDevices.Rows)
                                            {
                                                if (idDevices != "")
                                                {
                                                    idDevices += ", ";
                                                }
                                                idDevices += string.Format("'{0}'", device["idDevices"].ToString());
                                            }

                                            var countPeopleRegisterByAccessZone = 0;
                                            // A zone's occupancy is the sum of entryValue minus
                                            // exitValue over the last counter rows of its devices,
                                            // with empty values counting as 0. For example,
                                            // counters 15/3 and 4/6 give 12 + (-2) = 10.
                                            var dtCountPeopleRegisterByAccessZone = Logic.DbMethods.GetLastCountPeopleRegisterByDevices(idDevices);
                                            if (dtCountPeopleRegisterByAccessZone != null && dtCountPeopleRegisterByAccessZone.Rows.Count > 0)
                                            {
                                                foreach (DataRow counter in dtCountPeopleRegisterByAccessZone.Rows)
                                                {
                                                    int countEntry = counter["entryValue"].ToString() != "" ? Convert.ToInt32(counter["entryValue"]) : 0;
                                                    int countExit = counter["exitValue"].ToString() != "" ? Convert.ToInt32(counter["exitValue"]) : 0;

                                                    countPeopleRegisterByAccessZone += countEntry - countExit;
                                                }
                                            }
                                            // Negative occupancy is raised to 0, so with threshold
                                            // 0 the first alert id still fires on an empty zone.
                                            if(countPeopleRegisterByAccessZone < 0)
                                            {
                                                countPeopleRegisterByAccessZone = 0;
                                            }

                                            // && binds tighter than ||, so the first id fires when
                                            // occupancy is at or below the threshold and the
                                            // second when it is above it. With threshold 10 and
                                            // occupancy 10, only the first fires. Each matching
                                            // zone adds its own messages, so several zones can
                                            // produce several emails in one pass.
                                            if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f32" && countPeopleRegisterByAccessZone <= countPeopleRegisterVinculatedToAccessZone
                                                || (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f33" && countPeopleRegisterByAccessZone > countPeopleRegisterVinculatedToAccessZone))
                                            {
                                                // The templates get no zone or employee data, only
                                                // the current time and the portal URL.
                                                if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" || dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "")
                                                {
                                                    string superiorSubject = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now
                                                        , "", "", "", "", "", null, "", "", "", "", TimetrackPortalURL, "", "");

                                                    string superiorBody = logic.Utils.replaceStringTemplates(null, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now
                                                        , "", "", "", "", "", null, "", "", "", "", TimetrackPortalURL, "", "");

                                                    if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "" && superiorSubject != "" && superiorBody != "")
                                                    {
                                                        Log.Debug(string.Format("{0}Send email to {1}, body {2} ", UseCloud ? ClientId : "", dtAlerts.Rows[i]["sendToSpecificEmail"], superiorBody));
                                                        Logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), dtAlerts.Rows[i]["sendToSpecificEmail"].ToString().Replace(',', ';'), superiorSubject, superiorBody, "", false, true, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
                                                    }

                                                    // The SMS follows the same rule as in the other
                                                    // branches: non-empty body and non-empty phone
                                                    // entries.
                                                    if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "" && superiorBody != "")
                                                    {
                                                        string[] phones = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                                        foreach (string phone in phones)
                                                        {
                                                            if (phone != "")
                                                            {
                                                                Log.Debug((UseCloud ? ClientId : "") + "Send SMS to " + phone + ", body " + superiorBody + " ");
                                                                Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), phone, superiorBody, false);
                                                            }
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
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region PASSAGE ON VACATIONS

                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f34")
                        {
                            try
                            {
                                DataTable dtEmployees = Logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                if (dtEmployees != null && dtEmployees.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtEmployees.Rows)
                                    {
                                        string idEmployee = dr["idEmployees"].ToString();
                                        if (NeedFingerPrintToSendAlert(onlySendIfEmployeeHasFingerPrint, idEmployee))
                                            continue;

                                        DataTable dtSchedules;
                                        bool isHolidayWorkingDay = false, proccessTimeWithoutSchedule;
                                        string holidayName = null;
                                        int exemption = 0;
                                        if (!Logic.Core.VerifyHolidays(dtUpdateLastProcess, idEmployee, out isHolidayWorkingDay, out holidayName) && Logic.Core.HasEmployeeSchedule(idEmployee, dtUpdateLastProcess, out dtSchedules, out isHolidayWorkingDay, out proccessTimeWithoutSchedule) && !Logic.Core.IsEmployeeOnVacations(idEmployee, dtUpdateLastProcess, out exemption))
                                        {
                                            DataRow drSchedule = dtSchedules.Rows[0];
                                            if (!Convert.ToBoolean(drSchedule["isento"]))
                                            {
                                                DateTime startOfDay = Convert.ToDateTime(drSchedule["startOfDay"]);
                                                DateTime endOfDay = Convert.ToDateTime(drSchedule["endOfDay"]);
                                                DataTable dtEmployeeAbsences = null;
                                                // An employee absent for the day is skipped before
                                                // the timing check.
                                                if (Logic.Core.IsEmployeeOnAbsenceForDate(idEmployee, dtUpdateLastProcess, out dtEmployeeAbsences, startOfDay, endOfDay, false))
                                                    continue;

                                                DateTime entryHour = Convert.ToDateTime(drSchedule["entryHour"]);
                                                entryHour = new DateTime(dtUpdateLastProcess.Year, dtUpdateLastProcess.Month, dtUpdateLastProcess.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);

                                                DateTime stopEntryHourAux = Convert.ToDateTime(drSchedule["stopEntryHour"]);
                                                DateTime stopEntryHour = entryHour.AddHours(stopEntryHourAux.Hour).AddMinutes(stopEntryHourAux.Minute).AddSeconds(stopEntryHourAux.Second);
                                                // The check runs only in the minute right after
                                                // stopEntryHour, matching the hour and minute of
                                                // dtUpdateLastProcess. For example, entry 09:00 with
                                                // stopEntryHour 00:15 gives 09:16.
                                                DateTime stopEntryHourPlus1 = stopEntryHour.AddMinutes(1);

                                                if (stopEntryHourPlus1.Hour == dtUpdateLastProcess.Hour && stopEntryHourPlus1.Minute == dtUpdateLastProcess.Minute)
                                                {
                                                    // No movement between startOfDay and that minute
                                                    // reports the employee.
                                                    DataTable dtMoviments = Logic.DbMethods.GetEmployeesMovimentsWithoutWorkCodeFrominterval(idEmployee, startOfDay, stopEntryHourPlus1, false);
                                                    if (dtMoviments == null || dtMoviments.Rows.Count == 0)
                                                    {
                                                        // The last argument is the time past entryHour
                                                        // formatted as hh:mm. For example, 09:16 minus 09:00
                                                        // gives "00:16".
                                                        NeedToSendEmails(dr, DateTime.Now, "", "", "", "", "", false, true, "", true, "", (stopEntryHourPlus1 - entryHour).ToString(@"hh\:mm"));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion

                        #region EMPLOYEE ENTRY EXIT DEPENDENCIES - ASO

                        else if (idAlertType == "08d8268f-7d1f-4cc5-9380-0238302a9f36")
                        {
                            try
                            {
                                DataTable dtEmployees = Logic.DbMethods.getEmployeesAlertsByAlerts(dtAlerts.Rows[i]["idAlerts"].ToString());
                                if (dtEmployees != null && dtEmployees.Rows.Count > 0)
                                {
                                    // The id list is built like the one in the outside-schedule
                                    // branch, leaving out employees skipped by the fingerprint
                                    // rule.
                                    string employeesToSearch = "";
                                    foreach (DataRow dr in dtEmployees.Rows)
                                    {
                                        if (NeedFingerPrintToSendAlert(onlySendIfEmployeeHasFingerPrint, dr["idEmployees"].ToString()))
                                            continue;

                                        employeesToSearch += employeesToSearch == "" ? string.Format("'{0}'", dr["idEmployees"].ToString()) : string.Format(", '{0}'", dr["idEmployees"].ToString());
                                    }

                                    if (employeesToSearch != "")
                                    {
                                        // Access movements are read from lastEntryExitDependencies
                                        // to now. One message set is built per movement, so an
                                        // employee with two movements yields two.
                                        DataTable dtMovimentsByEmployees = Logic.DbMethods.GetAccessMovimentsFrominterval(employeesToSearch, lastEntryExitDependencies, dtUpdateLastProcess);
                                        if (dtMovimentsByEmployees != null && dtMovimentsByEmployees.Rows.Count > 0)
                                        {
                                            foreach (DataRow movimentByEmployees in dtMovimentsByEmployees.Rows)
                                            {
                                                //Added dependencies
                                                DataTable dtDependenciesToNotified = Logic.DbMethods.GetEmployeesDependencies(movimentByEmployees["idEmployees"].ToString());
                                                // Movements of employees without any dependency
                                                // record produce nothing, even when specific targets
                                                // are configured.
                                                if(dtDependenciesToNotified != null && dtDependenciesToNotified.Rows.Count > 0)
                                                {
                                                    DataTable employee = Logic.DbMethods.getEmployee(movimentByEmployees["idEmployees"].ToString(), true);
                                                    string doorID = movimentByEmployees["doorID"].ToString();

                                                    // doorID "1" fills the last template slot with
                                                    // "Entrada"; any other value, including an empty
                                                    // one, gives "Saída".
                                                    string superiorSubject = logic.Utils.replaceStringTemplates(employee, dtAlerts.Rows[i]["superiorSubjectTemplate"].ToString(), DateTime.Now
                                                        , "", "", "", "", "", null, "", "", "", "", TimetrackPortalURL, "", doorID == "1" ? "Entrada" : "Saída");

                                                    string superiorBody = logic.Utils.replaceStringTemplates(employee, dtAlerts.Rows[i]["superiorBodyTemplate"].ToString(), DateTime.Now
                                                                                                , "", "", "", "", "", null, "", "", "", "", TimetrackPortalURL, "", doorID == "1" ? "Entrada" : "Saída");

                                                    // An empty body stops every email and SMS for this
                                                    // movement.
                                                    if (superiorBody != "")
                                                    {
                                                        string superiorEmail = "";
                                                        foreach (DataRow emailToNotify in dtDependenciesToNotified.Rows)
                                                        {
                                                            // With sendToSuperior on, the decrypted companyEmail
                                                            // is used unless it is empty or shorter than 6
                                                            // characters, in which case personalEmail is tried.
                                                            // An address still failing the length test is
                                                            // dropped.
                                                            if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToSuperior"]))
                                                            {
                                                                string dependencyEmail = Data.CryptorEngine.Decrypt(emailToNotify["companyEmail"].ToString());
                                                                if (dependencyEmail == "" || dependencyEmail.Length < 6)
                                                                {
                                                                    dependencyEmail = Data.CryptorEngine.Decrypt(emailToNotify["personalEmail"].ToString());
                                                                }

                                                                if (dependencyEmail != "" && dependencyEmail.Length >= 6)
                                                                {
                                                                    superiorEmail += dependencyEmail + ";";
                                                                }
                                                            }

                                                            // Phones follow the same fallback and length rule
                                                            // under sendToSuperiorSMS, and each one is added as
                                                            // an SMS immediately.
                                                            if (Convert.ToBoolean(dtAlerts.Rows[i]["sendToSuperiorSMS"]))
                                                            {
                                                                string dependencyPhone = Data.CryptorEngine.Decrypt(emailToNotify["companyMobilePhone"].ToString());
                                                                if (dependencyPhone == "" || dependencyPhone.Length < 6)
                                                                {
                                                                    dependencyPhone = Data.CryptorEngine.Decrypt(emailToNotify["personalMobilePhone"].ToString());
                                                                }

                                                                if (dependencyPhone != "" && dependencyPhone.Length >= 6)
                                                                {
                                                                    Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), dependencyPhone, superiorBody, false);
                                                                }
                                                            }
                                                        }

                                                        // The specific address list is appended after the
                                                        // dependency addresses. All are joined with ';', and
                                                        // any commas become ';' when the email is added.
                                                        if (dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() != "")
                                                        {
                                                            superiorEmail += dtAlerts.Rows[i]["sendToSpecificEmail"].ToString() + ";";
                                                        }

                                                        if (dtAlerts.Rows[i]["sendToSpecificSMS"].ToString() != "")
                                                        {
                                                            string[] phones = dtAlerts.Rows[i]["sendToSpecificSMS"].ToString().Split(';');
                                                            foreach (string phone in phones)
                                                            {
                                                                if (phone != "")
                                                                {
                                                                    Logic.DbMethods.AddAlertsSMS(dtAlerts.Rows[i]["idAlerts"].ToString(), phone, superiorBody, false);
                                                                }
                                                            }
                                                        }

                                                        // One email per movement goes to every collected
                                                        // address, provided the subject is non-empty.
                                                        if (superiorEmail != "" && superiorSubject != "")
                                                        {
                                                            Logic.DbMethods.AddAlertsEmail(dtAlerts.Rows[i]["idAlerts"].ToString(), superiorEmail.Replace(',', ';'), superiorSubject, superiorBody, "", false, false, Convert.ToBoolean(dtAlerts.Rows[i]["mergeEmailsIntoOne"]));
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
                                Log.Error((UseCloud ? ClientId : "") + " ", ex);
                            }
                            // As with the outside-schedule branch, the window start moves on after
                            // the catch, even when this branch threw.
                            lastEntryExitDependencies = dtUpdateLastProcess;
                            Logic.DbMethods.UpdateAlertsLastProcess(dtAlerts.Rows[i]["idAlerts"].ToString(), dtUpdateLastProcess);
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything that escaped the per-branch handlers, ending this pass with a
                // single logged error.
                Log.Error((UseCloud ? ClientId : "") + " Error recalc data: " + ex.Message, ex);
            }
        }

        #endregion
    }
}
