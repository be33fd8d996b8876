/// <summary>
/// 保存连接:连接成功后的连接字符串与数据库名
/// </summary>
public sealed class ConnectionStore
{
    private string connectionString;
    private string databaseName;

    /// <summary>
    /// 保存连接字符串与数据库名
    /// </summary>
    public void Save(string connectionString, string databaseName)
    {
        // Each call overwrites both fields, so only the latest connection is kept.
        this.connectionString = connectionString;
        this.databaseName = databaseName;
    }
}
