/*
 * Checks the WHERE text that Field builds by running it on a real SQLite file. Each test builds a
 * condition on the Id, Name or Other column. Rows splices that condition's WhereContent into a
 * SELECT and returns the matching ids in ascending order, so every assertion compares against the
 * seeded rows. Dispose removes the file afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Moon.Orm;
using Xunit;

/// <summary>
/// The WHERE text that Field builds, run on SQLite through the library with DBFactory.DefaultDB
/// set as a user would. FieldItem holds ids 1..5 named a, b, c, o'k, e.
/// </summary>
public class FieldTests : IDisposable
{
    /// <summary>
    /// A new temporary file for each instance. xUnit makes one instance per test, so each test
    /// starts from the same five rows.
    /// </summary>
    private readonly string file = Support.NewSqliteFile();
    private readonly DB db;
    private readonly Field id = new Field("Id", true, "FieldItem");
    private readonly Field name = new Field("Name", false, "FieldItem");

    public FieldTests()
    {
        db = new SQLITE("Data Source=" + file);
        DBFactory.DefaultDB = db;
        db.ExecuteOneSql("CREATE TABLE FieldItem(Id INTEGER PRIMARY KEY, Name TEXT, Other INTEGER)");
        // The doubled quote stores the name o'k. The In and LIKE tests use it to check that a
        // quote inside a value stays part of that value.
        db.ExecuteOneSql("INSERT INTO FieldItem VALUES (1, 'a', 1), (2, 'b', 0), (3, 'c', 3), (4, 'o''k', 0), (5, 'e', 5)");
    }

    public void Dispose()
    {
        File.Delete(file);
    }

    private long[] Rows(Field condition)
    {
        // The cast to long expects the provider to return the Id column as a 64-bit integer. ORDER
        // BY Id keeps the arrays comparable with the expected ones.
        return db.GetDataTable("SELECT Id FROM FieldItem WHERE " + condition.WhereContent + " ORDER BY Id").Rows.Cast<DataRow>().Select(r => (long)r[0]).ToArray();
    }

    [Fact]
    public void NumericComparisonsSelectTheirRows()
    {
        Assert.Equal(new long[] { 3 }, Rows(id.Equal(3)));
        Assert.Equal(new long[] { 3 }, Rows(id.Equal(3L)));
        Assert.Equal(new long[] { 1, 2, 4, 5 }, Rows(id.NotEqual(3)));
        Assert.Equal(new long[] { 4, 5 }, Rows(id.BiggerThan(3)));
        Assert.Equal(new long[] { 1, 2 }, Rows(id.SmallerThan(3)));
        Assert.Equal(new long[] { 3, 4, 5 }, Rows(id.BiggerThanOrEqual(3)));
        Assert.Equal(new long[] { 1, 2, 3 }, Rows(id.SmallerThanOrEqual(3)));
        // The overloads given DatabasesType.SQLITE must select the same rows as those without it.
        Assert.Equal(new long[] { 4, 5 }, Rows(id.BiggerThan(3, DatabasesType.SQLITE)));
        Assert.Equal(new long[] { 1, 2 }, Rows(id.SmallerThan(3, DatabasesType.SQLITE)));
        Assert.Equal(new long[] { 3, 4, 5 }, Rows(id.BiggerThanOrEqual(3, DatabasesType.SQLITE)));
        Assert.Equal(new long[] { 1, 2, 3 }, Rows(id.SmallerThanOrEqual(3, DatabasesType.SQLITE)));
    }

    [Fact]
    public void ComparingAndAddingTwoFieldsUsesBothColumns()
    {
        Field other = new Field("Other", false, "FieldItem");
        Assert.Equal(new long[] { 1, 3, 5 }, Rows(id.Equal(other)));
        Assert.Equal(new long[] { 2, 4 }, Rows(id.NotEqual(other)));
        // Per-row sums are 1+1=2, 2+0=2, 3+3=6, 4+0=4 and 5+5=10, so only ids 3 and 5 exceed 5.
        Assert.Equal(new long[] { 3, 5 }, Rows((id + other).BiggerThan(5)));
    }

    [Fact]
    public void InTakesIntsLongsStringsAndASubquery()
    {
        Assert.Equal(new long[] { 1, 3 }, Rows(id.In(1, 3)));
        Assert.Equal(new long[] { 2, 5 }, Rows(id.In(2L, 5L)));
        Assert.Equal(new long[] { 2, 4 }, Rows(name.In("b", "o'k")));
        Assert.Equal(new long[] { 4, 5 }, Rows(id.In(id.SelectWhere(id.BiggerThan(3)))));
        // An empty list is refused when the condition is built, before any SQL runs.
        Assert.Throws<ArgumentException>(() => id.In(new int[0]));
    }

    [Fact]
    public void BetweenIncludesBothEnds()
    {
        Assert.Equal(new long[] { 2, 3, 4 }, Rows(id.Between(2, 4)));
        // In text order, b and c fall inside the range, while e and o'k sort after c.
        Assert.Equal(new long[] { 2, 3 }, Rows(name.Between("b", "c")));
    }

    [Fact]
    public void AndOrCombineTheirConditions()
    {
        Assert.Equal(new long[] { 2, 3 }, Rows(id.BiggerThan(1).And(id.SmallerThan(4))));
        Assert.Equal(new long[] { 2, 3 }, Rows(id.BiggerThan(1).AndWithBrackets(id.SmallerThan(4))));
        Assert.Equal(new long[] { 1, 5 }, Rows(id.SmallerThan(2).Or(id.BiggerThan(4))));
        Assert.Equal(new long[] { 1, 5 }, Rows(id.SmallerThan(2).OrWithBrackets(id.BiggerThan(4))));
    }

    [Fact]
    public void LikeMatchesKeepAQuotedValueAsOneValue()
    {
        Assert.Equal(new long[] { 4 }, Rows(name.ContainsString("'")));
        Assert.Equal(new long[] { 4 }, Rows(name.StartWithString("o'")));
        Assert.Equal(new long[] { 4 }, Rows(name.EndWithString("'k")));
    }

    [Fact]
    public void NotEqualNullSelectsTheRowsWithAValue()
    {
        db.ExecuteOneSql("INSERT INTO FieldItem VALUES (6, NULL, 6)");
        // In SQL a plain comparison with NULL is never true. This result therefore holds only if
        // the text for a null value tests that a value is present, so row 6 drops out.
        Assert.Equal(new long[] { 1, 2, 3, 4, 5 }, Rows(name.NotEqual(null)));
    }

    [Fact]
    public void AllWhereSelectsEveryRow()
    {
        Assert.Equal(new long[] { 1, 2, 3, 4, 5 }, Rows(Field.ALL_WHERE));
    }
}
