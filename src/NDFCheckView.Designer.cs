namespace CalmeVia
{
    public partial class NDFCheckView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CertifiedNdfView = new System.Windows.Forms.DataGridView();
            this.label1 = new System.Windows.Forms.Label();
            this.NdfSn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.wl1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.wl2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.wl3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Date = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NdfCertBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.CertifiedNdfView)).BeginInit();
            this.SuspendLayout();
            // 
            // CertifiedNdfView
            // 
            this.CertifiedNdfView.AllowUserToAddRows = false;
            this.CertifiedNdfView.AllowUserToDeleteRows = false;
            this.CertifiedNdfView.AllowUserToResizeRows = false;
            this.CertifiedNdfView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.CertifiedNdfView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.CertifiedNdfView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NdfSn,
            this.wl1,
            this.wl2,
            this.wl3,
            this.Date});
            this.CertifiedNdfView.Location = new System.Drawing.Point(12, 16);
            this.CertifiedNdfView.Name = "CertifiedNdfView";
            this.CertifiedNdfView.Size = new System.Drawing.Size(455, 111);
            this.CertifiedNdfView.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(49, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(105, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "NDF Certified Values";
            // 
            // NdfSn
            // 
            this.NdfSn.HeaderText = "NDF SN";
            this.NdfSn.Name = "NdfSn";
            // 
            // wl1
            // 
            this.wl1.HeaderText = "WL 1";
            this.wl1.Name = "wl1";
            // 
            // wl2
            // 
            this.wl2.HeaderText = "WL 2";
            this.wl2.Name = "wl2";
            // 
            // wl3
            // 
            this.wl3.HeaderText = "WL 3";
            this.wl3.Name = "wl3";
            // 
            // Date
            // 
            this.Date.HeaderText = "Date Certified";
            this.Date.Name = "Date";
            // 
            // NdfCertBtn
            // 
            this.NdfCertBtn.Location = new System.Drawing.Point(473, 16);
            this.NdfCertBtn.Name = "NdfCertBtn";
            this.NdfCertBtn.Size = new System.Drawing.Size(133, 23);
            this.NdfCertBtn.TabIndex = 2;
            this.NdfCertBtn.Text = "Save Certified Data";
            this.NdfCertBtn.UseVisualStyleBackColor = true;
            // 
            // NDFCheckView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(604, 325);
            this.Controls.Add(this.NdfCertBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.CertifiedNdfView);
            this.Name = "NDFCheckView";
            this.Text = "NDFCheckView";
            ((System.ComponentModel.ISupportInitialize)(this.CertifiedNdfView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView CertifiedNdfView;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn NdfSn;
        private System.Windows.Forms.DataGridViewTextBoxColumn wl1;
        private System.Windows.Forms.DataGridViewTextBoxColumn wl2;
        private System.Windows.Forms.DataGridViewTextBoxColumn wl3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Date;
        private System.Windows.Forms.Button NdfCertBtn;
    }
}
