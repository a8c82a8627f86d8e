namespace DNP_211_Reader
{
    partial class Form1
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.MenuStrip menu_1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Import;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Connect;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Disconnect;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Windows;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Output;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_status;
        private System.Windows.Forms.StatusStrip statusStrip_modbus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_status;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_time;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_output;
        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menu_1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem_Import = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Connect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Disconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_status = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Output = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Windows = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.statusStrip_modbus = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_status = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_output = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_time = new System.Windows.Forms.ToolStripStatusLabel();
            this.menu_1.SuspendLayout();
            this.statusStrip_modbus.SuspendLayout();
            this.SuspendLayout();
            // 
            // menu_1
            // 
            this.menu_1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Import,
            this.toolStripMenuItem_Connect,
            this.toolStripMenuItem_Disconnect,
            this.toolStripMenuItem_status,
            this.toolStripMenuItem_Output,
            this.toolStripMenuItem_Windows});
            this.menu_1.Location = new System.Drawing.Point(0, 0);
            this.menu_1.Name = "menu_1";
            this.menu_1.Size = new System.Drawing.Size(765, 24);
            this.menu_1.TabIndex = 6;
            this.menu_1.Text = "menu_1";
            // 
            // toolStripMenuItem_Import
            // 
            this.toolStripMenuItem_Import.Name = "toolStripMenuItem_Import";
            this.toolStripMenuItem_Import.Size = new System.Drawing.Size(57, 20);
            this.toolStripMenuItem_Import.Text = "&Import";
            this.toolStripMenuItem_Import.Click += new System.EventHandler(this.toolStripMenuItem_Import_Click);
            // 
            // toolStripMenuItem_Connect
            // 
            this.toolStripMenuItem_Connect.Name = "toolStripMenuItem_Connect";
            this.toolStripMenuItem_Connect.Size = new System.Drawing.Size(66, 20);
            this.toolStripMenuItem_Connect.Text = "&Connect";
            this.toolStripMenuItem_Connect.Click += new System.EventHandler(this.toolStripMenuItem_Connect_Click);
            // 
            // toolStripMenuItem_Disconnect
            // 
            this.toolStripMenuItem_Disconnect.Name = "toolStripMenuItem_Disconnect";
            this.toolStripMenuItem_Disconnect.Size = new System.Drawing.Size(81, 20);
            this.toolStripMenuItem_Disconnect.Text = "&Disconnect";
            this.toolStripMenuItem_Disconnect.Click += new System.EventHandler(this.toolStripMenuItem_Disconnect_Click);
            // 
            // toolStripMenuItem_status
            // 
            this.toolStripMenuItem_status.Name = "toolStripMenuItem_status";
            this.toolStripMenuItem_status.Size = new System.Drawing.Size(53, 20);
            this.toolStripMenuItem_status.Text = "&Status";
            this.toolStripMenuItem_status.Click += new System.EventHandler(this.toolStripMenuItem_status_Click);
            // 
            // toolStripMenuItem_Output
            // 
            this.toolStripMenuItem_Output.Name = "toolStripMenuItem_Output";
            this.toolStripMenuItem_Output.Size = new System.Drawing.Size(91, 20);
            this.toolStripMenuItem_Output.Text = "&Output Form";
            // 
            // toolStripMenuItem_Windows
            // 
            this.toolStripMenuItem_Windows.Name = "toolStripMenuItem_Windows";
            this.toolStripMenuItem_Windows.Size = new System.Drawing.Size(71, 20);
            this.toolStripMenuItem_Windows.Text = "&Windows";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // statusStrip_modbus
            // 
            this.statusStrip_modbus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_status,
            this.toolStripStatusLabel_output,
            this.toolStripStatusLabel_time});
            this.statusStrip_modbus.Location = new System.Drawing.Point(0, 535);
            this.statusStrip_modbus.Name = "statusStrip_modbus";
            this.statusStrip_modbus.Size = new System.Drawing.Size(765, 22);
            this.statusStrip_modbus.TabIndex = 8;
            this.statusStrip_modbus.Text = "statusStrip1";
            // 
            // toolStripStatusLabel_status
            // 
            this.toolStripStatusLabel_status.Name = "toolStripStatusLabel_status";
            this.toolStripStatusLabel_status.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel_output
            // 
            this.toolStripStatusLabel_output.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.toolStripStatusLabel_output.Name = "toolStripStatusLabel_output";
            this.toolStripStatusLabel_output.Size = new System.Drawing.Size(715, 17);
            this.toolStripStatusLabel_output.Spring = true;
            // 
            // toolStripStatusLabel_time
            // 
            this.toolStripStatusLabel_time.Name = "toolStripStatusLabel_time";
            this.toolStripStatusLabel_time.Size = new System.Drawing.Size(35, 17);
            this.toolStripStatusLabel_time.Text = "Time";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(765, 557);
            this.Controls.Add(this.statusStrip_modbus);
            this.Controls.Add(this.menu_1);
            this.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menu_1;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Form1";
            this.Text = "DNP-211 Reader v1.02";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.menu_1.ResumeLayout(false);
            this.menu_1.PerformLayout();
            this.statusStrip_modbus.ResumeLayout(false);
            this.statusStrip_modbus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
