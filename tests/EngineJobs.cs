/*
 * Runs the same database checks on each engine. A subclass supplies the DB and the engine-specific
 * SQL pieces, and each test first rebuilds its tables through CreateTables, so ids start again at
 * 1. The checks cover plain SQL calls on fresh connections and on a caller's connection or
 * transaction, parameter binding, newest-first paging by position and by query string, and left
 * and right joins. ProcedureEngineJobs adds stored procedures and checks whether they hand their
 * pooled connection back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;
using Moon.Orm;
using Xunit;

/// <summary>
/// The jobs every engine shares, run once for each engine class that derives from this, on rows
/// the test inserts.
/// </summary>
public abstract class EngineJobs
{
    /// <summary>Positions asked for, and the ids expected, with ids 1..25.</summary>
    private static readonly int[][] Pages = { new[] { 1, 10, 25, 16 }, new[] { 11, 20, 15, 6 }, new[] { 21, 30, 5, 1 } };

    protected abstract DB Db { get; }

    /// <summary>The Id column that numbers the rows itself.</summary>
    protected abstract string IdentityKey { get; }

    /// <summary>How ExecuteSqlByParameters names the n-th value in this engine.</summary>
    protected abstract string Parameter(int n);

    /// <summary>What the SQL form of GetPagedListDesc takes for all of PageItem.</summary>
    protected abstract string PagingSql { get; }

    /// <summary>The query-string names of the web paging: start, end, total.</summary>
    protected abstract string[] WebNames { get; }

    /// <summary>
    /// The default condition keeps every PageItem row, since ids start at 1. It is virtual so an
    /// engine can build its own.
    /// </summary>
    protected virtual Field Condition
    {
        get { return Support.Where("PageItem", "Id", "Id > 0"); }
    }

    /// <summary>
    /// Dropping and recreating all three tables gives each test empty tables and a fresh identity
    /// count. The id assertions depend on that, such as the third insert returning 3.
    /// </summary>
    protected void CreateTables()
    {
        foreach (string table in new[] { "PageItem", "JoinCustomer", "JoinOrder" })
        {
            // IF EXISTS lets the first run succeed on a database that has none of these tables
            // yet.
            Db.ExecuteOneSql("DROP TABLE IF EXISTS " + table);
        }
        // IdentityKey fills in the engine's auto-numbering column text, so inserts can name only
        // the Name column.
        Db.ExecuteOneSql("CREATE TABLE PageItem(Id " + IdentityKey + ", Name TEXT)");
        Db.ExecuteOneSql("CREATE TABLE JoinCustomer(CustomerId INT PRIMARY KEY, CustomerName TEXT)");
        Db.ExecuteOneSql("CREATE TABLE JoinOrder(OrderId INT PRIMARY KEY, OwnerId INT, Amount DECIMAL(10,2))");
    }

    private void Fill25()
    {
        // One multi-row INSERT gives ids 1 to 25 in order, the range the Pages rows assume.
        Db.ExecuteOneSql("INSERT INTO PageItem(Name) VALUES " + string.Join(",", Enumerable.Range(1, 25).Select(i => "('n" + i + "')")));
    }

    [Fact]
    public void SqlCallsReturnTheRows()
    {
        CreateTables();
        // ExecuteOneSql returns the number of affected rows, which is 1 for a single-row insert.
        Assert.Equal(1, Db.ExecuteOneSql("INSERT INTO PageItem(Name) VALUES ('a')"));
        Db.ExecuteOneSql("INSERT INTO PageItem(Name) VALUES ('b')");
        // Convert.ToInt64 evens out the different types that engines return for COUNT(*).
        Assert.Equal(2L, Convert.ToInt64(Db.GetFirstData("SELECT COUNT(*) FROM PageItem")));
        using (DbDataReader reader = Db.GetDbDataReader("SELECT Name FROM PageItem ORDER BY Id"))
        {
            Assert.True(reader.Read());
            Assert.Equal("a", reader.GetString(0));
        }
        Assert.Equal(2, Db.GetDataSet("SELECT * FROM PageItem").Tables[0].Rows.Count);
        Assert.Equal("b", Db.GetDataTable("SELECT Name FROM PageItem WHERE Name = 'b'").Rows[0][0]);
        // The view filters and sorts in memory: the filter keeps both rows, and Name DESC puts b
        // before a.
        DataView view = Db.GetDataView("SELECT * FROM PageItem", "Name <> 'z'", "Name DESC", DataViewRowState.CurrentRows);
        Assert.Equal(new object[] { "b", "a" }, new[] { view[0]["Name"], view[1]["Name"] });
    }

    [Fact]
    public void SqlCallsOnACallersConnectionAndTransaction()
    {
        CreateTables();
        // Every call here gets the caller's open connection. The later reads still see the first
        // insert, and BeginTransaction still works, so none of the overloads may close that
        // connection.
        using (DbConnection conn = Db.GetOpenDbConnection())
        {
            Assert.Equal(1, Db.ExecuteOneSql("INSERT INTO PageItem(Name) VALUES ('a')", conn));
            Assert.Equal(1L, Convert.ToInt64(Db.GetFirstData("SELECT COUNT(*) FROM PageItem", conn)));
            using (DbDataReader reader = Db.GetDbDataReader("SELECT Name FROM PageItem", conn))
            {
                Assert.True(reader.Read());
                Assert.Equal("a", reader.GetString(0));
            }
            Assert.Equal(1, Db.GetDataSet("SELECT * FROM PageItem", conn).Tables[0].Rows.Count);
            Assert.Equal(1, Db.GetDataTable("SELECT * FROM PageItem", conn).Rows.Count);
            // A filter that matches nothing gives an empty view.
            Assert.Empty(Db.GetDataView("SELECT * FROM PageItem", "Name = 'z'", "Id", DataViewRowState.CurrentRows, conn));
            DbTransaction tran = conn.BeginTransaction();
            // The insert runs inside tran. A read through the same transaction sees 2 rows, and
            // after Rollback the connection sees only the 1 committed row.
            Db.ExecuteSqlByParameters(new Dictionary<string, object> { { "Name", "t" } }, "INSERT INTO PageItem(Name) VALUES (" + Parameter(1) + ")", tran, 0);
            Assert.Equal(2, Db.GetDataSet("SELECT * FROM PageItem", tran).Tables[0].Rows.Count);
            tran.Rollback();
            Assert.Equal(1L, Convert.ToInt64(Db.GetFirstData("SELECT COUNT(*) FROM PageItem", conn)));
        }
    }

    [Fact]
    public void ParameterizedStatementsBindTheValuesInOrder()
    {
        CreateTables();
        string insert = "INSERT INTO PageItem(Name) VALUES (" + Parameter(1) + ")";
        Db.ExecuteSqlByParameters(new Dictionary<string, object> { { "Name", "plain" } }, insert, false, 2);
        Db.ExecuteSqlByParameters(new Dictionary<string, object> { { "Name", "in transaction" } }, insert, true, 2);
        // With 1 as the last argument, the call returns the new row's id: 3, after the two earlier
        // inserts.
        object id = Db.ExecuteSqlByParameters(new Dictionary<string, object> { { "Name", "third" } }, insert, false, 1);
        Assert.Equal(3L, Convert.ToInt64(id));
        // Values bind by their order in the dictionary: Name fills the first placeholder and Id
        // the second. The next assertion shows row 1 renamed.
        Db.ExecuteSqlByParameters(new Dictionary<string, object> { { "Name", "renamed" }, { "Id", 1 } }, "UPDATE PageItem SET Name = " + Parameter(1) + " WHERE Id = " + Parameter(2), false, 2);
        Assert.Equal(new[] { "renamed", "in transaction", "third" }, Db.GetDataTable("SELECT Name FROM PageItem ORDER BY Id").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        // An empty dictionary leaves the placeholder without a value, and the call throws
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => Db.ExecuteSqlByParameters(new Dictionary<string, object>(), insert, false, 2));
    }

    [Fact]
    public void PagedListsComeNewestFirst()
    {
        CreateTables();
        Fill25();
        // The paging orders on this key, PageItem.Id, descending, so position 1 is the newest row.
        Field pk = new Field("Id", true, "PageItem");
        using (DbConnection conn = Db.GetOpenDbConnection())
        {
            foreach (int[] page in Pages)
            {
                // Each Pages row holds a start position, an end position, and the first and last
                // expected ids. For example, positions 21 to 30 over 25 rows give a short last
                // page, ids 5 down to 1.
                int[] expected = Support.Range(page[2], page[3]);
                // The same page must come back from the Field condition and from raw SQL, each
                // with and without the caller's connection.
                Assert.Equal(expected, Support.Ids(Db.GetPagedListDesc<PageItem>(page[0], page[1], pk, Condition)));
                Assert.Equal(expected, Support.Ids(Db.GetPagedListDesc<PageItem>(page[0], page[1], pk, Condition, conn)));
                Assert.Equal(expected, Support.Ids(Db.GetPagedListDesc<PageItem>(page[0], page[1], pk, PagingSql)));
                Assert.Equal(expected, Support.Ids(Db.GetPagedListDesc<PageItem>(page[0], page[1], pk, PagingSql, conn)));
            }
        }
    }

    [Fact]
    public void WebPagedListsTakeThePositionsFromTheQueryString()
    {
        CreateTables();
        Fill25();
        Field pk = new Field("Id", true, "PageItem");
        try
        {
            // The caller's connection is closed: the first call opens it.
            using (DbConnection conn = Db.GetDbConnection())
            {
                foreach (int[] page in Pages)
                {
                    int[] expected = Support.Range(page[2], page[3]);
                    // The first request also carries a total of 25 and the second leaves it out,
                    // so the paging must give the same ids whether or not the total is supplied.
                    string positions = WebNames[0] + "=" + page[0] + "&" + WebNames[1] + "=" + page[1];
                    Support.WebRequest(positions + "&" + WebNames[2] + "=25");
                    Assert.Equal(expected, Support.Ids(Db.GetWebPagedListDesc<PageItem>(pk, Condition, conn)));
                    Assert.Equal(expected, Support.Ids(Db.GetWebPagedListDesc<PageItem>(pk, Condition)));
                    Support.WebRequest(positions);
                    Assert.Equal(expected, Support.Ids(Db.GetWebPagedListDesc<PageItem>(pk, Condition)));
                    Assert.Equal(expected, Support.Ids(Db.GetWebPagedListDesc<PageItem>(pk, Condition, conn)));
                }
            }
        }
        finally
        {
            // HttpContext.Current is static and is set through Support.WebRequest, so it is
            // cleared here even when an assertion fails.
            HttpContext.Current = null;
        }
    }

    [Fact]
    public void JoinsFillBothSides()
    {
        CreateTables();
        Db.ExecuteOneSql("INSERT INTO JoinCustomer(CustomerId, CustomerName) VALUES (1, 'Ann'), (2, 'Bob')");
        // Order 12 has OwnerId 3, which matches no customer, and Bob has no orders. The left join
        // keeps Bob with a default OrderId of 0, and the right join keeps order 12 with no
        // customer name.
        Db.ExecuteOneSql("INSERT INTO JoinOrder(OrderId, OwnerId, Amount) VALUES (10, 1, 5.5), (11, 1, 7), (12, 3, 9)");
        Field on = Support.Where("JoinCustomer", "CustomerId", "JoinCustomer.CustomerId = JoinOrder.OwnerId");
        // The rows are sorted in memory before the comparisons, so the assertions do not depend on
        // the order the join returns them in.
        var left = Db.GetLeftJoinEntities<JoinCustomer, JoinOrder>(on, Field.ALL_WHERE, Field.ALL_FIELDS).OrderBy(j => j.Left.CustomerId).ThenBy(j => j.Right.OrderId).ToList();
        Assert.Equal(new[] { "Ann 10", "Ann 11", "Bob 0" }, left.Select(j => j.Left.CustomerName + " " + j.Right.OrderId));
        Assert.Equal(5.5m, left[0].Right.Amount);
        var right = Db.GetRightJoinEntities<JoinCustomer, JoinOrder>(on, Field.ALL_WHERE, Field.ALL_FIELDS).OrderBy(j => j.Right.OrderId).ToList();
        Assert.Equal(new[] { "Ann 10", "Ann 11", " 12" }, right.Select(j => j.Left.CustomerName + " " + j.Right.OrderId));
        // The unmatched right side keeps its own OwnerId of 3.
        Assert.Equal(3, right[2].Right.OwnerId);
    }
}

/// <summary>
/// The stored-procedure jobs, for the engines whose databases have them.
/// </summary>
public abstract class ProcedureEngineJobs : EngineJobs
{
    /// <summary>Creates add_item(name) and items_from(min_id) on PageItem.</summary>
    protected abstract string[] ProcedureDdl { get; }

    /// <summary>The engine on a pool of one connection, which waits two seconds for it.</summary>
    protected abstract DB OneConnectionPool { get; }

    /// <summary>
    /// An engine can override this to change the name a procedure parameter is given. The default
    /// returns the name unchanged.
    /// </summary>
    protected virtual string ProcedureParameter(string name)
    {
        return name;
    }

    protected DbParameter P(string name, object value)
    {
        // The command exists only to get a DbParameter of this engine's provider type from
        // CreateParameter.
        DbParameter parameter = Db.GetDbCommand("SELECT 1").CreateParameter();
        parameter.ParameterName = ProcedureParameter(name);
        parameter.Value = value;
        return parameter;
    }

    private Queue<DbParameter> Name(string value)
    {
        return new Queue<DbParameter>(new[] { P("item_name", value) });
    }

    private void CreateProcedures()
    {
        // The tables come first because the procedures refer to PageItem.
        CreateTables();
        foreach (string ddl in ProcedureDdl)
        {
            Db.ExecuteOneSql(ddl);
        }
    }

    [Fact]
    public void StoredProceduresRunWithTheirParameters()
    {
        CreateProcedures();
        // The four add_item calls run on a fresh connection, on the caller's connection, inside a
        // committed transaction and through the list form. They must store a to d in that order.
        Db.ExecuteProc("add_item", Name("a"));
        using (DbConnection conn = Db.GetOpenDbConnection())
        {
            Db.ExecuteProc("add_item", Name("b"), conn);
            DbTransaction tran = conn.BeginTransaction();
            Db.ExecuteProc("add_item", Name("c"), tran);
            tran.Commit();
        }
        Db.ExecuteProWithNonQuery(new List<DbParameter>(Name("d")), "add_item");
        Assert.Equal(new[] { "a", "b", "c", "d" }, Db.GetDataTable("SELECT Name FROM PageItem ORDER BY Id").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        // items_from(3) returns ids 3 and 4, and items_from(2) returns three rows, ids 2 to 4.
        Assert.Equal(new[] { 3, 4 }, Support.Ids(Db.ExecuteProToList<PageItem>(new List<DbParameter> { P("min_id", 3) }, "items_from")));
        Assert.Equal(3, Db.ExecuteProToDataSet(new List<DbParameter> { P("min_id", 2) }, "items_from").Tables[0].Rows.Count);
    }

    [Fact]
    public void ProceduresGiveTheirConnectionBack()
    {
        CreateProcedures();
        // The pool holds one connection, so the second pass can only get it if both calls gave it
        // back. A call that kept it would leave the next one waiting out the two-second limit.
        for (int i = 0; i < 2; i++)
        {
            OneConnectionPool.ExecuteProWithNonQuery(new List<DbParameter>(Name("a")), "add_item");
            OneConnectionPool.ExecuteProToDataSet(new List<DbParameter> { P("min_id", 1) }, "items_from");
        }
    }
}
