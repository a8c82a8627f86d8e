/*
 * Runs each test body on a fresh STA thread that owns Form1 and its message loop, because WinForms
 * controls must be used from the thread that created them. Pump, Tick and Dialog keep messages
 * flowing, so timers and modal dialogs are serviced while a test waits or acts. Reflection reaches
 * timer1, Modbus_Client and timer1_Tick, which are not public.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DNP_211_Reader;

namespace DNP_211_Reader.Tests
{
    // Drives the real Form1 as a user would, on a UI thread of its own.
    static class Ui
    {
        /// <summary>
        /// two.toml and values.json are read from this directory.
        /// </summary>
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        public static void Run(Action<Form1> body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    Form1 form = new Form1();
                    form.Show();
                    Pump(200);
                    try
                    {
                        body(form);
                    }
                    finally
                    {
                        // Disconnecting before the forms are disposed stops the poll and frees the
                        // connection, so the next test can connect again.
                        ToolStripMenuItem disconnect = Menu(form, "toolStripMenuItem_Disconnect");
                        if (disconnect.Enabled)
                            disconnect.PerformClick();
                        foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                            open.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks until the body ends, and a captured exception is rethrown with its
            // original stack trace.
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void Pump(int ms, Func<bool> until = null)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            // Runs DoEvents every 10 ms; when the deadline passes without until returning true,
            // control just returns, and nothing reports it.
            while (DateTime.Now < end && (until == null || !until()))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static ToolStripMenuItem Menu(Form1 form, string name)
        {
            return (ToolStripMenuItem)form.MainMenuStrip.Items[name];
        }

        public static string Status(Form1 form)
        {
            return ((StatusStrip)form.Controls["statusStrip_modbus"]).Items["toolStripStatusLabel_status"].Text;
        }

        public static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null, and
            // the call then throws.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        // Ticks of timer1, as the timer calls it; a poll error ("Reading Timer N") fails the test.
        public static void Tick(Form1 form, int ticks)
        {
            MethodInfo tick = typeof(Form1).GetMethod("timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
            bool failed = CloseDialog("Reading Timer", () =>
            {
                // Calls the handler directly instead of waiting for the timer interval, and stops
                // early once the poll has switched the timer off.
                for (int i = 0; i < ticks && Field<System.Windows.Forms.Timer>(form, "timer1").Enabled; i++)
                    tick.Invoke(form, new object[] { form, EventArgs.Empty });
            });
            if (failed)
                throw new InvalidOperationException("the poll failed");
        }

        // Runs act; while it runs, each modal dialog whose title starts with title is answered by answer. Returns whether one came.
        public static bool Dialog(string title, Action<Form> answer, Action act)
        {
            bool seen = false;
            System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer();
            watch.Interval = 100;
            // A WinForms timer is used because act may sit in a modal loop, which still dispatches
            // messages, so the tick fires and can answer the dialog.
            watch.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith(title) && f.Visible && f.Modal);
                if (dialog == null)
                    return;
                seen = true;
                answer(dialog);
            };
            watch.Start();
            act();
            watch.Stop();
            watch.Dispose();
            return seen;
        }

        public static bool CloseDialog(string title, Action act)
        {
            return Dialog(title, dialog => dialog.Close(), act);
        }

        // Menu Import, the file chosen in the real OpenFileDialog.
        public static void Import(Form1 form, string path)
        {
            bool opened = Dialog("Open", dialog =>
            {
                // Types the path into the first drop-down combo box of the Open dialog and presses
                // its Open button, ignoring the mnemonic ampersand.
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                dialog.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            }, () => Menu(form, "toolStripMenuItem_Import").PerformClick());
            if (!opened)
                throw new InvalidOperationException("no Open dialog");
        }

        public static string Write(string name, string text)
        {
            // Files go to the temp folder under a fixed name, replacing any earlier file with that
            // name.
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
