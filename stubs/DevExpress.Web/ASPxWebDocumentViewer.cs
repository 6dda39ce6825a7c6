// Stand-in for the DevExpress report viewers (DevExpress.XtraReports.Web; not served by any registry): the report opened
// is shown as a plain HTML table of its rows (the XtraReport stand-in's DataSource) under its name.
using System;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Web
{
    public class ASPxWebDocumentViewer : WebControl
    {
        private XtraReport report;

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        public void OpenReport(XtraReport report)
        {
            this.report = report;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (report == null)
                return;

            // This stub shows only the DataSource rows (the first table of a DataSet), while
            // DevExpress renders the report's own layout.
            DataTable rows = report.DataSource as DataTable;
            DataSet dataSet = report.DataSource as DataSet;
            if (dataSet != null && dataSet.Tables.Count > 0)
                rows = dataSet.Tables[0];

            writer.RenderBeginTag(HtmlTextWriterTag.H2);
            writer.WriteEncodedText(report.DisplayName);
            writer.RenderEndTag();
            if (rows == null)
                return;

            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (DataColumn column in rows.Columns)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(column.Caption);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            foreach (DataRow row in rows.Rows)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (DataColumn column in rows.Columns)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.WriteEncodedText(Convert.ToString(row[column], CultureInfo.CurrentCulture));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    public class ReportViewer : WebControl
    {
        public XtraReport Report { get; set; }
    }
}
