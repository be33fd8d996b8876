/*
 * Implements the DB contract for an ACCESS database over OLE DB: each method turns SQL text into
 * an OleDbCommand, opens a connection, runs the command, and returns a scalar, a row count, a
 * reader, a DataSet/DataTable/DataView, or entities built row by row through MoonFastInvoker.
 * Overloads without a connection argument build a fresh OleDbConnection from ConnectionString and
 * close it themselves, either in a finally block or by closing the reader opened with
 * CommandBehavior.CloseConnection. Overloads taking a DbConnection or DbTransaction open it only
 * if needed and leave it open for the caller. Descending paging is done with nested TOP queries
 * after a row count, and the web variants read startIndex, endIndex and an optional sumCount from
 * the current request's query string. Paging and join methods store the SQL they run in
 * DBFactory.CurrentSql.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Web;
using System.Text;
using System.Reflection.Emit;
using System.Linq;

namespace Moon.Orm
{
    public partial class ACCESS : DB
    {
        /// <summary>
        /// Only stores settings; no connection is created or opened here. Every later
        /// GetDbConnection call builds a new OleDbConnection from ConnectionString.
        /// </summary>
        public ACCESS(string connectionString)
            : base()
        {
            ConnectionString = connectionString;
            DBType = DatabasesType.ACCESS;
        }

        /// <summary>
        /// 对SQL字符串进行安全处理
        /// </summary>
        /// <param name="str">待处理字符串</param>
        /// <returns>安全的SQL字符串</returns>
        public override string ToSafeString(string str)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's
            // becomes it''s; null and empty strings are returned unchanged.
            return (string.IsNullOrEmpty(str) ? str : str.Replace("'", "''"));
        }

        /// <summary>
        /// 对Sql字符串进行简单的安全处理，将单引号转义成两个单引号
        /// </summary>
        /// <param name="str">被转义的字符串</param>
        /// <returns>转义后的字符串</returns>
        public override string ToSimplieSafe(string str)
        {
            // Applies the same quote doubling as ToSafeString, so both methods give identical
            // output for any input.
            return (string.IsNullOrEmpty(str) ? str : str.Replace("'", "''"));
        }

        #region GetPaged SQL语句

        /// <summary>
        /// WEB下倒序分页
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="primaryKey">主键字段</param>
        /// <param name="condition">查询条件</param>
        /// <param name="sumCount">总条数</param>
        /// <returns>倒序分页列表</returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount)
        {
            // Needs a live HTTP request: HttpContext.Current is dereferenced directly, and
            // int.Parse throws if startIndex or endIndex is missing or not a number.
            var request = HttpContext.Current.Request;

            int startIndex = int.Parse(request.QueryString["startIndex"]);
            int pageIndex = int.Parse(request.QueryString["endIndex"]);
            // Positions are counted from the highest key down. Example: sumCount 100, startIndex
            // 1, endIndex 10 gives an inner TOP 100 and an outer TOP 10, so the ten highest keys
            // are returned; startIndex 11, endIndex 20 gives TOP 90 then TOP 10, so the rows
            // ranked 11 to 20 from the top are returned.
            long _startIndex = sumCount - startIndex + 1;
            long _endIndex = sumCount - pageIndex + 1;
            // The inner query takes the first _startIndex rows in ascending key order under the
            // alias TableName_, and the outer query reverses that order and keeps the page size.
            // condition.WhereContent is inserted verbatim.
            string sqls = "select top " + (pageIndex - startIndex + 1) + " * from (select top " + _startIndex + " * from " + primaryKey.TableName + " where " + condition.WhereContent + " order by " + primaryKey.FieldName + " asc) " + primaryKey.TableName + "_ order by " + primaryKey.FieldName + " desc";
            DBFactory.CurrentSql = sqls;
            // The reader owns a connection of its own that was opened with CloseConnection, so
            // closing the reader in the finally block also closes that connection, even when
            // mapping a row throws.
            DbDataReader sdr = GetDbDataReader(sqls);
            List<T> listt = new List<T>();

            try
            {
                while (sdr.Read())
                {
                    // MoonFastInvoker builds a new T from the reader's current row, and the list
                    // keeps the reader's descending order.
                    T model = MoonFastInvoker<T>.GetTFrom(sdr);
                    listt.Add(model);
                }
            }
            finally
            {
                sdr.Close();
            }

            return listt;
        }

        /// <summary>
        /// 倒序分页List列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="primaryKey">不为空的唯一主键（字段）</param>
        /// <param name="condition">查询条件</param>
        /// <returns>List列表</returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition)
        {
            var request = HttpContext.Current.Request;

            // If the caller already passes sumCount in the query string, the count query is
            // skipped. Otherwise the condition-based GetPagedListDesc counts the rows first, which
            // costs one extra round trip.
            if (!string.IsNullOrEmpty(request.QueryString["sumCount"]))
            {
                long sumCount = long.Parse(request.QueryString["sumCount"]);

                return GetWebPagedListDesc<T>(primaryKey, condition, sumCount);
            }
            else
            {
                int startIndex = int.Parse(request.QueryString["startIndex"]);
                int pageIndex = int.Parse(request.QueryString["endIndex"]);

                return GetPagedListDesc<T>(startIndex, pageIndex, primaryKey, condition);
            }
        }

        /// <summary>
        /// 获取倒序分页列表
        /// </summary>
        /// <typeparam name="T">实体对象类型（表名）</typeparam>
        /// <param name="startIndex">开始记录位置</param>
        /// <param name="endIndex">结束记录位置</param>
        /// <param name="primaryKey">不为空的唯一主键（字段）</param>
        /// <param name="sqlsForTempTable">一个用于创建临时表的SQL语句</param>
        /// <returns>返回对应类型实体集合列表</returns>
        public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable)
        {
            // Wraps the caller's SELECT as the derived table temp_ to count its rows. GetFirstData
            // opens and closes a separate connection for this count.
            string sqls1 = "select count(*) as maxCount from (" + sqlsForTempTable + ") temp_";
            long sumCount = Convert.ToInt64(GetFirstData(sqls1));
            long _startIndex = sumCount - startIndex + 1;
            long _endIndex = sumCount - endIndex + 1;
            // The same TOP-in-TOP reversal as the web paging, applied to the caller's SELECT. The
            // outer derived table has no alias, and primaryKey.FieldName must be a column of that
            // SELECT's output.
            string sqls = "select top " + (endIndex - startIndex + 1) + " * from (select top " + _startIndex + " * from (" + sqlsForTempTable + ") temp_ order by " + primaryKey.FieldName + " asc) order by " + primaryKey.FieldName + " desc";
            DBFactory.CurrentSql = sqls;
            DbDataReader sdr = GetDbDataReader(sqls);
            List<T> listt = new List<T>();

            // If Read or the mapping throws, the reader is not closed here. When the loop
            // completes, the Close after it also releases the connection through CloseConnection.
            while (sdr.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(sdr);
                listt.Add(model);
            }
            sdr.Close();

            return listt;
        }

        /// <summary>
        /// 获取倒序分页列表
        /// </summary>
        /// <typeparam name="T">实体对象类型（表名）</typeparam>
        /// <param name="startIndex">开始记录位置</param>
        /// <param name="endIndex">结束记录位置</param>
        /// <param name="primaryKey">不为空的唯一主键（字段）</param>
        /// <param name="condition">查询条件</param>
        /// <returns>返回对应类型实体集合列表</returns>
        public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition)
        {
            // The count is run on DBFactory.DefaultDB rather than on this instance, and its WHERE
            // text goes through WhereChecker.ToSafeString. The total therefore comes from whatever
            // database is the default, and that total decides the TOP sizes below.
            string sqls1 = "select count(*)  from " + primaryKey.TableName + " where " + WhereChecker.ToSafeString(condition.WhereContent);
            long sumCount = Convert.ToInt64(DBFactory.DefaultDB.GetFirstData(sqls1));
            long _startIndex = sumCount - startIndex + 1;
            long _endIndex = sumCount - endIndex + 1;
            // Builds the same nested TOP query as the web variant, with the count just taken
            // standing in for sumCount.
            string sqls = "select top " + (endIndex - startIndex + 1) + " * from (select top " + _startIndex + " * from " + primaryKey.TableName + " where " + condition.WhereContent + " order by " + primaryKey.FieldName + " asc) " + primaryKey.TableName + "_ order by " + primaryKey.FieldName + " desc";
            DBFactory.CurrentSql = sqls;
            DbDataReader sdr = GetDbDataReader(sqls);
            List<T> listt = new List<T>();

            while (sdr.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(sdr);
                listt.Add(model);
            }
            sdr.Close();

            return listt;
        }

        #endregion GetPaged SQL语句

        #region 常规SQL SELECT语句

        /// <summary>
        /// 获取首行首列数据
        /// </summary>
        /// <param name="cmdString">命令（文本）</param>
        /// <returns>object类型数据</returns>
        public override object GetFirstData(string cmdString)
        {
            // Uses a new connection and closes it in finally whether ExecuteScalar succeeds or
            // throws. ExecuteScalar returns the first column of the first row, or null when there
            // are no rows.
            DbCommand cmd = GetDbCommand(cmdString);
            cmd.Connection.Open();
            try
            {
                return cmd.ExecuteScalar();
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// 当前执行SQL语句执行DataReader对象查询
        /// </summary>
        /// <remarks>记住，使用完之后，一定要关闭</remarks>
        /// <param name="cmdString">命令（文本）</param>
        /// <returns>DbDataReader</returns>
        public override DbDataReader GetDbDataReader(string cmdString)
        {
            // The caller must close the returned reader; because of
            // CommandBehavior.CloseConnection, that single Close also closes the connection
            // created here.
            DbCommand cmd = GetDbCommand(cmdString);
            cmd.Connection.Open();
            DbDataReader sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            return sdr;
        }

        /// <summary>
        /// 获取DbConnection
        /// </summary>
        /// <returns>DbConnection对象</returns>
        public override DbConnection GetDbConnection()
        {
            // Returns a new, unopened connection on each call, and the caller owns it.
            var conn = new OleDbConnection(ConnectionString);
            return conn;
        }

        /// <summary>
        /// 获取DbCommand实例
        /// </summary>
        /// <param name="cmdString">cmdString</param>
        /// <returns>DbCommand实例</returns>
        public override DbCommand GetDbCommand(string cmdString)
        {
            // The cast holds as long as GetDbConnection returns an OleDbConnection; any override
            // of it must keep doing so.
            DbCommand cmd = new OleDbCommand(cmdString, (OleDbConnection)GetDbConnection());
            return cmd;
        }

        /// <summary>
        /// 获取过滤，排序后DataView
        /// </summary>
        /// <param name="cmdString">Sql字符串</param>
        /// <param name="RowFilter">WHERE条件</param>
        /// <param name="Sort">排序字段</param>
        /// <param name="RowState">行过滤器中使用的类型的更改</param>
        /// <returns>过滤，排序后的DataView</returns>
        public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState)
        {
            // RowFilter and Sort use DataView expression syntax and are applied in memory after
            // the whole query result has been loaded.
            DataView dv = new DataView(GetDataTable(cmdString), RowFilter, Sort, RowState);
            return dv;
        }

        /// <summary>
        /// 查询指定表
        /// </summary>
        /// <param name="cmdString">Sql字符串</param>
        /// <returns>DataTable</returns>
        public override DataTable GetDataTable(string cmdString)
        {
            // Only the first result table is returned; any other tables filled by the query are
            // dropped.
            DataTable dataTable = GetDataSet(cmdString).Tables[0];
            return dataTable;
        }

        /// <summary>
        /// 获取DataSet
        /// </summary>
        /// <param name="cmdString">Sql字符串</param>
        /// <returns>DataSet</returns>
        public override DataSet GetDataSet(string cmdString)
        {
            // The conn overload opens this connection and leaves it open, so the using block is
            // what closes and disposes it once the DataSet has been filled.
            using (DbConnection conn = GetDbConnection())
            {
                DataSet dataset = GetDataSet(cmdString, conn);
                return dataset;
            }
        }

        #endregion 常规SQL SELECT语句

        #region SQL 增删改

        /// <summary>
        /// 执行带参数SQL语句
        /// </summary>
        /// <param name="parameters">参数列表</param>
        /// <param name="sql">待执行的SQL语句</param>
        /// <param name="startTransaction">是否开启事务处理</param>
        /// <param name="type">0无返回主键，1返回主键</param>
        /// <returns></returns>
        public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, bool startTransaction, int type)
        {
            // An empty or null dictionary is rejected before any connection is created, so this
            // method cannot run SQL without parameters; ExecuteOneSql covers that case.
            object result = null;
            if (parameters == null || parameters.Count == 0)
            {
                throw new System.ArgumentException("parameters");
            }

            var cmd = (OleDbCommand)GetDbCommand(sql);
            int no = 1;
            // The dictionary keys are not used. Values are added as @p1, @p2, and so on, in the
            // order the dictionary enumerates them, and OLE DB binds parameters by position. The
            // placeholders in sql must therefore appear in that same order.
            foreach (var para in parameters)
            {
                cmd.Parameters.AddWithValue("@p" + no, para.Value);
                no++;
            }
            // The command's connection was created by GetDbCommand and is still closed at this
            // point, so it is opened here.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            if (startTransaction == false)
            {
                try
                {
                    // SELECT @@IDENTITY reports the last identity generated on the current
                    // connection. It must run on this same command and connection before the
                    // finally block closes it, which is why the parameters are cleared and the
                    // command text is replaced instead of opening a new command. Any type other
                    // than 1 leaves the result null.
                    cmd.ExecuteNonQuery();
                    if (type == 1)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "SELECT @@IDENTITY";

                        result = cmd.ExecuteScalar();
                    }
                }
                finally
                {
                    cmd.Connection.Close();
                }
            }
            else
            {
                // In the transaction branch the statement runs through ExecuteScalar, so the
                // result is the first value of any row it returns, unless type 1 replaces it with
                // the identity. Any failure rolls back and is rethrown wrapped in
                // InvalidOperationException, and the connection is closed in either case.
                OleDbTransaction dbTran = cmd.Connection.BeginTransaction();
                cmd.Transaction = dbTran;
                try
                {
                    result = cmd.ExecuteScalar();
                    if (type == 1)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "SELECT @@IDENTITY";
                        result = cmd.ExecuteScalar();
                    }
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw new System.InvalidOperationException("发生了事务异常！", ex);
                }
                finally
                {
                    cmd.Connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// 执行无参数的SQL语句
        /// </summary>
        /// <param name="cmdString">SQL语句</param>
        /// <returns>成功执行的条数</returns>
        public override int ExecuteOneSql(string cmdString)
        {
            // Returns what ExecuteNonQuery reports (affected rows) and closes its own connection
            // in finally, even on error.
            DbCommand cmd = GetDbCommand(cmdString);
            cmd.Connection.Open();
            try
            {
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        #endregion SQL 增删改

        #region Conn不为空的方法

        /// <summary>
        /// 当前执行SQL语句执行DataReader对象查询
        /// </summary>
        /// <remarks>记住，使用完之后，一定要关闭</remarks>
        /// <param name="cmdString">命令（文本）</param>
        /// <param name="conn">当前connection</param>
        /// <returns>DbDataReader</returns>
        public override DbDataReader GetDbDataReader(string cmdString, DbConnection conn)
        {
            // Unlike the overload without a connection, the reader is opened without
            // CloseConnection. Closing it leaves the caller's connection open, and the caller
            // remains responsible for closing it.
            DbCommand cmd = GetDbCommand(cmdString, conn);
            if (cmd.Connection.State != ConnectionState.Open)
            {
                cmd.Connection.Open();
            }

            DbDataReader sdr = cmd.ExecuteReader();
            return sdr;
        }

        /// <summary>
        /// 获取DbCommand实例
        /// </summary>
        /// <param name="cmdString">cmdString</param>
        /// <param name="conn">当前connection</param>
        /// <returns>DbCommand实例</returns>
        public override DbCommand GetDbCommand(string cmdString, DbConnection conn)
        {
            // conn must be an OleDbConnection, otherwise the cast throws. The command does not
            // open the connection.
            DbCommand cmd = new OleDbCommand(cmdString, (OleDbConnection)conn);
            return cmd;
        }

        /// <summary>
        /// WEB下倒序分页
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="primaryKey">主键字段</param>
        /// <param name="condition">查询条件</param>
        /// <param name="sumCount">总条数</param>
        /// <param name="conn">当前connection</param>
        /// <returns>倒序分页列表</returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount, DbConnection conn)
        {
            // Same paging arithmetic and SQL as the web overload without a connection, but run on
            // the caller's connection, which stays open after the reader is closed.
            var request = HttpContext.Current.Request;

            int startIndex = int.Parse(request.QueryString["startIndex"]);
            int pageIndex = int.Parse(request.QueryString["endIndex"]);
            long _startIndex = sumCount - startIndex + 1;
            long _endIndex = sumCount - pageIndex + 1;
            string sqls = "select top " + (pageIndex - startIndex + 1) + " * from (select top " + _startIndex + " * from " + primaryKey.TableName + " where " + condition.WhereContent + " order by " + primaryKey.FieldName + " asc) " + primaryKey.TableName + "_ order by " + primaryKey.FieldName + " desc";
            DBFactory.CurrentSql = sqls;
            DbDataReader sdr = GetDbDataReader(sqls, conn);
            List<T> listt = new List<T>();

            while (sdr.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(sdr);
                listt.Add(model);
            }
            sdr.Close();

            return listt;
        }

        /// <summary>
        /// 倒序分页List列表
        /// </summary>
        /// <typeparam name="T">目标类型</typeparam>
        /// <param name="primaryKey">不为空的唯一主键（字段）</param>
        /// <param name="condition">查询条件</param>
        /// <param name="conn">当前connection</param>
        /// <returns>List列表</returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, DbConnection conn)
        {
            var request = HttpContext.Current.Request;

            if (!string.IsNullOrEmpty(request.QueryString["sumCount"]))
            {
                long sumCount = long.Parse(request.QueryString["sumCount"]);

                // When sumCount is given, the page runs on conn and no count query is issued.
                return GetWebPagedListDesc<T>(primaryKey, condition, sumCount, conn);
            }
            else
            {
                int startIndex = int.Parse(request.QueryString["startIndex"]);
                int pageIndex = int.Parse(request.QueryString["endIndex"]);

                // Without sumCount, this goes to the condition-based GetPagedListDesc overload
                // with a connection, which must work out the total itself.
                return GetPagedListDesc<T>(startIndex, pageIndex, primaryKey, condition, conn);
            }
        }

        /// <summary>
        /// 获取倒序分页列表
        /// </summary>
        /// <typeparam name="T">实体对象类型（表名）</typeparam>
        /// <param name="startIndex">开始记录位置</param>
        /// <param name="endIndex">结束记录位置</param>
        /// <param name="primaryKey">不为空的唯一主键（字段）</param>
        /// <param name="sqlsForTempTable">一个用于创建临时表的SQL语句</param>
        /// <param name="conn">当前connection</param>
        /// <returns>返回对应类型实体集合列表</returns>
        public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable, DbConnection conn)
        {
            // This count goes through GetFirstData without conn, so it runs on a separate
            // connection built from ConnectionString, not on the caller's connection.
            string sqls1 = "select count(*) as maxCount from (" + sqlsForTempTable + ") temp_";
            long sumCount = Convert.ToInt64(GetFirstData(sqls1));
            long _startIndex = sumCount - startIndex + 1;
            long _endIndex = sumCount - endIndex + 1;
            string sqls = "select top " + (endIndex - startIndex + 1) + " * from (select top " + _startIndex + " * from (" + sqlsForTempTable + ") temp_ order by " + primaryKey.FieldName + " asc) order by " + primaryKey.FieldName + " desc";
            DBFactory.CurrentSql = sqls;
            // Only the page query uses conn. The reader is closed after the loop, but conn stays
            // open.
            DbDataReader sdr = GetDbDataReader(sqls, conn);
            List<T> listt = new List<T>();

            while (sdr.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(sdr);
                listt.Add(model);
            }
            sdr.Close();

            return listt;
        }

        /// <summary>
        /// 获取首行首列数据
        /// </summary>
        /// <param name="cmdString">命令（文本）</param>
        /// <param name="conn">当前connection</param>
        /// <returns>object类型数据</returns>
        public override object GetFirstData(string cmdString, DbConnection conn)
        {
            // Opens conn only if it is not already open, and never closes it, so the caller can
            // run several calls on one connection.
            DbCommand cmd = GetDbCommand(cmdString, conn);
            if (cmd.Connection.State != ConnectionState.Open)
            {
                cmd.Connection.Open();
            }

            var result = cmd.ExecuteScalar();
            return result;
        }

        /// <summary>
        /// 获取过滤，排序后DataView
        /// </summary>
        /// <param name="cmdString">Sql字符串</param>
        /// <param name="RowFilter">选择条件</param>
        /// <param name="Sort">排序字段</param>
        /// <param name="RowState">行过滤器中使用的类型的更改</param>
        /// <param name="conn">当前connection</param>
        /// <returns>过滤，排序后的DataView</returns>
        public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState, DbConnection conn)
        {
            DataView dv = new DataView(GetDataTable(cmdString, conn), RowFilter, Sort, RowState);
            return dv;
        }

        /// <summary>
        /// 查询指定表
        /// </summary>
        /// <param name="cmdString">Sql字符串</param>
        /// <param name="conn">当前connection</param>
        /// <returns>DataTable</returns>
        public override DataTable GetDataTable(string cmdString, DbConnection conn)
        {
            DataTable dataTable = GetDataSet(cmdString, conn).Tables[0];
            return dataTable;
        }

        /// <summary>
        /// 获取DataSet
        /// </summary>
        /// <param name="cmdString">Sql字符串</param>
        /// <param name="conn">当前connection</param>
        /// <returns>DataSet</returns>
        public override DataSet GetDataSet(string cmdString, DbConnection conn)
        {
            // The connection is opened before Fill and not closed afterwards, so it stays open for
            // the caller. A closed connection handed to Fill would be opened and closed by the
            // adapter itself.
            OleDbCommand cmd = (OleDbCommand)GetDbCommand(cmdString, conn);
            if (cmd.Connection.State != ConnectionState.Open)
            {
                cmd.Connection.Open();
            }

            OleDbDataAdapter da = new OleDbDataAdapter(cmd);
            da.SelectCommand = cmd;
            DataSet ds = new DataSet();
            da.Fill(ds);
            return ds;
        }

        /// <summary>
        /// 执行Sql语句获取DataSet实例
        /// </summary>
        /// <param name="cmdString">命令（文本）</param>
        /// <param name="tran">事务</param>
        /// <returns>DataSet实例</returns>
        public override DataSet GetDataSet(string cmdString, DbTransaction tran)
        {
            // The command must be enlisted in tran: with OLE DB, executing a command on a
            // connection that has a pending transaction fails unless its Transaction property is
            // set. tran.Connection must therefore be an open-able OleDbConnection that belongs to
            // tran.
            OleDbCommand cmd = (OleDbCommand)GetDbCommand(cmdString, tran.Connection);
            if (cmd.Connection.State != ConnectionState.Open)
            {
                cmd.Connection.Open();
            }

            cmd.Transaction = tran as OleDbTransaction;
            OleDbDataAdapter da = new OleDbDataAdapter(cmd);
            da.SelectCommand = cmd;
            DataSet ds = new DataSet();
            da.Fill(ds);
            return ds;
        }

        /// <summary>
        /// 执行带参数SQL语句
        /// </summary>
        /// <param name="parameters">参数列表</param>
        /// <param name="sql">待执行的SQL语句</param>
        /// <param name="tran">事务</param>
        /// <param name="type">0无返回主键，1返回主键</param>
        /// <returns></returns>
        public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbTransaction tran, int type)
        {
            // Neither commits nor rolls back; the caller owns the transaction, and the connection
            // is left open.
            object result = null;
            if (parameters == null || parameters.Count == 0)
            {
                throw new System.ArgumentException("parameters");
            }

            var cmd = (OleDbCommand)GetDbCommand(sql, tran);
            int no = 1;
            // Values are bound positionally as @p1, @p2, and so on, in dictionary enumeration
            // order; the keys are ignored, the same as in the other ExecuteSqlByParameters
            // overloads.
            foreach (var para in parameters)
            {
                cmd.Parameters.AddWithValue("@p" + no, para.Value);
                no++;
            }

            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            cmd.ExecuteNonQuery();

            // The identity is read on the same command, and therefore the same connection and
            // session as the insert, so @@IDENTITY returns the value generated by that statement.
            // A type other than 1 returns null.
            if (type == 1)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT @@IDENTITY";

                result = cmd.ExecuteScalar();
            }

            return result;
        }

        /// <summary>
        /// 执行带参数SQL语句
        /// </summary>
        /// <param name="parameters">参数列表</param>
        /// <param name="sql">待执行的SQL语句</param>
        /// <param name="conn">当前connection</param>
        /// <param name="type">0无返回主键，1返回主键</param>
        /// <returns></returns>
        public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbConnection conn, int type)
        {
            // Same positional binding and identity read as the transaction overload, but on the
            // caller's connection with no transaction; conn is opened if it is closed and is left
            // open afterwards.
            object result = null;
            if (parameters == null || parameters.Count == 0)
            {
                throw new System.ArgumentException("parameters");
            }

            var cmd = (OleDbCommand)GetDbCommand(sql, conn);
            int no = 1;
            foreach (var para in parameters)
            {
                cmd.Parameters.AddWithValue("@p" + no, para.Value);
                no++;
            }

            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            cmd.ExecuteNonQuery();

            if (type == 1)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT @@IDENTITY";

                result = cmd.ExecuteScalar();
            }

            return result;
        }

        /// <summary>
        /// 获取数据库打开状态的DbConnection
        /// </summary>
        /// <returns>数据库打开状态的DbConnection</returns>
        public override DbConnection GetOpenDbConnection()
        {
            // The caller owns the returned open connection and must close it. It can then be
            // passed to the overloads that take a DbConnection, so several calls share it.
            DbConnection connection = GetDbConnection();
            connection.Open();
            return connection;
        }

        /// <summary>
        /// 执行无参数的SQL语句
        /// </summary>
        /// <param name="cmdString">SQL语句</param>
        /// <param name="conn">当前connection</param>
        /// <returns>成功执行的条数</returns>
        public override int ExecuteOneSql(string cmdString, DbConnection conn)
        {
            // Returns the affected-row count and leaves conn open; the statement runs without a
            // transaction unless one is already active on conn.
            DbCommand cmd = GetDbCommand(cmdString, conn);
            if (cmd.Connection.State != ConnectionState.Open)
            {
                cmd.Connection.Open();
            }

            var result = cmd.ExecuteNonQuery();

            return result;
        }

        #endregion Conn不为空的方法

        #region Join

        /// <summary>
        /// 左连接查询
        /// </summary>
        /// <param name="onCondition">ON条件</param>
        /// <param name="whereCondition">WHERE条件</param>
        /// <param name="selectedfields">将被选择的列</param>
        /// <typeparam name="LeftT">左侧对应的实体类型名</typeparam>
        /// <typeparam name="RightT">右侧对应的实体类型名</typeparam>
        /// <returns>结果集合</returns>
        public override List<JoinData<LeftT, RightT>> GetLeftJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
        {
            // A single field whose WhereContent is "*" selects every column. Otherwise each field
            // becomes TableName.FieldName, separated by commas, e.g. fields A.Id and B.Name give
            // "select A.Id,B.Name".
            StringBuilder sql = new StringBuilder("select ");
            if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
            {
                sql.Append("*");
            }
            else
            {
                for (int i = 0; i < selectedfields.Length; i++)
                {
                    Field field = selectedfields[i];
                    string temp = field.TableName + "." + field.FieldName;
                    if (i == selectedfields.Length - 1)
                    {
                        sql.Append(temp);
                    }
                    else
                    {
                        sql.Append(temp + ",");
                    }
                }
            }

            // Table names come from the CLR type names, with "Entities" appended and the result
            // wrapped in brackets, e.g. a type named Order becomes [OrderEntities]. The ON and
            // WHERE texts are inserted verbatim.
            string leftTableName = "[" + typeof(LeftT).Name + "Entities]";
            sql.Append(" from " + leftTableName + " ");
            string rightTableName = "[" + typeof(RightT).Name + "Entities]";
            sql.Append(" left join " + rightTableName + " ");
            sql.Append(" on " + onCondition.WhereContent + " ");
            sql.Append(" where " + whereCondition.WhereContent);
            var sqls = sql.ToString();
            DBFactory.CurrentSql = sqls;
            var sdr = GetDbDataReader(sqls);
            var result = new List<JoinData<LeftT, RightT>>();
            // Each row gets a new LeftT and a new RightT. Every non-null column is passed by name
            // to both objects, so a column name shared by the two types is written to both. DBNull
            // columns are skipped, and the matching properties keep their constructed defaults.
            while (sdr.Read())
            {
                var joinData = new JoinData<LeftT, RightT>();
                joinData.Left = new LeftT();
                joinData.Right = new RightT();
                var fieldCount = sdr.FieldCount;
                for (int i = 0; i < fieldCount; i++)
                {
                    var isDbNull = sdr.IsDBNull(i);
                    if (isDbNull == false)
                    {
                        var columnName = sdr.GetName(i);
                        var columnData = sdr[i];
                        if (columnData != null)
                        {
                            MoonFastInvoker<LeftT>.SetTValue(joinData.Left, columnName, columnData);
                            MoonFastInvoker<RightT>.SetTValue(joinData.Right, columnName, columnData);
                        }
                    }
                }

                result.Add(joinData);
            }
            // The reader was opened with CloseConnection, so this Close also closes the connection
            // GetDbDataReader created.
            sdr.Close();
            return result;
        }

        /// <summary>
        /// 右连接查询
        /// </summary>
        /// <param name="onCondition">ON条件</param>
        /// <param name="whereCondition">WHERE条件</param>
        /// <param name="selectedfields">将被选择的列</param>
        /// <typeparam name="LeftT">左侧对应的实体类型名</typeparam>
        /// <typeparam name="RightT">右侧对应的实体类型名</typeparam>
        /// <returns>结果集合</returns>
        public override List<JoinData<LeftT, RightT>> GetRightJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
        {
            // Builds the select list exactly as the left join does: "*" for a single "*" field,
            // otherwise comma-separated TableName.FieldName entries.
            StringBuilder sql = new StringBuilder("select ");
            if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
            {
                sql.Append("*");
            }
            else
            {
                for (int i = 0; i < selectedfields.Length; i++)
                {
                    Field field = selectedfields[i];
                    var temp = field.TableName + "." + field.FieldName;
                    if (i == selectedfields.Length - 1)
                    {
                        sql.Append(temp);
                    }
                    else
                    {
                        sql.Append(temp + ",");
                    }
                }
            }

            var leftTableName = "[" + typeof(LeftT).Name + "Entities]";
            sql.Append(" from " + leftTableName + " ");
            var rightTableName = "[" + typeof(RightT).Name + "Entities]";
            // With RIGHT JOIN, right-table rows with no match come back with NULLs in the left
            // columns. Those NULLs are skipped below, so Left is still created but keeps its
            // default values.
            sql.Append(" right join " + rightTableName + " ");
            sql.Append(" on " + onCondition.WhereContent + " ");
            sql.Append(" where " + whereCondition.WhereContent);
            var sqls = sql.ToString();
            DBFactory.CurrentSql = sqls;
            var sdr = GetDbDataReader(sqls);
            var result = new List<JoinData<LeftT, RightT>>();
            while (sdr.Read())
            {
                // A row is mapped the same way as in the left join: both entities receive every
                // non-null column by name.
                var joinData = new JoinData<LeftT, RightT>();
                joinData.Left = new LeftT();
                joinData.Right = new RightT();
                var fieldCount = sdr.FieldCount;
                for (int i = 0; i < fieldCount; i++)
                {
                    var isDbNull = sdr.IsDBNull(i);
                    if (isDbNull == false)
                    {
                        var columnName = sdr.GetName(i);
                        var columnData = sdr[i];
                        if (columnData != null)
                        {
                            MoonFastInvoker<LeftT>.SetTValue(joinData.Left, columnName, columnData);
                            MoonFastInvoker<RightT>.SetTValue(joinData.Right, columnName, columnData);
                        }
                    }
                }

                result.Add(joinData);
            }
            // Closing the reader also closes its connection, because GetDbDataReader opened it
            // with CloseConnection.
            sdr.Close();
            return result;
        }

        #endregion Join
    }
}
