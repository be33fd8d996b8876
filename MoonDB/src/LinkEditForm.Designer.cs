partial class LinkEditForm
{
    /// <summary>
    /// 必需的设计器变量。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.TextBox txtErrorInfo;
    private System.Windows.Forms.Button btnConfirm;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.GroupBox groupBox1;
    private SkinFramework.SkinningManager skinningManager1;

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
        this.txtErrorInfo = new System.Windows.Forms.TextBox();
        this.btnConfirm = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.skinningManager1 = new SkinFramework.SkinningManager();
        this.groupBox1.SuspendLayout();
        this.SuspendLayout();
        // 
        // txtErrorInfo
        // 
        this.txtErrorInfo.Location = new System.Drawing.Point(6, 20);
        this.txtErrorInfo.Name = "txtErrorInfo";
        this.txtErrorInfo.Size = new System.Drawing.Size(248, 21);
        this.txtErrorInfo.TabIndex = 0;
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.txtErrorInfo);
        this.groupBox1.Location = new System.Drawing.Point(12, 12);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(260, 52);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop = false;
        // 
        // btnConfirm
        // 
        this.btnConfirm.Location = new System.Drawing.Point(116, 70);
        this.btnConfirm.Name = "btnConfirm";
        this.btnConfirm.Size = new System.Drawing.Size(75, 23);
        this.btnConfirm.TabIndex = 1;
        this.btnConfirm.Text = "确定";
        this.btnConfirm.UseVisualStyleBackColor = true;
        // 
        // btnCancel
        // 
        this.btnCancel.Location = new System.Drawing.Point(197, 70);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 2;
        this.btnCancel.Text = "取消";
        this.btnCancel.UseVisualStyleBackColor = true;
        // 
        // skinningManager1
        // 
        this.skinningManager1.DefaultSkin = SkinFramework.DefaultSkin.VIVIDBLUE;
        this.skinningManager1.ParentForm = this;
        // 
        // LinkEditForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(284, 105);
        this.Controls.Add(this.groupBox1);
        this.Controls.Add(this.btnConfirm);
        this.Controls.Add(this.btnCancel);
        this.Name = "LinkEditForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.ResumeLayout(false);
    }
}
