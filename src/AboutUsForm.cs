/*
 * Builds a fixed-size About dialog in code: a centered logo loaded from an image file beside the
 * executable when that file is present, a bold site label and a Close button. Every control is
 * placed from the client width computed at construction, and the logo image is disposed when the
 * form closes.
 */
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace MibeTor
{
    public class AboutUsForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        public AboutUsForm()
        {
            this.Text = "About Us - MIBETOR 1.0";
            this.WindowState = FormWindowState.Normal;                  // ✅ Not full screen
            this.StartPosition = FormStartPosition.CenterScreen;        // ✅ Always centered
            // Size is set before any control is placed because their x positions come from
            // ClientSize. The 300 px logo at (ClientSize.Width - 300) / 2 and the 100 px button at
            // (ClientSize.Width - 100) / 2 are centered, and the label is placed as if it were 150
            // px wide.
            this.Size = new Size(600, 400);                              // ✅ Smaller window
            this.BackColor = Color.White;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;         // ✅ Prevent resizing

            // ✅ Logo
            PictureBox logo = new PictureBox
            {
                Size = new Size(300, 120),
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point((this.ClientSize.Width - 300) / 2, 50),
                Anchor = AnchorStyles.Top
            };

            string logoPath = Path.Combine(Application.StartupPath, "MIBETOR LOGO1.png");
            // Without the file the PictureBox simply stays empty, instead of Image.FromFile
            // throwing.
            if (File.Exists(logoPath))
                logo.Image = Image.FromFile(logoPath);
            // Closing releases the picture and its file.
            this.FormClosed += (s, e) => logo.Image?.Dispose();

            // ✅ Website Label
            Label lblWebsite = new Label
            {
                Text = "www.posvendor.example",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                ForeColor = Color.Black,
                AutoSize = true,
                Location = new Point((this.ClientSize.Width - 150) / 2, 200)
            };

            // ✅ Close Button
            Button btnClose = new Button
            {
                Text = "Close",
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                Size = new Size(100, 35),
                BackColor = Color.LightGray,
                Location = new Point((this.ClientSize.Width - 100) / 2, 260)
            };
            btnClose.Click += (s, e) => this.Close();

            this.Controls.Add(logo);
            this.Controls.Add(lblWebsite);
            this.Controls.Add(btnClose);
        }

        /// <summary>
        /// Disposes the container only on an explicit Dispose, not from a finalizer, then lets the
        /// base form release its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "AboutUsForm";
        }

        #endregion
    }
}
