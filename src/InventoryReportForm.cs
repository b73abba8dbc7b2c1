    /*
     * Shows per-book stock, quantity sold and quantity remaining in a grid, and prints the same
     * figures as A4 pages through a preview. Construction builds the controls in code and fills
     * the title list from Books. A search fills currentData and records the searched title, and
     * printing reads both, so Print refuses to run until a search has returned rows. Sold
     * quantities are summed from Sales rows whose Title equals the book's title. Printing runs
     * page by page, keeping its place in printRow, and a totals row ends the last page of an All
     * Books report.
     */
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SQLite;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.IO;
    using System.Windows.Forms;

    namespace MibeTor
    {
        public class InventoryReportForm : Form
        {
            ComboBox cmbBooks;
            Button btnSearch, btnPrint, btnClose;
            DataGridView dgvReport;
            PrintDocument printDoc;
            /// <summary>
            /// Replaced on each search and read by the grid, by the print check and by every
            /// printed page.
            /// </summary>
            DataTable currentData;
            // The title that currentData was searched for, and the first of its rows on the next
            // printed page.
            string searchedTitle;
            int printRow;
            string dbPath = Path.Combine(Application.StartupPath, "mibetor.db");
            private IContainer components = null;

            /// <summary>
            /// SetupUI must come first, because LoadBookTitles fills the combo box that SetupUI
            /// creates.
            /// </summary>
            public InventoryReportForm()
            {
                InitializeComponent();
                SetupUI();
                LoadBookTitles();
            }

            void SetupUI()
            {
                this.Text = "Inventory Report - MibeTor";
                WindowState = FormWindowState.Maximized;
                BackColor = Color.White;

                Label lblBook = new Label()
                {
                    Text = "📚 Select Book:",
                    Font = new Font("Segoe UI", 12, FontStyle.Bold),
                    Location = new Point(30, 30),
                    AutoSize = true
                };
                this.Controls.Add(lblBook);

                cmbBooks = new ComboBox()
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Font = new Font("Segoe UI", 12),
                    Location = new Point(160, 26),
                    Width = 300
                };
                this.Controls.Add(cmbBooks);

                btnSearch = new Button()
                {
                    Text = "🔍",
                    Font = new Font("Segoe UI", 14, FontStyle.Bold),
                    Size = new Size(40, 35),
                    Location = new Point(470, 26),
                    BackColor = Color.LightBlue
                };
                btnSearch.Click += BtnSearch_Click;
                this.Controls.Add(btnSearch);

                btnPrint = new Button()
                {
                    Text = "🖨️ Print",
                    Font = new Font("Segoe UI", 11, FontStyle.Bold),
                    BackColor = Color.LightGreen,
                    Size = new Size(100, 35),
                    Location = new Point(520, 26)
                };
                btnPrint.Click += BtnPrint_Click;
                this.Controls.Add(btnPrint);

                btnClose = new Button()
                {
                    Text = "❌ Close",
                    Font = new Font("Segoe UI", 11, FontStyle.Bold),
                    BackColor = Color.LightCoral,
                    Size = new Size(100, 35),
                    Location = new Point(630, 26)
                };
                btnClose.Click += (s, e) => this.Close();
                this.Controls.Add(btnClose);

                dgvReport = new DataGridView()
                {
                    Font = new Font("Segoe UI", 11),
                    Location = new Point(30, 80),
                    Size = new Size(ClientSize.Width - 60, ClientSize.Height - 150),
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                    ColumnHeadersHeight = 50,
                    RowTemplate = { Height = 35 },
                    AllowUserToAddRows = false,
                    ReadOnly = true
                };
                this.Controls.Add(dgvReport);

                // Serves only until the first print; BtnPrint_Click replaces it with a document
                // that carries page settings and a row reset.
                printDoc = new PrintDocument();
                printDoc.PrintPage += PrintDoc_PrintPage;
            }

            void LoadBookTitles()
            {
                cmbBooks.Items.Clear();
                // This first item is a sentinel text that the search and the total row compare
                // against to mean every book. The titles follow sorted, one per Books row, so a
                // repeated title appears twice.
                cmbBooks.Items.Add("📖 All Books");
                using (SQLiteConnection conn = new SQLiteConnection($"Data Source={dbPath}"))
                {
                    conn.Open();
                    using SQLiteCommand cmd = new SQLiteCommand("SELECT Title FROM Books ORDER BY Title", conn);
                    using var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        cmbBooks.Items.Add(reader.GetString(0));
                    }
                }

                // Index 0 makes All Books the default search.
                cmbBooks.SelectedIndex = 0;
            }

            // 🔍 Search
            void BtnSearch_Click(object sender, EventArgs e)
            {
                string selectedTitle = cmbBooks.SelectedItem?.ToString();
                if (string.IsNullOrWhiteSpace(selectedTitle)) return;

                using (SQLiteConnection conn = new SQLiteConnection($"Data Source={dbPath}"))
                {
                    conn.Open();
                    string query;
                    SQLiteCommand cmd;

                    if (selectedTitle == "📖 All Books")
                    {
                        // SoldQty sums Qty over Sales rows with the same Title, or 0 when there
                        // are none, and Remaining is StockQty minus that sum. Example: StockQty 10
                        // with sales of 3 and 4 gives SoldQty 7 and Remaining 3. A NULL StockQty
                        // makes Remaining NULL.
                        query = @"
                SELECT 
                    Title, 
                    Author, 
                    StockQty AS Stock, 
                    (SELECT IFNULL(SUM(Qty), 0) FROM Sales WHERE Title = b.Title) AS SoldQty,
                    (StockQty - (SELECT IFNULL(SUM(Qty), 0) FROM Sales WHERE Title = b.Title)) AS Remaining
                FROM Books b";
                        cmd = new SQLiteCommand(query, conn);
                    }
                    else
                    {
                        // The same figures for one title, passed as a parameter. Several books
                        // with that title each give a row.
                        query = @"
                SELECT 
                    Title, 
                    Author, 
                    StockQty AS Stock, 
                    (SELECT IFNULL(SUM(Qty), 0) FROM Sales WHERE Title = b.Title) AS SoldQty,
                    (StockQty - (SELECT IFNULL(SUM(Qty), 0) FROM Sales WHERE Title = b.Title)) AS Remaining
                FROM Books b 
                WHERE Title = @title";
                        cmd = new SQLiteCommand(query, conn);
                        cmd.Parameters.AddWithValue("@title", selectedTitle);
                    }

                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    currentData = new DataTable();
                    // Recorded alongside the data, so the printed total row follows what was
                    // searched, not what the combo box shows when Print is pressed.
                    searchedTitle = selectedTitle;
                    da.Fill(currentData);

                    dgvReport.DataSource = currentData;
                }
            }

            // 🖨️ Print
            void BtnPrint_Click(object sender, EventArgs e)
            {
                // A search that matched no rows also counts as nothing to print.
                if (currentData == null || currentData.Rows.Count == 0)
                {
                    MessageBox.Show("No data to print. Please search first.");
                    return;
                }

                // A new document on each click gets exactly one PrintPage handler and one
                // BeginPrint handler.
                printDoc.Dispose();
                printDoc = new PrintDocument();
                // PaperSize is in hundredths of an inch, so 827 by 1169 is A4. With 50 margins,
                // the printable area ends at 1119, the bound that rows are tested against.
                printDoc.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
                printDoc.DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);
                printDoc.PrintPage += PrintDoc_PrintPage;
                // BeginPrint fires at the start of each run of the document. Both the preview
                // render and a print started from the preview therefore begin at row 0, not where
                // the previous run stopped.
                printDoc.BeginPrint += (s, a) => printRow = 0;

                using PrintPreviewDialog preview = new PrintPreviewDialog
                {
                    Document = printDoc,
                    Width = 900,
                    Height = 1000
                };
                preview.ShowDialog();
            }

            /// <summary>
            /// Called once per page while HasMorePages is set. Every call redraws the watermark,
            /// the business header and the column headers, then prints rows starting from printRow.
            /// </summary>
            void PrintDoc_PrintPage(object sender, PrintPageEventArgs e)
            {
                int pageWidth = e.PageBounds.Width;
                int left = 50;
                int y = 30;

                using Font titleFont = new Font("Segoe UI", 12, FontStyle.Bold);
                using Font infoFont = new Font("Segoe UI", 10, FontStyle.Regular);
                using Font headerFont = new Font("Segoe UI", 11, FontStyle.Bold);
                var info = DatabaseHelper.GetBusinessInfo();

                string logoPath = Path.Combine(
                Application.StartupPath,
                "logo.png");

                Image logo = null;

                if (File.Exists(logoPath))
                {
                    // Loaded from the file for each page and disposed after drawing.
                    logo = Image.FromFile(logoPath);
                }

                if (logo != null)
                {
                    int imgWidth = 200;
                    int imgHeight = 200;

                    int logoX = (e.PageBounds.Width - imgWidth) / 2;
                    int yPos = (e.PageBounds.Height - imgHeight) / 2;

                    System.Drawing.Imaging.ColorMatrix colorMatrix =
                        new System.Drawing.Imaging.ColorMatrix();

                    // On an identity matrix, Matrix33 scales alpha, so 0.08 draws the logo at 8%
                    // opacity. The result is a 200 by 200 watermark centred on the page, beneath
                    // the text drawn afterwards.
                    colorMatrix.Matrix33 = 0.08f;

                    using System.Drawing.Imaging.ImageAttributes attributes =
                        new System.Drawing.Imaging.ImageAttributes();

                    attributes.SetColorMatrix(colorMatrix);

                    Rectangle destRect =
                        new Rectangle(logoX, yPos, imgWidth, imgHeight);

                    e.Graphics.DrawImage(
                        logo,
                        destRect,
                        0,
                        0,
                        logo.Width,
                        logo.Height,
                        GraphicsUnit.Pixel,
                        attributes);
                    logo.Dispose();
                }

                using StringFormat center = new StringFormat { Alignment = StringAlignment.Center };

                // Header
                e.Graphics.DrawString(info.Name, titleFont, Brushes.Black, new RectangleF(0, y, pageWidth, 20), center);
                y += 20;
                e.Graphics.DrawString($"{info.Address} | Ph: {info.Phone}", infoFont, Brushes.Black, new RectangleF(0, y, pageWidth, 20), center);
                y += 20;
                e.Graphics.DrawString("Printed on: " + DateTime.Now.ToString("dd-MM-yyyy hh:mm tt"), infoFont, Brushes.Black, new RectangleF(0, y, pageWidth, 20), center);
                y += 30;

                e.Graphics.DrawLine(Pens.Black, left, y, pageWidth - left, y);
                y += 20;
                e.Graphics.DrawString("Inventory Report", headerFont, Brushes.Black, new RectangleF(0, y, pageWidth, 25), center);
                y += 35;

                // The widths add up to 760, so columns starting at 50 end at 810 on the 827-wide
                // page. The header texts double as column names and must match the query aliases,
                // or row[headers[i]] throws.
                int[] columnWidths = { 200, 200, 120, 120, 120 };
                string[] headers = { "Title", "Author", "Stock", "SoldQty", "Remaining" };
                int x = left;

                for (int i = 0; i < headers.Length; i++)
                {
                    e.Graphics.DrawString(headers[i], headerFont, Brushes.Black, new RectangleF(x, y, columnWidths[i], 25));
                    x += columnWidths[i];
                }

                // Traced from y = 30, the header lines sit at 30, 50 and 70, the rule at 100, the
                // title at 120 and the column headers at 155, so data rows start at 185 on every
                // page.
                y += 30;

                if (currentData != null && currentData.Rows.Count > 0)
                {
                    foreach (DataRow row in currentData.Rows)
                    {
                        // Rows of earlier pages are passed over. A row that leaves no room for
                        // the total row below it starts the next page.
                        int index = currentData.Rows.IndexOf(row);
                        if (index < printRow) continue;
                        // 25 is this row and 30 is room for the total row. With the A4 bound of
                        // 1119, rows at 185 + 25k fit while y ≤ 1064, which gives 36 rows a page
                        // (k from 0 to 35). The 37th row is saved in printRow and opens the next
                        // page.
                        if (y + 25 + 30 > e.MarginBounds.Bottom)
                        {
                            printRow = index;
                            e.HasMorePages = true;
                            return;
                        }
                        x = left;
                        for (int i = 0; i < headers.Length; i++)
                        {
                            string cellText = row[headers[i]].ToString();
                            e.Graphics.DrawString(cellText, infoFont, Brushes.Black, new RectangleF(x, y, columnWidths[i], 25));
                            x += columnWidths[i];
                        }
                        y += 25;
                    }
                }
                else
                {
                    e.Graphics.DrawString("No data found for selected book.", infoFont, Brushes.Red, left, y);
                }

                // ✅ Add Total Row only when "All Books" was searched
                if (currentData != null && currentData.Rows.Count > 0 && searchedTitle == "📖 All Books")
                {
                    int totalStock = 0;
                    int totalSold = 0;
                    int totalRemaining = 0;

                    // Sums every row of currentData, not only this page's rows. A NULL or
                    // non-integer cell parses to 0 and adds nothing.
                    foreach (DataRow row in currentData.Rows)
                    {
                        int.TryParse(row["Stock"].ToString(), out int stock);
                        int.TryParse(row["SoldQty"].ToString(), out int sold);
                        int.TryParse(row["Remaining"].ToString(), out int remaining);

                        totalStock += stock;
                        totalSold += sold;
                        totalRemaining += remaining;
                    }

                    // Reached only on the page whose loop ran to the end, because earlier pages
                    // return from the loop. The 30 reserved per row covers this 5 plus the 25
                    // below.
                    e.Graphics.DrawLine(Pens.Black, left, y, pageWidth - left, y);
                    y += 5;

                    x = left;
                    // TOTAL spans the Title and Author columns, 400 wide, so the three sums fall
                    // under Stock, SoldQty and Remaining.
                    e.Graphics.DrawString("TOTAL", headerFont, Brushes.Black, new RectangleF(x, y, columnWidths[0] + columnWidths[1], 25));
                    x += columnWidths[0] + columnWidths[1];

                    e.Graphics.DrawString(totalStock.ToString(), headerFont, Brushes.Black, new RectangleF(x, y, columnWidths[2], 25));
                    x += columnWidths[2];

                    e.Graphics.DrawString(totalSold.ToString(), headerFont, Brushes.Black, new RectangleF(x, y, columnWidths[3], 25));
                    x += columnWidths[3];

                    e.Graphics.DrawString(totalRemaining.ToString(), headerFont, Brushes.Black, new RectangleF(x, y, columnWidths[4], 25));

                    e.Graphics.DrawLine(Pens.Black, left, y + 25, pageWidth - left, y + 25);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            private void InitializeComponent()
            {
                components = new Container();
                this.AutoScaleMode = AutoScaleMode.Font;
                this.ClientSize = new Size(800, 450);
                this.Text = "InventoryReportForm";
            }
        }
    }
