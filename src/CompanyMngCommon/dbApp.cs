/*
 * Sets up and queries the MySQL inventory database behind the stock application. It builds the
 * connection settings, creates the schema, user and tables, and works out prices, per-warehouse
 * quantities and serial numbers from the stored rows. Startup goes through dbInitialCheck, which
 * runs dbCreateNew whether or not the first connection test succeeds. Quantities have two layers:
 * checkExistStockQuantities inserts a zero row in tblStockQuantities per warehouse,
 * countStockQuantity rebuilds that row from the latest inventory plus later movements, and the
 * getters read the stored value back. Many methods catch failures and show a message box, but some
 * index rows outside any try and let the exception reach the caller.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace CompanyMngCommon
{
    /// <summary>
    /// Instance state is limited to the read-only value tables. Each data method creates its own
    /// dbUtils helper, so one instance can serve repeated calls.
    /// </summary>
    public class dbApp
    {
        /// <summary>
        /// Read-only ascending value tables. The number in each field name equals its entry count,
        /// and every entry lies between 100 and 976.
        /// </summary>
        public readonly float[] fValues6 = new float[] { 100, 150, 220, 330, 470, 680 };
        public readonly float[] fValues12 = new float[] { 100, 120, 150, 180, 220, 270, 330, 390, 470, 560, 680, 820 };
        public readonly float[] fValues24 = new float[] { 100, 110, 120, 130, 150, 160, 180, 200, 220, 240, 270, 300, 330, 360, 390, 430, 470, 510, 560, 620, 680, 750, 820, 910 };
        public readonly float[] fValues96 = new float[] { 100, 102, 105, 107, 110, 113, 115, 118, 121, 124, 127, 130, 133, 137, 140, 143, 147, 150, 154, 158, 162, 165, 169, 174, 178, 182, 187, 191, 196, 200, 205, 210, 215, 221, 226, 232, 237, 243, 249, 255, 261, 267, 274, 280, 287, 294, 301, 309, 316, 324, 332, 340, 348, 357, 365, 374, 383, 392, 402, 412, 422, 432, 442, 453, 464, 475, 487, 499, 511, 523, 536, 549, 562, 576, 590, 604, 619, 634, 649, 665, 681, 698, 715, 732, 750, 768, 787, 806, 825, 845, 866, 887, 909, 931, 953, 976 };

        /// <summary>
        /// The host comes from the SqlServer app setting. When that key is absent, the built-in
        /// fallback host is used instead.
        /// </summary>
        public static readonly string sSqlServer = System.Configuration.ConfigurationManager.AppSettings["SqlServer"] ?? "192.168.1.43";
        public const string sSqlPort = "3306";
        /// <summary>
        /// dbCreateNew creates this login and grants it rights on sSqlDb. Changing either value
        /// makes the next dbCreateNew run create and grant a new user or schema, and leaves the old
        /// ones as they are.
        /// </summary>
        public const string sSqlUid = "stockmng";
        /// <summary>
        /// Read from the SqlPwd app setting with no fallback. The same value goes into the
        /// connection string and into the CREATE USER statement, where it sits between single
        /// quotes, so the configured password must not contain a quote character.
        /// </summary>
        public static readonly string sSqlPwd = System.Configuration.ConfigurationManager.AppSettings["SqlPwd"];
        public const string sSqlDb = "stockmng";
        private const string sSqlRootUid = "root";
        /// <summary>
        /// Root credentials. Only dbCreateNew uses them, for the server-level statements that
        /// create the schema and the user and grant the rights.
        /// </summary>
        private static readonly string sSqlRootPwd = System.Configuration.ConfigurationManager.AppSettings["SqlRootPwd"];
        /// <summary>
        /// Static readonly fields are initialised in textual order, so this line must stay below
        /// sSqlServer and sSqlPwd; moved above them, it would be built from null values. Because it
        /// names the database, opening it fails while the schema does not exist yet.
        /// </summary>
        internal static readonly string sSqlConnection = "Server=" + dbApp.sSqlServer + ";Port=" + dbApp.sSqlPort + ";User Id=" + dbApp.sSqlUid + ";Password=" + dbApp.sSqlPwd + ";Database=" + dbApp.sSqlDb;

        /// <summary>
        /// Table names used by the CREATE TABLE statements and passed to dbUtils.dbOpenDataTable.
        /// Several queries below spell table names and the schema literally, so renaming a constant
        /// does not rename those.
        /// </summary>
        public const string sDbTblStockItems = "tblStockItems";
        public const string sDbTblStockGroups = "tblStockGroups";
        public const string sDbTblManufacturers = "tblManufacturers";
        public const string sDbTblSuppliers = "tblSuppliers";
        public const string sDbTblCurrency = "tblCurrency";
        public const string sDbTblSaleItems = "tblSaleItems";
        public const string sDbTblCustomers = "tblCustomers";
        public const string sDbTblJobTypes = "tblJobTypes";
        public const string sDbTblJobs = "tblJobs";
        public const string sDbTblStockIn = "tblStockIn";
        public const string sDbTblStockOut = "tblStockOut";
        public const string sDbTblStockTransfer = "tblStockTransfer";
        public const string sDbTblStockInNotes = "tblStockInNotes";
        public const string sDbTblStockOutNotes = "tblStockOutNotes";
        public const string sDbTblStockTransferNotes = "tblStockTransferNotes";
        public const string sDbTblStocks = "tblStocks";
        public const string sDbTblStockQuantities = "tblStockQuantities";
        public const string sDbTblBomTypes = "tblBomTypes";
        public const string sDbTblBomList = "tblBomList";
        public const string sDbTblBomItems = "tblBomItems";
        public const string sDbTblBomVariants = "tblBomVariants";
        /// <summary>
        /// The constant name is plural, but the table it names is tblProductLabel.
        /// </summary>
        public const string sDbTblProductLabels = "tblProductLabel";
        public const string sDbTblProductTemplates = "tblProductTemplates";
        public const string sDbTblSerialNumbers = "tblSerialNumbers";
        public const string sDbTblUsers = "tblUsers";
        public const string sDbTblUserGroups = "tblUserGroups";
        public const string sDbTblWfTasks = "tblWfTasks";
        public const string sDbTblWfTaskTypes = "tblWfTaskTypes";
        public const string sDbTblProducts = "tblProducts";
        public const string sDbTblStockInventory = "tblStockInventory";
        public const string sDbTblStockInventoryItems = "tblStockInventoryItems";

        /// <summary>
        /// Returns true with a status text when the application login can connect; sText is
        /// assigned on every path. Both branches call dbCreateNew. On success it creates any table
        /// missing from an existing schema. On failure it lets the root login create the schema,
        /// user and grant before a second test.
        /// </summary>
        public bool dbInitialCheck(out string sText)
        {
            dbUtils dbUtil = new dbUtils();
            if (dbUtil.dbTestConnect())
            {
                // Runs even when the connection already works, so new table definitions reach
                // existing databases on the next start.
                dbCreateNew();
                sText = "SQL database connection OK.\r\n ";
                return true;
            }
            else
            {
                //try to create new database
                dbCreateNew();
                // This second test alone decides the result. False means the root setup did not
                // make the application login reachable either.
                if (dbUtil.dbTestConnect())
                {
                    sText = "New SQL databse created.\r\n ";
                    return true;
                }
                else
                {
                    sText = "SQL database connection failed!\r\n Check Your network or VPN connection!\r\n ";
                    return false;
                }
            }
            
        }
        //Database creation functions
        public void dbCreateNew()
        {
            // Uses two connections. conn logs in as root without a database, for the server-level
            // statements. con logs in as the application user on the schema, for the tables. All
            // commands are built first and run together at the end.
            MySqlConnection conn;
            MySqlConnection con;
            string sConnection = "Server=" + dbApp.sSqlServer + ";Port=" + dbApp.sSqlPort + ";User Id=" + dbApp.sSqlRootUid + ";Password=" + dbApp.sSqlRootPwd;
            conn = new MySqlConnection(sConnection);

            sConnection = dbApp.sSqlConnection;
            con = new MySqlConnection(sConnection);


            // IF NOT EXISTS makes this a no-op on later runs. The character set applies only when
            // the schema is first created.
            String sQuery1 = "CREATE DATABASE IF NOT EXISTS " + dbApp.sSqlDb + " CHARACTER SET = 'UTF8' ";
            MySqlCommand cmd = new MySqlCommand(sQuery1, conn);


            // This statement has no IF NOT EXISTS, so once the user exists the server rejects it
            // on every later run. The empty catch below absorbs that error.
            String sQuery2 = "CREATE USER '" + dbApp.sSqlUid + "'@'%' IDENTIFIED BY '" + dbApp.sSqlPwd + "';";
            MySqlCommand cmd2 = new MySqlCommand(sQuery2, conn);
            String sQuery;

            // Grants every privilege on the schema to the application user from any host ('%').
            String sQuery3 = "GRANT ALL ON " + dbApp.sSqlDb + ".* TO '" + dbApp.sSqlUid + "'@'%';";
            MySqlCommand cmd3 = new MySqlCommand(sQuery3, conn);


            // Id here has no AUTO_INCREMENT, so every insert must supply the Id itself;
            // tblProducts works the same way. CREATE TABLE IF NOT EXISTS leaves existing tables
            // unchanged, so adding a column to any definition here has no effect on a database
            // that already has the table.
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockItems + "(" +
                "Id int PRIMARY KEY, " +
                "ClassA int, " +
                "ClassB int, " +
                "ClassC int, " +
                "PartNumber varchar(64), " +
                "ModelNumber varchar(32), " +
                "Description varchar(255), " +
                "Note varchar(255), " +
                "Manufacturer int, " +
                "StockLocation varchar(16), " +
                "Feature1 varchar(32), " +
                "Feature2 varchar(32), " +
                "Feature3 varchar(32), " +
                "Feature4 varchar(32), " +
                "Feature5 varchar(32), " +
                "Feature6 varchar(32), " +
                "Feature7 varchar(32), " +
                "Feature8 varchar(32), " +
                "Feature9 varchar(32), " +
                "Feature10 varchar(32), " +
                "Feature11 varchar(32), " +
                "Feature12 varchar(32), " +
                "Feature13 varchar(32), " +
                "Feature14 varchar(32), " +
                "Feature15 varchar(32), " +
                "Feature16 varchar(32), " +
                "Quantity int," +
                "QuantityReserved int," +
                "QuantityUnits varchar(16)," +
                "LowQuantityAlert int," +
                "Weight float, " +
                "LastPrice float, " +
                "AvgPrice float, " +
                "Active bool, " +                               
                "CreatedBy int," +
                "Edited datetime" +
				" );";
            // Like every table command below, this one is only created here and runs in the shared
            // block at the end of the method.
            MySqlCommand cmd4 = new MySqlCommand(sQuery, con);

            // tblStockGroups:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockGroups + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "ClassA int, " +
                "ClassB int, " +
                "ClassC int, " +
                "ClassMark varchar(8), " +
                "ClassName varchar(32), " +
                "Description varchar(255), " +
                "Note varchar(255), " +
                "FeatureName1 varchar(32), " +
                "FeatureName2 varchar(32), " +
                "FeatureName3 varchar(32), " +
                "FeatureName4 varchar(32), " +
                "FeatureName5 varchar(32), " +
                "FeatureName6 varchar(32), " +
                "FeatureName7 varchar(32), " +
                "FeatureName8 varchar(32), " +
                "FeatureName9 varchar(32), " +
                "FeatureName10 varchar(32), " +
                "FeatureName11 varchar(32), " +
                "FeatureName12 varchar(32), " +
                "FeatureName13 varchar(32), " +
                "FeatureName14 varchar(32), " +
                "FeatureName15 varchar(32), " +
                "FeatureName16 varchar(32), " +
                "IdStart int," +
                "IdStop int," +
                "CreatedBy int" +
                " );";
            // IdStart and IdStop are plain int columns; no constraint in this definition ties them
            // together or to tblStockItems.Id.
            MySqlCommand cmd5 = new MySqlCommand(sQuery, con);

            // tblManufacturers:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblManufacturers + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Mark varchar(16), " +
                "Name varchar(32), " +
                "Description varchar(64), " +
                "Note varchar(255), " +
                "Web varchar(64), " +
                "Active bool, " +
                "CreatedBy int" +
           " );";
            MySqlCommand cmd6 = new MySqlCommand(sQuery, con);

            // tblSuppliers:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblSuppliers + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Priority int, " +
                "Mark varchar(16), " +
                "Name varchar(32), " +
                "Description varchar(64), " +
                "Note varchar(255), " +
                "Web varchar(64), " +
                "SearchLink varchar(128), " +
                "PriceTag varchar(255), " +
                "QuantityTag varchar(255), " +
                "Active bool, " +
                "CreatedBy int" +
           " );";
            MySqlCommand cmd7 = new MySqlCommand(sQuery, con);


            // tblCustomers:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblCustomers + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Priority int, " +
                "Mark varchar(16), " +
                "Name varchar(64), " +
                "Description varchar(64), " +
                "Note varchar(255), " +
                "Web varchar(64), " +
                "InvoicingAddrStreet1 varchar(64), " +
                "InvoicingAddrStreet2 varchar(64), " +
                "InvoicingAddrCity varchar(64), " +
                "InvoicingAddrZIP varchar(16), " +
                "InvoicingAddrCountry varchar(64), " +
                "ShipingAddrStreet1 varchar(64), " +
                "ShipingAddrStreet2 varchar(64), " +
                "ShipingAddrCity varchar(64), " +
                "ShipingAddrZIP varchar(16), " +
                "ShipingAddrCountry varchar(64), " +
                "VATnumber varchar(16), " +
                "Active bool, " +
                "CreatedBy int" +
           " );";
            MySqlCommand cmd8 = new MySqlCommand(sQuery, con);

            // tblStockInNotes:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockInNotes + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockId int," +
                "SupplierId int," +
                "DocNumber int," +
                "StockName varchar(32), " +
                "SupplierName varchar(64), " +
                "InvoiceNumber varchar(32), " +
                "InvoiceDate date, " +
                "Description varchar(64), " +
                "Note varchar(255), " +
                "CurrencyId int," +
                "CurrencyRate float, " +
                "Open bool, " +
                "Valid bool, " +
                "CreatedBy int" +
           " );";
            MySqlCommand cmd9 = new MySqlCommand(sQuery, con);

            // tblStockOutNotes:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockOutNotes + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockId int," +
                "JobId int," +
                "CustomerId int," +
                "DocNumber int, " +
                "StockName varchar(32), " +
                "JobNumber int, " +
                "JobName varchar(64)," +
                "InvoiceNumber varchar(32), " +
                "Description varchar(64), " +
                "CustomerName varchar(64), " +
                "ReleaseDate date, " +
                "Note varchar(255), " +
                "CurrencyId int," +
                "Open bool, " +
                "Valid bool, " +
                "CreatedBy int" +
           " );";
            MySqlCommand cmd10 = new MySqlCommand(sQuery, con);

            // tblStockTransferNotes:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockTransferNotes + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockFromId int," +
                "StockToId int," +
                "JobId int," +
                "DocNumber int," +
                "StockFromName varchar(32), " +
                "StockToName varchar(32), " +
                "JobNumber int, " +
                "JobName varchar(64)," +
                "InvoiceNumber varchar(32)," +
                "Description varchar(64), " +                
                "Note varchar(255), " +
                "TransferDate date, " +
                "CurrencyRate float, " +
                "Open bool, " +
                "Valid bool, " +
                "CreatedBy int" +
           " );";
            MySqlCommand cmd11 = new MySqlCommand(sQuery, con);

            // tblCurrency:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblCurrency + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Mark varchar(8), " +
                "Name varchar(32), " +
                "Rate float" +
           " );";
            // getSaleItemPrice multiplies prices by Rate. Elsewhere in this class, the row with Id
            // 1 is read as the default currency.
            MySqlCommand cmd12 = new MySqlCommand(sQuery, con);

            // tblSaleItems:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblSaleItems + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockItemId int, " +
                "ManufacturerId int," +
                "SupplierId int," +
                "Priority int," +
                 "StockItemPartNumber varchar(64)," +
                "OrderNumber varchar(64), " +
                "ManufacturerName varchar(32), " +
                "SupplierName varchar(64), " +
                "Note varchar(255), " +
                "MOQ int," +
                "LeadTime int," +
                "Quantity1 int," +
                "Price1 float," +
                "Quantity2 int," +
                "Price2 float," +
                "Quantity3 int," +
                "Price3 float," +
                "Quantity4 int," +
                "Price4 float," +
                "Quantity5 int," +
                "Price5 float," +
                "CurrencyId int, " +
                "Active bool, " +
                "CreatedBy int," +
                "Edited datetime" +
           " );";
            // Quantity1..Quantity5 pair with Price1..Price5 as the price-break tiers read by
            // getSaleItemPrice, where a tier quantity of 0 switches that tier off.
            MySqlCommand cmd13 = new MySqlCommand(sQuery, con);

            // tblStockIn:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockIn + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockInNoteId int," +
                "StockItemId int," +
                "StockId int," +
                "SupplierId int," +
                "SaleItemId int," +
                "StockItemPartNumber varchar(64)," +
                "SerialNumber varchar(32), " +
                "SupplierName varchar(64), " +
                "StockName varchar(32), " +
                "Quantity int," +
                "Price float," +
                "CurrencyId int, " +
                "CurrencyMark varchar(8), " +
                "StockInDate date," +
                "StockPrice float," +
                "StockCurrencyId int, " +
                "StockCurrencyMark varchar(8)," +
                "CreatedBy int," +
                "Edited datetime" +
           " );";
            // getStockItemPrice averages StockPrice per row. countStockQuantity compares
            // StockInDate with the last inventory date.
            MySqlCommand cmd14 = new MySqlCommand(sQuery, con);

            // tblStockOut:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockOut + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +                
                "StockOutNoteId int," +
                "StockItemId int," +
                "StockId int," +
                "CustomerId int," +
                 "StockItemPartNumber varchar(64)," +
                "SerialNumber varchar(1024), " +
                "CustomerName varchar(64), " +
                "StockName varchar(32), " +
                "Quantity int," +
                "Price float," +
                "CurrencyId int, " +
                "CurrencyMark varchar(8), " +
                "StockOutDate date," +
                "QtyShipped int," +
                "QtyPending int," +
                "Note varchar(1024), " +
                "CreatedBy int," +
                "Edited datetime" +
           " );";
            // countStockQuantity subtracts these rows. SerialNumber and Note are varchar(1024)
            // here, wider than the matching tblStockIn columns.
            MySqlCommand cmd15 = new MySqlCommand(sQuery, con);

            // tblStockTransfer:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockTransfer + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockTransferNoteId int," +
                "StockItemId int," +
                "StockInId int," +
                "StockOutId int," +
                "StockItemPartNumber varchar(64)," +
                "SerialNumber varchar(32), " +
                "StockInName varchar(32), " +
                "StockOutName varchar(32), " +
                "Quantity int," +
                "StockInPrice float," +
                "StockInCurrencyId int, " +
                "StockInCurrencyMark varchar(8), " +
                "StockOutPrice float," +
                "StockOutCurrencyId int, " +
                "StockOutCurrencyMark varchar(8), " +
                "StockTransferDate date," +
                "CreatedBy int," +
                "Edited datetime" +
           " );";
            // StockInId and StockOutId hold warehouse ids. countStockQuantity adds a row to the
            // warehouse in StockInId and subtracts it from the one in StockOutId. The first
            // getStockItemPrice overload averages StockInPrice for the StockInId warehouse.
            MySqlCommand cmd16 = new MySqlCommand(sQuery, con);

            // tblJobTypes:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblJobTypes + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Mark varchar(16), " +
                "Name varchar(64), " +
                "Note varchar(255), " +
                "Active bool, " +
                "CreatedBy int" +
           " );";
            MySqlCommand cmd17 = new MySqlCommand(sQuery, con);

            // tblJobs:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblJobs + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "JobTypeId int," +
                "CustomerId int," +
                "SupplierId int," +
                "JobNumber int, " +
                "JobPrefix varchar(8), " +
                "JobName varchar(64), " +
                "Note varchar(255), " +
                "JobStart datetime, " +
                "JobEnd datetime, " +
                "Active bool, " +
                "Valid bool, " +
                "CreatedBy int," +
                "Edited datetime" +
           " );";
            MySqlCommand cmd18 = new MySqlCommand(sQuery, con);

            // tblStocks:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStocks + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Mark varchar(8), " +
                "Name varchar(32), " +
                "Description varchar(64), " +
                "Priority int," +
                "CurrencyId int" +
                " );";
            // Warehouse list. Priority is copied into tblStockQuantities rows, and CurrencyId
            // picks the currency reported by the first getStockItemPrice overload and by
            // getStockCurrency.
            MySqlCommand cmd19 = new MySqlCommand(sQuery, con);

            // tblStockQuantities:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockQuantities + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockItemId int," +
                "StockId int," +
                "StockItemPartNumber varchar(64)," +
                "StockName varchar(32), " +
                "StockPriority int," +
                "Quantity int," +  
				"QuantityReserved int," +
				"StockLocation varchar(16)," +
                "Edited datetime" +
                " );";
            // One cached quantity per item and warehouse. No unique key covers StockItemId plus
            // StockId; checkExistStockQuantities avoids duplicates with a NOT EXISTS test instead.
            MySqlCommand cmd20 = new MySqlCommand(sQuery, con);

            // tblBomTypes:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblBomTypes + "(" +
                        "Id int PRIMARY KEY  NOT NULL AUTO_INCREMENT, " +
                        "Mark varchar(16), " +
                        "Name varchar(64), " +
                        "Note varchar(255), " +
                        "Active bool, " +
                        "CreatedBy int" +
                        " );";
            MySqlCommand cmd21 = new MySqlCommand(sQuery, con);


            // tblBomList:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblBomList + "(" +
                        "Id int PRIMARY KEY  NOT NULL AUTO_INCREMENT, " +
                        "BomType int," +
                        "DocName varchar(32), " +
                        "DocNumber varchar(32), " +
                        "DocRevision varchar(16), " +
                        "Author varchar(32), " +
                        "CreationDate date, " +
                        "Description varchar(64), " +
                        "Note varchar(255), " +
                        "Open bool, " +
                        "Valid bool, " +
                        "CreatedBy int" +
                        " );";
            MySqlCommand cmd22 = new MySqlCommand(sQuery, con);

            // tblBomItems:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblBomItems + "(" +
                        "Id int PRIMARY KEY  NOT NULL AUTO_INCREMENT, " +
                        "BomId int," +
                        "BomPosition int," +
                        "ItemReference varchar(256), " +
                        "StockItemId int," +
                        "SaleItemId int," +
                        "StockItemPartNumber varchar(64), " +
                        "ItemQuantity int," +
                        "Active bool, " +
                        "VariantId int," +
                        "VariantMark varchar(16)," +
                        "Note varchar(64), " +
                        "Edited datetime" +
                        " );";
            MySqlCommand cmd23 = new MySqlCommand(sQuery, con);

            // tblBomVariants:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblBomVariants + "(" +
                        "Id int PRIMARY KEY NOT NULL AUTO_INCREMENT, " +
                        "BomId int," +
                        "VariantMark varchar(16), " +
                        "VariantDescription varchar(256), " +
                        "Active bool, " +
                        "Edited datetime" +
                        " );";
            MySqlCommand cmd24 = new MySqlCommand(sQuery, con);


            // tblProductLabel:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblProductLabels + "(" +
                        "Id int PRIMARY KEY AUTO_INCREMENT, " +
                        "StockItemId int, " +
                        "LabelName varchar(32), " +
                        "LabelSize varchar(32), " +
                        "PartNumber varchar(64), " +
                        "ModelNumber varchar(32), " +
                        "LabelTemplate varchar(4096)" +
                        " );";
            MySqlCommand cmd25 = new MySqlCommand(sQuery, con);

            // tblProductTemplates:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblProductTemplates + "(" +
                        "Id int PRIMARY KEY AUTO_INCREMENT, " +
                        "StockItemId int, " +
                        "TemplateName varchar(32), " +
                        "FileSuffix varchar(8), " +
                        "FileType varchar(16), " +
                        "PartNumber varchar(64), " +
                        "ModelNumber varchar(32), " +
                        "Revision varchar(8), " +
                        "Variant varchar(8), " +
                        "Mfg varchar(8), " +
                        "Template varchar(4096)" +
                        " );";
            MySqlCommand cmd26 = new MySqlCommand(sQuery, con);

            // tblSerialNumbers:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblSerialNumbers + "(" +
                        "Id int PRIMARY KEY AUTO_INCREMENT, " +
                        "StockItemId int, " +
                        "PartNumber varchar(64), " +
                        "Revision varchar(8), " +
                        "Variant varchar(8), " +
                        "SerialNumber varchar(32), " +
                        "Created datetime, " +
                        "LabelPrinted bool," +
                        "FilesGenerated bool" +
                        " );";
            MySqlCommand cmd27 = new MySqlCommand(sQuery, con);

            // tblProducts:
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblProducts + "(" +
                "Id int PRIMARY KEY, " +
                "ClassA int, " +
                "ClassB int, " +
                "ClassC int, " +
                "ProductNumber varchar(16), " +
                "Name varchar(32), " +
                "Description varchar(255), " +
                "Note varchar(255), " +                
                "Manufacturer int, " +                
                "Active bool, " +
                "CreatedBy int," +
                "IssueDate datetime," +
                "Edited datetime" +
                 " );";
            MySqlCommand cmd28 = new MySqlCommand(sQuery, con);

            //tblStockInventory
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockInventory + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockId int," +
                "DocNumber int," +
                "StockName varchar(32), " +
                "DocName varchar(32), " +
                "InventoryDate date, " +
                "Note varchar(255)," +
                "Open bool," +
                "Valid bool," +
                "CreatedBy int," +
                "Edited datetime" +
           " );";
            // Stock count documents per warehouse. countStockQuantity uses the one with the
            // greatest InventoryDate as its baseline.
            MySqlCommand cmd29 = new MySqlCommand(sQuery, con);

            //tblStockInventoryItems
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblStockInventoryItems + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "StockId int," +
                "StockInventoryId int," +
                "StockItemId int, " +
                "Quantity float, " +
                "StockName varchar(32), " +
                "PartNumber varchar(64)," +
                "Location varchar(16)," +
                "InventoryDate date, " +
                "Note varchar(255), " +
                "CreatedBy int," +
                "Edited datetime" +
           " );";
            // Quantity is float here, but countStockQuantity reads it with int.Parse. A fractional
            // value therefore throws there and the baseline becomes 0.
            MySqlCommand cmd30 = new MySqlCommand(sQuery, con);

            //tblUsers: Id  UgroupId FirstName  LastName      Email     JobPosition  Username
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblUsers + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "UgroupId int," +
                "Username varchar(32), " +
                "FirstName varchar(32), " +
                "LastName varchar(32), " +
                "Email varchar(32), " +
                "JobPosition varchar(64), " +
                "Created datetime" +
           " );";
            MySqlCommand cmd31 = new MySqlCommand(sQuery, con);

            //tblUserGroups: Id GroupName Description Cost
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblUserGroups + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "GroupName varchar(32), " +
                "Description varchar(64)," +
                "HourCosts float, " +
                "Currency int," +
                "Created datetime" +
           " );";
            MySqlCommand cmd32 = new MySqlCommand(sQuery, con);

            //tblWfTasks: Id UserId  ProjectId TaskType Hours TaskDescription Issues ToDo
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblWfTasks + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "UserId int," +
                "ProjectId int," +
                "TaskTypeId int," +
                "TaskHours float, " +
                "TaskDateStart date," +
                "TaskDateEnd date," +
                "TaskOtherCosts float," +
                "Currency int," +
                "TaskName varchar(64), " +
                "TaskDetails varchar(1024)," +
                "Issues varchar(512)," +
                "ToDo varchar(512)," +
                "Created datetime" +
           " );";
            MySqlCommand cmd33 = new MySqlCommand(sQuery, con);

            //tblWfTaskTypes: Id Mark Name Description Created
            sQuery = "CREATE TABLE IF NOT EXISTS " + dbApp.sDbTblWfTaskTypes + "(" +
                "Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Mark varchar(8), " +
                "Name varchar(32), " +
                "Description varchar(64)," +                
                "Created datetime" +
           " );";
            MySqlCommand cmd34 = new MySqlCommand(sQuery, con);




            // Each root statement has its own try, so one failure does not stop the next, and
            // errors are dropped without a message. The run order is CREATE USER, then CREATE
            // DATABASE, then GRANT.
            try
            {
                conn.Open();
                cmd2.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ) { conn.Close(); }

            try
            {
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ) { conn.Close(); }
            
            
            try
            {
                conn.Open();
                cmd3.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ) { conn.Close(); }

            

            // All table statements share one try, so the first failure skips the rest and shows
            // the error in a message box. The same message appears when con cannot open because
            // the schema is missing. The run order differs from the build order; since no foreign
            // keys are declared, the order does not matter.
            try
            {
                con.Open();
                cmd4.ExecuteNonQuery();
                cmd5.ExecuteNonQuery();
                cmd6.ExecuteNonQuery();
                cmd7.ExecuteNonQuery();
                cmd8.ExecuteNonQuery();
                cmd12.ExecuteNonQuery();
                cmd13.ExecuteNonQuery();
                cmd17.ExecuteNonQuery();
                cmd18.ExecuteNonQuery();
                cmd14.ExecuteNonQuery();
                cmd15.ExecuteNonQuery();
                cmd16.ExecuteNonQuery();
                cmd9.ExecuteNonQuery();
                cmd10.ExecuteNonQuery();
                cmd11.ExecuteNonQuery();
                cmd19.ExecuteNonQuery();
                cmd20.ExecuteNonQuery();
                cmd21.ExecuteNonQuery();
                cmd22.ExecuteNonQuery();
                cmd23.ExecuteNonQuery();
                cmd24.ExecuteNonQuery();
                cmd25.ExecuteNonQuery();
                cmd26.ExecuteNonQuery();
                cmd27.ExecuteNonQuery();
                cmd28.ExecuteNonQuery();
                cmd29.ExecuteNonQuery();
                cmd30.ExecuteNonQuery();
                cmd31.ExecuteNonQuery();
                cmd32.ExecuteNonQuery();
                cmd33.ExecuteNonQuery();
                cmd34.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception ex)
            {
                String ss;
                ss = "Error accessing SQL database!\r\n ";
                ss += ex.Message;
                MessageBox.Show(ss);
                con.Close();
            }
        }

        /// <summary>
        /// Returns the price of one item in one warehouse, plus the warehouse currency. By default
        /// it averages StockPrice over the item's stock-ins for that warehouse and StockInPrice
        /// over transfers whose StockInId is that warehouse. Each row counts once regardless of
        /// quantity: rows priced 10 (qty 1) and 20 (qty 9) give 15. With no such rows, or with
        /// bPreferFixedPrice set, it returns LastPrice instead, or false when LastPrice is empty or
        /// 0.
        /// </summary>
        public bool getStockItemPrice(int stockItemId, int stockId, bool bPreferFixedPrice, out float fPrice, out string sCurrMark, out int nCurrId)
        {
            dbUtils dbUtil = new dbUtils();

            fPrice = 0;
            int nQty, i;
            // The schema name here is literal text. It matches sSqlDb only while both stay
            // "stockmng".
            string sQuery = "SELECT * FROM " + " stockmng" + ".tblStockItems WHERE Id=" + stockItemId.ToString() + ";";
            DataTable dtStockItem = new DataTable();
            dbUtil.dbOpenDataTable(out dtStockItem, dbApp.sDbTblStockItems, sQuery);

            sQuery = "SELECT * FROM " + " stockmng" + ".tblStocks WHERE Id=" + stockId.ToString() + ";";
            DataTable dtStocks = new DataTable();
            dbUtil.dbOpenDataTable(out dtStocks, dbApp.sDbTblStocks, sQuery);

            sQuery = "SELECT * FROM " + " stockmng" + ".tblStockIn WHERE StockItemId=" + stockItemId.ToString() + " AND StockId=" + stockId.ToString() + ";";
            DataTable dtStockIn = new DataTable();
            dbUtil.dbOpenDataTable(out dtStockIn, dbApp.sDbTblStockIn, sQuery);

            sQuery = "SELECT * FROM " + " stockmng" + ".tblStockTransfer WHERE StockItemId=" + stockItemId.ToString() + " AND StockInId=" + stockId.ToString() + ";";
            DataTable dtStockTransfer = new DataTable();
            dbUtil.dbOpenDataTable(out dtStockTransfer, dbApp.sDbTblStockTransfer, sQuery);

            #region Currency
            DataTable dtCurrency = new DataTable();
            dbUtil.dbOpenDataTable(out dtCurrency, dbApp.sDbTblCurrency, null);

            // This line and the int.Parse below read dtStocks.Rows[0] outside any try. An unknown
            // stockId therefore throws to the caller before the item check, and a NULL CurrencyId
            // makes int.Parse throw.
            string sSelection = "Id = " + dtStocks.Rows[0]["CurrencyId"]?.ToString();
            DataRow[] rows = dtCurrency.Select(sSelection);

            // An unknown currency id leaves the mark empty, but nCurrId still carries the id from
            // the warehouse row.
            if (rows.Count() > 0) sCurrMark = rows[0]["Mark"].ToString(); else sCurrMark = "";
            nCurrId = int.Parse(dtStocks.Rows[0]["CurrencyId"].ToString());
            #endregion

            // The currency outputs are already set when this returns false for a missing item.
            if (dtStockItem.Rows.Count == 0) { fPrice = 0; return false; }
            else
            {
                try
                {
                    nQty = 0;
                    i = 0;
                    // A NULL Quantity or StockPrice makes the parse throw, and the catch turns
                    // that into a message box and false. nQty totals the quantities, but the price
                    // uses only the row count i.
                    foreach (DataRow dr in dtStockIn.Rows)
                    {
                        nQty += int.Parse(dr["Quantity"].ToString());
                        fPrice += float.Parse(dr["StockPrice"].ToString());
                        i++;
                    }

                    foreach (DataRow dr in dtStockTransfer.Rows)
                    {
                        nQty += int.Parse(dr["Quantity"].ToString());
                        fPrice += float.Parse(dr["StockInPrice"].ToString());
                        i++;
                    }

                    // | and & are the non-short-circuit forms; on bools they give the same result
                    // as || and &&, but both sides are evaluated. When this branch returns false,
                    // fPrice still holds the summed row prices, not 0.
                    if (i == 0 | bPreferFixedPrice)
                    {
                        // LastPrice is compared as text, so only an empty value (NULL) or exactly
                        // "0" counts as missing; a stored float 0 formats as "0".
                        if (dtStockItem.Rows[0]["LastPrice"].ToString() != "" &
                            dtStockItem.Rows[0]["LastPrice"].ToString() != "0") fPrice = float.Parse(dtStockItem.Rows[0]["LastPrice"].ToString());
                        else return false;
                    }
                    else
                    { fPrice = fPrice / i; }

                    return true;
                }
                catch (Exception ex)
                {
                    string s = "Chyba při výpočtu ceny položky.\r\n";

                    MessageBox.Show(s + ex, "Chyba");
                    return false;
                }
            }
        }

        /// <summary>
        /// Same rule as the first overload, but over stock-ins from every warehouse, and transfers
        /// are not read. The mark always comes from currency Id 1, whatever currency the rows were
        /// booked in, and no currency id is returned. Nothing is indexed before the item check, so
        /// an unknown item only returns false.
        /// </summary>
        public bool getStockItemPrice(int stockItemId, bool bPreferFixedPrice, out float fPrice, out string sCurrMark)
        {
            dbUtils dbUtil = new dbUtils();

            fPrice = 0;
            int nQty, i;
            string sQuery = "SELECT * FROM " + " stockmng" + ".tblStockItems WHERE Id=" + stockItemId.ToString() + ";";
            DataTable dtStockItem = new DataTable();
            dbUtil.dbOpenDataTable(out dtStockItem, dbApp.sDbTblStockItems, sQuery);

            sQuery = "SELECT * FROM " + " stockmng" + ".tblStockIn WHERE StockItemId=" + stockItemId.ToString() + ";";
            DataTable dtStockIn = new DataTable();
            dbUtil.dbOpenDataTable(out dtStockIn, dbApp.sDbTblStockIn, sQuery);

            DataTable dtCurrency = new DataTable();
            dbUtil.dbOpenDataTable(out dtCurrency, dbApp.sDbTblCurrency, null);

            // Id 1 is treated as the default currency here, as in getDefaultCurrency.
            string sSelection = "Id = 1";
            DataRow[] rows = dtCurrency.Select(sSelection);

            if (rows.Count() > 0) sCurrMark = rows[0]["Mark"].ToString(); else sCurrMark = "";


            if (dtStockItem.Rows.Count == 0) { fPrice = 0; return false; }
            else
            {
                try
                {
                    nQty = 0;
                    i = 0;
                    foreach (DataRow dr in dtStockIn.Rows)
                    {
                        nQty += int.Parse(dr["Quantity"].ToString());
                        fPrice += float.Parse(dr["StockPrice"].ToString());
                        i++;
                    }

                    if (i == 0 | bPreferFixedPrice)
                    {
                        if (dtStockItem.Rows[0]["LastPrice"].ToString() != "" &
                            dtStockItem.Rows[0]["LastPrice"].ToString() != "0") fPrice = float.Parse(dtStockItem.Rows[0]["LastPrice"].ToString());
                        else return false;
                    }
                    else
                    { fPrice = fPrice / i; }

                    return true;
                }
                catch (Exception ex)
                {
                    string s = "Chyba při výpočtu ceny položky.\r\n";

                    MessageBox.Show(s + ex, "Chyba");
                    return false;
                }
            }
        }

        /// <summary>
        /// Recomputes tblStockQuantities.Quantity for one item in every warehouse. It starts from
        /// the latest stock count, adds stock-ins and incoming transfers, and subtracts stock-outs
        /// and outgoing transfers dated after that count: a count of 50, a later stock-in of 20, a
        /// stock-out of 5 and an outgoing transfer of 10 give 55. The target row must already exist
        /// (see checkExistStockQuantities). If it does not, the update indexes an empty table, the
        /// catch shows a message and the remaining warehouses are skipped.
        /// </summary>
        public bool countStockQuantity(int StockItemId)
        {
            dbUtils dbUtil = new dbUtils();
            MySqlConnection conn;
            DataTable dtStocks = new DataTable();
            DataTable dtStockQuantities = new DataTable();
            DataTable dtLatestInventory = new DataTable();
            DataTable dtInventoryItems = new DataTable();
            DataTable dtStockInInventory = new DataTable();
            DataTable dtStockOutInventory = new DataTable();
            DataTable dtStockTransferInInventory = new DataTable();
            DataTable dtStockTransferOutInventory = new DataTable();
            string sInventoryDate;
            int nQty = 0;

            if (StockItemId == 0) { return false; }

            // conn carries only the UPDATE; every SELECT goes through dbOpenDataTable.
            if (dbUtil.dbConnect(out conn))
            {
                if (!dbUtil.dbOpenDataTable(out dtStocks, dbApp.sDbTblStocks, null)) { dbUtil.dbClose(conn); return false; }
                try
                {
                    foreach (DataRow drStocks in dtStocks.Rows)
                    {
                        // Read first so that its row Id is available for the UPDATE at the end of
                        // this warehouse's pass.
                        string sQuery3 = "SELECT * FROM tblStockQuantities WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockId = '" + drStocks["Id"].ToString() + "';";
                        dbUtil.dbOpenDataTable(out dtStockQuantities, dbApp.sDbTblStockQuantities, sQuery3);



                        try
                        {
                            // Selects the count with the greatest InventoryDate for this
                            // warehouse. If several counts share that date, the later code uses
                            // whichever row comes first.
                            string sQueryLatestInventory = "SELECT * FROM tblStockInventory WHERE StockId = '" + drStocks["Id"].ToString() + "' AND InventoryDate = (select max(InventoryDate) from tblStockInventory where StockId = '" + drStocks["Id"].ToString() + "');";
                            dbUtil.dbOpenDataTable(out dtLatestInventory, dbApp.sDbTblStockInventory, sQueryLatestInventory);
                            // For a warehouse that has never been counted, Rows[0] throws and the
                            // baseline date falls back to 1900-01-01 with a start of 0, so every
                            // movement is counted.
                            sInventoryDate = DateTime.Parse(dtLatestInventory.Rows[0]["InventoryDate"].ToString()).ToString("yyyy-MM-dd");
                        }
                        catch (Exception) { sInventoryDate = "1900-01-01"; nQty = 0; }



                        try
                        {
                            // Rows[0] throws again when no count exists or when the count has no
                            // line for this item; either way the start is 0. A fractional Quantity
                            // also throws in int.Parse and gives 0.
                            string sQueryInventoryItems = "SELECT * FROM tblStockInventoryItems WHERE StockId = '" + drStocks["Id"].ToString() + "' AND StockInventoryId = '" + dtLatestInventory.Rows[0]["Id"].ToString() + "' AND StockItemId = '" + StockItemId.ToString() + "'; ";
                            dbUtil.dbOpenDataTable(out dtInventoryItems, dbApp.sDbTblStockInventoryItems, sQueryInventoryItems);
                            nQty = int.Parse(dtInventoryItems.Rows[0]["Quantity"].ToString());
                        }
                        catch (Exception) { nQty = 0; }

 

                        // The strict > skips movements dated on the count day itself, so they are
                        // not added on top of the counted quantity. Dates are sent as yyyy-MM-dd
                        // text, and the server compares them with the date columns.
                        string sQuery = "SELECT * FROM tblStockIn WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockId = '" + drStocks["Id"].ToString() +  "' AND StockInDate > '" + sInventoryDate + "' ORDER BY Id ASC;";
                        dbUtil.dbOpenDataTable(out dtStockInInventory, dbApp.sDbTblStockIn, sQuery);

                        string sQuery1 = "SELECT * FROM tblStockOut WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockId = '" + drStocks["Id"].ToString() +  "' AND StockOutDate > '" + sInventoryDate + "' ORDER BY Id ASC;";
                        dbUtil.dbOpenDataTable(out dtStockOutInventory, dbApp.sDbTblStockOut, sQuery1);

                        // Transfers into this warehouse match on StockInId, and transfers out of
                        // it match on StockOutId.
                        string sQuery4 = "SELECT * FROM tblStockTransfer WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockInId = '" + drStocks["Id"].ToString() + "' AND StockTransferDate > '" + sInventoryDate + "' ORDER BY Id ASC;";
                        dbUtil.dbOpenDataTable(out dtStockTransferInInventory, dbApp.sDbTblStockTransfer, sQuery4);
                        string sQuery5 = "SELECT * FROM tblStockTransfer WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockOutId = '" + drStocks["Id"].ToString() + "' AND StockTransferDate > '" + sInventoryDate + "' ORDER BY Id ASC;";
                        dbUtil.dbOpenDataTable(out dtStockTransferOutInventory, dbApp.sDbTblStockTransfer, sQuery5);


                        foreach (DataRow drIn in dtStockInInventory.Rows)
                        {
                            nQty += int.Parse(drIn["Quantity"].ToString());
                        }

                        foreach (DataRow drOut in dtStockOutInventory.Rows)
                        {
                            nQty -= int.Parse(drOut["Quantity"].ToString());
                        }

                        foreach (DataRow drTrfIn in dtStockTransferInInventory.Rows)
                        {
                            nQty += int.Parse(drTrfIn["Quantity"].ToString());
                        }
                        foreach (DataRow drTrfOut in dtStockTransferOutInventory.Rows)
                        {
                            nQty -= int.Parse(drTrfOut["Quantity"].ToString());
                        }



                        // Only Quantity, StockPriority and StockName are rewritten; StockLocation
                        // and Edited keep their stored values.
                        string sQuery2 = "UPDATE stockmng.tblStockQuantities SET Quantity='" + nQty.ToString() + "',StockPriority='" + drStocks["Priority"].ToString() + "',StockName=@StockName WHERE Id = '" + dtStockQuantities.Rows[0]["Id"].ToString() + "';";
                        MySqlCommand myCmd2 = new MySqlCommand(sQuery2, conn);
                        myCmd2.Parameters.AddWithValue("@StockName", drStocks["Name"].ToString());
                        // ExecuteReader runs the UPDATE. The reader must be closed before the next
                        // warehouse's command uses the same connection, because a MySqlConnection
                        // allows only one open reader at a time.
                        MySqlDataReader myReader2 = myCmd2.ExecuteReader();
                        while (myReader2.Read())
                        {
                        }
                        myReader2.Close();


                    }
                    return true;
                }
                catch (Exception ex)
                {
                    string s = "Chyba přístupu do SQL databáze.\r\n";

                    MessageBox.Show(s + ex);
                    return false;
                }
                finally
                {
                    dbUtil.dbClose(conn);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the stored quantity, not a recount, so it is only as current as the last
        /// countStockQuantity or setStockQuantity call. A warehouse with no row throws on Rows[0],
        /// which shows a message box and returns false.
        /// </summary>
        public bool getStockItemQuantity(int StockItemId, int StockId, out int nQuantity)
        {
            dbUtils dbUtil = new dbUtils();
            MySqlConnection conn;
            DataTable dtStockQuantities = new DataTable();

            if (StockItemId == 0) { nQuantity = 0; return false; }

            nQuantity = 0;
            if (dbUtil.dbConnect(out conn))
            {

                try
                {
                    string sQuery3 = "SELECT * FROM tblStockQuantities WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockId = '" + StockId.ToString() + "';";
                    // This early return still runs the finally block, so the connection is closed
                    // on this path too.
                    if (!dbUtil.dbOpenDataTable(out dtStockQuantities, dbApp.sDbTblStockQuantities, sQuery3)) return false;

                    nQuantity = int.Parse(dtStockQuantities.Rows[0]["Quantity"].ToString());
                    
                    return true;
                }
                catch (Exception ex)
                {
                    string s = "Chyba přístupu do SQL databáze.\r\n";

                    MessageBox.Show(s + ex);
                    return false;
                }
                finally
                {
                    dbUtil.dbClose(conn);
                }
            }

            return false;
        }

        /// <summary>
        /// Sums the cached quantities over all warehouses. Warehouses whose lookup fails are
        /// skipped, so the total can be too low while still returning true. A failed connection
        /// returns false.
        /// </summary>
        public bool getOverallStockItemQuantity(int StockItemId, out int nQuantity)
        {
            dbUtils dbUtil = new dbUtils();
            MySqlConnection conn;
            DataTable dtStocks = new DataTable();

            if (StockItemId == 0) { nQuantity = 0; return false; }

            nQuantity = 0;
            if (dbUtil.dbConnect(out conn))
            {
                if (!dbUtil.dbOpenDataTable(out dtStocks, dbApp.sDbTblStocks, null)) { dbUtil.dbClose(conn); return false; }
                try
                {
                    int nQty;                    
                    // Warehouse Ids are parsed from text, so a NULL Id would throw into the catch
                    // and abort the whole sum.
                    foreach (DataRow drStocks in dtStocks.Rows)
                    {
                        // Each call opens its own connection. For a warehouse without a row it
                        // shows its own message box before returning false, so there is one dialog
                        // per such warehouse. Example: warehouses holding 5 and 7, plus a third
                        // with no row, give 12.
                        if (getStockItemQuantity(StockItemId, int.Parse(drStocks["Id"].ToString()), out nQty))
                        {
                            nQuantity = nQuantity + nQty;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    string s = "Chyba přístupu do SQL databáze.\r\n";

                    MessageBox.Show(s + ex);
                    return false;
                }
                finally
                {
                    dbUtil.dbClose(conn);
                }
            }

            return false;
        }

        /// <summary>
        /// Makes sure every warehouse has a tblStockQuantities row for the item, inserting zero
        /// quantities where one is missing; running it again inserts nothing. A new row copies the
        /// item's PartNumber and the warehouse's Name and Priority, and leaves StockLocation NULL.
        /// Id 0 and a failed connection return without doing anything.
        /// </summary>
        public void checkExistStockQuantities(int StockItemId)
        {
            dbUtils dbUtil = new dbUtils();
            if (StockItemId == 0) return;

            MySqlConnection conn;
            if (dbUtil.dbConnect(out conn))
            {
                DataTable dtStocks;
                DataTable dtStockItem;

                string sSelection = "SELECT * FROM tblStockItems WHERE Id = " + StockItemId.ToString() + ";";
                if (!dbUtil.dbOpenDataTable(out dtStocks, dbApp.sDbTblStocks, null)) { dbUtil.dbClose(conn); return; }
                // If the item id is unknown, this table is empty. The insert loop then throws on
                // Rows[0] at the first warehouse, the catch shows a message, and nothing is
                // inserted.
                if (!dbUtil.dbOpenDataTable(out dtStockItem, dbApp.sDbTblStocks, sSelection)) { dbUtil.dbClose(conn); return; }
                try
                {
                	foreach (DataRow drStocks in dtStocks.Rows)
					{                    
						// INSERT ... SELECT FROM dual WHERE NOT EXISTS makes the insert
						// conditional within a single statement, so rows that already exist are
						// left untouched. Edited is stamped with the local clock.
						string sQuery = "INSERT INTO tblStockQuantities (StockItemId, StockItemPartNumber, StockId, StockName, StockPriority, Quantity, QuantityReserved, Edited) SELECT '" + StockItemId.ToString() + "',@PartNumber,'" + drStocks["Id"].ToString() + "',@StockName,'" + drStocks["Priority"].ToString() + "','0','0','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' FROM dual WHERE NOT EXISTS(SELECT * FROM tblStockQuantities WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockId = '" + drStocks["Id"].ToString() +  "');";
						MySqlCommand myCmd2 = new MySqlCommand(sQuery, conn);
						myCmd2.Parameters.AddWithValue("@PartNumber", dtStockItem.Rows[0]["PartNumber"].ToString());
						myCmd2.Parameters.AddWithValue("@StockName", drStocks["Name"].ToString());
						// Executes the insert; the reader is closed before the next warehouse's
						// command, since the connection allows one open reader.
						MySqlDataReader myReader2 = myCmd2.ExecuteReader();
						while (myReader2.Read())
						{
						}
						myReader2.Close();
					}
                }
                catch (Exception ex)
                {
                    string s = "Chyba přístupu do SQL databáze.\r\n";

                    MessageBox.Show(s + ex);
                }
                finally
                {
                    dbUtil.dbClose(conn);
                }
            }
        }

        /// <summary>
        /// Overwrites the quantity and location for one item in one warehouse and stamps Edited
        /// with local time. If the pair has no tblStockQuantities row, the UPDATE matches nothing
        /// but the method still returns true. A later countStockQuantity call replaces this
        /// quantity with a recomputed one.
        /// </summary>
        public bool setStockQuantity(int StockId, int StockItemId, int Quantity, string Location)
        {
            dbUtils dbUtil = new dbUtils();
            if (StockItemId == 0) { return false; }

            MySqlConnection conn;
            if (dbUtil.dbConnect(out conn))
            {
                try
                {
                    string sQuery = "UPDATE stockmng.tblStockQuantities SET Quantity='" + Quantity.ToString() + "',StockLocation=@Location,Edited='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockId = '" + StockId.ToString() + "';";
                    MySqlCommand myCmd2 = new MySqlCommand(sQuery, conn);
                    // A null Location is stored as an empty string rather than NULL.
                    myCmd2.Parameters.AddWithValue("@Location", Location ?? "");
                    MySqlDataReader myReader2 = myCmd2.ExecuteReader();
                    while (myReader2.Read())
                    {
                    }
                    myReader2.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    string s = "Chyba přístupu do SQL databáze.\r\n";

                    MessageBox.Show(s + ex);
                    return false;
                }
                finally
                {
                    dbUtil.dbClose(conn);
                }
            }

            return false;
        }


        /// <summary>
        /// When the connection fails, this returns false with an empty location.
        /// </summary>
        public bool getStockItemLocation(int StockItemId, int StockId, out string sLocation)
        {
            dbUtils dbUtil = new dbUtils();
            MySqlConnection conn;
            DataTable dtStockQuantities = new DataTable();

            if (StockItemId == 0) { sLocation = ""; return false; }

            sLocation = "";
            if (dbUtil.dbConnect(out conn))
            {

                try
                {
                    string sQuery3 = "SELECT * FROM tblStockQuantities WHERE StockItemId = '" + StockItemId.ToString() + "' AND StockId = '" + StockId.ToString() + "';";
                    if (!dbUtil.dbOpenDataTable(out dtStockQuantities, dbApp.sDbTblStockQuantities, sQuery3)) return false;

                    // A NULL location reads as an empty string through DBNull.ToString. A missing
                    // row throws on Rows[0], shows a message and returns false.
                    sLocation = dtStockQuantities.Rows[0]["StockLocation"].ToString();

                    return true;
                }
                catch (Exception ex)
                {
                    string s = "Chyba přístupu do SQL databáze.\r\n";

                    MessageBox.Show(s + ex);
                    return false;
                }
                finally
                {
                    dbUtil.dbClose(conn);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the sale item's price for an order quantity, multiplied by its currency Rate. It
        /// starts from Price1, then takes the price of the last tier, in column order, whose
        /// Quantity is positive and not above nQuantity. Example: tiers 1→10, 10→8 and 100→6,
        /// others 0, with nQuantity 50. Tier 1 gives 10, tier 2 gives 8, tier 3 is skipped, so the
        /// result is 8; a Rate of 25 gives 200. Later tiers override earlier ones, so the tiers
        /// need ascending quantities.
        /// </summary>
        public bool getSaleItemPrice(int saleItemId, int nQuantity, out float fPrice, out int currencyId, out string sCurrMark)

        {
            dbUtils dbUtil = new dbUtils();
            fPrice = 0;
            currencyId = 0;
            sCurrMark = "";
            string sQuery = "SELECT * FROM " + " stockmng" + ".tblSaleItems WHERE Id=" + saleItemId.ToString() + ";";
            DataTable dtSaleItem = new DataTable();
            dbUtil.dbOpenDataTable(out dtSaleItem, dbApp.sDbTblSaleItems, sQuery);

            // An unknown sale item returns false with price 0, currency id 0 and an empty mark.
            if (dtSaleItem.Rows.Count == 0) return false;
            else
            {
                DataTable dtSuppliers = new DataTable();
                dbUtil.dbOpenDataTable(out dtSuppliers, dbApp.sDbTblSuppliers, null);

                // A missing supplier leaves rows empty, and a NULL Active fails the bool cast.
                // Either way the exception is thrown outside any try and reaches the caller. An
                // inactive supplier returns false with the outputs still at their defaults.
                string sSelection = "Id = " + dtSaleItem.Rows[0]["SupplierId"].ToString();
                DataRow[] rows = dtSuppliers.Select(sSelection);

                if ((bool)rows[0]["Active"] == false) return false;
                else
                {

                    DataTable dtCurrency = new DataTable();
                    dbUtil.dbOpenDataTable(out dtCurrency, dbApp.sDbTblCurrency, null);

                    sSelection = "Id = " + dtSaleItem.Rows[0]["CurrencyId"].ToString();
                    DataRow[] rows1 = dtCurrency.Select(sSelection);

                    // An unknown currency id returns false before any price is read.
                    if (rows1.Count() == 0) return false;
                    else
                    {
                        currencyId = int.Parse(rows1[0]["Id"].ToString());
                        sCurrMark = rows1[0]["Mark"].ToString();

                        float fCurrRate = float.Parse(rows1[0]["Rate"].ToString());

                        // Price1 is the fallback even when nQuantity is below Quantity1, since the
                        // loop can only replace it.
                        fPrice = float.Parse(dtSaleItem.Rows[0]["Price1"].ToString());
                        string sQtyColumn, sPriceColumn;
                        int nTierQty;
                        for (int i = 1; i <= 5; i++)
                        {
                            sQtyColumn = "Quantity" + i.ToString();
                            sPriceColumn = "Price" + i.ToString();
                            // A NULL tier quantity makes int.Parse throw, and with no try here the
                            // exception reaches the caller.
                            nTierQty = int.Parse(dtSaleItem.Rows[0][sQtyColumn].ToString());

                            if (nQuantity >= nTierQty & nTierQty > 0)
                                fPrice = float.Parse(dtSaleItem.Rows[0][sPriceColumn].ToString());
                        }

                        fPrice = fPrice * fCurrRate;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the rate in a currency table the caller has already loaded. An unknown id
        /// returns 0, so multiplying by the result gives 0, and a float division by it gives
        /// infinity or NaN.
        /// </summary>
        public float GetCurrencyRate(DataTable dtCurrency, int nCurrencyId)
        {
            string sSelection = "Id = " + nCurrencyId.ToString();
            DataRow[] rows = dtCurrency.Select(sSelection);
            if (rows.Count() == 0) { return 0; }

            float fRate = float.Parse(rows[0]["Rate"].ToString());

            return fRate;
        }


        /// <summary>
        /// Treats currency Id 1 as the default and returns false when that row does not exist.
        /// </summary>
        public bool getDefaultCurrency(out string sCurrMark)
        {
            dbUtils dbUtil = new dbUtils();

            sCurrMark = "";
            string sQuery = "SELECT * FROM " + " stockmng" + ".tblCurrency WHERE Id=1;";
            DataTable dtCurrency = new DataTable();
            dbUtil.dbOpenDataTable(out dtCurrency, dbApp.sDbTblCurrency, sQuery);

            if (dtCurrency.Rows.Count == 0) return false;
            else
            {
                sCurrMark = dtCurrency.Rows[0]["Mark"].ToString();
                return true;
            }
        }

        /// <summary>
        /// Any failure, such as an unknown warehouse, a NULL CurrencyId or an unknown currency, is
        /// caught silently and leaves the outputs at 0 and an empty mark, so callers see a failure
        /// only as id 0.
        /// </summary>
        public void getStockCurrency(int stockId, out int stockCurrId, out string stockCurrMark)
        {
            dbUtils dbUtil = new dbUtils();
            stockCurrId = 0;
            stockCurrMark = "";

            try
            {
                string sQuery = "SELECT * FROM " + " stockmng" + ".tblStocks WHERE Id=" + stockId.ToString() + ";";
                DataTable dtStocks = new DataTable();
                dbUtil.dbOpenDataTable(out dtStocks, dbApp.sDbTblStocks, sQuery);

                string sQuery2 = "SELECT * FROM " + " stockmng" + ".tblCurrency WHERE Id=" + dtStocks.Rows[0]["CurrencyId"].ToString() + ";";
                DataTable dtCurrency = new DataTable();
                dbUtil.dbOpenDataTable(out dtCurrency, dbApp.sDbTblCurrency, sQuery2);

                stockCurrId = int.Parse(dtCurrency.Rows[0]["Id"].ToString());
                stockCurrMark = dtCurrency.Rows[0]["Mark"].ToString();
            }
            catch (Exception )
            {
            }

        }

        /// <summary>
        /// 31 symbols; B, G, I, O and Q are absent. A character's position in this string is its
        /// value in the check calculations, and the length, 31, is the modulus.
        /// </summary>
        private const string snAllowedChars = "0123456789ACDEFHJKLMNPRSTUVWXYZ";

        /// <summary>
        /// Weighted sum read from the rightmost character, with weights 2 to 9 repeating, taken
        /// modulo 31. Example: "10" gives 0×2 + 1×3 = 3, so the result is '3'. A character outside
        /// the alphabet has index -1 and can drive the sum negative, which makes the final indexing
        /// throw; snCheck rejects such input first.
        /// </summary>
        public char snGetCheckCharA(string number)
        {
            int sum = 0;

            for (int i = number.Length - 1, j = 2; i >= 0; i--)
            {
                sum += snAllowedChars.IndexOf(number[i]) * j;

                if (++j > 9)
                    j = 2;
            }

            int val = sum % snAllowedChars.Length;

            return snAllowedChars[val];
        }

        /// <summary>
        /// XOR of all character indices. Indices go up to 30 and fit in five bits, so the XOR is at
        /// most 31, and the modulo maps 31 to '0'. Example: "12" gives 1 ^ 2 = 3, so the result is
        /// '3'. An index of -1 has every bit set and produces a negative value that throws on
        /// indexing.
        /// </summary>
        public char snGetCheckCharB(string number)
        {
            int xor = 0;

            for (int i = number.Length - 1; i >= 0; i--)
            {
                xor ^= snAllowedChars.IndexOf(number[i]);
            }

            int val = xor % snAllowedChars.Length;

            return snAllowedChars[val];
        }

        /// <summary>
        /// Turns a number into a nine-character serial: seven derived characters followed by the
        /// two check characters, built exactly as snCheck verifies them, so snCheck accepts every
        /// result. Example: 0 stays 0 after the mixing step, each position becomes '0', and both
        /// checks are 0, giving "000000000".
        /// </summary>
        public string snEncrypt(uint input)
        {
            // Multiplication binds tighter than ^, so this is input XOR (constant × input). uint
            // arithmetic wraps on overflow in the default unchecked context.
            input = input ^ 0xDEADBEEF * input;

            char[] id = new char[9];

            // Each position takes the current value modulo 31, but the value is then divided by
            // 23, so the positions are not digits of a single base. The characters placed at
            // positions 7 and 8 are overwritten below.
            for (int i = 0; i < 9; i++)
            {
                id[i] = snAllowedChars[(int)(input % snAllowedChars.Length)];
                input /= 23;
            }

            // Both check characters cover only the first seven positions, the same span snCheck
            // checks.
            id[7] = snGetCheckCharA(new string(id).Substring(0, 7));
            id[8] = snGetCheckCharB(new string(id).Substring(0, 7));

            return new string(id);
        }

        /// <summary>
        /// Checks length first, then the alphabet, then each check character in turn. A null input
        /// throws on Length instead of returning false. Example: "000000000" passes, while
        /// "000000001" fails the second check because the XOR of seven zeros is '0'.
        /// </summary>
        public bool snCheck(string input)
        {
            if (input.Length != 9)
                return false;

            // A character outside the alphabet, e.g. a lower-case letter, makes the serial invalid.
            if (input.Any(c => snAllowedChars.IndexOf(c) < 0))
                return false;

            char checkA = snGetCheckCharA(input.Substring(0, 7));
            if (input[7] != checkA)
                return false;

            char checkB = snGetCheckCharB(input.Substring(0, 7));
            if (input[8] != checkB)
                return false;

            return true;
        }

    }



}
