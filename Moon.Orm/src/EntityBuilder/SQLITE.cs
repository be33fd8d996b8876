using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Moon.Orm.EntityBuilder
{
    /// <summary>
    /// SQLITE数据库
    /// </summary>
    public class SQLITE : DbBase
    {
        public SQLITE() { }
        /// <summary>
        /// SQLITE数据库
        /// </summary>
        public SQLITE(string ModelName, string SetHZ) : this(ModelName, SetHZ, DBFactory.DefaultDB) { }
        /// <summary>
        /// SQLITE数据库
        /// </summary>
        public SQLITE(string ModelName, string SetHZ, DB db)
        {
            // The model namespace and class-name suffix are kept for GetYourModel and the
            // generators, and the table list is read here, at construction time.
            this.ModelName = ModelName;
            this.SetHZ = SetHZ;
            this.DbEngine = db;

            TableNameList = new List<string>();
            // sqlite_sequence is the internal table SQLite keeps for AUTOINCREMENT counters, so it
            // is excluded; ordering by name fixes the order of classes in the generated output.
            string sql = "select name from sqlite_master where \"type\" = 'table' and not Name = 'sqlite_sequence' order by name ";
            IDataReader dr = DbEngine.GetDbDataReader(sql);
            while (dr.Read())
            {
                string tableName = dr.GetString(0);
                TableNameList.Add(tableName);
            }
            dr.Close();
        }
        /// <summary>
        /// 获得所有数据库的所有数据表
        /// </summary>
        public override List<string> GetDBsAllTableList(string linkString,string databaseName)
        {
            string sql = "select name from sqlite_master where \"type\" = 'table' and not Name = 'sqlite_sequence' order by name ";
            // Opens its own connection from linkString instead of using DbEngine, so it can list
            // the tables of a database other than the one this builder was created for.
            DbDataReader dr = new Moon.Orm.SQLITE(linkString).GetDbDataReader(sql);
            List<string> sList = new List<string>();
            while (dr.Read())
            {
                string tableName = dr.GetString(0);
                sList.Add(tableName);
            }
            dr.Close();
            return sList;
        }
        private static string QuoteTableName(string tableName)
        {
            return "\"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
        /// <summary>
        /// Returns true only when two or more columns have a nonzero pk position, since only then
        /// does the joined list contain a comma; a table with no key gives an empty string and
        /// false.
        /// </summary>
        public override bool TableIsCompositePK(string tableName)
        {
            string sql = "pragma table_info(" + QuoteTableName(tableName) + ")";
            // Joins the key columns in key order, so a composite key gives "a,b".
            string primaryKeyName = string.Join(",", DbEngine.GetDataTable(sql).Select("pk>0", "pk").Select(r => r["name"].ToString()));
            bool isCompositePK = primaryKeyName.Contains(',');
            return isCompositePK;
        }
        /// <summary>
        /// 获取主键名称
        /// </summary>
        public override string GetPrimaryKeyName(string tableName)
        {
            string sql = "pragma table_info(" + QuoteTableName(tableName) + ")";
            string primaryKeyName = string.Join(",", DbEngine.GetDataTable(sql).Select("pk>0", "pk").Select(r => r["name"].ToString()));
            // Keys (a, b) give "a,b" and then "a_b", the name used both for the companion class's
            // extra field and for the entity's PrimaryKey; a single key comes back unchanged, and
            // a table with no key yields an empty string.
            string result = primaryKeyName.Replace(',', '_');
            return result;
        }
        /// <summary>
        /// 获取主键类型
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetPrimaryKeyType(string tableName)
        {
            string sql = "pragma table_info(" + QuoteTableName(tableName) + ")";
            // Takes the type of the first key column (pk=1); if the table has no primary key,
            // Select returns an empty array and indexing it throws.
            string primaryKeyName = DbEngine.GetDataTable(sql).Select("pk=1")[0]["type"].ToString();
            string result = primaryKeyName;
            return result;
        }
        public override string GenerateOneEntitySet(string tableName)
        {
            string orgTableName = tableName;
            tableName = tableName + SetHZ;
            StringBuilder sb = new StringBuilder();
            sb.Append("public class " + tableName + @"
{");

            TableStruct ts = GetOneTableStruct(orgTableName);
            var fields = ts.AllFields;
            foreach (var item in fields)
            {
                // For a composite key the joined name matches no column, so every column gets
                // false here and the key itself is added by the block below.
                bool isIdentity = item.Key == ts.PrimaryKey.FieldName;

                sb.Append(@"
        public static SearchPrams " + item.Key + " = new SearchPrams(\"" + item.Key + "\"," + isIdentity.ToString().ToLower() + ",typeof(" + orgTableName + "));");
            }
            // The extra field carries the underscore-joined name that GenerateOneEntity writes
            // into PrimaryKey, so both generators depend on GetPrimaryKeyName giving the same
            // result.
            if (TableIsCompositePK(orgTableName) == true)
            {
                sb.Append(@"
        public static SearchPrams " + GetPrimaryKeyName(orgTableName) + " = new SearchPrams(\"" + GetPrimaryKeyName(orgTableName) + "\",true,typeof(" + orgTableName + "));");
            }
            sb.Append(@"
    }");
            string result = sb.ToString();

            return result;
        }
        public override TableStruct GetOneTableStruct(string tableName)
        {
            string primaryKeyName = GetPrimaryKeyName(tableName);
            TableStruct ts = new TableStruct();
            ModelField primary = new ModelField();
            primary.FieldName = primaryKeyName.ToString();
            primary.IsAllowNull = false;
            // For a composite key this is the type of the first key column only.
            primary.FieldType = GetPrimaryKeyType(tableName);
            ts.IsIdentityPrimaryKey = GetIsIdentityPrimaryKey(primaryKeyName, tableName);
            ts.PrimaryKey = primary;

            string sql = "pragma table_info(" + QuoteTableName(tableName) + ")";
            DataTable dt = DbEngine.GetDataTable(sql);

            foreach (DataRow dr in dt.Rows)
            {
                string fieldName = dr["name"].ToString();
                string dataType = dr["type"].ToString();
                // notnull is 1 for columns declared NOT NULL and 0 otherwise, so only "0" marks a
                // field as nullable; key columns are also added here, with this flag rather than
                // the forced false above.
                string isNullable = dr["notnull"].ToString();
                bool isAllowNull = (isNullable == "0");
                ModelField mf = new ModelField();
                mf.FieldName = fieldName;
                mf.FieldType = dataType;
                mf.IsAllowNull = isAllowNull;
                ts.AllFields.Add(fieldName, mf);
            }
            return ts;
        }
        /// <summary>
        /// Returns the raw table_info rows (cid, name, type, notnull, dflt_value, pk) without
        /// reshaping them.
        /// </summary>
        public override DataTable GetTablesDataTableStruct(string tableName)
        {
            string sql = "pragma table_info(" + QuoteTableName(tableName) + ")";
            DataTable t = DbEngine.GetDataTable(sql);

            return t;
        }
        public override bool GetIsIdentityPrimaryKey(string primaryKeyName, string tableName)
        {
            string sql = "pragma table_info(" + QuoteTableName(tableName) + ")";
            // In SQLite only a column declared exactly INTEGER PRIMARY KEY aliases the rowid, so
            // "integer" gives true while "INT" or "BIGINT" gives false; a table without a key
            // throws on the index.
            string primaryKeyType = DbEngine.GetDataTable(sql).Select("pk=1")[0]["type"].ToString().ToUpper();
            if (primaryKeyType == "INTEGER")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public override string GenerateOneEntity(string tableName)
        {
            StringBuilder sb = new StringBuilder();
            TableStruct ts = GetOneTableStruct(tableName);
            var fields = ts.AllFields;
            sb.Append("public class " + tableName + @"
{
");
            sb.Append(@"
        public " + tableName + @"()
        {");
            //获取表名
            sb.Append(@"
            _tableName = """ + tableName + @""";");
            sb.Append(@"
            Fields = new Dictionary<string, TableItemProp>(" + fields.Count + ");");
            // Refers to the static SearchPrams of the companion class, e.g. UserSet.Id when SetHZ
            // is "Set", so the entity compiles only alongside the output of GenerateOneEntitySet.
            sb.Append(@"
            PrimaryKey = " + tableName + SetHZ + "." + ts.PrimaryKey.FieldName + ";");
            sb.Append(@"
            IsIdentityPrimaryKey = " + ts.IsIdentityPrimaryKey.ToString().ToLower() + ";");
            sb.Append(@"
        }");
            object dbType;
            string _DbString;
            foreach (var item in fields)
            {
                bool isPK = item.Key == ts.PrimaryKey.FieldName;
                string isPKStr = isPK.ToString().ToLower();
                // Maps the SQLite declared type to a CLR type name; ToNullAbleString then appends
                // text chosen from the column's nullability flag and that type name.
                dbType = FieldDbTypeHelper.GetSqliteDbTypeByTypeName(item.Value.FieldType);
                _DbString = dbType.ToString();
                sb.Append(@"
        private " + _DbString + ToNullAbleString(item.Value.IsAllowNull, _DbString) + " _" + item.Key + ";");
                // IsIdentity here follows whether the column is the key, not the INTEGER identity
                // check, so a single key column is marked true whatever its declared type.
                sb.AppendLine(@"
        [TableItemProp(IsIdentity = " + isPKStr + @", FieldName = """ + item.Key + @""")]");
                sb.Append(@"
        public " + _DbString + ToNullAbleString(item.Value.IsAllowNull, _DbString) + " " + item.Key + @"
{");
                sb.Append(@"
            get { return _" + item.Key + "; }");
                sb.Append(@"
            set { _" + item.Key + " = value;");
                // Non-key setters raise OnPropertyChanged with the column name after storing the
                // value, while key setters do not; both branches close the set accessor, and the
                // next append closes the property.
                if (isPK == false)
                {
                    sb.Append(@" OnPropertyChanged(""" + item.Key + @"""); }");
                }
                else
                {
                    sb.Append(@"
        }");
                }
                sb.Append(@"
        }");
            }
            sb.Append(@"
    }");
            string result = sb.ToString();
            return result;
        }
        public override string GetYourModel()
        {
            StringBuilder sb = new StringBuilder(@"using System;
using System.Collections.Generic;
using Nonam.Model;");
            sb.Append('\n');
            sb.Append('\n');
            sb.Append("namespace " + ModelName + @"
{");

            // Each table contributes its entity class and then its companion class, in the order
            // read by the constructor; a table without a primary key makes the whole call throw
            // through GetPrimaryKeyType.
            foreach (string s in TableNameList)
            {
                string strOneEntity = GenerateOneEntity(s);
                sb.Append(strOneEntity + '\n');

                string strOneEntitySet = GenerateOneEntitySet(s);
                sb.Append(strOneEntitySet + '\n');
            }

            sb.Append('}');
            string result = sb.ToString();
            return result;
        }



    }
}
