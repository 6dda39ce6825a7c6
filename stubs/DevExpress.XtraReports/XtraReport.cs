// Stand-in for DevExpress.XtraReports.UI.XtraReport (DevExpress is not served by any registry).
// A report is the rows of its DataSource (a DataTable, or the first table of a DataSet);
// ExportToXlsx writes them, one line a row under a line of column names, to an Excel file.
using System;
using System.Data;
using ClosedXML.Excel;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IDisposable
    {
        public object DataSource { get; set; }

        public string DisplayName { get; set; } = "";

        public void ExportToXlsx(string path)
        {
            DataTable rows = DataSource as DataTable;
            if (DataSource is DataSet dataSet && dataSet.Tables.Count > 0)
                rows = dataSet.Tables[0];
            if (rows == null)
                rows = new DataTable();

            using (XLWorkbook workbook = new XLWorkbook())
            {
                workbook.Worksheets.Add(rows.Copy(), string.IsNullOrEmpty(DisplayName) ? "Report" : DisplayName.Length > 31 ? DisplayName.Substring(0, 31) : DisplayName);
                workbook.SaveAs(path);
            }
        }

        public void Dispose()
        {
        }
    }
}
