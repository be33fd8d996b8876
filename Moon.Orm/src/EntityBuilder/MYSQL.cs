/*
 * Builds C# entity source for a MySQL database from its information_schema tables and SHOW FULL
 * COLUMNS output. The constructor and GetYourModel list the base tables of the schema that
 * GetDBName names. For each table, GetYourModel calls GenerateOneEntity and GenerateOneEntitySet,
 * and both rebuild the table's structure through GetOneTableStruct and the primary-key helpers.
 * Key columns come back joined by commas and are turned into one underscore-joined name, which the
 * generators compare with column names. Text placed in SQL string literals passes through
 * EscapeSql, and table names placed in SHOW statements pass through QuoteName.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Reflection;
using System.Text;
namespace Moon.Orm.EntityBuilder
{
    /// <summary>
    /// Builder for MySQL schemas; the three-argument constructor sets ModelName, SetHZ, DbEngine
    /// and TableNameList, which the generator methods then read.
    /// </summary>
    public class MYSQL : DbBase
    {
        #region 构造
        /// <summary>
        /// Sets none of ModelName, SetHZ, DbEngine or TableNameList; GetDBsAllTableList needs none
        /// of them because it opens its own connection from the string it is given.
        /// </summary>
        public MYSQL()
        {
        }
        /// <summary>
        /// Uses DBFactory.DefaultDB as the engine, so the table list is read from that connection
        /// during construction.
        /// </summary>
        public MYSQL(string ModelName, string SetHZ)
            : this(ModelName, SetHZ, DBFactory.DefaultDB)
        {
        }
        /// <summary>
        /// Stores the model namespace, the set-class suffix and the engine, then fills
        /// TableNameList with the schema's tables; the TABLE_TYPE filter leaves views out.
        /// </summary>
        public MYSQL(string ModelName, string SetHZ, DB db)
        {
            this.ModelName = ModelName;
            this.SetHZ = SetHZ;
            this.DbEngine = db;
            this.TableNameList = new List<string>();
            string DbName = GetDBName();
            string sql = "Select table_name From information_schema.TABLES where table_schema = '"+EscapeSql(DbName)+"' and TABLE_TYPE = 'BASE TABLE';";
            DbDataReader reader = DbEngine.GetDbDataReader(sql);
            while (reader.Read())
            {
                string TableName = reader.GetString(0);
                TableNameList.Add(TableName);
            }
            reader.Close();
        }
        #endregion

        /// <summary>
        /// Group_concat joins the distinct key column names with commas, so a comma means more than
        /// one key column: key (a, b) gives "a,b" and true, while key (id) gives "id" and false.
        /// </summary>
        public override bool TableIsCompositePK(string tableName)
        {
            string DbName = GetDBName();
            string sql = @"Select Group_concat(distinct(information_schema.key_column_usage.COLUMN_NAME))
                            From information_schema.table_constraints
                            inner join information_schema.key_column_usage on     information_schema.table_constraints.constraint_name=information_schema.key_column_usage.constraint_name
                            and information_schema.table_constraints.TABLE_SCHEMA=information_schema.key_column_usage.TABLE_SCHEMA
                            and information_schema.table_constraints.TABLE_NAME=information_schema.key_column_usage.TABLE_NAME
                            where information_schema.table_constraints.constraint_type= 'PRIMARY KEY'
                            and information_schema.table_constraints.TABLE_SCHEMA ='" + EscapeSql(DbName)+"' and information_schema.table_constraints.TABLE_NAME = '"+EscapeSql(tableName) +"';";
            string PkString = DbEngine.GetFirstData(sql).ToString();
            bool isCom = PkString.Contains(",");
            return isCom;
        }

        /// <summary>
        /// Runs the same Group_concat query as TableIsCompositePK and swaps commas for underscores,
        /// so (id) gives "id" and (order_id, line_no) gives "order_id_line_no". That joined name
        /// matches no real column, so the generators treat a composite key as having no single key
        /// column.
        /// </summary>
        public override string GetPrimaryKeyName(string tableName)
        {
            string DbName =GetDBName();
            string sql = @"Select Group_concat(distinct(information_schema.key_column_usage.COLUMN_NAME))
                            From information_schema.table_constraints
                            inner join information_schema.key_column_usage on     information_schema.table_constraints.constraint_name=information_schema.key_column_usage.constraint_name
                            and information_schema.table_constraints.TABLE_SCHEMA=information_schema.key_column_usage.TABLE_SCHEMA
                            and information_schema.table_constraints.TABLE_NAME=information_schema.key_column_usage.TABLE_NAME
                            where information_schema.table_constraints.constraint_type= 'PRIMARY KEY'
                            and information_schema.table_constraints.TABLE_SCHEMA ='" + EscapeSql(DbName) +"' and information_schema.table_constraints.TABLE_NAME = '" + EscapeSql(tableName) +"';";
            string PkString = DbEngine.GetFirstData(sql).ToString();
            string pk = PkString.Replace(',', '_');
            return pk;
        }

        /// <summary>
        /// Reads the EXTRA value from the named column's INFORMATION_SCHEMA.COLUMNS row and
        /// compares it, lower-cased, with auto_increment.
        /// </summary>
        public override bool GetIsIdentityPrimaryKey(string fName, string tableName)
        {
            string sql = @"Select * From INFORMATION_SCHEMA.COLUMNS where table_schema = '" + EscapeSql(GetDBName()) + "' and table_name = '" + EscapeSql(tableName) +"' and COLUMN_NAME = '" + EscapeSql(fName) +"';";
            System.Data.DataTable tmpDataTable = DbEngine.GetDataTable(sql);
            // A key name that matches no column (a composite key's joined name, or no key at all)
            // and a DBNull EXTRA, which reads as an empty string, count as not auto-increment.
            object extra = tmpDataTable.Rows.Count == 0 ? null : tmpDataTable.Rows[0]["EXTRA"];
            bool isIden = extra != null && (extra.ToString().ToLower() == "auto_increment");
            if (isIden)
            {
                return true;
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
            string fName = GetPrimaryKeyName(tableName);
            string sql = @"Select * From INFORMATION_SCHEMA.COLUMNS where table_schema = '" + EscapeSql(GetDBName()) + "' and table_name = '" + EscapeSql(tableName) +"' and COLUMN_NAME = '" + EscapeSql(fName) + "';";
            System.Data.DataTable tmpDataTable = DbEngine.GetDataTable(sql);
            // A key name that matches no column (a composite key's joined name, or no key at all)
            // gives an empty type.
            string tmpFieldType = tmpDataTable.Rows.Count == 0 ? string.Empty : tmpDataTable.Rows[0]["data_type"].ToString().ToLower();
            // bigint is tested first because it also contains "int"; after it, tinyint, smallint,
            // mediumint and int all map to "int".
            if (tmpFieldType.Contains("bigint"))
            {
                return "long";
            }
            if (tmpFieldType.Contains("int"))
            {
                return "int";
            }
            // Fixed-length char and nchar keys map to "guid"; varchar does not start with char, so
            // it falls through and comes back as the raw type name, as does any other type.
            if (tmpFieldType.StartsWith("char") || tmpFieldType.StartsWith("nchar"))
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
        public override TableStruct GetOneTableStruct(string tableName)
        {
            // PrimaryKey gets the joined key name, a type from GetPrimaryKeyType and IsAllowNull
            // false; it is kept apart from AllFields, which holds only real columns.
            string fName = GetPrimaryKeyName(tableName);
            TableStruct ModelTable = new TableStruct();
            ModelField pk = new ModelField();
            pk.FieldName = fName.ToString();
            pk.IsAllowNull = false;
            pk.FieldType = GetPrimaryKeyType(tableName);
            ModelTable.IsIdentityPrimaryKey = GetIsIdentityPrimaryKey(fName.ToString(), tableName);
            ModelTable.PrimaryKey = pk;
            // SHOW FULL COLUMNS returns one row per column in table order (Field, Type, Collation,
            // Null, Key and more); QuoteName backticks the table because SHOW takes an identifier,
            // not a string literal.
            string sql = "show full columns from " + QuoteName(tableName);
            DbDataReader reader = DbEngine.GetDbDataReader(sql);
            while (reader.Read())
            {
                string FName = reader.GetString(0);
                // Type is the full declared type, such as int(11) or varchar(50), unlike the bare
                // data_type used by GetPrimaryKeyType.
                string FType = reader.GetString(1);
                // Ordinal 3 is the Null column, holding YES or NO, whatever the variable's name
                // suggests.
                string IsPK = reader.GetString(3);
                bool IsAllowNull = IsPK == "YES";
                ModelField tmpModelField = new ModelField();
                tmpModelField.FieldName = FName;
                tmpModelField.FieldType = FType;
                tmpModelField.IsAllowNull = IsAllowNull;
                // Column names within one table are unique, so each row adds exactly one
                // dictionary entry keyed by its name.
                ModelTable.AllFields.Add(FName, tmpModelField);
            }
            reader.Close();
            return ModelTable;
        }

        /// <summary>
        /// 获取一个表的数据结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override System.Data.DataTable GetTablesDataTableStruct(string tableName)
        {
            string sql = "show full columns from " + QuoteName(tableName);
            System.Data.DataTable table = DbEngine.GetDataTable(sql);
            return table;
        }

        /// <summary>
        /// 生成准备使用的实体类
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GenerateOneEntity(string tableName)
        {
            // Emits a class named after the table that derives from ModelBase. Its constructor
            // sets the table name, column count, set-class name (table name plus SetHZ), key name
            // and identity flag, and it is followed by a property, comment lines and a parameter
            // method for each column.
            System.Text.StringBuilder sbr = new StringBuilder();
            TableStruct ModelTable = GetOneTableStruct(tableName);
            Dictionary<string, ModelField> ModelFields = ModelTable.AllFields;
            sbr.Append("    public class " + tableName + ":" + GlobalStr.tab + "ModelBase" + GlobalStr.newLine + "    {" + GlobalStr.newLine);
            sbr.Append("        public " + tableName + "()" + GlobalStr.newLine + "        {" + GlobalStr.newLine);
            sbr.Append("            TableName = \"" + tableName + "\";" + GlobalStr.newLine);
            sbr.Append("            FieldCount = " + ModelFields.Count + ";" + GlobalStr.newLine);
            sbr.Append("            SetName = \"" + tableName + SetHZ + "\";" + GlobalStr.newLine + "            PrimaryKeyName = \"" + ModelTable.PrimaryKey.FieldName + "\";" + GlobalStr.newLine);
            // bool.ToString gives True or False; ToLower turns it into a C# literal.
            sbr.Append("            IsIdentityPrimaryKey = " + ModelTable.IsIdentityPrimaryKey.ToString().ToLower() + ";" + GlobalStr.newLine);
            sbr.Append("        }" + GlobalStr.newLine);
            foreach (var item in ModelFields)
            {
                // The comparison is with the joined key name, so under a composite key no column
                // is marked as the key and every column gets an Updatable marker.
                bool isPK = (item.Key == ModelTable.PrimaryKey.FieldName);
                string isPKString = isPK.ToString().ToLower();
                // The column's full MySQL type text goes through FieldDbTypeHelper, and the mapped
                // name plus whatever ToNullAbleString returns for the column's nullability becomes
                // the property type.
                string dbType = FieldDbTypeHelper.GetMySqlDbTypeByTypeName(item.Value.FieldType).ToString();
                sbr.Append("        public " + dbType + ToNullAbleString(item.Value.IsAllowNull, dbType) + GlobalStr.tab + item.Key + "{get;set;}" + GlobalStr.newLine);
                sbr.AppendLine("        //IsPrimaryKey:" + isPKString + ",FieldName:" + item.Key);
                sbr.Append("        //FieldType:" + dbType + ToNullAbleString(item.Value.IsAllowNull, dbType) + item.Key + GlobalStr.newLine);
                // Each generated get_Field_ method builds a parameter named after the column
                // through DBFactory.DefaultDB, not through this builder's DbEngine.
                sbr.Append("        public DbParameter get_Field_" + item.Key + "(object v)" + GlobalStr.newLine + "        {" + GlobalStr.newLine);
                sbr.Append("            return DBFactory.DefaultDB.GetParameter(\"" + item.Key + "\", v);" + GlobalStr.newLine + "        }" + GlobalStr.newLine);
                // Non-key columns get an Updatable marker line and the key column gets a blank
                // line in its place, so every field block has the same number of lines.
                if (!isPK)
                {
                    sbr.Append("        //Updatable:" + item.Key + GlobalStr.newLine);
                }
                else
                {
                    sbr.Append(GlobalStr.newLine);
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
            // Must equal the SetName written into the entity constructor; both are tableName plus
            // SetHZ.
            string SetName = tableName + SetHZ;
            System.Text.StringBuilder sbr = new StringBuilder();
            sbr.Append("    public class " + SetName + ":" + GlobalStr.tab + "ListBase" + GlobalStr.newLine + "    {" + GlobalStr.newLine);
            TableStruct ModelTable = GetOneTableStruct(tableName);
            Dictionary<string, ModelField> ModelFields = ModelTable.AllFields;
            // One getBy_ method per column, passing that column's key flag on to GetValueByField.
            foreach (var item in ModelFields)
            {
                bool isPK = (item.Key == ModelTable.PrimaryKey.FieldName);
                sbr.Append("        public object getBy_" + item.Key + "(object value)" + GlobalStr.newLine + "        {" + GlobalStr.newLine + "            return base.GetValueByField(\"" + item.Key + "\", value, " + isPK.ToString().ToLower() + ", \"" + tableName + "\");" + GlobalStr.newLine + "        }" + GlobalStr.newLine);
            }
            // A composite key's joined name matches no column, so the loop gives it no getBy_
            // method; one is added here with the key flag set to true. For key (a, b) this is
            // getBy_a_b.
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
            // Writes the using lines and opens the namespace named ModelName; the brace appended
            // after the table loop closes it.
            System.Text.StringBuilder mySb = new StringBuilder("using System;" + GlobalStr.newLine);
            mySb.Append("using System.Collections.Generic;" + GlobalStr.newLine + "using System.Data.Common;" + GlobalStr.newLine);
            mySb.Append("using System.Text;" + GlobalStr.newLine + "using Moon.Orm;" + GlobalStr.newLine);
            mySb.Append("namespace " + ModelName + GlobalStr.newLine + "{" + GlobalStr.newLine);
            string DbName = GetDBName();
            // Lists the tables again instead of using TableNameList, so tables added after
            // construction are included.
            string sql = "Select table_name From information_schema.TABLES where table_schema = '" + EscapeSql(DbName)+"' and TABLE_TYPE = 'BASE TABLE';";
            DbDataReader reader = DbEngine.GetDbDataReader(sql);
            // The finally block closes the reader even if generating a table throws.
            try
            {
                while (reader.Read())
                {
                    string TableName = reader.GetString(0);
                    // Each table yields its entity class and then its set class, each followed by
                    // GlobalStr.space.
                    string ModelCode = GenerateOneEntity(TableName);
                    mySb.Append(ModelCode + GlobalStr.space);
                    string SetCode = GenerateOneEntitySet(TableName);
                    mySb.Append(SetCode + GlobalStr.space);

                }
            }
            finally
            {
                reader.Close();
            }
            mySb.Append('}');

            return mySb.ToString();
        }

        /// <summary>
        /// 得到数据库中所有表
        /// </summary>
        /// <param name="linkString"></param>
        /// <returns></returns>
        public override List<string> GetDBsAllTableList(string linkString, string databaseName)
        {
            // Loads the MySQL provider from the file path stored in app settings under
            // GlobalAttribute.MySqlProviderPathName. Its connection and command types are then
            // found by name, so no compile-time reference to the provider is needed.
            string MySqlAssemblyPath = ConfigurationManager.AppSettings[GlobalAttribute.MySqlProviderPathName];
            Assembly asm = Assembly.LoadFile(MySqlAssemblyPath);
            DbConnection dbCon = null;
            Type connectionType = asm.GetType("MySql.Data.MySqlClient.MySqlConnection");
            Type[] classArgsTypeT = { typeof(string) };
            // Picks the MySqlConnection constructor that takes only a connection string.
            System.Reflection.ConstructorInfo classConstructT = connectionType.GetConstructor(classArgsTypeT);
            Object connectionObj = classConstructT.Invoke(new Object[] { linkString });
            dbCon = (DbConnection)connectionObj;
            dbCon.Open();
            string sql = "Select table_name From information_schema.TABLES where table_schema = '" + EscapeSql(databaseName) + "' and TABLE_TYPE = 'BASE TABLE';";
            Type commandType = asm.GetType("MySql.Data.MySqlClient.MySqlCommand");
            Type classArgsType = typeof(String);
            // The command constructor is matched on (string, actual connection type), because
            // MySqlCommand's overload takes the provider's own connection class rather than
            // DbConnection.
            Type[] classArgsType2 = { classArgsType, dbCon.GetType() };
            System.Reflection.ConstructorInfo classConstruct = commandType.GetConstructor(classArgsType2);
            Object obj = classConstruct.Invoke(new Object[] { sql, dbCon });
            DbCommand cmd = (DbCommand)obj;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = sql;

            List<string> tableNameList = new List<string>();
            DbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string TableName = reader.GetString(0);
                tableNameList.Add(TableName);
            }
            reader.Close();
            dbCon.Close();
            return tableNameList;
        }

        /// <summary>
        /// Doubles backslashes, which MySQL treats as escapes in string literals by default, and
        /// doubles single quotes: O'Brien becomes O''Brien and a\b becomes a\\b. Null stays null,
        /// which string concatenation adds as nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in backticks and doubles any backtick inside it, so my`tab becomes
        /// `my``tab`; null yields an empty quoted name.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }
    }
}
