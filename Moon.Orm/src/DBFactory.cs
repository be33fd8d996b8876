namespace Moon.Orm
{
    /// <summary>
    /// 默认数据库引擎与最近执行的SQL
    /// </summary>
    public static class DBFactory
    {
        /// <summary>
        /// 默认的数据库引擎,由调用者设置;Field与EntityBuilder使用它
        /// </summary>
        public static DB DefaultDB { get; set; }

        /// <summary>
        /// 最近一次调用所记录的SQL
        /// </summary>
        public static string CurrentSql { get; set; }
    }
}
