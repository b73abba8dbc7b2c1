/*
 * Runs a point-of-sale billing screen for books. Items enter a grid in two ways: by title, ID,
 * ISBN or barcode lookups against an in-memory copy of the Books table, or from the order window.
 * Every change to quantities, prices or the two discount boxes funnels into UpdateTotal, which
 * rewrites the total label that payment and printing both read. Saving goes through
 * InsertSalesData, which writes one Sales row per grid line under a new bill number; the Pay Now
 * button also checks the split amounts against the label and adds Ledger rows, while the Pay
 * button and Ctrl+S save as cash alone. Printing draws a narrow receipt from the grid and the
 * stored business details, and stops until the license is activated. The constructor must build
 * the controls before LoadBooks fills the search box, and every handler that reads a row relies on
 * the grid's column names and indexes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace MibeTor
{
    /// <summary>
    /// Holds one bill at a time: the grid rows are the bill, and they are cleared only after a save
    /// through Pay Now or PayButtonLogic, or removed one by one.
    /// </summary>
    public class BillingForm : Form
    {
        /// <summary>
        /// Handlers address cells by the column names added in SetupLayout, and some by index,
        /// where 1 to 3 are BookID, BookTitle and Author, 4 is Qty, 5 is Price and 6 is Total, so
        /// reordering or inserting columns changes both kinds of lookup.
        /// </summary>
        private DataGridView dgvBilling;
        /// <summary>
        /// Fixed rupee discount; UpdateTotal, InsertSalesData and the receipt each parse it
        /// separately, and text that does not parse counts as 0 in all three.
        /// </summary>
        private TextBox txtDiscount;
        private Label lblTotal;
        private ComboBox cmbBookSearch;
        private TextBox txtBookIDSearch;
        private TextBox txtISBNSearch;
        private TextBox txtBarcodeSearch;
        /// <summary>
        /// Percent discount, applied to the subtotal before the fixed amount is taken off;
        /// unparsable text counts as 0.
        /// </summary>
        private TextBox txtPercentDiscount;
        /// <summary>
        /// Split payment amounts, read only by the Pay Now handler; their sum must equal the total
        /// label exactly.
        /// </summary>
        private TextBox txtCash;
        private TextBox txtCard;
        private TextBox txtQR;
        private Panel panelTotal;

        /// <summary>
        /// Cache of the Books table filled by LoadBooks; the search boxes and the grid's
        /// autocomplete read it instead of the database, so a book added elsewhere appears only
        /// after LoadBooks runs again.
        /// </summary>
        private List<Book> booksList = new List<Book>();
        /// <summary>
        /// Replaced with a new instance on every PrintBill call, together with the preview dialog
        /// below.
        /// </summary>
        private PrintDocument printDoc = new PrintDocument();
        private PrintPreviewDialog printPreview = new PrintPreviewDialog();
        private Button btnPayNow;
        /// <summary>
        /// Database file next to the executable; every connection this form opens uses this path.
        /// </summary>
        private string dbPath = Path.Combine(Application.StartupPath, "mibetor.db");
        public BillingForm()
        {
            // Both initialisers run before any control exists, and DatabaseHelper.Initialize runs
            // before LoadBooks queries the Books table.
            LicenseManager.Init();
            DatabaseHelper.Initialize();
            this.Text = "MIBETOR 1.0 - Billing Window";
            this.WindowState = FormWindowState.Maximized;
            this.BackColor = Color.White;

            // KeyPreview lets BillingForm_KeyDown see the shortcuts even while a search box or the
            // grid has focus.
            this.KeyPreview = true;
            this.KeyDown += BillingForm_KeyDown;

            AddMenuStrip();
            // SetupLayout must run before LoadBooks, which clears and fills cmbBookSearch, a
            // control SetupLayout creates.
            SetupLayout();
            LoadBooks(); // ✅ Load books for the search fields
            // ✅ Re-center once the form is visible
            this.Shown += (s, e) =>
            {
                // This positioning is repeated after the form is shown because panelTotal sizes are
                // final only after layout; SetupLayout sets the same points first.
                lblTotal.Location = new Point((panelTotal.Width - lblTotal.Width) / 2, 50);
                btnPayNow.Location = new Point((panelTotal.Width - btnPayNow.Width) / 2, 170);
            };
        }

        /// <summary>
        /// Ctrl+P prints, Ctrl+S saves through PayButtonLogic as a cash bill without the
        /// split-payment check, Ctrl+C opens the order window, and Ctrl+1 and Ctrl+2 raise or lower
        /// the focused row's quantity. e.Handled is never set, so the key also reaches the focused
        /// control.
        /// </summary>
        private void BillingForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.P) PrintBill();
            else if (e.Control && e.KeyCode == Keys.S) PayButtonLogic(sender, e);
            else if (e.Control && e.KeyCode == Keys.C) OpenOrderWindow_Click(sender, e);
            else if (e.Control && e.KeyCode == Keys.D1) ModifySelectedQty(1);
            else if (e.Control && e.KeyCode == Keys.D2) ModifySelectedQty(-1);
            else if (e.Control && e.KeyCode == Keys.X)
            {
                // Deletes the focused grid row; UpdateTotal runs even when no row was focused,
                // which just redraws the same total.
                if (dgvBilling.CurrentRow != null) dgvBilling.Rows.Remove(dgvBilling.CurrentRow);
                UpdateTotal();
            }
        }

        private void AddMenuStrip()
        {
            MenuStrip menu = new MenuStrip { Dock = DockStyle.Top };
            this.MainMenuStrip = menu;

            // === FILE ===
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.Add("Business Info", null, (s, e) => { using (var form = new BusinessInfoForm()) form.ShowDialog(); });
            fileMenu.DropDownItems.Add("Add Author", null, (s, e) => { using (var form = new AddAuthorForm()) form.ShowDialog(); });
            // LoadBooks runs after the Add Book dialog closes, so a new title reaches the search
            // cache and combo box without restarting the form.
            fileMenu.DropDownItems.Add("Add Book", null, (s, e) => { using (var form = new AddBookForm()) form.ShowDialog(); LoadBooks(); });
            // Stores a printer choice that PrintBill reads back on each print.
            fileMenu.DropDownItems.Add("Printers", null, (s, e) => SelectPrinter());
            fileMenu.DropDownItems.Add("Exit", null, (s, e) => this.Close());

            // === REPORTS ===
            ToolStripMenuItem reportsMenu = new ToolStripMenuItem("Reports");
            reportsMenu.DropDownItems.Add("📅 Daily Sales Report", null, (s, e) => { using (var form = new DailyReportForm()) form.ShowDialog(); });
            reportsMenu.DropDownItems.Add("Inventory Report", null, (s, e) => { using (var form = new InventoryReportForm()) form.ShowDialog(); });

            // === INFO ===
            ToolStripMenuItem infoMenu = new ToolStripMenuItem("Info");
            infoMenu.DropDownItems.Add("Activate", null, (s, e) =>
            {
                // Skips the activation dialog when LicenseManager already reports the product as
                // activated.
                if (LicenseManager.IsActivated)
                {
                    MessageBox.Show("Already activated. Thank you! 🎉");
                    return;
                }

                using (var dlg = new ActivationForm())
                {
                    // Only an OK result from the dialog shows the success message; PrintBill reads
                    // the activation state from LicenseManager itself.
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        MessageBox.Show("✅ Activated successfully!");
                    }
                }
            });
            infoMenu.DropDownItems.Add("About Us", null, (s, e) => { using (var form = new AboutUsForm()) form.ShowDialog(); });

            // === Add to Menu Strip ===
            menu.Items.Add(fileMenu);
            menu.Items.Add(reportsMenu);
            menu.Items.Add(infoMenu);
            this.Controls.Add(menu);
        }

        /// <summary>
        /// Builds every control at absolute positions inside a two-row table. Row 0 is a fixed
        /// 280-pixel strip holding three side-by-side panels: searches and discounts, action
        /// buttons, and payments with the total. Row 1 is the grid, which fills the rest.
        /// </summary>
        private void SetupLayout()
        {
            var tableLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2
            };
            tableLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 280));
            tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tableLayout.ColumnCount = 1;  // Only one column!

            // ===== Top Panel =====
            var topPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White
            };

            // The three panels sit at x 0, 510 and 1000 with fixed sizes, so resizing the window
            // does not move them.
            Panel panelLeft = new Panel(), panelMiddle = new Panel(), panelRight = new Panel();
            panelLeft.Size = new Size(500, 270);
            panelLeft.Location = new Point(0, 0);

            panelMiddle.Size = new Size(480, 270);
            panelMiddle.Location = new Point(510, 0);

            panelRight.Size = new Size(480, 270);
            panelRight.Location = new Point(1000, 0);

            topPanel.Controls.Add(panelLeft);
            topPanel.Controls.Add(panelMiddle);
            topPanel.Controls.Add(panelRight);

            // === LEFT AREA ===
            int lx = 20, ly = 30, gap = 40;

            // Local function that captures ly: each call places a label at x 20 and its box at x
            // 150, then moves ly down 45. The four search rows land at y 30, 75, 120 and 165, and
            // the discount row after them uses y 210.
            void AddSearchRow(string text, Control box)
            {
                var rowLabel = new Label { Text = text, Font = new Font("Segoe UI", 12, FontStyle.Bold), Location = new Point(lx, ly), Size = new Size(120, 35) };
                box.Location = new Point(lx + 130, ly);
                box.Font = new Font("Segoe UI", 12);
                box.Size = new Size(300, 30);
                panelLeft.Controls.Add(rowLabel);
                panelLeft.Controls.Add(box);
                ly += gap + 5;
            }

            // DropDown style lets the cashier type into the box, but CmbBookSearch_KeyDown acts
            // only once an item from the list is selected.
            cmbBookSearch = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            cmbBookSearch.KeyDown += CmbBookSearch_KeyDown;
            AddSearchRow("Search Title:", cmbBookSearch);

            txtBookIDSearch = new TextBox();
            txtBookIDSearch.KeyDown += TxtBookIDSearch_KeyDown;
            AddSearchRow("Book ID:", txtBookIDSearch);

            txtISBNSearch = new TextBox();
            txtISBNSearch.KeyDown += TxtISBNSearch_KeyDown;
            AddSearchRow("ISBN:", txtISBNSearch);

            txtBarcodeSearch = new TextBox();
            txtBarcodeSearch.KeyDown += TxtBarcodeSearch_KeyDown;
            AddSearchRow("Barcode:", txtBarcodeSearch);

            txtDiscount = new TextBox { Location = new Point(lx + 130, ly), Font = new Font("Segoe UI", 12), Size = new Size(80, 30), Text = "0" };
            txtPercentDiscount = new TextBox { Location = new Point(lx + 340, ly), Font = new Font("Segoe UI", 12), Size = new Size(80, 30), Text = "0" };
            // Both discount boxes recompute the total on every keystroke, so a half-typed or empty
            // value counts as 0 until it parses.
            txtDiscount.TextChanged += (s, e) => UpdateTotal();
            txtPercentDiscount.TextChanged += (s, e) => UpdateTotal();

            panelLeft.Controls.Add(new Label { Text = "Discount ₹:", Font = new Font("Segoe UI", 12, FontStyle.Bold), Location = new Point(lx, ly), Size = new Size(120, 30) });
            panelLeft.Controls.Add(txtDiscount);
            panelLeft.Controls.Add(new Label { Text = "% Discount:", Font = new Font("Segoe UI", 12, FontStyle.Bold), Location = new Point(lx + 220, ly), Size = new Size(110, 30) });
            panelLeft.Controls.Add(txtPercentDiscount);

            // === MIDDLE BUTTONS ===
            Size btnSize = new Size(120, 110);
            Font btnFont = new Font("Segoe UI", 14, FontStyle.Bold);
            int bx = 20, by = 30, bGap = 20;

            // Local function that captures bx and by: each button moves bx right by 140, giving x
            // 20, 160 and 300 in a row.
            void AddButton(string text, Color back, EventHandler click)
            {
                var btn = new Button { Text = text, Size = btnSize, Font = btnFont, BackColor = back, Location = new Point(bx, by), TextAlign = ContentAlignment.MiddleCenter };
                btn.Click += click;
                panelMiddle.Controls.Add(btn);
                bx += btnSize.Width + bGap;
            }

            AddButton("🛒\nCart", Color.SkyBlue, OpenOrderWindow_Click);
            AddButton("🖨️\nPrint", Color.LightGray, (s, e) => PrintBill());
            AddButton("💵\nPay", Color.SandyBrown, PayButtonLogic);
            // Starts the second button row at x 20 and y 160 (30 + 110 + 20).
            bx = 20; by += btnSize.Height + bGap;

            AddButton("➕", Color.LightGreen, (s, e) => ModifySelectedQty(1));
            AddButton("➖", Color.Khaki, (s, e) => ModifySelectedQty(-1));
            // Removes the focused row the same way as Ctrl+X.
            AddButton("❌", Color.LightCoral, (s, e) => { if (dgvBilling.CurrentRow != null) dgvBilling.Rows.Remove(dgvBilling.CurrentRow); UpdateTotal(); });

            // ===== RIGHT: Split Payment + Total =====
            panelRight.Controls.Clear();

            Panel panelPayments = new Panel { Location = new Point(10, 10), Size = new Size(200, 300) };
            // panelTotal is stored in a field because the Shown handler re-centres its label and
            // button once the form is visible.
            this.panelTotal = new Panel { Location = new Point(230, 10), Size = new Size(280, 240), BackColor = Color.Transparent };

            // === TOTAL INSIDE panelTotal ===
            this.lblTotal = new Label
            {
                Text = "₹0.00",
                Font = new Font("Segoe UI", 36, FontStyle.Bold),
                ForeColor = Color.DarkGreen,
                Size = new Size(300, 120),
                TextAlign = ContentAlignment.MiddleCenter
            };

            this.btnPayNow = new Button
            {
                Text = "✅ Pay Now",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Size = new Size(160, 45),
                BackColor = Color.LightGreen,
                FlatStyle = FlatStyle.Flat
            };
            btnPayNow.FlatAppearance.BorderSize = 0;
            // Checks run in order: some amount entered, at least one bill line, then an exact
            // match with the label. Sales and Ledger rows are written only when all three pass.
            btnPayNow.Click += (s, e) =>
            {
                decimal cash, card, qr;
                // Unparsable payment text leaves the amount at 0, so a blank box is the same as 0.
                decimal.TryParse(txtCash.Text, out cash);
                decimal.TryParse(txtCard.Text, out card);
                decimal.TryParse(txtQR.Text, out qr);
                decimal total = cash + card + qr;

                // The amounts must add up to the total shown, and a bill without lines writes
                // no Ledger rows.
                if (total <= 0)
                {
                    MessageBox.Show("Enter at least one payment amount.");
                    return;
                }
                if (dgvBilling.Rows.Count == 0)
                {
                    MessageBox.Show("No items to pay.");
                    return;
                }
                // Compares against the two-decimal label, so the amounts must match to the paisa.
                // A ₹180.00 bill accepts cash 100 plus card 80, but rejects 100 plus 79.99 and
                // also rejects 200, since any difference fails.
                if (total != decimal.Parse(lblTotal.Text.TrimStart('₹')))
                {
                    MessageBox.Show($"The payments add up to ₹{total:0.00}, not to the bill total {lblTotal.Text}.");
                    return;
                }

                using (var con = new SQLiteConnection($"Data Source={dbPath}"))
                {
                    con.Open();
                    string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // 💾 Decide the payment mode based on what was entered
                    string paymentMode = "Split Pay"; // Default if more than one is non-zero
                    // Cash 500 with card and QR at 0 gives Cash; cash 300 plus QR 200 matches no
                    // branch and stays Split Pay.
                    if (cash > 0 && card == 0 && qr == 0) paymentMode = "Cash";
                    else if (card > 0 && cash == 0 && qr == 0) paymentMode = "Card";
                    else if (qr > 0 && cash == 0 && card == 0) paymentMode = "QR";


                    // InsertSalesData opens its own connection and writes the bill's lines in one
                    // transaction before any Ledger row, so a failure there leaves neither written.
                    InsertSalesData(paymentMode);

                    // Card and QR both post to the Bank type; each non-zero amount becomes its own
                    // Ledger row on the connection opened above, all with the same date string.
                    if (cash > 0) AddLedger(con, "Cash", "Cash Payment", cash, date);
                    if (card > 0) AddLedger(con, "Bank", "Card Payment", card, date);
                    if (qr > 0) AddLedger(con, "Bank", "QR Payment", qr, date);
                }

                MessageBox.Show($"Payment recorded: ₹{total:0.00}\n✅ Thank you!");
                // The grid is cleared only after both writes return; the payment boxes go back to
                // 0, while the discount boxes keep their values for the next bill.
                dgvBilling.Rows.Clear();
                UpdateTotal();
                txtCash.Text = txtCard.Text = txtQR.Text = "0";
            };

            panelTotal.Controls.Add(lblTotal);
            panelTotal.Controls.Add(btnPayNow);

            // ===== PAYMENT FIELDS IN panelPayments =====
            Font labelFont = new Font("Segoe UI", 14, FontStyle.Bold);
            Font inputFont = new Font("Segoe UI", 16, FontStyle.Bold);
            Size inputSize = new Size(140, 45);
            int py = 10;

            // Payment labels sit at y 10, 100 and 190, with each input box 30 pixels below its
            // label.
            Label lblCash = new Label { Text = "Cash ₹:", Font = labelFont, Location = new Point(10, py), Size = new Size(100, 30) };
            txtCash = new TextBox { Font = inputFont, Text = "0", Size = inputSize, Location = new Point(10, py + 30), TextAlign = HorizontalAlignment.Center };
            py += 90;

            Label lblCard = new Label { Text = "Card ₹:", Font = labelFont, Location = new Point(10, py), Size = new Size(100, 30) };
            txtCard = new TextBox { Font = inputFont, Text = "0", Size = inputSize, Location = new Point(10, py + 30), TextAlign = HorizontalAlignment.Center };
            py += 90;

            Label lblQR = new Label { Text = "QR ₹:", Font = labelFont, Location = new Point(10, py), Size = new Size(100, 30) };
            txtQR = new TextBox { Font = inputFont, Text = "0", Size = inputSize, Location = new Point(10, py + 30), TextAlign = HorizontalAlignment.Center };

            panelPayments.Controls.AddRange(new Control[] { lblCash, txtCash, lblCard, txtCard, lblQR, txtQR });

            // === Add both panels to panelRight ===
            panelRight.Controls.Add(panelPayments);
            panelRight.Controls.Add(panelTotal);

            // === DataGridView ONLY ===
            dgvBilling = new DataGridView
            {
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 12),
                RowTemplate = { Height = 40 },
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                AllowUserToAddRows = false,
                ColumnHeadersHeight = 50
            };

            dgvBilling.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 13, FontStyle.Bold);
            dgvBilling.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            dgvBilling.EnableHeadersVisualStyles = false;
            // Recomputes a line's Total when its Qty or Price cell is edited.
            dgvBilling.CellValueChanged += DgvBilling_CellValueChanged;
            // Adds autocomplete to the text columns and a digit filter to the numeric columns each
            // time a cell editor opens.
            dgvBilling.EditingControlShowing += DgvBilling_EditingControlShowing;

            // Column order fixes the indexes used elsewhere: BookID is 1, BookTitle 2, Author 3,
            // Qty 4, Price 5 and Total 6.
            dgvBilling.Columns.Add("SNo", "S.No");
            dgvBilling.Columns.Add("BookID", "Book ID");
            dgvBilling.Columns.Add("BookTitle", "Book Title");
            dgvBilling.Columns.Add("Author", "Author / Publication");
            dgvBilling.Columns.Add("Qty", "Qty");
            dgvBilling.Columns.Add("Price", "Book Price");
            dgvBilling.Columns.Add("Total", "Total");

            foreach (DataGridViewColumn col in dgvBilling.Columns)
                col.MinimumWidth = 100;

            // === Add final layout ===
            tableLayout.Controls.Add(topPanel, 0, 0);
            tableLayout.Controls.Add(dgvBilling, 0, 1);

            this.Controls.Add(tableLayout);
            // panelTotal is 280 wide, so the 160-wide button lands at x 60 and the 300-wide label
            // at x -10, overhanging by 10 pixels on each side.
            btnPayNow.Location = new Point((panelTotal.Width - btnPayNow.Width) / 2, 170);
            lblTotal.Location = new Point((panelTotal.Width - lblTotal.Width) / 2, 50);
        }

        /// <summary>
        /// Inserts one Ledger row on the caller's open connection, with every value passed as a
        /// parameter; the caller owns and disposes the connection.
        /// </summary>
        private void AddLedger(SQLiteConnection con, string type, string particular, decimal amount, string date)
        {
            var cmd = new SQLiteCommand("INSERT INTO Ledger (Type, Particular, Amount, Date) VALUES (@Type, @Particular, @Amount, @Date)", con);
            cmd.Parameters.AddWithValue("@Type", type);
            cmd.Parameters.AddWithValue("@Particular", particular);
            cmd.Parameters.AddWithValue("@Amount", amount);
            cmd.Parameters.AddWithValue("@Date", date);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Saves the grid as a cash sale without reading the payment boxes or the total label, and
        /// writes no Ledger rows, unlike Pay Now. Both the Pay button and Ctrl+S use it.
        /// </summary>
        private void PayButtonLogic(object sender, EventArgs e)
        {
            if (dgvBilling.Rows.Count == 0)
            {
                MessageBox.Show("No items to pay.");
                return;
            }

            // 👉 Save to Sales as "Cash"
            InsertSalesData("Cash");

            MessageBox.Show("✅ Bill saved as Cash payment!\n\nUse the right panel for split payments if needed.");
            dgvBilling.Rows.Clear();
            UpdateTotal();
        }


        /// <summary>
        /// Shows a warning and returns false when LicenseManager reports no activation; returns
        /// true otherwise.
        /// </summary>
        public bool IsLicenseValid()
        {
            if (!LicenseManager.IsActivated)
            {
                MessageBox.Show("🔒 This system is not activated. Please activate to continue.", "Activation Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops with an activation prompt when the product is not activated, and with a message
        /// when the grid is empty. Otherwise it builds a fresh receipt document, picks the paper
        /// and printer, and opens a preview from which the user prints.
        /// </summary>
        private void PrintBill()
        {
            if (!LicenseManager.IsActivated)
            {
                MessageBox.Show("🔒 Demo mode: Please activate the product to enable printing.",
                                "Activation Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // The method returns after this dialog whatever its result, so even a successful
                // activation needs a second print request.
                using (var dlg = new ActivationForm())
                {
                    dlg.ShowDialog();
                }
                return;
            }

            if (dgvBilling.Rows.Count == 0)
            {
                MessageBox.Show("No items to print.");
                return;
            }

            // A new document on each call keeps PrintPage attached once; adding the handler to a
            // reused document would run the drawing once per attachment.
            printDoc = new PrintDocument();

            // ✅ Setup thermal receipt paper
            PaperSize paperSize = printDoc.PrinterSettings.PaperSizes
                .Cast<PaperSize>()
                .FirstOrDefault(p => p.PaperName.Contains("Receipt") || p.Width == 227);

            if (paperSize == null)
            {
                paperSize = new PaperSize("Custom", 227, 1000); // 80mm wide, enough length for bill
            }

            printDoc.DefaultPageSettings.PaperSize = paperSize;
            printDoc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            // ✅ Load any previously selected printer
            string savedPrinter = Properties.Settings.Default.SelectedPrinter;
            // An empty setting leaves the document's default printer in place. A saved name that
            // is no longer installed stops the print with a message instead of falling back to
            // another printer.
            if (!string.IsNullOrEmpty(savedPrinter))
            {
                if (PrinterSettings.InstalledPrinters.Cast<string>().Contains(savedPrinter))
                {
                    printDoc.PrinterSettings.PrinterName = savedPrinter;
                }
                else
                {
                    MessageBox.Show($"Saved printer '{savedPrinter}' not found.\nPlease select a new printer from File > Printers.");
                    return;
                }
            }

            printDoc.PrintPage += PrintDoc_PrintPage;
            printPreview = new PrintPreviewDialog
            {
                Document = printDoc,
                Width = 600,
                Height = 800
            };

            try
            {
                // Printing starts from the preview window's own print button; an invalid printer
                // surfaces here as InvalidPrinterException and is shown instead of thrown.
                printPreview.ShowDialog();
            }
            catch (InvalidPrinterException ex)
            {
                MessageBox.Show("Printer error:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Stores the chosen printer name in user settings, where PrintBill reads it on every
        /// print; page-range and selection options are turned off, so only the printer choice
        /// matters.
        /// </summary>
        private void SelectPrinter()
        {
            using (PrintDialog dlg = new PrintDialog())
            {
                dlg.AllowSomePages = false;
                dlg.AllowSelection = false;
                dlg.UseEXDialog = true;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Properties.Settings.Default.SelectedPrinter = dlg.PrinterSettings.PrinterName;
                    Properties.Settings.Default.Save();
                    MessageBox.Show("Selected printer: " + dlg.PrinterSettings.PrinterName, "Printer Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Qty 1 with change -1 reaches 0 and removes the row; Qty 2 with +1 at price 150 becomes 3
        /// with Total 450.00. Assigning Qty also raises CellValueChanged, which recomputes Total in
        /// the same way, and a Qty that is not a whole number leaves the row unchanged.
        /// </summary>
        private void ModifySelectedQty(int change)
        {
            if (dgvBilling.CurrentRow != null)
            {
                var row = dgvBilling.CurrentRow;
                if (int.TryParse(row.Cells["Qty"].Value.ToString(), out int qty))
                {
                    qty += change;
                    if (qty <= 0) dgvBilling.Rows.Remove(row);
                    else
                    {
                        row.Cells["Qty"].Value = qty;
                        if (decimal.TryParse(row.Cells["Price"].Value.ToString(), out decimal price))
                            row.Cells["Total"].Value = (qty * price).ToString("0.00");
                    }
                    UpdateTotal();
                }
            }
        }

        private Label CreateLabel(string text, int x, int y, Font font)
        {
            return new Label { Text = text, Font = font, Location = new Point(x, y), AutoSize = true };
        }

        private Button CreateButton(string text, int x, int y)
        {
            return new Button
            {
                Text = text,
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Location = new Point(x, y),
                Size = new Size(110, 35),
                BackColor = Color.LightSkyBlue
            };
        }

        /// <summary>
        /// The using declaration disposes the order window when the method returns, after
        /// SelectedBooks has been copied into rows. Each copied book gets the next S.No and a Total
        /// formatted to two decimals; a result other than OK adds nothing.
        /// </summary>
        private void OpenOrderWindow_Click(object sender, EventArgs e)
        {
            using OrderWindow orderForm = new OrderWindow();
            orderForm.StartPosition = FormStartPosition.CenterScreen;

            if (orderForm.ShowDialog() == DialogResult.OK)
            {
                foreach (var book in orderForm.SelectedBooks)
                {
                    dgvBilling.Rows.Add(
                        dgvBilling.Rows.Count + 1,
                        book.BookID,
                        book.Title,
                        book.Author,
                        book.Quantity,
                        book.Price,
                        (book.Quantity * book.Price).ToString("0.00")
                    );
                }
                UpdateTotal();
            }
        }

        private void CmbBookSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Needs an item picked from the list, so typed text with no selection does nothing.
            // The title match is exact and case-sensitive, and among duplicate titles the first in
            // title order wins.
            if (e.KeyCode == Keys.Return && cmbBookSearch.SelectedItem != null)
            {
                var sel = booksList.Find(b => b.Title == cmbBookSearch.SelectedItem.ToString());
                if (sel != null)
                {
                    // A new line starts at quantity 1, so its Total equals the selling price.
                    dgvBilling.Rows.Add(dgvBilling.Rows.Count + 1, sel.BookID, sel.Title, sel.Author, 1, sel.SellingPrice, sel.SellingPrice);
                    cmbBookSearch.Text = "";
                    UpdateTotal();
                }
            }
        }

        /// <summary>
        /// Only edits to index 4 (Qty) or 5 (Price) recompute. Writing Total at index 6 raises this
        /// event again but fails the index test, which keeps it from looping. Text that does not
        /// parse leaves Total and the label as they were.
        /// </summary>
        private void DgvBilling_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && (e.ColumnIndex == 4 || e.ColumnIndex == 5))
            {
                var row = dgvBilling.Rows[e.RowIndex];

                if (decimal.TryParse(Convert.ToString(row.Cells["Qty"].Value), out decimal qty) &&
                    decimal.TryParse(Convert.ToString(row.Cells["Price"].Value), out decimal price))
                {
                    row.Cells["Total"].Value = (qty * price).ToString("0.00");
                    UpdateTotal();
                }
            }
        }

        private void DgvBilling_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {

            // Indexes 1 to 3 are BookID, BookTitle and Author, and each is offered its own values.
            if (dgvBilling.CurrentCell.ColumnIndex == 1 || dgvBilling.CurrentCell.ColumnIndex == 2 || dgvBilling.CurrentCell.ColumnIndex == 3)
            {
                var editBox = e.Control as TextBox;
                if (editBox != null)
                {
                    editBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    editBox.AutoCompleteSource = AutoCompleteSource.CustomSource;

                    // The suggestion list is rebuilt from booksList each time an editor opens, so
                    // it follows the latest LoadBooks.
                    var src = new AutoCompleteStringCollection();
                    foreach (var b in booksList)
                    {
                        if (dgvBilling.CurrentCell.ColumnIndex == 1)
                            src.Add(b.BookID);
                        else if (dgvBilling.CurrentCell.ColumnIndex == 2)
                            src.Add(b.Title);
                        else if (dgvBilling.CurrentCell.ColumnIndex == 3)
                            src.Add(b.Author);
                    }
                    editBox.AutoCompleteCustomSource = src;
                }
            }

            // The handler is removed before it is added because the grid reuses its editing
            // control, and a plain += would attach it again on every edit, or keep it on a text cell.
            e.Control.KeyPress -= OnlyDecimal_KeyPress;
            if (dgvBilling.CurrentCell.ColumnIndex == 4 || dgvBilling.CurrentCell.ColumnIndex == 5)
            {
                e.Control.KeyPress += OnlyDecimal_KeyPress;
            }
        }

        /// <summary>
        /// Blocks any typed character that is not a digit, a dot or a control key such as
        /// Backspace; it filters single keystrokes only, not pasted text.
        /// </summary>
        private void OnlyDecimal_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sums every row's Total cell, takes the percent off that subtotal, subtracts the fixed
        /// amount and clamps at zero. A subtotal of 200 with ₹10 and 5% gives 200 - 10 - 10 = 180,
        /// shown as ₹180.00; a ₹300 discount on the same bill shows ₹0.00. The label is the one
        /// figure Pay Now checks and the receipt prints.
        /// </summary>
        private void UpdateTotal()
        {
            decimal total = 0;

            // Get subtotal from all billed rows
            foreach (DataGridViewRow row in dgvBilling.Rows)
            {
                // Empty or unparsable Total cells add nothing to the subtotal instead of stopping
                // the sum.
                if (row.Cells["Total"].Value != null && decimal.TryParse(row.Cells["Total"].Value.ToString(), out decimal value))
                {
                    total += value;
                }
            }

            // Read both discounts
            decimal fixedDiscount = 0, percentDiscount = 0;
            decimal.TryParse(txtDiscount.Text, out fixedDiscount);
            decimal.TryParse(txtPercentDiscount.Text, out percentDiscount);

            // Apply discounts
            decimal percentAmount = total * percentDiscount / 100;
            decimal finalTotal = total - fixedDiscount - percentAmount;

            if (finalTotal < 0) finalTotal = 0;

            // Show final total in Total Label
            lblTotal.Text = $"₹{finalTotal:0.00}";
            
            Console.WriteLine("Total = " + lblTotal.Text);
        }

        /// <summary>
        /// mode picks which field is compared, always case-insensitively. The first match in title
        /// order is added at quantity 1; a value that matches nothing, or a mode other than the
        /// four names, shows Book not found.
        /// </summary>
        private void SearchAndAddBook(string mode, string value)
        {
            var sel = booksList.Find(b =>
                (mode == "Title" && b.Title.Equals(value, StringComparison.OrdinalIgnoreCase)) ||
                (mode == "BookID" && b.BookID.Equals(value, StringComparison.OrdinalIgnoreCase)) ||
                (mode == "ISBN" && b.ISBN.Equals(value, StringComparison.OrdinalIgnoreCase))||
                (mode == "Barcode" && b.Barcode.Equals(value, StringComparison.OrdinalIgnoreCase)));

            if (sel != null)
            {
                dgvBilling.Rows.Add(dgvBilling.Rows.Count + 1, sel.BookID, sel.Title, sel.Author, 1, sel.SellingPrice, sel.SellingPrice);
                UpdateTotal();
            }
            else
            {
                MessageBox.Show("Book not found.");
            }
        }

        private void AddBookByBarcode(string barcode)
        {
            using (SQLiteConnection con = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                con.Open();
                string query = "SELECT BookID, Title, Author, SellingPrice FROM Books WHERE Barcode = @Barcode";
                using (SQLiteCommand cmd = new SQLiteCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@Barcode", barcode);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            dgvBilling.Rows.Add(
                                dgvBilling.Rows.Count + 1,
                                reader["BookID"].ToString(),
                                reader["Title"].ToString(),
                                reader["Author"].ToString(),
                                1,
                                reader.GetDecimal(reader.GetOrdinal("SellingPrice")),
                                reader.GetDecimal(reader.GetOrdinal("SellingPrice"))
                            );
                            UpdateTotal();
                        }
                        else
                        {
                            MessageBox.Show("No book found for this barcode.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cache and the combo before refilling, so calling it again after Add Book
        /// replaces the list instead of doubling it. Rows arrive sorted by title, which sets the
        /// combo order and decides which duplicate a Find returns first.
        /// </summary>
        private void LoadBooks()
        {
            booksList.Clear();
            cmbBookSearch.Items.Clear();

            AutoCompleteStringCollection titles = new AutoCompleteStringCollection();

            using (SQLiteConnection con = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                con.Open();
                string query = "SELECT BookID, Title, Author, SellingPrice, ISBN, Barcode FROM Books ORDER BY Title";
                using (SQLiteCommand cmd = new SQLiteCommand(query, con))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Book book = new Book
                            {
                                BookID = reader["BookID"].ToString(),
                                Title = reader["Title"].ToString(),
                                Author = reader["Author"].ToString(),
                                SellingPrice = Convert.ToDecimal(reader["SellingPrice"]),
                                ISBN = reader["ISBN"].ToString(),
                                Barcode = reader["Barcode"].ToString()
                            };
                            booksList.Add(book);
                            cmbBookSearch.Items.Add(book.Title);
                            titles.Add(book.Title);
                        }
                    }
                }
            }

            // Set the autocomplete source for the combo box
            cmbBookSearch.AutoCompleteCustomSource = titles;
        }

        /// <summary>
        /// Enter with trimmed, non-empty text searches by Book ID; the box is cleared whether or
        /// not a book was found.
        /// </summary>
        private void TxtBookIDSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                var v = txtBookIDSearch.Text.Trim();
                if (!string.IsNullOrEmpty(v))
                {
                    SearchAndAddBook("BookID", v);
                    txtBookIDSearch.Clear();
                }
            }
        }

        /// <summary>
        /// Same flow as the Book ID box, matching on ISBN.
        /// </summary>
        private void TxtISBNSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                var v = txtISBNSearch.Text.Trim();
                if (!string.IsNullOrEmpty(v))
                {
                    SearchAndAddBook("ISBN", v);
                    txtISBNSearch.Clear();
                }
            }
        }

        /// <summary>
        /// Same flow again, matching the scanned or typed text against the cached Barcode values.
        /// </summary>
        private void TxtBarcodeSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                var v = txtBarcodeSearch.Text.Trim();
                if (!string.IsNullOrEmpty(v))
                {
                    SearchAndAddBook("Barcode", v);
                    txtBarcodeSearch.Clear();
                }
            }
        }

        /// <summary>
        /// Lays out the receipt in a 227-unit-wide column, moving y down by a fixed step after each
        /// block. The centre rectangles are the full width.
        /// </summary>
        private void PrintDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Every block is drawn centred in a rectangle this wide, the same width as the paper
            // PrintBill picks.
            int width = 227; // 80mm printable width
            using var fontBold = new Font("Consolas", 10, FontStyle.Bold);
            using var font = new Font("Consolas", 9);
            int y = 10;

            // ✅ Get business info from DB
            var (name, address, phone, gst) = DatabaseHelper.GetBusinessInfo();

            // Blank or whitespace values fall back to fixed header text, so the receipt always has
            // a name line and an address line.
            string headerName = string.IsNullOrWhiteSpace(name) ? "RALDELIA BOOKS" : name;
            string headerAddress = string.IsNullOrWhiteSpace(address) ? "123 Street, City" : address;

            // ✅ Draw Business Name
            e.Graphics.DrawString(headerName, fontBold, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 20;

            // ✅ Draw Address (wraps if long)
            e.Graphics.DrawString(headerAddress, font, Brushes.Black,
                new RectangleF(0, y, width, 40),
                new StringFormat { Alignment = StringAlignment.Center });
            // The address rectangle is 40 high, so a long address can wrap to a second line before
            // y moves down 45.
            y += 45;

            // ✅ Divider
            e.Graphics.DrawString("--------------------------------", font, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 15;

            // ✅ Table Header
            string headerLine = "SNo  Item     Qty Rate Total";
            e.Graphics.DrawString(headerLine, font, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 20;

            // ✅ Table Rows
            int sNo = 1;
            // The receipt numbers rows with its own counter from 1 instead of reading the grid's
            // SNo column.
            foreach (DataGridViewRow row in dgvBilling.Rows)
            {
                string item = row.Cells["BookTitle"].Value?.ToString() ?? "";
                string qty = row.Cells["Qty"].Value?.ToString() ?? "";
                string rate = row.Cells["Price"].Value?.ToString() ?? "";
                string total = row.Cells["Total"].Value?.ToString() ?? "";

                // Trim long titles
                item = item.Length > 7 ? item.Substring(0, 7) : item.PadRight(7);

                // Titles are cut or padded to exactly 7 characters so the columns stay aligned in
                // monospaced Consolas. S.No 1, title Mathematics, qty 2, rate 150 and total 300.00
                // give "1   Mathema   2  150 300.00".
                string line = sNo.ToString().PadRight(4) + item + " " + qty.PadLeft(3) + " " + rate.PadLeft(4) + " " + total.PadLeft(6);
                e.Graphics.DrawString(line, font, Brushes.Black,
                    new RectangleF(0, y, width, 20),
                    new StringFormat { Alignment = StringAlignment.Center });

                y += 18;
                sNo++;
            }

            y += 10;

            // ✅ Divider
            e.Graphics.DrawString("--------------------------------", font, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 15;

            // ✅ Discount & Total Section
            decimal fixedDiscount, percentDiscount;
            // The discount boxes are parsed again here, so the receipt shows whatever they hold at
            // print time.
            decimal.TryParse(txtDiscount.Text, out fixedDiscount);
            decimal.TryParse(txtPercentDiscount.Text, out percentDiscount);

            e.Graphics.DrawString($"Discount     : ₹{fixedDiscount:0.00}", font, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 18;

            e.Graphics.DrawString($"% Discount   : {percentDiscount:0.##}%", font, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 18;

            // The final figure comes from the label, so it is the same clamped total UpdateTotal
            // computed.
            e.Graphics.DrawString("Final Total  : " + lblTotal.Text, fontBold, Brushes.Black,
                new RectangleF(0, y, width, 25),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 25;

            // ✅ Divider
            e.Graphics.DrawString("--------------------------------", font, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
            y += 15;

            // ✅ Thank You Message
            e.Graphics.DrawString("Thank you! Visit Again", font, Brushes.Black,
                new RectangleF(0, y, width, 20),
                new StringFormat { Alignment = StringAlignment.Center });
        }

        /// <summary>
        /// Writes one Sales row per grid line, all sharing one BillNo and timestamp. Cells are
        /// converted with Convert, so a non-numeric Qty, Price or Total cell throws partway through;
        /// one transaction wraps the loop, so no row of the bill stays written then.
        /// </summary>
        private void InsertSalesData(string paymentMode)
        {
            // Uses a connection separate from the Pay Now handler's, and the transaction covers
            // the bill-number read as well as every insert.
            using (var con = new SQLiteConnection($"Data Source={dbPath}"))
            {
                con.Open();
                using var transaction = con.BeginTransaction();
                string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // Generate BillNo
                string billNo = "HB00001";
                // Reads the BillNo of the highest ID. HB00041 becomes HB00042, while a missing,
                // non-HB or unparsable value restarts at HB00001. D5 pads to at least five digits,
                // so HB99999 is followed by HB100000.
                using (var cmdNo = new SQLiteCommand("SELECT BillNo FROM Sales ORDER BY ID DESC LIMIT 1", con))
                {
                    var result = cmdNo.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        string lastBillNo = result.ToString();
                        if (lastBillNo.StartsWith("HB") && int.TryParse(lastBillNo.Substring(2), out int num))
                        {
                            int next = num + 1;
                            billNo = "HB" + next.ToString("D5");
                        }
                    }
                }

                // ✅ Parse Discount
                decimal fixedDiscount;
                decimal.TryParse(txtDiscount.Text, out fixedDiscount);

                decimal percentDiscount;
                decimal.TryParse(txtPercentDiscount.Text, out percentDiscount);

                foreach (DataGridViewRow row in dgvBilling.Rows)
                {
                    if (row.IsNewRow) continue;

                    string bookID = row.Cells["BookID"].Value?.ToString();
                    string title = row.Cells["BookTitle"].Value?.ToString();
                    string author = row.Cells["Author"].Value?.ToString();
                    int qty = Convert.ToInt32(row.Cells["Qty"].Value);
                    decimal price = Convert.ToDecimal(row.Cells["Price"].Value);
                    decimal subtotal = Convert.ToDecimal(row.Cells["Total"].Value);

                    // The fixed discount is taken once, on the bill's first line, as UpdateTotal
                    // subtracts it once from the bill: two rows of ₹100 with ₹10 off store
                    // 90 + 100 = 190. FinalAmount is not clamped at zero here.
                    decimal percentAmount = subtotal * percentDiscount / 100;
                    // The percent applies to each line on its own: a ₹200 line at 10% with no
                    // fixed discount stores FinalAmount 180.
                    decimal discountedTotal = subtotal - fixedDiscount - percentAmount;

                    string query = @"
INSERT INTO Sales 
(BookID, Title, Author, Qty, Price, Total, DiscountFixed, DiscountPercent, FinalAmount, Date, BillNo, PaymentMode)
VALUES 
(@BookID, @Title, @Author, @Qty, @Price, @Total, @DiscountFixed, @DiscountPercent, @FinalAmount, @Date, @BillNo, @PaymentMode);";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, con))
                    {
                        cmd.Parameters.AddWithValue("@BookID", bookID);
                        cmd.Parameters.AddWithValue("@Title", title);
                        cmd.Parameters.AddWithValue("@Author", author);
                        cmd.Parameters.AddWithValue("@Qty", qty);
                        cmd.Parameters.AddWithValue("@Price", price);
                        cmd.Parameters.AddWithValue("@Total", subtotal);
                        cmd.Parameters.AddWithValue("@DiscountFixed", fixedDiscount);
                        cmd.Parameters.AddWithValue("@DiscountPercent", percentDiscount);
                        cmd.Parameters.AddWithValue("@FinalAmount", discountedTotal);
                        cmd.Parameters.AddWithValue("@Date", date);
                        cmd.Parameters.AddWithValue("@BillNo", billNo);
                        cmd.Parameters.AddWithValue("@PaymentMode", paymentMode);
                        cmd.ExecuteNonQuery();
                    }
                    fixedDiscount = 0;
                }
                // Nothing written in this method is kept unless this commit is reached after the
                // last row.
                transaction.Commit();
            }
        }

        /// <summary>
        /// In-memory copy of one Books row, filled by LoadBooks and read by the searches and the
        /// grid's autocomplete.
        /// </summary>
        private class Book
        {
            public string BookID { get; set; }
            public string Title { get; set; }
            public string Author { get; set; }
            public decimal SellingPrice { get; set; }
            public string ISBN { get; set; }
            public string Barcode { get; set; }
        }
    }
}
