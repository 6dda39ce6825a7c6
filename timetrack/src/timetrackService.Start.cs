/*
 * A Windows service that builds one working context per cloud account, or a single local context,
 * and drives every context with a one-minute timer. OnStart creates the contexts, and the
 * three-argument constructor gives each one its own Logic before calling LoadParameters. Tick then
 * calls ProcessService on each context in turn. LoadParameters replaces Logic.Parameters but
 * carries the live device list over, and it rebuilds the devices only when their table has
 * changed. The device tasks all go through ForEachDevice, which holds each clock object locked
 * from connect to disconnect.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using DeviceConnections;
using time.track.logic;
using Shared = time.track.utils.Shared;

namespace time.track
{
    partial class timetrackService
    {
        #region Fields

        /// <summary>
        /// Set by the three-argument constructor, or by OnStart in local mode. In cloud mode the
        /// root instance never sets it and only holds the accounts.
        /// </summary>
        public Logic Logic;
        /// <summary>
        /// When true, ClientId goes at the start of every log line, so lines from different
        /// accounts can be told apart.
        /// </summary>
        public bool UseCloud;
        /// <summary>
        /// In cloud mode this is the account id, which OnStart also uses as the database name. In
        /// local mode it stays empty, so log prefixes are empty.
        /// </summary>
        public string ClientId = "";

        // Settings (LoadParameters): the Parameters row of the same name, else the appSettings key of the same name.
        private bool CloseDays;
        private bool OnlyTimeDevices;
        private bool CheckPing;
        private bool NeedToProcessPlayAlarm;
        private bool NeedToProcessEmployeesDeleted;
        private bool NeedToProcessNotTratedMoviments;
        private bool NeedToProcessNotTratedTaskMoviments;
        /// <summary>
        /// Parsed with Convert.ToInt32. A non-numeric value throws inside LoadParameters, and the
        /// settings after it in that method keep their earlier values.
        /// </summary>
        private int TimeToKillThread;
        private bool ForceAbort;
        private string TimetrackPortalURL = "";
        private string SaveReportsFiles = "";
        private bool SendAttachEmails;
        private string ClientSMS = "";
        private bool ProccessReceivedSMS;
        private string PrimaveraFilename = "";
        private string PrimaveraFolderLocation = "";
        private string FolderRenovaExport = "";
        private string NameFileRenova = "";
        private bool MovimentsByCreatedAt;
        private bool ConvertCardRenova;
        private bool ImportMovementsBeforeExport;
        private bool NeedNetworkCredentials;
        private string NetworkCredentialsLogin = "";
        private string NetworkCredentialsDomain = "";
        private string NetworkCredentialsPassword = "";
        private string InfosMULTIFolderLocation = "";

        // State of the tick and of the worker.
        private DateTime runningDate;
        private List<string> RunningServices = new List<string>();
        private ManualResetEvent m_shutdownEvent;
        private Thread workerThread;
        private DateTime threadStarted;
        private DateTime lastImportMovements;
        private DateTime lastApproveTaskManagementMovementsAfterXDays;
        private DateTime lastTemperatureNotificationCheck = DateTime.Now;
        private DateTime lastImmediateWhenMovementsOutsideSchedule = DateTime.Now;
        private DateTime lastEntryExitDependencies = DateTime.Now;

        // Alert buffers, built by LoadAlertsVariables.
        private DataTable _dtEmployeesReport;
        private DataTable _dtAccessReport;
        private DataTable _dtEmployeesMissingSchedule;

        // The accounts the timer runs: this service itself, or one instance per cloud account.
        private List<timetrackService> accounts = new List<timetrackService>();
        private System.Timers.Timer timer;

        #endregion

        #region Start

        /// <summary>
        /// The instance made here holds no Logic yet; OnStart gives it one or fills its accounts.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new timetrackService());
        }

        public timetrackService()
        {
            // The name the service is registered under; the three-argument constructor reuses it
            // through this().
            ServiceName = "timetrack";
        }

        /// <summary>
        /// One account's context: its Logic on connectionString, its parameters loaded.
        /// </summary>
        public timetrackService(string connectionString, bool useCloud, string clientId) : this()
        {
            UseCloud = useCloud;
            ClientId = clientId;
            // Logic has to exist before LoadParameters, because GetParameter and the device
            // carry-over read Logic.Parameters.
            Logic = new Logic(connectionString);
            Logic.DbMethods.UseCloud = useCloud;
            Logic.DbMethods.AccountID = clientId;
            LoadParameters();
        }

        /// <summary>
        /// Cloud: one context per account (its database named by its id, on the server of the local connection
        /// string); else one on the local connection string. A tick of a minute then runs ProcessService on each.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Shared.Log.Info("Service starting");
            // If there is no "timetrack" connection string, this throws before any account is
            // built, and the start fails.
            string connectionString = ConfigurationManager.ConnectionStrings["timetrack"].ConnectionString;

            if (CheckCloud(out List<string> clients))
            {
                foreach (string client in clients)
                {
                    // The account id is the text before the first '|'; for example "A1|x" gives
                    // "A1". An entry with no '|' is used whole.
                    string accountId = client.Split('|')[0];
                    // An account that fails to build is logged and left out, and the others still
                    // start. LoadParameters catches its own errors, so the failures reaching this
                    // catch come from the connection string builder or from the constructor before
                    // that call.
                    try
                    {
                        // Server, login and options are copied from the local connection string;
                        // only the database is switched to the account's own.
                        SqlConnectionStringBuilder accountConnection = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = accountId };
                        accounts.Add(new timetrackService(accountConnection.ConnectionString, true, accountId));
                    }
                    catch (Exception e)
                    {
                        Shared.Log.Error(accountId + " Error starting the account: " + e.Message, e);
                    }
                }
            }
            else
            {
                // Local mode: the service itself is the only account, with UseCloud false.
                Logic = new Logic(connectionString);
                LoadParameters();
                accounts.Add(this);
            }
            Shared.Log.Info("Service started, accounts: " + accounts.Count);

            // Elapsed is raised on a pool thread every 60000 ms (one minute), whether or not the
            // previous Tick has finished.
            timer = new System.Timers.Timer(60000);
            timer.Elapsed += (sender, e) => Tick();
            timer.Start();
            // The first pass is queued at once, so work does not wait a minute for the timer, and
            // OnStart returns without waiting for it.
            ThreadPool.QueueUserWorkItem(state => Tick());
        }

        protected override void OnStop()
        {
            // Stopping the timer prevents new ticks, but a Tick already running is not waited for.
            timer?.Stop();
            foreach (timetrackService account in accounts)
            {
                // An account whose Logic, parameters or device list never loaded has nothing to
                // disconnect.
                if (account.Logic?.Parameters?.AllDevices == null)
                    continue;
                // ToArray copies the list first, so the loop does not enumerate the live list
                // while disconnecting.
                foreach (DeviceConnection device in account.Logic.Parameters.AllDevices.ToArray())
                    device.Disconnect();
            }
            Shared.Log.Info("Service stopped");
        }

        private void Tick()
        {
            // Accounts run one after another on the same thread. A slow account delays every
            // account after it.
            foreach (timetrackService account in accounts)
            {
                try
                {
                    // An exception from one account is logged with its id, and the next account
                    // still runs.
                    account.ProcessService();
                }
                catch (Exception e)
                {
                    Shared.Log.Error($"{(account.UseCloud ? account.ClientId : "")} Error processing service: " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Reloads the account's parameters and devices and reads the service's settings from them.
        /// </summary>
        private void LoadParameters()
        {
            try
            {
                // The old device table is kept so it can be compared after the new parameters are
                // read.
                DataTable previousDevices = Logic.Parameters?.AllAuxTab.Devices;
                Parameters parameters = new Parameters(Logic.DbMethods);
                // The connected device objects and the Anviz serial relations move to the new
                // Parameters, so reloading the settings does not drop the open device objects.
                // Missing relations become an empty dictionary.
                parameters.AllDevices = Logic.Parameters.AllDevices;
                parameters.AnvizSerialRelations = Logic.Parameters.AnvizSerialRelations ?? new Dictionary<string, string>();
                Logic.Parameters = parameters;

                // Each setting passes its current value as the default. A key missing from both
                // sources therefore keeps the value it already had, instead of going back to the
                // field's first value.
                CloseDays = GetParameter("CloseDays", CloseDays);
                OnlyTimeDevices = GetParameter("OnlyTimeDevices", OnlyTimeDevices);
                CheckPing = GetParameter("CheckPing", CheckPing);
                NeedToProcessPlayAlarm = GetParameter("NeedToProcessPlayAlarm", NeedToProcessPlayAlarm);
                NeedToProcessEmployeesDeleted = GetParameter("NeedToProcessEmployeesDeleted", NeedToProcessEmployeesDeleted);
                NeedToProcessNotTratedMoviments = GetParameter("NeedToProcessNotTratedMoviments", NeedToProcessNotTratedMoviments);
                NeedToProcessNotTratedTaskMoviments = GetParameter("NeedToProcessNotTratedTaskMoviments", NeedToProcessNotTratedTaskMoviments);
                TimeToKillThread = Convert.ToInt32(GetParameter("TimeToKillThread", TimeToKillThread.ToString()));
                ForceAbort = GetParameter("ForceAbort", ForceAbort);
                TimetrackPortalURL = GetParameter("TimetrackPortalURL", TimetrackPortalURL);
                SaveReportsFiles = GetParameter("SaveReportsFiles", SaveReportsFiles);
                SendAttachEmails = GetParameter("SendAttachEmails", SendAttachEmails);
                ClientSMS = GetParameter("ClientSMS", ClientSMS);
                ProccessReceivedSMS = GetParameter("ProccessReceivedSMS", ProccessReceivedSMS);
                PrimaveraFilename = GetParameter("PrimaveraFilename", PrimaveraFilename);
                PrimaveraFolderLocation = GetParameter("PrimaveraFolderLocation", PrimaveraFolderLocation);
                FolderRenovaExport = GetParameter("FolderRenovaExport", FolderRenovaExport);
                NameFileRenova = GetParameter("NameFileRenova", NameFileRenova);
                MovimentsByCreatedAt = GetParameter("MovimentsByCreatedAt", MovimentsByCreatedAt);
                ConvertCardRenova = GetParameter("ConvertCardRenova", ConvertCardRenova);
                ImportMovementsBeforeExport = GetParameter("ImportMovementsBeforeExport", ImportMovementsBeforeExport);
                NeedNetworkCredentials = GetParameter("NeedNetworkCredentials", NeedNetworkCredentials);
                NetworkCredentialsLogin = GetParameter("NetworkCredentialsLogin", NetworkCredentialsLogin);
                NetworkCredentialsDomain = GetParameter("NetworkCredentialsDomain", NetworkCredentialsDomain);
                NetworkCredentialsPassword = GetParameter("NetworkCredentialsPassword", NetworkCredentialsPassword);
                InfosMULTIFolderLocation = GetParameter("InfosMULTIFolderLocation", InfosMULTIFolderLocation);

                // The devices are rebuilt only when their table changed: a rebuild empties the list a running import goes through.
                if (Logic.Parameters.AllAuxTab.Devices != null && (Logic.Parameters.AllDevices == null || !SameRows(previousDevices, Logic.Parameters.AllAuxTab.Devices)))
                    LoadDevices();
            }
            catch (Exception e)
            {
                Shared.Log.Error($"{(UseCloud ? ClientId : "")} Error loading parameters: " + e.Message, e);
            }
        }

        private static bool SameRows(DataTable previous, DataTable current)
        {
            // A null previous table counts as changed. The caller has already checked that current
            // is not null.
            if (previous == null || previous.Rows.Count != current.Rows.Count)
                return false;
            for (int i = 0; i < current.Rows.Count; i++)
            {
                // Rows are compared by position, every column with Equals. The same rows in a
                // different order count as a change. For example, three rows where one IP differs
                // give false.
                if (!previous.Rows[i].ItemArray.SequenceEqual(current.Rows[i].ItemArray))
                    return false;
            }
            return true;
        }

        private bool GetParameter(string name, bool defaultValue)
        {
            // The default goes to the string overload as its text, and the final conversion is
            // done by Utils.GetBoolFromString with the same default.
            return Utils.GetBoolFromString(GetParameter(name, defaultValue.ToString()), defaultValue);
        }

        private string GetParameter(string name, string defaultValue)
        {
            DataTable parameters = Logic.Parameters.AllAuxTab.Parameters;
            if (parameters != null)
            {
                foreach (DataRow row in parameters.Rows)
                {
                    // A database row wins over appSettings. Names match without regard to case,
                    // and the first matching row is used. A DBNull value gives "" rather than the
                    // default.
                    if (row["name"].ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                        return row["value"].ToString();
                }
            }
            // AppSettings returns null for a missing key, so only then is the default used.
            return ConfigurationManager.AppSettings[name] ?? defaultValue;
        }

        #endregion

        #region Device tasks

        /// <summary>
        /// Sets every enabled device's clock to now.
        /// </summary>
        private void SyncDevicesTime()
        {
            ForEachDevice("Sync devices time", device =>
            {
                // DateTime.Now is read separately for each device, when its turn comes, in the
                // server's local time.
                bool result = device.SetDeviceTime(DateTime.Now);
                // The result is logged only at Debug level, and a device that refuses the time is
                // not tried again.
                Shared.Log.Debug((UseCloud ? ClientId : "") + " Set time of the device " + device.Name + ": " + result.ToString());
            });
        }

        /// <summary>
        /// Sends the tasks (their codes and names) to every enabled device.
        /// </summary>
        private void SendTasksToDevices()
        {
            // The tasks are read once, before any device is connected. If they cannot be read, the
            // pass ends and no device is touched.
            DataTable dtTasks = Logic.DbMethods.getAllTaskManagement();
            if (dtTasks == null)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error reading the tasks to send to the devices");
                return;
            }

            ForEachDevice("Send tasks to devices", device =>
            {
                foreach (DataRow task in dtTasks.Rows)
                {
                    // A task one device refuses is logged, and the remaining tasks are still sent
                    // to that device.
                    if (!device.SetWorkCode(task["code"].ToString(), task["name"].ToString()))
                        Shared.Log.Error((UseCloud ? ClientId : "") + " Error sending the task " + task["code"] + " to the device " + device.Name);
                }
            });
        }

        /// <summary>
        /// Deletes from every enabled device the punches already stored (up to the newest one read from it).
        /// </summary>
        private void DeleteDeviceMovements()
        {
            ForEachDevice("Delete device movements", device =>
            {
                // The same date is passed as both dates below, and it is the lower bound of the
                // clear.
                DateTime minDate = new DateTime(2000, 1, 1);
                DataTable dtMovimentsFromDevice = Logic.DbMethods.GetMovimentsFromDevice(device.IdDevice, false, false, minDate, minDate);
                if (dtMovimentsFromDevice == null || dtMovimentsFromDevice.Rows.Count == 0)
                {
                    Shared.Log.Info((UseCloud ? ClientId : "") + " No movements read from the device " + device.Name + ", nothing deleted");
                    return;
                }

                // The last row is taken as the newest, so the row order of the query decides where
                // the clear stops. Punches newer than lastStored stay on the device for a later
                // read.
                DateTime lastStored = Convert.ToDateTime(dtMovimentsFromDevice.Rows[dtMovimentsFromDevice.Rows.Count - 1]["dwDate"]);
                device.ClearLog(true, minDate, lastStored);
                Shared.Log.Info((UseCloud ? ClientId : "") + " Movements deleted from the device " + device.Name + " up to " + lastStored.ToString("yyyy-MM-dd HH:mm:ss"));
            });
        }

        /// <summary>
        /// Connects to each enabled device, runs the task on it and disconnects; a device that fails is logged and the others go on.
        /// </summary>
        private void ForEachDevice(string taskName, Action<DeviceConnection> task)
        {
            Shared.Log.Info((UseCloud ? ClientId : "") + " Start " + taskName + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            try
            {
                // If an element is not a DeviceConnection, the cast throws and the outer catch
                // ends the pass for all the remaining devices.
                for (int i = 0; i < Logic.Parameters.AllDevices.Count; i++)
                {
                    DeviceConnection device = (DeviceConnection)Logic.Parameters.AllDevices[i];
                    // A disabled device is skipped without being connected.
                    if (!device.Enable)
                        continue;
                    // Tasks due in the same tick run on their own threads over the same clock objects:
                    // one task at a time holds a clock from its connect to its disconnect.
                    lock (device)
                    {
                        try
                        {
                            // A device that is already connected is reused without reconnecting.
                            if (!device.Connected)
                                device.ConnectEthernet();

                            // ConnectEthernet can leave the device disconnected. That device is
                            // then logged at Info level and skipped, not treated as an error.
                            if (device.Connected)
                                task(device);
                            else
                                Shared.Log.Info((UseCloud ? ClientId : "") + " The device " + device.Name + " is not connected.");
                        }
                        catch (Exception e)
                        {
                            Shared.Log.Error((UseCloud ? ClientId : "") + " Error " + taskName + ", device " + device.Name + ": " + e.Message, e);
                        }
                        finally
                        {
                            // The disconnect runs even after a failed task, so every device leaves
                            // the pass disconnected, including one that was already connected
                            // before it.
                            device.Disconnect();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only by errors outside a single device's block, such as a missing device
                // list. These end the pass for every device left.
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error " + taskName + ": " + e.Message, e);
            }
            finally
            {
                // The Finish line is logged whatever happened, so each Start line in the log has a
                // matching Finish.
                Shared.Log.Info((UseCloud ? ClientId : "") + " Finish " + taskName + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        #endregion
    }
}

// The framework namespace the service's files import (no type of it is used by them).
namespace time.track.framework
{
}
