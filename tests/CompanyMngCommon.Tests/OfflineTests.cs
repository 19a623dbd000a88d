/*
 * Tests the parts of CompanyMngCommon that need no database: serial numbers, engineering-notation
 * values, categories and device parts, XML serialization, the CSV, script, grid and template
 * exports, and the wait form. Item and BomLine are plain classes whose public properties feed the
 * XML and export code. The XML and template tests write under the temporary folder, and the grid
 * and form tests create Windows Forms controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CompanyMngCommon.Stock;
using Utils.EngineeringNotation;
using Xunit;

namespace CompanyMngCommon.Tests
{
    public class SerialNumberTests
    {
        [Fact]
        public void EncryptedSerialPassesCheckAndAChangedCharacterFails()
        {
            dbApp app = new dbApp();
            // A serial is nine characters long; snCheck accepts it whole but rejects it with one
            // character changed or dropped, and rejects an arbitrary string.
            string sSerial = app.snEncrypt(12345);

            Assert.Equal(9, sSerial.Length);
            Assert.True(app.snCheck(sSerial));
            Assert.NotEqual(sSerial, app.snEncrypt(12346));
            // Choosing C when the fourth character is A guarantees that the character really
            // changes.
            char cOther = sSerial[3] == 'A' ? 'C' : 'A';
            Assert.False(app.snCheck(sSerial.Substring(0, 3) + cOther + sSerial.Substring(4)));
            Assert.False(app.snCheck(sSerial.Substring(0, 8)));
            Assert.False(app.snCheck("abcdefg00"));
        }

        [Fact]
        public void CheckCharactersFollowTheirRules()
        {
            dbApp app = new dbApp();
            // 2*2 + 1*3 = 7; the weights restart at 2 after 9, so the ninth character weighs 2
            Assert.Equal('7', app.snGetCheckCharA("12"));
            // The 1 stands ninth from the right and every other digit is 0, so the sum is 1 × 2 =
            // 2.
            Assert.Equal('2', app.snGetCheckCharA("100000000"));
            // XOR ignores the order, check character A does not
            Assert.Equal(app.snGetCheckCharB("12"), app.snGetCheckCharB("21"));
            Assert.NotEqual(app.snGetCheckCharA("12"), app.snGetCheckCharA("21"));
        }
    }

    public class UnitValueTests
    {
        [Fact]
        public void ParsesEngineeringNotation()
        {
            // A prefix letter may stand in for the decimal point; Value puts the prefix after the
            // number, or a space when there is none.
            Assert.Equal("4.7k", UnitValue.Parse("4k7").Value);
            // A comma is taken as the decimal point.
            Assert.Equal("4.7 ", UnitValue.Parse("4,7").Value);
            Assert.Equal("100n", UnitValue.Parse(" 100n ").Value);
            // Empty text gives NaN rather than an exception, while a second point throws.
            Assert.Equal("NaN ", UnitValue.Parse("").Value);
            Assert.Throws<FormatException>(() => UnitValue.Parse("4.7.1"));
            // the m of a unit name is no prefix, a leading minus is kept
            Assert.Equal("100 ", UnitValue.Parse("100 ohm").Value);
            Assert.Equal("-4.7k", UnitValue.Parse("-4k7").Value);
        }
    }

    public class CategoryTests
    {
        [Fact]
        public void ParsesShortcutsAndNames()
        {
            // Shortcuts match by exact case: lower-case r falls back to other instead of failing.
            Assert.True(Category.Parse("R").Equals(Category.resistor));
            Assert.Equal(Category.DevCategory.battery, Category.Parse("BAT").e);
            Assert.True(Category.Parse("r").Equals(Category.other));
            Assert.Equal(Category.DevCategory.capacitor, Category.FromString("Capacitor").e);
            // FromString throws for an unknown name.
            Assert.Throws<InvalidOperationException>(() => Category.FromString("valve"));
            // List gives one category per enum name, in enum order.
            Assert.Equal(Enum.GetNames(typeof(Category.DevCategory)), Category.List().Select(c => c.Name));
        }

        [Fact]
        public void DevicePartsFormatThemselves()
        {
            Assert.Equal("10pcs 0.5 EUR", new Device.Price { from = 10, cost = 0.5, currency = "EUR" }.ToString());
            Assert.Equal("Resistance 10k", new Device.Attribute { attributeLabel = "Resistance", attributeValue = "10", attributeUnit = "k" }.ToString());
            // Of the four constructor arguments, only the first and third appear in the text.
            Assert.Equal("250pcs", new Device.Stock(250, 7, "pcs", 10).ToString());
            Assert.Equal("http://example.org/r.pdf", new Device.Datasheet("http://example.org/r.pdf", "datasheet", "").ToString());
            // A bare file name gives an empty string.
            Assert.Equal("", new Device.Datasheet("r.pdf", "datasheet", "").ToString());
        }
    }

    /// <summary>
    /// The CSV test expects Name, Count and Date as the columns, in declaration order.
    /// </summary>
    public class Item
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public DateTime Date { get; set; }
    }

    public class XmlTests
    {
        [Fact]
        public void RoundTripsThroughFilesAndStrings()
        {
            Item item = new Item { Name = "Resistor", Count = 3, Date = new DateTime(2026, 12, 14) };
            string sFile = Path.Combine(Path.GetTempPath(), "CompanyMngCommon.Tests.xml");

            // The file round trip and the string round trip are checked separately; the string one
            // must keep Date exactly.
            Assert.True(Utils.Xml.SerializeObject(item, sFile));
            Assert.Equal(3, Utils.Xml.DeSerializeObject<Item>(sFile).Count);
            Item itemBack = (Item)Utils.Xml.ObjectToXML(Utils.Xml.GetXMLFromObject(item), typeof(Item));
            Assert.Equal("Resistor", itemBack.Name);
            Assert.Equal(item.Date, itemBack.Date);
        }

        [Fact]
        public void FailuresGiveDefaultsAndFalse()
        {
            // The folder does not exist, so reading gives null and writing gives false instead of
            // throwing.
            string sMissing = Path.Combine(Path.GetTempPath(), "no-such-folder", "item.xml");
            Assert.Null(Utils.Xml.DeSerializeObject<Item>(sMissing));
            Assert.False(Utils.Xml.SerializeObject(new Item(), sMissing));
            Assert.False(Utils.Xml.SerializeObject<Item>(null, sMissing));
            // An unclosed element gives null.
            Assert.Null(Utils.Xml.ObjectToXML("<Item>", typeof(Item)));
        }
    }

    public class BomLine
    {
        public string ItemReference { get; set; }
        public int StockItemId { get; set; }
    }

    public class ExportTests
    {
        [Fact]
        public void ExportsCsvWithQuotingAndAnyDelimiter()
        {
            ExportList<Item> export = new ExportList<Item>(new List<Item>
            {
                new Item { Name = "say \"hi\", all", Count = 2, Date = new DateTime(2026, 1, 2) },
                new Item { Name = "plain", Count = 1, Date = new DateTime(2026, 1, 2, 3, 4, 5) },
                new Item { Name = "R1;R2\nR3", Count = 3, Date = new DateTime(2026, 1, 2) },
            });

            // The first name, holding quotes and a comma, is quoted with its quotes doubled; the
            // third, holding a semicolon and a line break, is quoted too; a date at midnight drops
            // its time. Only the line ends between records follow Environment.NewLine, and the
            // break inside the third name stays a bare \n.
            Assert.Equal("Name;Count;Date\r\n\"say \"\"hi\"\", all\";2;2026-01-02\r\nplain;1;2026-01-02 03:04:05\r\n".Replace("\r\n", Environment.NewLine)
                + "\"R1;R2\nR3\";3;2026-01-02" + Environment.NewLine, export.ExportCsv());
            // false drops the header, and the third name stays quoted under the || delimiter, so
            // quoting does not hang on the chosen delimiter alone.
            Assert.Equal("\"say \"\"hi\"\", all\"||2||2026-01-02\nplain||1||2026-01-02 03:04:05\n".Replace("\n", Environment.NewLine)
                + "\"R1;R2\nR3\"||3||2026-01-02" + Environment.NewLine, export.ExportCsv(false, "||"));
        }

        [Fact]
        public void ExportsFourScriptLinesPerReference()
        {
            ExportList<BomLine> export = new ExportList<BomLine>(new List<BomLine> { new BomLine { ItemReference = "R1,R2", StockItemId = 2879 } });
            // R1,R2 splits into two references of four lines each, eight in all, so lines[7] is
            // R2's last line.
            string[] lines = export.ExportScr().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(8, lines.Length);
            Assert.Equal("SHOW R1 ", lines[0]);
            Assert.Equal("ATTRIBUTE R1 STOCK_ID DELETE;", lines[1]);
            Assert.Equal("CHANGE DISPLAY OFF;", lines[2]);
            Assert.Equal("ATTRIBUTE R2 STOCK_ID '2879';", lines[7]);
        }

        [Fact]
        public void WritesGridAsSemicolonSeparatedText()
        {
            DataGridView dgv = new DataGridView { AllowUserToAddRows = false };
            dgv.Columns.Add("Name", "Part");
            dgv.Columns.Add("Hidden", "Hidden");
            dgv.Columns.Add("Date", "Date");
            dgv.Columns["Hidden"].Visible = false;
            dgv.Rows.Add("R1;R2", "x", new DateTime(2026, 12, 14));
            dgv.Rows.Add("C1", "y", new DateTime(2026, 12, 14, 8, 30, 0));
            string sFile = Path.GetTempFileName();

            new ExportDataGridView().writeDgvCSV(dgv, new StreamWriter(sFile));

            // The header takes HeaderText rather than the column name, the hidden column is left
            // out, and no line end follows the last row; the test reads the file right away, so
            // writeDgvCSV must leave the writer's content flushed.
            Assert.Equal("Part;Date" + Environment.NewLine + "\"R1;R2\";2026-12-14" + Environment.NewLine + "C1;2026-12-14 08:30:00", File.ReadAllText(sFile));

            // a hidden first column leaves no empty column in front
            dgv.Columns["Name"].Visible = false;
            new ExportDataGridView().writeDgvCSV(dgv, new StreamWriter(sFile));
            Assert.Equal("Date" + Environment.NewLine + "2026-12-14" + Environment.NewLine + "2026-12-14 08:30:00", File.ReadAllText(sFile));
        }

        /// <summary>
        /// INTEL-HEX puts the filled text in one data record at the ADDR tag's address 1F00,
        /// followed by the end record. INTEL-HEX-16 writes the record at address 0010 with no
        /// extended address record, although the tag gives 10010. TEXT writes each field with the
        /// padding and trailing zero character shown.
        /// </summary>
        [Theory]
        [InlineData("INTEL-HEX", "[ADDR:1F00]SN:[SERIAL_NUMBER]", ":061F0000534E3A3132009D\n:00000001FF\n")]
        [InlineData("INTEL-HEX-16", "[ADDR:10010]AB", ":040010004134423401\n:00000001FF\n")]
        [InlineData("TEXT", "[PART_NUMBER]/[REVISION]/[VARIANT]/[MFG]", "PN\0/    B\0/ V1\0/ CZ\0")]
        public void WritesFilledTemplate(string sFileType, string sTemplate, string sExpected)
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "CompanyMngCommon.Tests.templates");
            Directory.CreateDirectory(sFolder);
            ExportTemplate template = new ExportTemplate
            {
                sTemplateName = "Main Config", sFilePath = sFolder, sFileType = sFileType, sFileExtension = "hex", sTemplate = sTemplate,
                sPartNumber = "PN", sSerialNumber = "12", sRevision = "B", sVariant = "V1", sMfg = "CZ"
            };

            // The file name holds the part number, the template name with its space turned into a
            // hyphen, this 7 padded to 0007, and the serial number.
            template.ExportTemplateFile(7);

            string sText = File.ReadAllText(Path.Combine(sFolder, "PN-Main-Config_0007_12.hex"));
            // Line ends are normalized because the hex records end with the platform's line end.
            Assert.Equal(sExpected, sText.Replace("\r\n", "\n"));
        }
    }

    public class FormWaitTests
    {
        [Fact]
        public void ShowsCaptionAndText()
        {
            using (FormWait form = new FormWait("Please wait", "Loading the stock list"))
            {
                form.Show();
                // DoEvents lets the shown form process its pending messages before the checks.
                Application.DoEvents();

                Assert.True(form.Visible);
                Assert.False(form.ControlBox);
                Assert.Equal("Please wait", form.Controls["lbCaption"].Text);
                Assert.Equal("Loading the stock list", form.Controls["lbText"].Text);
            }
        }
    }
}
