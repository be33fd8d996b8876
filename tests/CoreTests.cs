/*
 * Tests the library's standalone helpers without a database. The logger test changes static
 * GlobalData settings that other code also reads, so it saves them first and restores them in a
 * finally block, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Moon.Orm;
using Xunit;

public class CoreTests
{
    [Fact]
    public void LoggerAppendsOnlyWhenEnabled()
    {
        // GetTempFileName creates the file, so it is deleted at once. The first write, made while
        // logging is still off, must then leave no file.
        string log = Path.GetTempFileName();
        File.Delete(log);
        string path = GlobalData.LOG_PATH;
        GlobalData.LOG_PATH = log;
        try
        {
            Logger.WriteLog("SELECT 0");
            Assert.False(File.Exists(log));
            GlobalData.WRITE_LOG_ENABLED = true;
            Logger.WriteLog("SELECT 1");
            Logger.WriteLog("SELECT 2");
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("SELECT 1", lines[0]);
            Assert.EndsWith("SELECT 2", lines[1]);
        }
        finally
        {
            GlobalData.WRITE_LOG_ENABLED = false;
            GlobalData.LOG_PATH = path;
            File.Delete(log);
        }
    }

    [Fact]
    public void PageSumCountRoundsAPartialPageUp()
    {
        // With 10 per page, 20 rows give 2 pages and 25 rows give 3, because the last 5 rows still
        // need a page; 0 rows give 0 pages.
        Assert.Equal(2, new PagedData<object>(20, 10).PageSumCount);
        Assert.Equal(3, new PagedData<object>(25, 10).PageSumCount);
        Assert.Equal(0, new PagedData<object>(0, 10).PageSumCount);
    }

    [Fact]
    public void ValueObjectGivesTheExactTypeOrSaysWhy()
    {
        Assert.Equal(5, new ValueObject { Value = 5 }.To<int>());
        // To<T> takes only the exact boxed type. A boxed int does not convert to long, and the
        // message then says the query must select only one column.
        Assert.Contains("must select only one column", Assert.Throws<InvalidCastException>(() => new ValueObject { Value = 5 }.To<long>()).Message);
        Assert.Equal("Consulta no encontro datos.", Assert.Throws<InvalidCastException>(() => new ValueObject().To<int>()).Message);
    }

    [Fact]
    public void StringComparerIgnoresCaseAsADictionaryComparer()
    {
        Dictionary<string, int> map = new Dictionary<string, int>(new Moon.Orm.StringComparer());
        map["OrderId"] = 1;
        Assert.True(map.ContainsKey("ORDERID"));
        Assert.False(map.ContainsKey("Order"));
    }

    [Fact]
    public void WhereCheckerKeepsLegalTextAndEmptiesTheRest()
    {
        Assert.Equal("(Item.[Id] > 3)", WhereChecker.ToSafeString("(Item.[Id] > 3)"));
        // A statement separator is not trimmed away: the whole text is rejected and comes back
        // empty.
        Assert.Equal("", WhereChecker.ToSafeString("Id = 1; DROP TABLE Item"));
    }
}
