partial class LinkAddForm
{
    /// <summary>
    /// 必需的设计器变量。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private SkinFramework.SkinningManager skinningManager1;
    private System.Windows.Forms.Button btnConfirm;
    private System.Windows.Forms.TextBox txtUrlContent;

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
        this.skinningManager1 = new SkinFramework.SkinningManager();
        this.btnConfirm = new System.Windows.Forms.Button();
        this.txtUrlContent = new System.Windows.Forms.TextBox();
        this.SuspendLayout();
        // 
        // btnConfirm
        // 
        this.btnConfirm.Location = new System.Drawing.Point(197, 39);
        this.btnConfirm.Name = "btnConfirm";
        this.btnConfirm.Size = new System.Drawing.Size(75, 23);
        this.btnConfirm.TabIndex = 1;
        this.btnConfirm.Text = "确定";
        this.btnConfirm.UseVisualStyleBackColor = true;
        // 
        // txtUrlContent
        // 
        this.txtUrlContent.Location = new System.Drawing.Point(12, 12);
        this.txtUrlContent.Name = "txtUrlContent";
        this.txtUrlContent.Size = new System.Drawing.Size(260, 21);
        this.txtUrlContent.TabIndex = 0;
        // 
        // skinningManager1
        // 
        this.skinningManager1.DefaultSkin = SkinFramework.DefaultSkin.VIVIDBLUE;
        this.skinningManager1.ParentForm = this;
        // 
        // LinkAddForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(284, 74);
        this.Controls.Add(this.btnConfirm);
        this.Controls.Add(this.txtUrlContent);
        this.Name = "LinkAddForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
