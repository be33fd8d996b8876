/*
 * Maps a column type name read from a database schema to a System.Data.DbType for SQL Server,
 * SQLite, MySQL or PostgreSQL. The SQL Server and PostgreSQL methods match exact names in a
 * switch. The SQLite and MySQL methods normalise case and test substrings in a fixed order, so the
 * first test that matches wins. Three methods return object, and some of their branches give the
 * plain text "String" or "Int64" instead of an enum value; this reads the same once ToString is
 * called on it. Unknown names throw FormatException carrying the name, except in the SQLite
 * method, which returns the name.
 */
using System;

namespace Moon.Orm.EntityBuilder
{
    public static class FieldDbTypeHelper
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "int" gives Int32 but "INT" throws. money,
        /// smallmoney, numeric and decimal all give Decimal, and uniqueidentifier, xml, varbinary
        /// and geography all give String. nchar and ntext return the text "String", which equals
        /// DbType.String.ToString(), the form MSSQL.GenerateOneEntity writes.
        /// </summary>
        public static object GetSqlServerDbTypeByTypeName(string typeName) { switch (typeName) { case "bigint": return System.Data.DbType.Int64; case "numeric": return System.Data.DbType.Decimal; case "int": return System.Data.DbType.Int32; case "real": return System.Data.DbType.Single; case "float": return System.Data.DbType.Double; case "bit": return System.Data.DbType.Boolean; case "smallint": return System.Data.DbType.Int16; case "tinyint": return System.Data.DbType.Byte; case "decimal": return System.Data.DbType.Decimal; case "money": return System.Data.DbType.Decimal; case "smallmoney": return System.Data.DbType.Decimal; case "smalldatetime": return System.Data.DbType.DateTime; case "time": return System.Data.DbType.Time; case "datetime2": return System.Data.DbType.DateTime; case "datetime": return System.Data.DbType.DateTime; case "char": return System.Data.DbType.String; case "image": return System.Data.DbType.Object; case "nvarchar": return System.Data.DbType.String; case "xml": return System.Data.DbType.String; case "uniqueidentifier": return System.Data.DbType.String; case "varbinary": return System.Data.DbType.String; case "geography": return System.Data.DbType.String; case "text": return System.Data.DbType.String; case "varchar": return System.Data.DbType.String; case "nchar": return "String"; case "ntext": return "String"; default: throw new FormatException("数据库中存在系统尚未能识别的类型: " + typeName); } }

        /// <summary>
        /// Trims and uppercases first, so declared types with lengths still match: " varchar(50) "
        /// becomes "VARCHAR(50)", contains "CHAR" and returns String. Test order settles overlaps;
        /// for example, "BIGINT" and "INTEGER" both contain "INT" and return Int64 at the second
        /// test. A null name throws NullReferenceException at Trim.
        /// </summary>
        public static object GetSqliteDbTypeByTypeName(string typeName)
        {
            typeName = typeName.Trim().ToUpper();

            if (typeName.Contains("CHAR"))
            {
                return System.Data.DbType.String;
            }
            if (typeName.Contains("INT"))
            {
                return System.Data.DbType.Int64;
            }
            if (typeName.Contains("Int32"))
            {
                return System.Data.DbType.Int32;
            }
            if (typeName.Contains("FLOAT"))
            {
                return System.Data.DbType.Double;
            }
            if (typeName.Contains("DOUBLE"))
            {
                return System.Data.DbType.Double;
            }
            if (typeName.Contains("BYTE"))
            {
                return System.Data.DbType.Boolean;
            }
            if (typeName.Contains("DATETIME"))
            {
                return System.Data.DbType.DateTime;
            }
            if (typeName.Contains("VARCHAR"))
            {
                return System.Data.DbType.String;
            }
            if (typeName.Equals("NTEXT"))
            {
                return "String";
            }
            if (typeName.Contains("BIT"))
            {
                return System.Data.DbType.Boolean;
            }
            if (typeName.Contains("LONG"))
            {
                return System.Data.DbType.Int64;
            }
            if (typeName.Contains("IMAGE"))
            {
                return System.Data.DbType.String;
            }
            if (typeName.Contains("MONEY"))
            {
                return System.Data.DbType.Decimal;
            }
            if (typeName.Contains("DECIMAL"))
            {
                return System.Data.DbType.Decimal;
            }
            if (typeName.Contains("SINGLE"))
            {
                return System.Data.DbType.Single;
            }
            if (typeName.Contains("TEXT"))
            {
                return "String";
            }
            if (typeName.Contains("COUNTER"))
            {
                return "Int64";
            }
            if (typeName.Contains("AUTOINCREMENT"))
            {
                return System.Data.DbType.Decimal;
            }
            if (typeName.Contains("IMAGE"))
            {
                return "String";
            }
            if (typeName.Contains("VARBINARY"))
            {
                return "String";
            }
            if (typeName.Contains("BINARY"))
            {
                return "String";
            }
            if (typeName.Contains("INTEGER"))
            {
                return System.Data.DbType.Decimal;
            }
            else
            {
                // Names that match no test come back as the normalised text, e.g. "blob" returns
                // "BLOB".
                return typeName;
            }
        }

        /// <summary>
        /// Lowercases the column type as MySQL reports it and picks signed or unsigned from whether
        /// "unsigned" appears anywhere in it. Trace: "int(11) unsigned" passes the bigint, bit,
        /// tinyint and smallint tests, starts with "int" and contains "unsigned", so it returns
        /// UInt32. The int tests use StartsWith, so "mediumint" matches no integer test and ends in
        /// the exception.
        /// </summary>
        public static object GetMySqlDbTypeByTypeName(string typeName)
        {
            typeName = typeName.ToLower();

            if (typeName.Contains("bigint")&&!typeName.Contains("unsigned"))
            {
                return System.Data.DbType.Int64;
            }
            if (typeName.Contains("bigint") && typeName.Contains("unsigned"))
            {
                return System.Data.DbType.UInt64;
            }
            // Any name containing "bit" is Boolean, whatever its width, e.g. "bit(8)".
            if (typeName.Contains("bit"))
            {
                return System.Data.DbType.Boolean;
            }
            if (typeName.Contains("tinyint") && !typeName.Contains("unsigned"))
            {
                return System.Data.DbType.SByte;
            }
            if (typeName.Contains("tinyint") && typeName.Contains("unsigned"))
            {
                return System.Data.DbType.Byte;
            }
            if (typeName.Contains("smallint") && !typeName.Contains("unsigned"))
            {
                return System.Data.DbType.Int16;
            }
            if (typeName.Contains("smallint") && typeName.Contains("unsigned"))
            {
                return System.Data.DbType.UInt16;
            }
            if (typeName.StartsWith("int") && !typeName.Contains("unsigned"))
            {
                return System.Data.DbType.Int32;
            }
            if (typeName.StartsWith("int") && typeName.Contains("unsigned"))
            {
                return System.Data.DbType.UInt32;
            }

            if (typeName.StartsWith("float"))
            {
                return System.Data.DbType.Single;
            }
            if (typeName.StartsWith("double"))
            {
                return System.Data.DbType.Double;
            }
            if (typeName.StartsWith("decimal"))
            {
                return System.Data.DbType.Decimal;
            }
            if (typeName.Contains("blob"))
            {
                return System.Data.DbType.String;
            }
            if (typeName.Contains("text"))
            {
                return System.Data.DbType.String;
            }
            // Covers both "date" and "datetime"; "time" and "timestamp" match no test and throw.
            if (typeName.StartsWith("date"))
            {
                return System.Data.DbType.DateTime;
            }
            if (typeName.StartsWith("datetime"))
            {
                return System.Data.DbType.DateTime;
            }
            if (typeName.Contains("char"))
            {
                return System.Data.DbType.String;
            }
            else
            {
                throw new FormatException("数据库中存在系统尚未能识别的类型: " + typeName);
            }
        }

        /// <summary>
        /// Only the default branch tests substrings, so "character varying(20)" maps to String
        /// through the fallback. float and float4 give Single and double gives Double. "int4",
        /// "varchar" and "bool" match neither a case nor the fallback and throw FormatException.
        /// </summary>
        public static System.Data.DbType GetPostgreSqlDbTypeByTypeName(string typeName) { switch (typeName) { case "bigint": return System.Data.DbType.Int64; case "bigserial": return System.Data.DbType.Int64; case "decimal": return System.Data.DbType.Decimal; case "integer": return System.Data.DbType.Int32; case "float4": return System.Data.DbType.Single; case "float": return System.Data.DbType.Single; case "double": return System.Data.DbType.Double; case "boolean": return System.Data.DbType.Boolean; case "smallint": return System.Data.DbType.Int16; case "numeric": return System.Data.DbType.Decimal; case "timestamp": return System.Data.DbType.DateTime; case "timestamptz": return System.Data.DbType.DateTime; case "character": return System.Data.DbType.String; case "bytea": return System.Data.DbType.Object; case "money": return System.Data.DbType.Decimal; case "interval": return System.Data.DbType.String; case "text": return System.Data.DbType.String; case "uuid": return System.Data.DbType.String; default: if (typeName.Contains("character")) { return System.Data.DbType.String; } else { throw new FormatException("数据库中存在系统尚未能识别的类型: " + typeName); } } }
    }

}
