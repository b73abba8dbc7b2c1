/*
 * Shows every Sales row dated on one day, given as dd-MM-yyyy, in a grid of title, quantity, price
 * and total, with a header label summing that day's discounts and final amounts. The layout is
 * built first because LoadBillDetails fills the label and grid it creates. Both queries run on one
 * connection and turn the date into yyyy-MM-dd, the form SQLite's DATE() returns, so the
 * comparison matches.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;

namespace MibeTor
{
    public class BillDetailsForm : Form
    {
        private DataGridView dgvDetails;
        private Label lblBillInfo;
        /// <summary>
        /// Must be in dd-MM-yyyy; DateTime.ParseExact throws FormatException on anything else,
        /// which ends the form's construction.
        /// </summary>
        private string billDate;

        public BillDetailsForm(string billDate)
        {
            this.billDate = billDate;
            this.Text = "Bill Details - " + billDate;
            this.WindowState = FormWindowState.Maximized;
            this.BackColor = Color.White;

            SetupLayout();
            LoadBillDetails();
        }

        private void SetupLayout()
        {
            TableLayoutPanel layout = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 2
            };
            // A fixed 80 px top row holds the multi-line summary; the grid takes all the remaining
            // height.
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 80));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            lblBillInfo = new Label()
            {
                Font = new Font("Segoe UI", 14, FontStyle.Bold),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "Bill Details"
            };

            dgvDetails = new DataGridView()
            {
                Font = new Font("Segoe UI", 11),
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                RowTemplate = { Height = 40 },
                ColumnHeadersHeight = 50,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                EnableHeadersVisualStyles = false
            };
            dgvDetails.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            dgvDetails.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            layout.Controls.Add(lblBillInfo, 0, 0);
            layout.Controls.Add(dgvDetails, 0, 1);

            this.Controls.Add(layout);
        }

        private void LoadBillDetails()
        {
            // The grid is unbound, so columns are defined here and rows added by hand; clearing
            // first keeps a repeat call from stacking columns.
            dgvDetails.Columns.Clear();
            dgvDetails.Rows.Clear();
            dgvDetails.Columns.Add("Title", "Book Title");
            dgvDetails.Columns.Add("Qty", "Qty");
            dgvDetails.Columns.Add("Price", "Price");
            dgvDetails.Columns.Add("Total", "Total");

            // The database beside the program, as the other forms use, whatever the current folder.
            using (var conn = new SQLiteConnection($"Data Source={Path.Combine(Application.StartupPath, "mibetor.db")}"))
            {
                conn.Open();
                string query = @"SELECT Title, Qty, Price, Total 
                                 FROM Sales 
                                 WHERE DATE(Date) = @date";

                using (var cmd = new SQLiteCommand(query, conn))
                {
                    // DATE(Date) drops any time part of the stored value, so every sale made
                    // during that day matches.
                    cmd.Parameters.AddWithValue("@date", DateTime.ParseExact(billDate, "dd-MM-yyyy", null).ToString("yyyy-MM-dd"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Price and total are shown with two decimals after a rupee sign, e.g.
                            // 45.5 as ₹45.50.
                            dgvDetails.Rows.Add(
                                reader["Title"].ToString(),
                                reader["Qty"].ToString(),
                                "₹" + Convert.ToDecimal(reader["Price"]).ToString("0.00"),
                                "₹" + Convert.ToDecimal(reader["Total"]).ToString("0.00")
                            );
                        }
                    }
                }

                // Discounts are summed across the day's rows, so two sales at 5% show as 10%.
                // PaymentMode is not aggregated, and SQLite takes it from one of the matched rows.
                string summaryQuery = @"SELECT SUM(DiscountFixed) as TotalDiscount, 
                                            SUM(DiscountPercent) as TotalPercent, 
                                            PaymentMode, 
                                            SUM(FinalAmount) as TotalFinal 
                                     FROM Sales 
                                     WHERE DATE(Date) = @date";

                using (var summaryCmd = new SQLiteCommand(summaryQuery, conn))
                {
                    summaryCmd.Parameters.AddWithValue("@date", DateTime.ParseExact(billDate, "dd-MM-yyyy", null).ToString("yyyy-MM-dd"));
                    using (var reader = summaryCmd.ExecuteReader())
                    {
                        // An aggregate always returns one row; on a day with no sales the sums are
                        // DBNull, and TotalFinal then shows as 0.
                        if (reader.Read())
                        {
                            // Discount values are printed as stored, without formatting; only the
                            // final amount is rounded to two decimals.
                            lblBillInfo.Text =
                                $"Date: {billDate}" + "\n" +
                                $"Payment Mode: {reader["PaymentMode"]}   |   " +
                                $"Discount: ₹{reader["TotalDiscount"]} / {reader["TotalPercent"]}%" + "\n" +
                                $"Final Amount: ₹{Convert.ToDecimal(reader["TotalFinal"] is DBNull ? 0 : reader["TotalFinal"]).ToString("0.00")}";
                        }
                    }
                }
            }
        }
    }
}
