using System;
using System.Data;
using System.IO;
using System.Linq;

namespace time.track.framework
{
    /// <summary>
    /// The file of extra hours and absences the Primavera HR payroll imports: one line a row, its columns in order separated by ';'
    /// (the hours keep their decimal comma), the date (Data) written dd-MM-yyyy.
    /// </summary>
    public class Primavera
    {
        public const string Separator = ";";

        /// <summary>
        /// Writes the rows to the file fileName of folderLocation; a header that is not empty is written as the first line. overwrite false adds to the file.
        /// </summary>
        public void generateFile(DataTable dt, string fileName, string folderLocation, string header, bool overwrite)
        {
            using (StreamWriter sw = new StreamWriter(Path.Combine(folderLocation, fileName), !overwrite))
            {
                if (header != "")
                    sw.WriteLine(header);

                foreach (DataRow row in dt.Rows)
                {
                    sw.WriteLine(string.Join(Separator, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName == "Data"
                        ? Convert.ToDateTime(row[c]).ToString("dd-MM-yyyy") : row[c].ToString())));
                }
            }
        }
    }
}
