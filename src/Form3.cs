using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace DNP_211_Reader
{
    public partial class Form3 : Form
    {
        Form1._outstation_information_block Outstation;
        IPEndPoint Host_IP;
        TcpClient Modbus_Client;
        System.Data.DataTable output_table = new System.Data.DataTable();
        /// <summary>
        /// row_block and row_point run parallel to output_table's rows: row i writes point
        /// row_point[i] of block row_block[i], so the three are only ever added to together.
        /// </summary>
        List<Form1._io_index_block> row_block = new List<Form1._io_index_block>();
        List<int> row_point = new List<int>();

        private string[] Analog_Output_Label = {
            "Analog Output 32bit",                    //41-1
            "Analog Output 16bit",                    //41-2
            "Float Output 32bit",                     //41-3
            "Float Output 64bit"                      //41-4
        };

        public Form3(Form1._outstation_information_block ob, IPEndPoint host_ip, TcpClient modbus_client)
        {
            InitializeComponent();
            Outstation = ob;
            Host_IP = host_ip;
            Modbus_Client = modbus_client;

            output_table.Columns.Add("Label");
            output_table.Columns.Add("Index");
            output_table.Columns.Add("Value");
            // Only group 12 variation 1 and group 41 variations 1 to 4 get rows; other blocks are
            // left out, which keeps the switch below covering every row.
            foreach (Form1._io_index_block io_block in ob.holding_registers)
            {
                string label;
                if (io_block.group == 12 && io_block.variation == 1)
                    label = "Control Relay Output";
                else if (io_block.group == 41 && io_block.variation >= 1 && io_block.variation <= 4)
                    label = Analog_Output_Label[io_block.variation - 1];
                else
                    continue;
                for (int k = 0; k < io_block.amount; k++)
                {
                    output_table.Rows.Add(label, (io_block.start + k).ToString(), "0");
                    row_block.Add(io_block);
                    row_point.Add(k);
                }
            }
            output_table.Columns["Label"].ReadOnly = true;
            output_table.Columns["Index"].ReadOnly = true;
            dataGridView_output.DataSource = output_table;
        }

        private void button_Write_Click(object sender, EventArgs e)
        {
            if (dataGridView_output.CurrentRow == null)
                return;
            // Commits a value still being typed; otherwise the cell's old value would be written.
            dataGridView_output.EndEdit();
            // The grid may be sorted, so the row is found in output_table through its DataRowView,
            // the order row_block and row_point follow.
            int row = output_table.Rows.IndexOf(((System.Data.DataRowView)dataGridView_output.CurrentRow.DataBoundItem).Row);
            Form1._io_index_block io_block = row_block[row];
            int k = row_point[row];
            string value = Convert.ToString(dataGridView_output.CurrentRow.Cells["Value"].Value);

            byte function_code = 0x10;
            // Point k lies k lengths past the block's first register; with a length of 2, k = 1
            // writes start + 2 and start + 3.
            UInt16 addr = (UInt16)(io_block.mb_start_addr + k * Form1.GetGroupVariationLen(io_block.group, io_block.variation));
            byte[] data = null;
            bool number = false;
            if (io_block.group == 12)
            {
                int on;
                // Write Single Coil: 0xFF00 turns the coil on and 0x0000 turns it off; any nonzero
                // number counts as on.
                function_code = 0x05;
                addr = (UInt16)(io_block.mb_do_bit + k);
                if (number = int.TryParse(value, out on))
                    data = new byte[] { (byte)(on != 0 ? 0xFF : 0x00), 0x00 };
            }
            else
            {
                switch (io_block.variation)
                {
                    case 1:
                        int i32;
                        if (number = int.TryParse(value, out i32))
                            data = Form1.ByteArrayToByteArray(BitConverter.GetBytes(i32), 0, 4, Outstation.format_32);
                        break;
                    case 2:
                        short i16;
                        if (number = short.TryParse(value, out i16))
                        {
                            // A format_16 of 0 sends the high byte first, so 1000 goes as 03 E8;
                            // any other value sends it as E8 03.
                            if (Outstation.format_16 == 0)
                                data = new byte[] { (byte)(i16 >> 8), (byte)i16 };
                            else
                                data = new byte[] { (byte)i16, (byte)(i16 >> 8) };
                        }
                        break;
                    case 3:
                        float f32;
                        if (number = float.TryParse(value, out f32))
                            data = Form1.ByteArrayToByteArray(BitConverter.GetBytes(f32), 0, 4, Outstation.format_32);
                        break;
                    case 4:
                        double f64;
                        if (number = double.TryParse(value, out f64))
                            data = Form1.ByteArrayToByteArray(BitConverter.GetBytes(f64), 0, 8, Outstation.format_64);
                        break;
                }
            }
            if (!number)
            {
                MessageBox.Show("The value \"" + value + "\" is not a number", "Write", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // MBAP header: transaction id, protocol id 0, a length set below, and the unit id.
            List<byte> wi = new List<byte> { 0x01, 0x02,
                                             0x00, 0x00,
                                             0x00, 0x00, // next bytes follow
                                             0x01, //unit id
                                             function_code,
                                             (byte)(addr >> 8), (byte)addr };
            if (function_code == 0x10)
                wi.AddRange(new byte[] { 0x00, (byte)(data.Length / 2), (byte)data.Length });
            wi.AddRange(data);
            // The length counts every byte after it, from the unit id on, so a 12-byte coil write
            // gives 6. Its high byte stays 0, which holds because data is at most 8 bytes.
            wi[5] = (byte)(wi.Count - 6);

            try
            {
                // The poll may have a request out whose reply is still unread. The write waits and
                // pumps messages so the poll's timer can take that reply and give the connection
                // back.
                while (RxTxMutex.Mut != 0)
                {
                    RxTxMutex.mre.Reset();
                    Application.DoEvents();
                    RxTxMutex.mre.WaitOne(50);
                }
                RxTxMutex.Mut++;
                // 260 bytes is the largest Modbus TCP frame.
                byte[] rdata = new byte[260];
                EndPoint ep = Host_IP;
                Modbus_Client.Client.SendTo(wi.ToArray(), Host_IP);
                Modbus_Client.Client.ReceiveFrom(rdata, ref ep);
                // An exception reply returns the function code with its high bit set, and puts the
                // exception code in the next byte.
                if (rdata[7] != function_code)
                    MessageBox.Show("Write Command Fail, Code 0x" + rdata[8].ToString("X2"), "Write", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Write", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on failure too, so a write never leaves the connection held and a waiting
                // poll is woken.
                RxTxMutex.Mut = 0;
                RxTxMutex.mre.Set();
            }
        }
    }
}
