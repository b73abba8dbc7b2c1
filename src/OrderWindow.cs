/*
 * Lets the user pick an author, loads that author's books into a grid with a tick box and an
 * editable quantity, and on Add returns the ticked rows as OrderBook objects. The constructor
 * builds the controls before it fills the author list. Choosing an author reloads the grid. Each
 * grid row carries its OrderBook in its Tag, so the Add handler reads those same objects back from
 * the rows instead of building new ones. The caller reads SelectedBooks after the window closes
 * with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MibeTor
{
    /// <summary>
    /// The cart: lists the authors, shows the chosen author's books with a quantity each, and
    /// hands the ticked books back to the billing window in SelectedBooks.
    /// </summary>
    public class OrderWindow : Form
    {
        ComboBox cmbAuthors;
        DataGridView dgvBooks;
        Button btnAdd, btnClose;

        /// <summary>
        /// Only the Add handler fills this, and it clears it first, so it holds the books of the
        /// last Add click. It stays empty when the window is left with CLOSE.
        /// </summary>
        public List<OrderBook> SelectedBooks { get; } = new List<OrderBook>();

        public OrderWindow()
        {
            this.Text = "ORDER WINDOW";
            this.Size = new Size(800, 600);
            this.BackColor = Color.White;

            SetupForm();
            // This must run after SetupForm, which creates cmbAuthors. Adding items selects none,
            // so no books load until the user picks an author.
            cmbAuthors.Items.AddRange(DatabaseHelper.GetAuthors().ToArray());
        }

        void SetupForm()
        {
            Label lblAuthor = new Label()
            {
                Text = "Author / Publication:",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Location = new Point(20, 20),
                AutoSize = true
            };

            // DropDownList allows no typed text, so the selection is one of the names loaded from
            // GetAuthors.
            cmbAuthors = new ComboBox()
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 12),
                Location = new Point(220, 16),
                Width = 300
            };
            cmbAuthors.SelectedIndexChanged += (s, e) => LoadBooks();

            dgvBooks = new DataGridView()
            {
                Location = new Point(20, 70),
                Size = new Size(740, 400),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = new Font("Segoe UI", 11),
                RowTemplate = { Height = 35 }
            };
            // LoadBooks fills a row by position, so its values must follow this column order:
            // tick, ID, title, price, quantity.
            dgvBooks.Columns.Add(new DataGridViewCheckBoxColumn() { Name = "Select", HeaderText = "Select" });
            dgvBooks.Columns.Add("BookID", "Book ID");
            dgvBooks.Columns.Add("Title", "Book Title");
            dgvBooks.Columns.Add("Price", "Price");
            dgvBooks.Columns.Add("Quantity", "Qty");
            // Only the tick and the quantity are for the user to change.
            dgvBooks.Columns["BookID"].ReadOnly = dgvBooks.Columns["Title"].ReadOnly = dgvBooks.Columns["Price"].ReadOnly = true;

            btnAdd = new Button()
            {
                Text = "➕ Add to Bill",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Size = new Size(160, 45),
                BackColor = Color.LightGreen,
                Location = new Point(20, 490),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            btnAdd.Click += BtnAdd_Click;

            btnClose = new Button()
            {
                Text = "CLOSE",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Size = new Size(120, 45),
                BackColor = Color.LightGray,
                Location = new Point(200, 490),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            btnClose.Click += (s, e) => this.Close();

            this.Controls.AddRange(new Control[] { lblAuthor, cmbAuthors, dgvBooks, btnAdd, btnClose });
        }

        void LoadBooks()
        {
            // Clearing first keeps the previous author's rows out of the grid.
            dgvBooks.Rows.Clear();
            foreach (var book in DatabaseHelper.GetBooksByAuthor(cmbAuthors.SelectedItem.ToString()))
            {
                int index = dgvBooks.Rows.Add(false, book.BookID, book.Title, book.Price, book.Quantity);
                // The row keeps the OrderBook itself. BtnAdd_Click reads it back from Tag and
                // changes that same object.
                dgvBooks.Rows[index].Tag = book;
            }
        }

        /// <summary>
        /// A ticked book whose quantity is not a whole number above 0 is left out.
        /// </summary>
        void BtnAdd_Click(object sender, EventArgs e)
        {
            // Commits a cell that is still being edited, such as a box just ticked or a quantity
            // just typed, so the values read below are current.
            dgvBooks.EndEdit();
            // Starting empty means a second click does not add the same book twice.
            SelectedBooks.Clear();
            foreach (DataGridViewRow row in dgvBooks.Rows)
            {
                // An empty tick cell reads as false. An empty quantity becomes an empty string,
                // which fails to parse. For example "3" gives 3 and the row is kept, while "0",
                // "-2", "1.5" or "" drop it.
                if (Convert.ToBoolean(row.Cells["Select"].Value) &&
                    int.TryParse(Convert.ToString(row.Cells["Quantity"].Value), out int qty) && qty > 0)
                {
                    // The row's own OrderBook is changed in place: Author comes from the combo
                    // text and Quantity is replaced by the typed amount.
                    var book = (OrderBook)row.Tag;
                    book.Author = cmbAuthors.Text;
                    book.Quantity = qty;
                    SelectedBooks.Add(book);
                }
            }

            // OK is returned even when no row qualified, and SelectedBooks is then empty.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Carries one book between this window and the caller. Quantity first holds whatever
        /// GetBooksByAuthor supplied and becomes the ordered amount on Add.
        /// </summary>
        public class OrderBook
        {
            public string BookID { get; set; }
            public string Title { get; set; }
            public string Author { get; set; }
            public decimal Price { get; set; }
            public int Quantity { get; set; }
        }
    }
}
