/*
 * Checks the daily sales report and the inventory report against sales made through the billing
 * window. This includes their print paths and the bill-details window opened from a daily line.
 * Sell makes two fixed bills whose amounts every assertion traces back to, and SellAndOpenDetails
 * builds on it for two cases. Printing is refused before a search. After a search the print
 * preview's page count is checked. One case also runs the program from a foreign working directory
 * to see where the database is kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MibeTor.Tests
{
    public class ReportTests
    {
        /// <summary>Sells B1 and B2 on one bill with ₹10 and 10% off (₹305), then 2 × B1 on another.</summary>
        static void Sell(BillingForm billing)
        {
            // Bill one is 100 + 250 = 350, less 10 and 10% of 350 (35), which gives 305.
            Ui.AddById(billing, "B1");
            Ui.AddById(billing, "B2");
            Ui.Get<TextBox>(billing, "txtDiscount").Text = "10";
            Ui.Get<TextBox>(billing, "txtPercentDiscount").Text = "10";
            Ui.Key(billing, Keys.Control | Keys.S);
            // Both discount boxes must be reset, since they keep their values from one bill to the
            // next.
            Ui.Get<TextBox>(billing, "txtDiscount").Text = "0";
            Ui.Get<TextBox>(billing, "txtPercentDiscount").Text = "0";
            Ui.AddById(billing, "B1");
            // Ctrl+1 raises B1 to 2, so bill two comes to 200.
            Ui.Key(billing, Keys.Control | Keys.D1);
            Ui.Key(billing, Keys.Control | Keys.S);
        }

        [Fact]
        public void Daily_report_lists_the_days_lines_and_prints_them_after_a_search()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            string[] lines = null;
            Ui.Start(billing =>
            {
                Sell(billing);
                Ui.Answer(report =>
                {
                    // Printing before any search is refused with a message.
                    Ui.Button(report, "🖨️ Print").PerformClick();
                    // Starting the range yesterday puts today's sales inside it.
                    Ui.Get<DateTimePicker>(report, "dtpFrom").Value = DateTime.Today.AddDays(-1);
                    Ui.Button(report, "🔍 Search").PerformClick();
                    lines = Ui.Get<DataGridView>(report, "dgv").Rows.Cast<DataGridViewRow>()
                        .Select(r => $"{r.Cells["BillNo"].Value} {r.Cells["Title"].Value} {r.Cells["FinalAmount"].Value} {r.Cells["PaymentMode"].Value}").ToArray();
                    Ui.Button(report, "🖨️ Print").PerformClick();
                    report.Close();
                }, printDialog => Ui.Button(printDialog, "OK").PerformClick(), Ui.Preview);
                Ui.Menu(billing, "Reports", "📅 Daily Sales Report");
            });

            // The first two messages come from the two saves in Sell, which leaves only the print
            // refusal.
            Assert.Equal(new[] { "Nothing to print. Try searching first." }, Ui.Messages.Skip(2));
            // Lines are per book. Gitanjali (B1) carries the whole fixed discount, 100 − 10 − 10 =
            // 80, while Godan gets only the percent, 250 − 25 = 225. Bill two is 2 × 100 = 200.
            Assert.Equal(new[] { "HB00001 Gitanjali ₹80.00 Cash", "HB00001 Godan ₹225.00 Cash", "HB00002 Gitanjali ₹200.00 Cash" }, lines.OrderBy(l => l));
        }

        /// <summary>Sells, then double-clicks the daily report's first line: the summary and line count of its details.</summary>
        static (string summary, int count) SellAndOpenDetails()
        {
            string summary = null;
            int count = 0;
            Ui.Start(billing =>
            {
                Sell(billing);
                Ui.Answer(report =>
                {
                    Ui.Button(report, "🔍 Search").PerformClick();
                    // DataGridView raises CellDoubleClick only through its protected
                    // OnCellDoubleClick, so reflection calls it for column 2 of the first row.
                    typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(Ui.Get<DataGridView>(report, "dgv"), new object[] { new DataGridViewCellEventArgs(2, 0) });
                    report.Close();
                }, details =>
                {
                    summary = Ui.Get<Label>(details, "lblBillInfo").Text;
                    count = Ui.Get<DataGridView>(details, "dgvDetails").Rows.Count;
                    details.Close();
                });
                Ui.Menu(billing, "Reports", "📅 Daily Sales Report");
            });
            return (summary, count);
        }

        [Fact]
        public void Double_clicking_a_report_line_shows_that_days_bill_details()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            var (summary, count) = SellAndOpenDetails();

            Assert.Equal(3, count);
            // The summary opens with today's date, the Cash mode and the first bill's fixed
            // discount of 10.
            Assert.StartsWith($"Date: {DateTime.Today:dd-MM-yyyy}\nPayment Mode: Cash   |   Discount: ₹10 / ", summary);
            // 505 = 305 + 200 covers both of the day's bills, just as the three detail lines match
            // the three lines sold.
            Assert.EndsWith("Final Amount: ₹505.00", summary);
        }

        [Fact]
        public void Reports_too_long_for_one_page_print_on_more_pages()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            // A recursive CTE adds 40 books. Then one Cash sale line is written for every book,
            // seeded ones included, all under HB00001, enough to spill past one page in both
            // reports.
            Ui.Scalar(@"WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 40)
                        INSERT INTO Books (BookID, Title, Author, SellingPrice, StockQty) SELECT 'N' || i, 'Novel ' || i, 'Tagore', 10, 1 FROM n;
                        INSERT INTO Sales (Title, Qty, Price, Total, DiscountFixed, DiscountPercent, FinalAmount, Date, BillNo, PaymentMode)
                        SELECT Title, 1, 10, 10, 0, 0, 10, datetime('now', 'localtime'), 'HB00001', 'Cash' FROM Books");
            var pages = new System.Collections.Generic.List<int>();
            void Print(Form report, string search, string print)
            {
                Ui.Button(report, search).PerformClick();
                Ui.Button(report, print).PerformClick();
                // Records the preview's page count after each print. Both reports need exactly two
                // pages.
                pages.Add(Ui.PreviewPages);
                report.Close();
            }
            Ui.Start(billing =>
            {
                Ui.Answer(report => Print(report, "🔍 Search", "🖨️ Print"), printDialog => Ui.Button(printDialog, "OK").PerformClick(), Ui.Preview);
                Ui.Menu(billing, "Reports", "📅 Daily Sales Report");
                // The inventory report's search button is labelled "🔍" alone.
                Ui.Answer(report => Print(report, "🔍", "🖨️ Print"), Ui.Preview);
                Ui.Menu(billing, "Reports", "Inventory Report");
            });

            Assert.Equal(new[] { 2, 2 }, pages);
        }

        [Fact]
        public void Started_from_another_folder_the_program_keeps_one_database_beside_itself()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            string folder = Environment.CurrentDirectory;
            // A new, uniquely named temp folder becomes the working directory for the whole run.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mibetor-elsewhere-" + Guid.NewGuid().ToString("N"))).FullName;
            var (_, count) = SellAndOpenDetails();
            // No database file appears in that folder, yet the details still show the three lines
            // sold, so the database in use is the one beside the program.
            bool elsewhere = File.Exists("mibetor.db");
            Directory.Delete(Environment.CurrentDirectory, true);
            Environment.CurrentDirectory = folder;

            // The only messages allowed are the two save confirmations.
            Assert.DoesNotContain(Ui.Messages, m => !m.StartsWith("✅ Bill saved"));
            Assert.Equal(3, count);
            Assert.False(elsewhere);
        }

        [Fact]
        public void Inventory_report_shows_stock_sold_and_remaining_and_prints_after_a_search()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            string[] all = null, one = null;
            Ui.Start(billing =>
            {
                Sell(billing);
                Ui.Answer(report =>
                {
                    var books = Ui.Get<ComboBox>(report, "cmbBooks");
                    var grid = Ui.Get<DataGridView>(report, "dgvReport");
                    string[] Rows() => grid.Rows.Cast<DataGridViewRow>()
                        .Select(r => $"{r.Cells["Title"].Value} {r.Cells["Stock"].Value} {r.Cells["SoldQty"].Value} {r.Cells["Remaining"].Value}").ToArray();
                    // Print before any search is refused. The later Print, after a search, opens a
                    // preview and adds no message, so the refusal stays the last message.
                    Ui.Button(report, "🖨️ Print").PerformClick();
                    Ui.Button(report, "🔍").PerformClick();
                    all = Rows();
                    Ui.Button(report, "🖨️ Print").PerformClick();
                    // Choosing one book narrows the next search to that book alone.
                    books.SelectedItem = "Godan";
                    Ui.Button(report, "🔍").PerformClick();
                    one = Rows();
                    report.Close();
                }, Ui.Preview);
                Ui.Menu(billing, "Reports", "Inventory Report");
            });

            Assert.Equal("No data to print. Please search first.", Ui.Messages.Last());
            // Remaining is stock less sold: Gitanjali 10 − 3 (1 on bill one, 2 on bill two) = 7,
            // Godan 5 − 1 = 4, and Kabuliwala is unsold.
            Assert.Equal(new[] { "Gitanjali 10 3 7", "Godan 5 1 4", "Kabuliwala 3 0 3" }, all.OrderBy(r => r));
            Assert.Equal(new[] { "Godan 5 1 4" }, one);
        }
    }
}
