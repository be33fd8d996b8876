/*
 * Builds a small dialog that shows the given text in its text box, keeps the given LinkHistory in
 * a field, and places itself beside the given parent form.
 */
using System;
using System.Windows.Forms;

using MoonDB;
using SkinFramework;

public sealed partial class LinkAddForm : Form
{
    #region 成员变量
    private LinkHistory infos;   //连接历史的信息
    #endregion

    #region 构造函数
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="InfoStr"></param>
    /// <param name="info"></param>
    public LinkAddForm(String InfoStr, LinkHistory info, Form fatherfrm)
    {
        this.MaximizeBox = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.InitializeComponent();
        this.txtUrlContent.Text = InfoStr;
        this.infos = info;
        // InitializeComponent leaves StartPosition at Manual, so this position holds: 300 pixels
        // right of the parent's left edge, at the same top.
        this.Location = new System.Drawing.Point(fatherfrm.Location.X + 300, fatherfrm.Location.Y);
    }
    #endregion
}
