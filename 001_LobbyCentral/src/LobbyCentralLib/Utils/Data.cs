/*
 * Loads a delimited text file into a DataSet with one table, whose string columns are named from
 * cols in order. Blank lines are skipped. Every other line must split into exactly as many fields
 * as there are columns, and the fields are trimmed before being added as a row.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;

namespace GalsaRel.Utils.Data
{
    /// <summary>
    /// Reads a delimited text file into a DataSet: one row a line, the fields in the order of the given columns.
    /// </summary>
    public class DeliminToDataset
    {
        public DataSet Convert(string path, string delim, string[] cols)
        {
            try
            {
                DataTable table = new DataTable();
                foreach (string col in cols)
                {
                    table.Columns.Add(col, typeof(string));
                }

                // The whole file is read into memory at once.
                string[] lines = File.ReadAllLines(path);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Trim().Equals(""))
                    {
                        continue;
                    }
                    // The whole delim string is the separator and empty fields are kept, so with
                    // delim "," the line "a,,c" gives three fields.
                    string[] fields = lines[i].Split(new string[] { delim }, StringSplitOptions.None);
                    if (fields.Length != cols.Length)
                    {
                        // i + 1 is the 1-based line number in the file, and skipped blank lines
                        // count toward it.
                        throw new Exception(string.Format("line {0} has {1} fields, {2} expected", i + 1, fields.Length, cols.Length));
                    }
                    table.Rows.Add(Array.ConvertAll(fields, f => (object)f.Trim()));
                }

                DataSet ds = new DataSet();
                ds.Tables.Add(table);
                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }
    }
}
