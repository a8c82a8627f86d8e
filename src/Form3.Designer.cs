namespace DNP_211_Reader
{
    partial class Form3
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.DataGridView dataGridView_output;
        public System.Windows.Forms.Button button_Write;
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
            this.dataGridView_output = new System.Windows.Forms.DataGridView();
            this.button_Write = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_output)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView_output
            // 
            this.dataGridView_output.AllowUserToAddRows = false;
            this.dataGridView_output.AllowUserToDeleteRows = false;
            this.dataGridView_output.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView_output.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView_output.Location = new System.Drawing.Point(12, 12);
            this.dataGridView_output.Name = "dataGridView_output";
            this.dataGridView_output.RowHeadersVisible = false;
            this.dataGridView_output.Size = new System.Drawing.Size(476, 300);
            this.dataGridView_output.TabIndex = 0;
            // 
            // button_Write
            // 
            this.button_Write.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Write.Location = new System.Drawing.Point(398, 322);
            this.button_Write.Name = "button_Write";
            this.button_Write.Size = new System.Drawing.Size(90, 28);
            this.button_Write.TabIndex = 1;
            this.button_Write.Text = "&Write";
            this.button_Write.UseVisualStyleBackColor = true;
            this.button_Write.Click += new System.EventHandler(this.button_Write_Click);
            // 
            // Form3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 360);
            this.Controls.Add(this.button_Write);
            this.Controls.Add(this.dataGridView_output);
            this.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Form3";
            this.Text = "Output Dialog";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_output)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
