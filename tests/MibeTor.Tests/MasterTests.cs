/*
 * Exercises the master-data screens on the File menu: business details with logo upload, the
 * author list and the book list. Each case sets out its steps for the dialog before the menu click
 * that opens it and works only through the form's own boxes and buttons. It then checks the
 * messages shown, what the form shows when reopened, and the database or files left behind. The
 * book case also shows that a book saved in the master can be added to a bill in the same session.
 */
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MibeTor.Tests
{
    public class MasterTests
    {
        [Fact]
        public void Business_info_saves_the_edited_details_and_uploads_the_logo()
        {
            if (Ui.Parent(this)) return;
            // A 20 × 20 bitmap written to the temp folder is the logo to upload, and its bytes are
            // compared with the saved copy at the end.
            string picture = Path.Combine(Path.GetTempPath(), "mibetor-test-logo.png");
            using (var bitmap = new Bitmap(20, 20)) bitmap.Save(picture);
            string[] shown = null;
            Ui.Start(billing =>
            {
                Ui.Answer(form =>
                {
                    var boxes = Ui.All<TextBox>(form);
                    // The first box starts with the seeded business name. The four boxes are
                    // filled in the same order as the tuple checked at the end.
                    Assert.Equal("RALDELIA BOOKS", boxes[0].Text);
                    boxes[0].Text = "Town Books";
                    boxes[1].Text = "1 Main Road";
                    boxes[2].Text = "12345";
                    boxes[3].Text = "GSTX";
                    Ui.Button(form, "💾 Save").PerformClick();
                });
                Ui.Menu(billing, "File", "Business Info");

                // Reopening the form must show the saved values, so they are read back rather than
                // kept in the closed form.
                Ui.Answer(form =>
                {
                    shown = Ui.All<TextBox>(form).Select(box => box.Text).ToArray();
                    Ui.Button(form, "🖼️ Upload Logo").PerformClick();
                    form.Close();
                }, fileDialog =>
                {
                    // The file dialog's own controls are reached by name to type the path and
                    // press Open.
                    var dialog = Ui.Get<FileDialog>(fileDialog, "owner");
                    Ui.Get<ComboBox>(dialog, "fileNameComboBox").Text = picture;
                    Ui.Get<Button>(dialog, "openSaveButton").PerformClick();
                });
                Ui.Menu(billing, "File", "Business Info");
            });

            Assert.Equal(new[] { "Business info saved successfully!" }, Ui.Messages);
            Assert.Equal(new[] { "Town Books", "1 Main Road", "12345", "GSTX" }, shown);
            // GetBusinessInfo returns the four fields in the order the form's boxes appear.
            Assert.Equal(("Town Books", "1 Main Road", "12345", "GSTX"), DatabaseHelper.GetBusinessInfo());
            // The upload copies the picture byte for byte to logo.png in the working directory.
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes("logo.png"));
        }

        [Fact]
        public void Author_master_refuses_a_blank_name_adds_lists_and_deletes()
        {
            if (Ui.Parent(this)) return;
            string[] listed = null, left = null;
            Form master = null;
            bool disposed = false;
            Ui.Start(billing =>
            {
                Ui.Answer(form =>
                {
                    master = form;
                    var name = Ui.Get<TextBox>(form, "txtAuthorName");
                    var grid = Ui.Get<DataGridView>(form, "dgvAuthors");
                    // A name made only of spaces counts as blank and is refused with a message.
                    name.Text = "  ";
                    Ui.Button(form, "➕").PerformClick();
                    name.Text = "Tagore";
                    Ui.Button(form, "➕").PerformClick();
                    name.Text = "Premchand";
                    Ui.Button(form, "➕").PerformClick();
                    // The grid lists Premchand before Tagore although Tagore was added first.
                    listed = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value.ToString()).ToArray();

                    grid.ClearSelection();
                    // Delete works on the selected row and asks for confirmation, naming that
                    // author.
                    grid.Rows[1].Selected = true;
                    Ui.Button(form, "🗑️").PerformClick();
                    left = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value.ToString()).ToArray();
                    form.Close();
                });
                Ui.Menu(billing, "File", "Add Author");
                // Closed, the master is disposed at once, not left to the finalizer thread.
                disposed = master.IsDisposed;
            });

            Assert.Equal("Please enter an author/publication name.", Ui.Messages[0]);
            Assert.Equal(new[] { "Premchand", "Tagore" }, listed);
            Assert.Equal("Are you sure you want to delete 'Tagore'?", Ui.Messages[1]);
            Assert.Equal(new[] { "Premchand" }, left);
            Assert.True(disposed);
        }

        [Fact]
        public void Book_master_saves_refuses_bad_entries_lists_deletes_and_billing_finds_new_books()
        {
            if (Ui.Parent(this)) return;
            Ui.Seed();
            DataTable listed = null;
            int billed = 0;
            Ui.Start(billing =>
            {
                Ui.Answer(form =>
                {
                    Ui.Get<ComboBox>(form, "cmbAuthor").SelectedItem = "Premchand";
                    // Each Save call sets all four boxes, so no value carries over from the
                    // attempt before. The author stays Premchand throughout.
                    void Save(string id, string title, string price, string stock)
                    {
                        Ui.Get<TextBox>(form, "txtBookID").Text = id;
                        Ui.Get<TextBox>(form, "txtTitle").Text = title;
                        Ui.Get<TextBox>(form, "txtSellingPrice").Text = price;
                        Ui.Get<TextBox>(form, "txtStock").Text = stock;
                        Ui.Button(form, "SAVE").PerformClick();
                    }
                    // The attempts, in order, are: an empty title, a non-numeric price, a
                    // fractional stock, a valid save and a reused ID. They give the first five
                    // messages checked below.
                    Save("B9", "", "10", "1");
                    Save("B9", "Nirmala", "ten", "1");
                    Save("B9", "Nirmala", "10", "1.5");
                    Save("B9", "Nirmala", "120", "7");
                    Save("B9", "Again", "120", "7");

                    var grid = Ui.Get<DataGridView>(form, "dgvBooks");
                    // Copied before the delete, so it holds the rows as they were right after
                    // saving.
                    listed = ((DataTable)grid.DataSource).Copy();
                    grid.ClearSelection();
                    // B3 is Kabuliwala, the title named in the delete confirmation.
                    grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["BookID"].Value.ToString() == "B3").Selected = true;
                    Ui.Button(form, "DELETE").PerformClick();
                    Ui.Button(form, "CLOSE").PerformClick();
                });
                Ui.Menu(billing, "File", "Add Book");

                Ui.AddById(billing, "B9");
                billed = Ui.Get<DataGridView>(billing, "dgvBilling").Rows.Count;
            });

            Assert.Equal(new[]
            {
                "Book Title and Author are required.",
                "Invalid price or stock value.",
                "Invalid price or stock value.",
                "Book saved successfully.",
                "A book with this Book ID already exists. Please use a different ID.",
                "Are you sure you want to delete 'Kabuliwala'?"
            }, Ui.Messages);
            var nirmala = listed.Rows.Cast<DataRow>().Single(r => (string)r["BookID"] == "B9");
            // Price comes back as a double and stock as a long, hence 120.0 and 7L in the tuple.
            Assert.Equal(("Nirmala", "Premchand", 120.0, 7L), ((string)nirmala["Title"], (string)nirmala["Author"], (double)nirmala["SellingPrice"], (long)nirmala["StockQty"]));
            Assert.Equal(0L, Ui.Scalar("SELECT COUNT(*) FROM Books WHERE BookID = 'B3'"));
            // B9, added in the master, is found by the billing window's ID lookup without
            // restarting.
            Assert.Equal(1, billed);
        }
    }
}
