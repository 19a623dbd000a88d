using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CompanyMngCommon.Tests
{
    public class PrintTests
    {
        private static DataGridView Grid(Form form, int nRows)
        {
            DataGridView dgv = new DataGridView { AllowUserToAddRows = false };
            form.Controls.Add(dgv);
            foreach (string sName in new[] { "Position", "Part number", "Quantity" })
            {
                DataGridViewColumn col = dgv.Columns[dgv.Columns.Add(sName, sName)];
                // Mono's grid does not inherit these, and DocumentPrinter measures with the font
                col.DefaultCellStyle.Font = new Font("Serif", 8f);
                col.DefaultCellStyle.ForeColor = Color.Black;
            }
            for (int i = 1; i <= nRows; i++) dgv.Rows.Add(i, "R0603-" + i + "K", i * 10);
            return dgv;
        }

        /// <summary>What a command writes to standard output.</summary>
        private static string Run(string sCommand, string sArguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(sCommand, sArguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>The text of one page of a PDF, by poppler's pdftotext.</summary>
        private static string PageText(string sFile, int nPage)
        {
            return Run("pdftotext", "-f " + nPage + " -l " + nPage + " \"" + sFile + "\" -");
        }

        /// <summary>Prints one section and returns its last page's "Page: n / total".</summary>
        private static string PrintSection(DataGridView dgv)
        {
            DocumentPrinter printer = new DocumentPrinter(1);
            printer.strDocNumber = "Document 2026-0043";
            printer.strDocname[0] = "Section title";
            printer.dgvDocContent[0] = dgv;
            Dialogs.Click("OK");
            printer.PrintDocument("Stock note");
            return printer.strPages;
        }

        [Fact]
        public void CountsThePagesThatItPrints()
        {
            using (Form form = new Form())
            {
                // 58 rows need a second table page below the header block
                Assert.Equal("Page: 3 / 3", PrintSection(Grid(form, 58)));

                // an empty cell in a narrow first column leaves the row one line high
                DataGridView dgv = Grid(form, 54);
                dgv.Columns[0].FillWeight = 10;
                foreach (DataGridViewRow row in dgv.Rows) row.Cells[0].Value = null;
                Assert.Equal("Page: 2 / 2", PrintSection(dgv));
            }
            // CUPS writes these PDFs before another test looks for its own
            for (int i = 0; i < 120 && Run("lpstat", "-o") != ""; i++) Thread.Sleep(500);
        }

        [Fact]
        public void PrintsEachSectionsTablePagesThenItsSummaryPage()
        {
            // CUPS-PDF writes each job to the PDF folder in the home of the user who prints
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF"));
            DateTime dtStart = DateTime.Now.AddSeconds(-1);
            using (Form form = new Form())
            {
                DocumentPrinter printer = new DocumentPrinter(2);
                printer.strDocNumber = "Document 2026-0042";
                printer.strPrintDate = "14.12.2026";
                // about 55 rows fit on a page: two table pages, then one
                printer.dgvDocContent[0] = Grid(form, 90);
                printer.dgvDocContent[1] = Grid(form, 20);
                for (int i = 0; i < 2; i++)
                {
                    printer.strDocname[i] = "Section title " + (i + 1);
                    printer.strItems[i] = "Items: " + (i + 1);
                    printer.strAmount[i] = "Amount: " + (i + 10);
                    printer.strPrice[i] = "Price: " + (i + 100);
                }

                Dialogs.Click("OK");
                printer.PrintDocument("Stock note");
            }

            FileInfo pdf = null;
            long nLength = -1;
            for (int i = 0; i < 120 && (pdf == null || pdf.Length != nLength); i++)
            {
                nLength = pdf == null ? -1 : pdf.Length;
                Thread.Sleep(500);
                folder.Refresh();
                pdf = folder.Exists ? folder.GetFiles("*.pdf").Where(f => f.LastWriteTime >= dtStart).OrderBy(f => f.LastWriteTime).LastOrDefault() : null;
            }
            Assert.NotNull(pdf);

            // pages 1-2 and 4 hold the tables, 3 and 5 the summaries; there is no page 6
            string[] pages = Enumerable.Range(1, 6).Select(n => PageText(pdf.FullName, n)).ToArray();
            Assert.All(pages.Take(3), sPage => Assert.Contains("Section title 1", sPage));
            Assert.All(pages.Skip(3).Take(2), sPage => Assert.Contains("Section title 2", sPage));
            Assert.Equal(new[] { false, false, true, false, true, false }, pages.Select(sPage => sPage.Contains("Items: ")));
            Assert.Contains("Items: 1", pages[2]);
            Assert.Contains("Amount: 10", pages[2]);
            Assert.Contains("Price: 100", pages[2]);
            Assert.Contains("Items: 2", pages[4]);
            Assert.Contains("Amount: 11", pages[4]);
            Assert.Contains("Price: 101", pages[4]);
            Assert.Equal("", pages[5]);
        }
    }
}
