/*
 * Holds process-wide settings and constants: the SQL log switch and file, the folder for compiled
 * entity DLLs, code-generation characters, an appSettings key and the web-paging query-string
 * names. Both paths are computed once, when GlobalData is first used, from the application base
 * directory and this assembly's location.
 */
using System;
using System.IO;

namespace Moon.Orm
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// 是否记录SQL日志
        /// </summary>
        public static bool WRITE_LOG_ENABLED = false;

        /// <summary>
        /// SQL日志文件路径
        /// </summary>
        public static string LOG_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql.log");

        /// <summary>
        /// Moon.Orm.dll所在目录,动态编译的实体DLL也写在这里
        /// </summary>
        public static string AUTO_COMPLIE_DIRECTORY_PATH = Path.GetDirectoryName(typeof(GlobalData).Assembly.Location);
    }

    /// <summary>
    /// 生成代码时使用的字符
    /// </summary>
    public static class GlobalStr
    {
        /// <summary>
        /// newLine is always CRLF rather than Environment.NewLine, so generated code gets Windows
        /// line endings on every platform.
        /// </summary>
        public const string tab = "\t";
        public const string newLine = "\r\n";
        public const string space = " ";
    }

    /// <summary>
    /// 配置项名称
    /// </summary>
    public static class GlobalAttribute
    {
        /// <summary>
        /// MySql.Data.dll完整路径的appSettings键,与MYSQL读取的相同
        /// </summary>
        public const string MySqlProviderPathName = "MysqlAssemblyFile";
    }

    /// <summary>
    /// Web分页时QueryString中的参数名
    /// </summary>
    public static class PageConst
    {
        public const string PageIndex = "startIndex";
        public const string PageSize = "endIndex";
        public const string TotalCount = "sumCount";
    }
}
