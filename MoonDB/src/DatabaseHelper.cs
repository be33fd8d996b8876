/*
 * Reads a SQL Server connection string from appSettings and uses it in two ways. One is a probe
 * that reports whether a connection opens. The other lists database names through sp_databases; it
 * runs the probe first and returns an empty list when the probe fails.
 */
using MoonDB;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public sealed class DatabaseHelper
{
    public DatabaseHelper()
    {
    }

    /// <summary>
    /// 本机SQL Server的连接字符串(App.config中的LocalSqlServer)
    /// </summary>
    private static string LocalConnectionString
    {
        // The key is looked up on every access, and a missing key gives null, which makes Open
        // fail instead.
        get { return ConfigurationManager.AppSettings["LocalSqlServer"]; }
    }

    /// <summary>
    /// 本机的SQL Server是否应答
    /// </summary>
    public static bool IsLocalServerOnline()
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(LocalConnectionString))
            {
                conn.Open();
                return true;
            }
        }
        catch (SqlException)
        {
            // Only SqlException becomes false. Other exceptions, such as those from a missing or
            // malformed connection string, reach the caller.
            return false;
        }
    }

    /// <summary>
    /// 本机SQL Server的数据库名称;服务器不应答时为空
    /// </summary>
    public static List<string> GetDatabaseNames()
    {
        List<string> names = new List<string>();
        if (!IsLocalServerOnline())
        {
            return names;
        }
        // The probe has already opened and closed its own connection, so this is a second one, and
        // a failure on it is not caught here.
        using (SqlConnection conn = new SqlConnection(LocalConnectionString))
        {
            SqlCommand cmd = new SqlCommand("sp_databases", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            conn.Open();
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column 0 of each sp_databases row holds the database name.
                    names.Add(reader.GetString(0));
                }
            }
        }
        return names;
    }
}
