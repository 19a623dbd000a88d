/*
 * Writes the visible columns of a DataGridView to a stream as semicolon-separated text: one header
 * line of column header texts, then one line per grid row, with each cell turned into text by
 * MakeValueCsvFriendly. When the grid has no rows nothing is written and the writer is left open;
 * otherwise the writer is closed after the last row.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Windows.Forms;

namespace CompanyMngCommon
{
    public class ExportDataGridView
    {
        public void writeDgvCSV(DataGridView gridIn, StreamWriter swOut)
        {
            if (gridIn.RowCount > 0)
            {
                DataGridViewRow dr;

                // The first visible column starts each line, without a separator before it.
                int nFirstVisible = 0;
                while (nFirstVisible < gridIn.Columns.Count - 1 && !gridIn.Columns[nFirstVisible].Visible) nFirstVisible++;

                // první řádek = jména sloupců
                for (int i = 0; i <= gridIn.Columns.Count - 1; i++)
                {
                    if (gridIn.Columns[i].Visible)
                    {
                        if (i > nFirstVisible)
                        {
                            swOut.Write(";");
                        }
                        swOut.Write(gridIn.Columns[i].HeaderText);
                    }
                }

                swOut.WriteLine();
                // datové řádky
                for (int j = 0; j <= gridIn.Rows.Count - 1; j++)
                {
                    // Line breaks go before every row except the first, so the output ends without
                    // a newline after the last row.
                    if (j > 0)
                    {
                        swOut.WriteLine();
                    }

                    dr = gridIn.Rows[j];

                    for (int i = 0; i <= gridIn.Columns.Count - 1; i++)
                    {
                        if (gridIn.Columns[i].Visible)
                        {
                            if (i > nFirstVisible)
                            {
                                swOut.Write(";");
                            }

                            swOut.Write(MakeValueCsvFriendly(dr.Cells[i].Value));
                        }
                    }
                }
                swOut.Close();
            }
        }
        /// <summary>
        /// Null and database-null values become empty text. A DateTime with zero time of day is
        /// written as yyyy-MM-dd and any other as yyyy-MM-dd HH:mm:ss. Other values use ToString
        /// and are quoted, with inner quotes doubled, when they hold a semicolon, comma, quote or
        /// newline: he said "hi" becomes "he said ""hi""".
        /// </summary>
        private string MakeValueCsvFriendly(Object value)
        {
            if (value == null) return "";

            if (value is INullable && ((INullable)value).IsNull) return "";

            if (value is DateTime)
            {
                if (((DateTime)value).TimeOfDay.TotalSeconds == 0)
                    return ((DateTime)value).ToString("yyyy-MM-dd");
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            }

            string output = value.ToString();

            if (output.Contains(";") || output.Contains(",") || output.Contains("\"") || output.Contains("\n"))
                output = '"' + output.Replace("\"", "\"\"") + '"';

            return output;
        }
    }
}
