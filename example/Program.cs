using System;
using CompanyMngCommon;
using CompanyMngCommon.Stock;

namespace Example
{
    /// <summary>
    /// Checks (or creates) the database, then looks up the stock item whose part number ends
    /// with the text given on the command line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: mono Example.exe <end of a part number>");
                return;
            }
            string sText;
            new dbApp().dbInitialCheck(out sText);
            Console.WriteLine(sText.Trim());

            StockUnit.Part part = new StockUnit().PullData(args[0]);
            if (part == null) Console.WriteLine("No stock item matches " + args[0] + ".");
            else Console.WriteLine("Stock item " + part.sku + ": " + part.manufacturerPartNumber + ", " + part.description);
        }
    }
}
