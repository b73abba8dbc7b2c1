/*
 * Checks what starting the program produces and what the File and Info menus do on an unactivated
 * copy. That covers the window title, the tables and default rows present after start, exiting,
 * refusing a wrong activation key and blocking bill printing. The activation cases also confirm
 * that no activation.key file is written.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MibeTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_opens_the_billing_window_on_a_database_with_every_table()
        {
            if (Ui.Parent(this)) return;
            string title = null;
            Ui.Start(billing => title = billing.Text);

            Assert.Equal("MIBETOR 1.0 - Billing Window", title);
            // Each table must exist exactly once, and Books must also have its StockQty column.
            foreach (string table in new[] { "Books", "Sales", "Ledger", "BusinessInfo", "Language", "Authors", "Currency" })
                Assert.Equal(1L, Ui.Scalar($"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '{table}'"));
            Assert.Equal(1L, Ui.Scalar("SELECT COUNT(*) FROM pragma_table_info('Books') WHERE name = 'StockQty'"));
            // Start leaves default rows behind: the seeded business name and English as the
            // language.
            Assert.Equal("RALDELIA BOOKS", Ui.Scalar("SELECT BusinessName FROM BusinessInfo"));
            Assert.Equal("English", Ui.Scalar("SELECT Lang FROM Language"));
        }

        [Fact]
        public void File_exit_closes_the_program()
        {
            if (Ui.Parent(this)) return;
            Ui.Start(billing =>
            {
                Ui.Menu(billing, "File", "Exit");
                // Exit disposes of the billing window, not just hides it.
                Assert.True(billing.IsDisposed);
            });
        }

        [Fact]
        public void Activate_refuses_a_wrong_key_and_stays_unactivated()
        {
            if (Ui.Parent(this)) return;
            string message = null;
            Ui.Start(billing =>
            {
                Ui.Answer(dialog =>
                {
                    Ui.Get<TextBox>(dialog, "txtKey").Text = "NOT-A-KEY";
                    Ui.Button(dialog, "Activate").PerformClick();
                    message = Ui.Get<Label>(dialog, "lblMessage").Text;
                    dialog.Close();
                });
                Ui.Menu(billing, "Info", "Activate");
            });

            Assert.Equal("Invalid key. Please check and try again.", message);
            // A wrong key leaves the licence inactive and writes no key file.
            Assert.False(LicenseManager.IsActivated);
            Assert.False(File.Exists("activation.key"));
        }

        [Fact]
        public void Print_bill_on_an_unactivated_copy_says_so_and_opens_activation()
        {
            if (Ui.Parent(this)) return;
            Form shown = null;
            Ui.Seed();
            Ui.Start(billing =>
            {
                Ui.AddById(billing, "B1");
                Ui.Answer(dialog => { shown = dialog; dialog.Close(); });
                // On an unactivated copy, Ctrl+P shows one message and then the activation dialog
                // instead of printing.
                Ui.Key(billing, Keys.Control | Keys.P);
            });

            Assert.Contains("activate the product to enable printing", Ui.Messages.Single());
            Assert.IsType<ActivationForm>(shown);
            Assert.False(File.Exists("activation.key"));
        }

        [Fact]
        public void About_us_opens_the_about_box()
        {
            if (Ui.Parent(this)) return;
            Form shown = null;
            Ui.Start(billing =>
            {
                Ui.Answer(dialog => { shown = dialog; Ui.Button(dialog, "Close").PerformClick(); });
                Ui.Menu(billing, "Info", "About Us");
            });

            // The Close button dismisses the about box, whose title carries the product name.
            Assert.Equal("About Us - MIBETOR 1.0", shown.Text);
        }
    }
}
