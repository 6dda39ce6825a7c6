/*
 * Lets a user upload a fixed-width vacations file, preview its rows and then book each listed day
 * as a vacation for the matching employee. UploadFile saves the file into tempPath, and importFile
 * turns each non-empty line into number, beginDate and endDate strings in dtExcel15. Page_Load
 * rebinds that table on postbacks and callbacks, and ButtonImport_Click passes it to
 * importDataTable. importDataTable looks up each number as an employee and walks the date range
 * one day at a time. It adds a one-day vacation only on days with no vacation or absence yet, and
 * only while the yearly balance allows it, counting each insert that succeeds.
 */
using DevExpress.Web;
using System;
using time.track.framework;
using time.track.framework.DAO;
using time.track.framework.DAO.Common;
using time.track.logic;
using time.track.utils;
using System.IO;
using System.Data;
using System.Text;

namespace time.track_portal.ImportExport
{
    using Resources = time.track.logic.Resources;
    using Shared = time.track.utils.Shared;

    public partial class SAPImportVacations : BasePage
    {

        /// <summary>
        /// Same gating as the schedules page: an expired session redirects to login, and a
        /// non-cloud install without the export module is alerted and returns before any folder is
        /// created or the grid is bound.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session.IsNewSession || TimeTrackLogic == null)
            {
                RedirectToLoginN("SessionExpired", Request.Url.LocalPath);
                return;
            }

            FileUploadDocument.Attributes["onchange"] = "UploadFile(this)";
            loadLanguageResources();

            if (!TimeTrackLogic.IsCloud() && !TimeTrackLogic.fLicence.ModuleExportation)
            {
                ShowAlertBox(Resources.Localization.Resx.ModuleNotPurchased, "Warning", HomeUrl);
                return;
            }

            // The random upload folder is built only on the first plain request; UploadFile later
            // writes into tempPath.
            if (!IsCallback && !IsPostBack)
            {
                LoadInitialData();
                string path = Server.MapPath("~");
                if (!path.EndsWith("\\")) path += "\\";
                tempPath = path + "temp\\" + Utils.RandomString(8);
                try
                {
                    System.IO.Directory.CreateDirectory(tempPath);
                }
                catch (Exception ex)
                {
                    Shared.Log.Error("", ex);
                }
            }
            else
            {
                // Rebinds the previewed rows on postbacks and callbacks so grid paging and the
                // import click still show them.
                if (dtExcel15 != null)
                {
                    ASPxGridView1.Visible = true;
                    ASPxGridView1.DataSource = dtExcel15;
                    ASPxGridView1.DataBind();
                }
            }

        }


        /// <summary>
        /// Captions are matched by column Name, and each column must be a GridViewDataTextColumn
        /// because the as-cast result is dereferenced.
        /// </summary>
        void loadLanguageResources()
        {
            setLanguageFromSelect();

            Label28.Text = Resources.Localization.Resx.SAPImportVacations;
            
            ButtonUploadDocument.Text = Resources.Localization.Resx.Load;
            ButtonImport.Text = Resources.Localization.Resx.Import;

            ASPxGridView1.SettingsPager.Summary.Text = Resources.Localization.Resx.NoDataForPages;
            ASPxGridView1.SettingsText.GroupPanel = Resources.Localization.Resx.GroupColumns;
            ASPxGridView1.SettingsText.EmptyDataRow = Resources.Localization.Resx.NoData;
            ASPxGridView1.SettingsLoadingPanel.Text = Resources.Localization.Resx.Refresh;
            ASPxGridView1.SettingsPager.AllButton.Text = Resources.Localization.Resx.AllF;
            ASPxGridView1.SettingsPager.Summary.AllPagesText = Resources.Localization.Resx.Page02Records;
            ASPxGridView1.SettingsPager.Summary.Text = Resources.Localization.Resx.Page02Records;
            ASPxGridView1.SettingsPager.NextPageButton.Text = Resources.Localization.Resx.Next;
            ASPxGridView1.SettingsPager.PrevPageButton.Text = Resources.Localization.Resx.Previous;

            for (int i = 0; i < ASPxGridView1.Columns.Count; i++)
            {
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("number")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.Number;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("beginDate")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.StartDate;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("endDate")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.EndDate;
            }            
        }

        private void LoadInitialData()
        {
            
        }

        /// <summary>
        /// Returns how many single-day vacations were added. Each date string is read positionally:
        /// characters 0–3 are the year, 4–5 the month and 6–7 the day. A shorter or non-numeric
        /// value throws, which stops the loop; rows inserted before that point are not undone here.
        /// </summary>
        public int importDataTable(DataTable dtResult)
        {
            int result = 0;
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                string number = (dtResult.Rows[i]["number"].ToString());
                string beginDateString = dtResult.Rows[i]["beginDate"].ToString();
                string endDateString = dtResult.Rows[i]["endDate"].ToString();

                DateTime beginDate = new DateTime(Convert.ToInt32(beginDateString.Substring(0, 4)), Convert.ToInt32(beginDateString.Substring(4, 2)), Convert.ToInt32(beginDateString.Substring(6, 2)), 0, 0, 0);
                DateTime endDate = new DateTime(Convert.ToInt32(endDateString.Substring(0, 4)), Convert.ToInt32(endDateString.Substring(4, 2)), Convert.ToInt32(endDateString.Substring(6, 2)), 0, 0, 0);
                // Numbers with no matching employee are skipped and add nothing to the count. When
                // several rows match, only the first row's idEmployees is used.
                DataTable dt = TimeTrackLogic.Logic.DbMethods.GetEmployeeFromRHNumber(number);
                if (dt != null && dt.Rows.Count > 0)
                {
                    string employeeId = (dt.Rows[0]["idEmployees"].ToString());
                    // The range is inclusive: equal begin and end dates book one day, and a begin
                    // date after the end date books none.
                    while (beginDate <= endDate)
                    {
                        // The last second of the current day (00:00:00 becomes 23:59:59 of the
                        // same day) serves as the end of the single-day vacation.
                        DateTime beginDateWithEntry = beginDate.AddDays(1).AddSeconds(-1);
                        // Existem férias nesse dia?
                        DataTable dtVacations = TimeTrackLogic.Logic.DbMethods.GetEmployeeVacationFromDate(employeeId, beginDate);
                        // A day that already holds a vacation is skipped, so re-importing the same
                        // file does not book it twice.
                        if (dtVacations == null || dtVacations.Rows.Count == 0)
                        {
                            // Existem faltas nesse dia?   
                            DataTable dtAbscences = TimeTrackLogic.Logic.DbMethods.GetEmployeeAbsencesFromDate(employeeId, beginDate, endDate, beginDate, false, false, true);
                            // Any absence returned for this day also skips it. The query receives
                            // the current day, the row's end date and the day again.
                            if(dtAbscences == null || dtAbscences.Rows.Count == 0)
                            {
                                // The same value is compared with the balance below, so each
                                // booked day needs a balance of at least 1.
                                int absenceType = 1; // falta de tipo Férias

                                // Saldo de férias
                                DataTable dtVacationsResume = TimeTrackLogic.Logic.DbMethods.GetEmployeeYearVacationsResume(employeeId, beginDate.Year);
                                // When the year has no resume row, CalcVacationsResume builds one
                                // and the query runs again. Row 0 is read next, so the
                                // recalculation must produce a row.
                                if (dtVacationsResume.Rows.Count < 1)
                                {
                                    TimeTrackLogic.Logic.Core.CalcVacationsResume(employeeId, beginDate.Year);
                                    dtVacationsResume = TimeTrackLogic.Logic.DbMethods.GetEmployeeYearVacationsResume(employeeId, beginDate.Year);
                                }
                                double totalVacations = Convert.ToDouble(dtVacationsResume.Rows[0]["total"]);
                                double olderVacations = Convert.ToDouble(dtVacationsResume.Rows[0]["older"]);
                                if (!Convert.ToBoolean(dtVacationsResume.Rows[0]["olderApproved"])) olderVacations = 0;
                                double usedVacations = Convert.ToDouble(dtVacationsResume.Rows[0]["used"]);
                                // For example, total 22 plus older 3 that is not approved (so
                                // older counts as 0) minus used 21 gives a balance of 1, and the
                                // day can be booked. With used at 22 the balance is 0, and the day
                                // is skipped.
                                double balanceVacations = totalVacations + olderVacations - usedVacations;
                                if (absenceType > balanceVacations)
                                {
                                    // The date is advanced here because continue bypasses the
                                    // increment at the bottom of the loop; without it the loop
                                    // would never end.
                                    beginDate = beginDate.AddDays(1);
                                    continue;
                                }
                                // Nesse momento pode-se inserir a falta
                                string error = "";
                                // A return value of 0 counts as success; the error text returned
                                // through error is not read here.
                                if (TimeTrackLogic.Logic.DbMethods.addEmployeeVacations(employeeId, beginDate, beginDateWithEntry, absenceType, "", true, externalAppId,
                                    out error) == 0)
                                {
                                    result ++;
                                }
                            }
                        }
                        beginDate = beginDate.AddDays(1);
                    }
                }               
            }
            return result;
        }

        /// <summary>
        /// A null table does nothing, and an empty one shows an alert. An exception from date
        /// parsing or the database is logged and shown as a generic error, so no count is reported
        /// for vacations added before it.
        /// </summary>
        protected void ButtonImport_Click(object sender, EventArgs e)
        {
            try
            {                
                if (dtExcel15 != null)
                {
                    if (dtExcel15.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereAreNoVacationsToSynchronizeUseTheRefreshButton, "Error", "");
                        return;
                    }
                    int count = importDataTable(dtExcel15);
                    ShowAlertBox(Resources.Localization.Resx.Synchronized + " " + count.ToString() + "!", "Success", "");
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error("Error import schedules from SAP!", ex);
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }            
        }

        /// <summary>
        /// Reads the file as ISO-8859-1 with one fixed-width record per line: characters 0–7 are
        /// the employee number, 8–15 the begin date and 16–23 the end date, each trimmed. An
        /// 8-character field such as four spaces followed by 1234 becomes "1234". Empty lines are
        /// skipped. A non-empty line shorter than 24 characters makes Substring throw, which fails
        /// the whole upload.
        /// </summary>
        public DataTable importFile(string path)
        {            
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("number", typeof(string));
            dtResult.Columns.Add("beginDate", typeof(string));
            dtResult.Columns.Add("endDate", typeof(string));

            if (dtResult != null) dtResult.Rows.Clear();
            using (System.IO.StreamReader file = new System.IO.StreamReader(path, Encoding.GetEncoding("iso-8859-1")))
            {
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        string number = line.Substring(0, 8);
                        string beginDate = line.Substring(8, 8);
                        string endDate = line.Substring(16, 8);

                        // Adds a blank row and then fills the last row by index, so each field
                        // lands in the row just added.
                        dtResult.Rows.Add();
                        dtResult.Rows[dtResult.Rows.Count - 1]["number"] = number.Trim();
                        dtResult.Rows[dtResult.Rows.Count - 1]["beginDate"] = beginDate.Trim();
                        dtResult.Rows[dtResult.Rows.Count - 1]["endDate"] = endDate.Trim();
                    }
                }
            }
            return dtResult;
        }

        /// <summary>
        /// Saves the upload under a hyphen-free GUID name inside tempPath, then enables import
        /// before parsing. If parsing throws, the table is cleared, import is disabled again and
        /// the grid is hidden, so Page_Load stops rebinding rows from an earlier file.
        /// </summary>
        protected void UploadFile(object sender, EventArgs e)
        {
            string filename = Guid.NewGuid().ToString("N");
            string path = Path.Combine(tempPath, filename);
            FileUploadDocument.SaveAs(path);

            Label1.Visible = true;
            ButtonImport.Enabled = true;
            try
            {
                dtExcel15 = importFile(path);
                ASPxGridView1.DataSource = dtExcel15;
                ASPxGridView1.DataBind();
            }
            catch (Exception ex)
            {
                Shared.Log.Error("Error import employees from SAP: " + ex.Message, ex);
                dtExcel15 = null;
                ButtonImport.Enabled = false;
                ASPxGridView1.Visible = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }
    }
}
