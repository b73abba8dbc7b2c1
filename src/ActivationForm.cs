/*
 * Modal activation dialog that looks up the trimmed text in a fixed table of keys, each mapped to
 * a validity span. A match becomes an expiry time and a duration label, which are written through
 * LicenseManager.CreateLicenseFile. The form then closes with DialogResult.OK for the caller of
 * ShowDialog. A miss only shows a red message and leaves the dialog open for another try.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MibeTor
{
    public class ActivationForm : Form
    {
        private TextBox txtKey;
        private Label lblMessage;
        private System.ComponentModel.IContainer components = null;

        public ActivationForm()
        {
            this.Text = "🔐 Activate MIBETOR 1.0";
            this.Size = new Size(500, 300);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            Label label = new Label()
            {
                Text = "Enter your Activation Key:",
                Font = new Font("Segoe UI", 12, FontStyle.Regular),
                AutoSize = true,
                Location = new Point(30, 40)
            };
            this.Controls.Add(label);

            txtKey = new TextBox()
            {
                Location = new Point(30, 80),
                Width = 400,
                Font = new Font("Segoe UI", 12)
            };
            this.Controls.Add(txtKey);

            Button btnActivate = new Button()
            {
                Text = "Activate",
                Location = new Point(30, 130),
                Size = new Size(120, 40),
                BackColor = Color.LightSkyBlue
            };
            btnActivate.Click += BtnActivate_Click;
            this.Controls.Add(btnActivate);

            lblMessage = new Label()
            {
                ForeColor = Color.Red,
                AutoSize = true,
                Location = new Point(30, 190),
                Font = new Font("Segoe UI", 10)
            };
            this.Controls.Add(lblMessage);
        }

        private void BtnActivate_Click(object sender, EventArgs e)
        {
            // Trimming lets a pasted key with stray spaces or a trailing newline still match; the
            // lookup itself is exact and case-sensitive, since the dictionary uses the default
            // string comparer.
            string key = txtKey.Text.Trim();

            var validKeys = new Dictionary<string, TimeSpan>
            {
                { "<MONTHLY_ACTIVATION_KEY>", TimeSpan.FromDays(30) },
                { "<YEARLY_ACTIVATION_KEY>", TimeSpan.FromDays(365) },
                { "<SIX_YEAR_ACTIVATION_KEY>", TimeSpan.FromDays(365 * 6) },
                { "<LIFETIME_ACTIVATION_KEY>", TimeSpan.MaxValue }
            };

            if (validKeys.TryGetValue(key, out TimeSpan validity))
            {
                // Adding TimeSpan.MaxValue to the current time would overflow DateTime and throw,
                // so the lifetime key maps straight to DateTime.MaxValue; the monthly key, for
                // example, gives now plus 30 days.
                DateTime expiry = validity == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.Now.Add(validity);
                string durationType = "";
                // Each key in the table has a case here, so durationType is never left empty once
                // the lookup has matched.
                switch (key)
                {
                    case "<MONTHLY_ACTIVATION_KEY>":  durationType = "Monthly"; break;
                    case "<YEARLY_ACTIVATION_KEY>":  durationType = "Yearly";  break;
                    case "<SIX_YEAR_ACTIVATION_KEY>":  durationType = "SixYears";  break;
                    case "<LIFETIME_ACTIVATION_KEY>":   durationType = "Lifetime";  break;
                }
                
                // The license file is written first: if this call throws, the lines that set
                // DialogResult.OK and close the form are not reached.
                LicenseManager.CreateLicenseFile(key, durationType, expiry);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                lblMessage.Text = "Invalid key. Please check and try again.";
            }
        }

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
            this.Text = "ActivationForm";
        }

        #endregion
    }
}
