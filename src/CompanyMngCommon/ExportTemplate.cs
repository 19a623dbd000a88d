/*
 * Produces one output file from a text template whose [NAME] placeholders are filled from the
 * public fields. ExportTemplateFile replaces the known placeholders, strips any other bracketed
 * token and encodes the result as ASCII. It then writes the result either as plain text or through
 * the Intel HEX Serializer, depending on sFileType. The fields it reads must be set before the
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using Coshx.IntelHexParser;

namespace CompanyMngCommon
{
    public class ExportTemplate
    {        
        public string sTemplateName;
        public string sFilePath;
        public string sFileType;
        public string sFileExtension;
        public string sTemplate;

        public string sModelNumber;
        public string sPartNumber;
        public string sSerialNumber;
        public string sRevision;
        public string sVariant;
        public string sMfg;
        public DateTime dtDate;


        /// <summary>
        /// Fills the placeholders in sTemplate, encodes the text as ASCII and writes it as Intel
        /// HEX, or as text for TEXT. The file name is built from part number, template name,
        /// sequence number and serial.
        /// </summary>
        public void ExportTemplateFile(int nSeqNum)
        {
            Serializer intelhex = new Serializer();
        
            // text replacements
            StringBuilder sbText = new StringBuilder(sTemplate);

            // Each value ends with a NUL character. Revision, variant and MFG are right-aligned
            // with spaces to 5, 3 and 3 characters, so revision B becomes four spaces then B;
            // longer values are kept whole.
            sbText.Replace("[MODEL_NUMBER]", sModelNumber + "\0");
            sbText.Replace("[PART_NUMBER]", sPartNumber + "\0");
            sbText.Replace("[SERIAL_NUMBER]", sSerialNumber + "\0");
            sbText.Replace("[REVISION]", sRevision.PadLeft(5) + "\0");
            sbText.Replace("[VARIANT]", sVariant.PadLeft(3) + "\0");
            sbText.Replace("[MFG]", sMfg.PadLeft(3) + "\0");
            sbText.Replace("[DATE_CODE]", System.DateTime.Now.ToString("yyMMdd") + "\0");

            String sOffset = string.Empty;
            uint nOffset = 0;

            // Splitting the original template on both brackets yields every bracketed name, along
            // with the text between them. Each piece is wrapped back in brackets and removed,
            // which clears placeholders that got no value, including the ADDR token, from the
            // output.
            List<string> tokens = sTemplate.Split('[',']').ToList() ;
            foreach (string token in tokens)
            {
                string txt = "[" + token + "]";
                sbText.Replace(txt, "");
            }

            string sNewText = sbText.ToString();

            byte[] bString = Encoding.ASCII.GetBytes(sNewText);

            string sHexText = "";

            // Any other sFileType leaves sHexText empty, so an empty file is written.
            switch (this.sFileType)
            {
                case "TEXT":
                    sHexText = sNewText;
                    break;
                case "INTEL-HEX":
                    IEnumerable<string> tokenTmp = tokens.Where(stringToCheck => stringToCheck.Contains("ADDR"));
                    if (tokenTmp.Any())
                    {
                        // The ADDR token is read as ADDR:hex, e.g. [ADDR:1F00] gives offset
                        // 0x1F00. A value that is missing or does not parse leaves the offset at 0.
                        sOffset = tokenTmp.ElementAt(0).Split(':').ElementAtOrDefault(1);
                        UInt32.TryParse(sOffset, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out nOffset);
                    }
                    sHexText = intelhex.Serialize(nOffset, bString);
                    break;
                case "INTEL-HEX-16":
                    IEnumerable<string> tokenTmp2 = tokens.Where(stringToCheck => stringToCheck.Contains("ADDR"));
                    if (tokenTmp2.Any())
                    {
                        sOffset = tokenTmp2.ElementAt(0).Split(':').ElementAtOrDefault(1);
                        UInt32.TryParse(sOffset, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out nOffset);
                    }
                    // Each ASCII byte is followed by the existing filler byte, which doubles the
                    // data. The offset is cast to ushort, so only its low 16 bits are kept:
                    // 0x12345 becomes 0x2345.
                    byte[] bString2 = new byte[bString.Length * 2];
                    int k = 0;
                    foreach (byte b in bString)
                    {
                        bString2[k++] = b;
                        bString2[k++] = 0x34; // char 4
                    }
                    sHexText = intelhex.Serialize((ushort)nOffset, bString2);
                    break;
            }
            // For example, path out, part PN1, template Main Label, sequence 7, serial S9 and
            // extension hex give out\PN1-Main-Label_0007_S9.hex.
            string sFileName = this.sFilePath + @"\" + this.sPartNumber + @"-" + this.sTemplateName.Replace(' ', '-') + "_" + nSeqNum.ToString().PadLeft(4,'0') + "_" + this.sSerialNumber + "." + this.sFileExtension;

            File.WriteAllText(sFileName, sHexText);
        }
    }
}
