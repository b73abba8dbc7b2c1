using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MibeTor.Tests
{
    /// <summary>
    /// Runs each test in a mono process of its own, started from the test folder: Mono takes
    /// Application.StartupPath from the started program, so there it is the same folder as the
    /// current folder and the assembly's, as when the shop starts the program from its folder.
    /// Each process starts with no mibetor.db, no logo.png, new user settings and no licence.
    /// Modal dialogs are answered from a timer: a message box is recorded in Messages and closed
    /// with its first button (OK, Yes); any other dialog goes to the next handler given to Answer.
    /// </summary>
    public static class Ui
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        static bool inChild;
        static readonly Queue<Action<Form>> handlers = new Queue<Action<Form>>();
        static readonly HashSet<Form> seen = new HashSet<Form>();
        static Exception failure;
        public static readonly List<string> Messages = new List<string>();

        /// <summary>In the test runner: runs the calling test in a new process and returns true.</summary>
        public static bool Parent(object test, [CallerMemberName] string name = null)
        {
            if (inChild) return false;
            string home = Path.Combine(Path.GetTempPath(), "mibetor-test-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("mono", $"--debug \"{Path.Combine(Folder, "MibeTor.Tests.exe")}\" {test.GetType().FullName} {name}")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, "data");
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, "config");
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                bool exited = process.WaitForExit(120000);
                if (!exited) process.Kill();
                if (Directory.Exists(home)) Directory.Delete(home, true);
                Assert.True(exited && process.ExitCode == 0, output.Result + error.Result);
            }
            return true;
        }

        [STAThread]
        static void Main(string[] args)
        {
            inChild = true;
            Environment.CurrentDirectory = Folder;
            foreach (string file in new[] { "mibetor.db", "logo.png" })
                File.Delete(Path.Combine(Folder, file));
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) => AnswerDialogs();
            timer.Start();
            int code = 0;
            try
            {
                Type type = typeof(Ui).Assembly.GetType(args[0]);
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
                if (failure != null) throw failure;
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                Console.WriteLine(ex);
                code = 1;
            }
            // Ends at once: forms that the program opened and never disposed would otherwise be
            // finalized after the display is gone.
            Console.Out.Flush();
            _exit(code);
        }

        [DllImport("libc")]
        static extern void _exit(int code);

        /// <summary>
        /// Starts the program by its own Main and runs the scenario in the billing window once it
        /// is open; the window is closed afterwards, which ends the program.
        /// </summary>
        public static void Start(Action<BillingForm> scenario)
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                var billing = Application.OpenForms.OfType<BillingForm>().FirstOrDefault();
                if (billing == null || !billing.Visible) return;
                Application.Idle -= idle;
                try { scenario(billing); }
                finally { if (!billing.IsDisposed) billing.Close(); }
            };
            Application.Idle += idle;
            typeof(BillingForm).Assembly.EntryPoint.Invoke(null, null);
        }

        /// <summary>
        /// Books and authors on file before the program starts: B1 Gitanjali (Tagore, 100, stock
        /// 10), B2 Godan (Premchand, 250, stock 5), B3 Kabuliwala (Tagore, 80, stock 3).
        /// </summary>
        public static void Seed()
        {
            DatabaseHelper.Initialize();
            DatabaseHelper.CreateAuthorsTable();
            Scalar(@"INSERT INTO Authors (Name) VALUES ('Tagore'), ('Premchand');
                     INSERT INTO Books (BookID, Title, Author, SellingPrice, ISBN, Barcode, StockQty) VALUES
                     ('B1', 'Gitanjali', 'Tagore', 100, '978-1', '111', 10),
                     ('B2', 'Godan', 'Premchand', 250, '978-2', '222', 5),
                     ('B3', 'Kabuliwala', 'Tagore', 80, '978-3', '333', 3)");
        }

        /// <summary>How many pages the last print preview drew.</summary>
        public static int PreviewPages;

        /// <summary>A dialog handler that checks that a print preview draws its page, then closes it.</summary>
        public static void Preview(Form preview)
        {
            var control = All<PrintPreviewControl>(preview).Single();
            System.Drawing.Printing.PreviewPageInfo[] pages = null;
            for (int i = 0; i < 200 && pages == null; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
                pages = Get<System.Drawing.Printing.PreviewPageInfo[]>(control, "page_infos");
            }
            Assert.NotEmpty(pages);
            PreviewPages = pages.Length;
            preview.Close();
        }

        /// <summary>Types the text into the box and presses Enter.</summary>
        public static void Enter(TextBox box, string text)
        {
            box.Text = text;
            Key(box, Keys.Return);
        }

        /// <summary>Types a Book ID into the billing window and presses Enter.</summary>
        public static void AddById(BillingForm billing, string bookId)
        {
            Enter(Get<TextBox>(billing, "txtBookIDSearch"), bookId);
        }

        static void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Modal || !form.Visible || !seen.Add(form)) continue;
                var field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    Messages.Add((string)field.GetValue(form));
                    var buttons = (Button[])form.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    form.BeginInvoke((Action)(() => buttons[0].PerformClick()));
                }
                else if (handlers.Count > 0)
                {
                    var handler = handlers.Dequeue();
                    form.BeginInvoke((Action)(() =>
                    {
                        // What a handler throws would be kept by BeginInvoke: it fails the test instead.
                        try { handler(form); }
                        catch (Exception ex) { failure = failure ?? ex; form.Close(); }
                    }));
                }
                else
                {
                    Messages.Add("unexpected dialog: " + form.Text);
                    form.BeginInvoke((Action)form.Close);
                }
            }
        }

        /// <summary>Handlers for the next dialogs other than message boxes, in the order they open.</summary>
        public static void Answer(params Action<Form>[] next)
        {
            foreach (var handler in next) handlers.Enqueue(handler);
        }

        /// <summary>A private field of the object, declared on its class or a base class.</summary>
        public static T Get<T>(object owner, string field)
        {
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                if (info != null) return (T)info.GetValue(owner);
            }
        }

        /// <summary>The controls of a type under root, in the order they were added.</summary>
        public static List<T> All<T>(Control root) where T : Control
        {
            var found = new List<T>();
            foreach (Control child in root.Controls)
            {
                if (child is T match) found.Add(match);
                found.AddRange(All<T>(child));
            }
            return found;
        }

        public static Button Button(Control root, string text)
        {
            return All<Button>(root).First(b => b.Text == text);
        }

        public static void Menu(Form form, string menu, string item)
        {
            var top = (ToolStripMenuItem)form.MainMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == menu);
            top.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        }

        /// <summary>A key pressed on a control, as the control reports it to its KeyDown handlers.</summary>
        public static void Key(Control control, Keys keys)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyEventArgs(keys) });
        }

        public static object Scalar(string sql)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=mibetor.db"))
            {
                conn.Open();
                return new System.Data.SQLite.SQLiteCommand(sql, conn).ExecuteScalar();
            }
        }
    }
}
