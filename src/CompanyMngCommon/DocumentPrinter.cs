/*
 * Prints one or more DataGridView tables as paginated sections through a PrintDialog and
 * PrintDocument. Each section gets a framed title block, a column-header row, wrapped cell text, a
 * footer line and a final summary page. PrintDocument attaches the BeginPrint and PrintPage
 * handlers. BeginPrint resets the paging fields; each PrintPage call first recounts the current
 * section's pages, then draws as many rows as fit and records where it stopped. Row position, page
 * number and section index live in instance fields that persist between PrintPage calls. The
 * caller fills the per-section arrays created by the constructor before calling PrintDocument.
 */
using System;
using System.Collections;
using System.Linq;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Drawing;

namespace CompanyMngCommon
{
    public class DocumentPrinter
    {
        //changable variables

        public string strDocNumber;
        /// <summary>
        /// Drawn exactly as given at the top right of every page, under the page counter.
        /// </summary>
        public string strPrintDate;
        /// <summary>
        /// Rebuilt by printPageTop on each page as "Page: n / total", so any value set by the
        /// caller is overwritten.
        /// </summary>
        public string strPages;
        /// <summary>
        /// Per-section arrays, all sized by the constructor and indexed by the current section
        /// number. This one holds the title that is drawn in the header block and also measured for
        /// the header height.
        /// </summary>
        public string[] strDocname;
        /// <summary>
        /// These three strings are drawn only on a section's summary page, stacked in bold.
        /// </summary>
        public string[] strItems;
        public string[] strAmount;
        public string[] strPrice;
        /// <summary>
        /// One grid per section; sections print in array order, and every slot read during printing
        /// must hold a grid.
        /// </summary>
        public DataGridView[] dgvDocContent;

        /// <summary>
        /// Filled only while bFirstPage is set and cleared only in BeginPrint; drawing reads
        /// entries from index 0 by visible-column position.
        /// </summary>
        private ArrayList arrColumnLefts = new ArrayList();//Left Coordinates of columns
        /// <summary>
        /// Rebuilt by getPageCount before every page, with one width per visible column of the
        /// current section.
        /// </summary>
        private ArrayList arrColumnWidths = new ArrayList();//Column Widths
        /// <summary>
        /// Height of the row being measured or drawn, already including nTableCellHeightAddOn.
        /// </summary>
        private int iCellHeight = 0; //Height of a cell
        /// <summary>
        /// Sums over the visible columns of the first section's grid, used as denominators when
        /// scaling column widths to the page.
        /// </summary>
        private int iTotalWidth = 0;
        private float fTotalWeight = 0;

        /// <summary>
        /// Index of the next row to print in the current section; it survives between pages so the
        /// next page resumes where the last one broke.
        /// </summary>
        private int iRow = 0;//Current row number to be printed
        /// <summary>
        /// Gates the pass that computes column left positions.
        /// </summary>
        private Boolean bFirstPage = false;//Check where its first page
        /// <summary>
        /// Marks that every row is out, so the next page of the section is the summary page.
        /// </summary>
        private Boolean bLastPage = false;//Check wether this is last page or not

        /// <summary>
        /// Set when the next drawn row must be preceded by the column-header row.
        /// </summary>
        private Boolean bNewPage = false;// Check whether new page should start
        /// <summary>
        /// Tallest measured header text plus add-on, recomputed by getPageCount for each page.
        /// </summary>
        private int iHeaderHeight = 0;//Height of the column headers
        /// <summary>
        /// Number shown by printPageTop; it is incremented when the header row is drawn, so after
        /// that it already names the following page.
        /// </summary>
        private int nPage = 1;

        /// <summary>
        /// Starting value only: printPageTop replaces it on every page before the table top is
        /// derived from it.
        /// </summary>
        private int nDocHdrHeight = 90;
        /// <summary>
        /// Space kept free above the bottom margin for the footer when deciding whether a row still
        /// fits.
        /// </summary>
        private int nDocBottomHeight = 20;
        /// <summary>
        /// Padding added to every measured header and cell text height.
        /// </summary>
        private int nTableCellHeightAddOn = 7;
        /// <summary>
        /// Padding added after each measured line of the title block.
        /// </summary>
        private int nHdrHeightAddOn = 5;
        
        // sections declarations
        private int nTotalPages;
        /// <summary>
        /// Section count from the constructor; nSectionCnt is the index of the section being
        /// printed.
        /// </summary>
        private int nSections;
        private int nSectionCnt;
        /// <summary>
        /// Set by printPageContent once the current section has nothing left to print; PrintPage
        /// then moves to the next section.
        /// </summary>
        private bool bSectionFinished;
        /// <summary>
        /// Set to true in BeginPrint; the summary box is drawn only while it is true.
        /// </summary>
        private bool bPrintLastPage;

        //graphic settings

        private Pen tableFramePen = new Pen(Color.Black, 0.2f );
        private Font docHdrFont = new Font("Serif", 11.5f, FontStyle.Bold);
        private Font docContentFont = new Font("Serif", 8f, FontStyle.Regular);
        private Font docSummaryFont = new Font("Serif", 9f, FontStyle.Bold);
        private Font docBottomFont = new Font("Serif", 6.5f, FontStyle.Regular);
        /// <summary>
        /// Headers are drawn in this font, but header heights are measured with each column's grid
        /// style font.
        /// </summary>
        private Font tableHdrFont = new Font("Serif", 6.8f, FontStyle.Regular);
        private Font tableContentFont = new Font("Serif", 6.8f, FontStyle.Regular);
        
        //constructor
        public DocumentPrinter(int nNumberOfSections)
        {
            // The section count fixes the length of every per-section array; nothing resizes them
            // later.
            nSections = nNumberOfSections;
            dgvDocContent = new DataGridView[nNumberOfSections];
            strDocname = new string[nNumberOfSections];
            strItems = new string[nNumberOfSections];
            strAmount = new string[nNumberOfSections];
            strPrice = new string[nNumberOfSections];
        }

        //default print document
        System.Drawing.Printing.PrintDocument printDocument1 = new System.Drawing.Printing.PrintDocument();

        //method called by Main class to start printing
        public void PrintDocument(string sPrintTitle)
        {
            //show printdialog
            PrintDialog PD = new PrintDialog();
            // The printer and settings chosen in the dialog apply to printDocument1.
            PD.Document = printDocument1;
            PD.UseEXDialog = true;

            // Margins takes left, right, top, bottom in hundredths of an inch; every MarginBounds
            // value used in drawing follows from these.
            Margins margins = new Margins(40, 40, 30, 40);

            printDocument1.DefaultPageSettings.Margins = margins;
            // The three handlers are attached on every call of this method.
            printDocument1.BeginPrint += new PrintEventHandler(printDocument1_BeginPrint);
            printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PrintPage);
            printDocument1.EndPrint += new PrintEventHandler(printDocument1_EndPrint);

            //start printing
            if (DialogResult.OK == PD.ShowDialog())
            {
                // Printing starts only when the dialog returns OK; Print raises BeginPrint, then
                // PrintPage again and again while HasMorePages is true.
                printDocument1.DocumentName = sPrintTitle;
                printDocument1.Print();
            }
        }

        // initialize printing (BeginPrint event)
        private void printDocument1_BeginPrint(object sender, PrintEventArgs e)
        {
            try
            {
                // Clearing the column lists and counters lets the same instance print again from
                // the first row of the first section.
                arrColumnLefts.Clear(); arrColumnWidths.Clear();
                iCellHeight = 0;
                bFirstPage = true; bLastPage = false; bNewPage = true; iRow = 0;
                nPage = 1;
                nSectionCnt = 0;
                bSectionFinished = false;
                bPrintLastPage = true;

                iTotalWidth = 0; fTotalWeight = 0;
                // Totals come from the first section's grid only and are reused to scale the
                // columns of every section.
                foreach (DataGridViewColumn GridCol in dgvDocContent[0].Columns)
                {
                    if (GridCol.Visible)
                    {
                        iTotalWidth += GridCol.Width;
                        fTotalWeight += GridCol.FillWeight;
                    }
                }
            }
            catch (Exception Exc)
            {
                // A failure here only shows a message; printing goes on with whatever values were
                // already set.
                MessageBox.Show(Exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // this event is called when printing is finished
        private void printDocument1_EndPrint(object sender, PrintEventArgs e)
        {
        }

        // printPage event
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            // calculate a total number of pages first
            nTotalPages = getPageCount(e, nSectionCnt);
            
            // print content
            printPageContent(e);

            // continue on the next page?
            if (nSectionCnt < nSections - 1)
            {
                // Reached only while a later section exists; for the last section the HasMorePages
                // value left by printPageContent decides the end of the job. A section finishes on
                // its summary page, or on its single page when its grid is empty.
                if (bSectionFinished)
                {
                    // Overrides the false that printPageContent set, so the next section starts on
                    // a fresh page.
                    e.HasMorePages = true;
                    nSectionCnt++;

                    // initialize page, row and paging values
                    bFirstPage = true; bLastPage = false; bNewPage = true; iRow = 0;
                    // The next section's page counter restarts at 1.
                    nPage = 1;
                }
            }
        }

        // print DataTable page content
        private void printPageContent(PrintPageEventArgs e)
        {
            try
            {
                // left moves right across columns in the first-page pass; top is replaced before
                // any row is drawn.
                int left = e.MarginBounds.Left; //Left Margin of the page
                int top = e.MarginBounds.Top; //Top Margin of the page
                // Becomes true whenever the loop stops with a page break or after the last row.
                bool more = false; //Flag to be used to check whether print job is complete or more pages needed to be printed
                int W = 0; //Will be used to calculate Column starting position (Left)

                // Cleared first so only a page that ends the section reports it finished.
                bSectionFinished = false;

                //calculation of the printing boundaries for the printing page
                //this is done only in the first page
                if (bFirstPage)
                    foreach (DataGridViewColumn GridCol in dgvDocContent[nSectionCnt].Columns)
                    {
                        // A column's width is its FillWeight share of the margin width, or its
                        // pixel-width share when FillWeight is 0. For example, FillWeight 50 of a
                        // total of 200 on a 700-wide margin area gives floor(0.25 × 700) = 175,
                        // and the next column starts 175 further right.
                        if (GridCol.Visible)
                        {
                            //calculate the table column width according to the headers text and cell width
                            if (GridCol.FillWeight != 0) W = (int)Math.Floor((double)GridCol.FillWeight / fTotalWeight * e.MarginBounds.Width);
                            else W = (int)Math.Floor((double)GridCol.Width / iTotalWidth * e.MarginBounds.Width);

                            //calculate the table column height based on the text width

                            int headerHeight = (int)e.Graphics.MeasureString(GridCol.HeaderText
                                                , GridCol.InheritedStyle.Font, W).Height + nTableCellHeightAddOn;

                            // The header row takes the height of its tallest header text.
                            if (headerHeight > iHeaderHeight)
                                iHeaderHeight = headerHeight;

                            //save the results
                            arrColumnLefts.Add(left);
                            arrColumnWidths.Add(W);
                            left += W;
                        }
                    }
                    
                //
                //printing
                // draw the top part above the table row 
                //
                printPageTop(e);
                
                // On the page after the last row, the summary box is drawn below the title block,
                // and the row loop is skipped because iRow already equals the row count.
                if (bLastPage)
                    if( bPrintLastPage ) printLastPage(e);

                // Draws rows from iRow until the section ends or the page is full; each row is
                // measured first so the break test and the borders use its height.
                while (iRow < dgvDocContent[nSectionCnt].Rows.Count)
                {
                    DataGridViewRow row = dgvDocContent[nSectionCnt].Rows[iRow];
                    // Reset per row so each row is sized by its own cells.
                    iCellHeight = 0;
                    int cellHeight;

                    //calculate the height of the row
                    int i = 0;
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        if (cell.Visible)
                        {
                            if (cell.Value != null)
                                cellHeight = (int)e.Graphics.MeasureString(cell.Value.ToString(), tableContentFont, (int)arrColumnWidths[i]).Height;
                            else cellHeight = 0;

                            // Each taller text replaces the running value with its height plus 7;
                            // cell heights 13 and then 26 give 20, then 33.
                            if (cellHeight > iCellHeight)
                                iCellHeight = cellHeight + nTableCellHeightAddOn;
                            i++; // cell visible
                        }
                    }
                    // i restarts for every pass because the column lists are indexed by
                    // visible-column position, not by grid column index.
                    i = 0;

                    //print the row header if this is new page
                    if (bNewPage)
                    {
                        // printPageTop has already drawn this page's number, so incrementing here
                        // sets the number of the next page.
                        nPage++;

                        // The table begins below the title block whose height printPageTop just
                        // stored.
                        top = e.MarginBounds.Top + nDocHdrHeight;

                        foreach (DataGridViewColumn GridCol in dgvDocContent[nSectionCnt].Columns)
                        {
                            if (GridCol.Visible)
                            {
                                //header background
                                e.Graphics.FillRectangle(Brushes.LightGray
                                                 , new Rectangle((int)arrColumnLefts[i], top, (int)arrColumnWidths[i], iHeaderHeight));

                                //header border
                                e.Graphics.DrawRectangle( tableFramePen, new Rectangle((int)arrColumnLefts[i], top,
                                            (int)arrColumnWidths[i], iHeaderHeight));

                                // header text
                                using (SolidBrush brush = new SolidBrush(GridCol.InheritedStyle.ForeColor))
                                    e.Graphics.DrawString(GridCol.HeaderText, tableHdrFont, brush,
                                        new RectangleF((int)arrColumnLefts[i], top, (int)arrColumnWidths[i], iHeaderHeight));

                                i++;
                            }
                        }

                        // The header row is drawn once per page, above its first row.
                        bNewPage = false;
                        // Rows start directly under the header row.
                        top += iHeaderHeight;
                    }
                    i = 0;

                    //draw the cells of the row
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        if (cell.Visible)
                        {
                            // Empty cells get only their border; text is drawn from
                            // FormattedValue, while the height was measured from Value.
                            if (cell.Value != null)
                            {
                                using (SolidBrush brush = new SolidBrush(cell.InheritedStyle.ForeColor))
                                    e.Graphics.DrawString(cell.FormattedValue.ToString(), tableContentFont, brush,
                                        new RectangleF((int)arrColumnLefts[i], top, (int)arrColumnWidths[i], iCellHeight));
                            }

                            e.Graphics.DrawRectangle(tableFramePen, new Rectangle((int)arrColumnLefts[i], top,
                                                (int)arrColumnWidths[i], iCellHeight));
                            i++; // cell visible
                        }
                    }

                    //decide where to print next row
                    if (iRow == dgvDocContent[nSectionCnt].Rows.Count - 1)
                    {
                        //this is the last row, no more pages
                        bNewPage = true;
                        // After the final row, the next page holds only the title block and
                        // summary, so more is set to request that page.
                        bFirstPage = false;
                        bLastPage = true;
                        more = true;
                        iRow++;
                        
                        // draw bottom document part
                        printPageBottom(e);
                        // The footer is drawn before leaving, so it appears on every page that
                        // ends in a break or on the last row.
                        break;
                    }
                    // A row's top plus its height plus the footer reserve reaching the bottom
                    // margin ends the page. With margin top 30 and height 1000, a row at 990 of
                    // height 20 gives 990 + 20 + 20 = 1030 ≥ 1030, so it is the last row on the
                    // page.
                    if (top + nDocBottomHeight + iCellHeight >= e.MarginBounds.Height + e.MarginBounds.Top)
                    {
                        //this row is the last to fit the page
                        bNewPage = true;
                        bFirstPage = false;
                        more = true;
                        // iRow advances before leaving so the next page starts at the following
                        // row.
                        iRow++;
                        printPageBottom(e);
                        break;
                    }
                    else
                        iRow++;

                    //the next row will be at this top
                    top += iCellHeight;
                }

                // more stays false only when the loop drew no row that ended a page, that is on
                // the summary page or for an empty grid, and only then does the section count as
                // finished.
                if (more == true)
                {
                    e.HasMorePages = true;
                    bSectionFinished = false;
                }
                else
                {
                    e.HasMorePages = false;
                    bSectionFinished = true;
                }
            }
            catch (Exception exc)
            {
                // A drawing error shows a message; with HasMorePages and bSectionFinished left
                // unset, the job ends with this page.
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // this method calculates the number of printed pages
        private int getPageCount(PrintPageEventArgs e, int section )
        {
            // Replays the row layout of printPageContent for one section without drawing, giving
            // the total shown in the page counter.
            int nPageCount = 0;

            int top = e.MarginBounds.Top;
            bool bFirstRow = true;
            int i = 0, cellHeaderHeight = 0, cellWidth = 0;

            // calculate headers width; the widths are measured anew on each page
            arrColumnWidths.Clear();
            // Resetting the header height and widths here makes the drawing code use measurements
            // from the current page's graphics and section.
            iHeaderHeight = 0;
            foreach (DataGridViewColumn GridCol in dgvDocContent[section].Columns)
            {
                if (GridCol.Visible)
                {
                    if (GridCol.FillWeight != 0) cellWidth = (int)Math.Floor((double)GridCol.FillWeight / fTotalWeight * e.MarginBounds.Width);
                    else cellWidth = (int)Math.Floor((double)GridCol.Width / iTotalWidth * e.MarginBounds.Width);

                    cellHeaderHeight = (int)e.Graphics.MeasureString(GridCol.HeaderText
                                    , GridCol.InheritedStyle.Font, cellWidth).Height + nTableCellHeightAddOn;
                    if (cellHeaderHeight > iHeaderHeight)
                        iHeaderHeight = cellHeaderHeight;
                    arrColumnWidths.Add(cellWidth);
                }
            }

            // An empty grid still takes one page, holding the title block only.
            if (dgvDocContent[section].Rows.Count == 0) nPageCount++; // add blank document page

            // The table starts below the header block, measured as printPageTop measures it.
            int nHdrHeight = (int)e.Graphics.MeasureString(strDocname[section], docHdrFont).Height + nHdrHeightAddOn;
            // The extra 20 matches the nDocHdrHeight that printPageTop sets before rows are drawn.
            nHdrHeight += (int)e.Graphics.MeasureString(strDocNumber, docContentFont).Height + nHdrHeightAddOn + 20;

            // calculate pages needed
            int j = 0;
            while (j < dgvDocContent[section].Rows.Count)
            {
                DataGridViewRow row = dgvDocContent[section].Rows[j];
                iCellHeight = 0;

                i = 0; // count for visible columns only
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.Visible)
                    {
                        if (cell.Value != null)
                            cellHeaderHeight = (int)e.Graphics.MeasureString(cell.FormattedValue.ToString()
                                , tableContentFont, (int)arrColumnWidths[i]).Height;
                        else cellHeaderHeight = 0;

                        if (cellHeaderHeight > iCellHeight)
                            iCellHeight = cellHeaderHeight + nTableCellHeightAddOn;

                        i++; // next visible column
                    }
                }

                // The first row of each page counts a page and moves top below the title block and
                // header row, as the drawing code does.
                if (bFirstRow)
                {
                    nPageCount++;
                    bFirstRow = false;
                    top = e.MarginBounds.Top + nHdrHeight;
                    top += iHeaderHeight;
                }

                // The last row adds one more page for the summary printed after the table. A 3-row
                // section that fits on one page counts 1 at row 0 and 1 at row 2, giving 2 pages.
                if (j == dgvDocContent[section].Rows.Count - 1)
                {
                    //this is the last row, no more pages
                    nPageCount++;
                    j++;
                    break;
                }
                
                // Same fit test as the drawing loop; when it triggers, the next row opens a new
                // page through bFirstRow.
                if (top + nDocBottomHeight + iCellHeight >= e.MarginBounds.Height + e.MarginBounds.Top)
                {
                    //this row is the last to fit the page
                    bFirstRow = true;
                }
                j++;

                //the next row will be at this top
                top += iCellHeight;
            }

            return nPageCount;
        }

        // print document header 
        private void printPageTop( PrintPageEventArgs e )
        {
            // Title-block height is the title line and the document number line, each plus
            // nHdrHeightAddOn, then 20 more; lines of 18 and 13 give 18 + 5 + 13 + 5 + 20 = 61.
            int nHdrHeight = (int)e.Graphics.MeasureString(strDocname[nSectionCnt], docHdrFont).Height + nHdrHeightAddOn;
            nHdrHeight += (int)e.Graphics.MeasureString(strDocNumber, docContentFont).Height + nHdrHeightAddOn;

            // Stored for the row loop and printLastPage, which place content relative to it; the
            // frame is drawn 18 shorter, leaving a gap above the table.
            nDocHdrHeight = nHdrHeight + 20;

            // draw document header panel
            e.Graphics.DrawRectangle(tableFramePen, new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top,
                                            e.MarginBounds.Width, nDocHdrHeight - 18 ));

            // document title
            e.Graphics.DrawString(strDocname[nSectionCnt], docHdrFont, Brushes.Black, 
                e.MarginBounds.Left + 20, e.MarginBounds.Top + 3);

            // pagination
            strPages = "Page: " + nPage.ToString() + " / " + nTotalPages.ToString();
            // Counter and print date sit 120 left of the right margin, on the same lines as the
            // title and document number.
            e.Graphics.DrawString(strPages, docContentFont, Brushes.Black,
                e.MarginBounds.Right - 120, e.MarginBounds.Top + 3);

            // document number
            e.Graphics.DrawString(strDocNumber, docContentFont, Brushes.Black,
                e.MarginBounds.Left + 20, e.MarginBounds.Top + 30);

            // print date
            e.Graphics.DrawString(strPrintDate, docContentFont, Brushes.Black,
                e.MarginBounds.Right - 120, e.MarginBounds.Top + 30);
        }

        // print document footer
        private void printPageBottom( PrintPageEventArgs e )
        {
            string bottomStringLine = "Printed by CompanyMng system, Copyright (C) 2016-2020 PELLENIX, s.r.o.";
            // The rule lies 15 above the bottom margin and the text 10 above it, starting 330 left
            // of the right margin. Summary pages and empty-grid pages never reach this call.
            e.Graphics.DrawLine(tableFramePen, new Point(e.MarginBounds.Left, e.MarginBounds.Bottom - 15), new Point(e.MarginBounds.Right, e.MarginBounds.Bottom - 15));
            e.Graphics.DrawString(bottomStringLine, docBottomFont, Brushes.Black, e.MarginBounds.Right - 330
                                                            , e.MarginBounds.Bottom - 10);
        }

        private void printLastPage( PrintPageEventArgs e )
        {
            // A box 250 tall starts 50 below the title block; the three summary lines sit 80, 120
            // and 160 below it, 40 in from the left margin.
            e.Graphics.DrawRectangle(tableFramePen, new Rectangle(e.MarginBounds.Left,
                                                                 e.MarginBounds.Top + nDocHdrHeight + 50,
                                                                 e.MarginBounds.Width, 250));

            e.Graphics.DrawString(strItems[nSectionCnt], docSummaryFont, Brushes.Black,
                e.MarginBounds.Left + 40, e.MarginBounds.Top + nDocHdrHeight + 80);
            
            e.Graphics.DrawString(strAmount[nSectionCnt], docSummaryFont, Brushes.Black,
                e.MarginBounds.Left + 40, e.MarginBounds.Top + nDocHdrHeight + 120);
            
            e.Graphics.DrawString(strPrice[nSectionCnt], docSummaryFont, Brushes.Black,
                e.MarginBounds.Left + 40, e.MarginBounds.Top + nDocHdrHeight + 160);
        }
    }
}
