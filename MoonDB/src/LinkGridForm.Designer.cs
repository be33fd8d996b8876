partial class LinkGridForm
{
    /// <summary>
    /// 必需的设计器变量。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.DataGridView dgvLinks;
    private SkinFramework.SkinningManager skinningManager1;
    private System.Windows.Forms.Button btnConfirm;
    private System.Windows.Forms.TextBox txtInfo;
    private System.Windows.Forms.GroupBox groupBox1;

    /// <summary>
    /// 清理所有正在使用的资源。
    /// </summary>
    /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// 设计器支持所需的方法
    /// </summary>
    private void InitializeComponent()
    {
        this.dgvLinks = new System.Windows.Forms.DataGridView();
        this.skinningManager1 = new SkinFramework.SkinningManager();
        this.btnConfirm = new System.Windows.Forms.Button();
        this.txtInfo = new System.Windows.Forms.TextBox();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        ((System.ComponentModel.ISupportInitialize)(this.dgvLinks)).BeginInit();
        this.groupBox1.SuspendLayout();
        this.SuspendLayout();
        // 
        // dgvLinks
        // 
        this.dgvLinks.Location = new System.Drawing.Point(6, 20);
        this.dgvLinks.Name = "dgvLinks";
        this.dgvLinks.Size = new System.Drawing.Size(348, 180);
        this.dgvLinks.TabIndex = 0;
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.dgvLinks);
        this.groupBox1.Location = new System.Drawing.Point(12, 12);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(360, 206);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop = false;
        // 
        // txtInfo
        // 
        this.txtInfo.Location = new System.Drawing.Point(12, 226);
        this.txtInfo.Name = "txtInfo";
        this.txtInfo.Size = new System.Drawing.Size(279, 21);
        this.txtInfo.TabIndex = 1;
        // 
        // btnConfirm
        // 
        this.btnConfirm.Location = new System.Drawing.Point(297, 224);
        this.btnConfirm.Name = "btnConfirm";
        this.btnConfirm.Size = new System.Drawing.Size(75, 23);
        this.btnConfirm.TabIndex = 2;
        this.btnConfirm.Text = "确定";
        this.btnConfirm.UseVisualStyleBackColor = true;
        // 
        // skinningManager1
        // 
        this.skinningManager1.DefaultSkin = SkinFramework.DefaultSkin.VIVIDBLUE;
        this.skinningManager1.ParentForm = this;
        // 
        // LinkGridForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(384, 259);
        this.Controls.Add(this.groupBox1);
        this.Controls.Add(this.txtInfo);
        this.Controls.Add(this.btnConfirm);
        this.Name = "LinkGridForm";
        ((System.ComponentModel.ISupportInitialize)(this.dgvLinks)).EndInit();
        this.groupBox1.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
