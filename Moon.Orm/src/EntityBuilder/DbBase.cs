using System;
using System.Collections.Generic;
using System.Data;


namespace Moon.Orm.EntityBuilder
{
    /// <summary>
    /// Base for database-specific generators. Each subclass supplies table discovery, key lookup
    /// and entity code for its own engine, while the selected database name is kept here.
    /// </summary>
    public abstract class DbBase : IDB
    {
        #region 变量
        public List<string> TableNameList;
        public string ModelName;
        public string SetHZ;
        public DB DbEngine;
        private string _cdbname;
        #endregion

        #region 虚方法
        public abstract bool GetIsIdentityPrimaryKey(string primaryKeyName, string tableName);
        public abstract string GetPrimaryKeyName(string tableName);
        public abstract string GetYourModel();
        public abstract TableStruct GetOneTableStruct(string tableName);
        public abstract string GenerateOneEntitySet(string tableName);
        public abstract string GenerateOneEntity(string tableName);
        /// <summary>
        /// 获得指定连接字符串指定数据库名称的所有的表
        /// </summary>
        /// <param name="linkString">连接字符串</param>
        /// <param name="databaseName">数据库名称</param>
        public abstract List<string> GetDBsAllTableList(string linkString, string databaseName);

        public abstract bool TableIsCompositePK(string tableName);

        public abstract DataTable GetTablesDataTableStruct(string tableName);
        #endregion

        #region 方法
        /// <summary>
        /// 值类型是否可为空转换
        /// </summary>
        protected string ToNullAbleString(bool isAllowNull, string typeName)
        {
            // Lowercasing lets DbType names such as "Int32" or "Boolean" match the cases below. A null
            // type name throws here.
            typeName = typeName.ToLower();
            switch (typeName)
            {
                case "boolean":
                case "int32":
                case "int64":
                    // The type name variable is reused to hold the nullable suffix for Boolean, Int32
                    // and Int64. Every other type gets an empty suffix.
                    typeName = "?";
                    break;
                default:
                    typeName = String.Empty;
                    break;
            }
            return isAllowNull && typeName == "?" ? "?" : "";
        }

        /// <summary>
        /// Stores the name for later reads through GetDBName. Nothing here checks it.
        /// </summary>
        public void SetDbName(string databaseName) {
            _cdbname = databaseName;
        }

        public string GetDBName() {
            // Until SetDbName is called, the database is the one the engine's connection string names.
            return _cdbname ?? DbEngine.GetDbConnection().Database;
        }
        #endregion
    }
}
