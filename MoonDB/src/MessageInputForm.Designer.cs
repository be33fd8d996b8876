partial class MessageInputForm
{
    /// <summary>
    /// 必需的设计器变量。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Button btnConfirm;
    private System.Windows.Forms.TextBox txtErrorInfo;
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
        this.btnConfirm = new System.Windows.Forms.Button();
        this.txtErrorInfo = new System.Windows.Forms.TextBox();
        this.skinningManager1 = new SkinFramework.SkinningManager();
        this.SuspendLayout();
        // 
        // txtErrorInfo
        // 
        this.txtErrorInfo.Location = new System.Drawing.Point(12, 12);
        this.txtErrorInfo.Multiline = true;
        this.txtErrorInfo.Name = "txtErrorInfo";
        this.txtErrorInfo.Size = new System.Drawing.Size(260, 80);
        this.txtErrorInfo.TabIndex = 0;
        // 
        // btnConfirm
        // 
        this.btnConfirm.Location = new System.Drawing.Point(197, 98);
        this.btnConfirm.Name = "btnConfirm";
        this.btnConfirm.Size = new System.Drawing.Size(75, 23);
        this.btnConfirm.TabIndex = 1;
        this.btnConfirm.Text = "确定";
        this.btnConfirm.UseVisualStyleBackColor = true;
        // 
        // skinningManager1
        // 
        this.skinningManager1.DefaultSkin = SkinFramework.DefaultSkin.VIVIDBLUE;
        this.skinningManager1.ParentForm = this;
        // 
        // MessageInputForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(284, 133);
        this.Controls.Add(this.txtErrorInfo);
        this.Controls.Add(this.btnConfirm);
        this.Name = "MessageInputForm";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
