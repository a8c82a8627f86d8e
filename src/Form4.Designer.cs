namespace DNP_211_Reader
{
    partial class Form4
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.DataGridView dataGridView_Status;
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
            this.dataGridView_Status = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Status)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView_Status
            // 
            this.dataGridView_Status.AllowUserToAddRows = false;
            this.dataGridView_Status.AllowUserToDeleteRows = false;
            this.dataGridView_Status.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView_Status.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView_Status.Location = new System.Drawing.Point(0, 0);
            this.dataGridView_Status.Name = "dataGridView_Status";
            this.dataGridView_Status.ReadOnly = true;
            this.dataGridView_Status.RowHeadersVisible = false;
            this.dataGridView_Status.Size = new System.Drawing.Size(300, 300);
            this.dataGridView_Status.TabIndex = 0;
            // 
            // Form4
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 300);
            this.Controls.Add(this.dataGridView_Status);
            this.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Form4";
            this.Text = "Status";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Status)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
