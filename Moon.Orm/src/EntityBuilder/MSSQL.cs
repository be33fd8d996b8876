/*
 * Reads SQL Server schema metadata through DbEngine and builds entity source code as text. Table
 * names come from sysobjects, key columns from sp_pkeys, columns with their type and nullability
 * from sys.columns joined to sys.types, and the identity flag from INFORMATION_SCHEMA.COLUMNS.
 * GetOneTableStruct gathers these into a TableStruct, and GenerateOneEntity and
 * GenerateOneEntitySet each turn it into one class text. GetYourModel joins both for every user
 * table inside one namespace. Table and key names go into the SQL as quoted literals after
 * EscapeSqlLiteral doubles their single quotes.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using Moon.Orm;

namespace Moon.Orm.EntityBuilder
{
    public class MSSQL : DbBase
    {
        public MSSQL(string ModelName, string SetHZ) : this(ModelName, SetHZ, DBFactory.DefaultDB) { }
        /// <summary>
        /// ModelName becomes the generated namespace and SetHZ the suffix added to table names. The
        /// constructor itself queries the database, loading user table names (sysobjects type 'U')
        /// in name order into TableNameList.
        /// </summary>
        public MSSQL(string ModelName, string SetHZ, DB db)
        {
            this.DbEngine = db;

            this.ModelName = ModelName;
            this.SetHZ = SetHZ;
            TableNameList = new List<string>();
            string strSQL = "select [name] from sysobjects where [type]='U' order by [name]";
            System.Data.Common.DbDataReader rdr = DbEngine.GetDbDataReader(strSQL);
            while (rdr.Read())
            {
                string tableName = rdr.GetString(0);
                this.TableNameList.Add(tableName);
            }
            rdr.Close();
        }

        public MSSQL() { }

        /// <summary>
        /// Doubles each single quote so the value fits inside a '...' T-SQL literal, e.g. a'b
        /// becomes a''b; null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        
        /// <summary>
        /// Returns the first value the stored procedure Proc_PrimaryKeyType yields, as text. Any
        /// exception, such as one from a missing procedure, becomes the marker
        /// "UnknowPrimaryKeyType", which GetOneTableStruct then stores as the key's FieldType.
        /// </summary>
        public string GetPrimaryKeyType(string primaryKeyName, string tableName)
        {
            string strSQL = "EXECUTE   Proc_PrimaryKeyType   @TableName= '" + EscapeSqlLiteral(tableName) + "',    @PrimaryKeyName= '" + EscapeSqlLiteral(primaryKeyName) + "',    @type=   @type     output   ";
            string returnValue;
            try
            {
                returnValue = DbEngine.GetFirstData(strSQL).ToString();
            }
            catch (Exception)
            {
                returnValue = "UnknowPrimaryKeyType";
            }
            return returnValue;
        }

        /// <summary>
        /// Reads only the first identity column found through COLUMNPROPERTY. Returns true only
        /// when that column's name equals primaryKeyName exactly and case-sensitively; no rows or
        /// an empty value give false.
        /// </summary>
        public override bool GetIsIdentityPrimaryKey(string primaryKeyName, string tableName)
        {
            string strSQL = @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS 
WHERE TABLE_NAME = '" + EscapeSqlLiteral(tableName) + "' AND COLUMNPROPERTY(OBJECT_ID(TABLE_NAME), COLUMN_NAME, 'IsIdentity') = 1";
           
            object returnValue = DbEngine.GetFirstData(strSQL);
            if (returnValue != null && returnValue.ToString() != string.Empty)
                return returnValue.ToString() == primaryKeyName;
            else
                return false;
        }

        /// <summary>
        /// Example: key columns OrderId (KEY_SEQ 1) and LineNo (KEY_SEQ 2) give "OrderId,LineNo",
        /// then "OrderId_LineNo" after the replace below.
        /// </summary>
        public override string GetPrimaryKeyName(string tableName)
        {
            string strSQL = "exec sp_pkeys '" + EscapeSqlLiteral(tableName) + "'";
            System.Data.DataTable dt = DbEngine.GetDataSet(strSQL).Tables[0];
            // The key columns in KEY_SEQ order, joined by commas. A table without a primary key
            // gives an empty array, and drs[0] throws IndexOutOfRangeException.
            System.Data.DataRow[] drs = dt.Select("KEY_SEQ>=1", "KEY_SEQ");
            string PkeyName=drs[0]["COLUMN_NAME"].ToString();
            for (int i = 1; i < drs.Length; i++)
            {
                PkeyName += "," + drs[i]["COLUMN_NAME"];
            }
            // Only opening brackets are removed; a closing bracket in a name stays.
            PkeyName = PkeyName.Replace(',', '_').Replace("[",string.Empty);
            return PkeyName;
        }



        public override bool TableIsCompositePK(string tableName)
        {
            string strSQL = "exec sp_pkeys '" + EscapeSqlLiteral(tableName) + "'";
            System.Data.DataTable dt = DbEngine.GetDataSet(strSQL).Tables[0];
            // For a table without a key, drs is empty and drs[0] throws IndexOutOfRangeException
            // before the row count is reached.
            System.Data.DataRow[] drs = dt.Select("KEY_SEQ=1");
            string PkeyName = drs[0]["COLUMN_NAME"].ToString();

            // sp_pkeys gives one row for each key column, so more than one row is a composite key.
            if (dt.Rows.Count > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Emits the whole model on one line: using directives, a namespace named ModelName, then
        /// an entity class and an entity set class for each table in name order. Each table runs
        /// GetOneTableStruct twice, once in each generator, while this reader is still open.
        /// </summary>
        public override string GetYourModel()
        { 
            StringBuilder yourModel = new StringBuilder("using System; using System.Collections.Generic; ");
            yourModel.Append("using System.Text; ");
            yourModel.Append("using Moon.Orm.Attributes; ");
            yourModel.Append(@"namespace "+this.ModelName+" { ");
            string strSQL = "select [name] from sysobjects where [type]='U' order by [name]";
            System.Data.Common.DbDataReader rdr = DbEngine.GetDbDataReader(strSQL);
            while (rdr.Read())
            {
                string tableName = rdr.GetString(0);
                string strOneEntity = GenerateOneEntity(tableName);
                yourModel.Append(strOneEntity+" ");
                string strOneEntitySet = GenerateOneEntitySet(tableName);
                yourModel.Append(strOneEntitySet + " ");
            }
            rdr.Close();
            yourModel.Append('}');
            return yourModel.ToString();
        }

        /// <summary>
        /// PrimaryKey holds the name from GetPrimaryKeyName, which for a composite key is the
        /// joined name such as "OrderId_LineNo". AllFields holds the columns keyed by name in
        /// column_id order.
        /// </summary>
        public override TableStruct GetOneTableStruct(string tableName)
        {

            string primaryKeyName = this.GetPrimaryKeyName(tableName);
            TableStruct ts = new TableStruct();


            ModelField msPkey = new ModelField();

            msPkey.FieldName = primaryKeyName.ToString();
            msPkey.IsAllowNull = false;

            msPkey.FieldType = GetPrimaryKeyType(primaryKeyName.ToString(), tableName);


            ts.IsIdentityPrimaryKey = GetIsIdentityPrimaryKey(primaryKeyName, tableName);

            ts.PrimaryKey = msPkey;

            // The join on system_type_id gives nvarchar columns a second row for sysname, which
            // shares that id, and the filter drops it. Dictionary.Add below throws
            // ArgumentException if a column name still comes back twice.
            string sql = @"select a.name,b.name as type,a.is_nullable from sys.columns a left join sys.types b on a.system_type_id=b.system_type_id where object_id=(select object_id from sys.tables where name='" + EscapeSqlLiteral(tableName) + @"') and b.name!='sysname' order by a.column_id asc";

            System.Data.Common.DbDataReader rdr = DbEngine.GetDbDataReader(sql);
            try
            {
                while (rdr.Read())
                {
                    string fieldName = rdr.GetString(0);
                    string fieldType = rdr.GetString(1);
                    bool isAllowNull = rdr.GetBoolean(2);

                    ModelField msf = new ModelField();
                    msf.FieldName = fieldName;
                    msf.FieldType = fieldType;
                    msf.IsAllowNull = isAllowNull;

                    ts.AllFields.Add(fieldName, msf);

                }
            }
            finally
            {
                rdr.Close();
            }


            return ts;

        }


        /// <summary>
        /// Runs the same column query as GetOneTableStruct and returns it as a DataTable with
        /// columns name, type and is_nullable.
        /// </summary>
        public override System.Data.DataTable GetTablesDataTableStruct(string tableName)
        {
            string sql = @"select a.name,b.name as type,a.is_nullable from sys.columns a left join sys.types b on a.system_type_id=b.system_type_id where object_id=(select object_id from sys.tables where name='" + EscapeSqlLiteral(tableName) + @"') and b.name!='sysname' order by a.column_id asc";

            System.Data.DataTable dt = DbEngine.GetDataTable(sql);
            return dt;
        }

        /// <summary>
        /// Writes a class named after the table plus SetHZ (e.g. Orders with "Set" gives
        /// OrdersSet), with one block per column holding its name, key flag and table name as
        /// unquoted text. A column is flagged only when its name equals the stored key name, so a
        /// composite key is flagged through the extra joined-name block below.
        /// </summary>
        public override string GenerateOneEntitySet(string tableName)
        {
            string entitySetName = tableName + SetHZ;
            StringBuilder oneEtitySetModel = new StringBuilder();
            oneEtitySetModel.Append("public class " + entitySetName + " { ");
            TableStruct ts = GetOneTableStruct(tableName);
            Dictionary<string, ModelField> fieldList = ts.AllFields;
            foreach (KeyValuePair<string, ModelField> item in fieldList)
            {


                bool isPrimaryKey = item.Key == ts.PrimaryKey.FieldName;
                oneEtitySetModel.Append(@" 
public " + item.Key + @" 
{ 
    set; 
    get; 
    public string FieldName = " + item.Key + @";
    public bool IsPrimaryKey = " + isPrimaryKey.ToString().ToLower() + @";
    public string TableName = " + tableName + @"; 
}");



            }
            
            // TableIsCompositePK and both GetPrimaryKeyName calls each run sp_pkeys again.
            if (TableIsCompositePK(tableName) == true)
            {
                oneEtitySetModel.Append(@" 
public " + GetPrimaryKeyName(tableName) + @" 
{ 
    set; 
    get; 
    public string FieldName = " + GetPrimaryKeyName(tableName) + @";
    public bool IsPrimaryKey = true;
    public string TableName = " + tableName + @"; 
}"); 
            }

            oneEtitySetModel.Append("} ");
            string returnValue = oneEtitySetModel.ToString();
            return returnValue;
        }


        //生成一个实体
        public override string GenerateOneEntity(string tableName)
        {
            StringBuilder oneEntityModel = new StringBuilder();
            TableStruct ts = GetOneTableStruct(tableName);
            Dictionary<string, ModelField> fieldList = ts.AllFields;

            oneEntityModel.Append("public class " + tableName + " {");
            oneEntityModel.Append("public " + tableName + "() { ");
            oneEntityModel.Append("public static " + tableName + " SetIndex( int index ) ");
            oneEntityModel.Append("totalFields = new Field[" + fieldList.Count + "];");
            oneEntityModel.Append("public static string TableName = \"" + tableName + SetHZ + "\";public static string PrimaryKeyName =\"" + ts.PrimaryKey.FieldName + "\";");

            oneEntityModel.Append("public static bool IdentityPrimaryKey = " + ts.IsIdentityPrimaryKey.ToString().ToLower() + ";");
            oneEntityModel.Append("}");

            int fieldIndex = 0;
            foreach (KeyValuePair<string, ModelField> kv in fieldList)
            {
                bool isPrimaryKey = kv.Key == ts.PrimaryKey.FieldName;
                string isPrimaryKeyStrLower = isPrimaryKey.ToString().ToLower();

                // The DbType name becomes the property type text, e.g. bigint gives "Int64" and
                // nvarchar gives "String". An unrecognised type throws FormatException and stops
                // the whole model.
                string typeName=(FieldDbTypeHelper.GetSqlServerDbTypeByTypeName(kv.Value.FieldType)).ToString();

                oneEntityModel.Append("		public " + typeName + ToNullAbleString(kv.Value.IsAllowNull, typeName) + " " + kv.Key + " { ");
                // fieldIndex rises once per column, so columns fill totalFields[0], [1] and onward
                // in column_id order, matching the array size written above.
                oneEntityModel.AppendLine("totalFields[" + fieldIndex++ + "] = " + kv.Key + " = new Field(index++);");
                oneEntityModel.Append("public " + typeName + ToNullAbleString(kv.Value.IsAllowNull, typeName) + " " + kv.Key + " { ");
                oneEntityModel.Append("			set { " + kv.Key + ".V = value; }");
                oneEntityModel.Append("			get { return (" + kv.Key + ".V); }");

                // Only non-key columns get a static <name>IsPrimaryKey = false member.
                if (isPrimaryKey)
                {
                    oneEntityModel.Append("}");
                }
                else
                { 
                    oneEntityModel.Append("		public static bool " + kv.Key + "IsPrimaryKey = false; }");
                }
                oneEntityModel.Append("}");
            }
            oneEntityModel.Append("}");
             
            string returnValue = oneEntityModel.ToString();
            return returnValue;
        }

        /// <summary>
        /// Queries through a new Moon.Orm.MSSQL built from linkString rather than DbEngine, listing
        /// user table names in name order as the constructor does.
        /// </summary>
        public override List<string> GetDBsAllTableList(string linkString, string databaseName)
        { 
            string strSQL = "select [name] from sysobjects where [type]='U' order by [name]";

            System.Data.Common.DbDataReader rdr = new Moon.Orm.MSSQL(linkString).GetDbDataReader(strSQL);
            List<string> tableList = new List<string>();
            while (rdr.Read())
            {
                string tableName = rdr.GetString(0);
                tableList.Add(tableName);
            }
            rdr.Close();
            return tableList;
        }


    }
}
