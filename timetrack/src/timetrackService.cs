/*
 * Runs scheduled service tasks described by DataRows and carries out several of them:
 * recalculating employee data over a window of days, replaying stored movements, and importing
 * clock records from attendance devices. ExecuteServiceTask reads a row's idCloudServiceType and
 * sends the row to the matching handler. Rows also carry numberDaysBack, allEmployees, the service
 * id and connection fields that the handlers read. ImportMovements walks every configured device
 * through VerifyNewMovsDevice, which reads raw logs, stages the new ones in MovimentsFromDevice
 * with batched SQL, turns them into movements through Logic.Core.NewMoviment and marks them
 * imported. RecalcMoviments and ImportMovements switch Logic.Parameters.AutomaticRecalcData off
 * while they feed movements in, and then restore the value they saved.
 */
using System;
using System.Collections;
using System.Data;
using time.track.logic;
using time.track.framework;
using System.Collections.Generic;
using time.track.utils;
using Shared = time.track.utils.Shared;
using System.Threading;
using System.Diagnostics;
using DeviceConnections;

namespace time.track
{
    partial class timetrackService
    {
        /// <summary>
        /// Picks a handler by matching the row's type id as an exact string, and passes on the row
        /// or values read from it. An id that matches no case runs nothing after the start line is
        /// logged.
        /// </summary>
        private void ExecuteServiceTask(DataRow serviceRow)
        {
            // Any exception from reading the row or from a handler is caught below and logged with
            // the row's idCloudService, so it never propagates out of this method.
            try
            {
                string idCloudServiceType = serviceRow["idCloudServiceType"].ToString();
                string task = serviceRow["name"].ToString();

                Shared.Log.Info((UseCloud ? ClientId : "") + " Execute task " + task + ", type " + idCloudServiceType + ", database ");

                switch (idCloudServiceType)
                {
                    case "23b969b5-500c-4d36-9922-059586f2e2fc":
                        Logic.Core.calcStatistics();
                        break;
                    case "f596eae8-9ebd-40fe-b2e3-6cb2762b0a9a":
                        SyncDevicesTime();
                        break;
                    case "6873f7f2-e8c2-4629-8b64-caa930dbdcb8":
                        // numberDaysBack goes through Convert.ToInt32, so a DBNull value throws
                        // InvalidCastException, and the catch at the end of the method logs it.
                        ImportMovements(Convert.ToInt32(serviceRow["numberDaysBack"]));
                        break;
                    case "7d01f826-bdfd-41da-b566-d086514c4c6c":
                        // The employee set comes from GetEmployees: either the employees linked to
                        // this service or the full list, as the allEmployees column decides.
                        RecalcData(Convert.ToInt32(serviceRow["numberDaysBack"]), GetEmployees(serviceRow));
                        break;
                    case "98f5304b-b660-484f-b31b-e81493ccd8cc":
                        ProcessExportFiles(serviceRow);
                        break;
                    case "99f5304b-b660-484f-b31b-e81493ccd8cc":
                        ProcessAlertsSAP();
                        break;
                    case "88f5304b-b660-484f-b31b-e81493ccd8cd":
                        RecalcMoviments(Convert.ToInt32(serviceRow["numberDaysBack"]), GetEmployees(serviceRow));
                        break;
                    case "5fca278c-2f7c-467c-bc20-094aa4d92826":
                        BackupDatabase();
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e2fd":
                        SendTasksToDevices();
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e2fe":
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e2ff":
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e300":
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e301":
                        ImportPhcTasks(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e302":
                        ExportTasksSgm(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e303":
                        ImportPhcCanteen(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e304":
                        ExportPhcCanteen(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e305":
                        ImportPhcEmployeesCanteen(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e306":
                        DeleteDeviceMovements();
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e307":
                        ImportPhcMachines(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e308":
                        ExportMovementsCSV(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e309":
                        ImportEmployeesTalentia(serviceRow);
                        break;
                    case "23b969b5-500c-4d36-9922-059586f2e310":
                        ExportMovementsTalentia(serviceRow);
                        break;
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error process task: " + serviceRow["idCloudService"].ToString(), ex);
            }
        }

        /// <summary>
        /// Returns the employees a task works on: the service's own linked employees when
        /// allEmployees is false, and otherwise the full employee details read with the fixed id
        /// below.
        /// </summary>
        private DataTable GetEmployees(DataRow serviceRow)
        {
            // Convert.ToBoolean throws on DBNull, so a row with no allEmployees value fails here
            // and the caller's catch logs it.
            if (!Convert.ToBoolean(serviceRow["allEmployees"]))
            {
                return Logic.DbMethods.GetCloudServiceEmployees(serviceRow["idCloudService"].ToString());
            }
            else
            {
                return Logic.DbMethods.getAllEmployeesDetails("4a4ba34f-3395-4544-843c-db227dd9c1fb", false, false);
            }
        }

        /// <summary>
        /// Recalculates employee data from daysBack days ago up to the end of yesterday, and first
        /// optionally closes days whose movements cannot pair up. The start keeps the current time
        /// of day. Run at 10:30 with daysBack = 3, the window starts three days ago at 10:30 and
        /// ends yesterday at 23:59:59.
        /// </summary>
        private void RecalcData(int daysBack, DataTable dtEmployees)
        {
            try
            {

                Shared.Log.Info((UseCloud ? ClientId : "") + " Start Recalc data " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                DateTime startDate = DateTime.Now.AddDays(-daysBack);
                DateTime stopDate = DateTime.Now.AddDays(-1);
                // Rebuilding the value from its date parts moves the stop to 23:59:59 with zero
                // milliseconds, so today's movements fall outside the window.
                stopDate = new DateTime(stopDate.Year, stopDate.Month, stopDate.Day, 23, 59, 59);

                //Check especial events of employee
                if (CloseDays)
                {
                    foreach (DataRow r in dtEmployees.Rows)
                    {
                        string idEmployee = r["idEmployees"].ToString();
                        // Steps one day at a time while date is before stopDate. With daysBack = 3
                        // at 10:30 this visits days -3, -2 and -1. With daysBack = 0 the start is
                        // later than the stop, so no day is visited.
                        for (DateTime date = startDate; date < stopDate; date =date.AddDays(1))
                        {
                            // The date passed on still holds the current time of day, not
                            // midnight.
                            ProcessEmployeeDay(idEmployee, date);
                        }
                    }
                }

                Shared.Log.Debug((UseCloud ? ClientId : "") + " Total employees: " + dtEmployees.Rows.Count.ToString());
                Shared.Log.Debug((UseCloud ? ClientId : "") + " startDate: " + startDate.ToString());
                Shared.Log.Debug((UseCloud ? ClientId : "") + " stopDate: " + stopDate.ToString());


                // Runs after any day closing, so the core recalculation sees the movements that
                // AutomaticCloseDays added. It covers every employee and the whole window in one
                // call.
                Logic.Core.RecalcData(dtEmployees, "", startDate, stopDate, true, false);
            }
            catch (Exception e)
            {
                // Errors are only logged. The finally block writes the finish line whether or not
                // the recalculation succeeded.
                Shared.Log.Error((UseCloud?ClientId : "") + " Error recalc data: " + e.Message, e);
            }
            finally
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + " Finish Recalc data " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Closes a day for one employee when the movements inside that day's scheduled window do
        /// not pair up. Only the first row of the schedule table is used. The schedule with the
        /// fixed id and rows flagged isento are left alone.
        /// </summary>
        private void ProcessEmployeeDay(string idEmployee, DateTime date)
        {
            if (Logic.Core.HasEmployeeSchedule(idEmployee, date, out DataTable HassigmentMove, out bool containsSpecialSchedule, out bool containsSpecialHourBank))
            {
                DataRow drowFinal = HassigmentMove.Rows[0];
                string idSchedule = drowFinal["idSchedules"].ToString();
                if (idSchedule != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" && !Convert.ToBoolean(drowFinal["isento"]))
                {
                    // daily schedule
                    DateTime startOfDay = Convert.ToDateTime(drowFinal["startOfDay"]);
                    DateTime endOfDay = Convert.ToDateTime(drowFinal["endOfDay"]);
                    // Movements are read for the schedule's own startOfDay..endOfDay window, not
                    // for calendar midnight to midnight.
                    DataTable dtMovs = Logic.DbMethods.GetAllLastEmployeeMovimentsFrominterval(idEmployee, startOfDay, endOfDay);

                    // An odd count means the movements cannot all be paired: 3 rows give 3 % 2 = 1
                    // and trigger AutomaticCloseDays, while 0 or 4 rows do nothing. A null table
                    // is skipped.
                    if (dtMovs != null && (dtMovs.Rows.Count % 2) != 0)
                    {
                        Logic.Core.AutomaticCloseDays(idEmployee, date, dtMovs, HassigmentMove, startOfDay, endOfDay, false);
                    }
                }
            }
        }

        /// <summary>
        /// Replays stored movements for each employee from midnight daysBack days ago up to now,
        /// today included. Each movement goes back through the core classification, except for
        /// manually classified ones.
        /// </summary>
        private void RecalcMoviments(int daysBack, DataTable dtEmployees)
        {
            try
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + " Start Recalc moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                DateTime startDate = DateTime.Now.AddDays(-daysBack);
                // Truncating to Date makes the window begin at midnight. With daysBack = 2 it
                // starts at 00:00 two days ago.
                startDate = startDate.Date;
                DateTime stopDate = DateTime.Now;


                Shared.Log.Debug((UseCloud ? ClientId : "") + " Total employees: " + dtEmployees.Rows.Count.ToString());
                Shared.Log.Debug((UseCloud ? ClientId : "") + " startDate: " + startDate.ToString());
                Shared.Log.Debug((UseCloud ? ClientId : "") + " stopDate: " + stopDate.ToString());

                for (int i = 0; i < dtEmployees.Rows.Count; i++)
                {
                    string idEmployee = dtEmployees.Rows[i]["idEmployees"].ToString();
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " idEmployee: " + idEmployee);
                    // GetMovimentsFromIntervalByEmp takes a list, so each employee is queried
                    // alone through a one-element list.
                    List<string> employeesMoviments = new List<string>() { idEmployee };
                    DataTable movs = Logic.DbMethods.GetMovimentsFromIntervalByEmp(employeesMoviments, startDate, stopDate);

                    if (movs != null)
                    {
                        // The current flag value is saved and switched off while this employee's
                        // movements are replayed. The finally block restores it even when a replay
                        // throws.
                        bool automaticRecalcData = Logic.Parameters.AutomaticRecalcData;
                        Logic.Parameters.AutomaticRecalcData = false;
                        try
                        {
                            foreach (DataRow r in movs.Rows)
                            {
                                string idDevice = r["device"].ToString();
                                // verifyMethod and attState are always 0 for replayed movements,
                                // because the stored rows read here carry no such values.
                                int verifyMethod = 0;
                                DateTime date = Convert.ToDateTime(r["date"]);
                                int enrollNumber = Convert.ToInt32(r["number"]);
                                int attState = 0;
                                string workCode = r["workCode"].ToString();

                                if (!Convert.ToBoolean(r["manualyClassified"]))
                                {
                                    // This line logs the call's text as a literal string. The next
                                    // line logs the actual argument values.
                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " main.Core.NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true);");
                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " " + idDevice + " " + verifyMethod.ToString() + " " + date.ToString() + " " + enrollNumber.ToString() + " " + attState.ToString() + " " + false.ToString() + " " + workCode + " " + true.ToString());
                                    // Unlike the device import, which passes empty strings, this
                                    // call passes -1 and the known employee id and name in the
                                    // last three arguments, taken from the stored row.
                                    Logic.Core.NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true, -1, r["idEmployees"].ToString(), r["name"].ToString());
                                }
                                else
                                {
                                    // Manually classified movements are not passed to NewMoviment.
                                    // Only CheckMovementsParameters runs for them, with the stored
                                    // latitude and longitude.
                                    Logic.Core.CheckMovementsParameters(r["idEmployees"].ToString(), workCode, date, idDevice, r["latitude"].ToString(), r["longitude"].ToString(), null, true);

                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Moviment manualyClassified");
                                    Shared.Log.Debug((UseCloud?ClientId : "") + " idDevice: " + idDevice + " verifyMethod: " + verifyMethod.ToString() + " date: " + date.ToString() + " enrollNumber: " + enrollNumber.ToString() + " attState: " + attState.ToString());
                                }
                            }
                        }
                        finally
                        {
                            Logic.Parameters.AutomaticRecalcData = automaticRecalcData;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error recalc moviments: " + e.Message, e);
            }
            finally
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + " Finish Recalc moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Imports new clock records from every configured device, unless monitor mode is on, in
        /// which case it returns before touching any device. The finally block logs the finish line
        /// on both paths.
        /// </summary>
        protected void ImportMovements(int daysBack)
        {
            try
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + " Start Import moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                if (Logic.Parameters.UseMonitor)
                {
                    Shared.Log.Info((UseCloud ? ClientId : "") + " Use of monitor is active, ignore import of moviments");
                    return;
                }

                    // The flag is saved and switched off for the whole device loop, then restored
                    // once every device has been processed.
                    bool automaticRecalcData = Logic.Parameters.AutomaticRecalcData;
                    Logic.Parameters.AutomaticRecalcData = false;
                    for (int i = 0; i < Logic.Parameters.AllDevices.Count; i++)
                    {
                        // Each device has its own try, so a failure on one device is logged with
                        // its id and name and the loop moves on to the next.
                        try
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " _logic.Parameters.AllDevices [" + i + "]");
                            // Items in AllDevices are cast to DeviceConnection. The method's
                            // daysBack is passed through unchanged to each device.
                            VerifyNewMovsDevice((DeviceConnections.DeviceConnection)Logic.Parameters.AllDevices[i], daysBack);
                            Shared.Log.Debug(string.Format("{0} FormMain: after VerifyNewMovsDevice({1} )", UseCloud ? ClientId : "", i));
                        }
                        catch (Exception exFor)
                        {
                            Shared.Log.Error((UseCloud ? ClientId : "") + " Error trying to verify new movs in device id " + ((DeviceConnections.DeviceConnection)Logic.Parameters.AllDevices[i]).IdDevice + " name : " + ((DeviceConnections.DeviceConnection)Logic.Parameters.AllDevices[i]).Name, exFor);
                        }
                    }
                    Logic.Parameters.AutomaticRecalcData = automaticRecalcData;
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error import moviments, thread: " + e.Message, e);
            }
            finally
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + " Finish Import moviments " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
        /// <summary>
        /// Define hashtable with Assiduity number and idEmployee
        /// </summary>
        /// <returns>Hashtable(assiduityNumber -> idEmployee)</returns>
        public Hashtable LoadHashtableEmployeesTime()
        {
            // Keys are rhEmployeeNumber strings and values are idEmployees strings, both taken
            // with ToString.
            Hashtable htEmployeesTime = new Hashtable();

            // Employees are read for the id of the user held in
            // Logic.Parameters.UserAutentication.
            DataTable dtAllEmployees = Logic.DbMethods.getAllEmployeesDetails(Logic.Parameters.UserAutentication.IdUser, false, false);

            try
            {
                // A null table returns the empty hashtable straight away, leaving the try before
                // the Dispose call below is reached.
                if (dtAllEmployees == null)
                {
                    return htEmployeesTime;
                }

                Shared.Log.Debug((UseCloud ? ClientId : "") + " dtAllEmployees: " + dtAllEmployees.Rows.Count.ToString());
                foreach (DataRow r in dtAllEmployees.Rows)
                {
                    // A per-row try means one bad row is logged and the remaining rows are still
                    // added.
                    try
                    {
                        string timeNumber = r["rhEmployeeNumber"].ToString();
                        // Blank employee numbers are never added as keys.
                        if (timeNumber != "")
                        {
                            // Two rows with number "15" keep the first row's id. The second is
                            // skipped without an error.
                            if (!htEmployeesTime.ContainsKey(timeNumber))
                            {
                                htEmployeesTime.Add(timeNumber, r["idEmployees"].ToString());
                            }
                        }
                    }
                    catch (Exception exFor)
                    {
                        Shared.Log.Error(string.Format("{0} Error: {1}", UseCloud ? ClientId : "", exFor.Message), exFor);
                    }// To avoid duplicated timebumbers, use only the first one
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error(string.Format("{0} Error Loading HashtableAssiduityEmployees in form Main! {1}", UseCloud ? ClientId : "", e.Message), e);
            }

            //Clean data
            dtAllEmployees.Dispose();

            return htEmployeesTime;
        }

        /// <summary>
        /// Verify if exist new moviments, if happend, send to server
        /// </summary>
        public void VerifyNewMovsDevice(DeviceConnections.DeviceConnection device, int daysBack)
        {
            // In cloud demo mode, importing stops once the stored movement count goes past the
            // limit. The test is strict, so with a limit of 500, a count of 500 still imports and
            // 501 returns. A count of -1 skips the check.
            if (UseCloud && Licence.CloudDemo)
            {
                int demoMovsCount = Logic.DbMethods.getMovimentsCount();
                if (demoMovsCount != -1)
                {
                    if (demoMovsCount > Licence.CloudDemoMovsLimit)
                    {
                        Shared.Log.Warn((UseCloud ? ClientId : "") + "Service in cloud demo mode, movement limit reached: " + Licence.CloudDemoMovsLimit);
                        return;
                    }
                }
            }

            Shared.Log.Info((UseCloud ? ClientId : "") + "(VerifyNewMovsDevice) Verifing new logs in device:" + device.Name);
            // Checks run in order and the first match only logs: USB device types, non-time
            // devices when OnlyTimeDevices is set, ADMS devices and disabled devices are all
            // skipped without connecting.
            if (device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.USBACE ||
                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.USBProx ||
                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.USBArFace)
            {
                //not process USB devices
                Shared.Log.Info((UseCloud ? ClientId : "") + "USB device, not process");
            }
            else if (OnlyTimeDevices && !device.IsTimeDevice)
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + "Not time device");
            }
            else if (device.IsAdms)
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + "Device is ADMS, ignore import");
            }
            else if (!device.Enable)
            {
                Shared.Log.Info((UseCloud ? ClientId : "") + "Device is disable, ignore import");
            }
            else
            {
                // With CheckPing on, an unreachable device returns here before any connect
                // attempt, so the Disconnect at the end is not reached for it.
                if (CheckPing)
                {
                    if (!Utils.PingHost(device.Ip))
                    {
                        Shared.Log.Info((UseCloud ? ClientId : "") + "device not ping, ignore");
                        return;
                    }
                }
                else {
                    Shared.Log.Debug((UseCloud ? ClientId : "") + "ignore ping to devices, connect anyway");
                }

                try
                {
                    // Connection is attempted only when not already connected. Its result is only
                    // logged, and Connected is checked again below.
                    if (!device.Connected)
                    {
                        Shared.Log.Debug((UseCloud ? ClientId : "") + "Device not connected, try to connect");
                        bool resultConnect = device.ConnectEthernet();
                        Shared.Log.Debug((UseCloud ? ClientId : "") + " result of the connect: " + resultConnect.ToString());
                    }

                    if (device.Connected)
                    {
                        DataTable deviceMovs = new DataTable();
                        int countMovs = 0;

                        countMovs = device.GetDeviceStatus(6); // GetSupervisorDeviceStatus(iMachineNumber, GetSupervisorDeviceStatus_ATTLOG)

                        bool filterPeriod = false;
                        DateTime dateInitial = DateTime.Now;
                        DateTime dateFinal = DateTime.Now;
                        // A zero count disconnects and returns before anything is staged or
                        // converted.
                        if (countMovs != 0)
                        {
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " countMovs: " + countMovs.ToString());
                            // For this device type the code waits three seconds and reads
                            // GetNewRecords instead of the general log.
                            if (device.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.USBArFaceSupremaTCP)
                            {
                                Thread.Sleep(3000);
                                deviceMovs = device.GetNewRecords();
                            }
                            else
                            {
                                if (device.TimeTrackDeviceType == DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKUniversal)
                                {
                                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Device is ZK Universal");
                                    // A period filter applies only to ZKUniversal devices with
                                    // daysBack > 0, running from midnight daysBack days ago to
                                    // now. The same filterPeriod and dates are passed later to
                                    // ClearLog, so only that period is cleared.
                                    if (daysBack > 0)
                                    {
                                        filterPeriod = true;
                                        dateInitial = DateTime.Now.AddDays(-daysBack).Date;
                                        dateFinal = DateTime.Now;
                                        Shared.Log.Debug((UseCloud ? ClientId : "") + " get moviments per period, number days back: " + daysBack.ToString());
                                    }
                                }

                                deviceMovs = device.GetGeneralLogData(filterPeriod, dateInitial, dateFinal);
                            }
                        }
                        else
                        {
                            device.Disconnect();
                            return;
                        }

                        try
                        {
                            //para não repetir os mesmos logs é gravado p datetime do ultimo importado em todos os devices
                            //esse datetime tem que voltar p todos os devices até 3 dias, para o caso de por exemplo desligarem a internet numa filial
                            //e qdo voltar os logs não serem importados.

                            DateTime minDate = new DateTime(2000, 1, 1);
                            // Reads the rows already staged for this device. The dwDate of the
                            // last row returned becomes the lower bound for staging new rows.
                            DataTable dtMovimentsFromDevice = Logic.DbMethods.GetMovimentsFromDevice(device.IdDevice, false, false, minDate, minDate);

                            if (dtMovimentsFromDevice != null && dtMovimentsFromDevice.Rows.Count > 0)
                            {
                                try
                                {
                                    minDate = Convert.ToDateTime(dtMovimentsFromDevice.Rows[dtMovimentsFromDevice.Rows.Count - 1]["dwDate"]);
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                                }
                            }

                            //se o dateime mais atual tiver no futuro volta p agora ()
                            if (minDate > DateTime.Now)
                                minDate = DateTime.Now;

                            // Example: if the last staged row is from today at 08:00 and
                            // TimeToCheckOnStart is 3, only device rows after 08:00 three days ago
                            // are staged.
                            minDate = minDate.AddDays(-Logic.Parameters.TimeToCheckOnStart);

                            int count = 0;
                            bool batchFailed = false;
                            // The DataTable Select narrows the rows by date string, and each row's
                            // date is checked again in C# before it is staged.
                            DataRow[] result = deviceMovs.Select(string.Format("dwDate > '{0}'", Utils.DateTimeToString(minDate)));
                            string strRun = "SET DATEFORMAT ymd ";
                            foreach (DataRow row in result)
                            {
                                if (Convert.ToDateTime(row["dwDate"]) > minDate)
                                {
                                    Shared.Log.Debug(string.Format("{0} dwEnrollNumber: {1}, dwVerifyMode: {2}, dwInOUTMode: {3}, dwWorkCode: {4}, dwDate: {5:yyyy-MM-dd HH:mm:ss.fff}, doorID: {6}, tnaEvent: {7}, eventType: {8} ", UseCloud ? ClientId : "", row["dwEnrollNumber"], row["dwVerifyMode"], row["dwInOUTMode"], row["dwWorkCode"], Convert.ToDateTime(row["dwDate"]), row["doorID"], row["tnaEvent"], row["eventType"]));

                                    // Each row adds an if-not-exists check on all nine fields
                                    // followed by an insert with imported = 0, so reading the same
                                    // overlap window again does not stage duplicate rows. Text
                                    // values have their quotes doubled by EscapeSqlValue.
                                    strRun += string.Format(@"
                                if not exists (select * from MovimentsFromDevice WHERE [idDevices] = '{0}' AND dwEnrollNumber = '{1}' AND dwVerifyMode = '{2}' AND dwInOUTMode = '{3}' AND dwWorkCode = '{4}' AND dwDate = '{5}' AND doorID = '{6}' AND tnaEvent = '{7}' AND eventType = '{8}')
                                INSERT INTO [MovimentsFromDevice] (idDevices, dwEnrollNumber, dwVerifyMode, dwInOUTMode, dwWorkCode, dwDate, doorID, tnaEvent, eventType, imported, createdAt) 
                                VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}');
                                ", device.IdDevice, EscapeSqlValue(row["dwEnrollNumber"].ToString()), EscapeSqlValue(row["dwVerifyMode"].ToString()), EscapeSqlValue(row["dwInOUTMode"].ToString()), EscapeSqlValue(row["dwWorkCode"].ToString()), Utils.DateTimeToString(Convert.ToDateTime(row["dwDate"])), EscapeSqlValue(row["doorID"].ToString()), EscapeSqlValue(row["tnaEvent"].ToString()), EscapeSqlValue(row["eventType"].ToString()), 0, Utils.DateTimeNowToString());

                                    count += 1;
                                    // Statements are sent in batches of 100. Each batch restarts
                                    // with SET DATEFORMAT ymd so the date strings are read as
                                    // year-month-day. With 250 rows, batches of 100 and 100 run
                                    // here and the last 50 run after the loop.
                                    if (count >= 100)
                                    {
                                        // A negative result from any batch sets batchFailed. Later
                                        // batches still run.
                                        if (Logic.DbMethods.ExecuteQueries(strRun, true) < 0)
                                            batchFailed = true;
                                        count = 0;
                                        strRun = "SET DATEFORMAT ymd ";
                                    }
                                }
                            }
                            //executa os que restaram
                            if (Logic.DbMethods.ExecuteQueries(strRun, true) >= 0 && !batchFailed)
                            {
                                if (device.DeleteMovimentsAfterImport)
                                {
                                    //apaga os moviemntos lidos:
                                    device.ClearLog(filterPeriod, dateInitial, dateFinal);
                                }
                            }
                            // The raw device table is replaced by the staged rows read back from
                            // the database with the first flag set, so the conversion below works
                            // from stored rows. If staging threw, deviceMovs keeps the raw device
                            // read.
                            DataTable dtNew = Logic.DbMethods.GetMovimentsFromDevice(device.IdDevice, true, false, minDate, minDate);
                            deviceMovs = dtNew;
                        }
                        catch (Exception e)
                        {
                            Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                        }

                        // The device's last movement date sets a second lower bound. When no date
                        // can be read, lastMovDate stays at default and no filtering is done, so
                        // every row in deviceMovs is converted.
                        DataTable dtLastMov = Logic.DbMethods.GetDeviceLastMoviment(device.IdDevice);
                        DateTime lastMovDate = default(DateTime);
                        if (dtLastMov != null)
                        {
                            if (dtLastMov.Rows.Count != 0)
                            {
                                try
                                {
                                    lastMovDate = Convert.ToDateTime(dtLastMov.Rows[0]["date"]);
                                }
                                catch (Exception e)
                                {
                                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error converting last log moviment date:" + dtLastMov.Rows[0]["date"].ToString(), e);
                                }
                            }
                            else
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Not exist any moviment for the device");
                            }
                        }
                        else
                        {
                            Shared.Log.Error((UseCloud ? ClientId : "") + " Error selecting last device moviment.");
                        }

                        if (lastMovDate != default(DateTime))
                        {
                            if (lastMovDate > DateTime.Now)
                                lastMovDate = DateTime.Now;

                            // Same look-back as the staging step: a future date is first clamped
                            // to now, then moved back TimeToCheckOnStart days.
                            lastMovDate = lastMovDate.AddDays(-Logic.Parameters.TimeToCheckOnStart);
                            string strSQL = string.Format("dwDate > '{0}'", lastMovDate.ToString("yyyy-MM-dd HH:mm:ss"));
                            Shared.Log.Debug((UseCloud ? ClientId : "") + " strSQL to verifyNewMovsDevices : " + strSQL);

                            if (deviceMovs != null && deviceMovs.Rows.Count > 0)
                            {
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " deviceMovs.Count : " + deviceMovs.Rows.Count.ToString());
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " dwDate : " + deviceMovs.Rows[deviceMovs.Rows.Count - 1]["dwDate"]?.ToString());
                                DataRow[] filteredRows = deviceMovs.Select(strSQL);
                                // Select returns matching rows as an array, so they are copied
                                // into a table with the same columns to keep the indexed loop
                                // below working.
                                deviceMovs = ConvertDataRowToTable(filteredRows, deviceMovs);
                                Shared.Log.Debug((UseCloud ? ClientId : "") + " deviceMovs.Count : " + deviceMovs.Rows.Count.ToString());
                            }
                            else
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " deviceMovs = dev.GetGeneralLogData() has return null or not have movs!");
                            }
                        }

                        string strUpdate = "SET DATEFORMAT ymd ";
                        for (int i = 0; i < deviceMovs.Rows.Count; i++)
                        {
                            try
                            {
                                // tnaEvent stays -1 when the column is missing or not numeric,
                                // because the conversion error is swallowed.
                                int tnaEvent = -1;
                                try
                                {
                                    tnaEvent = Convert.ToInt32(deviceMovs.Rows[i]["tnaEvent"]);
                                }
                                catch
                                {
                                }

                                // NewMoviment reports success as a bool. Only on true is an UPDATE
                                // added that marks the staged row imported and matches it by
                                // device, enroll number and date. A row that fails to convert is
                                // logged and the loop continues.
                                if (Logic.Core.NewMoviment(device.IdDevice, Convert.ToInt32(deviceMovs.Rows[i]["dwVerifyMode"]), Convert.ToDateTime(deviceMovs.Rows[i]["dwDate"]), Convert.ToInt32(deviceMovs.Rows[i]["dwEnrollNumber"]), Convert.ToInt32(deviceMovs.Rows[i]["dwInOUTMode"]), true, deviceMovs.Rows[i]["dwWorkCode"].ToString(), false, tnaEvent, "", ""))
                                {
                                    strUpdate += string.Format("UPDATE [MovimentsFromDevice] SET imported = 1, description = '{0}', updatedAt = '{1}' WHERE idDevices = '{2}' AND dwEnrollNumber = '{3}' AND dwDate = '{4}';\n", "Movimento importado com sucesso", Utils.DateTimeNowToString(), device.IdDevice, EscapeSqlValue(deviceMovs.Rows[i]["dwEnrollNumber"].ToString()), Utils.DateTimeToString(Convert.ToDateTime(deviceMovs.Rows[i]["dwDate"])));
                                }
                            }
                            catch (Exception e)
                            {
                                Shared.Log.Error((UseCloud ? ClientId : "") + " Error loading mov from device.", e);
                            }
                        }
                        // Every update is sent as one batch after the loop ends.
                        Logic.DbMethods.ExecuteQueries(strUpdate, true);
                    }
                    else
                    {
                        Shared.Log.Info("The device " + device.Name + " is not connected and cant be syncronized.");
                    }

                }
                catch (Exception e)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error VerifyNewMovsDevice: " + e.Message, e);
                }

                // Runs whenever the device passed the filters and the ping check, including after
                // errors caught above. Connected is also set to false by hand after Disconnect.
                try
                {
                    device.Disconnect();
                    device.Connected = false;
                }
                catch (Exception e)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " ", e);
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside a quoted SQL literal: a'b becomes
        /// a''b. Null is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Convert array of DataRow to DataTable
        /// </summary>
        /// <param name="ar">Array da DataRow with matching records</param>
        /// <param name="orig">Original DataTable</param>
        /// <returns>A new DataTable with matching records</returns>
        private DataTable ConvertDataRowToTable(DataRow[] ar, DataTable orig)
        {
            try
            {
                // Clone copies only the columns and constraints, not the rows. ImportRow then
                // copies each matching row with its values, so an empty array gives an empty table
                // with the original columns.
                DataTable dataTable = orig.Clone(); ;

                foreach (DataRow row in ar)
                {
                    dataTable.ImportRow(row);
                }
                return dataTable;
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error converting ConvertDataRowToTable on Verify new movs!!!!!", e);
                // On failure the caller gets null instead of a table.
                return null;
            }
        }

        /// <summary>
        /// Exports movements for the service's employees through the export helper called below,
        /// using the URL, login and password columns of the service row.
        /// </summary>
        private void ExportMovementsTalentia(DataRow serviceRow)
        {
            try
            {
                Shared.Log.Debug((UseCloud ? ClientId : "") + " Start export movements Talentia" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                string url = serviceRow["apiUrl"].ToString();
                string login = serviceRow["sqlLogin"].ToString();
                string pass = serviceRow["sqlPass"].ToString();

                // An empty value in any of the three fields logs and returns before employees are
                // loaded. The finally block still logs the finish line.
                if (url == "" || login == "" || pass == "")
                {
                    Shared.Log.Debug((UseCloud ? ClientId : "") + " Employees Talentia: url, login or password invalid ");
                    return;
                }
                else
                {
                    DataTable dtEmployees = GetEmployees(serviceRow);
                    TalentiaExportMovements(url, login, pass, dtEmployees);
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error " + e.Message, e);
            }
            finally
            {
                Shared.Log.Debug((UseCloud ? ClientId : "") + " Finish export movements Talentia " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
    }
}
