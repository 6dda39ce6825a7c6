/*
 * Lets a user upload a schedules file, preview its rows in a grid and then import them through the
 * SAP logic object. UploadFile saves the posted file into tempPath, parses it with
 * importFileSchedules into dtExcel9 and binds the grid. Page_Load rebinds dtExcel9 on every
 * postback or callback so the preview survives paging and grouping. ButtonImport_Click passes the
 * same table to importDataTableSchedules and reports how many rows were synchronized. The session
 * and licence checks in Page_Load come before the sap field is built, and both handlers use that
 * field.
 */
using DevExpress.Web;
using System;
using time.track.framework;
using time.track.framework.DAO;
using time.track.framework.DAO.Common;
using time.track.logic;
using time.track.utils;

namespace time.track_portal.ImportExport
{
    using Resources = time.track.logic.Resources;
    using Shared = time.track.utils.Shared;

    public partial class SAPImportSchedules : BasePage
    {
        /// <summary>
        /// Created anew in Page_Load on each request that passes the session and licence checks,
        /// and used by both the upload and the import handlers.
        /// </summary>
        time.track.logic.SAP sap;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A new session or a missing logic object sends the user back to login, passing along
            // the current local path.
            if (Session.IsNewSession || TimeTrackLogic == null)
            {
                RedirectToLoginN("SessionExpired", Request.Url.LocalPath);
                return;
            }


            // Wires the file input's change event to the client-side UploadFile function, so
            // choosing a file starts the upload.
            FileUploadDocument.Attributes["onchange"] = "UploadFile(this)";
            loadLanguageResources();

            // Only non-cloud installs need the export module in their licence. Without it the user
            // is alerted and sent to HomeUrl, and no SAP object is created.
            if (!TimeTrackLogic.IsCloud() && !TimeTrackLogic.fLicence.ModuleExportation)
            {
                ShowAlertBox(Resources.Localization.Resx.ModuleNotPurchased, "Warning", HomeUrl);
                return;
            }

            sap = new time.track.logic.SAP(TimeTrackLogic.Logic);            

            // Only the first plain request creates the per-page upload folder: the site root, then
            // temp, then 8 random characters. A failure to create it is only logged.
            if (!IsCallback && !IsPostBack)
            {
                LoadInitialData();
                string path = Server.MapPath("~");
                // MapPath may return the root without a trailing backslash; adding one keeps
                // "temp" from being glued onto the last folder name.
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
                // Rebinds the last parsed table on postbacks and callbacks; without this the grid
                // would come back empty after paging, grouping or the import click.
                if (dtExcel9 != null)
                {
                    ASPxGridView1.Visible = true;
                    ASPxGridView1.DataSource = dtExcel9;
                    ASPxGridView1.DataBind();
                }
            }

        }


        /// <summary>
        /// Sets the page language first so every resource string below resolves in it. Column
        /// captions are matched by each column's Name, so a renamed column in the markup loses its
        /// translation. Each column must be a GridViewDataTextColumn, because the result of the
        /// as-cast is dereferenced directly.
        /// </summary>
        void loadLanguageResources()
        {
            setLanguageFromSelect();

            Label28.Text = Resources.Localization.Resx.SAPImportSchedules;
            
            ButtonUploadDocument.Text = Resources.Localization.Resx.Load;
            ButtonImport.Text = Resources.Localization.Resx.Import;

            ASPxGridView1.SettingsPager.Summary.Text = Resources.Localization.Resx.NoDataForPages;
            ASPxGridView1.SettingsText.GroupPanel = Resources.Localization.Resx.GroupColumns;
            ASPxGridView1.SettingsText.EmptyDataRow = Resources.Localization.Resx.NoData;
            ASPxGridView1.SettingsLoadingPanel.Text = Resources.Localization.Resx.Refresh;
            ASPxGridView1.SettingsPager.AllButton.Text = Resources.Localization.Resx.AllF;
            ASPxGridView1.SettingsPager.Summary.AllPagesText = Resources.Localization.Resx.Page02Records;
            // This overwrites the NoDataForPages text set above, so the pager summary ends up
            // showing Page02Records.
            ASPxGridView1.SettingsPager.Summary.Text = Resources.Localization.Resx.Page02Records;
            ASPxGridView1.SettingsPager.NextPageButton.Text = Resources.Localization.Resx.Next;
            ASPxGridView1.SettingsPager.PrevPageButton.Text = Resources.Localization.Resx.Previous;

            for (int i = 0; i < ASPxGridView1.Columns.Count; i++)
            {
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("code")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.Code;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("name")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.Name;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("beginDate")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.StartDate;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("endDate")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.EndDate;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("workHours")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.TheoreticalHours;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("entryHour")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.StartTime;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("exitHour")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.EndTime;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("breakCode")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.IntervalCode;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("breakEntry")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.StartOfInterval;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("breakExit")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.EndOfInterval;
                if ((ASPxGridView1.Columns[i] as GridViewDataTextColumn).Name.Equals("breakDuration")) ASPxGridView1.Columns[i].Caption = Resources.Localization.Resx.DurationOfTheInterval;

            }            
        }

        private void LoadInitialData()
        {
            
        }

        /// <summary>
        /// Imports the previewed table. A null table, meaning nothing was uploaded or the last
        /// parse failed, does nothing; an empty table shows an alert. Any exception is logged and
        /// shown as a generic import error.
        /// </summary>
        protected void ButtonImport_Click(object sender, EventArgs e)
        {
            try
            {                
                if (dtExcel9 != null)
                {
                    if (dtExcel9.Rows.Count == 0)
                    {
                        ShowAlertBox(Resources.Localization.Resx.ThereAreNoSyncSchedulesUseTheUpdateButton, "Error", "");
                        return;
                    }
                    // The returned count is appended to the Synchronized text, so 12 imported rows
                    // produce that text followed by " 12!".
                    int count = sap.importDataTableSchedules(dtExcel9);                    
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
        /// Stores the upload under a GUID name without hyphens (32 hex characters) inside tempPath,
        /// so two uploads never share a file name. The import button is enabled before parsing. If
        /// parsing throws, the button is disabled again, dtExcel9 is cleared and the grid is
        /// hidden, so Page_Load stops rebinding rows from an older file.
        /// </summary>
        protected void UploadFile(object sender, EventArgs e)
        {
            string filename = Guid.NewGuid().ToString("N");
            string path = System.IO.Path.Combine(tempPath, filename);
            FileUploadDocument.SaveAs(path);

            Label1.Visible = true;
            ButtonImport.Enabled = true;
            try
            {
                dtExcel9 = sap.importFileSchedules(path);
                ASPxGridView1.DataSource = dtExcel9;
                ASPxGridView1.DataBind();
            }
            catch (Exception ex)
            {
                Shared.Log.Error("Error import employees from SAP: " + ex.Message, ex);
                dtExcel9 = null;
                ButtonImport.Enabled = false;
                ASPxGridView1.Visible = false;
                ShowAlertBox(Resources.Localization.Resx.ErrorImportingFile, "Error", "");
            }
        }
    }
}
