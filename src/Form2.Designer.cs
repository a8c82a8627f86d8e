namespace DNP_211_Reader
{
    partial class Form2
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.DataGridView dataGridView_di;
        public System.Windows.Forms.DataGridView dataGridView_ai;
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
            this.dataGridView_di = new System.Windows.Forms.DataGridView();
            this.dataGridView_ai = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_di)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_ai)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView_di
            // 
            this.dataGridView_di.AllowUserToAddRows = false;
            this.dataGridView_di.AllowUserToDeleteRows = false;
            this.dataGridView_di.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView_di.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView_di.Location = new System.Drawing.Point(12, 12);
            this.dataGridView_di.Name = "dataGridView_di";
            this.dataGridView_di.ReadOnly = true;
            this.dataGridView_di.RowHeadersVisible = false;
            this.dataGridView_di.Size = new System.Drawing.Size(676, 184);
            this.dataGridView_di.TabIndex = 0;
            // 
            // dataGridView_ai
            // 
            this.dataGridView_ai.AllowUserToAddRows = false;
            this.dataGridView_ai.AllowUserToDeleteRows = false;
            this.dataGridView_ai.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView_ai.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView_ai.Location = new System.Drawing.Point(12, 208);
            this.dataGridView_ai.Name = "dataGridView_ai";
            this.dataGridView_ai.ReadOnly = true;
            this.dataGridView_ai.RowHeadersVisible = false;
            this.dataGridView_ai.Size = new System.Drawing.Size(676, 200);
            this.dataGridView_ai.TabIndex = 1;
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 420);
            this.Controls.Add(this.dataGridView_ai);
            this.Controls.Add(this.dataGridView_di);
            this.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Form2";
            this.Text = "Input Dialog";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_di)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_ai)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
