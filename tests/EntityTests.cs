/*
 * Tests code generation on a new SQLite file per test. Three kinds are covered: generated getter
 * classes that fill entities from a query, entity classes compiled at run time from a SELECT's
 * columns and cached as DLLs under GlobalData.AUTO_COMPLIE_DIRECTORY_PATH, and entity builders
 * that read a schema and write source text. FieldDbTypeHelper tests fix how each engine's type
 * names map to a DbType, or to a type name given as text. The SQLite builders are built without a
 * DB and still list the tables of this test's file, which is also set as DBFactory.DefaultDB.
 * ServerBuilderTests repeats the builder checks on MySQL, PostgreSQL and SQL Server connections.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Moon.Orm;
using Moon.Orm.EntityBuilder;
using moontemp;
using Xunit;

/// <summary>
/// Generated getters, run-time entity code and entity source, on a SQLite file.
/// </summary>
public class EntityTests : IDisposable
{
    /// <summary>
    /// The SQLite column types INTEGER, TEXT and REAL come out as long, string and double in the
    /// compiled entities.
    /// </summary>
    private const string AutoSql = "SELECT Id, Name, Price FROM AutoItem";
    private readonly string file = Support.NewSqliteFile();
    private readonly DB db;

    public EntityTests()
    {
        db = new Moon.Orm.SQLITE("Data Source=" + file);
        // DefaultDB is static, so it points at whichever test's file was opened last.
        DBFactory.DefaultDB = db;
    }

    public void Dispose()
    {
        File.Delete(file);
    }

    private void CreateOrders()
    {
        db.ExecuteOneSql("CREATE TABLE Customers(CustomerID INT, Name TEXT)");
        db.ExecuteOneSql("CREATE TABLE Orders(OrderID INT, CustomerID INT, OrderDate DATETIME, SumMoney DECIMAL(10,2), Comment TEXT, Finished BIT)");
        db.ExecuteOneSql("INSERT INTO Customers VALUES (1, 'Ann'), (2, 'Bob')");
        // The second order has NULL date, money and comment and a false flag, for checking how
        // getters read NULLs.
        db.ExecuteOneSql("INSERT INTO Orders VALUES (1, 1, '2020-05-06 07:08:09', 12.5, 'first', 1), (2, 1, NULL, NULL, NULL, 0)");
    }

    private static string NewClassName()
    {
        // The "N" format gives 32 hex digits without hyphens. The name stays a valid identifier
        // and is new in every test, so no cached assembly or DLL from another test matches it.
        return "AutoItem" + Guid.NewGuid().ToString("N");
    }

    private void CreateAutoItems()
    {
        db.ExecuteOneSql("CREATE TABLE AutoItem(Id INTEGER, Name TEXT, Price REAL)");
        db.ExecuteOneSql("INSERT INTO AutoItem VALUES (1, 'a', 2.5)");
    }

    [Fact]
    public void GeneratedOrderGetterReadsTheDateThenTheFlag()
    {
        CreateOrders();
        // The SELECT names only the date and the flag, in that order. The NULL date of order 2
        // reads as DateTime.MinValue.
        List<Order> orders = (List<Order>)EntityGetOrder.GetList("SELECT OrderDate, Finished FROM Orders ORDER BY OrderID", db);
        Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), orders[0].OrderDate);
        Assert.True(orders[0].Finished);
        Assert.Equal(DateTime.MinValue, orders[1].OrderDate);
        Assert.False(orders[1].Finished);
    }

    [Fact]
    public void GeneratedLeftJoinGetterReadsEveryColumn()
    {
        CreateOrders();
        // Ann has two orders and Bob none, so the LEFT JOIN yields three rows. Bob's row has NULL
        // order columns.
        List<CustomersLeftJoinOrders> rows = (List<CustomersLeftJoinOrders>)EntityGetCustomersLeftJoinOrders.GetList(
            "SELECT o.OrderID, c.CustomerID, o.OrderDate, o.SumMoney, o.Comment, o.Finished FROM Customers c LEFT JOIN Orders o ON o.CustomerID = c.CustomerID ORDER BY c.CustomerID, o.OrderID", db);
        Assert.Equal(3, rows.Count);
        Assert.Equal(new object[] { 1, 1, new DateTime(2020, 5, 6, 7, 8, 9), 12.5m, "first", true },
            new object[] { rows[0].OrderID, rows[0].CustomerID, rows[0].OrderDate, rows[0].SumMoney, rows[0].Comment, rows[0].Finished });
        // Bob's NULL OrderID, Comment and Finished read as 0, null and false.
        Assert.Equal(new object[] { 0, 2, null, false }, new object[] { rows[2].OrderID, rows[2].CustomerID, rows[2].Comment, rows[2].Finished });
    }

    [Fact]
    public void RunTimeEntityCodeCompilesOnceForEachName()
    {
        CreateAutoItems();
        string name = NewClassName();
        Assembly assembly = AutoEntitiesHelper.CompileCodeToEntityAssembly(AutoSql, db, name);
        // A second call with the same name returns the same Assembly instance, so compiled
        // assemblies are cached by name.
        Assert.Same(assembly, AutoEntitiesHelper.CompileCodeToEntityAssembly(AutoSql, db, name));
        Assert.True(File.Exists(Path.Combine(GlobalData.AUTO_COMPLIE_DIRECTORY_PATH, name + ".dll")));
        Type type = assembly.GetType("AutoEntities." + name);
        Assert.Equal(typeof(long), type.GetProperty("Id").PropertyType);
        using (DbDataReader reader = db.GetDbDataReader(AutoSql))
        {
            reader.Read();
            // GetTFrom is a static member of a generic type, so the type is closed over the
            // run-time entity type by reflection before it is called.
            object entity = typeof(MoonFastInvoker<>).MakeGenericType(type).GetMethod("GetTFrom").Invoke(null, new object[] { reader });
            Assert.Equal("a", type.GetProperty("Name").GetValue(entity));
            Assert.Equal(2.5, type.GetProperty("Price").GetValue(entity));
        }
    }

    /// <summary>An earlier run of the program: it compiles the entity DLL in its own application domain.</summary>
    public class EarlierRun : MarshalByRefObject
    {
        public int Compile(string path, string name)
        {
            DB earlier = new Moon.Orm.SQLITE("Data Source=" + path);
            // Passing null as the references still compiles this entity code, with the error count
            // expected to be 0.
            return AutoEntitiesHelper.CompileToResults(AutoEntitiesHelper.GenerateEntityCode(AutoSql, earlier, name), null, name).Errors.Count;
        }
    }

    [Fact]
    public void ADllLeftByAnEarlierRunIsLoadedAndBadCodeThrowsTheErrors()
    {
        CreateAutoItems();
        string name = NewClassName();
        AppDomain domain = AppDomain.CreateDomain("earlier", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            EarlierRun run = (EarlierRun)domain.CreateInstanceAndUnwrap(typeof(EarlierRun).Assembly.FullName, typeof(EarlierRun).FullName);
            Assert.Equal(0, run.Compile(file, name));
        }
        finally
        {
            AppDomain.Unload(domain);
        }
        string dll = Path.Combine(GlobalData.AUTO_COMPLIE_DIRECTORY_PATH, name + ".dll");
        // The earlier domain left name.dll on disk, so this domain loads that file and compiles
        // nothing. Backslashes in Location are turned into forward slashes to match the expected
        // path.
        Assert.Equal(dll, AutoEntitiesHelper.CompileCodeToEntityAssembly(AutoSql, db, name).Location.Replace('\\', '/'));
        // A name with spaces is not a valid class name, so compilation fails, and the compiler
        // errors surface as a DataException.
        Assert.Throws<DataException>(() => AutoEntitiesHelper.CompileCodeToEntityAssembly(AutoSql, db, "Not A Class"));
    }

    [Fact]
    public void EntityAndGetMethodCodeFillsFromAReader()
    {
        CreateAutoItems();
        string name = NewClassName();
        // This source holds the entity and a QueryExtension_<name> class whose static GetObject
        // fills one entity from a reader. Its reader use is why System.Data.dll is referenced.
        string code = AutoEntitiesHelper.GenerateEntityAndEntityGetMethodCode(AutoSql, db, name);
        CompilerResults results = AutoEntitiesHelper.CompileToResults(code, new[] { "System.Data.dll" }, name);
        Assert.Empty(results.Errors);
        using (DbDataReader reader = db.GetDbDataReader(AutoSql))
        {
            reader.Read();
            object entity = results.CompiledAssembly.GetType("AutoEntities.QueryExtension_" + name).GetMethod("GetObject").Invoke(null, new object[] { reader });
            Assert.Equal(1L, entity.GetType().GetProperty("Id").GetValue(entity));
            Assert.Equal("a", entity.GetType().GetProperty("Name").GetValue(entity));
        }
    }

    private void CreateBuilderTables()
    {
        // BItem has an autoincrement key, a NOT NULL column and nullable ones. BPair has a
        // composite key, so both key kinds are covered.
        db.ExecuteOneSql("CREATE TABLE BItem(Id INTEGER PRIMARY KEY AUTOINCREMENT, Name VARCHAR(20) NOT NULL, Note TEXT, Price FLOAT)");
        db.ExecuteOneSql("CREATE TABLE BPair(A INT, B INT, Label CHAR(5), PRIMARY KEY(A, B))");
    }

    [Fact]
    public void SqliteBuilderWritesEntitiesFromTheSchema()
    {
        CreateBuilderTables();
        Moon.Orm.EntityBuilder.SQLITE builder = new Moon.Orm.EntityBuilder.SQLITE("Model", "Set");
        Assert.Equal(new[] { "BItem", "BPair" }, builder.TableNameList);
        Assert.Equal("Id", builder.GetPrimaryKeyName("BItem"));
        Assert.True(builder.GetIsIdentityPrimaryKey("Id", "BItem"));
        Assert.False(builder.GetIsIdentityPrimaryKey("A", "BPair"));
        Assert.False(builder.TableIsCompositePK("BItem"));
        Assert.True(builder.TableIsCompositePK("BPair"));
        // A composite key is named by joining its column names with underscores: A and B give
        // "A_B".
        Assert.Equal("A_B", builder.GetPrimaryKeyName("BPair"));
        TableStruct item = builder.GetOneTableStruct("BItem");
        // FieldType keeps the declared text, length included.
        Assert.Equal("VARCHAR(20)", item.AllFields["Name"].FieldType);
        Assert.False(item.AllFields["Name"].IsAllowNull);
        Assert.True(item.AllFields["Note"].IsAllowNull);
        // One row for each of BItem's four columns.
        Assert.Equal(4, builder.GetTablesDataTableStruct("BItem").Rows.Count);
        string entity = builder.GenerateOneEntity("BItem");
        // The identity key becomes a nullable Int64 and FLOAT becomes Double.
        Assert.Contains("public Int64? Id", entity);
        Assert.Contains("public String Name", entity);
        Assert.Contains("public Double Price", entity);
        Assert.Contains("public static SearchPrams A_B", builder.GenerateOneEntitySet("BPair"));
        Assert.Contains("public class BPairSet", builder.GetYourModel());
        // The IDB member takes a connection string; here the second argument is null.
        Assert.Equal(new[] { "BItem", "BPair" }, ((IDB)builder).GetDBsAllTableList("Data Source=" + file, null));
    }

    [Fact]
    public void SqliteDbBuilderWritesModulesFromTheSchema()
    {
        CreateBuilderTables();
        // Reads the same schema as the SQLite builder but writes module-style source, with export
        // module and export var declarations.
        SqliteDB builder = new SqliteDB("Model", "Set");
        Assert.Equal(new[] { "BItem", "BPair" }, builder.TableNameList);
        Assert.True(builder.TableIsCompositePK("BPair"));
        Assert.Equal("A_B", builder.GetPrimaryKeyName("BPair"));
        string entity = builder.GenerateOneEntity("BItem");
        Assert.Contains("export module BItem", entity);
        Assert.Contains("public Int64? Id", entity);
        Assert.Contains("export var A_B", builder.GenerateOneEntitySet("BPair"));
        // The model output begins with a fixed header comment line.
        Assert.StartsWith("//实体模型", builder.GetYourModel());
        Assert.Equal(new[] { "BItem", "BPair" }, ((IDB)builder).GetDBsAllTableList("Data Source=" + file, null));
    }

    [Fact]
    public void SqliteTypeNamesMapByTheirFirstKeyword()
    {
        // The result is compared as an object. Most names map to a DbType, while TEXT yields the
        // string "String" and " blob " yields "BLOB", trimmed and in upper case.
        Assert.Equal(DbType.String, FieldDbTypeHelper.GetSqliteDbTypeByTypeName("VARCHAR(20)"));
        Assert.Equal(DbType.Int64, FieldDbTypeHelper.GetSqliteDbTypeByTypeName("BIGINT"));
        Assert.Equal(DbType.Double, FieldDbTypeHelper.GetSqliteDbTypeByTypeName("FLOAT"));
        Assert.Equal(DbType.DateTime, FieldDbTypeHelper.GetSqliteDbTypeByTypeName("DATETIME"));
        Assert.Equal(DbType.Boolean, FieldDbTypeHelper.GetSqliteDbTypeByTypeName("BIT"));
        Assert.Equal(DbType.Decimal, FieldDbTypeHelper.GetSqliteDbTypeByTypeName("DECIMAL(10,2)"));
        Assert.Equal("String", FieldDbTypeHelper.GetSqliteDbTypeByTypeName("TEXT"));
        Assert.Equal("BLOB", FieldDbTypeHelper.GetSqliteDbTypeByTypeName(" blob "));
    }

    [Fact]
    public void MySqlTypeNamesMapWithTheirSign()
    {
        Assert.Equal(DbType.Int64, FieldDbTypeHelper.GetMySqlDbTypeByTypeName("bigint(20)"));
        // The UNSIGNED keyword is matched in any case and picks the unsigned counterpart, so
        // BIGINT UNSIGNED gives UInt64. A plain tinyint gives SByte.
        Assert.Equal(DbType.UInt64, FieldDbTypeHelper.GetMySqlDbTypeByTypeName("BIGINT(20) UNSIGNED"));
        Assert.Equal(DbType.SByte, FieldDbTypeHelper.GetMySqlDbTypeByTypeName("tinyint(4)"));
        Assert.Equal(DbType.UInt32, FieldDbTypeHelper.GetMySqlDbTypeByTypeName("int(10) unsigned"));
        Assert.Equal(DbType.Boolean, FieldDbTypeHelper.GetMySqlDbTypeByTypeName("bit(1)"));
        Assert.Equal(DbType.DateTime, FieldDbTypeHelper.GetMySqlDbTypeByTypeName("datetime"));
        Assert.Equal(DbType.String, FieldDbTypeHelper.GetMySqlDbTypeByTypeName("varchar(20)"));
        // A MySQL type with no mapping throws FormatException.
        Assert.Throws<FormatException>(() => FieldDbTypeHelper.GetMySqlDbTypeByTypeName("geometry"));
    }

    [Fact]
    public void PostgreSqlAndSqlServerTypeNamesMapExactly()
    {
        Assert.Equal(DbType.Int32, FieldDbTypeHelper.GetPostgreSqlDbTypeByTypeName("integer"));
        Assert.Equal(DbType.String, FieldDbTypeHelper.GetPostgreSqlDbTypeByTypeName("character varying"));
        // PostgreSQL lookups are case-sensitive: "integer" maps, "Integer" throws.
        Assert.Throws<FormatException>(() => FieldDbTypeHelper.GetPostgreSqlDbTypeByTypeName("Integer"));
        Assert.Equal(DbType.String, FieldDbTypeHelper.GetSqlServerDbTypeByTypeName("nvarchar"));
        // nchar yields the string "String" rather than a DbType, and "NVARCHAR" throws, so SQL
        // Server names must be lower case.
        Assert.Equal("String", FieldDbTypeHelper.GetSqlServerDbTypeByTypeName("nchar"));
        Assert.Throws<FormatException>(() => FieldDbTypeHelper.GetSqlServerDbTypeByTypeName("NVARCHAR"));
    }
}

/// <summary>
/// Entity source from the schemas of MariaDB, PostgreSQL and the SQL Server stand-in.
/// </summary>
public class ServerBuilderTests
{
    /// <summary>
    /// Runs each statement on its own, in order.
    /// </summary>
    private static void Create(DB db, params string[] statements)
    {
        foreach (string sql in statements)
        {
            db.ExecuteOneSql(sql);
        }
    }

    [Fact]
    public void MySqlBuilderWritesEntitiesFromTheSchema()
    {
        string connection = Support.ConnectionString("MySql");
        DB db = new Moon.Orm.MYSQL(connection);
        // The server database outlives a test, so old tables are dropped before they are
        // recreated.
        Create(db, "DROP TABLE IF EXISTS BItem, BPair",
            "CREATE TABLE BItem(Id INT AUTO_INCREMENT PRIMARY KEY, Name TEXT NOT NULL, Price DECIMAL(10,2), Created DATETIME)",
            "CREATE TABLE BPair(A INT, B BIGINT, PRIMARY KEY(A, B))");
        Moon.Orm.EntityBuilder.MYSQL builder = new Moon.Orm.EntityBuilder.MYSQL("Model", "Set", db);
        Assert.Contains("BItem", builder.TableNameList);
        Assert.Equal("Id", builder.GetPrimaryKeyName("BItem"));
        Assert.True(builder.GetIsIdentityPrimaryKey("Id", "BItem"));
        Assert.True(builder.TableIsCompositePK("BPair"));
        Assert.Equal("A_B", builder.GetPrimaryKeyName("BPair"));
        TableStruct item = builder.GetOneTableStruct("BItem");
        // The key's FieldType is the bare lower-case server name "int".
        Assert.Equal("int", item.PrimaryKey.FieldType);
        Assert.False(item.AllFields["Name"].IsAllowNull);
        Assert.True(item.AllFields["Price"].IsAllowNull);
        Assert.Equal(4, builder.GetTablesDataTableStruct("BItem").Rows.Count);
        string entity = builder.GenerateOneEntity("BItem");
        Assert.Contains("public Int32\tId{get;set;}", entity);
        // Generated properties put a tab between type and name. The nullable DECIMAL column is
        // still written as a plain Decimal.
        Assert.Contains("public Decimal\tPrice{get;set;}", entity);
        Assert.Contains("public DateTime\tCreated{get;set;}", entity);
        Assert.Contains("getBy_Name", builder.GenerateOneEntitySet("BItem"));
        for (int i = 0; i < 2; i++)
        {
            // A pool of one connection: the list gives its connection back.
            Assert.Contains("BPair", ((IDB)builder).GetDBsAllTableList(connection + ";Maximum Pool Size=1;Connection Timeout=2", "moontest"));
        }
        // The model declares each table as a class deriving from ModelBase.
        Assert.Contains("public class BPair:\tModelBase", builder.GetYourModel());
    }

    [Fact]
    public void PostgreSqlBuilderWritesEntitiesFromTheSchema()
    {
        string connection = Support.ConnectionString("PostgreSql");
        DB db = new Moon.Orm.PostgreSql(connection);
        // A table of the same name in another schema, and a table without a key.
        Create(db, "DROP TABLE IF EXISTS BItem, BPair, BLoose", "DROP SCHEMA IF EXISTS other CASCADE", "CREATE SCHEMA other",
            "CREATE TABLE other.BItem(Id INT PRIMARY KEY, Extra TEXT)",
            "CREATE TABLE BItem(Id SERIAL PRIMARY KEY, Name TEXT NOT NULL, Price NUMERIC(10,2), Flag BOOLEAN)",
            "CREATE TABLE BPair(A INT, B BIGINT, PRIMARY KEY(A, B))", "CREATE TABLE BLoose(Note TEXT)");
        Moon.Orm.EntityBuilder.PostgreSql builder = new Moon.Orm.EntityBuilder.PostgreSql("Model", "Set", db);
        // PostgreSQL folds unquoted names to lower case, so tables and columns are looked up in
        // lower case.
        Assert.Contains("bitem", builder.TableNameList);
        Assert.Equal("id", builder.GetPrimaryKeyName("bitem"));
        // A SERIAL key counts as an identity key, and its FieldType is "int".
        Assert.True(builder.GetIsIdentityPrimaryKey("id", "bitem"));
        Assert.True(builder.TableIsCompositePK("bpair"));
        Assert.Equal("a_b", builder.GetPrimaryKeyName("bpair"));
        TableStruct item = builder.GetOneTableStruct("bitem");
        Assert.Equal("int", item.PrimaryKey.FieldType);
        Assert.False(item.AllFields["name"].IsAllowNull);
        Assert.True(item.AllFields["flag"].IsAllowNull);
        // Only public.bitem's four columns are read; adding other.bitem's two would give six.
        Assert.Equal(4, builder.GetTablesDataTableStruct("bitem").Rows.Count);
        string entity = builder.GenerateOneEntity("bitem");
        Assert.Contains("public Int32\tid{get;set;}", entity);
        Assert.Contains("public Decimal\tprice{get;set;}", entity);
        // A nullable BOOLEAN column becomes Boolean?, unlike the nullable numeric column written
        // as a plain Decimal.
        Assert.Contains("public Boolean?\tflag{get;set;}", entity);
        Assert.Contains("getBy_a_b", builder.GenerateOneEntitySet("bpair"));
        // The keyless table still gets a model class.
        Assert.Contains("public class bloose:\tModelBase", builder.GetYourModel());
        Assert.Contains("bpair", ((IDB)builder).GetDBsAllTableList(connection, null));
    }

    [Fact]
    public void SqlServerBuilderWritesEntitiesFromTheSchema()
    {
        string connection = Support.ConnectionString("MSSQL");
        DB db = new Moon.Orm.MSSQL(connection);
        Create(db, "DROP TABLE IF EXISTS BItem", "DROP TABLE IF EXISTS BPair",
            "CREATE TABLE BItem(Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(20) NOT NULL, Price DECIMAL(10,2), Flag BIT, Created DATETIME)",
            "CREATE TABLE BPair(A INT, B INT, PRIMARY KEY(A, B))");
        Moon.Orm.EntityBuilder.MSSQL builder = new Moon.Orm.EntityBuilder.MSSQL("Model", "Set", db);
        Assert.Contains("BItem", builder.TableNameList);
        // Listing tables through the connection string gives the same list, in the same order, as
        // TableNameList.
        Assert.Equal(builder.TableNameList, ((IDB)builder).GetDBsAllTableList(connection, "moontest"));
        Assert.Equal("Id", builder.GetPrimaryKeyName("BItem"));
        Assert.True(builder.GetIsIdentityPrimaryKey("Id", "BItem"));
        Assert.True(builder.TableIsCompositePK("BPair"));
        Assert.Equal("A_B", builder.GetPrimaryKeyName("BPair"));
        TableStruct item = builder.GetOneTableStruct("BItem");
        // AllFields.Values follows column order, and the types carry no length: NVARCHAR(20) reads
        // as "nvarchar".
        Assert.Equal(new[] { "Id int False", "Name nvarchar False", "Price decimal True", "Flag bit True", "Created datetime True" },
            item.AllFields.Values.Select(f => f.FieldName + " " + f.FieldType + " " + f.IsAllowNull));
        Assert.Equal(5, builder.GetTablesDataTableStruct("BItem").Rows.Count);
        string entity = builder.GenerateOneEntity("BItem");
        Assert.Contains("public class BItem {public BItem() { ", entity);
        // Field indexes start at 0, so Created, the fifth column, fills totalFields[4].
        Assert.Contains("totalFields[4] = Created = new Field(index++);", entity);
        foreach (string member in new[] { "Int32 Id", "String Name", "Decimal Price", "Boolean? Flag", "DateTime Created" })
        {
            // Each column is written twice, both times as type and name.
            Assert.Equal(2, Regex.Matches(entity, Regex.Escape("public " + member + " { ")).Count);
        }
    }
}
