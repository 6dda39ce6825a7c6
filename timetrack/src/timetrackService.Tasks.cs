using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using time.track.framework;
using time.track.logic;
using Shared = time.track.utils.Shared;

namespace time.track
{
    /// <summary>
    /// The exports and imports of the scheduled services (ExecuteServiceTask) and of the worker (ExecuteTasks).
    /// Outside systems: PHC and Eticadata are SQL Server databases (PHC reached with the service row's apiUrl as its connection
    /// string and sqlLogin/sqlPass as its login); Talentia and the SAP web service are HTTP APIs with JSON bodies; SGM, SAP and
    /// Rensanex exchange files in folders. The worker's checks are set by the settings SAPFolder, RensanexFolder, SapWSUrl,
    /// EticadataConnectionString and SgmFolder (empty: the check does nothing); BackupFolder is where the backups go.
    /// </summary>
    partial class timetrackService
    {
        private const string ProcessedFolder = "Processed";

        // The once-a-day checks: the day each last ran.
        private DateTime lastSapWS;
        private DateTime lastImportEticadata;
        private DateTime lastExportTasksSgm;

        // The export helpers, on the account's Logic.
        private Primavera primavera = new Primavera();

        private Renova renova
        {
            get { return new Renova(Logic); }
        }

        #region Scheduled services

        /// <summary>
        /// Runs the export the service's name tells: Primavera, Renova or InfosMULTI.
        /// </summary>
        private void ProcessExportFiles(DataRow serviceRow)
        {
            string name = serviceRow["name"].ToString();
            if (name.IndexOf("Primavera", StringComparison.OrdinalIgnoreCase) >= 0)
                ProcessPrimaveraFiles(Convert.ToInt32(serviceRow["numberDaysBack"]), GetEmployees(serviceRow));
            else if (name.IndexOf("Renova", StringComparison.OrdinalIgnoreCase) >= 0)
                ProcessExportFilesRenova(serviceRow);
            else if (name.IndexOf("Infos", StringComparison.OrdinalIgnoreCase) >= 0)
                ProcessExportFilesInfos(serviceRow);
            else
                Shared.Log.Error((UseCloud ? ClientId : "") + " Export files: no export is named in the service " + name);
        }

        /// <summary>
        /// Writes a full backup of the database into BackupFolder, named after the account (or timetrack) and the moment.
        /// </summary>
        private void BackupDatabase()
        {
            string file = Path.Combine(GetParameter("BackupFolder", ""), (UseCloud ? ClientId : "timetrack") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bak");
            Shared.Log.Info((UseCloud ? ClientId : "") + " Backup database to " + file + ": " + Logic.DbMethods.BackupDatabase(file));
        }

        /// <summary>
        /// The movements of the service's employees from numberDaysBack days ago to now, one line each in the row's file:
        /// number;name;yyyy-MM-dd;HH:mm:ss.
        /// </summary>
        private void ExportMovementsCSV(DataRow serviceRow)
        {
            DateTime startDate = DateTime.Today.AddDays(-Convert.ToInt32(serviceRow["numberDaysBack"]));
            List<string> employees = GetEmployees(serviceRow).Rows.Cast<DataRow>().Select(r => r["idEmployees"].ToString()).ToList();
            DataTable moviments = Logic.DbMethods.GetMovimentsFromIntervalByEmp(employees, startDate, DateTime.Now);

            using (StreamWriter sw = new StreamWriter(serviceRow["fileName"].ToString(), false))
            {
                foreach (DataRow moviment in moviments.Rows)
                {
                    DateTime date = Convert.ToDateTime(moviment["date"]);
                    sw.WriteLine(moviment["number"] + ";" + moviment["name"] + ";" + date.ToString("yyyy-MM-dd") + ";" + date.ToString("HH:mm:ss"));
                }
            }
            Logic.DbMethods.AddServiceTask(serviceRow["idCloudService"].ToString(), true);
            Shared.Log.Info((UseCloud ? ClientId : "") + " Exported " + moviments.Rows.Count + " movements to " + serviceRow["fileName"]);
        }

        /// <summary>
        /// The employees Talentia holds (GET apiUrl/employees: number, name, email) are added or updated by their HR number.
        /// </summary>
        private void ImportEmployeesTalentia(DataRow serviceRow)
        {
            RestClient client = new RestClient(serviceRow["apiUrl"].ToString()) { Authenticator = new HttpBasicAuthenticator(serviceRow["sqlLogin"].ToString(), serviceRow["sqlPass"].ToString()) };
            IRestResponse response = client.Execute(new RestRequest("employees", Method.GET));
            if (!response.IsSuccessful)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error reading the employees of Talentia: " + (int)response.StatusCode + " " + response.ErrorMessage);
                return;
            }

            int count = ImportEmployees(JsonConvert.DeserializeObject<DataTable>(response.Content), "number", "name", "email");
            Shared.Log.Info((UseCloud ? ClientId : "") + " Employees imported from Talentia: " + count);
        }

        /// <summary>
        /// Sends Talentia (POST url/movements) the employees' movements from yesterday's start to now: number and date (yyyy-MM-ddTHH:mm:ss) of each.
        /// </summary>
        private void TalentiaExportMovements(string url, string login, string pass, DataTable dtEmployees)
        {
            List<string> employees = dtEmployees.Rows.Cast<DataRow>().Select(r => r["idEmployees"].ToString()).ToList();
            DataTable moviments = Logic.DbMethods.GetMovimentsFromIntervalByEmp(employees, DateTime.Today.AddDays(-1), DateTime.Now);

            var body = moviments.Rows.Cast<DataRow>().Select(m => new { number = m["number"].ToString(), date = Convert.ToDateTime(m["date"]).ToString("yyyy-MM-ddTHH:mm:ss") });
            RestRequest request = new RestRequest("movements", Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);

            RestClient client = new RestClient(url) { Authenticator = new HttpBasicAuthenticator(login, pass) };
            IRestResponse response = client.Execute(request);
            if (response.IsSuccessful)
                Shared.Log.Info((UseCloud ? ClientId : "") + " Movements sent to Talentia: " + moviments.Rows.Count);
            else
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error sending the movements to Talentia: " + (int)response.StatusCode + " " + response.ErrorMessage);
        }

        /// <summary>
        /// PHC's tasks (u_tasks: code, name) are added to the tasks, or rename the task of the same code.
        /// </summary>
        private void ImportPhcTasks(DataRow serviceRow)
        {
            int count = 0;
            foreach (DataRow row in PhcQuery(serviceRow, "SELECT code, name FROM u_tasks").Rows)
            {
                DataTable dtTask = Logic.DbMethods.getTaskManagementByCode(row["code"].ToString());
                string idTaskManagement = dtTask.Rows.Count > 0 ? dtTask.Rows[0]["idTaskManagement"].ToString() : "-1";
                string barcodeNumber = dtTask.Rows.Count > 0 ? dtTask.Rows[0]["barcodeNumber"].ToString() : "";
                string idCostCenter = dtTask.Rows.Count > 0 ? dtTask.Rows[0]["idCostCenter"].ToString() : "";
                int indexType = dtTask.Rows.Count > 0 ? Convert.ToInt32(dtTask.Rows[0]["taskManagementIndexType"]) : 0;
                double indexValue = dtTask.Rows.Count > 0 ? Convert.ToDouble(dtTask.Rows[0]["taskManagementIndexValue"]) : 0;

                if (Logic.DbMethods.AddOrUpdateTaskManagement(idTaskManagement, row["code"].ToString(), row["name"].ToString(), "", 0, barcodeNumber, "", "", "", 0, 0,
                    indexType, indexValue, idCostCenter, "", "", DateTime.Now, "", "", null, "", "", "", "", "", "", "", "", "", "", false) != "-1")
                    count++;
            }
            Shared.Log.Info((UseCloud ? ClientId : "") + " Tasks imported from PHC: " + count);
        }

        /// <summary>
        /// PHC's machines (u_machines: code, name) are added to the machines, or rename the machine of the same code.
        /// </summary>
        private void ImportPhcMachines(DataRow serviceRow)
        {
            int count = 0;
            foreach (DataRow row in PhcQuery(serviceRow, "SELECT code, name FROM u_machines").Rows)
            {
                if (Logic.DbMethods.AddOrUpdateMachine(row["code"].ToString(), row["name"].ToString()) != "-1")
                    count++;
            }
            Shared.Log.Info((UseCloud ? ClientId : "") + " Machines imported from PHC: " + count);
        }

        /// <summary>
        /// Who may use the canteen, from PHC (u_canteenemployees: number, lunchAllowed, lunchEntryAllowed), set on the employees of those numbers.
        /// </summary>
        private void ImportPhcEmployeesCanteen(DataRow serviceRow)
        {
            int count = 0;
            foreach (DataRow row in PhcQuery(serviceRow, "SELECT number, lunchAllowed, lunchEntryAllowed FROM u_canteenemployees").Rows)
            {
                if (Logic.DbMethods.UpdateEmployeeCanteen(Convert.ToInt32(row["number"]), Convert.ToBoolean(row["lunchAllowed"]), Convert.ToBoolean(row["lunchEntryAllowed"])) > 0)
                    count++;
            }
            Shared.Log.Info((UseCloud ? ClientId : "") + " Canteen employees imported from PHC: " + count);
        }

        /// <summary>
        /// The canteen payments PHC holds (u_canteenpayments: number, paymentDate): the date each employee has paid the canteen up to.
        /// </summary>
        private void ImportPhcCanteen(DataRow serviceRow)
        {
            int count = 0;
            foreach (DataRow row in PhcQuery(serviceRow, "SELECT number, paymentDate FROM u_canteenpayments").Rows)
            {
                if (Logic.DbMethods.UpdateEmployeePaymentDate(Convert.ToInt32(row["number"]), Convert.ToDateTime(row["paymentDate"])) > 0)
                    count++;
            }
            Shared.Log.Info((UseCloud ? ClientId : "") + " Canteen payments imported from PHC: " + count);
        }

        /// <summary>
        /// The canteen meals not exported yet go to PHC (u_canteenmeals: number, date) and are marked exported.
        /// </summary>
        private void ExportPhcCanteen(DataRow serviceRow)
        {
            DataTable meals = Logic.DbMethods.GetCanteenMovimentsToExport();
            foreach (DataRow meal in meals.Rows)
            {
                SqlHelper.ExecuteNonQuery(PhcConnectionString(serviceRow), CommandType.Text, "SET DATEFORMAT ymd INSERT INTO u_canteenmeals (number, date) VALUES (@number, @date)",
                    new SqlParameter("@number", meal["number"]), new SqlParameter("@date", Utils.DateTimeToString(Convert.ToDateTime(meal["date"]))));
                Logic.DbMethods.UpdateCanteenMovimentExported(meal["idCanteenMoviments"].ToString());
            }
            Shared.Log.Info((UseCloud ? ClientId : "") + " Canteen meals exported to PHC: " + meals.Rows.Count);
        }

        /// <summary>
        /// The task periods that ended from numberDaysBack days ago to now, to the row's file for SGM.
        /// </summary>
        private void ExportTasksSgm(DataRow serviceRow)
        {
            WriteTasksSgm(serviceRow["fileName"].ToString(), DateTime.Today.AddDays(-Convert.ToInt32(serviceRow["numberDaysBack"])), DateTime.Now);
            Logic.DbMethods.AddServiceTask(serviceRow["idCloudService"].ToString(), true);
        }

        private string PhcConnectionString(DataRow serviceRow)
        {
            return new SqlConnectionStringBuilder(serviceRow["apiUrl"].ToString()) { UserID = serviceRow["sqlLogin"].ToString(), Password = serviceRow["sqlPass"].ToString() }.ConnectionString;
        }

        private DataTable PhcQuery(DataRow serviceRow, string sql)
        {
            return SqlHelper.ExecuteDataset(PhcConnectionString(serviceRow), CommandType.Text, sql).Tables[0];
        }

        #endregion

        #region Worker checks

        /// <summary>
        /// Imports the SAP files dropped in SAPFolder, with the SAP pages' formats; the kind of a file is the start of its name:
        /// Departments, EmployeesDepartments, Schedules, Scales, EmployeesScales (imported in that order). Each file read goes to the Processed folder.
        /// </summary>
        private void CheckFolderSAP()
        {
            string folder = GetParameter("SAPFolder", "");
            if (folder == "" || !Directory.Exists(folder))
                return;

            try
            {
                var kinds = new List<KeyValuePair<string, Func<string, int>>>
                {
                    new KeyValuePair<string, Func<string, int>>("Departments", path => sap.importDataTableDepartments(sap.importFileDepartments(path))),
                    new KeyValuePair<string, Func<string, int>>("EmployeesDepartments", path => sap.importDataTableEmployeesDepartment(sap.importFileEmployeesDepartment(path))),
                    new KeyValuePair<string, Func<string, int>>("Schedules", path => sap.importDataTableSchedules(sap.importFileSchedules(path))),
                    new KeyValuePair<string, Func<string, int>>("Scales", path => sap.importDataTableScales(sap.importFileScales(path))),
                    new KeyValuePair<string, Func<string, int>>("EmployeesScales", path => sap.importDataTableEmployeesScales(sap.importFileEmployeesScales(path))),
                };
                string[] files = Directory.GetFiles(folder);
                foreach (var kind in kinds)
                {
                    foreach (string file in files.Where(f => Path.GetFileName(f).StartsWith(kind.Key, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f))
                    {
                        Shared.Log.Info((UseCloud ? ClientId : "") + " SAP file " + file + " imported: " + kind.Value(file));
                        MoveToProcessed(file);
                    }
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error importing the SAP files: " + e.Message, e);
            }
        }

        /// <summary>
        /// Imports the employees of the Excel files (.xls, .xlsx) dropped in RensanexFolder: from the first sheet's second row on,
        /// number, name and email in the first three columns, added or updated by their HR number. Each file read goes to the Processed folder.
        /// </summary>
        private void CheckRensanexExcel()
        {
            string folder = GetParameter("RensanexFolder", "");
            if (folder == "" || !Directory.Exists(folder))
                return;

            try
            {
                foreach (string file in Directory.GetFiles(folder, "*.xls*"))
                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("number");
                    dt.Columns.Add("name");
                    dt.Columns.Add("email");
                    using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read))
                    using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        reader.Read();
                        while (reader.Read())
                        {
                            if (reader.GetValue(0) != null)
                                dt.Rows.Add(Convert.ToString(reader.GetValue(0)), Convert.ToString(reader.GetValue(1)), Convert.ToString(reader.GetValue(2)));
                        }
                    }
                    Shared.Log.Info((UseCloud ? ClientId : "") + " Rensanex file " + file + ", employees imported: " + ImportEmployees(dt, "number", "name", "email"));
                    MoveToProcessed(file);
                }
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error importing the Rensanex files: " + e.Message, e);
            }
        }

        /// <summary>
        /// Once a day: the employees of the SAP web service (GET SapWSUrl/employees: number, name, email) are added or updated by their HR number.
        /// </summary>
        private void CheckSapWS()
        {
            string url = GetParameter("SapWSUrl", "");
            if (url == "" || lastSapWS.Date == DateTime.Today)
                return;

            try
            {
                lastSapWS = DateTime.Now;
                IRestResponse response = new RestClient(url).Execute(new RestRequest("employees", Method.GET));
                if (!response.IsSuccessful)
                {
                    Shared.Log.Error((UseCloud ? ClientId : "") + " Error reading the employees of the SAP web service: " + (int)response.StatusCode + " " + response.ErrorMessage);
                    return;
                }
                Shared.Log.Info((UseCloud ? ClientId : "") + " Employees imported from the SAP web service: " +
                    ImportEmployees(JsonConvert.DeserializeObject<DataTable>(response.Content), "number", "name", "email"));
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error importing from the SAP web service: " + e.Message, e);
            }
        }

        /// <summary>
        /// Once a day: the employees of the Eticadata database (Funcionarios: Codigo, Nome, Email) are added or updated by their HR number.
        /// </summary>
        private void CheckImportEticadata()
        {
            string connectionString = GetParameter("EticadataConnectionString", "");
            if (connectionString == "" || lastImportEticadata.Date == DateTime.Today)
                return;

            try
            {
                lastImportEticadata = DateTime.Now;
                DataTable dt = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "SELECT Codigo, Nome, Email FROM Funcionarios").Tables[0];
                Shared.Log.Info((UseCloud ? ClientId : "") + " Employees imported from Eticadata: " + ImportEmployees(dt, "Codigo", "Nome", "Email"));
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error importing from Eticadata: " + e.Message, e);
            }
        }

        /// <summary>
        /// Once a day: the task periods that ended yesterday, to SgmFolder\Tasks_yyyyMMdd.csv (the day's date).
        /// </summary>
        private void CheckExportTaksSGM()
        {
            string folder = GetParameter("SgmFolder", "");
            if (folder == "" || lastExportTasksSgm.Date == DateTime.Today)
                return;

            try
            {
                lastExportTasksSgm = DateTime.Now;
                DateTime yesterday = DateTime.Today.AddDays(-1);
                WriteTasksSgm(Path.Combine(folder, "Tasks_" + yesterday.ToString("yyyyMMdd") + ".csv"), yesterday, DateTime.Today.AddSeconds(-1));
            }
            catch (Exception e)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error exporting the tasks to SGM: " + e.Message, e);
            }
        }

        #endregion

        /// <summary>
        /// The SGM file of task periods: one line each, task code;employee number;start;end (yyyy-MM-dd HH:mm:ss).
        /// </summary>
        private void WriteTasksSgm(string fileName, DateTime startDate, DateTime endDate)
        {
            DataTable tasks = Logic.DbMethods.GetTaskManagementEmployeesMovementsEnded(startDate, endDate);
            using (StreamWriter sw = new StreamWriter(fileName, false))
            {
                foreach (DataRow task in tasks.Rows)
                {
                    sw.WriteLine(task["code"] + ";" + task["number"] + ";" + Convert.ToDateTime(task["startDate"]).ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                        Convert.ToDateTime(task["endDate"]).ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }
            Shared.Log.Info((UseCloud ? ClientId : "") + " Tasks exported to SGM (" + fileName + "): " + tasks.Rows.Count);
        }

        /// <summary>
        /// Adds or updates each row's employee by his HR number (with his name and email); returns how many were written.
        /// </summary>
        private int ImportEmployees(DataTable dt, string numberColumn, string nameColumn, string emailColumn)
        {
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                if (Logic.DbMethods.ImportEmployeeSAP(row[numberColumn].ToString(), row[nameColumn].ToString(), row[emailColumn].ToString()) != "-1")
                    count++;
            }
            return count;
        }

        private void MoveToProcessed(string file)
        {
            string processed = Path.Combine(Path.GetDirectoryName(file), ProcessedFolder);
            Directory.CreateDirectory(processed);
            string target = Path.Combine(processed, Path.GetFileName(file));
            if (File.Exists(target))
                File.Delete(target);
            File.Move(file, target);
        }
    }
}
