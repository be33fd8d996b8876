/*
 * Declares what every database engine gives Moon.Orm: connections and commands, SQL run as a
 * scalar, reader, DataSet, DataTable, DataView or row count, parameterized statements, stored
 * procedures, paging into entity lists and two-entity joins. Only the two settings and the
 * transaction overload of GetDbCommand are not abstract. Most operations come as overloads that
 * differ only in where they run. One has no connection argument, so the subclass must get a
 * connection itself. The others take a caller's DbConnection or DbTransaction, so several calls
 * can share one connection or one transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Moon.Orm
{
    /// <summary>
    /// 各数据库引擎(MSSQL,MYSQL,PostgreSql,SQLITE)的抽象基类
    /// </summary>
    public abstract class DB
    {
        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 当前数据库类型
        /// </summary>
        public DatabasesType DBType { get; set; }

        /// <summary>
        /// 创建在指定事务中执行的命令(使用事务所在的连接)
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <param name="tran">外部传入的事务</param>
        /// <returns>数据库命令</returns>
        public DbCommand GetDbCommand(string cmdString, DbTransaction tran)
        {
            // Builds the command on the transaction's own connection through the abstract
            // connection overload, then binds the transaction. ADO.NET providers such as SqlClient
            // refuse a command on a connection with a pending local transaction unless that
            // transaction is assigned. A null tran throws NullReferenceException before any
            // command is made.
            DbCommand cmd = this.GetDbCommand(cmdString, tran.Connection);
            cmd.Transaction = tran;
            return cmd;
        }

        #region 安全字符串
        public abstract string ToSafeString(string str);
        public abstract string ToSimplieSafe(string str);
        #endregion

        #region 连接与命令
        public abstract DbConnection GetDbConnection();
        public abstract DbConnection GetOpenDbConnection();
        public abstract DbCommand GetDbCommand(string cmdString);
        public abstract DbCommand GetDbCommand(string cmdString, DbConnection conn);
        public abstract DbCommand GetProcDbCommand(string procName);
        public abstract DbCommand GetProcDbCommand(string procName, DbConnection conn);
        #endregion

        #region SQL语句
        public abstract object GetFirstData(string cmdString);
        public abstract object GetFirstData(string cmdString, DbConnection conn);
        public abstract DbDataReader GetDbDataReader(string cmdString);
        public abstract DbDataReader GetDbDataReader(string cmdString, DbConnection conn);
        public abstract DataSet GetDataSet(string cmdString);
        public abstract DataSet GetDataSet(string cmdString, DbConnection conn);
        public abstract DataSet GetDataSet(string cmdString, DbTransaction dbtransation);
        public abstract DataTable GetDataTable(string cmdString);
        public abstract DataTable GetDataTable(string cmdString, DbConnection conn);
        public abstract DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState);
        public abstract DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState, DbConnection conn);
        public abstract int ExecuteOneSql(string cmdString);
        public abstract int ExecuteOneSql(string cmdString, DbConnection conn);
        /// <summary>
        /// The three overloads run one parameterized statement. The first is given a flag for
        /// starting its own transaction; the others run on the caller's connection or inside the
        /// caller's transaction. The result is a plain object, and the example prints it after
        /// passing type 1.
        /// </summary>
        public abstract object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, bool startTransaction, int type);
        public abstract object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbConnection conn, int type);
        public abstract object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbTransaction tran, int type);
        #endregion

        #region 存储过程
        /// <summary>
        /// ExecuteProc gets its parameters as a Queue, so the subclass sees them in the order they
        /// were enqueued. The ExecutePro* methods take a List instead and put the procedure name
        /// last.
        /// </summary>
        public abstract int ExecuteProc(string procName, Queue<DbParameter> parameters);
        public abstract int ExecuteProc(string procName, Queue<DbParameter> parameters, DbConnection conn);
        public abstract int ExecuteProc(string procName, Queue<DbParameter> parameters, DbTransaction dbtransation);
        public abstract List<T> ExecuteProToList<T>(List<DbParameter> parameters, string procName) where T : new();
        public abstract int ExecuteProWithNonQuery(List<DbParameter> parameters, string procName);
        public abstract DataSet ExecuteProToDataSet(List<DbParameter> parameters, string procName);
        #endregion

        #region 分页
        /// <summary>
        /// Each paging overload takes the index range and the primary key Field, plus either a
        /// condition Field or raw SQL text; the example passes 1 and 3 with key.BiggerThan(0). The
        /// web overloads take no range, and two of them take the total row count from the caller.
        /// </summary>
        public abstract List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition) where T : new();
        public abstract List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition, DbConnection conn) where T : new();
        public abstract List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable) where T : new();
        public abstract List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable, DbConnection conn) where T : new();
        public abstract List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition) where T : new();
        public abstract List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, DbConnection conn) where T : new();
        public abstract List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount) where T : new();
        public abstract List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount, DbConnection conn) where T : new();
        #endregion

        #region 关联查询
        public abstract List<JoinData<LeftT, RightT>> GetLeftJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields) where LeftT : new() where RightT : new();
        public abstract List<JoinData<LeftT, RightT>> GetRightJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields) where LeftT : new() where RightT : new();
        #endregion
    }
}
