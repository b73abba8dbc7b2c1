using System;
using System.Windows.Forms;

namespace MibeTor
{
    static class Program
    {
        /// <summary>
        /// Creates the tables that no screen creates before reading them, then opens the billing
        /// window, which initialises the licence and the other tables itself.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            DatabaseHelper.EnsureBusinessInfoTable();
            DatabaseHelper.CreateLanguageTable();
            DatabaseHelper.CreateAuthorsTable();

            Application.Run(new BillingForm());
        }
    }
}
