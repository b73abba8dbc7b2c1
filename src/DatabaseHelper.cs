/*
 * Keeps the program's SQLite file beside the executable and gives the rest of the program static
 * calls that create tables, seed default rows, and read or write business details, logo, currency,
 * language, authors and books. Each method opens its own connection on dbPath and closes it before
 * returning, so the file is the only state they share. The table-creating calls must run before
 * the calls that read or update those tables. The setters only UPDATE rows that the seeding calls
 * inserted, so with no row they change nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;

namespace MibeTor
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// Resolved once from the application base directory, and every connection string in this
        /// class is built from it. SQLite creates the file on the first Open if it is missing.
        /// </summary>
        private static string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mibetor.db");
        /// <summary>
        /// The UPDATE has no WHERE clause, so it overwrites the details in every BusinessInfo row.
        /// On an empty table it changes nothing and raises no error. The values go in as
        /// parameters, so quotes in them are stored as typed.
        /// </summary>
        public static void SaveBusinessInfo(string name, string address, string phone, string gst)
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();

                string query = "UPDATE BusinessInfo SET BusinessName = @Name, Address = @Address, Phone = @Phone, GSTIN = @GST";

                using (var cmd = new SQLiteCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@Address", address);
                    cmd.Parameters.AddWithValue("@Phone", phone);
                    cmd.Parameters.AddWithValue("@GST", gst);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Only builds the path. It does not check that logo.png exists.
        /// </summary>
        public static string GetLogoPath()
        {
            return System.IO.Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "logo.png");
        }

        /// <summary>
        /// Returns the first Logo blob of the Business table as an image. With no row,
        /// ExecuteScalar gives null, and a NULL column gives DBNull; both fall through to the null
        /// return. Any failure, such as a missing table, a value that is not a byte array, or bytes
        /// that are not an image, shows a message box and also returns null.
        /// </summary>
        public static Image GetBusinessLogo()
        {
            try
            {
                using (var conn =
                    new SQLiteConnection($"Data Source={dbPath}"))
                {
                    conn.Open();

                    string sql = "SELECT Logo FROM Business LIMIT 1";

                    using (var cmd = new SQLiteCommand(sql, conn))
                    {
                        object result = cmd.ExecuteScalar();

                        if (result != null && result != DBNull.Value)
                        {
                            byte[] bytes = (byte[])result;

                            using (MemoryStream ms =
                                new MemoryStream(bytes))
                            {
                                // The copy keeps no hold on the stream, which is closed here.
                                using (Image image = Image.FromStream(ms))
                                    return new Bitmap(image);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Logo fetch failed: " + ex.Message);
            }

            return null;
        }
        /// <summary>
        /// Same result as GetBusinessLogo, including the message box on failure.
        /// </summary>
        public static Image GetLogo()
        {
            return GetBusinessLogo();
        }
        /// <summary>
        /// Each step either uses IF NOT EXISTS or checks first, so the method can run on every
        /// start against a new or existing file without altering stored rows.
        /// </summary>
        public static void Initialize()
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();

                // ✅ Create Books table

                string createBooks = @"CREATE TABLE IF NOT EXISTS Books (
                    BookID TEXT PRIMARY KEY,
                    Title TEXT,
                    Author TEXT,
                    SellingPrice REAL,
                    ISBN TEXT,
                    Barcode TEXT
                );";

                using (var command = new SQLiteCommand(createBooks, conn)) command.ExecuteNonQuery();




                // ✅ Add StockQty column if not exists

                string checkColumn = "PRAGMA table_info(Books);";
                bool exists = false;

                using (var cmd = new SQLiteCommand(checkColumn, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader["name"].ToString().Equals("StockQty",
                            StringComparison.OrdinalIgnoreCase))
                        {
                            exists = true;
                            break;
                        }
                    }
                }

                if (!exists)
                {
                    // DEFAULT 0 makes existing books read a stock of 0 rather than NULL.
                    string addColumn = "ALTER TABLE Books ADD COLUMN StockQty INTEGER DEFAULT 0;";
                    using (var command = new SQLiteCommand(addColumn, conn)) command.ExecuteNonQuery();
                }


                // ✅ Create Sales table

                string createSales = @"CREATE TABLE IF NOT EXISTS Sales (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    BookID TEXT,
    Title TEXT,
    Author TEXT,
    Qty INTEGER,
    Price REAL,
    Total REAL,
    DiscountFixed REAL,
    DiscountPercent REAL,
    FinalAmount REAL,
    Date TEXT,
    BillNo TEXT,
    PaymentMode TEXT
);";

                using (var command = new SQLiteCommand(createSales, conn)) command.ExecuteNonQuery();


                // ✅ Create Ledger table

                string createLedger = @"CREATE TABLE IF NOT EXISTS Ledger (
                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                    Type TEXT,
                    Particular TEXT,
                    Amount REAL,
                    Date TEXT
                );";

                using (var command = new SQLiteCommand(createLedger, conn)) command.ExecuteNonQuery();


                // ✅ Create Currency table (empty: GetCurrency then falls back to ₹)

                using (var command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS Currency (Symbol TEXT);", conn)) command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Creates BusinessInfo and inserts one default row only when the count is 0, so
        /// SaveBusinessInfo and GetBusinessInfo have a row to work on. A second call finds one row
        /// and inserts nothing.
        /// </summary>
        public static void EnsureBusinessInfoTable()
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();

                // Create Table if not exists
                string createQuery = @"
                CREATE TABLE IF NOT EXISTS BusinessInfo (
                    BusinessName TEXT,
                    Address TEXT,
                    Phone TEXT,
                    GSTIN TEXT
                );";

                using (var cmd = new System.Data.SQLite.SQLiteCommand(createQuery, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Insert Default if empty
                string checkQuery = "SELECT COUNT(*) FROM BusinessInfo";

                using (var cmd = new System.Data.SQLite.SQLiteCommand(checkQuery, conn))
                {
                    // SQLite returns COUNT(*) as a 64-bit integer, so the cast must be to long; a
                    // cast to int would throw.
                    long count = (long)cmd.ExecuteScalar();

                    if (count == 0)
                    {
                        string insertQuery = @"
                        INSERT INTO BusinessInfo (BusinessName, Address, Phone, GSTIN)
                        VALUES ('RALDELIA BOOKS', '123 Market Street\nCity, Country', '9999999999', 'GST12345');";

                        using (var insertCmd = new System.Data.SQLite.SQLiteCommand(insertQuery, conn))
                        {
                            insertCmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        // Get Business Info
        public static (string Name, string Address, string Phone, string GST) GetBusinessInfo()
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();

                // LIMIT 1 without ORDER BY takes whichever row SQLite reads first. With the single
                // seeded row, that is the only row.
                string query = "SELECT * FROM BusinessInfo LIMIT 1";

                using (var cmd = new System.Data.SQLite.SQLiteCommand(query, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL column reads as DBNull, whose text is empty, so no field is null.
                        // An empty table gives four empty strings below.
                        string name = reader["BusinessName"].ToString();
                        string address = reader["Address"].ToString();
                        string phone = reader["Phone"].ToString();
                        string gst = reader["GSTIN"].ToString();

                        return (name, address, phone, gst);
                    }
                }
            }

            return ("", "", "", "");
        }
        /// <summary>
        /// Returns ₹ only when Currency has no rows. A row with a NULL Symbol yields DBNull, whose
        /// text is an empty string, so the fallback does not apply.
        /// </summary>
        public static string GetCurrency()
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection($"Data Source={dbPath}"))
            {
                conn.Open();

                string sql = "SELECT Symbol FROM Currency LIMIT 1";

                using (var cmd = new System.Data.SQLite.SQLiteCommand(sql, conn))
                {
                    object result = cmd.ExecuteScalar();

                    return result?.ToString() ?? "₹";
                }
            }
        }
        /// <summary>
        /// Seeds row Id 1 with English when the table is empty. SetLanguage and GetLanguage touch
        /// only Id 1, so this must run before a language can be saved.
        /// </summary>
        public static void CreateLanguageTable()
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();

                string createTable = "CREATE TABLE IF NOT EXISTS Language (Id INTEGER PRIMARY KEY, Lang TEXT)";
                using (var cmd = new System.Data.SQLite.SQLiteCommand(createTable, conn))
                    cmd.ExecuteNonQuery();

                // Insert default if empty
                string checkRow = "SELECT COUNT(*) FROM Language";
                using (var cmd = new System.Data.SQLite.SQLiteCommand(checkRow, conn))
                {
                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                    if (count == 0)
                    {
                        using (var insertCmd = new System.Data.SQLite.SQLiteCommand(
                            "INSERT INTO Language (Id, Lang) VALUES (1, 'English')",
                            conn))
                            insertCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public static void SetLanguage(string lang)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();

                // If row 1 is missing, the update affects no row and returns without error.
                string updateQuery = "UPDATE Language SET Lang = @Lang WHERE Id = 1";
                using (var cmd = new System.Data.SQLite.SQLiteCommand(updateQuery, conn))
                {
                    cmd.Parameters.AddWithValue("@Lang", lang);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static string GetLanguage()
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();

                string query = "SELECT Lang FROM Language WHERE Id = 1";
                using (var cmd = new SQLiteCommand(query, conn))
                {
                    object result = cmd.ExecuteScalar();
                    // No row with Id 1 gives null and so English. A NULL Lang gives DBNull and so
                    // an empty string.
                    return result?.ToString() ?? "English";
                }
            }
        }
        /// <summary>
        /// Creates an empty Authors table if none exists. Its names are separate from the Author
        /// text on each book, which GetBooksByAuthor matches.
        /// </summary>
        public static void CreateAuthorsTable()
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                string query = @"CREATE TABLE IF NOT EXISTS Authors (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT)";

                using (var cmd = new SQLiteCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Fetch all authors
        public static List<string> GetAuthors()
        {
            List<string> authors = new List<string>();

            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                // SQLite's default binary collation sorts uppercase names before lowercase ones.
                // An empty table returns an empty list.
                string query = "SELECT Name FROM Authors ORDER BY Name";

                using (var cmd = new SQLiteCommand(query, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        authors.Add(reader["Name"].ToString());
                    }
                }
            }

            return authors;
        }

        // Fetch books for a specific author
        public static List<OrderWindow.OrderBook> GetBooksByAuthor(string author)
        {
            var books = new List<OrderWindow.OrderBook>();

            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                // Matches the Author text exactly and case-sensitively. Each book comes back as an
                // order line with Quantity 1. SellingPrice must not be NULL, since
                // Convert.ToDecimal throws on DBNull.
                string query = "SELECT BookID, Title, SellingPrice FROM Books WHERE Author = @Author";

                using (var cmd = new SQLiteCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@Author", author);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            books.Add(new OrderWindow.OrderBook
                            {
                                BookID = reader["BookID"].ToString(),
                                Title = reader["Title"].ToString(),
                                Price = Convert.ToDecimal(reader["SellingPrice"]),
                                Quantity = 1
                            });
                        }
                    }
                }
            }

            return books;
        }
    }
}
