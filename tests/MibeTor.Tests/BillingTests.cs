/*
 * Drives the billing window through its search boxes, buttons, shortcut keys and grid cells. It
 * checks the bill lines, the total label, the messages shown and the Sales and Ledger rows saved.
 * Every expected figure traces back to the book prices that the assertions show: B1 at 100, B2 at
 * 250 and B3 at 80. Bill numbers run HB00001, HB00002 and so on. The payment cases also show that
 * the discount boxes keep their values from one bill to the next.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MibeTor.Tests
{
    public class BillingTests
    {
        /// <summary>
        /// Renders each bill row as "id qty total". A line never recalculated shows its total as
        /// "100", while one whose quantity or price changed shows "200.00".
        /// </summary>
        static string[] Lines(BillingForm billing)
        {
            return Ui.Get<DataGridView>(billing, "dgvBilling").Rows.Cast<DataGridViewRow>()
                .Select(r => $"{r.Cells["BookID"].Value} {r.Cells["Qty"].Value} {r.Cells["Total"].Value}").ToArray();
        }

        /// <summary>
        /// Total label text, with the ₹ sign and two decimals.
        /// </summary>
        static string Total(BillingForm billing)
        {
            return Ui.Get<Label>(billing, "lblTotal").Text;
        }

        [Fact]
        public void Books_are_added_by_title_id_isbn_and_barcode_and_an_unknown_code_is_reported()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            Ui.Start(billing =>
            {
                var search = Ui.Get<ComboBox>(billing, "cmbBookSearch");
                search.SelectedItem = "Godan";
                Ui.Key(search, Keys.Return);
                // Lowercase "b1" still yields B1, so this ID lookup ignores case.
                Ui.AddById(billing, "b1");
                // The last code, "999", matches no book and produces the single "Book not found."
                // message checked after Start.
                foreach (var (field, code) in new[] { ("txtISBNSearch", "978-3"), ("txtBarcodeSearch", "111"), ("txtBarcodeSearch", "999") })
                    Ui.Enter(Ui.Get<TextBox>(billing, field), code);

                // Each way of adding makes its own line, so B1 appears twice rather than as one
                // line of quantity 2. The total is 250 + 100 + 80 + 100 = 530.
                Assert.Equal(new[] { "B2 1 250", "B1 1 100", "B3 1 80", "B1 1 100" }, Lines(billing));
                Assert.Equal("₹530.00", Total(billing));
            });

            Assert.Equal(new[] { "Book not found." }, Ui.Messages);
        }

        [Fact]
        public void Cart_adds_the_chosen_books_of_the_chosen_author()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            string[] authors = null;
            Ui.Start(billing =>
            {
                Ui.Answer(cart =>
                {
                    var author = Ui.Get<ComboBox>(cart, "cmbAuthors");
                    authors = author.Items.Cast<string>().ToArray();
                    author.SelectedItem = "Tagore";
                    var books = Ui.Get<DataGridView>(cart, "dgvBooks");
                    Assert.Equal(new[] { "Gitanjali", "Kabuliwala" }, books.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Title"].Value).ToArray());
                    // Row 1 is Kabuliwala, which is B3. Ticking it with quantity 3 gives 3 × 80 =
                    // 240.00 on the bill.
                    books.Rows[1].Cells["Select"].Value = true;
                    books.Rows[1].Cells["Quantity"].Value = "3";
                    Ui.Button(cart, "➕ Add to Bill").PerformClick();
                });
                Ui.Key(billing, Keys.Control | Keys.C);

                Assert.Equal(new[] { "B3 3 240.00" }, Lines(billing));
                // The bill line takes its author from the author chosen in the cart.
                Assert.Equal("Tagore", Ui.Get<DataGridView>(billing, "dgvBilling").Rows[0].Cells["Author"].Value);
                Assert.Equal("₹240.00", Total(billing));
            });

            // The cart lists both seeded authors and nothing else.
            Assert.Equal(new[] { "Premchand", "Tagore" }, authors);
        }

        [Fact]
        public void Bill_lines_change_by_buttons_keys_and_typed_cells_and_suggest_their_own_values()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            Ui.Start(billing =>
            {
                var grid = Ui.Get<DataGridView>(billing, "dgvBilling");
                Ui.AddById(billing, "B1");
                Ui.AddById(billing, "B2");
                Ui.AddById(billing, "B3");

                grid.CurrentCell = grid.Rows[0].Cells[1];
                // With B1 current, ➕ and Ctrl+1 each raise its quantity by one and Ctrl+2 lowers
                // it by one. That gives 1 + 1 + 1 − 1 = 2, and the line total is recalculated to
                // 200.00.
                Ui.Button(billing, "➕").PerformClick();
                Ui.Key(billing, Keys.Control | Keys.D1);
                Ui.Key(billing, Keys.Control | Keys.D2);
                Assert.Equal(new[] { "B1 2 200.00", "B2 1 250", "B3 1 80" }, Lines(billing));

                // Typing into the cells recalculates the line, 3 × 200 = 600.00, and the bill
                // becomes 200 + 600 + 80 = 880.
                grid.Rows[1].Cells["Qty"].Value = "3";
                grid.Rows[1].Cells["Price"].Value = "200";
                Assert.Equal(new[] { "B1 2 200.00", "B2 3 600.00", "B3 1 80" }, Lines(billing));
                Assert.Equal("₹880.00", Total(billing));

                // Each editable column suggests values from its own field only: the ID cell offers
                // IDs but not titles, the title cell offers titles but not ISBNs, and the author
                // cell offers authors but not titles.
                foreach (var (column, value, other) in new[] { ("BookID", "B2", "Godan"), ("BookTitle", "Godan", "978-2"), ("Author", "Premchand", "Godan") })
                {
                    grid.CurrentCell = grid.Rows[0].Cells[column];
                    // The suggestions sit on the editing TextBox, which exists only while a cell
                    // is in edit mode.
                    grid.BeginEdit(true);
                    var suggestions = ((TextBox)grid.EditingControl).AutoCompleteCustomSource.Cast<string>().ToList();
                    grid.EndEdit();
                    Assert.Contains(value, suggestions);
                    Assert.DoesNotContain(other, suggestions);
                }

                grid.CurrentCell = grid.Rows[2].Cells[1];
                // ❌ removes the current line (B3) and Ctrl+X removes the new current line (B1),
                // leaving only B2.
                Ui.Button(billing, "❌").PerformClick();
                grid.CurrentCell = grid.Rows[0].Cells[1];
                Ui.Key(billing, Keys.Control | Keys.X);
                Assert.Equal(new[] { "B2 3 600.00" }, Lines(billing));
                Assert.Equal("₹600.00", Total(billing));

                // Lowering a line that is at quantity 1 removes it: 3 → 2 → 1 → gone.
                Ui.Key(billing, Keys.Control | Keys.D2);
                Ui.Key(billing, Keys.Control | Keys.D2);
                Ui.Key(billing, Keys.Control | Keys.D2);
                Assert.Empty(Lines(billing));
            });
        }

        [Fact]
        public void Discounts_take_the_fixed_amount_and_the_percent_of_the_total_never_below_zero()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            Ui.Start(billing =>
            {
                // 600 − 20 − 10% of 600 (60) = 520. Taking the percent after the fixed amount
                // would give 522, so the percent is taken from the full line total.
                Ui.AddById(billing, "B1");
                Ui.AddById(billing, "B2");
                Ui.AddById(billing, "B2");
                Ui.Get<TextBox>(billing, "txtDiscount").Text = "20";
                Ui.Get<TextBox>(billing, "txtPercentDiscount").Text = "10";
                Assert.Equal("₹520.00", Total(billing));
                // 600 − 1000 − 60 would be negative, and the total stops at 0.00.
                Ui.Get<TextBox>(billing, "txtDiscount").Text = "1000";
                Assert.Equal("₹0.00", Total(billing));
            });
        }

        [Fact]
        public void Pay_saves_the_bill_as_cash_under_the_next_number_and_clears_it()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            Ui.Start(billing =>
            {
                // Paying an empty bill shows "No items to pay." and saves nothing, so the first
                // saved bill is still HB00001.
                Ui.Button(billing, "💵\nPay").PerformClick();
                Ui.AddById(billing, "B1");
                Ui.AddById(billing, "B2");
                // Ctrl+S saves just as Pay does: the lines are stored as Cash under the next bill
                // number and the grid empties.
                Ui.Key(billing, Keys.Control | Keys.S);
                Assert.Empty(Lines(billing));
                Ui.AddById(billing, "B3");
                Ui.Button(billing, "💵\nPay").PerformClick();
            });

            Assert.Equal("No items to pay.", Ui.Messages[0]);
            Assert.Equal("HB00001:B1,B2:Cash|HB00002:B3:Cash",
                Ui.Scalar("SELECT group_concat(Line, '|') FROM (SELECT BillNo || ':' || group_concat(BookID) || ':' || PaymentMode AS Line FROM Sales GROUP BY BillNo ORDER BY BillNo)"));
            // Neither Pay nor Ctrl+S writes ledger rows.
            Assert.Equal(0L, Ui.Scalar("SELECT COUNT(*) FROM Ledger"));
        }

        [Fact]
        public void Pay_now_records_each_amount_in_the_ledger_and_the_lines_add_up_to_the_total_shown()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            string shown = null;
            Ui.Start(billing =>
            {
                var pay = Ui.Button(billing, "✅ Pay Now");
                // The first click, with no amounts, is refused. The second, with cash but no
                // lines, is refused too.
                pay.PerformClick();
                Ui.Get<TextBox>(billing, "txtCash").Text = "50";
                pay.PerformClick();
                Ui.AddById(billing, "B1");
                Ui.AddById(billing, "B2");
                Ui.Get<TextBox>(billing, "txtDiscount").Text = "10";
                Ui.Get<TextBox>(billing, "txtPercentDiscount").Text = "10";
                // 350 − 10 − 35 = 305.
                shown = Total(billing);
                Ui.Get<TextBox>(billing, "txtCard").Text = "305";
                // The earlier cash of 50 is still entered, so 355 ≠ 305 is refused with the
                // mismatch message. Setting cash to 0 lets the card payment match.
                pay.PerformClick();
                Ui.Get<TextBox>(billing, "txtCash").Text = "0";
                pay.PerformClick();

                Ui.AddById(billing, "B3");
                // The discount boxes still hold 10 and 10%, so B3 costs 80 − 10 − 8 = 62, paid as
                // 30 cash plus 32 by QR.
                Ui.Get<TextBox>(billing, "txtCash").Text = "30";
                Ui.Get<TextBox>(billing, "txtQR").Text = "32";
                pay.PerformClick();
                Ui.AddById(billing, "B3");
                // A QR amount of 62 on its own matches only if the previous payment emptied the
                // cash box.
                Ui.Get<TextBox>(billing, "txtQR").Text = "62";
                pay.PerformClick();
                Assert.Empty(Lines(billing));
            });

            Assert.Equal(new[] { "Enter at least one payment amount.", "No items to pay.", "The payments add up to ₹355.00, not to the bill total ₹305.00." }, Ui.Messages.Take(3));
            Assert.Equal("₹305.00", shown);
            // The bill's line amounts add up exactly to the total shown, and the fixed discount
            // across its lines sums to 10, not 10 per line.
            Assert.Equal(305.0, Ui.Scalar("SELECT SUM(FinalAmount) FROM Sales WHERE BillNo = 'HB00001'"));
            Assert.Equal(10.0, Ui.Scalar("SELECT SUM(DiscountFixed) FROM Sales WHERE BillNo = 'HB00001'"));
            Assert.Equal("HB00001:Card,Card|HB00002:Split Pay|HB00003:QR",
                Ui.Scalar("SELECT group_concat(Line, '|') FROM (SELECT BillNo || ':' || group_concat(PaymentMode) AS Line FROM Sales GROUP BY BillNo ORDER BY BillNo)"));
            // Card and QR amounts are booked under Bank and cash under Cash, one ledger row per
            // amount, so the split payment gives two rows.
            Assert.Equal("Bank Card Payment 305.0|Cash Cash Payment 30.0|Bank QR Payment 32.0|Bank QR Payment 62.0",
                Ui.Scalar("SELECT group_concat(Type || ' ' || Particular || ' ' || Amount, '|') FROM (SELECT * FROM Ledger ORDER BY ID)"));
        }

        [Fact]
        public void Printers_remembers_the_chosen_printer_in_the_user_settings()
        {
            if (Ui.Parent(this)) return;
            Ui.Start(billing =>
            {
                // OK in the printer dialog keeps the printer it offers, reported here as PDF.
                Ui.Answer(dialog => Ui.Button(dialog, "OK").PerformClick());
                Ui.Menu(billing, "File", "Printers");
            });

            Assert.Equal(new[] { "Selected printer: PDF" }, Ui.Messages);
            // A new Settings instance reads the saved value, so the choice outlives the window.
            Assert.Equal("PDF", new Properties.Settings().SelectedPrinter);
        }
    }
}
