/*
 * Moves SAP flat files into and out of the time-tracking data. For each import, an UploadFile
 * handler saves the posted file under tempPath, parses it into a DataTable held in a page field
 * (dtExcel10 to dtExcel15) and shows it in a grid. The matching ButtonImport click handler then
 * passes that same field to an import method, records a four-language system audit and reports the
 * count. The employee and vacation files are parsed here by fixed-width offsets, and vacations are
 * written one day at a time; the other formats are parsed and imported through sap. For export,
 * ButtonImport8_Click gathers rows for the employees selected in TreeDeps into _finalresult24, and
 * ButtonCreate_Click writes them to a file under Downloads; ButtonImport9_Click does the same
 * gathering over a date range into _finalresult25. Each second step reads only the table the first
 * step left, so the upload or gather must come before its import or create button.
 */
using DevExpress.Web;
using DevExpress.Web.ASPxTreeList;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace time.track_portal.ImportExport
{
    using Resources = time.track.logic.Resources;
    using Shared = time.track.logic.Shared;

    public partial class SAP : BasePage
    {
        /// <summary>
        /// Sends the employee table that UploadFile2 left in dtExcel10 to importDataTable2. If no
        /// file was parsed (the field is null), nothing happens; an empty table shows a hint to
        /// reload instead. The audit entry and the success message appear only when
        /// importDataTable2 does not return -1. Any exception is logged and shown as the generic
        /// import error alert.
        /// </summary>
        protected void ButtonImport2_Click(object sender, EventArgs e)
        {
            //Codigo que importa os dados para a base de dados
            //Conectar-se ao logic.dll que tem as funções
            try
            {
                if (dtExcel10 != null)
                {
                    //Sem resultados
                    if (dtExcel10.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereArentEmployeesToSynchronizeUseTheRefreshButton, "Error", "");
                        return;
                    }
                    else
                    {
                        int count = importDataTable2(dtExcel10);
                        if (count != -1)
                        {
                            // Each of the four audit texts is the ImportFileIntegration template
                            // in one language (PT, EN, FR, ES), filled with the SAPImportEmployees
                            // label in the same language. The four texts go to addSystemAudit
                            // together with the IdUser of UserAutentication and the "Portal"
                            // origin.
                            string txt1 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "PT"), Shared.Rm_GetString("SAPImportEmployees", "PT"));
                            string txt2 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "EN"), Shared.Rm_GetString("SAPImportEmployees", "EN"));
                            string txt3 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "FR"), Shared.Rm_GetString("SAPImportEmployees", "FR"));
                            string txt4 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "ES"), Shared.Rm_GetString("SAPImportEmployees", "ES"));
                            TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                               TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                            // The parts are joined with spaces: a count of 12 reads as the
                            // WereImported text, then 12, then the Employees text, then an
                            // exclamation mark.
                            ShowAlertBox(Resources.Localization.Resx.WereImported + " " + count.ToString() + " " + Resources.Localization.Resx.Employees + "!",
                               "Success", "");
                        }
                    }
                }
            }
            catch (Exception er)
            {
                time.track.utils.Shared.Log.Error("Error import employees from SAP!", er);
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }

        /// <summary>
        /// Handles the upload for the employee import. Path.GetFileName drops any directory part
        /// sent by the browser, so the file is saved directly in tempPath, and a later upload with
        /// the same name uses the same path.
        /// </summary>
        protected void UploadFile2(object sender, EventArgs e)
        {
            if (!FileUpload1.HasFile)
                return;
            string fileName = Path.GetFileName(FileUpload1.FileName);
            string savePath = tempPath + "\\" + fileName;
            FileUpload1.SaveAs(savePath);

            // The label and the import button are switched on before parsing. The catch below
            // turns the button off again, so it stays enabled only when a table was parsed and
            // bound.
            Label2.Visible = true;
            ASPxButton1.Enabled = true;
            try
            {
                // If any line fails to parse (for example, a line shorter than 260 characters),
                // the exception leaves importFile. The grid is then not rebound and dtExcel10 is
                // reset to null, so the import button handler does nothing.
                dtExcel10 = importFile(savePath);
                ASPxGridView2.DataSource = dtExcel10;
                ASPxGridView2.DataBind();
                ASPxGridView2.Visible = true;

            }
            catch (Exception errorImport)
            {
                time.track.utils.Shared.Log.Error("Error import employees from SAP: " + errorImport.Message, errorImport);
                dtExcel10 = null;
                ASPxButton1.Enabled = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }
        /// <summary>
        /// Reads a fixed-width employee file into a table of four string columns, one record per
        /// non-empty line. The offsets are: number at 0 for 8 characters, name at 8 for 80, email
        /// at 210 for 50, and superior number at 492 for 8. Every non-empty line must be at least
        /// 260 characters long, or Substring throws and the whole parse fails; only the superior
        /// field may be missing.
        /// </summary>
        public DataTable importFile(string path)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("number", typeof(string));
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("email", typeof(string));
            dt.Columns.Add("numberSuperior", typeof(string));
            if (dt != null)
            {
                dt.Rows.Clear();
            }

            // Lines are decoded as ISO-8859-1, a single-byte encoding, so the character offsets
            // below match byte positions within each line.
            using (StreamReader sr = new StreamReader(path, System.Text.Encoding.GetEncoding("iso-8859-1")))
            {
                string fileLine;
                while ((fileLine = sr.ReadLine()) != null)
                {
                    // Blank lines are skipped here rather than reaching the offsets below, which
                    // would throw on them.
                    if (fileLine.Length > 0)
                    {
                        // The number is stored with its padding, while the name, email and
                        // superior number are trimmed when stored.
                        string number  = fileLine.Substring(0, 8);
                        string name    = fileLine.Substring(8, 80);
                        string email   = fileLine.Substring(210, 50);
                        string numberR;
                        // A line of, say, 300 characters has no superior field, so Substring
                        // throws and the superior number becomes an empty string instead of
                        // failing the line. A line of 492 to 499 characters also ends up here,
                        // because all 8 characters must be present.
                        try
                        {
                            numberR = fileLine.Substring(492, 8);
                        }
                        catch
                        {
                            numberR = "";
                        }

                        // Adds an empty row, then fills it by column name through the last index,
                        // which is always the row just added.
                        dt.Rows.Add();
                        dt.Rows[dt.Rows.Count - 1]["number"] = number;
                        dt.Rows[dt.Rows.Count - 1]["name"] = name.Trim();
                        dt.Rows[dt.Rows.Count - 1]["email"] = email.Trim();
                        dt.Rows[dt.Rows.Count - 1]["numberSuperior"] = numberR.Trim();
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Follows the same flow as the employee import, for the schedule table in dtExcel11.
        /// sap.importDataTableScales does the import, and the audit and success message follow
        /// without any check on the returned count.
        /// </summary>
        protected void ButtonImport3_Click(object sender, EventArgs e)
        {
            //Codigo que importa os dados para a base de dados
            //Conectar-se ao logic.dll que tem as funções
            try
            {
                if (dtExcel11 != null)
                {
                    //Sem resultados
                    if (dtExcel11.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereAreNoSyncSchedulesUseTheUpdateButton, "Error", "");

                        return;
                    }
                    else
                    {
                        int count = sap.importDataTableScales(dtExcel11);

                        string txt1 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "PT"), Shared.Rm_GetString("SAPImportScales", "PT"));
                        string txt2 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "EN"), Shared.Rm_GetString("SAPImportScales", "EN"));
                        string txt3 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "FR"), Shared.Rm_GetString("SAPImportScales", "FR"));
                        string txt4 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "ES"), Shared.Rm_GetString("SAPImportScales", "ES"));
                        TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                           TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                        ShowAlertBox(Resources.Localization.Resx.WereImported + " " + count.ToString() + "!", "Success", "");
                    }
                }
            }
            catch (Exception er)
            {
                time.track.utils.Shared.Log.Error("Error import schedules from SAP!", er);
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }

        /// <summary>
        /// Uploads the schedule file. It is saved and shown like the employee file but parsed by
        /// sap.importFileScales into dtExcel11. On failure the field is cleared and ASPxButton2 is
        /// disabled.
        /// </summary>
        protected void UploadFile3(object sender, EventArgs e)
        {
            if (!FileUpload2.HasFile)
                return;
            string fileName = Path.GetFileName(FileUpload2.FileName);
            string savePath = tempPath + "\\" + fileName;
            FileUpload2.SaveAs(savePath);

            Label3.Visible = true;
            ASPxButton2.Enabled = true;
            try
            {
                dtExcel11 = sap.importFileScales(savePath);
                ASPxGridView3.DataSource = dtExcel11;
                ASPxGridView3.DataBind();
                ASPxGridView3.Visible = true;

            }
            catch (Exception errorImport)
            {
                time.track.utils.Shared.Log.Error("Error import employees from SAP: " + errorImport.Message, errorImport);
                dtExcel11 = null;
                ASPxButton2.Enabled = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }


        /// <summary>
        /// Imports the employee-schedule table in dtExcel12 through
        /// sap.importDataTableEmployeesScales, then audits with the SAPImportEmployeesScales label
        /// and shows the returned count.
        /// </summary>
        protected void ButtonImport4_Click(object sender, EventArgs e)
        {
            //Codigo que importa os dados para a base de dados
            //Conectar-se ao logic.dll que tem as funções
            try
            {
                if (dtExcel12 != null)
                {
                    //Sem resultados
                    if (dtExcel12.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereAreNoEmployeeScalesToSynchronizeUseTheRefreshButton, "Error", "");

                        return;
                    }
                    else
                    {
                        int count = sap.importDataTableEmployeesScales(dtExcel12);

                        string txt1 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "PT"), Shared.Rm_GetString("SAPImportEmployeesScales", "PT"));
                        string txt2 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "EN"), Shared.Rm_GetString("SAPImportEmployeesScales", "EN"));
                        string txt3 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "FR"), Shared.Rm_GetString("SAPImportEmployeesScales", "FR"));
                        string txt4 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "ES"), Shared.Rm_GetString("SAPImportEmployeesScales", "ES"));
                        TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                           TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                        ShowAlertBox(Resources.Localization.Resx.WereImported + " " + count.ToString() + "!", "Success", "");
                    }
                }
            }
            catch (Exception er)
            {
                time.track.utils.Shared.Log.Error("Error import schedules from SAP!", er);
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }

        /// <summary>
        /// Uploads the employee-schedule file into dtExcel12 through sap.importFileEmployeesScales;
        /// a parse error clears the field and disables ASPxButton3.
        /// </summary>
        protected void UploadFile4(object sender, EventArgs e)
        {
            if (!FileUpload3.HasFile)
                return;
            string fileName = Path.GetFileName(FileUpload3.FileName);
            string savePath = tempPath + "\\" + fileName;
            FileUpload3.SaveAs(savePath);

            Label4.Visible = true;
            ASPxButton3.Enabled = true;
            try
            {
                dtExcel12 = sap.importFileEmployeesScales(savePath);
                ASPxGridView4.DataSource = dtExcel12;
                ASPxGridView4.DataBind();
                ASPxGridView4.Visible = true;

            }
            catch (Exception errorImport)
            {
                time.track.utils.Shared.Log.Error("Error import employees from SAP: " + errorImport.Message, errorImport);
                dtExcel12 = null;
                ASPxButton3.Enabled = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }


        /// <summary>
        /// Imports the department table in dtExcel13 through sap.importDataTableDepartments and
        /// audits with the SAPImportDepartments label.
        /// </summary>
        protected void ButtonImport5_Click(object sender, EventArgs e)
        {
            //Codigo que importa os dados para a base de dados
            //Conectar-se ao logic.dll que tem as funções
            try
            {
                if (dtExcel13 != null)
                {
                    //Sem resultados
                    if (dtExcel13.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereAreNoSyncDepartmentsUseTheUpdateButton, "Error", "");

                        return;
                    }
                    else
                    {
                        int count = sap.importDataTableDepartments(dtExcel13);
                        string txt1 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "PT"), Shared.Rm_GetString("SAPImportDepartments", "PT"));
                        string txt2 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "EN"), Shared.Rm_GetString("SAPImportDepartments", "EN"));
                        string txt3 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "FR"), Shared.Rm_GetString("SAPImportDepartments", "FR"));
                        string txt4 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "ES"), Shared.Rm_GetString("SAPImportDepartments", "ES"));
                        TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                           TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                        ShowAlertBox(Resources.Localization.Resx.WereImported + " " + count.ToString() + "!", "Success", "");
                    }
                }
            }
            catch (Exception er)
            {
                time.track.utils.Shared.Log.Error("Error import scales from SAP!", er);
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
            // Reloads the department list from the database into Parameters.AllAuxTab.Departments,
            // then calls LoadListDepartments. This runs after a successful import, after a caught
            // error and when dtExcel13 is null, but not after the early return for an empty table.
            TimeTrackLogic.Logic.Parameters.AllAuxTab.Departments = TimeTrackLogic.Logic.DbMethods.getAllDepartments(TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser);
            TimeTrackLogic.Logic.Parameters.LoadListDepartments();
        }

        /// <summary>
        /// Uploads the department file into dtExcel13 through sap.importFileDepartments; a failure
        /// clears the field and disables ASPxButton4.
        /// </summary>
        protected void UploadFile5(object sender, EventArgs e)
        {
            if (!FileUpload4.HasFile)
                return;
            string fileName = Path.GetFileName(FileUpload4.FileName);
            string savePath = tempPath + "\\" + fileName;
            FileUpload4.SaveAs(savePath);

            Label5.Visible = true;
            ASPxButton4.Enabled = true;
            try
            {
                dtExcel13 = sap.importFileDepartments(savePath);
                ASPxGridView5.DataSource = dtExcel13;
                ASPxGridView5.DataBind();
                ASPxGridView5.Visible = true;

            }
            catch (Exception errorImport)
            {
                time.track.utils.Shared.Log.Error("Error import employees from SAP: " + errorImport.Message, errorImport);
                dtExcel13 = null;
                ASPxButton4.Enabled = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }


        /// <summary>
        /// Imports the employee-department table in dtExcel14 through
        /// sap.importDataTableEmployeesDepartment. An empty table shows the same hint text as the
        /// department import.
        /// </summary>
        protected void ButtonImport6_Click(object sender, EventArgs e)
        {
            //Codigo que importa os dados para a base de dados
            //Conectar-se ao logic.dll que tem as funções
            try
            {
                if (dtExcel14 != null)
                {
                    //Sem resultados
                    if (dtExcel14.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereAreNoSyncDepartmentsUseTheUpdateButton, "Error", "");

                        return;
                    }
                    else
                    {
                        int count = sap.importDataTableEmployeesDepartment(dtExcel14);

                        string txt1 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "PT"), Shared.Rm_GetString("SAPImportEmployeesDepartments", "PT"));
                        string txt2 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "EN"), Shared.Rm_GetString("SAPImportEmployeesDepartments", "EN"));
                        string txt3 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "FR"), Shared.Rm_GetString("SAPImportEmployeesDepartments", "FR"));
                        string txt4 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "ES"), Shared.Rm_GetString("SAPImportEmployeesDepartments", "ES"));
                        TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                           TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                        ShowAlertBox(Resources.Localization.Resx.WereImported + " " + count.ToString() + "! ", "Success", "");
                    }
                }
            }
            catch (Exception er)
            {
                time.track.utils.Shared.Log.Error("Error import schedules from SAP!", er);
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }

        /// <summary>
        /// Uploads the employee-department file into dtExcel14 through
        /// sap.importFileEmployeesDepartment; a failure clears the field and disables ASPxButton5.
        /// </summary>
        protected void UploadFile6(object sender, EventArgs e)
        {
            if (!FileUpload5.HasFile)
                return;
            string fileName = Path.GetFileName(FileUpload5.FileName);
            string savePath = tempPath + "\\" + fileName;
            FileUpload5.SaveAs(savePath);

            Label6.Visible = true;
            ASPxButton5.Enabled = true;
            try
            {
                dtExcel14 = sap.importFileEmployeesDepartment(savePath);
                ASPxGridView6.DataSource = dtExcel14;
                ASPxGridView6.DataBind();
                ASPxGridView6.Visible = true;

            }
            catch (Exception errorImport)
            {
                time.track.utils.Shared.Log.Error("Error import employees from SAP: " + errorImport.Message, errorImport);
                dtExcel14 = null;
                ASPxButton5.Enabled = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }
        /// <summary>
        /// Turns each vacation row (number, beginDate, endDate) into single-day vacation records
        /// and returns how many were added. A row whose number matches no employee adds nothing.
        /// For a matched employee, every day from begin to end inclusive is tried, so a three-day
        /// range can add up to three records. A day is skipped if it already has a vacation, has an
        /// absence, or the yearly balance is below one day.
        /// </summary>
        public int importDataTable(DataTable dtResult)
        {
            int count = 0;
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                string rhNumber = dtResult.Rows[i]["number"].ToString();
                string vac_date = dtResult.Rows[i]["beginDate"].ToString();
                string endDate = dtResult.Rows[i]["endDate"].ToString();
                // Both dates must be eight digits: year in the first four, month in the next two,
                // day in the last two, as importFile2 stores them. A shorter or non-numeric value
                // throws here and stops the remaining rows. Records already added stay, but the
                // caller then shows only the error alert.
                DateTime date = new DateTime(Convert.ToInt32(vac_date.Substring(0, 4)), Convert.ToInt32(vac_date.Substring(4, 2)), Convert.ToInt32(vac_date.Substring(6, 2)));
                DateTime endDateDt = new DateTime(Convert.ToInt32(endDate.Substring(0, 4)), Convert.ToInt32(endDate.Substring(4, 2)), Convert.ToInt32(endDate.Substring(6, 2)));

                DataTable dtDetailsEmployee = TimeTrackLogic.Logic.DbMethods.GetEmployeeFromRHNumber(rhNumber, false);

                // Importar os dados para as  ausências
                if (dtDetailsEmployee != null && dtDetailsEmployee.Rows.Count > 0)
                {
                    // Only the first matching employee row is used.
                    string idEmployee = dtDetailsEmployee.Rows[0]["idEmployees"].ToString();
                    DateTime dayToAdd = date;

                    while (dayToAdd <= endDateDt)
                    {
                        // The record spans the whole day: midnight plus one day minus one second
                        // gives 23:59:59 of the same day.
                        DateTime endOfDiaUpdate = dayToAdd.AddDays(1).AddSeconds(-1);
                        DataTable dtVac = TimeTrackLogic.Logic.DbMethods.GetEmployeeVacationFromDate(idEmployee, dayToAdd);
                        if (dtVac == null || dtVac.Rows.Count == 0)
                        {
                            // Absences are looked up from this day to the end of the range. A row
                            // found skips only this day, and the next day is checked again.
                            DataTable dtAbs = TimeTrackLogic.Logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, dayToAdd, endDateDt, dayToAdd, false, false, true);
                            if (dtAbs == null || dtAbs.Rows.Count == 0)
                            {
                                // Each record counts as one day against the balance.
                                double duration = 1;

                                // The balance is read again for every day, using that day's year,
                                // so a range that runs into a new year is checked against the new
                                // year's balance.
                                DataTable dtVacation = TimeTrackLogic.Logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, dayToAdd.Year);
                                // If the year has no balance row yet, CalcVacationsResume is
                                // called and the row is read again; the lines below then read the
                                // first row directly.
                                if (dtVacation.Rows.Count < 1)
                                {
                                    TimeTrackLogic.Logic.Core.CalcVacationsResume(idEmployee, dayToAdd.Year);
                                    dtVacation = TimeTrackLogic.Logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, dayToAdd.Year);
                                }
                                double total = Convert.ToDouble(dtVacation.Rows[0]["total"]);
                                double older = Convert.ToDouble(dtVacation.Rows[0]["older"]);
                                // Carried-over days count only when olderApproved is true.
                                // Example: total 22, older 3 not approved, used 21.5 gives a limit
                                // of 0.5, below the one-day duration, so the day is skipped. With
                                // older approved, the limit is 3.5 and the day is added.
                                if (!Convert.ToBoolean(dtVacation.Rows[0]["olderApproved"]))
                                    older = 0;
                                double used = Convert.ToDouble(dtVacation.Rows[0]["used"]);
                                double limit = total + older - used;

                                if (duration > limit)
                                {
                                    // The skipped day still has to advance here, because continue
                                    // bypasses the increment at the bottom of the loop.
                                    dayToAdd = dayToAdd.AddDays(1);
                                    continue;
                                }

                                string msgResult = "";

                                // A return value of 0 from addEmployeeVacations counts as an added
                                // record; any other value leaves the count unchanged, and
                                // msgResult is not read afterwards.
                                if (TimeTrackLogic.Logic.DbMethods.addEmployeeVacations(idEmployee, dayToAdd, endOfDiaUpdate, duration, "",
                                            true, TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, ref msgResult, true) == 0)
                                    count++;
                            }
                        }

                        dayToAdd = dayToAdd.AddDays(1);
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Imports the vacation table in dtExcel15 with importDataTable. Unlike the other import
        /// handlers, this one writes the audit entry before the import, so the entry exists even
        /// when the import throws.
        /// </summary>
        protected void ButtonImport7_Click(object sender, EventArgs e)
        {
            //Codigo que importa os dados para a base de dados
            //Conectar-se ao logic.dll que tem as funções
            try
            {
                if (dtExcel15 != null)
                {
                    //Sem resultados
                    if (dtExcel15.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereAreNoVacationsToSynchronizeUseTheRefreshButton, "Error", "");

                        return;
                    }
                    else
                    {
                        string txt1 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "PT"), Shared.Rm_GetString("SAPImportVacations", "PT"));
                        string txt2 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "EN"), Shared.Rm_GetString("SAPImportVacations", "EN"));
                        string txt3 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "FR"), Shared.Rm_GetString("SAPImportVacations", "FR"));
                        string txt4 = string.Format(Shared.Rm_GetString("ImportFileIntegration", "ES"), Shared.Rm_GetString("SAPImportVacations", "ES"));
                        TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                           TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                        int count = importDataTable(dtExcel15);

                        ShowAlertBox(Resources.Localization.Resx.WereImported + " " + count.ToString() + "!", "Success", "");
                    }
                }
            }
            catch (Exception er)
            {
                time.track.utils.Shared.Log.Error("Error import schedules from SAP!", er);
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }

        /// <summary>
        /// Uploads the vacation file. The saved file is parsed by importFile2 into dtExcel15 and
        /// shown in ASPxGridView7; a parse error clears the field and disables ASPxButton6.
        /// </summary>
        protected void UploadFile7(object sender, EventArgs e)
        {
            if (!FileUpload6.HasFile)
                return;
            string fileName = Path.GetFileName(FileUpload6.FileName);
            string savePath = tempPath + "\\" + fileName;
            FileUpload6.SaveAs(savePath);

            Label7.Visible = true;
            ASPxButton6.Enabled = true;
            try
            {
                dtExcel15 = importFile2(savePath);
                ASPxGridView7.DataSource = dtExcel15;
                ASPxGridView7.DataBind();
                ASPxGridView7.Visible = true;

            }
            catch (Exception errorImport)
            {
                time.track.utils.Shared.Log.Error("Error import employees from SAP: " + errorImport.Message, errorImport);
                dtExcel15 = null;
                ASPxButton6.Enabled = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }
        /// <summary>
        /// Reads a fixed-width vacation file into three string columns: number at 0, begin date at
        /// 8 and end date at 16, each 8 characters long. Every non-empty line therefore needs at
        /// least 24 characters, or the parse fails. All three values are trimmed, and the dates
        /// stay as text until importDataTable parses them.
        /// </summary>
        public DataTable importFile2(string path)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("number", typeof(string));
            dt.Columns.Add("beginDate", typeof(string));
            dt.Columns.Add("endDate", typeof(string));

            if (dt != null)
            {
                dt.Rows.Clear();
            }

            using (StreamReader sr = new StreamReader(path, System.Text.Encoding.GetEncoding("iso-8859-1")))
            {
                string fileLine;
                while ((fileLine = sr.ReadLine()) != null)
                {
                    if (fileLine.Length > 0)
                    {
                        string number  = fileLine.Substring(0, 8);
                        string beginD  = fileLine.Substring(8, 8);
                        string endD    = fileLine.Substring(16, 8);

                        dt.Rows.Add();
                        dt.Rows[dt.Rows.Count - 1]["number"] = number.Trim();
                        dt.Rows[dt.Rows.Count - 1]["beginDate"] = beginD.Trim();
                        dt.Rows[dt.Rows.Count - 1]["endDate"] = endD.Trim();
                    }
                }
            }

            return dt;
        }
        //FIM DE IMPORTAR DADOS

        //EXPORTAR DADOS
        protected void ButtonImport8_Click(object sender, EventArgs e)
        {
            // Clearing the rows keeps the columns. Because doSomething treats a table with no rows
            // as empty, the first employee found replaces it with a fresh copy, so a refresh shows
            // only the current selection.
            if (_finalresult24 != null)
            {
                _finalresult24.Rows.Clear();
            }

            loadData();

            // The grid is bound even when nothing was found, in which case _finalresult24 may be
            // null or have no rows.
            ASPxGridView8.DataSource = _finalresult24;
            ASPxGridView8.DataBind();

            // Each language's ConsultContacts template takes the SAPExportChangeScale label and
            // the text of ddNodes.
            string txt1 = string.Format(Shared.Rm_GetString("ConsultContacts", "PT"), Shared.Rm_GetString("SAPExportChangeScale", "PT"), ddNodes.Text);
            string txt2 = string.Format(Shared.Rm_GetString("ConsultContacts", "EN"), Shared.Rm_GetString("SAPExportChangeScale", "EN"), ddNodes.Text);
            string txt3 = string.Format(Shared.Rm_GetString("ConsultContacts", "FR"), Shared.Rm_GetString("SAPExportChangeScale", "FR"), ddNodes.Text);
            string txt4 = string.Format(Shared.Rm_GetString("ConsultContacts", "ES"), Shared.Rm_GetString("SAPExportChangeScale", "ES"), ddNodes.Text);
            TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
               TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");
        }
        /// <summary>
        /// Visits each node selected in TreeDeps and uses its key as an employee id. Keys missing
        /// from the idEmployees column of loggedEmployeeEmployees are skipped, so only those listed
        /// employees are gathered.
        /// </summary>
        private void loadData()
        {
            foreach (TreeListNode n in this.TreeDeps.GetSelectedNodes())
            {
                if (loggedEmployeeEmployees.Select(String.Format("idEmployees = '{0}'", n.Key)).Length == 0)
                    continue;

                doSomething(n.Key);
            }
        }

        /// <summary>
        /// Appends the SAP profile rows for one employee to _finalresult24. The first non-empty
        /// result is copied whole, which also sets the column layout. Later results are added by
        /// ItemArray, so they must have the same columns in the same order. An employee with no
        /// rows adds nothing.
        /// </summary>
        private void doSomething(string idEmployee)
        {
            DataTable dtEmployees = TimeTrackLogic.Logic.DbMethods.GetEmployeeAllProfilesSAP(idEmployee);

            if (dtEmployees != null && dtEmployees.Rows.Count > 0)
            {
                if (_finalresult24 == null || _finalresult24.Rows.Count == 0)
                {   //Primeiro resultado, copia o que houver
                    _finalresult24 = dtEmployees.Copy();
                }
                else
                {   //Resuktados totais já tem, adiciona 
                    for (int i = 0; i < dtEmployees.Rows.Count; i++)
                    {
                        _finalresult24.Rows.Add(dtEmployees.Rows[i].ItemArray);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the export file only when the gather step left rows in _finalresult24; otherwise
        /// it shows the no-data alert.
        /// </summary>
        protected void ButtonCreate_Click(object sender, EventArgs e)
        {
            //Se não tiver funcionários para exportar lança mensagem de erro
            if (_finalresult24 == null || _finalresult24.Rows.Count == 0)
            {
                ShowAlertBox(Resources.Localization.Resx.TheTableHasNoData, "Error", "");
                return;
            }

            BuildConfFile1();
        }
        /// <summary>
        /// Builds the schedule-change file in the Downloads folder under the application root and
        /// records an export audit. It then opens the file in a new browser window if the file
        /// exists and shows a success alert.
        /// </summary>
        private void BuildConfFile1()
        {
            try
            {
                // MapPath of the root may lack a trailing backslash. Adding one keeps the
                // Downloads folder name from being glued onto the last path segment.
                string path = Server.MapPath("~");
                if (!path.EndsWith("\\"))
                {
                    path = path + "\\";
                }
                string savePath = path + @"Downloads\";

                try
                {   //Criar a árvore
                    // CreateDirectory does nothing when the folder already exists. A failure here
                    // is only logged, and the steps below still run.
                    Directory.CreateDirectory(savePath);
                }
                catch (Exception e)
                {
                    time.track.utils.Shared.Log.Error("", e);
                }

                //Nomear o ficheiro
                string fileName = "2_AltHorario.txt";

                // The file name is fixed, so every export targets the same path in Downloads.
                sap.generateFileChangeScale(savePath + fileName, _finalresult24);

                string txt1 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "PT"), Shared.Rm_GetString("SAPExportChangeScale", "PT"));
                string txt2 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "EN"), Shared.Rm_GetString("SAPExportChangeScale", "EN"));
                string txt3 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "FR"), Shared.Rm_GetString("SAPExportChangeScale", "FR"));
                string txt4 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "ES"), Shared.Rm_GetString("SAPExportChangeScale", "ES"));
                TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                   TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                FileInfo fi1 = new FileInfo(savePath + fileName);
                if (fi1.Exists)
                {
                    // The download link is PortalUrl plus Downloads/ plus the file name, which
                    // matches the folder the file was written to.
                    string fileToCustomer = TimeTrackLogic.PortalUrl + "Downloads/" + fi1.Name;
                    // RegisterStartupScript runs the window.open call when the page loads after
                    // this postback. The OpenWindow key keeps the script from being registered
                    // twice in one response.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "OpenWindow", "window.open('" + fileToCustomer + "','_blank');", true);
                }

                // The success alert is shown whether or not the file was found.
                ShowAlertBox(Resources.Localization.Resx.FileCreatedSuccess, "Success", "");
            }
            catch (Exception err)
            {
                time.track.utils.Shared.Log.Error("Error exporting absences to SAP!", err);
                ShowAlertBox(Resources.Localization.Resx.ErrorCreatingFile + "!", "Error", "");
            }
        }

        /// <summary>
        /// Gathers schedule changes for the selected employees between the two dates into
        /// _finalresult25 and shows them in ASPxGridView9. An end date earlier than the start date
        /// is rejected; equal dates pass.
        /// </summary>
        protected void ButtonImport9_Click(object sender, EventArgs e)
        {
            //Validar datas inseridas
            if (ASPxDateEdit2.Date < ASPxDateEdit1.Date)
            {
                ShowAlertBox(Resources.Localization.Resx.TheStartDateMayNotExceedTheEndDate, "Error", "");
                return;
            }

            // As in the first export, clearing the rows keeps the columns and lets the first
            // result replace the table.
            if (_finalresult25 != null)
            {
                _finalresult25.Rows.Clear();
            }

            loadData2();

            ASPxGridView9.DataSource = _finalresult25;
            ASPxGridView9.DataBind();

            // Each language's ConsultMoviments template is filled with the SAPExportChangeSchedule
            // label, the ddNodes text and both date texts.
            string txt1 = string.Format(Shared.Rm_GetString("ConsultMoviments", "PT"), Shared.Rm_GetString("SAPExportChangeSchedule", "PT"), ddNodes.Text, ASPxDateEdit1.Text, ASPxDateEdit2.Text);
            string txt2 = string.Format(Shared.Rm_GetString("ConsultMoviments", "EN"), Shared.Rm_GetString("SAPExportChangeSchedule", "EN"), ddNodes.Text, ASPxDateEdit1.Text, ASPxDateEdit2.Text);
            string txt3 = string.Format(Shared.Rm_GetString("ConsultMoviments", "FR"), Shared.Rm_GetString("SAPExportChangeSchedule", "FR"), ddNodes.Text, ASPxDateEdit1.Text, ASPxDateEdit2.Text);
            string txt4 = string.Format(Shared.Rm_GetString("ConsultMoviments", "ES"), Shared.Rm_GetString("SAPExportChangeSchedule", "ES"), ddNodes.Text, ASPxDateEdit1.Text, ASPxDateEdit2.Text);
            TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
               TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");
        }

        /// <summary>
        /// Applies the same node filter as loadData, but sends each kept employee to doSomething2.
        /// </summary>
        private void loadData2()
        {
            foreach (TreeListNode n in TreeDeps.GetSelectedNodes())
            {
                if (loggedEmployeeEmployees.Select(String.Format("idEmployees = '{0}'", n.Key)).Length == 0)
                    continue;

                doSomething2(n.Key);
            }
        }

        /// <summary>
        /// Asks sap.getChangeSchedule for one employee's changes between the two selected dates.
        /// While _finalresult25 is null or empty, it takes the returned table itself rather than a
        /// copy. A null or empty result therefore leaves it empty, and the next employee's table
        /// takes its place. Later tables are appended by ItemArray and must share the same columns.
        /// </summary>
        private void doSomething2(string idEmployee)
        {
            DataTable dtSchedule = sap.getChangeSchedule(idEmployee, ASPxDateEdit1.Date, ASPxDateEdit2.Date);
            if (_finalresult25 == null || _finalresult25.Rows.Count == 0)
            {
                _finalresult25 = dtSchedule;
            }
            else if (dtSchedule != null)
            {
                for (int i = 0; i < dtSchedule.Rows.Count; i++)
                {
                    _finalresult25.Rows.Add(dtSchedule.Rows[i].ItemArray);
                }
            }
        }

        /// <summary>
        /// Hands off to BuildConfFile2 only when the date-range gather step left rows; otherwise it
        /// shows the no-data alert.
        /// </summary>
        protected void ButtonCreate2_Click(object sender, EventArgs e)
        {
            //Se não tiver funcionários para exportar lança mensagem de erro
            if (_finalresult25 == null || _finalresult25.Rows.Count == 0)
            {
                ShowAlertBox(Resources.Localization.Resx.TheTableHasNoData, "Error", "");
                return;
            }

            BuildConfFile2();
        }
    }
}
