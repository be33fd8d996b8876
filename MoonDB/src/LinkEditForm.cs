/*
 * Builds a confirm/cancel dialog that shows the given text in a grouped text box, keeps the given
 * LinkHistory, and opens 300 pixels right of the parent form's left edge.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;

using SkinFramework;
using MoonDB;

public sealed partial class LinkEditForm : Form
{

    #region 成员变量
    private LinkHistory infos;// 连接历史的信息
    #endregion

    #region 构造函数
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="InfoStr"></param>
    /// <param name="info"></param>
    public LinkEditForm(String InfoStr, LinkHistory info, Form fatherfrm)
    {
        this.MaximizeBox = false;
        this.InitializeComponent();
        this.txtErrorInfo.Text = InfoStr;
        this.infos = info;
        // The parent form must not be null, since its Location is read here.
        this.Location = new System.Drawing.Point(fatherfrm.Location.X + 300, fatherfrm.Location.Y);
    }
    #endregion


}
