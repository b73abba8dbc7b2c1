/*
 * Shows a fixed-size dialog for editing the business name, address, phone and GSTIN, and for
 * choosing a logo image. The four fields are filled from DatabaseHelper.GetBusinessInfo when the
 * form is built. Save writes them back through DatabaseHelper.SaveBusinessInfo and then closes the
 * dialog. The logo is kept as logo.png beside the program: the preview shows it when the form
 * opens, and an upload copies the chosen file over it at once, whether or not Save is pressed
 * later.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace MibeTor
{
    public class BusinessInfoForm : Form
    {
        /// <summary>
        /// InitializeComponent runs first, so the title and the 520 by 400 size set afterwards
        /// replace its 800 by 450 defaults.
        /// </summary>
        public BusinessInfoForm()
        {
            InitializeComponent();
            Text = "Business Information - MIBETOR";
            Width = 520;
            Height = 400;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            SetupLayout();
        }

        void SetupLayout()
        {
            TableLayoutPanel layout = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(20)
            };
            // The left column is a fixed 160 wide and holds the logo preview and upload button;
            // the right column takes all the remaining width for the fields.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            FlowLayoutPanel logoPanel = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.TopDown,
                Dock = DockStyle.Fill,
                AutoSize = true,
                WrapContents = false
            };

            PictureBox logoPreview = new PictureBox()
            {
                Width = 120,
                Height = 120,
                BorderStyle = BorderStyle.FixedSingle,
                SizeMode = PictureBoxSizeMode.Zoom
            };

            // The preview and the upload handler both use this one path, and DailyReportForm draws
            // its watermark from the same file, so an upload changes the logo on printed reports
            // too.
            string logoPath = Path.Combine(Application.StartupPath, "logo.png");
            if (File.Exists(logoPath))
            {
                // The loaded image is drawn into a new Bitmap and then disposed, which lets GDI+
                // release its lock on logo.png so that a later upload can overwrite the file.
                using (Image storedLogo = Image.FromFile(logoPath))
                    logoPreview.Image = new Bitmap(storedLogo);
            }

            Button btnUploadLogo = new Button()
            {
                Text = "🖼️ Upload Logo",
                Width = 120,
                Height = 35,
                Font = new Font("Segoe UI", 9F),
                BackColor = Color.LightSkyBlue
            };
            // The copy happens as soon as a file is picked, not on Save, so closing the dialog
            // without saving still keeps the new logo.
            btnUploadLogo.Click += (s, e) =>
            {
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Filter = "Image Files|*.png;*.jpg;*.jpeg";
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // Load image into memory before copying
                            byte[] imageBytes = File.ReadAllBytes(ofd.FileName);
                            // Image.FromStream needs its stream for the life of the image, so the
                            // Bitmap copy is taken inside this block before the stream is
                            // disposed; the preview then holds neither the stream nor the chosen
                            // file.
                            using (MemoryStream ms = new MemoryStream(imageBytes))
                            {
                                using Image tempImage = Image.FromStream(ms);
                                logoPreview.Image = new Bitmap(tempImage); // clone for display
                            }

                            // The preview has already changed by this point, so if the copy
                            // throws, the dialog shows the new image while logo.png still holds
                            // the old one.
                            File.Copy(ofd.FileName, logoPath, true); // overwrite logo.png
                        }
                        catch (IOException ioEx)
                        {
                            // A locked or in-use file during the read or the copy lands here; any
                            // other failure, such as a file that is not a valid image, goes to the
                            // general handler below.
                            MessageBox.Show("File in use or locked:\n" + ioEx.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Unknown error:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            };

            logoPanel.Controls.Add(logoPreview);
            logoPanel.Controls.Add(btnUploadLogo);

            // Info form
            TableLayoutPanel formLayout = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 5,
                AutoSize = true,
                Padding = new Padding(10)
            };
            formLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30));
            formLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70));

            // The order of these labels fixes the textbox indexes used below: 0 is the name, 1 the
            // address, 2 the phone and 3 the GSTIN. That order matches the tuple from
            // GetBusinessInfo and the arguments to SaveBusinessInfo.
            string[] labels = { "Business Name:", "Address:", "Phone:", "GSTIN:" };
            TextBox[] textboxes = new TextBox[labels.Length];

            for (int i = 0; i < labels.Length; i++)
            {
                Label lbl = new Label()
                {
                    Text = labels[i],
                    Anchor = AnchorStyles.Right,
                    AutoSize = true,
                    Font = new Font("Segoe UI", 10F, FontStyle.Bold)
                };
                TextBox txt = new TextBox()
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    Width = 250,
                    Font = new Font("Segoe UI", 10F)
                };

                // Each pair goes in row i, so the four fields fill rows 0 to 3 and leave row 4 of
                // the five for the Save button.
                formLayout.Controls.Add(lbl, 0, i);
                formLayout.Controls.Add(txt, 1, i);
                textboxes[i] = txt;
            }

            var (nameVal, addressVal, phoneVal, gstinVal) = DatabaseHelper.GetBusinessInfo();
            textboxes[0].Text = nameVal;
            textboxes[1].Text = addressVal;
            textboxes[2].Text = phoneVal;
            textboxes[3].Text = gstinVal;

            Button btnSave = new Button()
            {
                Text = "💾 Save",
                Width = 100,
                Height = 35,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                BackColor = Color.LightGreen,
                Anchor = AnchorStyles.Left
            };

            btnSave.Click += (s, e) =>
            {
                // Disabling the button first stops a second click from starting another save while
                // this one is running.
                btnSave.Enabled = false;

                try
                {
                    DatabaseHelper.SaveBusinessInfo(
                        textboxes[0].Text,
                        textboxes[1].Text,
                        textboxes[2].Text,
                        textboxes[3].Text);
                    MessageBox.Show("Business info saved successfully!", "✅ Saved",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Close is reached only after a successful save, so a failed save leaves the
                    // dialog open with the typed values still in place.
                    this.Close();
                }
                catch (Exception ex)
                {
                    btnSave.Enabled = true; // re-enable if error
                    MessageBox.Show("Error saving business info:\n" + ex.Message, "❌ Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            // Place button below fields
            formLayout.Controls.Add(new Label(), 0, 4); // empty space
            formLayout.Controls.Add(btnSave, 1, 4);

            layout.Controls.Add(logoPanel, 0, 0);
            layout.Controls.Add(formLayout, 1, 0);

            this.Controls.Add(layout);
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent before the base form releases its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "BusinessInfoForm";
        }

        private System.ComponentModel.IContainer components = null;
    }
}
