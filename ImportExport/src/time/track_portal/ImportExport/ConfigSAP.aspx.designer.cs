namespace time.track_portal.ImportExport
{
    public partial class SAP
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload2;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload3;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload4;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload5;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload6;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.Label Label4;

        protected global::System.Web.UI.WebControls.Label Label5;

        protected global::System.Web.UI.WebControls.Label Label6;

        protected global::System.Web.UI.WebControls.Label Label7;

        protected global::DevExpress.Web.ASPxButton ASPxButton1;

        protected global::DevExpress.Web.ASPxButton ASPxButton2;

        protected global::DevExpress.Web.ASPxButton ASPxButton3;

        protected global::DevExpress.Web.ASPxButton ASPxButton4;

        protected global::DevExpress.Web.ASPxButton ASPxButton5;

        protected global::DevExpress.Web.ASPxButton ASPxButton6;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView2;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView3;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView4;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView5;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView6;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView7;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView8;

        protected global::DevExpress.Web.ASPxGridView ASPxGridView9;

        protected global::DevExpress.Web.ASPxDropDownEdit ddNodes;

        protected global::DevExpress.Web.ASPxDateEdit ASPxDateEdit1;

        protected global::DevExpress.Web.ASPxDateEdit ASPxDateEdit2;
    }
}
