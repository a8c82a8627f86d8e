/*
 * Builds configs and values files that force a poll read to be split or to fail, then runs each
 * through GatewayTests.Connected and a fixed number of timer ticks. The expected status-bar text
 * names the read that ran last, and values are compared through the Value column of each
 * outstation's tables.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DNP_211_Reader.Tests
{
    // Form1's poll over reads that do not end with an outstation, Disconnect during a pending reply,
    // and Modbus exception replies, through the gateway's stand-in.
    public class PollTests
    {
        static string Config(string di10, string ai10, string di20, string ai20)
        {
            string text = "[dnp3_server]\nenable = false\nmaster_address = 1\n\n"
                        + "[modbus_server]\nenable = true\nip = \"127.0.0.1\"\nport = 502\nid = 1\n";
            foreach (string[] o in new[] { new[] { "10", di10, ai10 }, new[] { "20", di20, ai20 } })
                text += "\n[[dnp3_outstation]]\noutstation_address = " + o[0]
                      + "\ndata_16-bit_format = 0\ndata_32-bit_format = 0\ndata_64-bit_format = 0"
                      + "\ndiscretes_input = " + o[1] + "\ninput_registers = " + o[2] + "\nholding_registers = []\n";
            return Ui.Write("poll.toml", text);
        }

        /// <summary>
        /// Writes the register and discrete-input arrays as JSON for the StandIn.
        /// </summary>
        static string Values(int[] registers, int[] inputs)
        {
            return Ui.Write("poll.json", "{ \"input_registers\": [" + string.Join(",", registers)
                                       + "], \"discrete_inputs\": [" + string.Join(",", inputs) + "] }");
        }

        static string[] Column(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["Value"])).ToArray();
        }

        [Theory]
        [InlineData(70, 0x1E04)] // the first read ends inside outstation 10's block
        [InlineData(62, 0x1E03)] // the first read ends just where outstation 20 begins
        public void MoreThan125InputRegisters_AreReadInTurnAndThePollGoesOn(int points10, int group_variation20)
        {
            // A 0x1E03 point takes two registers, as outstation 10's points do here, and a 0x1E04
            // point takes one.
            int len20 = group_variation20 == 0x1E03 ? 2 : 1;
            // The layout is 32 zero registers, then outstation 10's values from 100000 upward, low
            // word first, then outstation 20's values 500 to 509; 70 points fill 140 registers and
            // 62 points fill 124.
            int[] registers = new int[32]
                .Concat(Enumerable.Range(0, points10).SelectMany(p => new[] { (100000 + p) & 0xFFFF, (100000 + p) >> 16 }))
                .Concat(Enumerable.Range(0, 10).SelectMany(p => len20 == 2 ? new[] { 500 + p, 0 } : new[] { 500 + p })).ToArray();
            string config = Config("[]", "[[0x1E03, 0, " + points10 + "]]", "[]", "[[0x" + group_variation20.ToString("X4") + ", 0, 10]]");
            GatewayTests.Connected(config, Values(registers, new int[0]), (form, gateway) =>
            {
                // Eighteen ticks cover the status read and every split read; Tick throws if a
                // Reading Timer dialog appears.
                Ui.Tick(form, 18);

                Assert.Equal(Enumerable.Range(100000, points10).Select(v => v.ToString()), Column(form.Outstation_Info[0].input_registers_table));
                Assert.Equal(Enumerable.Range(500, 10).Select(v => v.ToString()), Column(form.Outstation_Info[1].input_registers_table));
                Assert.Equal("Input Registers Response OK", Ui.Status(form));
            });
        }

        [Fact]
        public void MoreThan2000DiscreteInputs_AreReadInTurn()
        {
            // The 3000 inputs, every third one set, are split 1500 and 1500 between the two
            // outstations, so the total passes 2000.
            int[] inputs = Enumerable.Range(0, 3000).Select(a => a % 3 == 0 ? 1 : 0).ToArray();
            string config = Config("[[0x0101, 0, 1500]]", "[]", "[[0x0101, 0, 1500]]", "[]");
            GatewayTests.Connected(config, Values(new int[32], inputs), (form, gateway) =>
            {
                Ui.Tick(form, 18);

                Assert.Equal(inputs.Take(1500).Select(v => v.ToString()), Column(form.Outstation_Info[0].discretes_input_table));
                // Outstation 20's inputs are expected to follow outstation 10's directly in the
                // gateway's input order.
                Assert.Equal(inputs.Skip(1500).Select(v => v.ToString()), Column(form.Outstation_Info[1].discretes_input_table));
                Assert.Equal("Discretes Input Response OK", Ui.Status(form));
            });
        }

        [Fact]
        public void DisconnectWhileAReplyIsPending_ThenConnect_PollsAgain()
        {
            GatewayTests.Connected(System.IO.Path.Combine(Ui.Dir, "two.toml"), System.IO.Path.Combine(Ui.Dir, "values.json"), (form, gateway) =>
            {
                // One tick leaves a request waiting for its reply, and Disconnect must still free
                // the connection.
                Ui.Tick(form, 1);
                Ui.Menu(form, "toolStripMenuItem_Disconnect").PerformClick();
                Assert.Equal(0, RxTxMutex.Mut);

                Ui.Menu(form, "toolStripMenuItem_Connect").PerformClick();
                Ui.Tick(form, 2);
                Assert.Equal("Status Response OK", Ui.Status(form));
            });
        }

        [Fact]
        public void ExceptionReplies_NameTheirCode()
        {
            // With one input register and no discrete inputs, the gateway answers each read with
            // exception code 0x02.
            string config = Config("[[0x0101, 0, 4]]", "[[0x1E04, 0, 1]]", "[]", "[]");
            GatewayTests.Connected(config, Values(new[] { 1 }, new int[0]), (form, gateway) =>
            {
                Ui.Tick(form, 2);
                Assert.Equal("Status Command Fail, Code 0x02, Illegal_Data_Address", Ui.Status(form));
                Ui.Tick(form, 2);
                // Ref and Cnt are in hex: Cnt 0x0004 is the four configured discretes, and the
                // 0x0001 below is the single 0x1E04 point.
                Assert.Equal("Discretes Input Command Fail, Code 0x02, Ref 0x0000, Cnt 0x0004, Illegal_Data_Address", Ui.Status(form));
                Ui.Tick(form, 2);
                Assert.Equal("Input Registers Command Fail, Code 0x02, Ref 0x0000, Cnt 0x0001, Illegal_Data_Address", Ui.Status(form));
            });
        }
    }
}
