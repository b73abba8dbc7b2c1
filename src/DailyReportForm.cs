/*
 * Lets the user pick a date range, loads the matching Sales rows from mibetor.db into a read-only
 * grid, and prints what the grid holds. Search clears the grid and refills it with formatted text,
 * so printing works from those display strings, not from the database. Print shows a printer
 * dialog and then a preview. The PrintPage handler pages through the grid using the printRow
 * field, which BeginPrint resets so that each preview or print run starts at the first row.
 * Double-clicking a row opens BillDetailsForm for that row's day.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace MibeTor
{
    /// <summary>
    /// Lists Sales rows between two dates in a grid and prints the grid contents as a report with
    /// a faded logo and a grand total.
    /// </summary>
    public class DailyReportForm : Form
    {
        private DataGridView dgv;
        private DateTimePicker dtpFrom, dtpTo;
        private Button btnSearch, btnPrint, btnClose;
        // The first grid row of the next printed page.
        private int printRow;

        /// <summary>
        /// SetupLayout runs after InitializeComponent, so its title replaces the default one.
        /// </summary>
        public DailyReportForm()
        {
            InitializeComponent();
            SetupLayout();
        }

        void SetupLayout()
        {
            Text = "Daily Sales Report";
            WindowState = FormWindowState.Maximized;
            BackColor = Color.White;

            TableLayoutPanel layout = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 1
            };
            // The first row is a fixed 80 high for the date pickers and buttons; the grid takes
            // the rest of the height.
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 80));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // Top panel with controls
            Panel top = new Panel() { Dock = DockStyle.Fill, BackColor = Color.White };
            dtpFrom = new DateTimePicker() { Format = DateTimePickerFormat.Short, Font = new Font("Segoe UI", 11), Location = new Point(20, 20), Width = 150 };
            dtpTo = new DateTimePicker() { Format = DateTimePickerFormat.Short, Font = new Font("Segoe UI", 11), Location = new Point(190, 20), Width = 150 };
            btnSearch = new Button() { Text = "🔍 Search", Location = new Point(360, 20), Size = new Size(100, 30), Font = new Font("Segoe UI", 10, FontStyle.Bold), BackColor = Color.LightSkyBlue };
            btnPrint = new Button() { Text = "🖨️ Print", Location = new Point(470, 20), Size = new Size(100, 30), Font = new Font("Segoe UI", 10, FontStyle.Bold), BackColor = Color.LightGreen };
            btnClose = new Button() { Text = "❌ Close", Location = new Point(580, 20), Size = new Size(100, 30), Font = new Font("Segoe UI", 10, FontStyle.Bold), BackColor = Color.LightCoral};

            btnSearch.Click += BtnSearch_Click;
            btnPrint.Click += BtnPrint_Click;
            btnClose.Click += (s, e) => Close();

            top.Controls.AddRange(new Control[] { dtpFrom, dtpTo, btnSearch, btnPrint, btnClose });
            layout.Controls.Add(top, 0, 0);

            // Data grid
            dgv = new DataGridView()
            {
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 11),
                ReadOnly = true,
                RowTemplate = { Height = 40 },
                AllowUserToAddRows = false,
                BackgroundColor = Color.White,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ColumnHeadersDefaultCellStyle = {
                    Font = new Font("Segoe UI", 12, FontStyle.Bold),
                    Alignment = DataGridViewContentAlignment.MiddleCenter
                },
                ColumnHeadersHeight = 50
            };

            // The first argument of each Add is the column name used by the cell lookups in the
            // double-click handler and in Doc_PrintPage. Renaming a column means changing those
            // lookups too.
            dgv.Columns.Add("BillNo", "Bill No");
            dgv.Columns.Add("Date", "Date & Time");
            dgv.Columns.Add("Title", "Book Title");
            dgv.Columns.Add("Qty", "Qty");
            dgv.Columns.Add("Price", "Price");
            dgv.Columns.Add("Total", "Total");
            dgv.Columns.Add("DiscountFixed", "Discount ₹");
            dgv.Columns.Add("DiscountPercent", "% Discount");
            dgv.Columns.Add("FinalAmount", "Net ₹");
            dgv.Columns.Add("PaymentMode", "Payment");

            // A line's Date cell reads "dd-MM-yyyy HH:mm"; its first ten characters are the day
            // that BillDetailsForm takes.
            dgv.CellDoubleClick += (s, e) =>
            {
                // Double-clicks on a column header arrive with RowIndex -1 and are ignored.
                if (e.RowIndex >= 0)
                {
                    using (var details = new BillDetailsForm(dgv.Rows[e.RowIndex].Cells["Date"].Value.ToString().Substring(0, 10)))
                        details.ShowDialog();
                }
            };

            layout.Controls.Add(dgv, 0, 1);
            Controls.Add(layout);
        }

        void BtnSearch_Click(object sender, EventArgs e)
        {
            // Clearing first makes each search replace the previous result instead of adding to
            // it.
            dgv.Rows.Clear();

            // Both ends become yyyy-MM-dd strings, the same form that SQLite's Date() returns. The
            // text comparison in the query therefore includes both whole days: From 05-03 and To
            // 05-03 returns every sale on that one day, and a From later than To matches nothing.
            string fromDate = dtpFrom.Value.ToString("yyyy-MM-dd");
            string toDate = dtpTo.Value.ToString("yyyy-MM-dd");

            string query = @"
    SELECT BillNo, Date, Title, Qty, Price, Total, DiscountFixed, DiscountPercent, FinalAmount, PaymentMode
    FROM Sales
    WHERE Date(Date) >= @from AND Date(Date) <= @to

    ORDER BY Date DESC";

            // The database lies beside the program, as logo.png does, whatever the current folder.
            using (var conn = new SQLiteConnection($"Data Source={Path.Combine(Application.StartupPath, "mibetor.db")}"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(query, conn))
                {
                    // The dates go in as parameters, not as text pasted into the SQL.
                    cmd.Parameters.AddWithValue("@from", fromDate);
                    cmd.Parameters.AddWithValue("@to", toDate);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each value is stored as display text: money gets a ₹ prefix and two
                            // decimals, the percent gets a % suffix, and the date is written as
                            // dd-MM-yyyy HH:mm. Doc_PrintPage later strips the ₹ from FinalAmount
                            // to total it, and the double-click handler cuts the date.
                            dgv.Rows.Add(
                                reader["BillNo"],
                                Convert.ToDateTime(reader["Date"]).ToString("dd-MM-yyyy HH:mm"),
                                reader["Title"],
                                reader["Qty"],
                                "₹" + Convert.ToDecimal(reader["Price"]).ToString("0.00"),
                                "₹" + Convert.ToDecimal(reader["Total"]).ToString("0.00"),
                                "₹" + Convert.ToDecimal(reader["DiscountFixed"]).ToString("0.00"),
                                reader["DiscountPercent"].ToString() + "%",
                                "₹" + Convert.ToDecimal(reader["FinalAmount"]).ToString("0.00"),
                                reader["PaymentMode"]
                            );
                        }
                    }
                }
            }

            // Removes the grid's default selection of the first row, so no line is highlighted
            // after a search.
            dgv.ClearSelection();
        }

        void BtnPrint_Click(object sender, EventArgs e)
        {
            // Because AllowUserToAddRows is off, there is no placeholder row, and a count of zero
            // means the last search returned nothing or no search has run.
            if (dgv.Rows.Count == 0)
            {
                MessageBox.Show("Nothing to print. Try searching first.", "Info");
                return;
            }

            using PrintDocument doc = new PrintDocument();
            // Sizes are in hundredths of an inch: 827 by 1169 is A4, and 50 on each side leaves an
            // area 727 wide and 1069 high, from 50 to 1119 down the page.
            doc.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            doc.DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);
            doc.PrintPage += Doc_PrintPage;
            // The preview and a print started from the preview are separate runs. Without this
            // reset, a run would begin at the row where the previous one stopped.
            doc.BeginPrint += (s, a) => printRow = 0;

            using PrintDialog pd = new PrintDialog();
            pd.Document = doc;

            // Cancelling the printer dialog skips the preview. The document and dialogs are
            // disposed when the method returns, which is after the modal preview closes.
            if (pd.ShowDialog() == DialogResult.OK)
            {
                doc.PrinterSettings = pd.PrinterSettings;
                // Mono's dialog also gives the document a controller that prints at once, which
                // leaves the preview blank: the preview draws the pages.
                doc.PrintController = new StandardPrintController();

                using PrintPreviewDialog preview = new PrintPreviewDialog()
                {
                    Document = doc,
                    Width = 900,
                    Height = 1000
                };
                preview.ShowDialog();
            }
        }

        /// <summary>
        /// Draws the report over as many pages as its rows take, each with the header; the grand
        /// total closes the last page. Business info and currency are read again each time a page
        /// is rendered, for preview and for print.
        /// </summary>
        void Doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            // y is the running top of the next thing to draw; each block below advances it by its
            // own fixed height.
            int y = e.MarginBounds.Top;
            int left = e.MarginBounds.Left;
            int width = e.MarginBounds.Width;

            using Font footerFont = new Font("Segoe UI", 9);
            using Font boldFont = new Font("Segoe UI", 11, FontStyle.Bold);
            using Font headerFont = new Font("Segoe UI", 13, FontStyle.Bold);

            var (businessName, businessAddress, businessPhone, businessGstin) = DatabaseHelper.GetBusinessInfo();
            string currency = DatabaseHelper.GetCurrency();

            // ✅ Draw logo faded in center
            string logoPath = Path.Combine(Application.StartupPath, "logo.png");
            if (File.Exists(logoPath))
            {
                using (Image logo = Image.FromFile(logoPath))
                {
                    int logoWidth = 200;
                    int logoHeight = 200;
                    // The watermark is centred on the whole page, not on the margins, and is drawn
                    // on every page: on an 827 by 1169 page its corner lands at 313, 484.
                    int xPos = (e.PageBounds.Width - logoWidth) / 2;
                    int yPos = (e.PageBounds.Height - logoHeight) / 2;

                    // Draw faded logo
                    System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
                    // The rest of the matrix is left as identity, so each pixel keeps its colour
                    // while its alpha is scaled to 8 percent.
                    colorMatrix.Matrix33 = 0.08f; // Control opacity here (lower = fainter)

                    using System.Drawing.Imaging.ImageAttributes attr = new System.Drawing.Imaging.ImageAttributes();
                    attr.SetColorMatrix(colorMatrix);

                    // The source rectangle is the whole image, so any logo is stretched into the
                    // 200 by 200 box whatever its aspect ratio.
                    e.Graphics.DrawImage(logo, new Rectangle(xPos, yPos, logoWidth, logoHeight), 0, 0, logo.Width, logo.Height, GraphicsUnit.Pixel, attr);
                }
            }

            // 🧾 Header
            using StringFormat centerFormat = new StringFormat() { Alignment = StringAlignment.Center };
            // Header lines are centred across the margin width. Their heights are fixed, not
            // measured, so each line must fit its box.
            e.Graphics.DrawString(businessName, headerFont, Brushes.Black, new RectangleF(left, y, width, 25), centerFormat);
            y += 25;
            e.Graphics.DrawString(businessAddress, footerFont, Brushes.Black, new RectangleF(left, y, width, 20), centerFormat);
            y += 20;
            e.Graphics.DrawString($"Ph: {businessPhone} | GSTIN: {businessGstin}", footerFont, Brushes.Black, new RectangleF(left, y, width, 20), centerFormat);
            y += 30;

            e.Graphics.DrawLine(Pens.Black, left, y, left + width, y);
            y += 20;

            e.Graphics.DrawString("Item-wise Sales Report", boldFont, Brushes.Black, new RectangleF(left, y, width, 25), centerFormat);
            y += 25;
            e.Graphics.DrawString($"Period: {dtpFrom.Value:dd-MM-yyyy} to {dtpTo.Value:dd-MM-yyyy}", footerFont, Brushes.Black, new RectangleF(left, y, width, 20), centerFormat);
            y += 30;

            // The column edges are cumulative widths of 60, 100, 180, 40 and five of 60, so the
            // table spans x10 - x1 = 680, inside the 727 margin width. Widening a column shifts
            // every edge after it.
            int rowHeight = 25;
            int x1 = left;
            int x2 = x1 + 60;
            int x3 = x2 + 100;
            int x4 = x3 + 180;
            int x5 = x4 + 40;
            int x6 = x5 + 60;
            int x7 = x6 + 60;
            int x8 = x7 + 60;
            int x9 = x8 + 60;
            int x10 = x9 + 60;

            // Table header
            Rectangle headerRect = new Rectangle(x1, y, x10 - x1, rowHeight);
            e.Graphics.FillRectangle(Brushes.LightGray, headerRect);
            e.Graphics.DrawRectangle(Pens.Black, headerRect);
            e.Graphics.DrawString("Bill", footerFont, Brushes.Black, x1 + 2, y + 5);
            e.Graphics.DrawString("Date", footerFont, Brushes.Black, x2 + 2, y + 5);
            e.Graphics.DrawString("Book Title", footerFont, Brushes.Black, x3 + 2, y + 5);
            e.Graphics.DrawString("Qty", footerFont, Brushes.Black, x4 + 2, y + 5);
            e.Graphics.DrawString("Price", footerFont, Brushes.Black, x5 + 2, y + 5);
            e.Graphics.DrawString("Total", footerFont, Brushes.Black, x6 + 2, y + 5);
            e.Graphics.DrawString("Dis ₹", footerFont, Brushes.Black, x7 + 2, y + 5);
            e.Graphics.DrawString("%", footerFont, Brushes.Black, x8 + 2, y + 5);
            e.Graphics.DrawString("Net ₹", footerFont, Brushes.Black, x9 + 2, y + 5);
            // With the 50 top margin, the header blocks add 25, 20, 30, 20, 25 and 30, and the
            // table header adds 25, so y is 225 at the first data row of every page.
            y += rowHeight;

            // Rows
            decimal grandTotal = 0;
            // grandTotal is local and every call walks the grid from the first row, so the last
            // page ends with the sum over all rows.
            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.IsNewRow) continue;

                // The ₹ added by the search is removed before parsing; a null cell, or one that
                // still fails to parse, adds nothing.
                if (decimal.TryParse(row.Cells["FinalAmount"].Value?.ToString().Replace("₹", "").Trim(), out decimal val))
                    grandTotal += val;

                // Rows of earlier pages count towards the total only. A row that leaves no room
                // for the grand total row below it starts the next page.
                if (row.Index < printRow) continue;
                // Two row heights are kept free for the grand total. From y = 225 with the bottom
                // at 1119, rows start at 225, 250 and so on up to 1050, which gives 34 rows per
                // page. At y = 1075 the check fails.
                if (y + 2 * rowHeight > e.MarginBounds.Bottom)
                {
                    // The row that did not fit becomes the first row of the next page; the next
                    // call reaches it by skipping all lower indexes.
                    printRow = row.Index;
                    e.HasMorePages = true;
                    return;
                }

                Rectangle rowRect = new Rectangle(x1, y, x10 - x1, rowHeight);
                e.Graphics.DrawRectangle(Pens.Black, rowRect);

                e.Graphics.DrawString(row.Cells["BillNo"].Value?.ToString(), footerFont, Brushes.Black, x1 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["Date"].Value?.ToString(), footerFont, Brushes.Black, x2 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["Title"].Value?.ToString(), footerFont, Brushes.Black, x3 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["Qty"].Value?.ToString(), footerFont, Brushes.Black, x4 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["Price"].Value?.ToString(), footerFont, Brushes.Black, x5 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["Total"].Value?.ToString(), footerFont, Brushes.Black, x6 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["DiscountFixed"].Value?.ToString(), footerFont, Brushes.Black, x7 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["DiscountPercent"].Value?.ToString(), footerFont, Brushes.Black, x8 + 2, y + 5);
                e.Graphics.DrawString(row.Cells["FinalAmount"].Value?.ToString(), footerFont, Brushes.Black, x9 + 2, y + 5);

                y += rowHeight;
            }

            // Grand total row
            Rectangle totalRow = new Rectangle(x1, y, x10 - x1, rowHeight);
            e.Graphics.FillRectangle(Brushes.LightYellow, totalRow);
            e.Graphics.DrawRectangle(Pens.Black, totalRow);

            e.Graphics.DrawString("Grand Total", boldFont, Brushes.Black, x1 + 4, y + 3);
            // The symbol comes from DatabaseHelper.GetCurrency, while the row amounts keep the ₹
            // written by the search. N2 adds group separators, so in a culture that uses commas,
            // 12345.5 is shown as 12,345.50 after the symbol.
            string finalTotalStr = $"{currency}{grandTotal:N2}";
            var strSize = e.Graphics.MeasureString(finalTotalStr, boldFont);
            // Subtracting the measured width right-aligns the total to the table's right edge.
            e.Graphics.DrawString(finalTotalStr, boldFont, Brushes.DarkGreen, x10 - strSize.Width, y + 3);
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent before the base form releases its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "DailyReportForm";
        }

        private System.ComponentModel.IContainer components = null;
    }
}
