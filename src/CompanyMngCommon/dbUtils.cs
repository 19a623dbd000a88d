/*
 * Wraps MySQL access for Windows Forms screens: each method opens its own connection from the
 * connection string in dbApp.sSqlConnection, runs one query or command, and closes it again,
 * showing caught failures in a message box instead of passing them on. Query results are bound to
 * DataGridView and ComboBox controls or returned as a DataTable. Grid rows are written back one by
 * one as INSERT ... ON DUPLICATE KEY UPDATE statements, and selected rows are deleted by their Id
 * cell. getCNBrate downloads a daily exchange-rate text list and derives a cross rate from two of
 * its lines.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Data;

namespace CompanyMngCommon
{
    public class dbUtils
    {
        /// <summary>
        /// Taken from the CNBrateHttp application setting when present, otherwise the built-in
        /// address. getCNBrate appends the date as day.month.year without padding, so 5 March 2021
        /// becomes 5.3.2021.
        /// </summary>
        private static readonly string sCNBrateHttp = System.Configuration.ConfigurationManager.AppSettings["CNBrateHttp"] ?? "https://www.cnb.cz/cs/financni_trhy/devizovy_trh/kurzy_devizoveho_trhu/denni_kurz.txt?date=";

        /// <summary>
        /// Opens and closes a connection only to report whether the server is reachable; no message
        /// is shown.
        /// </summary>
        public bool dbTestConnect()
        {
            MySqlConnection dbConn = new MySqlConnection(dbApp.sSqlConnection);

            try
            {
                dbConn.Open();
            }
            catch (Exception)
            {
                dbConn.Close();
                return false;
            }

            dbConn.Close();
            return true;
        }

        /// <summary>
        /// On true the caller owns an open connection and closes it with dbClose. On false the
        /// connection is already closed and the error has been shown.
        /// </summary>
        public bool dbConnect(out MySqlConnection dbConn)
        {
            dbConn = new MySqlConnection(dbApp.sSqlConnection);

            try
            {
                dbConn.Open();
            }
            catch (Exception e)
            {
                dbConn.Close();
                // The exception text is appended directly after this sentence.
                string sErr = "SQL database connection failed!\r\n Check Your network or VPN connection.";
                sErr += e.Message;
                MessageBox.Show(sErr);
                return false;
            }

            return true;
        }

        public void dbClose(MySqlConnection dbConn)
        {
            dbConn.Close();
        }

        public bool dbOpenDataGridView(DataGridView dgv, string dbTable, string sSql)
        {
            DataSet ds = new DataSet();
            MySqlConnection dbConn;

            if (dbConnect(out dbConn))
            {
                // A null sSql selects the whole table named by dbTable.
                if (sSql == null) sSql = "select * from " + dbTable + ";";

                try
                {
                    MySqlDataAdapter msdataadapter = new MySqlDataAdapter(sSql, dbConn);
                    ds.Reset();
                    msdataadapter.Fill(ds);
                    // Only the first result table is bound; a query returning several results
                    // shows just the first.
                    dgv.DataSource = ds.Tables[0];
                    if (dgv.Rows.Count > 0)
                    {
                        int newIndex = dgv.Rows.Count - 1;
                        // The last grid row is selected after binding.
                        dgv.Rows[newIndex].Selected = true;
                    }
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Database Error\r\n" + e);
                    return false;
                }
                finally
                {
                    // Runs on both the success and the error path, so the connection is closed
                    // after either return.
                    dbClose(dbConn);
                }
            }

            // The connection failed.
            return false;
        }
        
        /// <summary>
        /// dt is never null on return: it stays an empty table when the connection or the query
        /// fails.
        /// </summary>
        public bool dbOpenDataTable(out DataTable dt, string dbTable, string sSql)
        {
            DataSet ds = new DataSet();
            dt = new DataTable();
            MySqlConnection dbConn;

            if (dbConnect(out dbConn))
            {
                if (sSql == null) sSql = "select * from " + dbTable + ";";

                try
                {
                    MySqlDataAdapter msdataadapter = new MySqlDataAdapter(sSql, dbConn);
                    ds.Reset();
                    msdataadapter.Fill(ds);
                    dt = ds.Tables[0];
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Database Error\r\n" + e);
                    return false;
                }
                finally
                {
                    // Closes the connection on both the success and the error return.
                    dbClose(dbConn);
                }
            }

            // The connection failed.
            return false;
        }
        
        /// <summary>
        /// Writes every grid row back with one connection and one statement per row; columns whose
        /// name starts with "_" are left out.
        /// </summary>
        public void dbUpdateDataGridView(DataGridView dgv, string dbTable)
        {
            MySqlConnection dbConn;
            MySqlCommand cmd = new MySqlCommand();
            MySqlDataReader reader;
            string sqlCmdColName, sqlCmdValue, sqlOnDuplicate;

            foreach (DataGridViewRow row in dgv.Rows)
            {
                int index = 0;
                sqlCmdColName = "";
                sqlCmdValue = "";
                sqlOnDuplicate = "";
                // Reaching the new-row placeholder ends the loop, so nothing after it is written.
                if (row.IsNewRow) break;
                // The single command object is reused, so parameters from the previous row are
                // cleared first.
                cmd.Parameters.Clear();

                foreach (DataGridViewColumn col in dgv.Columns)
                {
                    // index still advances for skipped columns, keeping Cells[index] on the same
                    // column and parameter names on column positions. Columns Id, Name, _tmp, Qty
                    // of table T give "INSERT INTO stockmng.T(Id,Name,Qty) VALUES (@p0,@p1,@p3) ON
                    // DUPLICATE KEY UPDATE Id=@p0,Name=@p1,Qty=@p3;".
                    if (col.Name.StartsWith("_"))
                    {
                        index++;
                        continue;
                    }

                    // Each parameter name appears twice in the SQL, in VALUES and in the update
                    // list, but is bound once.
                    string param = "@p" + index.ToString();
                    sqlCmdColName = sqlCmdColName + col.Name.ToString() + ",";
                    if (col.ValueType == typeof(bool))
                    {
                        string val = row.Cells[index].Value.ToString();
                        // Any text other than "True" is stored as false.
                        if (val != "True") val = "False";
                        sqlCmdValue = sqlCmdValue + param + ",";
                        sqlOnDuplicate = sqlOnDuplicate + col.Name.ToString() + "=" + param + ",";
                        cmd.Parameters.AddWithValue(param, val == "True");
                    }
                    else if (col.ValueType == typeof(DateTime))
                    {
                        string val;
                        try
                        {
                            val = ((DateTime)row.Cells[index].Value).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        catch (Exception)
                        {
                            // A value that is not a DateTime, such as an empty cell, fails the
                            // cast, and the current time is written instead.
                            val = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        sqlCmdValue = sqlCmdValue + param + ",";
                        sqlOnDuplicate = sqlOnDuplicate + col.Name.ToString() + "=" + param + ",";
                        cmd.Parameters.AddWithValue(param, val);
                    }
                    else if (col.ValueType == typeof(float) || col.ValueType == typeof(double)) 
                    {
                        string val = row.Cells[index].Value.ToString();
                        // Decimal commas become dots, so "3,5" is sent as "3.5".
                        val = val.Replace(',', '.');
                        sqlCmdValue = sqlCmdValue + param + ",";
                        sqlOnDuplicate = sqlOnDuplicate + col.Name.ToString() + "=" + param + ",";
                        cmd.Parameters.AddWithValue(param, val);
                    }
                    else
                    {
                        sqlCmdValue = sqlCmdValue + param + ",";
                        sqlOnDuplicate = sqlOnDuplicate + col.Name.ToString() + "=" + param + ",";
                        // All other types are sent as their ToString text.
                        cmd.Parameters.AddWithValue(param, row.Cells[index].Value.ToString());
                    }
                    index++;
                }

                dbConnect(out dbConn);

                try
                {
                    // The schema name stockmng is fixed in the statement; only the table name
                    // comes from the caller.
                    string sqlCmd =
                       "INSERT INTO stockmng." + dbTable + "(" + sqlCmdColName.TrimEnd(',') + ")" +
                       " VALUES (" + sqlCmdValue.TrimEnd(',') + ")" +
                       " ON DUPLICATE KEY UPDATE " + sqlOnDuplicate.TrimEnd(',') + ";";

                    cmd.Connection = dbConn;
                    cmd.CommandText = sqlCmd;
                    // The reader is read to the end before the connection is closed.
                    reader = cmd.ExecuteReader();
                    while (reader.Read()) { }
                }
                catch (Exception e)
                {
                    // A failing row shows a message and the loop carries on with the next row.
                    MessageBox.Show("Error accessing SQL database.\r\n" + e);
                }

                dbClose(dbConn);
            }
        }
        
        /// <summary>
        /// Deletes only the first selected row, by its Id cell, after a Yes/No confirmation.
        /// </summary>
        public void dbDeleteDataGridViewSelectedRow(DataGridView dgv, string dbTable)
        {
            MySqlConnection dbConn;

            // With no selection the method returns without asking.
            if (dgv.SelectedRows.Count == 0) return;
            DataGridViewRow row = dgv.SelectedRows[0];

            if (row == null) return;
            if (row.IsNewRow) return;

            DialogResult result = MessageBox.Show("Do You really want to delete selected item?", "Selected row will be erased."
                                                    , MessageBoxButtons.YesNo);

            // Only an explicit No cancels; Yes goes on to the delete.
            if (result == DialogResult.No) return;
            
            if (dbConnect(out dbConn))
            {
                string query = "DELETE FROM stockmng."+ dbTable + " WHERE Id=@Id;";
                MySqlCommand cmd = new MySqlCommand(query, dbConn);
                // A null Id is sent as an empty string.
                cmd.Parameters.AddWithValue("@Id", row.Cells["Id"].Value?.ToString() ?? "");
                try
                {
                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    while (dataReader.Read()) { }                    
                }
                catch (Exception e)
                {
                    MessageBox.Show("SQL Error.\r\n" + e);
                }
                finally
                {
                    dbClose(dbConn);
                }
            }
        }

        /// <summary>
        /// Asks once, then deletes each selected row with its own connection and statement.
        /// </summary>
        public void dbDeleteDataGridViewAllSelectedRows(DataGridView dgv, string dbTable)
        {
            DialogResult result = MessageBox.Show("Do You really want to delete selected items?", "All selected rows will be erased."
                                                , MessageBoxButtons.YesNo);

            if (result == DialogResult.No) return;

            MySqlConnection dbConn;

            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.Selected)
                {
                    if (row == null) return;
                    // Reaching a selected new-row placeholder stops the loop, leaving any later
                    // rows untouched.
                    if (row.IsNewRow) return;

                    if (dbConnect(out dbConn))
                    {
                        string query = "DELETE FROM stockmng." + dbTable + " WHERE Id=@Id;";
                        MySqlCommand cmd = new MySqlCommand(query, dbConn);
                        cmd.Parameters.AddWithValue("@Id", row.Cells["Id"].Value?.ToString() ?? "");
                        
                        try
                        {
                            MySqlDataReader dataReader = cmd.ExecuteReader();
                            while (dataReader.Read()) { }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("SQL error.\r\n" + e);
                        }
                        finally
                        {
                            dbClose(dbConn);
                        }
                    }
                }
            }
        }


        public class cbItem
        {
            public string Name;
            public int Value;

            /// <summary>
            /// Sets both fields in one call; it is an ordinary method, not a constructor.
            /// </summary>
            public void Item(string name, int value)
            {
                Name = name;
                Value = value;
            }
        }

        /// <summary>
        /// Unbinds and clears the combo box before filling so earlier items do not mix in; Sorted
        /// is turned off so the query's row order is kept.
        /// </summary>
        public bool dbFillComboBox(ComboBox cb, string sSelectQuery, string sDisplayColumn, string sValueColumn)
        {
            MySqlConnection dbConn;

            if (dbConnect(out dbConn))
            {
                // Query for the database.
                try
                {
                    MySqlDataAdapter msdataadapter = new MySqlDataAdapter(sSelectQuery, dbConn);
                    DataTable dt = new DataTable();

                    cb.DataSource = null;
                    cb.Items.Clear();
                    msdataadapter.Fill(dt);
                    cb.DisplayMember = sDisplayColumn;
                    cb.ValueMember = sValueColumn;
                    cb.Sorted = false;
                    cb.DataSource = dt;
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error accessing SQL database.\r\n" + e);
                    return false;
                }
                finally
                {
                    dbClose(dbConn);
                }
            }

            // The connection failed.
            return false;
        }

        /// <summary>
        /// Like the first overload, but inserts one extra row at addItemIndex, so index 0 puts it
        /// ahead of the query rows. The display and value columns must exist in the query result,
        /// or the assignment throws and the error is shown.
        /// </summary>
        public bool dbFillComboBox(ComboBox cb, string sSelectQuery, string sDisplayColumn, string sValueColumn
                                   , int addItemIndex, string addItemName, int addItemValue)
        {
            MySqlConnection dbConn;

            if (dbConnect(out dbConn))
            {
                // Query for the database.
                try
                {
                    MySqlDataAdapter msdataadapter = new MySqlDataAdapter(sSelectQuery, dbConn);
                    DataTable dt = new DataTable();

                    cb.DataSource = null;
                    cb.Items.Clear();
                    msdataadapter.Fill(dt);
                    
                    DataRow dr = dt.NewRow();
                    dr[sDisplayColumn] = addItemName;
                    dr[sValueColumn] = addItemValue;
                    dt.Rows.InsertAt(dr, addItemIndex);

                    cb.DataSource = dt;
                    cb.DisplayMember = sDisplayColumn;
                    cb.ValueMember = sValueColumn;
                    cb.Sorted = false;
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error accessing SQL database.\r\n" + e);
                    return false;
                }
                finally
                {
                    dbClose(dbConn);
                }
            }

            // The connection failed.
            return false;
        }
        /// <summary>
        /// Binds an already loaded table without touching the database.
        /// </summary>
        public void dbFillComboBoxDataTable(ComboBox cb, DataTable dt, string sDisplayColumn, string sValueColumn)
        {
            try
            {
                cb.DataSource = null;
                cb.Items.Clear();
                cb.DataSource = dt;
                cb.DisplayMember = sDisplayColumn;
                cb.ValueMember = sValueColumn;
                cb.Sorted = false;
            }
            catch (Exception e)
            {
                MessageBox.Show("Wrong DataTable.\r\n" + e);
            }
        }

        public void dbFillComboBoxDataTable(ComboBox cb, DataTable dt, string sDisplayColumn, string sValueColumn
                                   , int addItemIndex, string addItemName, int addItemValue)
        {
            try
            {
                // The extra row goes into the caller's own table, so calling twice with the same
                // table adds it twice.
                DataRow dr = dt.NewRow();
                dr[sDisplayColumn] = addItemName;
                dr[sValueColumn] = addItemValue;
                dt.Rows.InsertAt(dr, addItemIndex);

                cb.DataSource = null;
                cb.Items.Clear();
                cb.DataSource = dt;
                cb.DisplayMember = sDisplayColumn;
                cb.ValueMember = sValueColumn;
                cb.Sorted = false;
            }
            catch (Exception e)
            {
                MessageBox.Show("Wrong DataTable.\r\n" + e);
            }
        }

        /// <summary>
        /// Computes the rate as units of sCurrTo per unit of sCurrFrom from the daily rate list,
        /// for example fRateFrom / fRateTo. A failed download or parse returns false with a rate
        /// of 0. Equal currency codes give 1 without any download.
        /// </summary>
        public bool getCNBrate(string sCurrFrom, string sCurrTo, DateTime dtDate, out float fRate)
        {
            // A code with no matching line keeps the default 1.
            float fRateFrom = 1.0f, fRateTo = 1.0f;
            fRate = 0.0f;

            if (sCurrFrom == sCurrTo)
            {
                fRate = 1.0f;
                return true;
            }

            System.Net.WebClient wclient = new System.Net.WebClient();

            try
            {
                string sHttpData = wclient.DownloadString( sCNBrateHttp +
                    dtDate.Day.ToString() + "." + dtDate.Month.ToString() + "." + dtDate.Year.ToString() );
                // Each line is pipe separated. The fourth field is matched against the currency
                // code, and the fifth field, the rate for the amount in the third, is parsed.
                string[] line_div = sHttpData.Split('\n');
                foreach (string str in line_div)
                {
                    string[] text_div = str.Split('|');
                    if (text_div.Count() < 4) continue;
                    // float.Parse uses the current culture; a field that fails to parse lands in
                    // the catch and returns false.
                    if (text_div[3] == sCurrFrom) fRateFrom = float.Parse(text_div[4]) / float.Parse(text_div[2]);
                    if (text_div[3] == sCurrTo) fRateTo = float.Parse(text_div[4]) / float.Parse(text_div[2]);
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The WebClient is disposed on every path, including the return from the catch.
                wclient.Dispose();
            }

            // A line with amount 100 and rate 16.5 gives 0.165 per unit; with a from-rate of 25
            // the result is 25 / 0.165 ≈ 151.5.
            fRate = fRateFrom / fRateTo;

            return true;
        }
    }
}
