/*
 * Checks what Form1 shows at start and what Import builds from a TOML config: one Input Dialog per
 * outstation, entries in the Windows and Output menus, and a status row per outstation, all bound
 * to tables the form keeps. A config that fails must leave no outstation, window or menu entry
 * behind.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DNP_211_Reader.Tests
{
    public class ImportTests
    {
        [Fact]
        public void Start_ShowsMainWindowWithImportAndConnectOnly()
        {
            Ui.Run(form =>
            {
                Assert.Equal("DNP-211 Reader v1.02", form.Text);
                Assert.True(form.IsMdiContainer);
                foreach (string name in new[] { "Import", "Connect" })
                    Assert.True(Ui.Menu(form, "toolStripMenuItem_" + name).Enabled, name);
                foreach (string name in new[] { "Disconnect", "status", "Output", "Windows" })
                    Assert.False(Ui.Menu(form, "toolStripMenuItem_" + name).Enabled, name);
            });
        }

        [Fact]
        public void Import_TwoOutstations_OpensTheirDialogsMenusAndStatusRows()
        {
            Ui.Run(form =>
            {
                Ui.Import(form, Path.Combine(Ui.Dir, "two.toml"));
                // Gives the new MDI children time to open before they are inspected.
                Ui.Pump(300);

                // Sorting by title puts outstation 10 at index 0 and outstation 20 at index 1.
                Form2[] dialogs = form.MdiChildren.OfType<Form2>().OrderBy(d => d.Text).ToArray();
                Assert.Equal(new[] { "Outstation 10  Input Dialog", "Outstation 20  Input Dialog" }, dialogs.Select(d => d.Text));
                DataTable di10 = (DataTable)dialogs[0].dataGridView_di.DataSource;
                DataTable ai10 = (DataTable)dialogs[0].dataGridView_ai.DataSource;
                DataTable ai20 = (DataTable)dialogs[1].dataGridView_ai.DataSource;
                Assert.Equal(new[] { "Binary Input", "Binary Input", "Binary Input", "Binary Output" },
                             di10.Rows.Cast<DataRow>().Select(r => (string)r["Label"]));
                // Index cells hold strings, and the fourth discrete row, the binary output, has
                // index 5.
                Assert.Equal("5", di10.Rows[3]["Index"]);
                Assert.Equal(new[] { "Analog Input 32bit", "Analog Input 32bit", "Analog Input 16bit Flag", "Analog Input 16bit" },
                             ai10.Rows.Cast<DataRow>().Select(r => (string)r["Label"]));
                Assert.Equal(new[] { "Float Input 32bit Flag", "Float Input 32bit", "Analog Input 16bit" },
                             ai20.Rows.Cast<DataRow>().Select(r => (string)r["Label"]));
                Assert.Equal(4, dialogs[0].dataGridView_ai.Columns.Count);

                Assert.Equal(new[] { "Outstation 10", "Outstation 20" },
                             Ui.Menu(form, "toolStripMenuItem_Windows").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                // Under two.toml only outstation 10 gets an Output menu entry, while the Windows
                // menu lists both outstations.
                Assert.Equal(new[] { "Outstation 10" },
                             Ui.Menu(form, "toolStripMenuItem_Output").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

                // Import also shows the Status window, bound to status_table with one row per
                // outstation.
                Form4 status = Application.OpenForms.OfType<Form4>().Single(f => f.Visible);
                Assert.Same(form.status_table, status.dataGridView_Status.DataSource);
                Assert.Equal(new[] { "10", "20" }, form.status_table.Rows.Cast<DataRow>().Select(r => (string)r["Outstation Id"]));
            });
        }

        [Fact]
        public void Import_AddressZeroBlockFirst_BindsDialogsAndWindowsMenuToTheirOutstations()
        {
            Ui.Run(form =>
            {
                string config = File.ReadAllText(Path.Combine(Ui.Dir, "two.toml"));
                // Inserts a block for outstation address 0 with empty point lists ahead of the
                // first outstation block.
                string path = Ui.Write("zero.toml", config.Insert(config.IndexOf("[[dnp3_outstation]]"),
                    "[[dnp3_outstation]]\noutstation_address = 0\ndiscretes_input = []\ninput_registers = []\nholding_registers = []\n\n"));

                bool failed = false;
                // An empty title matches every visible modal form through StartsWith, so the watch
                // sees any dialog; only one with a blank title counts as a failure, and it is
                // closed.
                Ui.Dialog("", dialog => { if (dialog.Text == "") { failed = true; dialog.Close(); } }, () => Ui.Import(form, path));

                Assert.False(failed);
                // The address-zero block gets no status row, and the second Windows entry still
                // opens outstation 20's dialog, bound to Outstation_Info[1].
                Assert.Equal(new[] { "10", "20" }, form.status_table.Rows.Cast<DataRow>().Select(r => (string)r["Outstation Id"]));
                Ui.Menu(form, "toolStripMenuItem_Windows").DropDownItems[1].PerformClick();
                Form2 dialog20 = form.MdiChildren.OfType<Form2>().Single(d => d.Text == "Outstation 20  Input Dialog");
                Assert.Same(form.Outstation_Info[1].input_registers_table, dialog20.dataGridView_ai.DataSource);
            });
        }

        [Fact]
        public void Import_BadConfig_SaysImportFailAndAddsNoOutstation()
        {
            Ui.Run(form =>
            {
                // bad.toml must bring up a modal dialog titled Import Fail, which is closed so
                // that Import can return.
                bool failed = Ui.CloseDialog("Import Fail", () => Ui.Import(form, Path.Combine(Ui.Dir, "bad.toml")));

                Assert.True(failed);
                Assert.Empty(form.Outstation_Info);
                Assert.Empty(form.MdiChildren);
                Assert.Empty(Ui.Menu(form, "toolStripMenuItem_Windows").DropDownItems);
            });
        }
    }
}
