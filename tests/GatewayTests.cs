/*
 * Drives Form1 end to end against a StandIn gateway process. Connected imports a config, clicks
 * Connect and hands the live form and gateway to each test body on the UI thread from Ui.Run. The
 * tests then tick the poll or pump messages, and compare the bound DataTables, menu states,
 * status-bar text and the lines the gateway prints for each write. RxTxMutex is static, so a write
 * made while the poll waits for a reply must wait for the connection, and the counter must be back
 * at zero afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace DNP_211_Reader.Tests
{
    // Connect, the poll, the Status and Windows menus, Output Dialog writes and Disconnect, through the gateway's stand-in on 127.0.0.1:502.
    public class GatewayTests
    {
        /// <summary>
        /// The StandIn starts before the form and is killed only after Ui.Run returns, so it
        /// outlives the Disconnect that Ui.Run performs in its cleanup.
        /// </summary>
        internal static void Connected(string config, string values, Action<Form1, StandIn> body)
        {
            using (StandIn gateway = new StandIn(values))
            {
                Ui.Run(form =>
                {
                    Ui.Import(form, config);
                    Ui.Menu(form, "toolStripMenuItem_Connect").PerformClick();
                    // a poll that waits for a reply never asked for fails instead of hanging the tests
                    Ui.Field<TcpClient>(form, "Modbus_Client").Client.ReceiveTimeout = 5000;
                    body(form, gateway);
                });
            }
        }

        static void Connected(Action<Form1, StandIn> body)
        {
            Connected(Path.Combine(Ui.Dir, "two.toml"), Path.Combine(Ui.Dir, "values.json"), body);
        }

        static string[] Column(DataTable table, string column)
        {
            // Reads one column of every row as a string, so numeric and text cells compare alike.
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }

        [Fact]
        public void ConnectAndPoll_FillsStatusInputDialogsAndStatusBar()
        {
            Connected((form, gateway) =>
            {
                Assert.False(Ui.Menu(form, "toolStripMenuItem_Connect").Enabled);
                Assert.True(Ui.Menu(form, "toolStripMenuItem_Disconnect").Enabled);
                Assert.True(Ui.Menu(form, "toolStripMenuItem_Output").Enabled);
                Form1._outstation_information_block ob10 = form.Outstation_Info[0], ob20 = form.Outstation_Info[1];

                // Pumps messages so timer1 keeps polling, for up to 15 s, until outstation 20's
                // last register reads 1000; on timeout Pump returns quietly and the assertions
                // below fail instead.
                Ui.Pump(15000, () => Convert.ToString(ob20.input_registers_table.Rows[2]["Value"]) == "1000");

                Assert.Equal(new[] { "1", "3" }, Column(form.status_table, "Status"));
                Assert.Equal(new[] { "1", "0", "1", "1" }, Column(ob10.discretes_input_table, "Value"));
                Assert.Equal(new[] { "0", "1" }, Column(ob20.discretes_input_table, "Value"));
                Assert.Equal(new[] { "123456", "-70000", "01", "-2" }, Column(ob10.input_registers_table, "Value"));
                // 123456 is 0x0001E240, and the Hex column shows each 16-bit word with its bytes
                // swapped: 0x0001 as 01 00, then 0xE240 as 40 E2.
                Assert.Equal("01 00 40 E2", ob10.input_registers_table.Rows[0]["Hex"]);
                Assert.Equal(new[] { "01", (25.5f).ToString("F1"), "1000" }, Column(ob20.input_registers_table, "Value"));
                Assert.EndsWith("Response OK", Ui.Status(form));
            });
        }

        [Fact]
        public void StatusAndWindowsMenus_ReopenTheirWindowsOnTheSameTables()
        {
            Connected((form, gateway) =>
            {
                Ui.Menu(form, "toolStripMenuItem_status").PerformClick();
                // Status opens a visible Form4 bound to the very status_table the form keeps.
                Form4 status = Application.OpenForms.OfType<Form4>().Single(f => !f.IsDisposed && f.Visible);
                Assert.Same(form.status_table, status.dataGridView_Status.DataSource);

                Form2 before = form.MdiChildren.OfType<Form2>().Single(f => f.Text == "Outstation 20  Input Dialog");
                Ui.Menu(form, "toolStripMenuItem_Windows").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Outstation 20").PerformClick();
                Form2 after = form.MdiChildren.OfType<Form2>().Single(f => f.Text == "Outstation 20  Input Dialog");
                // The Windows menu entry replaces the Input Dialog with a new Form2 bound to the
                // same two tables.
                Assert.NotSame(before, after);
                Assert.Same(form.Outstation_Info[1].discretes_input_table, after.dataGridView_di.DataSource);
                Assert.Same(form.Outstation_Info[1].input_registers_table, after.dataGridView_ai.DataSource);
            });
        }

        static void WriteRow(Form3 output, int row, string value)
        {
            output.dataGridView_output.CurrentCell = output.dataGridView_output.Rows[row].Cells["Value"];
            output.dataGridView_output.CurrentCell.Value = value;
            output.button_Write.PerformClick();
        }

        [Fact]
        public void OutputDialog_WritesAnalogOutputAndCrob_AndRefusesANonNumber()
        {
            Connected((form, gateway) =>
            {
                Ui.Menu(form, "toolStripMenuItem_Output").DropDownItems[0].PerformClick();
                Form3 output = form.MdiChildren.OfType<Form3>().Single();
                Assert.Equal("Outstation 10  Output Dialog", output.Text);
                // Rows 0 and 1 are relay outputs and rows 2 and 3 are 32-bit analog outputs; the
                // writes below use row 3 and row 1.
                Assert.Equal(new[] { "Control Relay Output", "Control Relay Output", "Analog Output 32bit", "Analog Output 32bit" },
                             output.dataGridView_output.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Label"].Value));

                Ui.Tick(form, 1); // the poll has sent and waits for its reply: the write waits for the connection
                WriteRow(output, 3, "123456");
                WriteRow(output, 1, "1");
                WriteRow(output, 1, "0");
                Ui.Pump(3000, () => gateway.Lines().Count >= 5);
                // Skip(1) drops the gateway's startup line. 123456 goes out as holding registers
                // 12 and 13 carrying the same swapped words as the Hex column, and the relay row
                // sends coil 1 as 1, then as 0.
                Assert.Equal(new[] { "holding 12 = 0x0100", "holding 13 = 0x40E2", "coil 1 = 1", "coil 1 = 0" }, gateway.Lines().Skip(1));
                // Zero means the reply to every write was read and the connection was given back.
                Assert.Equal(0, RxTxMutex.Mut);

                // A non-number brings up a modal dialog titled Write, which is closed; half a
                // second later the gateway has still printed only five lines, so nothing was sent.
                Assert.True(Ui.CloseDialog("Write", () => WriteRow(output, 2, "abc")));
                Ui.Pump(500);
                Assert.Equal(5, gateway.Lines().Count);
            });
        }

        [Fact]
        public void Disconnect_StopsThePollClosesTheConnection_AndConnectResumes()
        {
            Connected((form, gateway) =>
            {
                Ui.Tick(form, 7);
                Ui.Menu(form, "toolStripMenuItem_Disconnect").PerformClick();

                // Disconnect stops timer1, leaves the TcpClient with no Client socket and puts the
                // menus back as they were before Connect.
                Assert.False(Ui.Field<Timer>(form, "timer1").Enabled);
                Assert.Null(Ui.Field<TcpClient>(form, "Modbus_Client").Client);
                foreach (string name in new[] { "Import", "Connect" })
                    Assert.True(Ui.Menu(form, "toolStripMenuItem_" + name).Enabled, name);
                foreach (string name in new[] { "Disconnect", "status", "Output", "Windows" })
                    Assert.False(Ui.Menu(form, "toolStripMenuItem_" + name).Enabled, name);

                Ui.Menu(form, "toolStripMenuItem_Connect").PerformClick();
                // After a new Connect, the first tick sends the status request and the second
                // reads its reply.
                Ui.Tick(form, 2);
                Assert.Equal("Status Response OK", Ui.Status(form));
            });
        }
    }
}
