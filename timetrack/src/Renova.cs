using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using time.track.logic;

namespace time.track.framework
{
    /// <summary>
    /// The movements file of the Renova system: one fixed-width line a movement, without separators:
    /// device code (4, zero-padded on the left), card (12, padded by the caller), E (entry) or S (exit), date yyMMdd, time HHmmss.
    /// </summary>
    public class Renova
    {
        public const int DeviceWidth = 4;

        private readonly Logic _logic;

        public Renova(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// The employee's movements dated in the interval: codeDevice, movimentTypeRenova, date.
        /// </summary>
        public DataTable getMoviments(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return ToRenova(_logic.DbMethods.GetMovimentsFromIntervalByEmp(new List<string> { idEmployee }, startDate, endDate));
        }

        /// <summary>
        /// The employee's movements created from startDate on: codeDevice, movimentTypeRenova, date.
        /// </summary>
        public DataTable getMovimentsByCreatedDate(string idEmployee, DateTime startDate)
        {
            return ToRenova(_logic.DbMethods.GetMovimentsFromIntervalByCreatedAt(new List<string> { idEmployee }, startDate, DateTime.Now));
        }

        private DataTable ToRenova(DataTable moviments)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("codeDevice", typeof(string));
            dt.Columns.Add("movimentTypeRenova", typeof(string));
            dt.Columns.Add("date", typeof(DateTime));

            DataTable devices = _logic.Parameters.AllAuxTab.Devices;
            foreach (DataRow moviment in moviments.Rows)
            {
                DataRow[] device = devices.Select("idDevices = '" + moviment["device"] + "'");
                dt.Rows.Add(device.Length > 0 ? device[0]["code"].ToString() : "", Utils.IsEntryMovement(moviment["movimentType"].ToString(), false) ? "E" : "S", moviment["date"]);
            }
            return dt;
        }

        /// <summary>
        /// Writes the movements (device, card, entryExit, date, time) to the file, replacing it.
        /// </summary>
        public void generateFileRenova(string path, DataTable dt)
        {
            using (StreamWriter sw = new StreamWriter(path, false))
            {
                foreach (DataRow row in dt.Rows)
                {
                    sw.WriteLine(row["device"].ToString().PadLeft(DeviceWidth, '0') + row["card"] + row["entryExit"] + row["date"] + row["time"]);
                }
            }
        }
    }
}
