/*
 * Serves the SAP page: loading its controls on each request, writing the employees read from an
 * SAP file to the database, and writing the consulted schedule changes to a text file for SAP.
 * Page_Load first sends a request with a new session or no signed-in account back to login, and
 * then binds the department tree. On the first GET it sets the default period and makes a
 * temporary folder. On postbacks and callbacks it binds the grids again to the tables already
 * held. importDataTable2 works in two passes, employees then superiors. BuildConfFile2 writes the
 * file from _finalresult25, records an audit entry and opens the file in a new window.
 */
using DevExpress.Web;
using DevExpress.Web.ASPxTreeList;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web.UI;

namespace time.track_portal.ImportExport
{
    using Resources = time.track.logic.Resources;
    using Shared = time.track.logic.Shared;

    public partial class SAP
    {
        /// <summary>
        /// Built again in every Page_Load from the signed-in account's Logic, so it is only usable
        /// after the session check has passed.
        /// </summary>
        time.track.logic.SAP sap;

        /// <summary>
        /// Lives inside the template of the drop-down ddNodes rather than in the designer file, so
        /// Page_Load looks it up with FindControl.
        /// </summary>
        private ASPxTreeList TreeDeps;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session.IsNewSession || TimeTrackLogic == null)
            {
                // The return is needed, since everything below reads TimeTrackLogic.Logic and
                // would fail with no account.
                RedirectToLoginN("SessionExpired", Request.Url.LocalPath);
                return;
            }

            if (TreeDeps == null)
            {
                TreeDeps = (ASPxTreeList)ddNodes.FindControl("TreeDeps");
            }
            // Bound on every request, postbacks included, so the tree's nodes exist before the
            // event handlers of the request, which run after Page_Load, read them.
            TreeDeps.DataSource = dtDepartmentsEmployeesTree;
            TreeDeps.DataBind();

            sap = new time.track.logic.SAP(TimeTrackLogic.Logic);

            // First GET only: the period defaults to the first day of the current month through
            // now.
            if (!IsCallback && !IsPostBack)
            {
                TreeDeps.ExpandAll();
                ASPxDateEdit1.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                ASPxDateEdit2.Date = DateTime.Now;

                string path = Server.MapPath("~");
                // MapPath may or may not end in a backslash; adding one keeps "temp" from being
                // glued onto the root folder's name.
                if (!path.EndsWith("\\")) path += "\\";
                tempPath = path + "temp\\" + time.track.logic.Utils.RandomString(8);
                try
                {
                    // A failure is only logged: the page still loads, and tempPath still names a
                    // folder that was not made.
                    Directory.CreateDirectory(tempPath);
                }
                catch (Exception ex)
                {
                    time.track.utils.Shared.Log.Error("", ex);
                }
            }
            else
            {
                // the grids show again what was read or consulted before
                DataTable[] tables = { dtExcel10, dtExcel11, dtExcel12, dtExcel13, dtExcel14, dtExcel15, _finalresult24, _finalresult25 };
                // Matched to tables by index (dtExcel10 to ASPxGridView2, through _finalresult25
                // to ASPxGridView9), so both arrays must keep the same length and order. A grid
                // whose table is null is left unbound.
                ASPxGridView[] grids = { ASPxGridView2, ASPxGridView3, ASPxGridView4, ASPxGridView5, ASPxGridView6, ASPxGridView7, ASPxGridView8, ASPxGridView9 };
                for (int i = 0; i < grids.Length; i++)
                {
                    if (tables[i] != null)
                    {
                        grids[i].DataSource = tables[i];
                        grids[i].DataBind();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the employees of the SAP file or updates their name and email, then gives each his superior.
        /// Returns how many were written, -1 when one could not be.
        /// </summary>
        public int importDataTable2(DataTable dtResult)
        {
            int count = 0;
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                string idEmployee = TimeTrackLogic.Logic.DbMethods.ImportEmployeeSAP(dtResult.Rows[i]["number"].ToString(), dtResult.Rows[i]["name"].ToString(),
                    dtResult.Rows[i]["email"].ToString());
                // Stops at the first failure: the rows already imported stay written, and no
                // superior is set.
                if (idEmployee == "-1")
                    return -1;
                count++;
            }

            // the superiors, once every employee of the file is there
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                string numberSuperior = dtResult.Rows[i]["numberSuperior"].ToString();
                // DBNull.ToString() is "", so a null cell is skipped as well.
                if (numberSuperior == "")
                    continue;

                DataTable dtEmployee = TimeTrackLogic.Logic.DbMethods.GetEmployeeFromRHNumber(dtResult.Rows[i]["number"].ToString(), false);
                DataTable dtSuperior = TimeTrackLogic.Logic.DbMethods.GetEmployeeFromRHNumber(numberSuperior, false);
                // If either number is not found, the link is skipped silently and the returned
                // count does not change.
                if (dtEmployee != null && dtEmployee.Rows.Count > 0 && dtSuperior != null && dtSuperior.Rows.Count > 0)
                {
                    TimeTrackLogic.Logic.DbMethods.SetEmployeeSuperiorSAP(dtEmployee.Rows[0]["idEmployees"].ToString(), dtSuperior.Rows[0]["idEmployees"].ToString());
                }
            }

            // The count covers the first pass only; with no failure it equals the number of rows.
            return count;
        }

        /// <summary>
        /// Writes the consulted schedule changes for SAP (Downloads/3_SubstHorario.txt): number [0,8) beginDate [8,16) endDate [16,24)
        /// and the code of the schedule of the day [24,32), then opens it.
        /// </summary>
        private void BuildConfFile2()
        {
            try
            {
                string savePath = Path.Combine(Server.MapPath("~"), "Downloads");
                Directory.CreateDirectory(savePath);

                string fileName = "3_SubstHorario.txt";
                // false overwrites any earlier file of the same name.
                using (StreamWriter sw = new StreamWriter(Path.Combine(savePath, fileName), false, Encoding.GetEncoding("iso-8859-1")))
                {
                    foreach (DataRow row in _finalresult25.Rows)
                    {
                        // The number is padded and cut to 8 characters ("123" gives "123" followed
                        // by five spaces, "123456789" gives "12345678"). The same date fills both
                        // the begin and end fields, so each change covers one day, and the layout
                        // holds only if that date's text is 8 characters long.
                        sw.WriteLine(row["number"].ToString().PadRight(8).Substring(0, 8) + row["date"] + row["date"] + row["codeAfter"].ToString().PadRight(8).Substring(0, 8));
                    }
                }

                // The audit text is in four languages, each one the ExportFilesIntegration format
                // filled with the localized export name.
                string txt1 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "PT"), Shared.Rm_GetString("SAPExportChangeSchedule", "PT"));
                string txt2 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "EN"), Shared.Rm_GetString("SAPExportChangeSchedule", "EN"));
                string txt3 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "FR"), Shared.Rm_GetString("SAPExportChangeSchedule", "FR"));
                string txt4 = string.Format(Shared.Rm_GetString("ExportFilesIntegration", "ES"), Shared.Rm_GetString("SAPExportChangeSchedule", "ES"));
                TimeTrackLogic.Logic.Core.addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b859", txt1, txt2, txt3, txt4,
                   TimeTrackLogic.Logic.Parameters.UserAutentication.IdUser, "Portal");

                // PortalUrl ends in "/", so this URL points to the Downloads folder written above.
                // The script runs in the browser once the response loads.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "OpenWindow", "window.open('" + TimeTrackLogic.PortalUrl + "Downloads/" + fileName + "','_blank');", true);

                ShowAlertBox(Resources.Localization.Resx.FileCreatedSuccess, "Success", "");
            }
            catch (Exception err)
            {
                time.track.utils.Shared.Log.Error("Error exporting schedule changes to SAP!", err);
                ShowAlertBox(Resources.Localization.Resx.ErrorCreatingFile + "!", "Error", "");
            }
        }
    }
}
