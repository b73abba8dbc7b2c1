/*
 * Builds a column of labelled inputs, action buttons and a grid in code, then prepares the Books
 * table and fills the author drop-down and the book grid from the same database file. SetupForm
 * has to run first, since LoadAuthors and LoadBooks write into the combo box and grid it creates.
 * Saving checks the fields, inserts one new row keyed by BookID and reloads the grid; a clash on
 * that key is reported as a duplicate ID, and the stored book is not overwritten. Deleting removes
 * the selected row by its BookID after a Yes answer. The title box and author list use a font
 * picked from the language setting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Data.SQLite;

namespace MibeTor
{
    /// <summary>
    /// Book master: enters and lists books in the Books table of mibetor.db, with the author chosen
    /// from the Authors table.
    /// </summary>
    public class AddBookForm : Form
    {
        TextBox txtBookID, txtISBN, txtBarcode, txtTitle, txtSellingPrice, txtStock;
        ComboBox cmbAuthor;
        Button btnSave, btnDelete, btnClose;
        DataGridView dgvBooks;

        /// <summary>
        /// Same file path as AddAuthorForm, so the author names stored there are the ones listed
        /// here.
        /// </summary>
        string dbPath = Path.Combine(Application.StartupPath, "mibetor.db");

        public AddBookForm()
        {
            this.Text = "BOOK MASTER";
            this.WindowState = FormWindowState.Maximized;
            this.BackColor = Color.White;

            SetupForm();
            // On a new table the CREATE already includes StockQty, so the later check finds the
            // column and adds nothing.
            CreateBooksTable();
            LoadAuthors();
            // An older Books table gets its StockQty column before LoadBooks reads it.
            EnsureStockColumnExists();
            LoadBooks();
        }

        void SetupForm()
        {
            // The language is read once while the form is built, so a changed setting shows only
            // in forms opened afterwards.
            Font selectedFont = GetFontByLanguage();

            Label lblTitle = new Label()
            {
                Text = "BOOK MASTER",
                Font = new Font("Segoe UI", 28, FontStyle.Bold),
                Location = new Point(50, 20),
                AutoSize = true
            };
            this.Controls.Add(lblTitle);

            // Each field row sits 60 px below the previous one: the seven rows start at 100, 160,
            // ... 460, leaving top at 100 + 7 × 60 = 520 for the buttons.
            int left = 50;
            int inputLeft = 330;
            int top = 100;
            int spacing = 60;

            AddLabel("Book ID:", left, top);
            txtBookID = AddTextBox(inputLeft, top);
            top += spacing;

            AddLabel("ISBN:", left, top);
            txtISBN = AddTextBox(inputLeft, top);
            top += spacing;

            AddLabel("Barcode:", left, top);
            txtBarcode = AddTextBox(inputLeft, top);
            top += spacing;

            AddLabel("Book Title:", left, top);
            txtTitle = AddTextBox(inputLeft, top, selectedFont);
            top += spacing;

            AddLabel("Author / Publication:", left, top);
            cmbAuthor = new ComboBox()
            {
                Font = selectedFont,
                Location = new Point(inputLeft, top),
                Width = 300,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            this.Controls.Add(cmbAuthor);
            top += spacing;

            AddLabel("Selling Price:", left, top);
            txtSellingPrice = AddTextBox(inputLeft, top);
            top += spacing;

            AddLabel("Stock Quantity:", left, top);
            txtStock = AddTextBox(inputLeft, top);
            top += spacing;

            btnSave = new Button()
            {
                Text = "SAVE",
                Font = new Font("Segoe UI", 14, FontStyle.Bold),
                Size = new Size(150, 50),
                BackColor = Color.LightGreen,
                Location = new Point(left, top)
            };
            btnSave.Click += BtnSave_Click;
            this.Controls.Add(btnSave);

            btnDelete = new Button()
            {
                Text = "DELETE",
                Font = new Font("Segoe UI", 14, FontStyle.Bold),
                Size = new Size(150, 50),
                BackColor = Color.IndianRed,
                Location = new Point(left + 170, top)
            };
            btnDelete.Click += BtnDelete_Click;
            this.Controls.Add(btnDelete);

            btnClose = new Button()
            {
                Text = "CLOSE",
                Font = new Font("Segoe UI", 14, FontStyle.Bold),
                Size = new Size(150, 50),
                BackColor = Color.LightGray,
                Location = new Point(left + 340, top)
            };
            btnClose.Click += (s, e) => this.Close();
            this.Controls.Add(btnClose);

            dgvBooks = new DataGridView()
            {
                Location = new Point(50, top + 80),
                Height = this.ClientSize.Height - (top + 130),
                Width = this.ClientSize.Width - 100,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = new Font("Segoe UI", 12),
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            dgvBooks.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 13, FontStyle.Bold);
            dgvBooks.ColumnHeadersDefaultCellStyle.BackColor = Color.LightSteelBlue;
            dgvBooks.ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
            dgvBooks.ColumnHeadersHeight = 50;
            // Visual styles would draw the headers in the system theme and ignore the back and
            // fore colors set above, so they are turned off.
            dgvBooks.EnableHeadersVisualStyles = false;
            dgvBooks.RowTemplate.Height = 40;
            this.Controls.Add(dgvBooks);
        }

        /// <summary>
        /// Labels have a fixed 250 × 40 size with AutoSize off, so a long caption stays within x 50
        /// to 300, clear of the inputs at x 330.
        /// </summary>
        void AddLabel(string text, int x, int y)
        {
            Label lbl = new Label()
            {
                Text = text,
                Font = new Font("Segoe UI", 13),
                Location = new Point(x, y),
                Size = new Size(250, 40),
                AutoSize = false
            };
            this.Controls.Add(lbl);
        }

        /// <summary>
        /// Without a font argument each box gets its own 14 pt Segoe UI font; only the title box
        /// passes the language font.
        /// </summary>
        TextBox AddTextBox(int x, int y, Font customFont = null)
        {
            TextBox txt = new TextBox()
            {
                Font = customFont ?? new Font("Segoe UI", 14),
                Location = new Point(x, y),
                Width = 300
            };
            this.Controls.Add(txt);
            return txt;
        }

        Font GetFontByLanguage()
        {
            string lang = DatabaseHelper.GetLanguage();
            // Only the exact strings Tamil and Khmer pick another typeface; any other value,
            // including null, falls back to Segoe UI, all at 14 pt.
            if (lang == "Tamil") return new Font("Nirmala UI", 14);
            else if (lang == "Khmer") return new Font("Khmer OS", 14);
            else return new Font("Segoe UI", 14);
        }

        void CreateBooksTable()
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                // BookID is the only key: saving a second book with an ID already present,
                // including a second blank ID, fails with a constraint error that BtnSave_Click
                // reports.
                string query = @"CREATE TABLE IF NOT EXISTS Books (BookID TEXT PRIMARY KEY, ISBN TEXT, Barcode TEXT,
                          Title TEXT, Author TEXT, SellingPrice REAL, StockQty INTEGER DEFAULT 0)";
                using (var cmd = new SQLiteCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        void LoadAuthors()
        {
            // Clearing first lets the method be called again without listing any name twice.
            cmbAuthor.Items.Clear();
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                string query = "SELECT Name FROM Authors ORDER BY Name";
                using (var cmd = new SQLiteCommand(query, conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cmbAuthor.Items.Add(reader["Name"].ToString());
                        }
                    }
                }
            }
            // Preselecting the first name gives Save an author by default; with an empty Authors
            // table nothing is selected, cmbAuthor.Text stays empty and Save refuses.
            if (cmbAuthor.Items.Count > 0) cmbAuthor.SelectedIndex = 0;
        }

        void EnsureStockColumnExists()
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                // table_info returns one row per column of Books, with the column's name in the
                // name field.
                string checkQuery = "PRAGMA table_info(Books)";
                using (var cmd = new SQLiteCommand(checkQuery, conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        bool found = false;
                        while (reader.Read())
                        {
                            // SQLite column names ignore case, so this match ignores case too.
                            if (reader["name"].ToString().Equals("StockQty", StringComparison.OrdinalIgnoreCase))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // DEFAULT 0 gives every book already in the table a stock of 0.
                            string addColumn = "ALTER TABLE Books ADD COLUMN StockQty INTEGER DEFAULT 0";
                            using (var addCmd = new SQLiteCommand(addColumn, conn))
                            {
                                addCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        void LoadBooks()
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                // Columns are named in a fixed order, which becomes the grid's column order.
                string query = "SELECT BookID, ISBN, Barcode, Title, Author, SellingPrice, StockQty FROM Books ORDER BY Title";
                using (var adapter = new SQLiteDataAdapter(query, conn))
                {
                    System.Data.DataTable dt = new System.Data.DataTable();
                    adapter.Fill(dt);
                    // Binding creates grid columns named after the selected fields, which
                    // BtnDelete_Click looks up as BookID and Title.
                    dgvBooks.DataSource = dt;
                }
            }
        }

        void BtnSave_Click(object sender, EventArgs e)
        {
            string bookId = txtBookID.Text.Trim();
            string isbn = txtISBN.Text.Trim();
            string barcode = txtBarcode.Text.Trim();
            string title = txtTitle.Text.Trim();
            string author = cmbAuthor.Text.Trim();
            string priceText = txtSellingPrice.Text.Trim();
            string stockText = txtStock.Text.Trim();

            // Only title and author are required; Book ID, ISBN and barcode may be left blank.
            if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(author))
            {
                MessageBox.Show("Book Title and Author are required.");
                return;
            }

            // Both numbers must parse in the current culture: a price such as 12a or an empty
            // stock box stops the save, while negative values pass. If the price fails, the stock
            // box is not parsed at all.
            if (!decimal.TryParse(priceText, out decimal price) || !int.TryParse(stockText, out int stock))
            {
                MessageBox.Show("Invalid price or stock value.");
                return;
            }

            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                string query = @"INSERT INTO Books (BookID, ISBN, Barcode, Title, Author, SellingPrice, StockQty)
                          VALUES (@BookID, @ISBN, @Barcode, @Title, @Author, @Sell, @StockQty)";

                using (var cmd = new SQLiteCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@BookID", bookId);
                    cmd.Parameters.AddWithValue("@ISBN", isbn);
                    cmd.Parameters.AddWithValue("@Barcode", barcode);
                    cmd.Parameters.AddWithValue("@Title", title);
                    cmd.Parameters.AddWithValue("@Author", author);
                    cmd.Parameters.AddWithValue("@Sell", price);
                    cmd.Parameters.AddWithValue("@StockQty", stock);

                    // ClearForm and LoadBooks run only after a successful insert, so a failed save
                    // leaves the typed values in place to correct.
                    try
                    {
                        cmd.ExecuteNonQuery();
                        MessageBox.Show("Book saved successfully.");
                        ClearForm();
                        LoadBooks();
                    }
                    catch (SQLiteException ex)
                    {
                        // The table's only constraint is the BookID primary key, so a constraint
                        // failure here means that ID is already taken.
                        if (ex.ResultCode == SQLiteErrorCode.Constraint)
                        {
                            MessageBox.Show("A book with this Book ID already exists. Please use a different ID.", "Duplicate Entry");
                        }
                        else
                        {
                            MessageBox.Show("Error saving book: " + ex.Message, "Error");
                        }
                    }
                }
            }
        }

        void BtnDelete_Click(object sender, EventArgs e)
        {
            if (dgvBooks.SelectedRows.Count > 0)
            {
                string bookId = dgvBooks.SelectedRows[0].Cells["BookID"].Value.ToString();
                string title = dgvBooks.SelectedRows[0].Cells["Title"].Value.ToString();
                var confirm = MessageBox.Show($"Are you sure you want to delete '{title}'?", "Confirm", MessageBoxButtons.YesNo);
                if (confirm == DialogResult.Yes)
                {
                    using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        conn.Open();
                        // Rows are removed by BookID, so exactly the selected book goes even when
                        // titles repeat.
                        using (var cmd = new SQLiteCommand("DELETE FROM Books WHERE BookID = @BookID", conn))
                        {
                            cmd.Parameters.AddWithValue("@BookID", bookId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    LoadBooks();
                }
            }
        }

        /// <summary>
        /// The author selection is kept, so several books by one author can be entered in a row;
        /// focus returns to the title box.
        /// </summary>
        void ClearForm()
        {
            txtBookID.Clear();
            txtISBN.Clear();
            txtBarcode.Clear();
            txtTitle.Clear();
            txtSellingPrice.Clear();
            txtStock.Clear();
            txtTitle.Focus();
        }
    }
}
