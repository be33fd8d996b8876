/*
 * Binds the shared test jobs of EngineJobs and ProcedureEngineJobs to SQLite, PostgreSQL, MySQL
 * and SQL Server. Each binding overrides the base class settings: the DB under test, the identity
 * column DDL, the parameter prefix, the paging SQL and the paging parameter names. The SQLite
 * class adds two tests of its own: one runs counts and paged reads inside a caller's open
 * transaction, the other writes a password-encrypted file from a separate application domain. The
 * server classes also supply a DB whose pool holds one connection and the DDL for the add_item and
 * items_from routines. The PostgreSQL class adds a test of output parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Moon.Orm;
using Xunit;

/// <summary>
/// Every test gets a new SQLite file from Support.NewSqliteFile, and xUnit calls Dispose after each
/// test to delete it, so no table outlives its test.
/// </summary>
public class SqliteEngineTests : EngineJobs, IDisposable
{
    private readonly string file = Support.NewSqliteFile();
    private readonly DB db;

    public SqliteEngineTests()
    {
        // The connection string names only the file and sets no password, which is why the query
        // at the end of the password test fails on the encrypted file.
        db = new SQLITE("Data Source=" + file);
    }

    public void Dispose()
    {
        File.Delete(file);
    }

    protected override DB Db { get { return db; } }
    protected override string IdentityKey { get { return "INTEGER PRIMARY KEY AUTOINCREMENT"; } }
    protected override string Parameter(int n) { return "@param" + n; }
    protected override string PagingSql { get { return "PageItem"; } }
    protected override string[] WebNames { get { return new[] { PageConst.PageIndex, PageConst.PageSize, PageConst.TotalCount }; } }
    protected override Field Condition { get { return Field.ALL_WHERE; } }

    [Fact]
    public void CountsAndPagesOnTheCallersConnectionSeeItsTransaction()
    {
        // Every call below is passed conn, so it runs on the same connection as the transaction.
        // Rolling back at the end leaves the file without a PageItem table.
        using (DbConnection conn = db.GetOpenDbConnection())
        {
            // The table too is only in the transaction: another connection does not find it.
            DbTransaction tran = conn.BeginTransaction();
            db.ExecuteOneSql("CREATE TABLE PageItem(Id " + IdentityKey + ", Name TEXT)", conn);
            for (int i = 1; i <= 25; i++)
            {
                db.ExecuteOneSql("INSERT INTO PageItem(Name) VALUES ('n" + i + "')", conn);
            }
            Assert.Equal(25L, Convert.ToInt64(db.GetFirstData("SELECT COUNT(*) FROM PageItem", conn)));
            Field pk = new Field("Id", true, "PageItem");
            // The table holds ids 1 to 25, so page 1 of size 10 in descending Id order must hold
            // ids 25 down to 16. This overload takes a Field condition, which for SQLite is
            // Field.ALL_WHERE.
            Assert.Equal(Support.Range(25, 16), Support.Ids(db.GetPagedListDesc<PageItem>(1, 10, pk, Condition, conn)));
            // This overload takes the PagingSql string instead, and must return the same page.
            Assert.Equal(Support.Range(25, 16), Support.Ids(db.GetPagedListDesc<PageItem>(1, 10, pk, PagingSql, conn)));
            tran.Rollback();
        }
    }

    [Fact]
    public void PasswordFilesAreWrittenEncrypted()
    {
        // A program whose config file sets DBPassword: an application domain of its own with that file.
        string config = file + ".config";
        // A domain reads appSettings from its own ConfigurationFile, so a new domain lets
        // DBPassword apply without touching the test host's configuration.
        File.WriteAllText(config, "<configuration><appSettings><add key=\"DBPassword\" value=\"moontest\" /></appSettings></configuration>");
        AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
        setup.ConfigurationFile = config;
        AppDomain program = AppDomain.CreateDomain("DBPassword", null, setup);
        try
        {
            // The callback takes no arguments, so the file path goes in, and the row count comes
            // back, through the domain's named data slots.
            program.SetData("file", file);
            program.DoCallBack(WriteRowsWithThePassword);
            // The count is a boxed long: the two rows inserted by the callback.
            Assert.Equal(2L, program.GetData("count"));
        }
        finally
        {
            // Unload sits in finally, so the domain and its temporary config file are removed even
            // when an assertion fails.
            AppDomain.Unload(program);
            File.Delete(config);
        }
        // A plain SQLite file begins with the 15 ASCII bytes "SQLite format 3". Different bytes
        // there show the file was written encrypted.
        Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 15));
        Assert.Throws<SQLiteException>(() => db.GetFirstData("SELECT COUNT(*) FROM PageItem"));
    }

    private static void WriteRowsWithThePassword()
    {
        // Static because DoCallBack needs a CrossAppDomainDelegate; its input arrives through
        // GetData rather than through a field.
        DB encrypted = new SQLITE((string)AppDomain.CurrentDomain.GetData("file"));
        encrypted.ExecuteOneSql("CREATE TABLE PageItem(Id INTEGER PRIMARY KEY, Name TEXT)");
        // One multi-row VALUES statement inserts both rows, and the INTEGER PRIMARY KEY column
        // numbers them.
        encrypted.ExecuteOneSql("INSERT INTO PageItem(Name) VALUES ('a'), ('b')");
        AppDomain.CurrentDomain.SetData("count", Convert.ToInt64(encrypted.GetFirstData("SELECT COUNT(*) FROM PageItem")));
    }
}

public class PostgreSqlEngineTests : ProcedureEngineJobs
{
    private readonly DB db = new PostgreSql(Support.ConnectionString("PostgreSql"));
    /// <summary>
    /// With one pooled connection and a two-second wait, a connection that is not given back makes
    /// the next open fail quickly instead of hanging.
    /// </summary>
    private readonly DB pool = new PostgreSql(Support.ConnectionString("PostgreSql") + ";Maximum Pool Size=1;Timeout=2");

    protected override DB Db { get { return db; } }
    protected override DB OneConnectionPool { get { return pool; } }
    protected override string IdentityKey { get { return "SERIAL PRIMARY KEY"; } }
    protected override string Parameter(int n) { return "@p" + n; }
    protected override string PagingSql { get { return "SELECT * FROM PageItem"; } }
    protected override string[] WebNames { get { return new[] { "startIndex", "endIndex", "sumCount" }; } }

    protected override string[] ProcedureDdl
    {
        get
        {
            // Both routines are SQL-language functions. items_from returns a table, so it can be
            // read like a query.
            return new[]
            {
                "CREATE OR REPLACE FUNCTION add_item(item_name VARCHAR) RETURNS void AS $$ INSERT INTO PageItem(Name) VALUES (item_name) $$ LANGUAGE sql",
                "CREATE OR REPLACE FUNCTION items_from(min_id INT) RETURNS TABLE(Id INT, Name VARCHAR) AS $$ SELECT * FROM PageItem WHERE Id >= min_id ORDER BY Id $$ LANGUAGE sql"
            };
        }
    }

    [Fact]
    public void ProceduresHandBackTheirOutputParameters()
    {
        CreateTables();
        Db.ExecuteOneSql("CREATE OR REPLACE FUNCTION item_total(item_name VARCHAR, OUT total BIGINT) AS $$ INSERT INTO PageItem(Name) VALUES (item_name); SELECT COUNT(*) FROM PageItem $$ LANGUAGE sql");
        // Each call gets its own output parameter, so the first call's value is not overwritten by
        // the second.
        DbParameter[] total = { P("total", null), P("total", null) };
        total[0].Direction = total[1].Direction = ParameterDirection.Output;
        // The two entry points differ in argument order and collection type: ExecuteProc takes the
        // name first and a Queue, ExecuteProWithNonQuery takes a List and the name last.
        Db.ExecuteProc("item_total", new Queue<DbParameter>(new[] { P("item_name", "a"), total[0] }));
        Db.ExecuteProWithNonQuery(new List<DbParameter> { P("item_name", "b"), total[1] }, "item_total");
        // The function inserts a row and then counts the table. This assumes PageItem starts
        // empty: 'a' gives a count of 1 and 'b' gives 2, and the BIGINT output comes back as long.
        Assert.Equal(new object[] { 1L, 2L }, total.Select(t => t.Value));
    }
}

public class MySqlEngineTests : ProcedureEngineJobs
{
    private readonly DB db = new MYSQL(Support.ConnectionString("MySql"));
    private readonly DB pool = new MYSQL(Support.ConnectionString("MySql") + ";Maximum Pool Size=1;Connection Timeout=2");

    protected override DB Db { get { return db; } }
    protected override DB OneConnectionPool { get { return pool; } }
    protected override string IdentityKey { get { return "INT AUTO_INCREMENT PRIMARY KEY"; } }
    protected override string Parameter(int n) { return "@mysql" + n; }
    protected override string PagingSql { get { return "FROM PageItem"; } }
    protected override string[] WebNames { get { return new[] { "DeptWebPageList_StartIndex", "DeptWebPageList_EndIndex", "DeptWebPageList_CurSumCount" }; } }

    protected override string[] ProcedureDdl
    {
        get
        {
            // MySQL has no CREATE OR REPLACE PROCEDURE, so each procedure is dropped first. The
            // single-statement bodies need no BEGIN/END or delimiter change.
            return new[]
            {
                "DROP PROCEDURE IF EXISTS add_item",
                "CREATE PROCEDURE add_item(IN item_name VARCHAR(20)) INSERT INTO PageItem(Name) VALUES (item_name)",
                "DROP PROCEDURE IF EXISTS items_from",
                "CREATE PROCEDURE items_from(IN min_id INT) SELECT * FROM PageItem WHERE Id >= min_id ORDER BY Id"
            };
        }
    }
}

public class MssqlEngineTests : ProcedureEngineJobs
{
    private readonly DB db = new MSSQL(Support.ConnectionString("MSSQL"));
    private readonly DB pool = new MSSQL(Support.ConnectionString("MSSQL") + ";Max Pool Size=1;Connect Timeout=2");

    protected override DB Db { get { return db; } }
    protected override DB OneConnectionPool { get { return pool; } }
    protected override string IdentityKey { get { return "INT IDENTITY(1,1) PRIMARY KEY"; } }
    protected override string Parameter(int n) { return "@P" + n; }
    protected override string PagingSql { get { return "SELECT * FROM PageItem"; } }
    protected override string[] WebNames { get { return new[] { "pagestart", "pageend", "sumcount" }; } }
    /// <summary>
    /// With IDENTITY(1,1) every Id is at least 1, so Id &gt; 0 selects every row.
    /// </summary>
    protected override Field Condition { get { return new Field("Id", true, "PageItem").BiggerThan(0); } }
    protected override string ProcedureParameter(string name) { return "@" + name; }

    protected override string[] ProcedureDdl
    {
        get
        {
            return new[]
            {
                "CREATE OR ALTER PROCEDURE add_item @item_name NVARCHAR(20) AS INSERT INTO PageItem(Name) VALUES (@item_name)",
                "CREATE OR ALTER PROCEDURE items_from @min_id INT AS SELECT * FROM PageItem WHERE Id >= @min_id ORDER BY Id"
            };
        }
    }
}
