/*
 * Holds firmware details in private fields. sincDb uses reflection to write one "name = value"
 * console line for each public property that the passed object's runtime type reports.
 */
using System;


namespace Firmware
{
    class HexDump
    {
    }

    class firmware
    {
        uint id;
        DateTime uploaded;
        int version;
        string changes;
        string description;
        object[] products;
        HexDump raw;
        private void sincDb(firmware obj)
        {
            foreach (var p in obj.GetType().GetProperties())
            {
                Console.WriteLine("{0} = {1}", p.Name, p.GetValue(obj, null));
            }
        }
    }
}
