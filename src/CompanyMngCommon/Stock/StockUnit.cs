/*
 * Looks up stock items in the tblStockItems MySQL table and keeps the last match in a Part,
 * alongside plain data classes for part details and a fixed set of component categories.
 * StockUnit's two PullData methods open a connection through dbUtils, fill the shared dataTable
 * and close the connection in finally. They copy the first row's PartNumber, Description and Id
 * into a new Part. Device's nested Price, Attribute, Datasheet and Stock classes are not filled
 * here. Category pairs a DevCategory value with a display name and a short code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using MySql.Data.MySqlClient;

namespace CompanyMngCommon.Stock
{
    public class StockUnit
    {
        /// <summary>
        /// Shared by both PullData methods and cleared before each fill.
        /// </summary>
        DataTable dataTable = new DataTable();
        /// <summary>
        /// Starts as an empty Part and is replaced only when a query finds a row; a failed or empty
        /// lookup leaves the previous value in place.
        /// </summary>
        public Part part { get; private set; }

        public StockUnit()
        {
            part = new Part();
        }

        /// <param name="PartNumber">Jakýkoliv katalogový název součástky.</param>
        public Part PullData(string PartNumber)
        {
            // Null or empty input throws before any database access.
            if(String.IsNullOrEmpty(PartNumber)) throw new ArgumentNullException("PartNumber", "Chyba, PartNumber musí obsahovat hledaný řetězec" + PartNumber);

            dbUtils dbU = new dbUtils();
            MySqlConnection Conn;
            if (dbU.dbConnect(out Conn))
            {
                int nCount = 0;
                string sSql = "select * from tblStockItems where PartNumber like @PartNumber;";
                try
                {
                    MySqlDataAdapter adapterComp = new MySqlDataAdapter(sSql, Conn);
                    // The pattern is % followed by the input with no trailing %, so it matches
                    // part numbers that end with the input: 1004 matches L1004 but not L10045. A %
                    // or _ in the input also acts as a wildcard, and when several rows match, the
                    // first returned row wins.
                    adapterComp.SelectCommand.Parameters.AddWithValue("@PartNumber", "%" + PartNumber);
                    // Clearing removes the earlier rows, so Rows[0] is this query's first match.
                    dataTable.Clear();
                    nCount = adapterComp.Fill(dataTable);
                }
                catch (Exception Ex)
                {
                    // A failed query is only logged. nCount stays 0, so the method then returns
                    // null, as it does for a lookup with no match or a failed connection.
                    Debug.WriteLine("DeviceDb: Chyba přístupu k SQL databázi.\r\n" + Ex);
                }
                finally 
                {
                    dbU.dbClose(Conn);
                }

                if (nCount > 0)
                {
                    part = new Part();
                    part.manufacturerPartNumber = dataTable.Rows[0]["PartNumber"].ToString();
                    part.description = dataTable.Rows[0]["Description"].ToString();
                    // The table's Id goes into sku, as in the int overload, where the id is the
                    // sku.
                    part.sku = dataTable.Rows[0]["Id"].ToString();
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up one row by exact Id; 0 returns false without touching the database.
        /// </summary>
        public bool PullData(int nStockItemId) // Id is in fact a unit sku in our system
        {
            if (nStockItemId == 0) return false;

            dbUtils dbU = new dbUtils();
            MySqlConnection Conn;
            if (dbU.dbConnect(out Conn))
            {
                string sSql = "select * from tblStockItems where Id = @Id;";
                try
                {
                    MySqlDataAdapter adapterComp = new MySqlDataAdapter(sSql, Conn);
                    adapterComp.SelectCommand.Parameters.AddWithValue("@Id", nStockItemId.ToString());
                    dataTable.Clear();
                    int nCount = adapterComp.Fill(dataTable);
                    if(nCount > 0)
                    {
                        part = new Part();
                        part.sku = nStockItemId.ToString();
                        part.manufacturerPartNumber = dataTable.Rows[0]["PartNumber"].ToString();
                        part.description = dataTable.Rows[0]["Description"].ToString();
                    }
                }
                catch (Exception Ex)
                {
                    Debug.WriteLine("DeviceDb: Chyba přístupu k SQL databázi.\r\n" + Ex);
                    // Returning from catch still runs the finally block, so the connection is also
                    // closed on failure.
                    return false;
                }
                finally
                {
                    dbU.dbClose(Conn);
                }
                // Returns true once the query ran, whether or not a row was found; part is replaced
                // only when a row comes back.
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Before any successful lookup, part's manufacturerPartNumber is unset, so null is
        /// returned; the text null is returned only when part itself is null.
        /// </summary>
        public override string ToString()
        {
            if (part != null) return part.manufacturerPartNumber;

            return "null";
        }

        /// <summary>
        /// Data holder for one component. PullData sets only sku, manufacturerPartNumber and
        /// description; the rest, including partNumber and the lists, stay null or false.
        /// </summary>
        public class Part
        {
            public Device.Stock stock;
            /// <summary>
            /// katalogové číslo
            /// </summary>
            public string sku { get; set; }
            public List<Device.Price> prices { get; set; }
            public string countryOfOrigin { get; set; }
            /// <summary>
            /// Tovární katalogové číslo
            /// </summary>
            public string manufacturerPartNumber { get; set; }
            /// <summary>
            /// Id části v databázi
            /// </summary>
            public string partNumber { get; set; }
            /// <summary>
            /// Výrobce
            /// </summary>
            public string manufacturer { get; set; }
            /// <summary>
            /// Seznam dokumentových odkazů
            /// </summary>
            public List<Device.Datasheet> dataSheets { get; set; }
            /// <summary>
            /// Odkaz na součástku u distributora
            /// </summary>
            public Uri productDetailUrl { get; set; }
            /// <summary>
            /// Odkaz na obrázek vilky součástky.
            /// </summary>
            public Image productImg { get; set; }
            /// <summary>
            /// Popisek a klíčová slova o součástce
            /// </summary>
            public string description { get; set; }
            /// <summary>
            /// Siová položka je ROHS
            /// </summary>
            public bool rohsStatusCode { get; set; }
            /// <summary>
            /// Seznam elektrických parametrů
            /// </summary>
            public List<Device.Attribute> attributes { get; set; }
        }
    }

    /// <summary>
    /// Only groups the nested data classes; its constructor does nothing.
    /// </summary>
    public class Device
    {
        public Device()
        {
            
        }
        public class Price
        {
            public int from { get; set; }
            /// <summary>
            /// cena za jeden incius DPH
            /// </summary>
            public double cost { get; set; }
            /// <summary>
            /// Měna, v jaké je cena udaná.
            /// </summary>
            public string currency { get; set; }
            /// <summary>
            /// The format is count, pcs, cost and currency: from 10, cost 0.5 and currency EUR give
            /// 10pcs 0.5 EUR. Cost uses the current culture, so it shows as 0,5 in a culture with a
            /// decimal comma.
            /// </summary>
            public override string ToString()
            {
                string sPrice = from.ToString() + "pcs " + cost.ToString() + " " + currency;
                return sPrice;
            }
        }
        public class Attribute
        {
            public string attributeLabel { get; set; }
            public string attributeValue { get; set; }
            public string attributeUnit { get; set; }
            public override string ToString()
            {
                // Label, a space, then value and unit run together: Capacitance, 100 and nF give
                // Capacitance 100nF.
                return attributeLabel + " " + attributeValue + attributeUnit;
            }
        }
        public class Datasheet
        {
            /// <summary>
            /// A URL that is not a valid absolute URI is logged and leaves url null; type and
            /// description are set either way.
            /// </summary>
            public Datasheet(string url, String type, string desc)
            {
                try { 
                    this.url = new Uri(url);
                } catch(System.UriFormatException Ex)
                {
                    System.Diagnostics.Debug.WriteLine("Url Format Exception: " + url + "\n" + Ex.Message);
                }
                this.type = type;
                this.description = desc;
            }
            /// <summary>
            /// datasheet
            /// </summary>
            public string type { get; set; }
            public string description { get; set; }
            public Uri url { get; set; }

            override public string ToString()
            {
                // A link that was not a valid absolute URI shows as empty text.
                return url?.ToString() ?? "";
            }
        }
        
        
        /// <summary>
        /// Jak je položka skladem.
        /// </summary>
        public class Stock
        {   /// <summary> Počet kusů na skladě.</summary>
            public int level { get; set; }
            /// <summary> Dodací lhůta</summary>
            public int leastLeadTime { get; set; }
            public string unit { get; set; }
            public int minimumOrderQuality { get; set; }
            /// <summary>
            /// Neither constructor sets this, so it stays at the enum's first value, ComingSoon,
            /// until assigned.
            /// </summary>
            public StockStatus status { get; set; }
            public Stock() { }
            public Stock(int level, int leastLeadTime, string unit, int minimumOrderQuality)
            {
                this.level = level;
                this.leastLeadTime = leastLeadTime;
                this.unit = unit;
                this.minimumOrderQuality = minimumOrderQuality;
            }
            /// <summary>
            /// Displays formated output
            /// </summary>
            override public string ToString()
            {
                // Level and unit with no space between them: 250 and pcs give 250pcs.
                return level.ToString() + unit;
            }

            public enum StockStatus
            {
                ComingSoon, Active, Discontinued, LastTimeBuy, NotForNewDesigns, Obsolete
            }
        }
    }


    public sealed class Category
    {   
        public readonly string Name;
        public readonly string Shortcut;
        public readonly DevCategory e;
        /// <summary>
        /// Each getter builds a new instance, so two reads of the same category are different
        /// objects and == between them is false. Compare categories by Name through
        /// Equals(Category), or by e.
        /// </summary>
        public static Category other        { get => new Category("other", "", DevCategory.other); }
        public static Category resistor     { get => new Category("resistor", "R", DevCategory.resistor); }
        public static Category capacitor    { get => new Category("capacitor", "C", DevCategory.capacitor); }
        public static Category inductor     { get => new Category("inductor", "L", DevCategory.inductor); }
        public static Category antenne      { get => new Category("antenne", "A", DevCategory.antenne); }
        public static Category diode        { get => new Category("diode", "D", DevCategory.diode); }
        public static Category tranzistor   { get => new Category("tranzistor", "T", DevCategory.tranzistor); }
        public static Category connector    { get => new Category("connector", "X", DevCategory.connector); }
        public static Category unit         { get => new Category("unit", "U", DevCategory.unit); }
        public static Category quartz       { get => new Category("quartz", "Q", DevCategory.quartz); }
        public static Category button       { get => new Category("button", "S", DevCategory.button); }
        public static Category battery      { get => new Category("battery", "BAT", DevCategory.battery); }

            private Category() { }
            private Category(string name, string shortcut, DevCategory category) { this.Name = name; this.Shortcut = shortcut; e = category; }
            /// <summary>
            /// Matches the exact, case-sensitive shortcut: BAT gives battery but bat gives other.
            /// Any unmatched string gives other, and null throws.
            /// </summary>
            public static Category Parse(string s)
            {
                if (s == null)                      throw new ArgumentNullException("s", "String is null or empty");

                if (s.Equals(other.Shortcut))       return other;
                if (s.Equals(resistor.Shortcut))    return resistor;
                if (s.Equals(capacitor.Shortcut))   return capacitor;
                if (s.Equals(inductor.Shortcut))    return inductor;
                if (s.Equals(antenne.Shortcut))     return antenne;
                if (s.Equals(diode.Shortcut))       return diode;
                if (s.Equals(tranzistor.Shortcut))  return tranzistor;
                if (s.Equals(connector.Shortcut))   return connector;
                if (s.Equals(unit.Shortcut))        return unit;
                if (s.Equals(quartz.Shortcut))      return quartz;
                if (s.Equals(button.Shortcut))      return button;
                if (s.Equals(battery.Shortcut))     return battery;

                return other;
            }

            public static IEnumerable<Category> List()
            {
                // Returns fresh instances in DevCategory order; FromString searches this list.
                return new[] { other, resistor, capacitor, inductor, antenne, diode, tranzistor, connector, unit, quartz, button, battery };
            }

            /// <summary>
            /// Matches Name ignoring case, so Resistor gives resistor. A name with no match makes
            /// Single throw InvalidOperationException instead of falling back to other.
            /// </summary>
            public static Category FromString(string name)
            {
                return Category.List().Single(r => String.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
            }

            public override string ToString()   { return Name; }
            /// <summary>
            /// This overloads rather than overrides Equals, so it is used only when the argument is
            /// typed as Category; object.Equals and hash-based collections still compare
            /// references.
            /// </summary>
            public bool Equals(Category s)
            {
                if (s == null)                                          return false;
                else if (s.Name.Equals(this.Name))                      return true;
                else                                                    return false;
            }

            /// <summary>
            /// Each Category's e holds one of these values, in the same order as List.
            /// </summary>
            public enum DevCategory
            {
                other, resistor, capacitor, inductor, antenne, diode, tranzistor, connector, unit, quartz, button, battery
            }
    }
}
