/*
 * The constructor ensures the database file and Authors table exist, then builds the controls and
 * fills the grid sorted by name; AddBookForm reads the same table for its author drop-down. Add
 * and delete each open a short-lived connection, change one row and reload the whole grid, so the
 * grid shows the table as it stands after every change. Name has no uniqueness rule, so the same
 * name can be stored more than once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;

namespace MibeTor
{
    /// <summary>
    /// Master list of authors and publications stored in the Authors table of mibetor.db beside the
    /// executable.
    /// </summary>
    public class AddAuthorForm : Form
    {
        TextBox txtAuthorName;
        DataGridView dgvAuthors;
        Button btnAdd, btnDelete, btnClose;

        string dbPath = Path.Combine(Application.StartupPath, "mibetor.db");

        public AddAuthorForm()
        {
            this.Text = "AUTHOR / PUBLICATION MASTER";
            this.WindowState = FormWindowState.Maximized;
            this.BackColor = Color.White;

            // InitializeDatabase runs before SetupForm because SetupForm ends by calling
            // LoadAuthors, which queries the Authors table.
            InitializeDatabase();
            SetupForm();
        }

        void SetupForm()
        {
            Label lblTitle = new Label()
            {
                Text = "AUTHOR / PUBLICATION MASTER",
                Font = new Font("Segoe UI", 24, FontStyle.Bold),
                Location = new Point(50, 30),
                AutoSize = true
            };
            this.Controls.Add(lblTitle);

            Label lblAuthor = new Label()
            {
                Text = "Author / Publication Name:",
                Font = new Font("Segoe UI", 16),
                Location = new Point(50, 100),
                AutoSize = true
            };
            this.Controls.Add(lblAuthor);

            txtAuthorName = new TextBox()
            {
                Font = new Font("Segoe UI", 16),
                Location = new Point(350, 100),
                Width = 300
            };
            this.Controls.Add(txtAuthorName);

            btnAdd = new Button()
            {
                Text = "➕",
                Font = new Font("Segoe UI", 20),
                Location = new Point(670, 95),
                Size = new Size(60, 50),
                BackColor = Color.LightGreen
            };
            btnAdd.Click += BtnAdd_Click;
            this.Controls.Add(btnAdd);

            btnDelete = new Button()
            {
                Text = "🗑️",
                Font = new Font("Segoe UI", 20),
                Location = new Point(740, 95),
                Size = new Size(60, 50),
                BackColor = Color.IndianRed
            };
            btnDelete.Click += BtnDelete_Click;
            this.Controls.Add(btnDelete);

            // Width and height are taken from ClientSize once, at construction; the four-way
            // Anchor then stretches the grid as the maximized window changes size.
            dgvAuthors = new DataGridView()
            {
                Location = new Point(50, 180),
                Width = this.ClientSize.Width - 100,
                Height = this.ClientSize.Height - 280,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                Font = new Font("Segoe UI", 14),
                RowTemplate = { Height = 40 },
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            this.Controls.Add(dgvAuthors);

            btnClose = new Button()
            {
                Text = "CLOSE",
                Font = new Font("Segoe UI", 16, FontStyle.Bold),
                Width = 150, Height = 50,
                Location = new Point(50, this.ClientSize.Height - 80),
                BackColor = Color.LightGray,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            btnClose.Click += (s, e) => this.Close();
            this.Controls.Add(btnClose);

            LoadAuthors();
        }

        void InitializeDatabase()
        {
            // On first run an empty database file is created; later runs find it and go straight
            // to the table check.
            if (!File.Exists(dbPath))
            {
                SQLiteConnection.CreateFile(dbPath);
            }

            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                // IF NOT EXISTS lets this run at every opening without error once the table
                // exists; with AUTOINCREMENT, the ids of deleted rows are not handed out again.
                string sql = "CREATE TABLE IF NOT EXISTS Authors (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT)";
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        void LoadAuthors()
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                System.Data.DataTable dt = new System.Data.DataTable();

                // Only Name is selected, so the bound grid shows a single column and the row ids
                // stay out of view.
                using (var cmd = new SQLiteCommand("SELECT Name FROM Authors ORDER BY Name", conn))
                using (var adapter = new SQLiteDataAdapter(cmd))
                {
                    adapter.Fill(dt);
                }

                // Binding the DataTable makes the grid create a column named Name, which
                // BtnDelete_Click reads by that name.
                dgvAuthors.DataSource = dt;
            }
        }

        void BtnAdd_Click(object sender, EventArgs e)
        {
            string name = txtAuthorName.Text.Trim();
            // An empty or whitespace-only entry shows a prompt and writes nothing.
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("Please enter an author/publication name.");
                return;
            }

            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("INSERT INTO Authors (Name) VALUES (@Name)", conn))
                {
                    // The name goes in as a parameter, so quotes or other SQL characters in it are
                    // stored exactly as typed.
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.ExecuteNonQuery();
                }
            }

            // Clearing and then reloading puts the new name into its sorted place in the grid,
            // with the box ready for the next entry.
            txtAuthorName.Clear();
            LoadAuthors();
        }

        void BtnDelete_Click(object sender, EventArgs e)
        {
            // With no row selected the click does nothing.
            if (dgvAuthors.SelectedRows.Count > 0)
            {
                string name = dgvAuthors.SelectedRows[0].Cells["Name"].Value.ToString();
                // Answering No leaves both the table and the grid untouched.
                var confirm = MessageBox.Show($"Are you sure you want to delete '{name}'?", "Confirm", MessageBoxButtons.YesNo);
                if (confirm == DialogResult.Yes)
                {
                    using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
                    {
                        conn.Open();
                        // The grid holds names only, so one row of that name goes: the selected
                        // one, or its twin of the same name.
                        using (var cmd = new SQLiteCommand("DELETE FROM Authors WHERE Id = (SELECT MIN(Id) FROM Authors WHERE Name = @Name)", conn))
                        {
                            cmd.Parameters.AddWithValue("@Name", name);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // The grid is reloaded from the table rather than dropping the selected row,
                    // so the display matches whichever row the delete removed.
                    LoadAuthors();
                }
            }
        }
    }
}
