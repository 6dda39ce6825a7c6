namespace time.track_portal.ImportExport
{
    public partial class SAPImportSchedules
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.Panel MainPanel;

        protected global::System.Web.UI.WebControls.Panel MainGridPanel;

        protected global::System.Web.UI.WebControls.Image ImageTitle;

        protected global::System.Web.UI.WebControls.Label Label28;

        protected global::System.Web.UI.WebControls.Button ButtonUploadDocument;

        protected global::System.Web.UI.WebControls.FileUpload FileUploadDocument;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::DevExpress.Web.ASPxButton ButtonImport;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView1;
    }
}
