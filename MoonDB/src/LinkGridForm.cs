/*
 * Holds one process-wide grid window. The static constructor creates it the first time the type is
 * used, and Instance always returns that same object. The private constructor keeps other code
 * from making more.
 */
using System.Windows.Forms;

using MoonDB;
using SkinFramework;

/// <summary>
/// 连接记录的表格窗体
/// </summary>
public sealed partial class LinkGridForm : Form
{
    #region 成员变量

    /// <summary>
    /// 唯一实例
    /// </summary>
    private static LinkGridForm instance;

    private long linkId;
    private string linkName;
    private string linkValue;
    #endregion

    #region 构造函数
    private LinkGridForm()
    {
        this.MaximizeBox = false;
        // TopMost keeps this window above non-topmost windows, even while another form has focus.
        this.TopMost = true;
        this.InitializeComponent();
    }

    static LinkGridForm()
    {
        instance = new LinkGridForm();
    }

    /// <summary>
    /// 唯一实例
    /// </summary>
    public static LinkGridForm Instance
    {
        get { return instance; }
    }
    #endregion
}
