namespace MoonDB
{
    /// <summary>
    /// 连接历史的信息,连接窗体持有它
    /// </summary>
    public class LinkHistory
    {
    }
}
