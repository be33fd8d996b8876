/*
 * Defines an empty form on the skinned base class. Its constructor only runs InitializeComponent,
 * which sets font-based autoscaling and an 800 by 600 client area between SuspendLayout and
 * ResumeLayout.
 */
using System.Windows.Forms;
using System.Data.SqlClient;

using SkinFramework;
using MoonDB;

public sealed partial class ContainerForm : SkinnedBaseForm
{
    #region 设计器区域
    /// <summary>
    /// 必需的设计器变量。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public ContainerForm()
    {
        this.InitializeComponent();
    }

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
        // base.Dispose runs on both paths, whatever disposing is.
        base.Dispose(disposing);
    }

    /// <summary>
    /// 设计器支持所需的方法
    /// </summary>
    private void InitializeComponent()
    {
        this.SuspendLayout();
        // 
        // ContainerForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(800, 600);
        this.Name = "ContainerForm";
        this.ResumeLayout(false);
    }
    #endregion
}
