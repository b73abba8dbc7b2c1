/*
 * An empty 800 by 450 window titled Form1, with no controls; its components container is made in
 * InitializeComponent and disposed with the form.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MibeTor
{
    public class Form1 : Form
    {
        private IContainer components = null;

        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Text = "Form1";
        }
    }
}
