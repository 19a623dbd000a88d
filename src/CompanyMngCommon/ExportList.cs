/*
 * Turns a list of objects of any class into text by reflection over the public properties of T.
 * ExportCsv writes delimited lines of property values, optionally under a header of property
 * names. ExportScr writes command lines built from each object's ItemReference and StockItemId
 * properties. Both read the shared Objects list at call time, and each has its own value
 * formatter. Each formatter blanks nulls and database nulls and writes dates as yyyy-MM-dd, adding
 * the time only when it is not midnight.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Reflection;

namespace CompanyMngCommon
{
    public class ExportList<T> where T : class
    {
        /// <summary>
        /// The list is read at each export call, so changes made to it after construction show up
        /// in the next output.
        /// </summary>
        public List<T> Objects;

        public ExportList(List<T> objects)
        {
            Objects = objects;
        }

       

        /// <summary>
        /// The overloads default to a header line and a semicolon delimiter.
        /// </summary>
        public string ExportCsv()
        {
            return ExportCsv(true, ";");
        }

        public string ExportCsv(string delim)
        {
            return ExportCsv(true, delim);
        }

        public string ExportCsv(bool includeHeaderLine)
        {
            return ExportCsv(includeHeaderLine, ";");
        }

        public string ExportCsv(bool includeHeaderLine, string delim)
        {
            var csvBuilder = new StringBuilder();
            // Columns follow the order GetProperties returns. The header and data lines match
            // because both loop over this one list.
            IList<PropertyInfo> propertyInfos = typeof(T).GetProperties();

            if (includeHeaderLine)
            {
                foreach (var propertyInfo in propertyInfos)
                    csvBuilder.Append(propertyInfo.Name).Append(delim);
                // Drops the trailing delimiter.
                csvBuilder.Remove((csvBuilder.Length - delim.Length), delim.Length).AppendLine();
            }

            foreach (T obj in Objects)
            {
                foreach (var propertyInfo in propertyInfos)
                {
                    csvBuilder.Append(MakeValueCsvFriendly(propertyInfo.GetValue(obj, null), delim)).Append(delim);
                }
                // Every line, including the last, ends with AppendLine's newline once its trailing
                // delimiter is removed.
                csvBuilder.Remove((csvBuilder.Length - delim.Length), delim.Length).AppendLine();
            }

            return csvBuilder.ToString();
        }

        private string MakeValueCsvFriendly(Object value, string delim)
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

            // The delimiter, commas, double quotes and line breaks trigger quoting, e.g. 1,5 becomes
            // "1,5"; inner quotes are doubled.
            if (output.Contains(delim) || output.Contains(",") || output.Contains("\"") || output.Contains("\n") || output.Contains("\r"))
                output = '"' + output.Replace("\"", "\"\"") + '"';

            return output;
        }

        public string ExportScr()
        {
            return ExportScr("STOCK_ID");
        }
        /// <summary>
        /// For each object, this splits ItemReference on commas, drops empty entries and writes
        /// four lines per reference. For example, ItemReference L1004,L1005 with StockItemId 2879
        /// and the default attribute gives these lines for L1004: SHOW L1004 , ATTRIBUTE L1004
        /// STOCK_ID DELETE;, CHANGE DISPLAY OFF; and ATTRIBUTE L1004 STOCK_ID '2879';. The same
        /// four lines then follow for L1005.
        /// </summary>
        public string ExportScr(string StockItemAtribute)
        {
            //scrBuilder. Pozadavek v takovemto formatu:  SHOW L1004
            //ATTRIBUTE L1004 STOCK_ID 2879
            var scrBuilder = new StringBuilder();

            IList<PropertyInfo> propertyInfos = typeof(T).GetProperties();
            string[] sItemReferences = null;
            // The value is kept across objects; it stays empty when T has no StockItemId property.
            string sStockItemId = "";

            foreach (T obj in Objects)
            {
                foreach (var propertyInfo in propertyInfos)
                {
                    if (propertyInfo.Name == "ItemReference")
                    {
                        sItemReferences = MakeValueScrFriendly(propertyInfo.GetValue(obj, null)).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else if (propertyInfo.Name == "StockItemId")
                    {
                        // Written inside single quotes in the ATTRIBUTE line.
                        sStockItemId = MakeValueScrFriendly(propertyInfo.GetValue(obj, null));
                    }
                }
                foreach (string item in sItemReferences)
                {
                    scrBuilder.AppendLine("SHOW " + item + " ");
                    scrBuilder.AppendLine("ATTRIBUTE " + item + " " + StockItemAtribute + " DELETE;");
                    scrBuilder.AppendLine("CHANGE DISPLAY OFF;");
                    scrBuilder.AppendLine("ATTRIBUTE " + item + " " + StockItemAtribute + " '" + sStockItemId + "';");
                }
            }

            return scrBuilder.ToString();
        }

        /// <summary>
        /// Same conversion as the CSV formatter, but with no quoting.
        /// </summary>
        private string MakeValueScrFriendly(Object value)
        {
            if (value == null) return "";
            if (value is INullable && ((INullable)value).IsNull) return "";
            if (value is DateTime)
            {
                if (((DateTime)value).TimeOfDay.TotalSeconds == 0)
                    return ((DateTime)value).ToString("yyyy-MM-dd");
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            }

            return value.ToString();
        }
    }
}
