/*
 * Builds C# entity source for tables in the public schema of a PostgreSQL database. Key columns
 * are read from pg_class, pg_attribute and pg_constraint, and column lists from
 * information_schema.columns. GetYourModel lists the ordinary tables and calls GenerateOneEntity
 * and GenerateOneEntitySet for each; both rebuild the table through GetOneTableStruct and the
 * primary-key helpers. Key columns are aggregated into a comma-separated list and turned into one
 * underscore-joined name for code generation. Column lookups match the table name both as given
 * and lower-cased.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Moon.Orm.EntityBuilder
{
    /// <summary>
    /// Builder for PostgreSQL schemas, using the same DbBase state: ModelName, SetHZ, DbEngine and
    /// TableNameList.
    /// </summary>
    public class PostgreSql : DbBase
    {
        #region 构造
        /// <summary>
        /// Sets no state; GetDBsAllTableList works from its own connection string.
        /// </summary>
        public PostgreSql()
        {

        }
        /// <summary>
        /// Defaults the engine to DBFactory.DefaultDB.
        /// </summary>
        public PostgreSql(string ModelName, string SetHZ)
            : this(ModelName, SetHZ, DBFactory.DefaultDB)
        {
        }

        /// <summary>
        /// Fills TableNameList from pg_class, where relkind 'r' limits the list to ordinary tables
        /// and the join on pg_namespace keeps only the public schema.
        /// </summary>
        public PostgreSql(string ModelName, string SetHZ, DB db)
        {
            this.ModelName = ModelName;
            this.SetHZ = SetHZ;
            this.DbEngine = db;
            this.TableNameList = new List<string>();
            string sql = "Select relname AS TableName From pg_class a,pg_namespace b Where a.relnamespace=b.oid and b.nspname='public' and a.relkind='r'";
            // Reads through the db argument, which was just stored as DbEngine.
            DbDataReader reader = db.GetDbDataReader(sql);
            while (reader.Read())
            {
                string TableName = reader.GetString(0);
                TableNameList.Add(TableName);
            }
            reader.Close();
        }
        #endregion

        /// <summary>
        /// 得到数据库中所有表
        /// </summary>
        /// <param name="linkString"></param>
        /// <returns></returns>
        public override List<string> GetDBsAllTableList(string linkString, string databaseName)
        {
            string sql = "Select relname AS TableName From pg_class a,pg_namespace b Where a.relnamespace=b.oid and b.nspname='public' and a.relkind='r'";
            // The fully qualified name selects Moon.Orm.PostgreSql, an engine opened on
            // linkString, not this builder class of the same name.
            System.Data.Common.DbDataReader tmpDataReader = new Moon.Orm.PostgreSql(linkString).GetDbDataReader(sql);
            List<string> tableNameList = new List<string>();
            while (tmpDataReader.Read())
            {
                string tmpTableName = tmpDataReader.GetString(0);
                tableNameList.Add(tmpTableName);
            }
            tmpDataReader.Close();
            return tableNameList;
        }
        /// <summary>
        /// string_agg lists the key column names separated by commas, and the commas become
        /// underscores: key (id) gives id, and key (a, b) gives a_b. The 'public'::regnamespace
        /// cast keeps the lookup in the public schema, and relname is compared exactly, with no
        /// lower-case fallback.
        /// </summary>
        public override string GetPrimaryKeyName(string tableName)
        {
            string sql = "Select string_agg(ab.attname, ',') From pg_class a,pg_attribute ab,pg_constraint c Where a.oid=ab.attrelid And ab.attnum = Any(c.conkey) And a.oid=c.conrelid And c.contype='p' And a.relnamespace = 'public'::regnamespace And a.relname ='" + EscapeSql(tableName) + "'";
            string pKeyName = DbEngine.GetFirstData(sql).ToString();
            string pk = pKeyName.Replace(',', '_');
            return pk;
        }

        /// <summary>
        /// serial columns have a default of the form nextval('sequence'::regclass), so a default
        /// containing nextval counts as auto-increment; a null result or any other default gives
        /// false.
        /// </summary>
        public override bool GetIsIdentityPrimaryKey(string fName, string tableName)
        {
            // The table name is matched as given or lower-cased because PostgreSQL folds unquoted
            // identifiers to lower case; a table created as MyTable without quotes is stored as
            // mytable.
            string sql = "Select column_default From information_schema.columns Where table_schema = 'public' And (table_name = '" + EscapeSql(tableName) + "' Or table_name = lower('" + EscapeSql(tableName) +
                "')) And column_name = '" + EscapeSql(fName) + "'";
            object data = DbEngine.GetFirstData(sql);
            if (data != null)
            {
                string dataString = data.ToString();
                if (dataString.Contains("nextval"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 获取主键列数据类型
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetPrimaryKeyType(string tableName)
        {
            // Atttypid::regtype::text yields the key column's type name, such as integer, bigint,
            // uuid or character varying.
            string sql = "Select ab.Atttypid::regtype::text From pg_class a,pg_attribute ab,pg_constraint c " +
                " Where a.oid=ab.attrelid And ab.attnum = Any(c.conkey) And a.oid=c.conrelid And c.contype='p' And a.relnamespace = 'public'::regnamespace And a.relname ='" + EscapeSql(tableName) + "'";
            // A table without a primary key gives no row, and so an empty type.
            string tmpFieldType = Convert.ToString(DbEngine.GetFirstData(sql));
            // Exact names are checked first and substrings after: integer gives int and uuid gives
            // guid. Any other name containing int (bigint, smallint) also gives int, and character
            // or character varying gives guid. Anything else, such as text, is returned unchanged.
            if (tmpFieldType == "integer")
            {
                return "int";
            }
            if (tmpFieldType == "uuid")
            {
                return "guid";
            }
            if (tmpFieldType.Contains("int"))
            {
                return "int";
            }
            if (tmpFieldType.Contains("character"))
            {
                return "guid";
            }
            return tmpFieldType;
        }
        /// <summary>
        /// 获取一个表的数据结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override System.Data.DataTable GetTablesDataTableStruct(string tableName)
        {
            string sql = "Select column_name, data_type, is_nullable From information_schema.columns Where table_schema = 'public' And (table_name = '" + EscapeSql(tableName) + "' Or table_name = lower('" + EscapeSql(tableName) + "')) Order By ordinal_position";
            System.Data.DataTable table = DbEngine.GetDataTable(sql);
            return table;
        }
        /// <summary>
        /// 获取一个表的数据结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override TableStruct GetOneTableStruct(string tableName)
        {
            // The key field carries the joined key name, its derived type and IsAllowNull false,
            // and is held apart from AllFields.
            string fName = GetPrimaryKeyName(tableName);
            TableStruct ModelTable = new TableStruct();
            ModelField pk = new ModelField();
            pk.FieldName = fName.ToString();
            pk.IsAllowNull = false;
            pk.FieldType = GetPrimaryKeyType(tableName);
            ModelTable.IsIdentityPrimaryKey = GetIsIdentityPrimaryKey(fName.ToString(), tableName);
            ModelTable.PrimaryKey = pk;
            // Columns come in ordinal_position order, so generated properties follow the table's
            // column order; the table name is matched as given or lower-cased, as in
            // GetIsIdentityPrimaryKey.
            string sql = "Select column_name, data_type, is_nullable From information_schema.columns Where table_schema = 'public' And (table_name = '" + EscapeSql(tableName) + "' Or table_name = lower('" + EscapeSql(tableName) + "')) Order By ordinal_position";
            DbDataReader reader = DbEngine.GetDbDataReader(sql);
            while (reader.Read())
            {
                string FName = reader.GetString(0);
                string FType = reader.GetString(1);
                // is_nullable holds YES or NO; anything other than NO counts as nullable.
                bool IsAllowNull = reader.GetString(2) != "NO";
                ModelField tmpModelField = new ModelField();
                tmpModelField.FieldName = FName;
                tmpModelField.FieldType = FType;
                tmpModelField.IsAllowNull = IsAllowNull;
                ModelTable.AllFields.Add(FName, tmpModelField);
            }
            reader.Close();
            return ModelTable;
        }
        /// <summary>
        /// 大于一列的主键
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override bool TableIsCompositePK(string tableName)
        {
            // Runs the same string_agg query as GetPrimaryKeyName; a comma in the list means more
            // than one key column.
            string sql = "Select string_agg(ab.attname, ',') From pg_class a,pg_attribute ab,pg_constraint c Where a.oid=ab.attrelid And ab.attnum = Any(c.conkey) And a.oid=c.conrelid And c.contype='p' And a.relnamespace = 'public'::regnamespace And a.relname ='" + EscapeSql(tableName) + "'";
            string PkString = DbEngine.GetFirstData(sql).ToString();
            bool isCompositePK = PkString.Contains(",");
            return isCompositePK;
        }

        /// <summary>
        /// 生成准备使用的实体类
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GenerateOneEntity(string tableName)
        {
            // Emits a ModelBase-derived class whose constructor records the table name, column
            // count, set-class name (table plus SetHZ), key name and identity flag. For each
            // column it then adds a property, comment lines and a get_Field_ parameter method.
            System.Text.StringBuilder sbr = new StringBuilder();
            TableStruct ModelTable = GetOneTableStruct(tableName);
            Dictionary<string, ModelField> ModelFields = ModelTable.AllFields;
            sbr.Append("    public class " + tableName + ":" + GlobalStr.tab + "ModelBase" + GlobalStr.newLine + "    {" + GlobalStr.newLine);
            sbr.Append("        public " + tableName + "()" + GlobalStr.newLine + "        {" + GlobalStr.newLine);
            sbr.Append("            TableName = \"" + tableName + "\";" + GlobalStr.newLine);
            sbr.Append("            FieldCount = " + ModelFields.Count + ";" + GlobalStr.newLine);
            sbr.Append("            SetName = \"" + tableName + SetHZ + "\";" + GlobalStr.newLine + "            PrimaryKeyName = \"" + ModelTable.PrimaryKey.FieldName + "\";" + GlobalStr.newLine);
            sbr.Append("            IsIdentityPrimaryKey = " + ModelTable.IsIdentityPrimaryKey.ToString().ToLower() + ";" + GlobalStr.newLine);
            sbr.Append("        }" + GlobalStr.newLine);
            foreach (var item in ModelFields)
            {
                // The comparison is with the underscore-joined key name, so a composite key marks
                // no column as the key.
                bool isPK = (item.Key == ModelTable.PrimaryKey.FieldName);
                string isPKString = isPK.ToString().ToLower();
                // The information_schema data_type (for example integer or character varying) goes
                // through FieldDbTypeHelper's PostgreSQL mapping to get the property type.
                string dbType = FieldDbTypeHelper.GetPostgreSqlDbTypeByTypeName(item.Value.FieldType).ToString();
                sbr.Append("        public " + dbType + ToNullAbleString(item.Value.IsAllowNull, dbType) + GlobalStr.tab + item.Key + "{get;set;}" + GlobalStr.newLine);
                sbr.AppendLine("        //IsPrimaryKey:" + isPKString + ",FieldName:" + item.Key);
                sbr.Append("        //FieldType:" + dbType + ToNullAbleString(item.Value.IsAllowNull, dbType) + item.Key + GlobalStr.newLine);
                sbr.Append("        public DbParameter get_Field_" + item.Key + "(object v)" + GlobalStr.newLine + "        {" + GlobalStr.newLine);
                sbr.Append("            return DBFactory.DefaultDB.GetParameter(\"" + item.Key + "\", v);" + GlobalStr.newLine + "        }" + GlobalStr.newLine);
                // Only non-key columns get the Updatable marker, so the key column's block is one
                // line shorter.
                if (!isPK)
                {
                    sbr.Append("        //Updatable:" + item.Key + GlobalStr.newLine);
                }
                sbr.Append(GlobalStr.newLine);
            }
            sbr.Append("    }" + GlobalStr.newLine);
            return sbr.ToString();
        }

        /// <summary>
        /// 生成准备使用的多实体
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GenerateOneEntitySet(string tableName)
        {
            // Must match the SetName written into the entity constructor; both are tableName plus
            // SetHZ.
            string SetName = tableName + SetHZ;
            System.Text.StringBuilder sbr = new StringBuilder();
            sbr.Append("    public class " + SetName + ":" + GlobalStr.tab + "ListBase" + GlobalStr.newLine + "    {" + GlobalStr.newLine);
            TableStruct ModelTable = GetOneTableStruct(tableName);
            Dictionary<string, ModelField> ModelFields = ModelTable.AllFields;
            foreach (var item in ModelFields)
            {
                bool isPK = (item.Key == ModelTable.PrimaryKey.FieldName);
                sbr.Append("        public object getBy_" + item.Key + "(object value)" + GlobalStr.newLine + "        {" + GlobalStr.newLine + "            return base.GetValueByField(\"" + item.Key + "\", value, " + isPK.ToString().ToLower() + ", \"" + tableName + "\");" + GlobalStr.newLine + "        }" + GlobalStr.newLine);
            }
            // A composite key's joined name, such as a_b, is not a column, so the loop does not
            // cover it; an extra getBy_a_b method passes true as the key flag.
            bool isCompositePK = TableIsCompositePK(tableName);
            if (isCompositePK)
            {
                sbr.Append("        public object getBy_" + GetPrimaryKeyName(tableName) + "(object value)" + GlobalStr.newLine + "        {" + GlobalStr.newLine + "            return base.GetValueByField(\"" + GetPrimaryKeyName(tableName) + "\", value, true, \"" + tableName + "\");" + GlobalStr.newLine + "        }" + GlobalStr.newLine);
            }
            sbr.Append("    }" + GlobalStr.newLine);
            return sbr.ToString();
        }

        public override string GetYourModel()
        {
            // Writes the using lines and opens the ModelName namespace, which the brace appended
            // after all tables closes.
            System.Text.StringBuilder mySb = new StringBuilder("using System;" + GlobalStr.newLine);
            mySb.Append("using System.Collections.Generic;" + GlobalStr.newLine + "using System.Data.Common;" + GlobalStr.newLine);
            mySb.Append("using System.Text;" + GlobalStr.newLine + "using Moon.Orm;" + GlobalStr.newLine);
            mySb.Append("namespace " + ModelName + GlobalStr.newLine + "{" + GlobalStr.newLine);
            // Lists the public ordinary tables again instead of reusing TableNameList; each table
            // gets its entity class and then its set class, each followed by GlobalStr.space.
            string sql = "Select relname AS TableName From pg_class a,pg_namespace b Where a.relnamespace=b.oid and b.nspname='public' and a.relkind='r'";
            DbDataReader reader = DbEngine.GetDbDataReader(sql);
            while (reader.Read())
            {
                string TableName = reader.GetString(0);
                string ModelCode = GenerateOneEntity(TableName);
                mySb.Append(ModelCode + GlobalStr.space);
                string SetCode = GenerateOneEntitySet(TableName);
                mySb.Append(SetCode + GlobalStr.space);

            }
            reader.Close();
            mySb.Append('}');
            return mySb.ToString();
        }

        /// <summary>
        /// Doubles single quotes, so O'Brien becomes O''Brien inside a literal; null stays null and
        /// is added to the SQL as nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
