/*
 * Imports a TOML-style gateway configuration, builds an input window and data tables for each DNP3
 * outstation, then polls a Modbus TCP server one step per timer tick to fill those tables. Import
 * turns each group/variation/start/amount entry into an _io_index_block, pre-labels table rows and
 * totals the discrete bits and input registers to poll. The timer cycles through status registers,
 * discrete inputs in chunks of up to 2000 bits, and input registers in chunks of up to 125. Resume
 * cursors in fields let a point list span several replies. Values are written in the row order
 * Add_Table_Label created. Import must precede Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading;
using System.Net.Sockets;

namespace DNP_211_Reader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One input window per outstation. The slot number is the outstation's idx, which matches
        /// its position in Outstation_Info. With 32 slots, a 33rd kept outstation makes the
        /// indexing throw inside the import's try block, which reports it.
        /// </summary>
        private Form2[] Slave_Form2 = new Form2[32];
        /// <summary>
        /// Output windows are created when an Output Form item is clicked and are indexed like
        /// Slave_Form2. A slot stays null until its first click.
        /// </summary>
        private Form3[] Output_Form3 = new Form3[32];
        /// <summary>
        /// The status window is disposed and rebuilt on each import and on each Status menu click,
        /// so it is never reused after the user closes it.
        /// </summary>
        private Form4 Status_Form = new Form4();
        /// <summary>
        /// Has two columns, outstation address and status value, with one row per kept outstation
        /// in Outstation_Info order. Timer step 1 writes column 1 by row position, so rows and list
        /// entries must stay aligned.
        /// </summary>
        public System.Data.DataTable status_table = new System.Data.DataTable();
        /// <summary>
        /// Menu items added under Windows and Output Form. The click handlers find the sender's
        /// slot by reference, and that slot number is also used as the Outstation_Info index. An
        /// Output slot stays empty when that outstation has no holding registers.
        /// </summary>
        private ToolStripMenuItem[] Slave_Window = new ToolStripMenuItem[32];
        private ToolStripMenuItem[] Slave_Output = new ToolStripMenuItem[32];

        /// <summary>
        /// Text captured by Import from the [modbus_server] and [dnp3_server] blocks. Connect
        /// parses str_Modbus_IP and always dials port 502 itself.
        /// </summary>
        string str_Modbus_IP = "";
        string str_Modbus_Port = "";
        string str_Modbus_Id = "";
        string str_DNP_Master_Addr = "";
        IPAddress Modbus_IP;
        /// <summary>
        /// Totals summed during import across every outstation. modbus_di_cnt counts one bit per
        /// discrete point. modbus_ai_cnt counts registers, points times GetGroupVariationLen. They
        /// bound the reference ranges that timer steps 2 and 4 walk through.
        /// </summary>
        int modbus_di_cnt = 0;
        int modbus_ai_cnt = 0;
        /// <summary>
        /// Set by Connect and handed to each output window through Form3's constructor, so those
        /// windows get the same client that the polling timer uses.
        /// </summary>
        IPEndPoint Host_IP;
        TcpClient Modbus_Client;

        /// <summary>
        /// Outstations kept by Import in file order, only those with a nonzero address. Entries are
        /// structs, so the timer copies an entry out, changes it and writes it back by index.
        /// </summary>
        public List<_outstation_information_block> Outstation_Info = new List<_outstation_information_block>();
        /// <summary>
        /// Resume cursors for the timer: the outstation, the entry within its list, and (with
        /// updating_startdi/updating_startai) the point within that entry where the next reply must
        /// continue. They survive between ticks, so a list longer than one Modbus request picks up
        /// exactly where the previous reply stopped.
        /// </summary>
        int updating_slave;
        int updating_ch;
        /// <summary>
        /// For discrete inputs these mark the byte and bit of the current reply's data, bits taken
        /// LSB first. For input registers updating_byte is the running byte offset into the
        /// register data. Both return to 0 before each new reply is decoded.
        /// </summary>
        int updating_byte;
        int updating_bit;
        /// <summary>
        /// Next row to write in the current outstation's input_registers_table or
        /// discretes_input_table. They reset to 0 when an outstation's entries are finished, so the
        /// next outstation starts at its own first row.
        /// </summary>
        int updating_airows = 0;
        int updating_dirows = 0;
        /// <summary>
        /// updating_dicnt counts bits taken from the current discrete reply and is compared with
        /// di_cnt to detect the end of that reply. updating_startdi and updating_startai hold the
        /// point index inside the current entry at which decoding resumes.
        /// </summary>
        int updating_dicnt;
        int updating_startdi;
        int updating_startai;

        /// <summary>
        /// Starting reference and size of the current request: ai_* for input registers, di_* for
        /// discrete inputs. ai_ref advances per decoded point, not per request, so a request too
        /// short for a whole final point is followed by one that starts at that point.
        /// </summary>
        short ai_ref = 0;
        short di_ref = 0;
        short ai_cnt = 0;
        short di_cnt = 0;
        /// <summary>
        /// Current step of the cycle in timer1_Tick. Step 0 sends the status read and 1 receives
        /// it. Steps 2 and 3 handle discrete inputs, 4 and 5 handle input registers, and 6 returns
        /// to 0.
        /// </summary>
        byte read_flag = 0;

        /// <summary>
        /// One configured entry: DNP3 object group and variation, first point index (start) and
        /// number of points (amount). mb_start_addr and mb_do_bit are filled only for
        /// holding_registers entries. They hold the running register offset and, for group 12, the
        /// running bit offset where the entry begins, counted across all outstations in the file.
        /// </summary>
        public struct _io_index_block
        {
            public int group;
            public int variation;
            public int start;
            public int amount;
            public UInt16 mb_start_addr;
            public UInt16 mb_do_bit;
        }

        /// <summary>
        /// Everything imported for one outstation. idx is its list position and window slot, and
        /// addr is the number shown in titles and the status table. format_16/32/64 each pick one
        /// of four byte orders (0 to 3), which are passed to ByteArrayToString and
        /// ByteArrayToByteArray when values of that width are decoded.
        /// </summary>
        public struct _outstation_information_block
        {
            public int idx;
            public int addr;
            public int format_16;
            public int format_32;
            public int format_64;
            public List<_io_index_block> discretes_input;
            public List<_io_index_block> input_registers;
            public List<_io_index_block> holding_registers;
            /// <summary>
            /// Low byte of this outstation's status register, refreshed by timer step 1.
            /// </summary>
            public byte status_flag;

            /// <summary>
            /// The outstation's input window binds its two grids to these tables. The discrete
            /// table has Label, Index and Value columns. The register table adds a Hex column for
            /// the raw bytes of multi-byte values.
            /// </summary>
            public System.Data.DataTable discretes_input_table;
            public System.Data.DataTable input_registers_table;
        };

        /// <summary>
        /// Modbus exception code n is shown as entry n - 1, so code 0x02 prints
        /// Illegal_Data_Address. A code of 0 or above 0x0C indexes outside the array, and the
        /// exception is handled by the timer's catch block.
        /// </summary>
        private string[] Modbus_Error = {
            "Illegal_Function",                       //0x01
            "Illegal_Data_Address",                   //0x02
            "Illegal_Data_Value",                     //0x03
            "Slave_or_Server_Failure",                //0x04
            "Acknowledge",                            //0x05
            "Slave_or_Server_Busy",                   //0x06
            "Negative_Acknowledge",                   //0x07
            "Memory_Parity",                          //0x08
            "Not_Defined",                            //0x09
            "Gateway_Path",                           //0x0A
            "Gateway_Target",                         //0x0B
            "Max"                                     //0x0C
        };

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Before any import only Import and Connect are usable. Connect enables the rest once a
        /// socket is open, and Disconnect returns the menus to this state.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            toolStripMenuItem_Import.Enabled = true;
            toolStripMenuItem_Connect.Enabled = true;
            toolStripMenuItem_Disconnect.Enabled = false;
            toolStripMenuItem_status.Enabled = false;
            toolStripMenuItem_Output.Enabled = false;
            toolStripMenuItem_Windows.Enabled = false;
        }
        /// <summary>
        /// Clears the previous import so a second import starts empty. It disposes and replaces the
        /// status window, strips status_table of rows and columns (Import adds the columns back),
        /// and empties the outstation list and both dynamic menus. It also blanks the connection
        /// text and zeroes the totals. Import calls it only after a file is chosen, so cancelling
        /// the dialog keeps the old configuration.
        /// </summary>
        private void Initial_All_Parameter()
        {
            Slave_Form2.Initialize();
            Output_Form3.Initialize();
            Status_Form.Dispose();
            Status_Form = new Form4();
            status_table.Clear();
            status_table.Columns.Clear();
            Outstation_Info.Clear();
            toolStripMenuItem_Windows.DropDownItems.Clear();
            toolStripMenuItem_Output.DropDownItems.Clear();

            Slave_Window.Initialize();
            Slave_Output.Initialize();
            Modbus_IP = null;
            str_Modbus_IP = "";
            str_Modbus_Port = "";
            str_Modbus_Id = "";
            str_DNP_Master_Addr = "";
            modbus_di_cnt = 0;
            modbus_ai_cnt = 0;
        }

        /// <summary>
        /// Builds hex text with 16-bit words taken last to first, keeping the two bytes of each
        /// word in order. For bytes 11 22 33 44 with start 0 and count 4, i runs 3 then 1, giving
        /// "33441122".
        /// </summary>
        public static string _ByteArrayToString(byte[] ba, int start, int count)
        {
            string ret_str = "";
            for (int i = start + (count - 1); i >= start; i -= 2)
            {
                ret_str += ba[i - 1].ToString("X2") + ba[i].ToString("X2");
            }
            return ret_str;
        }
        /// <summary>
        /// Plain hex of count bytes in buffer order, two uppercase digits each: bytes 0A FF give
        /// "0AFF".
        /// </summary>
        public static string __ByteArrayToString(byte[] ba, int start, int count)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder();
            for (int i = start; i < start + count; i++)
            {
                hex.Append(ba[i].ToString("X2"));
            }
            return hex.ToString();
        }
        public static byte[] ByteArrayToByteArray(byte[] ba, int start, int count, int format)
        {
            if (count < 4)
            {
                throw new ArgumentException("When count is 2, only format 0 and 1 are supported.");
            }
            List<byte> result = new List<byte>();
            for (int j = count, k = start; k < start + count; k += j)
            {
                switch (format)
                {
                    case 0:
                        for (int i = 0; i < j; i += 2)
                        {
                            result.Add(ba[k + i + 1]);
                            result.Add(ba[k + i]);
                        }
                        break;

                    case 1:
                        for (int i = 0; i < j; i += 2)
                        {
                            result.Add(ba[k + i]);
                            result.Add(ba[k + i + 1]);
                        }
                        break;

                    case 2:
                        for (int i = j - 2; i >= 0; i -= 2)
                        {
                            result.Add(ba[k + i]);
                            result.Add(ba[k + i + 1]);
                        }
                        break;

                    case 3:
                        for (int i = j - 2; i >= 0; i -= 2)
                        {
                            result.Add(ba[k + i + 1]);
                            result.Add(ba[k + i]);
                        }
                        break;

                    default:
                        throw new ArgumentException("Invalid format value");
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// Produces hex text, most significant digit first, for Convert.ToUInt32/ToInt32 with base
        /// 16. For bytes A B C D: format 0 gives "CDAB" (words swapped), 1 gives "DCBA" (fully
        /// reversed), 2 gives "BADC" (bytes swapped within each word), and 3 gives "ABCD" (as
        /// received). With count 2 only "AB" (format 0) and "BA" (format 1) exist, so higher
        /// formats throw. The outer loop runs once because j equals count.
        /// </summary>
        public static string ByteArrayToString(byte[] ba, int start, int count, int format)
        {
            if (count == 2 && format > 1)
            {
                throw new ArgumentException("When count is 2, only format 0 and 1 are supported.");
            }
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            for (int j = count, k = start; k < start + count; k += j)
            {
                switch (format)
                {
                    case 0:
                        for (int i = j - 2; i >= 0; i -= 2)
                        {
                            s.Append(ba[k + i].ToString("X2"));
                            s.Append(ba[k + i + 1].ToString("X2"));
                        }
                        break;

                    case 1:
                        for (int i = j - 2; i >= 0; i -= 2)
                        {
                            s.Append(ba[k + i + 1].ToString("X2"));
                            s.Append(ba[k + i].ToString("X2"));
                        }
                        break;

                    case 2:
                        for (int i = 0; i < j; i += 2)
                        {
                            s.Append(ba[k + i + 1].ToString("X2"));
                            s.Append(ba[k + i].ToString("X2"));
                        }
                        break;

                    case 3:
                        for (int i = 0; i < j; i += 2)
                        {
                            s.Append(ba[k + i].ToString("X2"));
                            s.Append(ba[k + i + 1].ToString("X2"));
                        }
                        break;

                    default:
                        throw new ArgumentException("Invalid format value");
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Returns how many 16-bit Modbus registers one point of a DNP3 group/variation occupies,
        /// and 0 for unknown pairs. Flagged variations count one register for the flag plus the
        /// value: group 30 variation 1 is 1 + 2 = 3 and group 30 variation 6 is 1 + 4 = 5. Import
        /// multiplies this by amount to size the register map, and the timer uses it to know how
        /// many reply bytes a point needs.
        /// </summary>
        public static int GetGroupVariationLen(int group, int variation)
        {
            int len = 0;
            switch (group)
            {
                // Variation 1 takes no register, so listing it under input_registers adds nothing
                // to modbus_ai_cnt. The flagged variation 2 takes one register. Group 10 below
                // follows the same sizes.
                case 1:
                    switch (variation)
                    {
                        case 1:
                            len = 0;
                            break;
                        case 2:
                            len = 1;
                            break;
                        default:
                            break;
                    }; break;
                case 10:
                    switch (variation)
                    {
                        case 1:
                            len = 0;
                            break;
                        case 2:
                            len = 1;
                            break;
                        default:
                            break;
                    }; break;
                // Group 12 variation 1 is sized at 5 registers, so each such holding_registers
                // point moves the running register offset on by 5.
                case 12:
                    switch (variation)
                    {
                        case 1:
                            len = 5;
                            break;
                        default:
                            break;
                    }; break;
                // Variations 1 and 2 are a flag register followed by a 32- or 16-bit count (3 and
                // 2 registers). Variations 5 and 6 are the count alone (2 and 1).
                case 20:
                    switch (variation)
                    {
                        case 1:
                            len = 3;
                            break;
                        case 2:
                            len = 2;
                            break;
                        case 5:
                            len = 2;
                            break;
                        case 6:
                            len = 1;
                            break;
                        default:
                            break;
                    }; break;
                // Variations 1 to 4 are 32- and 16-bit values with and without a flag. Variation 5
                // is a flag plus 4 bytes (3 registers), and 6 is a flag plus 8 bytes (5
                // registers).
                case 30:
                    switch (variation)
                    {
                        case 1:
                            len = 3;
                            break;
                        case 2:
                            len = 2;
                            break;
                        case 3:
                            len = 2;
                            break;
                        case 4:
                            len = 1;
                            break;
                        case 5:
                            len = 3;
                            break;
                        case 6:
                            len = 5;
                            break;
                        default:
                            break;
                    }; break;
                // Group 40 sizes mirror group 30's flagged variations: 1 is 3 registers, 2 is 2, 3
                // is 3 and 4 is 5.
                case 40:
                    switch (variation)
                    {
                        case 1:
                            len = 3;
                            break;
                        case 2:
                            len = 2;
                            break;
                        case 3:
                            len = 3;
                            break;
                        case 4:
                            len = 5;
                            break;
                        default:
                            break;
                    }; break;
                // Group 41 sizes are 2, 1, 2 and 4 registers for variations 1 to 4. They matter
                // only for the holding_registers offsets, since no table rows or decoding exist
                // for this group.
                case 41:
                    switch (variation)
                    {
                        case 1:
                            len = 2;
                            break;
                        case 2:
                            len = 1;
                            break;
                        case 3:
                            len = 2;
                            break;
                        case 4:
                            len = 4;
                            break;
                        default:
                            break;
                    }; break;
                default:
                    break;

            }
            return len;
        }
        /// <summary>
        /// Reduces a config line to its content. Null, blank and '#'-first lines become "", text
        /// from the first '#' onward is dropped, and the rest is trimmed. A '#' inside a quoted
        /// value also cuts the line there. Callers treat "" as a line to skip.
        /// </summary>
        private string Read_Line_Process(string line)
        {
            string space_removed_string = "";
            if (line == null)
                return "";
            space_removed_string = line.Trim();
            if (space_removed_string == "")
                return "";
            if (space_removed_string.Substring(0, 1) == "#")
                return "";

            string[] array_read_line = space_removed_string.Split('#');
            array_read_line[0] = array_read_line[0].Trim();
            return array_read_line[0];
        }

        /// <summary>
        /// Decodes one point of input_registers entry idx from rdata at startidx and writes it into
        /// the outstation's register table at updating_airows, advancing that cursor once per row
        /// written. Flag rows get the low byte of the first register in hex, and value rows use
        /// format_16/32/64 for byte order. Returns the point's size in bytes (2 × registers), which
        /// the caller adds to its data offset even for pairs decoded by no case here.
        /// </summary>
        private byte Process_Input_Register_to_AITable(ref _outstation_information_block ob, int idx, byte[] rdata, int startidx)
        {
            byte read_len = 0;
            int group = ob.input_registers[idx].group;
            int variation = ob.input_registers[idx].variation;
            // dt refers to the outstation's own table object, so writes land in the bound grid
            // regardless of the struct copy.
            System.Data.DataTable dt = ob.input_registers_table;
            int ob_format_16 = ob.format_16;
            int ob_format_32 = ob.format_32;
            int ob_format_64 = ob.format_64;

            // For example, group 30 variation 5 is 3 registers, so 6 bytes: the flag register,
            // then 4 value bytes from startidx + 2.
            read_len = (byte)(2 * GetGroupVariationLen(group, variation));
            switch (group)
            {
                case 1:
                    switch (variation)
                    {
                        case 2:
                            // Binary flag variation: the low 7 bits of the register's low byte go
                            // to the flag row and bit 7 to the state row, matching the
                            // flag-then-value rows Add_Table_Label made. A low byte of 0x81 gives
                            // flag "01" and state "1".
                            dt.Rows[updating_airows++][2] = (rdata[startidx + 1] & 0x7F).ToString("X2");
                            dt.Rows[updating_airows++][2] = ((rdata[startidx + 1] >> 7) & 0x01).ToString();
                            break;
                    }; break;
                case 10:
                    switch (variation)
                    {
                        case 2:
                            dt.Rows[updating_airows++][2] = (rdata[startidx + 1] & 0x7F).ToString("X2");
                            dt.Rows[updating_airows++][2] = ((rdata[startidx + 1] >> 7) & 0x01).ToString();
                            break;
                    }; break;
                // Counters are read unsigned, so hex text "FFFFFFFF" becomes 4294967295 rather
                // than -1.
                case 20:
                    switch (variation)
                    {
                        case 1:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            // startidx + 1 is the low byte of the flag register. The 32-bit count
                            // starts one register later at startidx + 2 and is ordered by
                            // format_32.
                            dt.Rows[updating_airows++][2] = System.Convert.ToUInt32(ByteArrayToString(rdata, startidx + 2, 4, ob_format_32), 16).ToString();
                            break;
                        case 2:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            dt.Rows[updating_airows++][2] = System.Convert.ToUInt16(ByteArrayToString(rdata, startidx + 2, 2, ob_format_16), 16).ToString();
                            break;
                        case 5:
                            // Variations 5 and 6 have no flag register, so the value starts at
                            // startidx and only one row per point is written.
                            dt.Rows[updating_airows++][2] = System.Convert.ToUInt32(ByteArrayToString(rdata, startidx, 4, ob_format_32), 16).ToString();
                            break;
                        case 6:
                            dt.Rows[updating_airows++][2] = System.Convert.ToUInt16(ByteArrayToString(rdata, startidx, 2, ob_format_16), 16).ToString();
                            break;
                        default:
                            break;
                    }; break;
                case 30:
                    switch (variation)
                    {
                        case 1:
                            // Signed analog values: Convert.ToInt32 with base 16 reads 8-digit
                            // text as two's complement.
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            // Hex is written before updating_airows advances, so this line and the
                            // next both target the value row. Bytes 00 01 00 02 give Hex "00 01 00
                            // 02" and, with format 3, "00010002" = 65538. With format 0 they give
                            // "00020001" = 131073, and FF FF FF FF gives -1.
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx + 2).Take(4).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.Convert.ToInt32(ByteArrayToString(rdata, startidx + 2, 4, ob_format_32), 16).ToString();
                            break;
                        case 2:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            // 16-bit case: the Hex column shows the two raw bytes, and format_16
                            // must be 0 or 1 or the conversion throws.
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx + 2).Take(2).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.Convert.ToInt16(ByteArrayToString(rdata, startidx + 2, 2, ob_format_16), 16).ToString();
                            break;
                        case 3:
                            // Variations 3 and 4 have no flag register, so both the raw Hex and
                            // the value start at startidx itself.
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx).Take(4).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.Convert.ToInt32(ByteArrayToString(rdata, startidx, 4, ob_format_32), 16).ToString();
                            break;
                        case 4:
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx).Take(2).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.Convert.ToInt16(ByteArrayToString(rdata, startidx, 2, ob_format_16), 16).ToString();
                            break;
                        case 5:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            // Floats are reordered into bytes rather than hex text because
                            // BitConverter reads bytes in machine order. The value is shown with
                            // one decimal, so 12.34 displays as "12.3".
                            var fbyte = ByteArrayToByteArray(rdata, startidx + 2, 4, ob_format_32);
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx + 2).Take(4).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.BitConverter.ToSingle(fbyte, 0).ToString("F1");
                            break;
                        case 6:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            // The 64-bit float uses format_64 and the 8 bytes after the flag
                            // register, which is why GetGroupVariationLen gives 5 registers here.
                            var dbyte = ByteArrayToByteArray(rdata, startidx + 2, 8, ob_format_64);
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx + 2).Take(8).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.BitConverter.ToDouble(dbyte, 0).ToString("F1");
                            break;
                        default:
                            break;
                    }; break;
                // Group 40 decodes like group 30's flagged variations. Variations 1 and 2 are
                // signed 32- and 16-bit integers, and 3 and 4 are 32- and 64-bit floats, each
                // after a flag register.
                case 40:
                    switch (variation)
                    {
                        case 1:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            dt.Rows[updating_airows++][2] = System.Convert.ToInt32(ByteArrayToString(rdata, startidx + 2, 4, ob_format_32), 16).ToString();
                            break;
                        case 2:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            dt.Rows[updating_airows++][2] = System.Convert.ToInt16(ByteArrayToString(rdata, startidx + 2, 2, ob_format_16), 16).ToString();
                            break;
                        case 3:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            var fbyte = ByteArrayToByteArray(rdata, startidx + 2, 4, ob_format_32);
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx + 2).Take(4).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.BitConverter.ToSingle(fbyte, 0).ToString("F1");
                            break;
                        case 4:
                            dt.Rows[updating_airows++][2] = rdata[startidx + 1].ToString("X2");
                            var dbyte = ByteArrayToByteArray(rdata, startidx + 2, 8, ob_format_64);
                            dt.Rows[updating_airows][3] = BitConverter.ToString(rdata.Skip(startidx + 2).Take(8).ToArray()).Replace("-", " ");
                            dt.Rows[updating_airows++][2] = System.BitConverter.ToDouble(dbyte, 0).ToString("F1");
                            break;
                        default:
                            break;
                    }; break;
                default:
                    break;
            }
            return read_len;
        }
        /// <summary>
        /// Adds the rows that decoding later overwrites in sequence: Label, Index (start + i) and a
        /// placeholder Value. Flagged variations add a flag row then a value row per point, so
        /// group 30 variation 1 with start 5 and amount 2 yields rows flag 5, value 5, flag 6,
        /// value 6. Returns false for any pair not listed, groups 12 and 41 included, and Import
        /// then stops with a message.
        /// </summary>
        private bool Add_Table_Label(ref System.Data.DataTable dt, _io_index_block io_block)
        {
            int i;
            int group = io_block.group;
            switch (group)
            {
                case 1:
                    switch (io_block.variation)
                    {
                        case 1:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                // Binary points without a flag get one row each, and the discrete
                                // loop overwrites Value with 1 or 0 in this same order.
                                dt.Rows.Add("Binary Input", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 2:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Binary Input Flag", (io_block.start + i).ToString(), "0x00");
                                dt.Rows.Add("Binary Input", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        default:
                            return false;
                    }

                    break;
                // Group 10 rows mirror group 1 with Output labels.
                case 10:
                    switch (io_block.variation)
                    {
                        case 1:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Binary Output", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 2:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Binary Output Flag", (io_block.start + i).ToString(), "0x00");
                                dt.Rows.Add("Binary Output", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        default:
                            return false;
                    }

                    break;
                // Counter rows: variations 1 and 2 get flag and value rows, 5 and 6 a value row
                // only, matching Process_Input_Register_to_AITable.
                case 20:
                    switch (io_block.variation)
                    {
                        case 1:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Counter 32bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Counter 32bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 2:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Counter 16bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Counter 16bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 5:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Counter 32bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 6:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Counter 16bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        default:
                            return false;
                    }

                    break;
                // Analog and float input rows follow the same rule: flagged variations (1, 2, 5,
                // 6) produce two rows per point.
                case 30:
                    switch (io_block.variation)
                    {
                        case 1:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Analog Input 32bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Analog Input 32bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 2:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Analog Input 16bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Analog Input 16bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 3:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Analog Input 32bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 4:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Analog Input 16bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 5:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Float Input 32bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Float Input 32bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 6:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Float Input 64bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Float Input 64bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        default:
                            return false;
                    }
                    break;
                // Group 40 variations are all flagged, so every point gets two rows.
                case 40:
                    switch (io_block.variation)
                    {
                        case 1:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Analog Output 32bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Analog Output 32bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 2:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Analog Output 16bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Analog Output 16bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 3:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Float Output 32bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Float Output 32bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        case 4:
                            for (i = 0; i < io_block.amount; i++)
                            {
                                dt.Rows.Add("Float Output 64bit Flag", (io_block.start + i).ToString(), "0");
                                dt.Rows.Add("Float Output 64bit", (io_block.start + i).ToString(), "0");
                            }
                            break;
                        default:
                            return false;
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the chosen .toml file line by line and recognises three headers:
        /// [[dnp3_outstation]], [dnp3_server] and [modbus_server]. Other lines outside these blocks
        /// are skipped. Each block reads key = value lines until every key it needs has appeared,
        /// then returns to the outer loop, so later keys of that block are ignored. A '[' line
        /// before the block is complete, end of file, or an unsupported group/variation shows a
        /// message with the line number and returns with state partly filled. Exceptions from
        /// malformed text reach the catch.
        /// </summary>
        private void toolStripMenuItem_Import_Click(object sender, EventArgs e)
        {
            string readline = "";
            int line_reading = 0;
            int idx_count = 0;
            // Running register and bit offsets for holding_registers entries. They are declared
            // once per import, so they keep counting across every outstation in the file rather
            // than restarting for each one.
            ushort mb_do_start_addr_cnt = 0;
            ushort mb_do_bit_cnt = 0;

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "TOML Files (*.toml)|*.toml";
            if (fileDialog.ShowDialog(this) == DialogResult.Cancel)
                return;
            string path = fileDialog.FileName;

            Initial_All_Parameter();

            // Initial_All_Parameter removed these columns, so they are recreated here before
            // binding the table to the fresh status window.
            status_table.Columns.Add("Outstation Id");
            status_table.Columns.Add("Status");
            Status_Form.dataGridView_Status.DataSource = status_table;

            try
            {
                StreamReader reader = new StreamReader(path);

                // line_reading counts every physical line read, including those read inside the
                // blocks, so error messages report the file's line number.
                while ((readline = reader.ReadLine()) != null)
                {
                    line_reading++;
                    readline = Read_Line_Process(readline);
                    if (readline == "") continue;
                    // Headers are matched at fixed offsets: "[[" then the 15 characters
                    // "dnp3_outstation", or "[" then "dnp3_server" (11 characters) or
                    // "modbus_server" (13 characters). A header line shorter than the span checked
                    // makes Substring throw, ending the import through the catch.
                    if (readline.Substring(0, 1) == "[")
                    {
                        if (readline.Substring(1, 1) == "[")
                        {
                            if (readline.Substring(2, 15) == "dnp3_outstation")
                            {
                                bool flg_dis = false;
                                bool flg_ai = false;
                                bool flg_ao = false;
                                bool flg_addr = false;
                                // A fresh block for each [[dnp3_outstation]]. Its tables get their
                                // columns here so Add_Table_Label can append rows while entries
                                // are parsed.
                                _outstation_information_block outstation_block = new _outstation_information_block();
                                outstation_block.discretes_input_table = new System.Data.DataTable();
                                outstation_block.input_registers_table = new System.Data.DataTable();
                                outstation_block.idx = 0;
                                outstation_block.addr = 0;
                                outstation_block.format_16 = 0;
                                outstation_block.format_32 = 0;
                                outstation_block.format_64 = 0;
                                if (outstation_block.discretes_input_table != null)
                                {
                                    outstation_block.discretes_input_table.Columns.Add("Label");
                                    outstation_block.discretes_input_table.Columns.Add("Index");
                                    outstation_block.discretes_input_table.Columns.Add("Value");
                                }
                                if (outstation_block.input_registers_table != null)
                                {
                                    outstation_block.input_registers_table.Columns.Add("Label");
                                    outstation_block.input_registers_table.Columns.Add("Index");
                                    outstation_block.input_registers_table.Columns.Add("Value");
                                    outstation_block.input_registers_table.Columns.Add("Hex");
                                }

                                // Loops until outstation_address, discretes_input, input_registers
                                // and holding_registers have all been seen, in any order. A
                                // continue jumps to that same test, so blank and comment lines
                                // just lead to the next read.
                                do
                                {
                                    readline = reader.ReadLine();
                                    if (readline != null)
                                    {
                                        line_reading++;
                                        readline = Read_Line_Process(readline);
                                        if (readline == "")
                                            continue;
                                    }
                                    // End of file inside the block is an error. Any '[' line here
                                    // means another header arrived before all four keys.
                                    if (readline == null)
                                    {
                                        MessageBox.Show("Configuration file format error, line " + line_reading.ToString(), "Import Fail");
                                        return;
                                    }
                                    if (readline.Substring(0, 1) == "[")
                                    {
                                        MessageBox.Show("The [[dnp3_outstation]] block format is incorrectly, line " + line_reading.ToString(), "Import Fail");
                                        return;
                                    }

                                    // Splits on every '=' and uses only the first two pieces. A
                                    // known key written without '=' has no piece 1, and indexing
                                    // it throws into the catch.
                                    string[] array_read_line = readline.Split('=');
                                    array_read_line[0] = array_read_line[0].Trim();
                                    if (array_read_line.Length > 1)
                                        array_read_line[1] = array_read_line[1].Trim();

                                    // Set false whenever the line after an entry's ']' contains a
                                    // comma, meaning more entries follow on later lines.
                                    bool block_valid = false;
                                    switch (array_read_line[0])
                                    {
                                        // idx takes the number of nonzero-address outstations seen
                                        // so far, and only nonzero addresses are kept. So idx
                                        // matches the block's later position in Outstation_Info
                                        // when each block has one address line. A block with
                                        // address 0 still needs all four keys but is then dropped.
                                        case "outstation_address":
                                            outstation_block.addr = Convert.ToInt32(array_read_line[1], 10);
                                            outstation_block.idx = idx_count;
                                            outstation_block.status_flag = 0;
                                            if (outstation_block.addr != 0)
                                                idx_count++;
                                            flg_addr = true;
                                            break;
                                        // Byte-order codes for each width, with missing keys left
                                        // at 0. ByteArrayToString accepts only 0 or 1 for 16-bit
                                        // values and 0 to 3 otherwise. A bad code surfaces as an
                                        // exception in the timer the first time such a value is
                                        // decoded.
                                        case "data_16-bit_format":
                                            outstation_block.format_16 = Convert.ToInt32(array_read_line[1], 10);
                                            break;
                                        case "data_32-bit_format":
                                            outstation_block.format_32 = Convert.ToInt32(array_read_line[1], 10);
                                            break;
                                        case "data_64-bit_format":
                                            outstation_block.format_64 = Convert.ToInt32(array_read_line[1], 10);
                                            break;
                                        // Entry syntax: the text from the first "0x" to the first
                                        // ']' holds four hex digits (group then variation), a
                                        // decimal start and a decimal amount. So "[0x1E01, 0, 10]"
                                        // is group 30, variation 1, points 0 to 9. Only the first
                                        // entry on a line is read. A comma after its ']' means
                                        // more entries follow, one per later line, until a line
                                        // without a trailing comma.
                                        case "discretes_input":
                                            flg_dis = true;
                                            outstation_block.discretes_input = new List<_io_index_block>();
                                            int pick_start1 = 0;
                                            while (pick_start1 < (array_read_line[1].Length - 1))
                                            {
                                                // The search stops at Length - 1 because each test
                                                // reads two characters, so a value with no "0x"
                                                // leaves pick_start1 at its last index.
                                                if (array_read_line[1].Substring(pick_start1, 2) == "0x")
                                                    break;
                                                pick_start1++;
                                            }
                                            int pick_end1 = 0;
                                            while (pick_end1 < (array_read_line[1].Length))
                                            {
                                                if (array_read_line[1].Substring(pick_end1, 1) == "]")
                                                    break;
                                                pick_end1++;
                                            }
                                            block_valid = true;
                                            for (int i = pick_end1; i < array_read_line[1].Length; i++)
                                            {
                                                if (array_read_line[1].Substring(i, 1) == ",")
                                                    block_valid = false;
                                            }

                                            // Fewer than 5 characters between "0x" and ']' is
                                            // taken as an empty list, as with "[]".
                                            // discretes_input is then present but empty, and the
                                            // continuation loop is skipped.
                                            if ((pick_end1 - pick_start1) < 5)
                                                break;
                                            string[] splits11 = array_read_line[1].Substring(pick_start1 + 2, (pick_end1 - pick_start1 - 2)).Split(',');
                                            splits11[0] = splits11[0].Trim();
                                            splits11[1] = splits11[1].Trim();
                                            splits11[2] = splits11[2].Trim();
                                            _io_index_block discretes_input_tmp1 = new _io_index_block();
                                            // Group and variation come from the first four hex
                                            // digits after "0x", two digits each, so "0A02" means
                                            // group 10, variation 2.
                                            discretes_input_tmp1.group = Convert.ToInt32(splits11[0].Substring(0, 2), 16);
                                            discretes_input_tmp1.variation = Convert.ToInt32(splits11[0].Substring(2, 2), 16);
                                            discretes_input_tmp1.start = Convert.ToInt32(splits11[1], 10);
                                            discretes_input_tmp1.amount = Convert.ToInt32(splits11[2], 10);
                                            // Each discrete point is one Modbus discrete-input
                                            // bit, so the total grows by amount whatever the
                                            // variation.
                                            modbus_di_cnt += discretes_input_tmp1.amount;
                                            outstation_block.discretes_input.Add(discretes_input_tmp1);

                                            if (!Add_Table_Label(ref outstation_block.discretes_input_table, discretes_input_tmp1))
                                            {
                                                MessageBox.Show("The group-variation is not support, line " + line_reading.ToString(), "Import Fail");
                                                return;
                                            }
                                            // Reads continuation lines. A line starting "[0x" is
                                            // an entry, and any other '[' line means a header cut
                                            // the list short. A blank line's continue reaches the
                                            // do-while test with block_valid still false, so
                                            // reading goes on.
                                            while (block_valid == false)
                                            {
                                                do
                                                {
                                                    readline = reader.ReadLine();
                                                    if (readline != null)
                                                    {
                                                        line_reading++;
                                                        readline = Read_Line_Process(readline);
                                                        if (readline == "")
                                                            continue;
                                                    }
                                                    if (readline == null)
                                                    {
                                                        MessageBox.Show("Configuration file format error, line " + line_reading.ToString(), "Import Fail");
                                                        return;
                                                    }
                                                    if (readline.Substring(0, 1) == "[" && readline.Substring(1, 2) != "0x")
                                                    {
                                                        MessageBox.Show("The [[dnp3_outstation]] block format is incorrectly, line " + line_reading.ToString(), "Import Fail");
                                                        return;
                                                    }
                                                    pick_start1 = 0;
                                                    while (pick_start1 < (readline.Length - 1))
                                                    {
                                                        if (readline.Substring(pick_start1, 2) == "0x")
                                                            break;
                                                        pick_start1++;
                                                    }
                                                    pick_end1 = 0;
                                                    while (pick_end1 < (readline.Length))
                                                    {
                                                        if (readline.Substring(pick_end1, 1) == "]")
                                                            break;
                                                        pick_end1++;
                                                    }
                                                    block_valid = true;
                                                    for (int i = pick_end1; i < readline.Length; i++)
                                                    {
                                                        if (readline.Substring(i, 1) == ",")
                                                            block_valid = false;
                                                    }

                                                    // A continuation line holding no entry ends the list
                                                    // instead of being parsed.
                                                    if ((pick_end1 - pick_start1) < 5)
                                                    {
                                                        block_valid = true;
                                                        break;
                                                    }
                                                    string[] splits12 = readline.Substring(pick_start1 + 2, (pick_end1 - pick_start1 - 2)).Split(',');
                                                    splits12[0] = splits12[0].Trim();
                                                    splits12[1] = splits12[1].Trim();
                                                    splits12[2] = splits12[2].Trim();
                                                    _io_index_block discretes_input_tmp12 = new _io_index_block();
                                                    discretes_input_tmp12.group = Convert.ToInt32(splits12[0].Substring(0, 2), 16);
                                                    discretes_input_tmp12.variation = Convert.ToInt32(splits12[0].Substring(2, 2), 16);
                                                    discretes_input_tmp12.start = Convert.ToInt32(splits12[1], 10);
                                                    discretes_input_tmp12.amount = Convert.ToInt32(splits12[2], 10);
                                                    modbus_di_cnt += discretes_input_tmp12.amount;
                                                    outstation_block.discretes_input.Add(discretes_input_tmp12);

                                                    if (!Add_Table_Label(ref outstation_block.discretes_input_table, discretes_input_tmp12))
                                                    {
                                                        MessageBox.Show("The group-variation is not support, line " + line_reading.ToString(), "Import Fail");
                                                        return;
                                                    }
                                                } while (!block_valid);
                                            }
                                            break;
                                        // Uses the same entry syntax as discretes_input. Each
                                        // entry also reserves GetGroupVariationLen × amount
                                        // registers in the polled range, so group 30 variation 1
                                        // with amount 10 adds 30.
                                        case "input_registers":
                                            flg_ai = true;
                                            outstation_block.input_registers = new List<_io_index_block>();
                                            int pick_start2 = 0;
                                            while (pick_start2 < (array_read_line[1].Length - 1))
                                            {
                                                if (array_read_line[1].Substring(pick_start2, 2) == "0x")
                                                    break;
                                                pick_start2++;
                                            }
                                            int pick_end2 = 0;
                                            while (pick_end2 < (array_read_line[1].Length))
                                            {
                                                if (array_read_line[1].Substring(pick_end2, 1) == "]")
                                                    break;
                                                pick_end2++;
                                            }
                                            block_valid = true;
                                            for (int i = pick_end2; i < array_read_line[1].Length; i++)
                                            {
                                                if (array_read_line[1].Substring(i, 1) == ",")
                                                    block_valid = false;
                                            }

                                            if ((pick_end2 - pick_start2) < 5)
                                                break;
                                            string[] splits21 = array_read_line[1].Substring(pick_start2 + 2, (pick_end2 - pick_start2 - 2)).Split(',');
                                            splits21[0] = splits21[0].Trim();
                                            splits21[1] = splits21[1].Trim();
                                            splits21[2] = splits21[2].Trim();
                                            _io_index_block input_registers_tmp1 = new _io_index_block();
                                            input_registers_tmp1.group = Convert.ToInt32(splits21[0].Substring(0, 2), 16);
                                            input_registers_tmp1.variation = Convert.ToInt32(splits21[0].Substring(2, 2), 16);
                                            input_registers_tmp1.start = Convert.ToInt32(splits21[1], 10);
                                            input_registers_tmp1.amount = Convert.ToInt32(splits21[2], 10);
                                            outstation_block.input_registers.Add(input_registers_tmp1);
                                            modbus_ai_cnt += GetGroupVariationLen(input_registers_tmp1.group, input_registers_tmp1.variation) * input_registers_tmp1.amount;

                                            // Register rows are added in file order, which is the
                                            // order the timer decodes them, so the table's row
                                            // sequence and the Modbus register sequence stay in
                                            // step.
                                            if (!Add_Table_Label(ref outstation_block.input_registers_table, input_registers_tmp1))
                                            {
                                                MessageBox.Show("The group-variation is not support, line " + line_reading.ToString(), "Import Fail");
                                                return;
                                            }
                                            while (block_valid == false)
                                            {
                                                do
                                                {
                                                    readline = reader.ReadLine();
                                                    if (readline != null)
                                                    {
                                                        line_reading++;
                                                        readline = Read_Line_Process(readline);
                                                        if (readline == "")
                                                            continue;
                                                    }
                                                    if (readline == null)
                                                    {
                                                        MessageBox.Show("Configuration file format error, line " + line_reading.ToString(), "Import Fail");
                                                        return;
                                                    }
                                                    if (readline.Substring(0, 1) == "[" && readline.Substring(1, 2) != "0x")
                                                    {
                                                        MessageBox.Show("The [[dnp3_outstation]] block format is incorrectly, line " + line_reading.ToString(), "Import Fail");
                                                        return;
                                                    }
                                                    pick_start2 = 0;
                                                    while (pick_start2 < (readline.Length - 1))
                                                    {
                                                        if (readline.Substring(pick_start2, 2) == "0x")
                                                            break;
                                                        pick_start2++;
                                                    }
                                                    pick_end2 = 0;
                                                    while (pick_end2 < (readline.Length))
                                                    {
                                                        if (readline.Substring(pick_end2, 1) == "]")
                                                            break;
                                                        pick_end2++;
                                                    }
                                                    block_valid = true;
                                                    for (int i = pick_end2; i < readline.Length; i++)
                                                    {
                                                        if (readline.Substring(i, 1) == ",")
                                                            block_valid = false;
                                                    }

                                                    if ((pick_end2 - pick_start2) < 5)
                                                    {
                                                        block_valid = true;
                                                        break;
                                                    }
                                                    string[] splits22 = readline.Substring(pick_start2 + 2, (pick_end2 - pick_start2 - 2)).Split(',');
                                                    splits22[0] = splits22[0].Trim();
                                                    splits22[1] = splits22[1].Trim();
                                                    splits22[2] = splits22[2].Trim();
                                                    _io_index_block input_registers_tmp22 = new _io_index_block();
                                                    input_registers_tmp22.group = Convert.ToInt32(splits22[0].Substring(0, 2), 16);
                                                    input_registers_tmp22.variation = Convert.ToInt32(splits22[0].Substring(2, 2), 16);
                                                    input_registers_tmp22.start = Convert.ToInt32(splits22[1], 10);
                                                    input_registers_tmp22.amount = Convert.ToInt32(splits22[2], 10);
                                                    outstation_block.input_registers.Add(input_registers_tmp22);
                                                    modbus_ai_cnt += GetGroupVariationLen(input_registers_tmp22.group, input_registers_tmp22.variation) * input_registers_tmp22.amount;

                                                    if (!Add_Table_Label(ref outstation_block.input_registers_table, input_registers_tmp22))
                                                    {
                                                        MessageBox.Show("The group-variation is not support, line " + line_reading.ToString(), "Import Fail");
                                                        return;
                                                    }
                                                } while (!block_valid);
                                            }
                                            break;
                                        // Holding registers get no table rows. Each entry instead
                                        // records where it begins in the running register and bit
                                        // counts. With two outstations each holding group 12
                                        // variation 1, amount 4, the first starts at register 0
                                        // and bit 0, and the second at register 20 and bit 4.
                                        case "holding_registers":
                                            flg_ao = true;
                                            outstation_block.holding_registers = new List<_io_index_block>();
                                            int pick_start3 = 0;
                                            while (pick_start3 < (array_read_line[1].Length - 1))
                                            {
                                                if (array_read_line[1].Substring(pick_start3, 2) == "0x")
                                                    break;
                                                pick_start3++;
                                            }
                                            int pick_end3 = 0;
                                            while (pick_end3 < (array_read_line[1].Length))
                                            {
                                                if (array_read_line[1].Substring(pick_end3, 1) == "]")
                                                    break;
                                                pick_end3++;
                                            }
                                            block_valid = true;
                                            for (int i = pick_end3; i < array_read_line[1].Length; i++)
                                            {
                                                if (array_read_line[1].Substring(i, 1) == ",")
                                                    block_valid = false;
                                            }

                                            // Unlike the other two lists, an empty first line
                                            // skips the continuation loop entirely. A continuation
                                            // line without an entry sets block_valid and ends the
                                            // list rather than leaving the loop with break.
                                            if ((pick_end3 - pick_start3) >= 5)
                                            {
                                                string[] splits31 = array_read_line[1].Substring(pick_start3 + 2, (pick_end3 - pick_start3 - 2)).Split(',');
                                                splits31[0] = splits31[0].Trim();
                                                splits31[1] = splits31[1].Trim();
                                                splits31[2] = splits31[2].Trim();
                                                _io_index_block holding_registers_tmp1 = new _io_index_block();
                                                holding_registers_tmp1.group = Convert.ToInt32(splits31[0].Substring(0, 2), 16);
                                                holding_registers_tmp1.variation = Convert.ToInt32(splits31[0].Substring(2, 2), 16);
                                                holding_registers_tmp1.start = Convert.ToInt32(splits31[1], 10);
                                                holding_registers_tmp1.amount = Convert.ToInt32(splits31[2], 10);
                                                holding_registers_tmp1.mb_start_addr = mb_do_start_addr_cnt;
                                                if (holding_registers_tmp1.group == 12)
                                                {
                                                    holding_registers_tmp1.mb_do_bit = mb_do_bit_cnt;
                                                    mb_do_bit_cnt += (UInt16)holding_registers_tmp1.amount;
                                                }
                                                outstation_block.holding_registers.Add(holding_registers_tmp1);
                                                mb_do_start_addr_cnt += (UInt16)(GetGroupVariationLen(holding_registers_tmp1.group, holding_registers_tmp1.variation) * holding_registers_tmp1.amount);

                                                while (block_valid == false)
                                                {
                                                    do
                                                    {
                                                        readline = reader.ReadLine();
                                                        if (readline != null)
                                                        {
                                                            line_reading++;
                                                            readline = Read_Line_Process(readline);
                                                            if (readline == "")
                                                                continue;
                                                        }
                                                        if (readline == null)
                                                        {
                                                            MessageBox.Show("Configuration file format error, line " + line_reading.ToString(), "Import Fail");
                                                            return;
                                                        }
                                                        if (readline.Substring(0, 1) == "[" && readline.Substring(1, 2) != "0x")
                                                        {
                                                            MessageBox.Show("The [[dnp3_outstation]] block format is incorrectly, line " + line_reading.ToString(), "Import Fail");
                                                            return;
                                                        }
                                                        pick_start3 = 0;
                                                        while (pick_start3 < (readline.Length - 1))
                                                        {
                                                            if (readline.Substring(pick_start3, 2) == "0x")
                                                                break;
                                                            pick_start3++;
                                                        }
                                                        pick_end3 = 0;
                                                        while (pick_end3 < (readline.Length))
                                                        {
                                                            if (readline.Substring(pick_end3, 1) == "]")
                                                                break;
                                                            pick_end3++;
                                                        }
                                                        block_valid = true;
                                                        for (int i = pick_end3; i < readline.Length; i++)
                                                        {
                                                            if (readline.Substring(i, 1) == ",")
                                                                block_valid = false;
                                                        }

                                                        if ((pick_end3 - pick_start3) >= 5)
                                                        {
                                                            string[] splits32 = readline.Substring(pick_start3 + 2, (pick_end3 - pick_start3 - 2)).Split(',');
                                                            splits32[0] = splits32[0].Trim();
                                                            splits32[1] = splits32[1].Trim();
                                                            splits32[2] = splits32[2].Trim();
                                                            _io_index_block holding_registers_tmp2 = new _io_index_block();
                                                            holding_registers_tmp2.group = Convert.ToInt32(splits32[0].Substring(0, 2), 16);
                                                            holding_registers_tmp2.variation = Convert.ToInt32(splits32[0].Substring(2, 2), 16);
                                                            holding_registers_tmp2.start = Convert.ToInt32(splits32[1], 10);
                                                            holding_registers_tmp2.amount = Convert.ToInt32(splits32[2], 10);
                                                            holding_registers_tmp2.mb_start_addr = mb_do_start_addr_cnt;
                                                            if (holding_registers_tmp2.group == 12)
                                                            {
                                                                holding_registers_tmp2.mb_do_bit = mb_do_bit_cnt;
                                                                mb_do_bit_cnt += (UInt16)holding_registers_tmp2.amount;
                                                            }
                                                            outstation_block.holding_registers.Add(holding_registers_tmp2);
                                                            mb_do_start_addr_cnt += (UInt16)(GetGroupVariationLen(holding_registers_tmp2.group, holding_registers_tmp2.variation) * holding_registers_tmp2.amount);
                                                        }
                                                        else
                                                            block_valid = true;
                                                    } while (!block_valid);
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                    // The block is stored once all four keys are read, and only if
                                    // its address is nonzero. The same condition then ends the
                                    // do-while, returning control to the outer line loop.
                                    if (!(flg_dis && flg_ai && flg_ao && flg_addr))
                                        continue;
                                    if (outstation_block.addr != 0)
                                        Outstation_Info.Add(outstation_block);
                                } while (!(flg_dis && flg_ai && flg_ao && flg_addr));
                            }
                        }
                        else if (readline.Substring(1, 11) == "dnp3_server")
                        {
                            // The [dnp3_server] block reads until both enable and master_address
                            // appear. enable must be exactly false or the import stops, and
                            // master_address is kept as raw text.
                            bool dnp3_flag = false;
                            bool dnp3_ip_flag = false;
                            do
                            {
                                readline = reader.ReadLine();
                                if (readline != null)
                                {
                                    line_reading++;
                                    readline = Read_Line_Process(readline);
                                    if (readline == "")
                                        continue;
                                }
                                if (readline == null)
                                {
                                    MessageBox.Show("Configuration file format error, line " + line_reading.ToString(), "Import Fail");
                                    return;
                                }
                                if (readline.Substring(0, 1) == "[")
                                {
                                    MessageBox.Show("The [dnp3_server] block format is incorrectly, line " + line_reading.ToString(), "Import Fail");
                                    return;
                                }

                                string[] array_read_line = readline.Split('=');
                                array_read_line[0] = array_read_line[0].Trim();
                                if (array_read_line.Length > 1)
                                    array_read_line[1] = array_read_line[1].Trim();
                                switch (array_read_line[0])
                                {
                                    case "enable":
                                        if (array_read_line[1] != "false")
                                        {
                                            MessageBox.Show("The configure file is not DNP3 client, line " + line_reading.ToString(), "Import Fail");
                                            return;
                                        }
                                        dnp3_flag = true;
                                        break;
                                    case "master_address":
                                        str_DNP_Master_Addr = array_read_line[1];
                                        dnp3_ip_flag = true;
                                        break;
                                    default:
                                        break;
                                };

                            } while (!(dnp3_flag && dnp3_ip_flag));
                        }
                        else if (readline.Substring(1, 13) == "modbus_server")
                        {
                            // The [modbus_server] block reads until enable, ip, port and id have
                            // all appeared. enable must be exactly true. port and id are stored as
                            // text without checks.
                            bool modbus_flag = false;
                            bool modbus_ip_flag = false;
                            bool port_flag = false;
                            bool id_flag = false;
                            do
                            {
                                readline = reader.ReadLine();
                                if (readline != null)
                                {
                                    line_reading++;
                                    readline = Read_Line_Process(readline);
                                    if (readline == "")
                                        continue;
                                }
                                if (readline == null)
                                {
                                    MessageBox.Show("Configuration file format error, line " + line_reading.ToString(), "Import Fail");
                                    return;
                                }
                                if (readline.Substring(0, 1) == "[")
                                {
                                    MessageBox.Show("The [modbus_server] block format is incorrectly, line " + line_reading.ToString(), "Import Fail");
                                    return;
                                }

                                string[] array_read_line = readline.Split('=');
                                array_read_line[0] = array_read_line[0].Trim();
                                if (array_read_line.Length > 1)
                                    array_read_line[1] = array_read_line[1].Trim();
                                switch (array_read_line[0])
                                {
                                    case "enable":
                                        if (array_read_line[1] != "true")
                                        {
                                            MessageBox.Show("The configure file is not modbus TCP server, line " + line_reading.ToString(), "Import Fail");
                                            return;
                                        }
                                        modbus_flag = true;
                                        break;
                                    case "ip":
                                        // The first and last characters, the surrounding quotes,
                                        // are dropped before IPAddress.TryParse. A parse failure
                                        // stops the import with a message.
                                        str_Modbus_IP = array_read_line[1].Substring(1, array_read_line[1].Length - 2);
                                        if (!IPAddress.TryParse(str_Modbus_IP, out Modbus_IP))
                                        {
                                            MessageBox.Show("Modbus TCP IP address format fail, line " + line_reading.ToString(), "Import Fail");
                                            return;
                                        }
                                        modbus_ip_flag = true;
                                        break;
                                    case "port":
                                        str_Modbus_Port = array_read_line[1];
                                        port_flag = true;
                                        break;
                                    case "id":
                                        str_Modbus_Id = array_read_line[1];
                                        id_flag = true;
                                        break;
                                    default:
                                        break;
                                };

                            } while (!(modbus_flag && modbus_ip_flag && port_flag && id_flag));
                        }

                    }
                }
                // Everything below runs only after the whole file parsed without an early return.
                reader.Close();

                // Builds the UI for each kept outstation: an input window bound to its two tables,
                // and a Windows menu item. An Output Form item is added only when
                // holding_registers is non-empty. A status row starts with value "0". Because idx
                // equals list position, Outstation_Info[idx] is the same entry as
                // Outstation_Info[i].
                for (int i = 0; i < Outstation_Info.Count; i++)
                {
                    int idx = Outstation_Info[i].idx;
                    Slave_Form2[idx] = new Form2();
                    Slave_Form2[idx].MdiParent = this;
                    Slave_Form2[idx].Text = "Outstation " + System.Convert.ToString(Outstation_Info[idx].addr, 10) + "  Input Dialog";
                    // The grids bind straight to the outstation's tables, so values the timer
                    // writes show up without further code.
                    Slave_Form2[idx].dataGridView_di.DataSource = Outstation_Info[idx].discretes_input_table;
                    Slave_Form2[idx].dataGridView_ai.DataSource = Outstation_Info[idx].input_registers_table;
                    Slave_Form2[idx].Show();

                    Slave_Window[idx] = new ToolStripMenuItem();
                    Slave_Window[idx].Text = "Outstation " + System.Convert.ToString(Outstation_Info[idx].addr, 10);
                    Slave_Window[idx].Click += Slave_Window_Click;
                    this.toolStripMenuItem_Windows.DropDownItems.Add(Slave_Window[idx]);

                    if (Outstation_Info[idx].holding_registers.Count != 0)
                    {
                        Slave_Output[idx] = new ToolStripMenuItem();
                        Slave_Output[idx].Text = "Outstation " + System.Convert.ToString(Outstation_Info[idx].addr, 10);
                        Slave_Output[idx].Click += Slave_Output_Click;
                        this.toolStripMenuItem_Output.DropDownItems.Add(Slave_Output[idx]);
                    }
                    status_table.Rows.Add(System.Convert.ToString(Outstation_Info[idx].addr, 10), "0");
                }
                Status_Form.Show();
            }
            catch (Exception ex)
            {
                // Shows the full exception text. This covers non-numeric fields, lines too short
                // for Substring, more than 32 kept outstations and file errors.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// A closed non-modal form is disposed, so a new window is built and rebound to
        /// status_table on every click.
        /// </summary>
        private void toolStripMenuItem_status_Click(object sender, EventArgs e)
        {
            Status_Form.Dispose();
            Status_Form = new Form4();
            Status_Form.dataGridView_Status.DataSource = status_table;
            Status_Form.Show();
        }
        /// <summary>
        /// Finds the clicked item by reference. Its slot i is also the outstation's list position,
        /// so the rebuilt window binds to that outstation's existing tables and shows values
        /// polling has already written.
        /// </summary>
        private void Slave_Window_Click(object sender, EventArgs e)
        {
            int i = 0;
            for (i = 0; i < Slave_Window.Length; i++)
            {
                if (sender == Slave_Window[i])
                {
                    Slave_Form2[i].Dispose();
                    Slave_Form2[i] = new Form2();
                    Slave_Form2[i].MdiParent = this;
                    Slave_Form2[i].Text = "Outstation " + System.Convert.ToString(Outstation_Info[i].addr, 10) + "  Input Dialog";
                    Slave_Form2[i].dataGridView_di.DataSource = Outstation_Info[i].discretes_input_table;
                    Slave_Form2[i].dataGridView_ai.DataSource = Outstation_Info[i].input_registers_table;
                    Slave_Form2[i].Show();
                }
            }
        }
        /// <summary>
        /// Each click replaces that slot's output window with a new Form3. The form gets a copy of
        /// the outstation struct (its lists and tables are still shared objects), the endpoint and
        /// the connected client. The Output menu is enabled only by Connect, so Host_IP and
        /// Modbus_Client are set by then.
        /// </summary>
        private void Slave_Output_Click(object sender, EventArgs e)
        {
            int i = 0;
            for (i = 0; i < Slave_Output.Length; i++)
            {
                if (sender == Slave_Output[i])
                {
                    if (Output_Form3[i] != null)
                        Output_Form3[i].Dispose();
                    Output_Form3[i] = new Form3(Outstation_Info[i], Host_IP, Modbus_Client);
                    Output_Form3[i].MdiParent = this;
                    Output_Form3[i].Text = "Outstation " + System.Convert.ToString(Outstation_Info[i].addr, 10) + "  Output Dialog";
                    Output_Form3[i].Show();
                }
            }
        }


        /// <summary>
        /// Connects to the imported IP on port 502. Any failure, including a blank or unparsable IP
        /// when nothing was imported, shows the error and exits the application.
        /// </summary>
        private void toolStripMenuItem_Connect_Click(object sender, EventArgs e)
        {
            try
            {
                Host_IP = new IPEndPoint(IPAddress.Parse(str_Modbus_IP), 502);
                Modbus_Client = new TcpClient();
                Modbus_Client.Connect(Host_IP);
            }
            catch (SocketException ex)
            {
                MessageBox.Show(ex.Message, "Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
                return;
            }
            // On success Import and Connect are disabled, so the tables and cursors the timer uses
            // cannot be replaced while polling runs. Starting the 1000 ms timer begins the cycle
            // at read_flag's current step.
            toolStripMenuItem_Import.Enabled = false;
            toolStripMenuItem_Connect.Enabled = false;
            toolStripMenuItem_Disconnect.Enabled = true;
            toolStripMenuItem_status.Enabled = true;
            toolStripMenuItem_Output.Enabled = true;
            toolStripMenuItem_Windows.Enabled = true;
            timer1.Enabled = true;
        }

        /// <summary>
        /// Stops polling, rewinds the cycle to step 0 and zeroes RxTxMutex.Mut so the next Connect
        /// can send at once even if a reply was outstanding, then closes the client. The resume
        /// cursors and references keep their values. A failure here also exits the application.
        /// </summary>
        private void toolStripMenuItem_Disconnect_Click(object sender, EventArgs e)
        {
            try
            {
                toolStripMenuItem_Import.Enabled = true;
                toolStripMenuItem_Connect.Enabled = true;
                toolStripMenuItem_Disconnect.Enabled = false;
                toolStripMenuItem_status.Enabled = false;
                toolStripMenuItem_Output.Enabled = false;
                toolStripMenuItem_Windows.Enabled = false;

                timer1.Enabled = false;
                read_flag = 0;
                RxTxMutex.Mut = 0;
                Modbus_Client.Close();
            }
            catch (SocketException ex)
            {
                MessageBox.Show(ex.Message, "Disconnect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Disconnect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Runs one step of the polling cycle per tick, on the UI thread. Before each send, a
        /// nonzero RxTxMutex.Mut makes the tick return without changing read_flag, so the same send
        /// is retried next tick. A send increments Mut and the matching receive decrements it. The
        /// receive call blocks, so the window stops responding until data or an error arrive. Any
        /// exception stops the timer.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            int start_byte_addr = 6;
            // Modbus TCP request template: transaction id bytes 01 02, protocol 0, length 6, unit
            // id 1, then the function code, starting reference and quantity, each 16-bit
            // big-endian. start_byte_addr 6 points at the unit id. The reply uses the same
            // offsets: unit id at 6, function code at 7, byte count at 8 and data from 9.
            byte[] ri = new byte[12] { 0x01, 0x02,
                                        0x00, 0x00,
                                        0x00, 0x06, // next 6 bytes follow
                                        0x01, //unit id
                                        0x00,//function code
                                        0x00, 0x00,
                                        0x00, 0x00};
            // A 2000-bit discrete reply needs 9 + 250 bytes, and a 125-register reply also needs 9
            // + 250, so 2100 bytes is more than either reply needs.
            byte[] rdata = new byte[2100];
            // The clock in the status bar is refreshed every tick, whichever step runs.
            toolStripStatusLabel_time.Text = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
            try
            {
                switch (read_flag)
                {
                    case 0:
                        // Step 0 reads input registers (function 0x04) from reference 0 with
                        // quantity 0x20, which is 32. Register i of the reply holds the status of
                        // the i-th outstation in Outstation_Info.
                        ri[start_byte_addr + 1] = 0x04;
                        ri[start_byte_addr + 2] = 0x00;
                        ri[start_byte_addr + 3] = 0x00;
                        ri[start_byte_addr + 4] = 0x00;
                        ri[start_byte_addr + 5] = 0x20;
                        if (RxTxMutex.Mut != 0)
                            return;

                        // Mut is raised before sending, and read_flag advances only after a
                        // successful send.
                        RxTxMutex.Mut++;
                        Modbus_Client.Client.SendTo(ri, Host_IP);
                        read_flag = 1;
                        break;
                    case 1:
                        EndPoint ep1 = Host_IP;
                        // Step 1. Only replies from unit 1 are parsed. 0x84 is the exception form
                        // of 0x04, with the code in byte 8. Whatever the reply holds, the cycle
                        // moves on to step 2.
                        Modbus_Client.Client.ReceiveFrom(rdata, ref ep1);
                        RxTxMutex.Mut--;
                        if (rdata[start_byte_addr] == 1)
                        {
                            if (rdata[start_byte_addr + 1] == (0x84))
                            {
                                toolStripStatusLabel_status.Text = "Status Command Fail, Code 0x" + rdata[start_byte_addr + 2].ToString("X2")
                                                                    + ", " + Modbus_Error[rdata[start_byte_addr + 2] - 1];
                            }
                            else if (rdata[start_byte_addr + 1] == 0x04)
                            {
                                int i;
                                int rdata_start_scan = start_byte_addr + 3;
                                toolStripStatusLabel_status.Text = "Status Response OK";
                                for (i = 0; i < Outstation_Info.Count; i++)
                                {
                                    _outstation_information_block ob = Outstation_Info[i];
                                    // Register i starts at byte 9 + 2i, and + 1 takes its low byte
                                    // because Modbus registers are big-endian. The third
                                    // outstation (i = 2) reads byte 14.
                                    ob.status_flag = rdata[rdata_start_scan + (i * 2) + 1];

                                    // List entries are structs, so the changed copy must be stored
                                    // back for status_flag to persist.
                                    Outstation_Info[i] = ob;

                                    // Row i of status_table belongs to Outstation_Info[i], since
                                    // both were filled in the same loop at import.
                                    status_table.Rows[i][1] = ob.status_flag;
                                }
                            }
                            else
                                toolStripStatusLabel_status.Text = "Unknown Function Code 0x" + rdata[start_byte_addr + 1].ToString("X2");
                        }
                        read_flag = 2;
                        break;
                    case 2:
                        // Step 2 wraps to reference 0 once the whole range has been read, and caps
                        // a request at 2000 bits, the Modbus limit for reading discrete inputs. So
                        // 4500 discrete points are read as 2000, 2000 and 500 over three
                        // request/reply pairs.
                        if (di_ref >= modbus_di_cnt)
                            di_ref = 0;
                        if ((modbus_di_cnt - di_ref) > 2000)
                            di_cnt = 2000;
                        else
                            di_cnt = (short)(modbus_di_cnt - di_ref);
                        if (di_cnt > 0)
                        {
                            updating_dicnt = 0;
                            // Function 0x02 (read discrete inputs) starts at di_ref for di_cnt
                            // bits. updating_dicnt was zeroed just above to count bits used from
                            // this reply.
                            ri[start_byte_addr + 1] = 0x02;
                            ri[start_byte_addr + 2] = (byte)((di_ref >> 8) & 0xFF);
                            ri[start_byte_addr + 3] = (byte)((di_ref >> 0) & 0xFF);
                            ri[start_byte_addr + 4] = (byte)((di_cnt >> 8) & 0xFF);
                            ri[start_byte_addr + 5] = (byte)((di_cnt >> 0) & 0xFF);
                            if (RxTxMutex.Mut != 0)
                                return;

                            RxTxMutex.Mut++;
                            Modbus_Client.Client.SendTo(ri, Host_IP);
                        }
                        // The step advances even when nothing was sent, so with no discretes
                        // configured step 3 sees di_cnt 0 and goes straight to step 4.
                        read_flag = 3;
                        break;
                    case 3:
                        if (di_cnt == 0)
                        {
                            read_flag = 4;
                            break;
                        }

                        EndPoint epdi = Host_IP;
                        // Step 3. If the reply's unit id is not 1, read_flag stays 3 and the next
                        // tick receives again.
                        Modbus_Client.Client.ReceiveFrom(rdata, ref epdi);
                        RxTxMutex.Mut--;
                        if (rdata[start_byte_addr] == 1)
                        {
                            // 0x82 is the exception form of 0x02. The error goes to the status bar
                            // and polling moves on to input registers.
                            if (rdata[start_byte_addr + 1] == (0x82))
                            {
                                toolStripStatusLabel_status.Text = "Discretes Input Command Fail, Code 0x" + rdata[start_byte_addr + 2].ToString("X2")
                                                                    + ", Ref 0x" + di_ref.ToString("X4") + ", Cnt 0x" + di_cnt.ToString("X4")
                                                                    + ", " + Modbus_Error[rdata[start_byte_addr + 2] - 1];
                                read_flag = 4;
                            }
                            else if (rdata[start_byte_addr + 1] == 0x02)
                            {
                                // Unpacks reply bits LSB first from byte 9, one bit per configured
                                // point in file order across outstations. Decoding resumes at
                                // updating_slave, updating_ch and updating_startdi and writes 1 or
                                // 0 into the Value column at updating_dirows.
                                int i;
                                int rdata_start_scan = start_byte_addr + 3;
                                toolStripStatusLabel_status.Text = "Discretes Input Response OK";
                                for (i = updating_slave; i < Outstation_Info.Count; i++)
                                {
                                    _outstation_information_block ob = Outstation_Info[i];
                                    // An outstation with no discrete entries is skipped without
                                    // touching the cursors.
                                    if (ob.discretes_input.Count != 0)
                                    {
                                        int j;
                                        for (j = updating_ch; j < ob.discretes_input.Count; j++)
                                        {
                                            for (int k = updating_startdi; k < ob.discretes_input[j].amount; k++)
                                            {
                                                // Reset on every iteration so only the first point
                                                // after a resume starts mid-entry. The check below
                                                // runs before the point is decoded, so an unused
                                                // point k is saved and the next reply starts with
                                                // it.
                                                updating_startdi = 0;
                                                if (updating_dicnt >= di_cnt)
                                                {
                                                    updating_startdi = k;
                                                    break;
                                                }

                                                // For example, a data byte 0x05 gives 1, 0, 1, 0, 0,
                                                // 0, 0, 0 for eight successive points.
                                                if (((rdata[rdata_start_scan + updating_byte] >> updating_bit) & 1) == 1)
                                                    ob.discretes_input_table.Rows[updating_dirows++][2] = 1;
                                                else
                                                    ob.discretes_input_table.Rows[updating_dirows++][2] = 0;
                                                updating_dicnt++;

                                                // After bit 7 decoding moves to the next byte, so
                                                // the reply's ninth bit is bit 0 of byte 10.
                                                updating_bit++;
                                                if (updating_bit >= 8)
                                                {
                                                    updating_bit = 0;
                                                    updating_byte++;
                                                }
                                            }
                                            // This reply is used up. If it reached the end of the
                                            // range, every cursor resets for a fresh pass and
                                            // polling moves to registers.
                                            if (updating_dicnt >= di_cnt)
                                            {
                                                if (((di_ref + di_cnt) >= modbus_di_cnt))
                                                {
                                                    di_ref = 0;
                                                    di_cnt = 0;
                                                    updating_bit = 0;
                                                    updating_byte = 0;
                                                    updating_startdi = 0;
                                                    updating_dirows = 0;
                                                    updating_ch = 0;
                                                    updating_slave = 0;
                                                    read_flag = 4;
                                                }
                                                else
                                                {
                                                    // Otherwise the next request starts right after this
                                                    // one, e.g. 2000 after a first chunk of 2000.
                                                    // updating_dirows is kept so rows continue where
                                                    // they stopped.
                                                    di_ref += di_cnt;
                                                    // A zero updating_startdi means the entry ended
                                                    // exactly with the reply, so the next reply starts
                                                    // at the following entry. Otherwise it continues
                                                    // inside this entry.
                                                    if (updating_startdi == 0)
                                                        updating_ch = j + 1;
                                                    else
                                                        updating_ch = j;
                                                    updating_slave = i;
                                                    updating_byte = 0;
                                                    updating_bit = 0;
                                                    read_flag = 2;
                                                }
                                                Outstation_Info[i] = ob;
                                                // Forcing i past the end leaves both loops after the
                                                // write-back, so the per-outstation cleanup below is
                                                // skipped.
                                                i = Outstation_Info.Count;
                                                break;
                                            }
                                        }
                                        // When all of this outstation's entries finished inside
                                        // this reply, the row and entry cursors return to 0 for
                                        // the next outstation's own table.
                                        if (j >= ob.discretes_input.Count)
                                        {
                                            if (updating_startdi == 0)
                                            {
                                                updating_dirows = 0;
                                                updating_ch = 0;
                                            }
                                        }
                                        if (i < Outstation_Info.Count)
                                            Outstation_Info[i] = ob;
                                    }
                                }
                            }
                            else
                            {
                                toolStripStatusLabel_status.Text = "Unknown Function Code 0x" + rdata[start_byte_addr + 1].ToString("X2");
                                read_flag = 4;
                            }
                        }
                        break;
                    case 4:
                        // Step 4 works like step 2 for input registers, with each request capped
                        // at 125 registers, the Modbus limit for function 0x04.
                        if (ai_ref >= modbus_ai_cnt)
                            ai_ref = 0;
                        if ((modbus_ai_cnt - ai_ref) > 125)
                            ai_cnt = 125;
                        else
                            ai_cnt = (short)(modbus_ai_cnt - ai_ref);
                        if (ai_cnt > 0)
                        {
                            // Register references are offset by 32, past the 32 status registers
                            // read in step 0, so ai_ref 0 requests reference 0x0020.
                            UInt16 ReadRef = (UInt16)(ai_ref + 32);
                            ri[start_byte_addr + 1] = 0x04;
                            ri[start_byte_addr + 2] = (byte)((ReadRef >> 8) & 0xFF);
                            ri[start_byte_addr + 3] = (byte)((ReadRef >> 0) & 0xFF);
                            ri[start_byte_addr + 4] = (byte)((ai_cnt >> 8) & 0xFF);
                            ri[start_byte_addr + 5] = (byte)((ai_cnt >> 0) & 0xFF);
                            if (RxTxMutex.Mut != 0)
                                return;
                            RxTxMutex.Mut++;
                            Modbus_Client.Client.SendTo(ri, Host_IP);
                        }
                        // As in step 2, the step advances even when nothing was sent, and step 5
                        // then sees ai_cnt 0 and moves on.
                        read_flag = 5;
                        break;
                    case 5:
                        if (ai_cnt == 0)
                        {
                            read_flag = 6;
                            break;
                        }
                        EndPoint epai = Host_IP;
                        // Step 5. A reply from any unit other than 1 leaves read_flag at 5, so the
                        // next tick receives again.
                        Modbus_Client.Client.ReceiveFrom(rdata, ref epai);
                        RxTxMutex.Mut--;
                        if (rdata[start_byte_addr] == 1)
                        {
                            // Exception reply: the code, reference and count go to the status bar,
                            // and the cycle finishes at step 6.
                            if (rdata[start_byte_addr + 1] == (0x84))
                            {
                                toolStripStatusLabel_status.Text = "Input Registers Command Fail, Code 0x" + rdata[start_byte_addr + 2].ToString("X2")
                                                                    + ", Ref 0x" + ai_ref.ToString("X4") + ", Cnt 0x" + ai_cnt.ToString("X4")
                                                                    + ", " + Modbus_Error[rdata[start_byte_addr + 2] - 1];
                                read_flag = 6;
                            }
                            else if (rdata[start_byte_addr + 1] == 0x04)
                            {
                                int i;
                                int rdata_start_scan = start_byte_addr + 3;
                                // Byte count of the reply. A point is decoded only while enough
                                // bytes remain for all of it, so no point is split across two
                                // replies.
                                int readbytecnt = rdata[start_byte_addr + 2];
                                toolStripStatusLabel_status.Text = "Input Registers Response OK";
                                for (i = updating_slave; i < Outstation_Info.Count; i++)
                                {
                                    _outstation_information_block ob = Outstation_Info[i];
                                    if (ob.input_registers.Count != 0)
                                    {
                                        int j;
                                        for (j = updating_ch; j < ob.input_registers.Count; j++)
                                        {
                                            int k;
                                            // inv is the number of registers per point of this
                                            // entry, and inv * 2 is its size in bytes.
                                            short inv = (short)GetGroupVariationLen(ob.input_registers[j].group, ob.input_registers[j].variation);
                                            for (k = updating_startai; k < ob.input_registers[j].amount; k++)
                                            {
                                                updating_startai = 0;
                                                // For example, a 125-register reply of group 30
                                                // variation 1 points (3 registers each) covers 41
                                                // points in 246 bytes. The 4 bytes left cannot hold
                                                // a 42nd point, so k is saved and step 4 runs again.
                                                // Since ai_ref has reached 123, the next request
                                                // starts at reference 155 with that point's first
                                                // register.
                                                if (readbytecnt >= (inv * 2))
                                                {
                                                    // The decoder returns the bytes it consumed, so
                                                    // updating_byte always points at the next point's
                                                    // first register in the reply data.
                                                    updating_byte += Process_Input_Register_to_AITable(ref ob, j, rdata, (rdata_start_scan + updating_byte));
                                                    readbytecnt -= (inv * 2);
                                                    ai_ref += inv;
                                                }
                                                else
                                                {
                                                    updating_startai = k;
                                                    break;
                                                }
                                            }
                                            // Point k did not fit, so the entry and outstation are
                                            // saved, the byte offset restarts, and step 4 requests
                                            // again from ai_ref. Rows continue from
                                            // updating_airows.
                                            if (k < ob.input_registers[j].amount)
                                            {
                                                updating_ch = j;
                                                updating_slave = i;
                                                updating_byte = 0;
                                                read_flag = 4;
                                                Outstation_Info[i] = ob;
                                                i = Outstation_Info.Count;
                                                break;
                                            }
                                            // The whole register range has been decoded, so every
                                            // cursor resets, the row cursor included, and the
                                            // cycle finishes at step 6. Setting j and i past their
                                            // ends skips the per-outstation cleanup.
                                            if (ai_ref >= modbus_ai_cnt)
                                            {
                                                ai_ref = 0;
                                                ai_cnt = 0;
                                                updating_startai = 0;
                                                updating_byte = 0;
                                                updating_ch = 0;
                                                updating_slave = 0;
                                                updating_airows = 0;
                                                read_flag = 6;
                                                Outstation_Info[i] = ob;
                                                i = Outstation_Info.Count;
                                                j = ob.input_registers.Count;
                                                break;
                                            }
                                        }
                                        // When this outstation's entries are finished, the row and
                                        // entry cursors return to 0 for the next outstation's own
                                        // table.
                                        if (j >= ob.input_registers.Count)
                                        {
                                            if (updating_startai == 0)
                                            {
                                                updating_airows = 0;
                                                updating_ch = 0;
                                            }
                                        }
                                        if (i < Outstation_Info.Count)
                                            Outstation_Info[i] = ob;
                                    }
                                }
                            }
                            else
                            {
                                // An unexpected function code is reported, and the cycle finishes
                                // without decoding.
                                toolStripStatusLabel_status.Text = "Unknown Function Code 0x" + rdata[start_byte_addr + 1].ToString("X2");
                                read_flag = 6;
                            }
                        }
                        break;
                    case 6:
                        // Step 6 only rewinds the cycle, so the status read is sent on the
                        // following tick.
                        read_flag = 0;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in a step lowers Mut and signals RxTxMutex.mre, stops the timer
                // and shows the message with the step number in the title. Polling stays stopped
                // until Connect enables the timer again.
                RxTxMutex.Mut--;
                RxTxMutex.mre.Set();
                timer1.Enabled = false;
                MessageBox.Show(ex.Message, "Reading Timer " + System.Convert.ToString(read_flag, 10), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


        }

    }
}
