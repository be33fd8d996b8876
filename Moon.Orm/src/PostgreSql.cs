/*
 * Carries out the DB base class's database operations for PostgreSQL through Npgsql. It turns SQL
 * text or stored-procedure names into commands, readers, DataSets and lists of mapped entities.
 * Methods without a connection argument build a fresh NpgsqlConnection through GetDbConnection and
 * GetDbCommand. They open that connection and then either close it themselves or leave the job to
 * the returned reader via CommandBehavior.CloseConnection. Overloads taking a DbConnection or
 * DbTransaction open the supplied connection only when it is closed and never close it, so the
 * caller owns its lifetime. Paging methods turn a total or max key into a descending key window,
 * and the paging, join and GetFirstData methods record their SQL in DBFactory.CurrentSql before
 * running it.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using System.Text;
using System.Data;
using System.Data.Common;
using Moon.Orm;
using System.Reflection;
using System.Web;

namespace Moon.Orm
{
    /// <summary>
    /// Postgre数据库类
    /// </summary>
    public class PostgreSql : DB
    {
        #region 构造函数
        /// <summary>
        /// Postgre数据库类
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        public PostgreSql(string connectionString)
        {
            // Only the connection string is stored; no connection is opened here, and every call
            // without a connection argument creates its own through GetDbConnection.
            this.ConnectionString = connectionString;
            this.DBType = DatabasesType.PostgreSql;
        }
        #endregion

        #region Web分页查询 数据库自增列为主键

        #region 仅使用数据库自增列为主键
        /// <summary>
        /// 自动获取web页面QueryString设置分页查询结果，数据库自增列为主键方式
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="condition">实体类条件对象</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition)
        {
            #region 参数校验
            // Paging input comes from the current ASP.NET request, so HttpContext.Current must be
            // non-null and this only works while a web request is being served.
            HttpRequest request = System.Web.HttpContext.Current.Request;
            // A nonempty sumCount in the query string lets the client reuse the total from an
            // earlier page, skipping the max() query that GetPagedListDesc would otherwise run.
            if (!string.IsNullOrEmpty(request.QueryString["sumCount"]))
            {
                // long.Parse throws if sumCount is present but not a whole number.
                long sumCount = long.Parse(request.QueryString["sumCount"]);
                return GetWebPagedListDesc<T>(primaryKey, condition, sumCount);
            } 
            // int.Parse throws when startIndex or endIndex is missing or not numeric.
            int startIndex = int.Parse(request.QueryString["startIndex"]);
            int endIndex = int.Parse(request.QueryString["endIndex"]);

            // Without sumCount, the top of the key window is taken from the largest matching key
            // inside GetPagedListDesc.
            return GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition);
            #endregion
        }



        /// <summary>
        /// 自动获取web页面QueryString设置分页查询结果，数据库自增列为主键方式
        /// 避免重复查询总记录数方式，即让客户端记录上次查询结果中总记录数即可
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="onlyMark">实体类条件对象</param>
        /// <param name="sumCount">数据库表总记录数</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetWebPagedListDesc<T>(Field primaryKey, Field onlyMark, long sumCount)
        {
            //访问客户端传递过来的参数
            HttpRequest request = System.Web.HttpContext.Current.Request;
            // Both indices are required here too; a missing value makes int.Parse throw before any
            // database work.
            int startIndex = int.Parse(request.QueryString["startIndex"]);
            int endIndex = int.Parse(request.QueryString["endIndex"]);

            // Indices count back from sumCount: with sumCount 100, startIndex 1 and endIndex 10,
            // fromIndex is 100 and toIndex is 91, so the page holds keys 91 through 100.
            long fromIndex = sumCount - startIndex + 1, toIndex = sumCount - endIndex + 1;

            // The window filters key values, not row positions, so gaps in the key sequence inside
            // the range give fewer rows than endIndex - startIndex + 1; rows come newest key
            // first.
            string sql = "select * from " + primaryKey.TableName
                            + " where " + onlyMark.WhereContent
                            + " and " + primaryKey.FieldName + " >= " + toIndex
                            + " and " + primaryKey.FieldName + " <= " + fromIndex
                            + " order by " + primaryKey.FieldName + " desc;";
            // The generated SQL is recorded before execution so it can be read back from
            // DBFactory.CurrentSql.
            DBFactory.CurrentSql = sql;

            //数据库访问开始
            DbDataReader dr = GetDbDataReader(sql);//每次获取最新的几条数据，不用注入分页模型

            List<T> list = new List<T>();
            // Each row is turned into a new T by MoonFastInvoker in the descending key order set
            // by the SQL.
            while (dr.Read())
            {
                T obj = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(obj);//添加到结果集合中
            }
            // The reader was opened with CommandBehavior.CloseConnection, so closing it also
            // closes the connection GetDbDataReader created.
            dr.Close();
            //数据库访问结果结束

            return list;
        }

        /// <summary>
        /// Returns a stored-procedure command bound to a new, unopened connection; the caller opens
        /// it and must close it.
        /// </summary>
        public override  DbCommand GetProcDbCommand(string procName)
        {
            // Each call gets its own connection from GetDbConnection, so two procedure commands
            // never share one.
            NpgsqlConnection cn = (NpgsqlConnection)this.GetDbConnection();
            NpgsqlCommand com = new NpgsqlCommand();

            com.CommandText = procName;
            com.CommandType = CommandType.StoredProcedure;
            com.Connection = cn;

            return com;
        }
        #endregion

        #region 按实体类mark条件查询 按startIndex和endIndex方式 数据库自增列为主键
        /// <summary>
        /// 按startIndex和endIndex方式 判断startIndex和endIndex与记录总数关系
        /// 获取符合一定条件的分页查询结果
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="startIndex">起始索引</param>
        /// <param name="endIndex">结束索引</param>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="onlyMark">实体类条件实例</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field onlyMark)
        {
            // The largest key matching the condition, not a row count, becomes the top of the
            // window; here the condition goes through WhereChecker.ToSafeString, while the page
            // query below uses WhereContent as given.
            string sqls = "select max(" + primaryKey.FieldName + ") from " + primaryKey.TableName + " where " + WhereChecker.ToSafeString(onlyMark.WhereContent);

            // If no row matches, max returns NULL, ExecuteScalar yields DBNull.Value and
            // Convert.ToInt64 throws InvalidCastException.
            long sumCount = System.Convert.ToInt64(this.GetFirstData(sqls));
            // Example: max key 250, startIndex 11 and endIndex 20 give fromIndex 240 and toIndex
            // 231, the second page of ten counting down from the newest key.
            long fromIndex = sumCount - startIndex + 1, toIndex = sumCount - endIndex + 1;

            //数据库分页SQL
            string sql = "select * from " + primaryKey.TableName
                            + " where " + onlyMark.WhereContent
                            + " and " + primaryKey.FieldName + " >= " + toIndex
                            + " and " + primaryKey.FieldName + " <= " + fromIndex
                            + " order by " + primaryKey.FieldName + " desc;";
            // The SQL is recorded before the reader runs it.
            DBFactory.CurrentSql = sql;
            //数据库访问开始
            DbDataReader dr = GetDbDataReader(sql);


            // Results are collected in the descending key order the SQL requests.
            List<T> list = new List<T>();
            while (dr.Read())
            {
                T obj = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(obj);//添加到结果集合中
            }

            // Closing the reader also closes the connection it owns.
            dr.Close();
            //数据库访问结果结束
            return list;
        }

        /// <summary>
        /// 按startIndex和endIndex方式 判断startIndex和endIndex与记录总数关系
        /// 获取符合一定条件的分页查询结果
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="startIndex">起始索引</param>
        /// <param name="endIndex">结束索引</param>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="sqlsYorTempTable">多表连接sql字符串或用作子查询的sql字符串</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsYorTempTable)
        {
            // The caller's SQL is wrapped as the derived table t, so a join or subquery can be
            // paged as long as its result has a column named primaryKey.FieldName; PostgreSQL
            // needs the alias on a subquery in FROM.
            string sqls = "select max(" + primaryKey.FieldName + ") from (" + sqlsYorTempTable + ") as t;";

            // An empty subquery result makes max return NULL, and Convert.ToInt64 then throws on
            // DBNull.Value.
            long sumCount = System.Convert.ToInt64(this.GetFirstData(sqls));
            // Same window formula as the Field overload: max 50, startIndex 1 and endIndex 5 give
            // keys 46 through 50.
            long fromIndex = sumCount - startIndex + 1, toIndex = sumCount - endIndex + 1;

            // The subquery text runs twice, once inside max() and once here, each time on its own
            // connection.
            string sql = "select * from (" + sqlsYorTempTable + ") as t where " + primaryKey.FieldName + ">=" + toIndex
                            + " and " + primaryKey.FieldName + "<=" + fromIndex + " order by " + primaryKey.FieldName + " desc";
            // The page SQL replaces the max query in DBFactory.CurrentSql, because GetFirstData
            // recorded that one first.
            DBFactory.CurrentSql = sql;
            //数据库访问开始
            DbDataReader dr = GetDbDataReader(sql);

            // Each row of t is mapped to T, so T's properties must match the subquery's column
            // names.
            List<T> list = new List<T>();
            while (dr.Read())
            {
                T obj = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(obj);//添加到结果集合中
            }
            // Closing the reader releases the connection opened by GetDbDataReader.
            dr.Close();
            //数据库访问结果结束

            return list;
        }
        #endregion

        #region 通过SQL辅助方法
        /// <summary>
        /// 获取查询结果中第一条数据
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <returns>查询结果中第一条数据</returns>
        public override  object GetFirstData(string cmdString)
        {
            // Records the SQL, then runs it on a dedicated connection that the finally block
            // closes whether ExecuteScalar returns or throws.
            DBFactory.CurrentSql = cmdString;
            DbCommand myCmd = this.GetDbCommand(cmdString);
            myCmd.Connection.Open();
            try
            {
                // ExecuteScalar gives the first column of the first row, null when no row comes
                // back, and DBNull.Value for an SQL NULL.
                return myCmd.ExecuteScalar();
            }
            finally
            {
                myCmd.Connection.Close();
            }
        }
        /// <summary>
        /// 将字符串filter转化为安全的字段字符串
        /// </summary>
        /// <param name="str">过滤字符串</param>
        /// <returns>安全的字符串</returns>
        public override  string ToSafeString(string str)
        {
            // Null or empty input is returned as is; otherwise single quotes are doubled, every
            // "--" and ";" is removed and each backslash is doubled, in that order. Example:
            // a';--b\ becomes a''b\\.
            return string.IsNullOrEmpty(str) ? str :
                    str.Replace("'", "''").Replace("--", "").Replace(";", "").Replace(@"\", @"\\");
        }

        /// <summary>
        /// 更加精简方式将字符串filter转化为安全的字段字符串
        /// </summary>
        /// <param name="str">过滤字符串</param>
        /// <returns>安全的字符串</returns>
        public override  string ToSimplieSafe(string str)
        {
            // Only single quotes are doubled, so O'Brien becomes O''Brien, while semicolons, "--"
            // and backslashes pass through unchanged.
            return string.IsNullOrEmpty(str) ? str : str.Replace("'", "''");
        }
        /// <summary>
        /// 获取关联数据库读取器
        /// </summary>
        /// <param name="cmdString">查询语句</param>
        /// <returns> 数据库读取器 DbDataReader</returns>
        public override  DbDataReader GetDbDataReader(string cmdString)
        {
            // The connection opened here is handed to the reader: CommandBehavior.CloseConnection
            // makes closing the reader close the connection, so callers must close or dispose the
            // reader.
            DbCommand myCmd = this.GetDbCommand(cmdString);
            myCmd.Connection.Open();
            try
            {
                // Closing is left to the reader on success, so there is no finally block here.
                return myCmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If ExecuteReader throws, no reader exists to close the connection, so it is
                // closed before the exception is rethrown.
                myCmd.Connection.Close();
                throw;
            }
        }
        /// <summary>
        /// 获取关联的数据库连接对象
        /// </summary>
        /// <returns> 数据库连接对象 DbConnection</returns>
        public override  DbConnection GetDbConnection()
        {
            // Every call returns a new, closed connection; whoever opens it is responsible for
            // closing it.
            DbConnection cn = new NpgsqlConnection(this.ConnectionString);
            return cn;
        }
        #endregion

        #region 通过SQL功能集合
        /// <summary>
        /// 获取查询命令对象
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <returns>查询命令DbCommand</returns>
        public override  DbCommand GetDbCommand(string cmdString)
        {
            // The command gets a brand-new connection from GetDbConnection, so each command built
            // this way must be opened and closed on its own.
            DbCommand myCmd = new NpgsqlCommand(cmdString, (NpgsqlConnection)this.GetDbConnection());
            return myCmd;
        }
        /// <summary>
        /// 获取数据视图
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="RowFilter">查询的行过滤器</param>
        /// <param name="Sort">排序</param>
        /// <param name="RowState">查询的条目当前状态</param>
        /// <returns>数据视图DataView</returns>
        public override  DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState)
        {
            // RowFilter, Sort and RowState are applied in memory to the filled DataTable, not sent
            // to the database.
            DataView dv = new DataView(this.GetDataTable(cmdString), RowFilter, Sort, RowState);
            return dv;
        }

        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <returns>数据表DataTable</returns>
        public override  DataTable GetDataTable(string cmdString)
        {
            // Tables[0] is the first result set; a command that returns no result set leaves the
            // DataSet without tables, and this index then throws.
            DataTable dt = this.GetDataSet(cmdString).Tables[0];//获取结果集中第一个数据表
            return dt;
        }

        /// <summary>
        /// 获取数据集合
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <returns>数据集合DataSet</returns>
        public override  DataSet GetDataSet(string cmdString)
        {
            NpgsqlCommand myCmd = (NpgsqlCommand)this.GetDbCommand(cmdString);
            // The connection is opened explicitly so the finally block can close it; the adapter
            // leaves an already open connection open.
            myCmd.Connection.Open();
            NpgsqlDataAdapter da = new NpgsqlDataAdapter(myCmd);
            da.SelectCommand = myCmd;
            DataSet ds = new DataSet();
            try
            {
                // Fill loads every result set the command returns, one DataTable each.
                da.Fill(ds);
            }
            finally
            {
                // Closing in finally releases the connection even when Fill throws.
                myCmd.Connection.Close();
            }

            return ds;
        }

        /// <summary>
        /// 按参数批量执行sql 一般用于INSERT  UPDATE DELETE  支持事务
        /// </summary>
        /// <param name="parameters">参数数组</param>
        /// <param name="sql">sql字符串</param>
        /// <param name="startTransaction">是否事务</param>
        /// <param name="type">0表示获取单一值，1表示返回自增长主键值,2表示执行无结果集操作</param>
        /// <returns></returns>
        public override  object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, bool startTransaction, int type)
        {
            // result only stays null if ExecuteScalar itself returns null.
            object result = null;

            // A null or empty dictionary is rejected before any command is built, even for SQL
            // with no placeholders.
            if (parameters == null || parameters.Count == 0)
                throw new System.ArgumentException("parameters不能为null或爲无元素字典empty！");//全局抛出异常

            if (type == 1)
            {
                // Only type 1 changes the SQL: it appends a query for lastval(), the value most
                // recently taken from a sequence in this session, so an insert into a serial
                // column can report its new key. Types 0 and 2 both run the text unchanged through
                // ExecuteScalar.
                sql += ";select lastval()";
            }
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetDbCommand(sql);
            // Keys are ignored: values are bound by position as @p1, @p2, … in the dictionary's
            // enumeration order, so the SQL must use those names. Example: {"name": "x", "age": 3}
            // binds @p1 = "x" and @p2 = 3.
            int index = 1;
            foreach (KeyValuePair<string, object> kv in parameters)
            {
                cmd.Parameters.AddWithValue("@p" + index, kv.Value);
                index++;
            }

            // The command's connection was just created by GetDbCommand, so it is closed here and
            // always gets opened.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            if (!startTransaction)
            {
                // Without a transaction, the command runs in autocommit mode and the connection is
                // closed after a successful run.
                result = cmd.ExecuteScalar();
                cmd.Connection.Close();
            }
            else
            {
                // The transaction is started on the command's own connection and covers the whole
                // command text, including any appended lastval query.
                NpgsqlTransaction dbTransaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = dbTransaction;
                try
                {
                    result = cmd.ExecuteScalar();
                    // Commit happens only after ExecuteScalar returns, so a failing statement
                    // never reaches it.
                    dbTransaction.Commit();
                }
                catch (System.Exception ex)
                {
                    // On any failure the transaction is rolled back, and the original exception is
                    // kept as the InnerException of the InvalidOperationException.
                    dbTransaction.Rollback();//注意细节：执行update insert 操作由于PK不同引出异常时而事务回滚
                    throw new System.InvalidOperationException("事务因故被回滚，操作失败！", ex);
                }
                finally
                {
                    // The connection is closed on both the commit path and the rollback path.
                    cmd.Connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// 存储过程执行 需要返回输出参数结果集合Queue
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="parameters">参数队列</param>
        /// <returns></returns>
        public override  int ExecuteProc(string procName, Queue<DbParameter> parameters)
        {
            // GetProcDbCommand supplies a stored-procedure command on a new, unopened connection.
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetProcDbCommand(procName);
            // The -1 start value is always replaced by the result of ExecuteNonQuery, which can
            // itself return -1 when no row count applies.
            int result = -1;//默认不成功
            // A null or empty queue simply runs the procedure with no parameters.
            if (parameters != null && parameters.Count > 0)
            {
                foreach (DbParameter param in parameters)
                {
                    // The caller's DbParameter objects are attached themselves, so any value the
                    // provider writes back to them stays visible to the caller.
                    cmd.Parameters.Add(param);
                }

            }
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            // The number of affected rows is returned and the connection is closed after a
            // successful run.
            result = cmd.ExecuteNonQuery();
            cmd.Connection.Close();

            return result;
        }

        /// <summary>
        /// 执行一条sql命令 一般用于INSERT  UPDATE DELETE  用作小事务处理
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <returns>执行结果</returns>
        public override  int ExecuteOneSql(string cmdString)
        {
            // The new connection is opened here and closed in finally, so it is released even when
            // ExecuteNonQuery throws.
            NpgsqlCommand myCmd = (NpgsqlCommand)this.GetDbCommand(cmdString);
            myCmd.Connection.Open();
            try
            {
                // Returns the affected row count reported for the statement.
                return myCmd.ExecuteNonQuery();
            }
            finally
            {
                myCmd.Connection.Close();
            }
        }

        #endregion 

        #endregion

        #region Web分页查询 数据库自增列为主键

        #region 仅使用数据库自增列为主键 通过显示提供connection方式
        /// <summary>
        /// 获取关联数据库读取器
        /// </summary>
        /// <param name="cmdString">查询语句</param>
        /// <param name="conn">数据库连接导引</param>
        /// <returns> 数据库读取器 DbDataReader</returns>
        public override  DbDataReader GetDbDataReader(string cmdString, DbConnection conn)
        {
            // Unlike GetDbDataReader(string), no CloseConnection behavior is set, so closing the
            // reader leaves conn open for the caller's next commands.
            DbCommand myCmd = this.GetDbCommand(cmdString, conn);
            // Opening only when closed lets an already open connection be reused, along with any
            // transaction running on it.
            if (myCmd.Connection.State == ConnectionState.Closed) myCmd.Connection.Open();
            DbDataReader dr = myCmd.ExecuteReader();

            return dr;
        }
        /// <summary>
        /// 根据数据库查询对象，数据库连接创建数据库查询命令对象
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="conn">数据库连接导引</param>
        /// <returns> 数据库查询命令对象 DbCommand</returns>
        public override  DbCommand GetDbCommand(string cmdString, DbConnection conn)
        {
            // The cast requires conn to be an NpgsqlConnection; a connection from another provider
            // throws InvalidCastException.
            DbCommand myCmd = new NpgsqlCommand(cmdString, (NpgsqlConnection)conn);
            return myCmd;
        }

        /// <summary>
        /// 自动获取web页面QueryString设置分页查询结果，数据库自增列为主键方式
        /// 避免重复查询总记录数方式，即让客户端记录上次查询结果中总记录数即可
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="condition">实体类条件对象</param>
        /// <param name="sumCount">数据库表总记录数</param>
        /// <param name="conn">数据库连接指引</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount, DbConnection conn)
        {
            //访问客户端传递过来的参数
            HttpRequest request = System.Web.HttpContext.Current.Request;
            // int.Parse throws if either index is missing from the query string.
            int startIndex = int.Parse(request.QueryString["startIndex"]);
            int endIndex = int.Parse(request.QueryString["endIndex"]);

            // Same window as the connectionless overload: sumCount 30, startIndex 1 and endIndex
            // 10 give keys 21 through 30.
            long fromIndex = sumCount - startIndex + 1, toIndex = sumCount - endIndex + 1;

            string sql = "select * from " + primaryKey.TableName
                            + " where " + condition.WhereContent
                            + " and " + primaryKey.FieldName + " >= " + toIndex
                            + " and " + primaryKey.FieldName + " <= " + fromIndex
                            + " order by " + primaryKey.FieldName + " desc;";
            // The SQL is recorded before running on the caller's connection.
            DBFactory.CurrentSql = sql;

            //数据库访问开始
            DbDataReader dr = GetDbDataReader(sql, conn);//每次获取最新的几条数据，不用注入分页模型

            // Rows are mapped to T in descending key order.
            List<T> list = new List<T>();
            while (dr.Read())
            {
                T obj = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(obj);//添加到结果集合中
            }
            // Closing this reader leaves conn open; the caller closes it.
            dr.Close();
            //数据库访问结果结束

            return list;
        }
        /// <summary>
        /// 自动获取web页面QueryString设置分页查询结果，数据库自增列为主键方式
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="condition">实体类条件对象</param>
        /// <param name="conn">数据库连接指引</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, DbConnection conn)
        {
            //访问客户端传递过来的参数条件
            HttpRequest request = System.Web.HttpContext.Current.Request;
            // A nonempty sumCount skips the max() query and goes straight to the key window on the
            // supplied connection.
            if (!string.IsNullOrEmpty(request.QueryString["sumCount"]))
            {
                long sumCount = long.Parse(request.QueryString["sumCount"]);
                return GetWebPagedListDesc<T>(primaryKey, condition, sumCount, conn);
            }

            // Both indices must parse as int, or int.Parse throws.
            int startIndex = int.Parse(request.QueryString["startIndex"]);
            int endIndex = int.Parse(request.QueryString["endIndex"]);

            // Falls back to the overload that reads the max key through conn.
            return GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition, conn);
        }
        /// <summary>
        /// 根据数据库查询对象，数据库连接指引创建数据库查询命令对象 存储过程查询
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="conn">数据库连接导引</param>
        /// <returns> 数据库查询命令对象 DbCommand</returns>
        public override  DbCommand GetProcDbCommand(string procName, DbConnection conn)
        {
            // The caller's connection is used as is; it is not opened here.
            NpgsqlConnection cn = (NpgsqlConnection)conn;
            NpgsqlCommand com = new NpgsqlCommand();

            com.CommandText = procName;
            com.CommandType = CommandType.StoredProcedure;
            // The returned command shares conn with the caller, so nothing here closes it.
            com.Connection = cn;

            return com;
        }
        #endregion

        #region 按实体类condition条件查询 按startIndex和endIndex方式 数据库自增列为主键 
        /// <summary>
        /// 按startIndex和endIndex方式 判断startIndex和endIndex与记录总数关系
        /// 获取符合一定条件的分页查询结果
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="startIndex">起始索引</param>
        /// <param name="endIndex">结束索引</param>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="sqlsForTempTable">多表连接sql字符串或用作子查询的sql字符串</param>
        /// <param name="conn">数据库连接指引</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable, DbConnection conn)
        {
            // The max query on the wrapped subquery runs on conn, and GetFirstData opens conn if
            // it is closed.
            string sqls = "select max(" + primaryKey.FieldName + ") from (" + sqlsForTempTable + ") as t;";

            // An empty result gives NULL from max, and Convert.ToInt64 throws on DBNull.Value.
            long sumCount = System.Convert.ToInt64(this.GetFirstData(sqls, conn));
            // Example: max 75, startIndex 6 and endIndex 10 give fromIndex 70 and toIndex 66.
            long fromIndex = sumCount - startIndex + 1, toIndex = sumCount - endIndex + 1;

            // The subquery is wrapped again as t so the key filter and ordering apply to its
            // columns.
            string sql = "select * from (" + sqlsForTempTable + ") as t where " + primaryKey.FieldName + ">=" + toIndex
                            + " and " + primaryKey.FieldName + "<=" + fromIndex + " order by " + primaryKey.FieldName + " desc";
            // The page SQL replaces the max query in DBFactory.CurrentSql.
            DBFactory.CurrentSql = sql;
            //数据库访问开始
            DbDataReader dr = GetDbDataReader(sql, conn);

            // Each row of the subquery result is mapped to T.
            List<T> list = new List<T>();
            while (dr.Read())
            {
                T obj = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(obj);//添加到结果集合中
            }
            // The reader is closed but conn stays open for the caller.
            dr.Close();
            //数据库访问结果结束

            return list;
        }

        /// <summary>
        /// 按startIndex和endIndex方式 判断startIndex和endIndex与记录总数关系
        /// 获取符合一定条件的分页查询结果
        /// </summary>
        /// <typeparam name="T">需要查询的表关联映射的实体类</typeparam>
        /// <param name="startIndex">起始索引</param>
        /// <param name="endIndex">结束索引</param>
        /// <param name="primaryKey">数据库记录自增列 主键</param>
        /// <param name="condition">实体类条件实例</param>
        /// <param name="conn">数据库连接指引</param>
        /// <returns>分页查询集合</returns>
        public override  List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition, DbConnection conn)
        {
            // The largest matching key on conn serves as the top of the window; the condition goes
            // through WhereChecker.ToSafeString only for this max query.
            string sqls = "select max(" + primaryKey.FieldName + ") from " + primaryKey.TableName + " where " + WhereChecker.ToSafeString(condition.WhereContent);

            // No matching row makes max return NULL, and Convert.ToInt64 throws on DBNull.Value.
            long sumCount = Convert.ToInt64(this.GetFirstData(sqls, conn));
            // Example: max key 500, startIndex 1 and endIndex 20 give keys 481 through 500.
            long fromIndex = sumCount - startIndex + 1, toIndex = sumCount - endIndex + 1;

            //数据库分页SQL
            string sql = "select * from " + primaryKey.TableName
                            + " where " + condition.WhereContent
                            + " and " + primaryKey.FieldName + " >= " + toIndex
                            + " and " + primaryKey.FieldName + " <= " + fromIndex
                            + " order by " + primaryKey.FieldName + " desc;";
            // The page SQL is recorded before the reader runs it on conn.
            DBFactory.CurrentSql = sql;
            //数据库访问开始
            DbDataReader dr = GetDbDataReader(sql, conn);

            // Results follow the descending key order of the SQL.
            List<T> list = new List<T>();
            while (dr.Read())
            {
                T obj = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(obj);//添加到结果集合中
            }

            // Closing the reader does not close conn.
            dr.Close();
            //数据库访问结果结束
            return list;
        }
        #endregion

        #region 事务操作
        /// <summary>
        /// Returns an already opened connection for the overloads that take a DbConnection; since
        /// those never close it, the caller must close or dispose it.
        /// </summary>
        public override  DbConnection GetOpenDbConnection()
        {
            DbConnection conn = this.GetDbConnection();
            conn.Open();
            return conn;
        }
        /// <summary>
        /// 获取查询结果中第一条数据
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="conn">数据库连接指引</param>
        /// <returns>查询结果中第一条数据</returns>
        public override  object GetFirstData(string cmdString, DbConnection conn)
        {
            // Records the SQL, runs it on conn and leaves conn open, so several scalar queries can
            // share one connection.
            DBFactory.CurrentSql = cmdString;
            DbCommand myCmd = this.GetDbCommand(cmdString, conn);
            // Opening only when closed keeps any transaction already running on conn usable.
            if (myCmd.Connection.State == ConnectionState.Closed)
            {
                myCmd.Connection.Open();
            }
            // Returns the first column of the first row, null for no rows, or DBNull.Value for SQL
            // NULL.
            object result = myCmd.ExecuteScalar();
            return result;
        }

        /// <summary>
        /// 获取数据视图
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="RowFilter">查询的行过滤器</param>
        /// <param name="Sort">排序</param>
        /// <param name="RowState">查询的条目当前状态</param>
        /// <param name="conn">数据库连接指引</param>
        /// <returns>数据视图DataView</returns>
        public override  DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState, DbConnection conn)
        {
            // Filtering and sorting are done in memory on the table loaded through conn.
            DataView dv = new DataView(this.GetDataTable(cmdString, conn), RowFilter, Sort, RowState);
            return dv;
        }
        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="conn">数据库连接导引</param>
        /// <returns>数据表DataTable</returns>
        public override  DataTable GetDataTable(string cmdString, DbConnection conn)
        {
            // The first result set is returned; a command with no result set leaves no table 0,
            // and this index throws.
            DataTable dt = this.GetDataSet(cmdString, conn).Tables[0];//获取结果集中第一个数据表
            return dt;
        }

        /// <summary>
        /// 通过指定数据库事务获取数据集合
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="dbtransation">数据库事务</param>
        /// <returns>数据集合DataSet</returns>
        public override  DataSet GetDataSet(string cmdString, DbTransaction dbtransation)
        {
            // The command is built on the transaction's connection, so the read runs on the same
            // connection as the transaction's earlier work.
            NpgsqlCommand myCmd = (NpgsqlCommand)this.GetDbCommand(cmdString, dbtransation.Connection);
            if (myCmd.Connection.State == ConnectionState.Closed)
            {
                myCmd.Connection.Open();
            }
            // Assigning the transaction before Fill makes the query run inside it, so it sees
            // changes made earlier in the same transaction; nothing is committed or closed here.
            myCmd.Transaction = dbtransation as NpgsqlTransaction;

            NpgsqlDataAdapter da = new NpgsqlDataAdapter(myCmd);
            da.SelectCommand = myCmd;
            DataSet ds = new DataSet();
            // Fill loads each result set into the DataSet, and the connection is left open for the
            // transaction's owner.
            da.Fill(ds);

            return ds;
        }

        /// <summary>
        /// 获取数据集合
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="conn">数据库连接指引</param>
        /// <returns>数据集合DataSet</returns>
        public override  DataSet GetDataSet(string cmdString, DbConnection conn)
        {
            // Runs on the caller's connection, opening it only if needed and leaving it open
            // afterward.
            NpgsqlCommand myCmd = (NpgsqlCommand)this.GetDbCommand(cmdString, conn);
            if (myCmd.Connection.State == ConnectionState.Closed)
            {
                myCmd.Connection.Open();
            }
            NpgsqlDataAdapter da = new NpgsqlDataAdapter(myCmd);
            da.SelectCommand = myCmd;
            DataSet ds = new DataSet();
            // No transaction is attached, so the query runs outside any explicit transaction on
            // conn.
            da.Fill(ds);

            return ds;
        }

        /// <summary>
        /// 按参数批量执行sql 一般用于INSERT  UPDATE DELETE
        /// </summary>
        /// <param name="parameters">参数数组</param>
        /// <param name="sql">sql字符串</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="type">0表示获取单一值，1表示返回自增长主键值,2表示执行无结果集操作</param>
        /// <returns></returns>
        public override  object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbConnection conn, int type)
        {
            // result stays null only if ExecuteScalar returns null.
            object result = null;

            // A null or empty dictionary is rejected before the command is built.
            if (parameters == null || parameters.Count == 0)
                throw new System.ArgumentException("parameters不能为null或爲无元素字典empty！");//全局抛出异常

            if (type == 1)
            {
                // Only type 1 appends the lastval() query that returns the sequence value most
                // recently generated in this session; other type values leave the SQL unchanged.
                sql += ";select lastval()";
            }
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetDbCommand(sql, conn);
            int index = 1;
            // Values are bound by position as @p1, @p2, … in dictionary order; keys are not used
            // as parameter names.
            foreach (KeyValuePair<string, object> kv in parameters)
            {
                cmd.Parameters.AddWithValue("@p" + index, kv.Value);
                index++;
            }

            // An already open conn is reused as is.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            // No transaction or close is done here: the statement commits on its own unless the
            // caller has begun a transaction on conn, and conn stays open.
            result = cmd.ExecuteScalar();

            return result;
        }

        /// <summary>
        /// 按参数批量执行sql 一般用于INSERT  UPDATE DELETE  主要用于处理有事务需要的操作
        /// </summary>
        /// <param name="parameters">参数数组</param>
        /// <param name="sql">sql字符串</param>
        /// <param name="tran">数据库事务</param>
        /// <returns></returns>
        public override  object ExecuteSqlByParameters(Dictionary<string, object> parameters,string sql, DbTransaction tran, int type)
        {
            // result stays null only if ExecuteScalar returns null.
            object result = null;

            // A null or empty dictionary is rejected before any work.
            if (parameters == null || parameters.Count == 0)
                throw new System.ArgumentException("parameters不能为null或爲无元素字典empty！");//全局抛出异常

            if (type == 1)
            {
                // Only type 1 appends the lastval() query, so the new sequence value is read
                // inside the same transaction.
                sql += ";select lastval()";
            }
            // The command comes from the GetDbCommand overload that takes the transaction; commit
            // and rollback stay with the caller.
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetDbCommand(sql, tran);
            int index = 1;
            // Values are bound by position as @p1, @p2, … in dictionary order, with keys ignored.
            foreach (KeyValuePair<string, object> kv in parameters)
            {
                cmd.Parameters.AddWithValue("@p" + index, kv.Value);
                index++;
            }

            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            // Exceptions propagate unchanged and nothing is rolled back here; the transaction's
            // owner decides.
            result = cmd.ExecuteScalar();

            return result;
        }

        /// <summary>
        /// 存储过程执行 需要返回输出参数结果集合 Queue
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="parameters">参数队列</param>
        /// <param name="dbtransation">数据库事务</param>
        /// <returns></returns>
        public override  int ExecuteProc(string procName, Queue<DbParameter> parameters, DbTransaction dbtransation)
        {
            // The procedure runs on the transaction's connection, which is opened only if closed.
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetProcDbCommand(procName, dbtransation.Connection);
            int result = -1;//默认不成功
            if (parameters != null && parameters.Count > 0)
            {
                foreach (DbParameter param in parameters)
                {
                    // The caller's parameter objects are attached directly, so values the provider
                    // writes back stay readable through them.
                    cmd.Parameters.Add(param);
                }

            }
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            // The transaction is assigned before execution so the procedure call becomes part of
            // it; no commit or close happens here.
            cmd.Transaction = dbtransation as NpgsqlTransaction;

            // Returns the affected row count, or -1 when the provider reports none.
            result = cmd.ExecuteNonQuery();

            return result;
        }


        /// <summary>
        /// 存储过程执行 需要返回输出参数结果集合Queue
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="parameters">参数队列</param>
        /// <param name="conn">数据库连接</param>
        /// <returns></returns>
        public override  int ExecuteProc(string procName, Queue<DbParameter> parameters, DbConnection conn)
        {
            // Runs the procedure on the caller's connection and leaves it open.
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetProcDbCommand(procName, conn);
            int result = -1;//默认不成功
            if (parameters != null && parameters.Count > 0)
            {
                foreach (DbParameter param in parameters)
                {
                    // The caller's parameter objects are attached directly to the command.
                    cmd.Parameters.Add(param);
                }

            }
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            // No transaction is attached, so the call runs outside any explicit transaction on
            // conn.
            result = cmd.ExecuteNonQuery();

            return result;
        }

        /// <summary>
        /// 执行一条sql命令 一般用于INSERT  UPDATE DELETE
        /// </summary>
        /// <param name="cmdString">查询字符串</param>
        /// <param name="conn">数据库连接</param>
        /// <returns>执行结果</returns>
        public override  int ExecuteOneSql(string cmdString, DbConnection conn)
        {
            // The statement runs on conn, which is opened if closed and never closed here, so the
            // caller can issue further commands on it.
            NpgsqlCommand myCmd = (NpgsqlCommand)this.GetDbCommand(cmdString, conn);
            if (myCmd.Connection.State == ConnectionState.Closed)
            {
                myCmd.Connection.Open();
            }
            // Returns the affected row count reported by the provider.
            int result = myCmd.ExecuteNonQuery();

            return result;
        }
        #endregion

        //自联接，左、右连接查询
        #region 多表连接查询  左/右连接查询
        /// <summary>
        /// SELECT  columns FROM  Table1 LEFT OUTER JOIN  Table2 ON Table1.column=Table2.column WHERE expression, 可以简写为SELECT columns  FROM Table1 LEFT JOIN Table2 ON Table1.column=Table2.column WHERE expression
        /// </summary>
        /// <typeparam name="LeftT">左表实体类</typeparam>
        /// <typeparam name="RightT">右表实体类</typeparam>
        /// <param name="onCondition">左右连接（左外连接）条件</param>
        /// <param name="whereCondition">左右连接（左外连接）的过滤条件</param>
        /// <param name="selectedfields">需要查询的列，格式 Table.Column example person.name</param>
        /// <returns></returns>
        public override  List<JoinData<LeftT, RightT>> GetLeftJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
        {
            StringBuilder cmdString = new StringBuilder("Select ");
            // A single field whose WhereContent is "*" selects every column; otherwise each field
            // becomes Table.Column, comma-separated with no trailing comma. Example: person.name
            // and dept.title give Select person.name,dept.title.
            if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
            {
                cmdString.Append(" * ");
            }
            else
            {
                for (int i = 0; i < selectedfields.Length; i++)
                {
                    Field field = selectedfields[i];
                    string aClause = field.TableName + "." + field.FieldName;
                    if (i == selectedfields.Length - 1)
                    {
                        cmdString.Append(aClause);
                    }
                    else
                    {
                        cmdString.Append(aClause + ",");
                    }
                }
            }

            // Table names come from the CLR type names of LeftT and RightT, so the entity classes
            // must be named like their tables.
            string leftTableName = typeof(LeftT).Name;
            cmdString.Append(" from " + leftTableName + " ");

            string rightTableName = typeof(RightT).Name;
            cmdString.Append("left join " + rightTableName + " ");

            // onCondition and whereCondition add their WhereContent text verbatim after on and
            // where.
            cmdString.Append("on " + onCondition.WhereContent + " ");

            cmdString.Append(" where " + whereCondition.WhereContent);

            string sql = cmdString.ToString();
            // The finished SQL is recorded before execution.
            DBFactory.CurrentSql = sql;
            // This reader owns its connection through CloseConnection, so dr.Close at the end
            // releases it.
            DbDataReader dr = GetDbDataReader(sql);

            //封装之后开始
            List<JoinData<LeftT, RightT>> leftJoinCollection = new List<JoinData<LeftT, RightT>>();

            while (dr.Read())
            {
                JoinData<LeftT, RightT> aJoinData = new JoinData<LeftT, RightT>();
                // Both sides are always created, so a row with no match on one side still yields
                // an object for that side, holding only default property values.
                aJoinData.Left = new LeftT();
                aJoinData.Right = new RightT();

                // Every column of the row is offered to both entity types.
                int count = dr.FieldCount;
                
                for (int i = 0; i < count; i++)
                {
                    // SQL NULL columns are skipped, so the property keeps the default from the new
                    // instance.
                    if (dr.IsDBNull(i))
                    {
                        continue;
                    }

                    // Columns are matched to public instance properties by name, ignoring case; a
                    // name present on both types is written to both objects, and when two columns
                    // share a name the later one's value is the one left.
                    string fieldName = dr.GetName(i);
                    object obj = dr[i];
                    if (obj == null)
                    {
                        continue;
                    }

                    //调用左表泛型T的属性，设置相应字段ColumnName的值
                    Type leftType = typeof(LeftT);
                    // The property is looked up by reflection once per column for every row.
                    PropertyInfo pLeftItem = leftType.GetProperty(fieldName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    if (pLeftItem != null)
                    {
                        MoonFastInvoker<LeftT>.SetTValue(aJoinData.Left, pLeftItem, obj);
                    }

                    //调用右表泛型T的属性，设置相应字段ColumnName的值                   
                    Type rightType = typeof(RightT);
                    PropertyInfo pRightItem = rightType.GetProperty(fieldName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    if (pRightItem != null)
                    {
                        MoonFastInvoker<RightT>.SetTValue(aJoinData.Right, pRightItem, obj);
                    }
                }

                // Each database row yields exactly one JoinData entry, in reader order.
                leftJoinCollection.Add(aJoinData);//添加到左连接结果集合中
            }
            // Closing the reader also closes its connection.
            dr.Close();
            //封装过程结束

            return leftJoinCollection;
        }
        /// <summary>
        /// SELECT Table1.*, Table2.* FROM Table1 RIGTH OUTER JOIN Table2 ON Table1.column =Table2.column WHERE expression
        /// </summary>
        /// <typeparam name="LeftT">左表实体类</typeparam>
        /// <typeparam name="RightT">右表实体类</typeparam>
        /// <param name="onCondition">左右连接（右外连接）条件</param>
        /// <param name="whereCondition">(左右连接右外连接过滤条件</param>
        /// <param name="selectedfields">需要查询的列，格式 Table.Column example person.name</param>
        /// <returns></returns>
        public override  List<JoinData<LeftT, RightT>> GetRightJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
        {
            StringBuilder cmdString = new StringBuilder("Select ");
            // The same "*" rule as the left join: only a single field whose WhereContent is "*"
            // expands to all columns.
            if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
            {
                cmdString.Append(" * ");
            }
            else
            {
                // Fields are joined as Table.Column with commas between them and none after the
                // last.
                for (int i = 0; i < selectedfields.Length; i++)
                {
                    Field field = selectedfields[i];
                    string aClause = field.TableName + "." + field.FieldName;
                    if (i == selectedfields.Length - 1)
                    {
                        cmdString.Append(aClause);
                    }
                    else
                    {
                        cmdString.Append(aClause + ",");
                    }
                }
            }

            // Table names are taken from the type names, as in the left join.
            string leftTableName = typeof(LeftT).Name;
            cmdString.Append(" from " + leftTableName + " ");

            string rightTableName = typeof(RightT).Name;
            // RIGHT JOIN keeps every RightT row, so unmatched rows leave the Left object with only
            // default values.
            cmdString.Append("right join " + rightTableName + " ");

            cmdString.Append("on " + onCondition.WhereContent + " ");

            cmdString.Append(" where " + whereCondition.WhereContent);

            string sql = cmdString.ToString();
            // The SQL is recorded before execution.
            DBFactory.CurrentSql = sql;

            // The reader owns its connection and closes it when dr.Close runs.
            DbDataReader dr = GetDbDataReader(sql);

            //封装过程开始
            List<JoinData<LeftT, RightT>> leftJoinCollection = new List<JoinData<LeftT, RightT>>();
            while (dr.Read())
            {
                JoinData<LeftT, RightT> aJoinData = new JoinData<LeftT, RightT>();
                // Both entities are created for every row, whether or not the join matched.
                aJoinData.Left = new LeftT();
                aJoinData.Right = new RightT();

                int count = dr.FieldCount;

                for (int i = 0; i < count; i++)
                {
                    // SQL NULL values are skipped, leaving the property defaults untouched.
                    if (dr.IsDBNull(i))
                    {
                        continue;
                    }

                    // Case-insensitive name matching fills whichever of the two types has a
                    // property with this column's name, possibly both.
                    string fieldName = dr.GetName(i);
                    object obj = dr[i];
                    if (obj == null)
                    {
                        continue;
                    }

                    //调用左表泛型T的属性，设置相应字段ColumnName的值
                    Type leftType = typeof(LeftT);
                    // Reflection lookup happens per column per row.
                    PropertyInfo pLeftItem = leftType.GetProperty(fieldName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    if (pLeftItem != null)
                    {
                        MoonFastInvoker<LeftT>.SetTValue(aJoinData.Left, pLeftItem, obj);
                    }

                    //调用右表泛型T的属性，设置相应字段ColumnName的值                   
                    Type rightType = typeof(RightT);
                    PropertyInfo pRightItem = rightType.GetProperty(fieldName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    if (pRightItem != null)
                    {
                        MoonFastInvoker<RightT>.SetTValue(aJoinData.Right, pRightItem, obj);
                    }
                }

                // One JoinData entry is added per row, in reader order.
                leftJoinCollection.Add(aJoinData);
            }
            // Closing the reader releases the connection it owns.
            dr.Close();
            //封装过程结束

            return leftJoinCollection;
        }
        #endregion

        #region 存储过程 ExecuteSqlByProcedure

        //通常情况下，存储过程更加对应定长事务  拒绝使用可变参数列表
        /// <summary>
        /// 执行有输出参数的存储过程，返回输出结果集
        /// </summary>
        /// <typeparam name="T">返回结果集映射的类型</typeparam>
        /// <param name="parameters">输入参数集合</param>
        /// <param name="procName">存储过程名称</param>
        /// <returns>结果集</returns>
        public override  List<T> ExecuteProToList<T>(List<DbParameter> parameters, string procName)
        {
            // GetProcDbCommand gives a stored-procedure command on a new connection.
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetProcDbCommand(procName);
            if (parameters != null && parameters.Count > 0)
            {
                foreach (DbParameter param in parameters)
                {
                    // Only name and value are copied into new Npgsql parameters; the caller's
                    // DbParameter objects are not attached, so their Direction and type settings
                    // do not reach the command.
                    cmd.Parameters.AddWithValue(param.ParameterName, param.Value);
                }
            }
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }
            // CloseConnection ties the connection to the reader, so dr.Close below also closes it.
            DbDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);

            List<T> list = new List<T>();//返回结果集合
            while (dr.Read())
            {
                // Each row of the procedure's result is mapped to a new T.
                T result = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(result);//添加到结果集合中
            }
            dr.Close();

            return list;
        }

        /// <summary>
        /// 执行有输出参数的存储过程 执行NONQUERY
        /// </summary>
        /// <param name="parameters">输入参数集合</param>
        /// <param name="procName">存储过程名称</param>
        /// <returns></returns>
        public override  int ExecuteProWithNonQuery(List<DbParameter> parameters, string procName)
        {
            // GetProcDbCommand supplies the procedure command on a new connection.
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetProcDbCommand(procName);
            // The -1 start value is always replaced by ExecuteNonQuery's result.
            int result = -1;//默认不成功
            if (parameters != null && parameters.Count > 0)
            {
                foreach (DbParameter param in parameters)
                {
                    // Here the caller's parameter objects are attached directly, unlike
                    // ExecuteProToList, so values written back by the provider are visible through
                    // them.
                    cmd.Parameters.Add(param);
                }
            }
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }
            result = cmd.ExecuteNonQuery();
            // The connection is closed after a successful run.
            cmd.Connection.Close();

            return result;
        }

        /// <summary>
        /// 执行有输出参数的存储过程，返回输出结果集
        /// </summary>
        /// <param name="parameters">输入参数集合</param>
        /// <param name="procName">存储过程名称</param>
        /// <returns>结果集</returns>
        public override  DataSet ExecuteProToDataSet(List<DbParameter> parameters, string procName)
        {
            // The procedure command is built on its own new connection.
            NpgsqlCommand cmd = (NpgsqlCommand)this.GetProcDbCommand(procName);
            if (parameters != null && parameters.Count > 0)
            {
                foreach (DbParameter param in parameters)
                {
                    // Parameters are rebuilt from name and value only, as in ExecuteProToList.
                    cmd.Parameters.AddWithValue(param.ParameterName, param.Value);
                }
            }
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                // The connection is opened explicitly; the adapter leaves an open connection open,
                // so it is closed by hand below.
                cmd.Connection.Open();
            }
            NpgsqlDataAdapter sda = new NpgsqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            // Fill reads every result set the procedure returns into its own DataTable.
            sda.Fill(ds);
            // The connection is closed once the DataSet is filled.
            cmd.Connection.Close();

            return ds;
        }

        #endregion 

        #endregion
    }
}
