// Stand-in for the Coshx.IntelHexParser library, which no package registry here serves. It holds
// only what ExportTemplate calls: Serializer.Serialize, which writes bytes as Intel HEX text.
using System;
using System.Text;

namespace Coshx.IntelHexParser
{
    public class Serializer
    {
        /// <summary>
        /// Data records of at most 16 bytes from address on, an extended linear address record
        /// wherever the upper 16 address bits change, then the end-of-file record.
        /// </summary>
        public string Serialize(uint address, byte[] data)
        {
            StringBuilder sbHex = new StringBuilder();
            uint nUpper = 0;
            int i = 0;
            while (i < data.Length)
            {
                uint nAddr = address + (uint)i;
                if (nAddr >> 16 != nUpper)
                {
                    nUpper = nAddr >> 16;
                    AppendRecord(sbHex, 0, 4, new byte[] { (byte)(nUpper >> 8), (byte)nUpper });
                }
                // A record never crosses a 64 KiB boundary, whose address field would wrap.
                int nLen = (int)Math.Min(Math.Min(16, data.Length - i), 0x10000 - (nAddr & 0xFFFF));
                byte[] bRecord = new byte[nLen];
                Array.Copy(data, i, bRecord, 0, nLen);
                AppendRecord(sbHex, (ushort)nAddr, 0, bRecord);
                i += nLen;
            }
            AppendRecord(sbHex, 0, 1, new byte[0]);
            return sbHex.ToString();
        }

        // :LLAAAATT<data>CC, where CC makes the sum of all the record's bytes zero.
        private static void AppendRecord(StringBuilder sbHex, ushort nAddr, byte nType, byte[] bData)
        {
            int nSum = bData.Length + (nAddr >> 8) + (nAddr & 0xFF) + nType;
            sbHex.Append(':').Append(bData.Length.ToString("X2")).Append(nAddr.ToString("X4")).Append(nType.ToString("X2"));
            foreach (byte b in bData)
            {
                sbHex.Append(b.ToString("X2"));
                nSum += b;
            }
            sbHex.Append(((byte)-nSum).ToString("X2")).AppendLine();
        }
    }
}
