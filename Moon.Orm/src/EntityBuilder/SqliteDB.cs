using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace Moon.Orm.EntityBuilder
{
    /// <summary>
    /// Sqlite数据库取得实体类型
    /// </summary>
    public class SqliteDB : DbBase
    {
        public SqliteDB()
        { }
        /// <summary>
        /// Uses DBFactory.DefaultDB as the engine; SetHZ is appended to each table name to form the
        /// name of its set class.
        /// </summary>
        public SqliteDB(string ModelName, string SetHZ) : this(ModelName, SetHZ, DBFactory.DefaultDB) { }
        public SqliteDB(string ModelName, string SetHZ, DB db)
        {
            this.ModelName = ModelName;
            this.SetHZ = SetHZ;
            this.DbEngine = db;
            TableNameList = new List<string>();

            // Tables are read once here, in rootpage order, and that order fixes the order of
            // entities in GetYourModel. SQLite's own sqlite_sequence (AUTOINCREMENT counters, no
            // key) is left out.
            string sqlStr = "SELECT name FROM sqlite_master WHERE type='table' and not name = 'sqlite_sequence' order by rootpage;";
            var dr = DbEngine.GetDbDataReader(sqlStr);
            while (dr.Read())
            {
                var tableName = dr.GetString(0);
                TableNameList.Add(tableName);
            }
            dr.Close();
        }

        private static string QuoteName(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        public override List<string> GetDBsAllTableList(string linkString, string databaseName)
        {
            string sqlStr = "SELECT name FROM sqlite_master WHERE type='table' and not name = 'sqlite_sequence' order by rootpage;";


            // Opens its own SQLITE engine from linkString rather than using DbEngine, and
            // databaseName is not used.
            var dr = new Moon.Orm.SQLITE(linkString).GetDbDataReader(sqlStr);
            var list = new List<string>();
            while (dr.Read())
            {
                var tableName = dr.GetString(0);
                list.Add(tableName);
            }
            dr.Close();
            return list;
        }

        public override bool TableIsCompositePK(string tableName)
        {
            string sqlTbaleInfo = "pragma   table_info (" + QuoteName(tableName) + ")";
            var key = string.Join(",", DbEngine.GetDataTable(sqlTbaleInfo).Select("pk<>0", "pk").Select(r => r["name"].ToString()));
            bool res = key.Contains(",");
            return res;
        }

        public override string GetPrimaryKeyName(string tableName)
        {
            string sqlTbaleInfo = "pragma   table_info (" + QuoteName(tableName) + ")";
            var key = string.Join(",", DbEngine.GetDataTable(sqlTbaleInfo).Select("pk<>0", "pk").Select(r => r["name"].ToString()));
            // Commas become underscores, so key columns id and code give id_code, and a table with
            // no key gives an empty string.
            var pkName = key.Replace(',', '_');
            return pkName;
        }

        public string GetPrimaryKeyType(string tableName)
        {
            string sqlTbaleInfo = "pragma   table_info (" + QuoteName(tableName) + ")";
            // Takes the declared type of the first key row only, so a composite key reports one
            // column's type; with no key column the [0] index throws IndexOutOfRangeException.
            var key = DbEngine.GetDataTable(sqlTbaleInfo).Select("pk<>0")[0]["type"].ToString();
            var pkName = key;
            return pkName;
        }

        public override string GenerateOneEntitySet(string tableName)
        {
            string className = tableName + SetHZ;
            StringBuilder sb = new StringBuilder();
            //开始生成实体module
            sb.Append("module " + className + @"
            { ");
            var tableStructInfo = GetOneTableStruct(tableName);
            var allFieldsDic = tableStructInfo.AllFields;

            foreach (var item in allFieldsDic)
            {
                // Compares each column against the joined key name, so with a composite key such
                // as id_code no single column matches and every column is emitted with false; the
                // combined name is added separately below.
                var IsPrimaryKey = (item.Key == tableStructInfo.PrimaryKey.FieldName);
                sb.Append(@"
                    export var " + item.Key + " = \"" + item.Key + "\", IsPrimaryKey:Boolean = "
                    + IsPrimaryKey.ToString().ToLower() + ";");
            }
            if (TableIsCompositePK(tableName))
            {
                sb.Append(@"
                    export var " + GetPrimaryKeyName(tableName) + " = \"" + GetPrimaryKeyName(tableName) + "\"" + @";");
            }
            // Emits the closing brace, then the prototype link to TableSet and a tableOf function
            // that maps each column name back to this table's name.
            sb.Append("\r\n" + "}" + className + @".prototype=new TableSet();
            export function tableOf(field:string):string
                    {");
            foreach (var item in allFieldsDic)
            {
                sb.Append(@"
                        if (field == """ + item.Key + @""") return """ + tableName + @""";");
            }
            sb.Append(@"
                    }");
            sb.Append(@"
            }");

            return sb.ToString();
        }

        public override TableStruct GetOneTableStruct(string tableName)
        {
            //取得该表的列相关信息
            string primaryKeyName = GetPrimaryKeyName(tableName);
            TableStruct tableStructInfo = new TableStruct();
            ModelField keyInfo = new ModelField();
            // For a composite key, the field name is the underscore-joined name and the type comes
            // from the first key column, so the key need not match any entry in AllFields.
            keyInfo.FieldName = primaryKeyName.ToString();
            keyInfo.IsAllowNull = false;
            keyInfo.FieldType = GetPrimaryKeyType(tableName);
            tableStructInfo.IsIdentityPrimaryKey = GetIsIdentityPrimaryKey(primaryKeyName, tableName);
            tableStructInfo.PrimaryKey = keyInfo;
            string sqlStr = "pragma   table_info (" + QuoteName(tableName) + ")";
            var dt = DbEngine.GetDataTable(sqlStr);
            DataRowCollection rows = dt.Rows;
            foreach (DataRow item in rows)
            {
                var fieldName = item["name"].ToString();
                var fieldType = item["type"].ToString();
                var isNull = item["notnull"].ToString();
                bool allowNull = isNull == "0" ? true : false;
                var modelFieldInfo = new ModelField();
                modelFieldInfo.FieldName = fieldName;
                modelFieldInfo.FieldType = fieldType;
                modelFieldInfo.IsAllowNull = allowNull;
                tableStructInfo.AllFields.Add(fieldName, modelFieldInfo);
            }

            return tableStructInfo;
        }

        public override DataTable GetTablesDataTableStruct(string tableName)
        {
            string sqlTbaleInfo = "pragma   table_info (" + QuoteName(tableName) + ")";
            DataTable tableStruct = DbEngine.GetDataTable(sqlTbaleInfo);
            return tableStruct;
        }

        public override bool GetIsIdentityPrimaryKey(string primaryKeyName, string tableName)
        {
            string sqlTbaleInfo = "pragma   table_info (" + QuoteName(tableName) + ")";
            // The primaryKeyName argument is not used. Only the first key row's declared type is
            // checked, uppercased and compared exactly, so integer counts as identity but INT or
            // BIGINT do not.
            var dataTypStr = DbEngine.GetDataTable(sqlTbaleInfo).Select("pk<>0")[0]["type"].ToString().ToUpper();
            if (dataTypStr == "INTEGER")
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
            StringBuilder sbClass = new StringBuilder();
            //取得该表的列相关信息
            TableStruct tableStructInfo = GetOneTableStruct(tableName);
            var allFieldsDic = tableStructInfo.AllFields;

            //开始生成实体class
            //类的前缀
            sbClass.Append(@"
            export module "+tableName+@"
            { ");
            //拼类名，tableName类
            sbClass.Append(@"
                export function name():string" + @"
                    { return " + @"""" + tableName + @""";" + @"
                    }");
            //////////////////////////////////////////////
            sbClass.Append(@"
                export class " + tableName + @"plus
                    {");
            // FieldCount counts every column, key columns included.
            sbClass.Append(@"
                    FieldCount=" + allFieldsDic.Count + ";");
            // Refers to the set class that GenerateOneEntitySet emits for this table (table name
            // plus SetHZ), which GetYourModel writes right after this entity.
            sbClass.Append(@"
                    TableSet=new " + tableName + SetHZ + @"();
                    PrimaryKeyName=TableSet." + tableStructInfo.PrimaryKey.FieldName + ";");
            sbClass.Append(@"
                    IsIdentityPrimaryKey=" + tableStructInfo.IsIdentityPrimaryKey.ToString().ToLower() + ";");
            sbClass.Append(@"
                    }");
            foreach (var field in allFieldsDic)
            {
                // Maps the declared SQLite type name through FieldDbTypeHelper, and
                // ToNullAbleString adds whatever suffix it returns for nullable columns.
                var dataType = FieldDbTypeHelper.GetSqliteDbTypeByTypeName(field.Value.FieldType).ToString();
                sbClass.Append(@"
                    private " + dataType + ToNullAbleString(field.Value.IsAllowNull, dataType) + " _" + field.Key + ";");
                sbClass.Append(@"
                    public " + dataType + ToNullAbleString(field.Value.IsAllowNull, dataType) + " " + field.Key + @"
                    {");
                sbClass.Append(@"
                        get { return _" + field.Key + "; }");
                sbClass.Append(@"
                        set { if (_" + field.Key + " != value) { _" + field.Key + " = value; OnPropertyChanged(\""
                    + field.Key + "\", _" + field.Key + "); } }");
                sbClass.Append(@"
                    }");
            }
            sbClass.Append(@"
            }");
            //////////////////////////////////////////////


            return sbClass.ToString();
        }

        public override string GetYourModel()
        {
            StringBuilder sbModel = new StringBuilder("//实体模型");
            sbModel.Append(@" 
");
            sbModel.Append(@" 
");
            sbModel.Append("module " + ModelName + @"
            {");
            // Each table contributes its entity text and then its set text, in the rootpage order
            // read by the constructor; the outer module closes with a single brace after the loop.
            foreach (string tableName in TableNameList)
            {
                var EntityObj = GenerateOneEntity(tableName);
                sbModel.Append(EntityObj + "\r\n");
                var SetObj = GenerateOneEntitySet(tableName);
                sbModel.Append(SetObj + "\r\n");
            }
            sbModel.Append('}');
            return sbModel.ToString();
        }
    }
}
