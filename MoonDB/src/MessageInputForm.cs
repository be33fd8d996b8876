/*
 * A fixed-size dialog that shows the given text in a multiline box with a confirm button.
 * Maximizing is turned off before the designer controls are built.
 */
using System;
using System.Windows.Forms;

using SkinFramework;
using MoonDB;
using System.Data.SqlClient;

public sealed partial class MessageInputForm : Form
{
    #region 构造函数
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="InfoStr"></param>
    public MessageInputForm(String InfoStr)
    {
        this.MaximizeBox = false;
        this.InitializeComponent();
        this.txtErrorInfo.Text = InfoStr;
    }
    #endregion
}
