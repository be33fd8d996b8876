// A plain SQL Server stand-in for this project's tests and for the connection dialog of MoonDB:
// no SQL Server runs on these machines and no registry serves one. It speaks the TDS that Mono's
// System.Data.SqlClient speaks on 127.0.0.1, keeps one SQLite file per database and hands each
// statement to SQLite, and answers the SQL Server Browser request on UDP 127.0.0.1:1434.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main()
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "1433");
            string instance = ConfigurationManager.AppSettings["Instance"] ?? "MSSQLSERVER";
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "data");
            TdsServer server = new TdsServer(port, folder);
            server.Start();
            Browser browser = new Browser(instance, port);
            browser.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", data in " + folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
