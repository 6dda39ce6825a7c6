// Stand-in for the clocks' DeviceConnection (the makers' SDKs can't be had here).
// A clock is a file of punches named by its address (<address>.txt) in the folder of the setting
// DevicesFolder (default "Devices" beside the program); what is done to the clock (connect, time set,
// logs cleared, relay opened, tasks sent) is appended to <address>.log beside it.
// A punch is one line: enrollNumber,yyyy-MM-dd HH:mm:ss[,inOutMode[,verifyMode[,workCode]]].
// A clock whose punch file (or folder) is missing can't be connected, as an unreachable one.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DeviceConnections
{
    public class DeviceConnection
    {
        public enum TimeTrackDevicesType
        {
            ZK,
            ZKNew,
            ZKNewWorkCode,
            ZKUSB_v10,
            ZKiFaceConnector,
            ZKInBio,
            ZKUniversalConnector,
            ZKUniversal,
            USBACE,
            USBProx,
            USBArFace,
            USBArFaceSupremaTCP,
            Anviz,
            Suprema,
            PC,
            Mobile,
            Synel,
            KMTronic
        }

        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        // Punches already handed out by GetNewRecords.
        private int recordsRead;

        public DeviceConnection(TimeTrackDevicesType type, string idDevice, string name, string ip, bool enable, bool isTimeDevice, bool isAdms, bool deleteMovimentsAfterImport)
        {
            TimeTrackDeviceType = type;
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Enable = enable;
            IsTimeDevice = isTimeDevice;
            IsAdms = isAdms;
            DeleteMovimentsAfterImport = deleteMovimentsAfterImport;
        }

        public TimeTrackDevicesType TimeTrackDeviceType { get; }
        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public bool Enable { get; set; }
        public bool Connected { get; set; }
        public bool IsTimeDevice { get; }
        public bool IsAdms { get; }
        public bool DeleteMovimentsAfterImport { get; }

        private static string Folder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["DevicesFolder"];
                if (string.IsNullOrEmpty(folder))
                    folder = "Devices";
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            }
        }

        // Clocks without a network address (USB) are named by their id.
        private string Address
        {
            get { return string.IsNullOrEmpty(Ip) ? IdDevice : Ip; }
        }

        private string PunchesFile
        {
            get { return Path.Combine(Folder, Address + ".txt"); }
        }

        private void WriteLog(string action)
        {
            File.AppendAllText(Path.Combine(Folder, Address + ".log"), DateTime.Now.ToString(DateFormat) + " " + action + Environment.NewLine);
        }

        public bool ConnectEthernet()
        {
            Connected = File.Exists(PunchesFile);
            if (Connected)
                WriteLog("connected");
            return Connected;
        }

        public void Disconnect()
        {
            if (Connected)
                WriteLog("disconnected");
            Connected = false;
        }

        public void InitSDK()
        {
        }

        /// <summary>
        /// Opens the relay for the given seconds; false when the clock is not connected.
        /// </summary>
        public bool UnlockDoor(int seconds, int relay)
        {
            if (!Connected)
                return false;
            WriteLog("relay " + relay + " opened for " + seconds + " s");
            return true;
        }

        /// <summary>
        /// Status 6 is the number of punches the clock holds; any other status is 0.
        /// </summary>
        public int GetDeviceStatus(int status)
        {
            if (!Connected || status != 6)
                return 0;
            return ReadPunches().Count;
        }

        /// <summary>
        /// All punches, or only those between dateInitial and dateFinal when filterPeriod is set.
        /// </summary>
        public DataTable GetGeneralLogData(bool filterPeriod, DateTime dateInitial, DateTime dateFinal)
        {
            return ToTable(ReadPunches().Where(p => !filterPeriod || InPeriod(p, dateInitial, dateFinal)));
        }

        /// <summary>
        /// The punches added since the last call.
        /// </summary>
        public DataTable GetNewRecords()
        {
            List<string[]> punches = ReadPunches();
            if (recordsRead > punches.Count)
                recordsRead = 0;
            DataTable table = ToTable(punches.Skip(recordsRead));
            recordsRead = punches.Count;
            return table;
        }

        /// <summary>
        /// Deletes all the punches, or only those between dateInitial and dateFinal when filterPeriod is set.
        /// </summary>
        public void ClearLog(bool filterPeriod, DateTime dateInitial, DateTime dateFinal)
        {
            if (!Connected)
                return;
            List<string[]> kept = ReadPunches().Where(p => filterPeriod && !InPeriod(p, dateInitial, dateFinal)).ToList();
            File.WriteAllLines(PunchesFile, kept.Select(p => string.Join(",", p)));
            recordsRead = 0;
            WriteLog(filterPeriod ? "logs cleared from " + dateInitial.ToString(DateFormat) + " to " + dateFinal.ToString(DateFormat) : "logs cleared");
        }

        /// <summary>
        /// Sets the clock's date and time; false when the clock is not connected.
        /// </summary>
        public bool SetDeviceTime(DateTime date)
        {
            if (!Connected)
                return false;
            WriteLog("time set to " + date.ToString(DateFormat));
            return true;
        }

        /// <summary>
        /// Stores a work code (task) on the clock; false when the clock is not connected.
        /// </summary>
        public bool SetWorkCode(string code, string name)
        {
            if (!Connected)
                return false;
            WriteLog("task " + code + " " + name + " sent");
            return true;
        }

        private List<string[]> ReadPunches()
        {
            if (!File.Exists(PunchesFile))
                return new List<string[]>();
            return File.ReadAllLines(PunchesFile)
                .Where(line => line.Trim() != "" && !line.StartsWith("#"))
                .Select(line => line.Split(',').Select(field => field.Trim()).ToArray())
                .ToList();
        }

        private static bool InPeriod(string[] punch, DateTime dateInitial, DateTime dateFinal)
        {
            DateTime date = DateTime.ParseExact(punch[1], DateFormat, CultureInfo.InvariantCulture);
            return date >= dateInitial && date <= dateFinal;
        }

        private static DataTable ToTable(IEnumerable<string[]> punches)
        {
            DataTable table = new DataTable();
            table.Columns.Add("dwEnrollNumber", typeof(int));
            table.Columns.Add("dwVerifyMode", typeof(int));
            table.Columns.Add("dwInOUTMode", typeof(int));
            table.Columns.Add("dwWorkCode", typeof(string));
            table.Columns.Add("dwDate", typeof(DateTime));
            table.Columns.Add("doorID", typeof(string));
            table.Columns.Add("tnaEvent", typeof(int));
            table.Columns.Add("eventType", typeof(string));

            foreach (string[] punch in punches)
            {
                table.Rows.Add(Convert.ToInt32(punch[0]),
                    punch.Length > 3 ? Convert.ToInt32(punch[3]) : 1,
                    punch.Length > 2 ? Convert.ToInt32(punch[2]) : 0,
                    punch.Length > 4 ? punch[4] : "0",
                    DateTime.ParseExact(punch[1], DateFormat, CultureInfo.InvariantCulture),
                    "1", -1, "0");
            }
            return table;
        }
    }
}
