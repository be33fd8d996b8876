using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Moon.Orm;

// The library keeps its state in statics (DBFactory.DefaultDB, GlobalData, HttpContext.Current).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public class PageItem
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class JoinCustomer
{
    public int CustomerId { get; set; }
    public string CustomerName { get; set; }
}

public class JoinOrder
{
    public int OrderId { get; set; }
    public int OwnerId { get; set; }
    public decimal Amount { get; set; }
}

static class Support
{
    public static string ConnectionString(string name)
    {
        return ConfigurationManager.ConnectionStrings[name].ConnectionString;
    }

    public static string NewSqliteFile()
    {
        return Path.Combine(Path.GetTempPath(), "moontest-" + Guid.NewGuid().ToString("N") + ".db");
    }

    /// <summary>The request a web host would give: only its query string is read.</summary>
    public static void WebRequest(string query)
    {
        // Mono's System.Web puts in a configuration system that needs a real web host; the
        // process's own configuration (its app settings) is put back.
        FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        object saved = system.GetValue(null);
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", query), new HttpResponse(TextWriter.Null));
        system.SetValue(null, saved);
    }

    /// <summary>A field whose WHERE text is given as it is, as a user of an engine without brackets would.</summary>
    public static Field Where(string table, string field, string text)
    {
        Field f = new Field(field, false, table);
        f.WhereContent = text;
        return f;
    }

    public static int[] Ids(System.Collections.Generic.IEnumerable<PageItem> items)
    {
        return items.Select(i => i.Id).ToArray();
    }

    public static int[] Range(int from, int to)
    {
        return from >= to ? Enumerable.Range(to, from - to + 1).Reverse().ToArray() : Enumerable.Range(from, to - from + 1).ToArray();
    }
}
