/*
 * Runs dbApp, dbUtils and StockUnit against a live stockmng database through the MySql client.
 * xUnit builds a new instance for each test, so the constructor's check and truncation run before
 * every one. Tests seed rows with parameterized SQL through the Sql helper and read results back
 * through Table. Grid and combo box tests place their controls on a Form. The delete test arms
 * Dialogs.Click before the call that shows its confirmation, since that dialog is modal and blocks
 * until answered.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CompanyMngCommon.Stock;
using MySql.Data.MySqlClient;
using Xunit;

namespace CompanyMngCommon.Tests
{
    /// <summary>
    /// Jobs on the MariaDB that .ci/run starts. Each test checks the database first, as the
    /// program does at its start, and empties the tables it fills.
    /// </summary>
    public class DatabaseTests
    {
        private readonly dbApp app = new dbApp();
        private readonly dbUtils dbu = new dbUtils();

        /// <summary>
        /// The check runs before the truncation because on an empty server it creates the tables
        /// being emptied; its text becomes the failure message.
        /// </summary>
        public DatabaseTests()
        {
            string sText;
            Assert.True(app.dbInitialCheck(out sText), sText);
            foreach (string sTable in new[] { dbApp.sDbTblStockItems, dbApp.sDbTblStocks, dbApp.sDbTblCurrency, dbApp.sDbTblSuppliers,
                dbApp.sDbTblSaleItems, dbApp.sDbTblStockIn, dbApp.sDbTblStockOut, dbApp.sDbTblStockTransfer, dbApp.sDbTblStockQuantities,
                dbApp.sDbTblStockInventory, dbApp.sDbTblStockInventoryItems })
            {
                Sql("TRUNCATE TABLE " + sTable);
            }
        }

        /// <summary>Runs sSql with the values as @p0, @p1, ... on the application's connection.</summary>
        private void Sql(string sSql, params object[] values)
        {
            MySqlConnection conn;
            Assert.True(dbu.dbConnect(out conn));
            MySqlCommand cmd = new MySqlCommand(sSql, conn);
            // Parameter names follow the values' positions, so the third value binds @p2.
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
            cmd.ExecuteNonQuery();
            dbu.dbClose(conn);
        }

        /// <summary>
        /// A null table name makes dbOpenDataTable run sSql as the query; the test fails here if
        /// the query fails.
        /// </summary>
        private DataTable Table(string sSql)
        {
            DataTable dt;
            Assert.True(dbu.dbOpenDataTable(out dt, null, sSql));
            return dt;
        }

        /// <summary>
        /// Currency 1 is CZK at rate 1 and currency 2 is EUR at 25; stock 1, Main, keeps EUR and
        /// stock 2, Production, keeps CZK. Several tests below rely on these Ids and rates.
        /// </summary>
        private void AddCurrenciesAndStocks()
        {
            Sql("INSERT INTO tblCurrency (Id, Mark, Name, Rate) VALUES (1, @p0, @p1, 1), (2, @p2, @p3, 25)", "CZK", "koruna", "EUR", "euro");
            Sql("INSERT INTO tblStocks (Id, Mark, Name, Priority, CurrencyId) VALUES (1, @p0, @p1, 1, 2), (2, @p2, @p3, 2, 1)", "M", "Main", "P", "Production");
        }

        [Fact]
        public void InitialCheckCreatesEveryTableAndKeepsData()
        {
            // Dropping the database forces the create path of dbInitialCheck, which the
            // constructor's call did not take.
            Sql("DROP DATABASE stockmng");
            string sText;

            Assert.True(app.dbInitialCheck(out sText));
            Assert.StartsWith("New SQL databse created.", sText);
            // The count pins the 31 public sDbTbl fields, and the sorted comparison demands that
            // SHOW TABLES lists exactly those names.
            string[] tables = typeof(dbApp).GetFields().Where(f => f.Name.StartsWith("sDbTbl")).Select(f => (string)f.GetValue(null)).ToArray();
            Assert.Equal(31, tables.Length);
            Assert.Equal(tables.OrderBy(s => s), Table("SHOW TABLES").Rows.Cast<DataRow>().Select(r => (string)r[0]).OrderBy(s => s));

            // A second check on the existing database reports the connection and keeps the row
            // just inserted.
            Sql("INSERT INTO tblStocks (Id, Name) VALUES (1, @p0)", "Main");
            Assert.True(app.dbInitialCheck(out sText));
            Assert.StartsWith("SQL database connection OK.", sText);
            Assert.Equal("Main", Table("SELECT Name FROM tblStocks").Rows[0]["Name"]);
        }

        [Fact]
        public void TestConnectFindsTheServerAndLeavesNoConnectionOpen()
        {
            // Threads_connected counts the server's open connections, including the one this query
            // uses.
            Func<int> threads = () => Convert.ToInt32(Table("SHOW STATUS LIKE 'Threads_connected'").Rows[0]["Value"]);
            int nBefore = threads();
            for (int i = 0; i < 5; i++) Assert.True(dbu.dbTestConnect());
            // Five calls that each left a connection open would raise the count by five; at most
            // one more is tolerated.
            Assert.InRange(threads() - nBefore, 0, 1);
        }

        [Fact]
        public void OpensTableIntoDataTableAndGrid()
        {
            AddCurrenciesAndStocks();
            DataTable dt;
            // With a table name and no query the whole table loads; here the rows arrive in Id
            // order.
            Assert.True(dbu.dbOpenDataTable(out dt, dbApp.sDbTblCurrency, null));
            Assert.Equal(new[] { "CZK", "EUR" }, dt.Rows.Cast<DataRow>().Select(r => r["Mark"]));

            using (Form form = new Form())
            {
                DataGridView dgv = new DataGridView { AllowUserToAddRows = false };
                form.Controls.Add(dgv);
                // After loading, the test expects the last row to be selected.
                Assert.True(dbu.dbOpenDataGridView(dgv, dbApp.sDbTblStocks, null));
                Assert.Equal(2, dgv.Rows.Count);
                Assert.Equal("Production", dgv.Rows[1].Cells["Name"].Value);
                Assert.True(dgv.Rows[1].Selected);
                // The query form replaces the grid's content with the single row of stock 1.
                Assert.True(dbu.dbOpenDataGridView(dgv, null, "SELECT Name FROM tblStocks WHERE Id = 1"));
                Assert.Equal("Main", dgv.Rows[0].Cells["Name"].Value);
            }
        }

        [Fact]
        public void SavesGridRowsInsertingOrUpdating()
        {
            AddCurrenciesAndStocks();
            DataGridView dgv = new DataGridView();
            // The _Note column carries a value marked not saved beside the real columns Id, Mark
            // and Rate.
            foreach (string sName in new[] { "Id", "Mark", "_Note", "Rate" }) dgv.Columns.Add(sName, sName);
            dgv.Columns["Rate"].ValueType = typeof(float);
            dgv.Rows.Add(2, "EUR", "not saved", "24,5");
            dgv.Rows.Add(3, "USD", "", "22");

            // Row Id 2 already exists and is updated, Id 3 is new and inserted, and CZK, absent
            // from the grid, stays.
            dbu.dbUpdateDataGridView(dgv, dbApp.sDbTblCurrency);

            DataTable dt = Table("SELECT * FROM tblCurrency ORDER BY Id");
            Assert.Equal(new object[] { "CZK", "EUR", "USD" }, dt.Rows.Cast<DataRow>().Select(r => r["Mark"]));
            // The text 24,5 arrives as 24.5, and Name, which the grid lacks, keeps euro.
            Assert.Equal(24.5f, dt.Rows[1]["Rate"]);
            Assert.Equal("euro", dt.Rows[1]["Name"]);
        }

        [Fact]
        public void DeletesSelectedRowsAfterYes()
        {
            Sql("INSERT INTO tblStocks (Id, Name) VALUES (1, @p0), (2, @p1), (3, @p2), (4, @p3)", "A", "B", "C", "D");
            using (Form form = new Form())
            {
                DataGridView dgv = new DataGridView { AllowUserToAddRows = false };
                form.Controls.Add(dgv);
                dbu.dbOpenDataGridView(dgv, dbApp.sDbTblStocks, null);

                // The timer is armed before the call because the confirmation dialog blocks that
                // call until it is answered.
                Dialogs.Click("No");
                dbu.dbDeleteDataGridViewSelectedRow(dgv, dbApp.sDbTblStocks);
                // After No, all four rows remain.
                Assert.Equal(4, Table("SELECT * FROM tblStocks").Rows.Count);

                Dialogs.Click("Yes");
                // The opened grid has its last row selected, so Yes deletes D and leaves A, B and
                // C.
                dbu.dbDeleteDataGridViewSelectedRow(dgv, dbApp.sDbTblStocks);
                Assert.Equal(3, Table("SELECT * FROM tblStocks").Rows.Count);

                dbu.dbOpenDataGridView(dgv, dbApp.sDbTblStocks, null);
                dgv.ClearSelection();
                dgv.Rows[0].Selected = true;
                dgv.Rows[2].Selected = true;
                Dialogs.Click("Yes");
                // Rows 0 and 2 now hold A and C; deleting both leaves B.
                dbu.dbDeleteDataGridViewAllSelectedRows(dgv, dbApp.sDbTblStocks);
                Assert.Equal(new object[] { "B" }, Table("SELECT Name FROM tblStocks").Rows.Cast<DataRow>().Select(r => r["Name"]));
            }
        }

        [Fact]
        public void FillsComboBoxesWithAndWithoutExtraRow()
        {
            AddCurrenciesAndStocks();
            using (Form form = new Form())
            {
                ComboBox cb = new ComboBox();
                form.Controls.Add(cb);
                const string sQuery = "SELECT Id, Name FROM tblStocks ORDER BY Id";

                // Name is shown and Id is the value.
                Assert.True(dbu.dbFillComboBox(cb, sQuery, "Name", "Id"));
                Assert.Equal(new[] { "Main", "Production" }, cb.Items.Cast<object>().Select(cb.GetItemText));

                // The extra row all, with value 0, goes in at position 0, ahead of the queried
                // rows.
                Assert.True(dbu.dbFillComboBox(cb, sQuery, "Name", "Id", 0, "all", 0));
                Assert.Equal(new[] { "all", "Main", "Production" }, cb.Items.Cast<object>().Select(cb.GetItemText));

                DataTable dt = Table(sQuery);
                dbu.dbFillComboBoxDataTable(cb, dt, "Name", "Id");
                Assert.Equal(2, cb.Items.Count);
                // Position 2 puts none after the two rows, and its value -1 becomes SelectedValue
                // below.
                dbu.dbFillComboBoxDataTable(cb, dt, "Name", "Id", 2, "none", -1);
                Assert.Equal(new[] { "Main", "Production", "none" }, cb.Items.Cast<object>().Select(cb.GetItemText));
                cb.SelectedIndex = 2;
                Assert.Equal(-1, Convert.ToInt32(cb.SelectedValue));
            }
        }

        [Fact]
        public void StockItemPriceAveragesMovementsOrTakesLastPrice()
        {
            AddCurrenciesAndStocks();
            // Item 101 has movements and last price 9; item 102 has no movements and last price 0.
            Sql("INSERT INTO tblStockItems (Id, PartNumber, LastPrice) VALUES (101, @p0, 9), (102, @p1, 0)", "R0603-100K", "C0603-100N");
            // Receipts into stock 1 at 10 and 20, and into stock 2 at 40.
            Sql("INSERT INTO tblStockIn (StockItemId, StockId, Quantity, StockPrice) VALUES (101, 1, 10, 10), (101, 1, 1000, 20), (101, 2, 5, 40)");
            // Transfers count for the stock named by StockInId: the first brings 30 into stock 1,
            // the second 99 into stock 2.
            Sql("INSERT INTO tblStockTransfer (StockItemId, StockInId, StockOutId, Quantity, StockInPrice) VALUES (101, 1, 2, 1, 30), (101, 2, 1, 1, 99)");
            float fPrice;
            string sCurrMark;
            int nCurrId;

            Assert.True(app.getStockItemPrice(101, 1, false, out fPrice, out sCurrMark, out nCurrId));
            // The stock-1 prices 10, 20 and 30 give 20, their plain mean; weighting by the
            // quantities 10, 1000 and 1 would give about 19.9.
            Assert.Equal(20f, fPrice);
            Assert.Equal("EUR", sCurrMark);
            // The price comes in stock 1's currency, EUR, with its Id 2.
            Assert.Equal(2, nCurrId);
            Assert.True(app.getStockItemPrice(101, 1, true, out fPrice, out sCurrMark, out nCurrId));
            // With true the call takes LastPrice instead of averaging.
            Assert.Equal(9f, fPrice);
            // Item 102 has no movements, so no price results.
            Assert.False(app.getStockItemPrice(102, 1, false, out fPrice, out sCurrMark, out nCurrId));

            // over all warehouses: receipts only, in the default currency
            Assert.True(app.getStockItemPrice(101, false, out fPrice, out sCurrMark));
            // Only receipts count here: (10 + 20 + 40) / 3 = 70/3, with both transfer prices left
            // out.
            Assert.Equal(70f / 3, fPrice, 4);
            Assert.Equal("CZK", sCurrMark);
            Assert.False(app.getStockItemPrice(999, false, out fPrice, out sCurrMark));
        }

        [Fact]
        public void CurrenciesOfStocksAndDefault()
        {
            string sCurrMark;
            // With tblCurrency empty there is no default currency.
            Assert.False(app.getDefaultCurrency(out sCurrMark));
            AddCurrenciesAndStocks();
            Assert.True(app.getDefaultCurrency(out sCurrMark));
            Assert.Equal("CZK", sCurrMark);

            int nCurrId;
            app.getStockCurrency(1, out nCurrId, out sCurrMark);
            Assert.Equal(2, nCurrId);
            Assert.Equal("EUR", sCurrMark);
            // A missing stock gives Id 0 and an empty mark.
            app.getStockCurrency(9, out nCurrId, out sCurrMark);
            Assert.Equal(0, nCurrId);
            Assert.Equal("", sCurrMark);

            DataTable dtCurrency = Table("SELECT * FROM tblCurrency");
            Assert.Equal(25f, app.GetCurrencyRate(dtCurrency, 2));
            // An Id missing from the table gives rate 0.
            Assert.Equal(0f, app.GetCurrencyRate(dtCurrency, 7));
        }

        [Fact]
        public void SaleItemPricePicksTierAndConverts()
        {
            AddCurrenciesAndStocks();
            // Supplier 2 is inactive, and sale item 3 names currency 9, which tblCurrency lacks.
            Sql("INSERT INTO tblSuppliers (Id, Name, Active) VALUES (1, @p0, TRUE), (2, @p1, FALSE)", "Open", "Closed");
            // Item 1 has three tiers, from 10 at 5, from 100 at 4 and from 1000 at 3 EUR, and the
            // remaining tiers are zero.
            Sql("INSERT INTO tblSaleItems (Id, SupplierId, CurrencyId, Quantity1, Price1, Quantity2, Price2, Quantity3, Price3, Quantity4, Price4, Quantity5, Price5) VALUES " +
                "(1, 1, 2, 10, 5, 100, 4, 1000, 3, 0, 0, 0, 0), (2, 2, 2, 1, 5, 0, 0, 0, 0, 0, 0, 0, 0), (3, 1, 9, 1, 5, 0, 0, 0, 0, 0, 0, 0, 0)");
            float fPrice;
            int nCurrId;
            string sCurrMark;

            Assert.True(app.getSaleItemPrice(1, 150, out fPrice, out nCurrId, out sCurrMark));
            // 150 falls in the tier from 100, and 4 EUR times the EUR rate 25 gives 100, while the
            // returned Id and mark stay the item's EUR.
            Assert.Equal(100f, fPrice);
            Assert.Equal(2, nCurrId);
            Assert.Equal("EUR", sCurrMark);
            Assert.True(app.getSaleItemPrice(1, 1, out fPrice, out nCurrId, out sCurrMark));
            // A quantity below the first tier still takes the first tier's price: 5 × 25 = 125.
            Assert.Equal(125f, fPrice);
            Assert.True(app.getSaleItemPrice(1, 1000, out fPrice, out nCurrId, out sCurrMark));
            // A quantity equal to a tier's start takes that tier: 3 × 25 = 75.
            Assert.Equal(75f, fPrice);
            // An inactive supplier, an unknown currency and a missing item each give false.
            Assert.False(app.getSaleItemPrice(2, 10, out fPrice, out nCurrId, out sCurrMark));
            Assert.False(app.getSaleItemPrice(3, 10, out fPrice, out nCurrId, out sCurrMark));
            Assert.False(app.getSaleItemPrice(4, 10, out fPrice, out nCurrId, out sCurrMark));
        }

        [Fact]
        public void StockQuantitiesCountFromLatestInventory()
        {
            AddCurrenciesAndStocks();
            Sql("INSERT INTO tblStockItems (Id, PartNumber) VALUES (101, @p0)", "R0603-100K");
            Sql("INSERT INTO tblStockInventory (Id, StockId, InventoryDate) VALUES (1, 1, '2026-01-01'), (2, 1, '2026-06-01')");
            // Stock 1 has two inventories, and the later one, counting 10, is the base; the older
            // 500 plays no part.
            Sql("INSERT INTO tblStockInventoryItems (StockId, StockInventoryId, StockItemId, Quantity) VALUES (1, 1, 101, 500), (1, 2, 101, 10)");
            // The receipt of 100 falls on the later inventory's own day and does not count; stock
            // 2 has no inventory, so its older receipt of 2 counts.
            Sql("INSERT INTO tblStockIn (StockItemId, StockId, Quantity, StockInDate) VALUES (101, 1, 100, '2026-06-01'), (101, 1, 3, '2026-06-02'), (101, 2, 2, '2025-01-01')");
            Sql("INSERT INTO tblStockOut (StockItemId, StockId, Quantity, StockOutDate) VALUES (101, 1, 2, '2026-07-01')");
            Sql("INSERT INTO tblStockTransfer (StockItemId, StockInId, StockOutId, Quantity, StockTransferDate) VALUES (101, 1, 2, 4, '2026-07-02'), (101, 2, 1, 1, '2026-07-03')");

            app.checkExistStockQuantities(101);
            // The second call adds nothing: one row per stock remains.
            app.checkExistStockQuantities(101);
            DataTable dt = Table("SELECT * FROM tblStockQuantities ORDER BY StockId");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("R0603-100K", dt.Rows[1]["StockItemPartNumber"]);
            Assert.Equal("Production", dt.Rows[1]["StockName"]);

            Assert.True(app.countStockQuantity(101));
            int nQuantity;
            // 10 counted on 2026-06-01, then +3 in, -2 out, +4 transferred in, -1 transferred out
            Assert.True(app.getStockItemQuantity(101, 1, out nQuantity));
            Assert.Equal(14, nQuantity);
            // no inventory: every movement counts, 2 in - 4 out + 1 in
            Assert.True(app.getStockItemQuantity(101, 2, out nQuantity));
            Assert.Equal(-1, nQuantity);
            Assert.True(app.getOverallStockItemQuantity(101, out nQuantity));
            // The overall quantity sums the stocks: 14 + (-1) = 13.
            Assert.Equal(13, nQuantity);

            string sLocation;
            // Here the stock Id comes before the item Id, while the getters take the item first.
            Assert.True(app.setStockQuantity(1, 101, 7, "A-12"));
            Assert.True(app.getStockItemQuantity(101, 1, out nQuantity));
            // The result 7, rather than the counted 14, shows that the getter reads the stored
            // row.
            Assert.Equal(7, nQuantity);
            Assert.True(app.getStockItemLocation(101, 1, out sLocation));
            Assert.Equal("A-12", sLocation);
        }

        [Fact]
        public void StockQuantityCallsRefuseIdZero()
        {
            int nQuantity;
            string sLocation;
            // Item Id 0 makes every call return false and leaves tblStockQuantities empty.
            Assert.False(app.countStockQuantity(0));
            Assert.False(app.getStockItemQuantity(0, 1, out nQuantity));
            Assert.False(app.getOverallStockItemQuantity(0, out nQuantity));
            Assert.False(app.setStockQuantity(1, 0, 5, "A"));
            Assert.False(app.getStockItemLocation(0, 1, out sLocation));
            app.checkExistStockQuantities(0);
            Assert.Equal(0, Table("SELECT * FROM tblStockQuantities").Rows.Count);
        }

        [Fact]
        public void StockUnitLooksUpByPartNumberEndingAndById()
        {
            Sql("INSERT INTO tblStockItems (Id, PartNumber, Description) VALUES (101, @p0, @p1)", "R0603-100K", "Resistor 100k");
            StockUnit unit = new StockUnit();

            // The text is matched against the end of the part number.
            StockUnit.Part part = unit.PullData("100K");
            Assert.Equal("101", part.sku);
            Assert.Equal("Resistor 100k", part.description);
            Assert.Equal("R0603-100K", unit.ToString());
            // R0603 begins the part number but does not end it, so there is no match and the
            // result is null.
            Assert.Null(unit.PullData("R0603"));
            // An empty string throws instead of returning null.
            Assert.Throws<ArgumentNullException>(() => unit.PullData(""));

            unit = new StockUnit();
            // The Id overload reports success and fills unit.part; Id 0 gives false.
            Assert.True(unit.PullData(101));
            Assert.Equal("R0603-100K", unit.part.manufacturerPartNumber);
            Assert.False(unit.PullData(0));
        }
    }
}
