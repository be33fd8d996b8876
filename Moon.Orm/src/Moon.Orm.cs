/*
 * Implements the MySQL back end of the ORM by loading the MySQL client assembly from a configured
 * file path and creating its connection, command, data adapter and parameter types by reflection.
 * Most operations come in pairs: one builds a fresh connection per command and opens and closes it
 * itself, and the other takes a caller's DbConnection or DbTransaction, opens it only if it is
 * closed, and leaves it open. Paging methods count matching rows, turn 1-based start and end
 * positions into LIMIT and OFFSET, and hand each row to MoonFastInvoker<T>.GetTFrom. The web
 * paging overloads read their positions from the current HTTP request's query string, and the
 * paging, join and GetFirstData methods store their SQL text in DBFactory.CurrentSql before
 * running it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Reflection;
using System.IO;
using System.Web;
using System.Data.Sql;

namespace Moon.Orm
{
    #region 关于对DB的各种数据库类型的支持

    /// <summary>
    /// 用于Mysql数据库
    /// </summary>
    public class MYSQL : DB
    {
        /// <summary>
        /// The loaded MySQL client assembly, set once by the constructor. Every provider type used
        /// below is looked up in it by full name, so the class needs no compile-time reference to
        /// the MySQL client library. If the constructor throws, no instance exists, so the other
        /// methods can rely on this field being set.
        /// </summary>
        private Assembly mysqlAssembly = null;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="connectionString"></param>
        public MYSQL(string connectionString)
        {
            this.ConnectionString = connectionString;
            this.DBType = DatabasesType.MYSQL;
            // The path comes from the MysqlAssemblyFile app setting and is handed as is to
            // Assembly.LoadFile, which loads exactly that file.
            string mysqlAssemblyFile = ConfigurationManager.AppSettings["MysqlAssemblyFile"];
            try
            {
                mysqlAssembly = Assembly.LoadFile(mysqlAssemblyFile);
            }
            catch (FileNotFoundException)
            {
                // Only FileNotFoundException is replaced, with a message that points to the
                // configuration, and the original exception is not kept as the inner one. Any
                // other failure from LoadFile, for example for a missing setting, propagates
                // unchanged.
                throw new FileNotFoundException("Mysql.Data.dll文件未发现，请检查Moon程序集歙县配置，详细请查看文档！");
            }
        }

        /// <summary>
        /// 返回当前数据库类型的安全SQL
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override string ToSafeString(string str)
        {
            // Backslashes are doubled first, so the backslashes added later in front of quotes are
            // not doubled again. For example a\b becomes a\\b, O'Brien becomes O\'Brien, and "x"
            // becomes \"x\". A null or empty string is returned unchanged.
            string s = !string.IsNullOrEmpty(str) ?
             str.Replace("\\", "\\\\").Replace("\'", "\\'").Replace("\"", "\\\"") : str;

            return s;
        }

        /// <summary>
        /// 返回当前数据库类型的简单安全SQL
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public override string ToSimplieSafe(string str)
        {
            // Doubles backslashes, then doubles single quotes, so O'Brien becomes O''Brien and a\b
            // becomes a\\b. Double quotes are left untouched, and a null or empty input is
            // returned as is.
            string s = !string.IsNullOrEmpty(str) ? str.Replace("\\", "\\\\").Replace("'", "''") : str;

            return s;
        }

        /// <summary>
        /// 取得MYSQL数据库的WebPageList方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition)
        {
            // Requires HttpContext.Current, so this overload only works inside an ASP.NET request.
            HttpRequest request = HttpContext.Current.Request;
            // When the query string already carries the total row count, the overload that takes
            // sumCount uses it and no COUNT query runs. Otherwise the positions are read here and
            // GetPagedListDesc counts the rows itself.
            if (!string.IsNullOrEmpty(request.QueryString["DeptWebPageList_CurSumCount"]))
            {
                long curSumCount = long.Parse(request.QueryString["DeptWebPageList_CurSumCount"]);
                return this.GetWebPagedListDesc<T>(primaryKey, condition, curSumCount);
            }
            else
            {
                // int.Parse throws if DeptWebPageList_StartIndex or DeptWebPageList_EndIndex is
                // missing or not an integer.
                int startIndex = int.Parse(request.QueryString["DeptWebPageList_StartIndex"]);
                int endIndex = int.Parse(request.QueryString["DeptWebPageList_EndIndex"]);
                return this.GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition);
            }
        }

        /// <summary>
        /// 取得MYSQL下的储存过程创建方法
        /// </summary>
        /// <param name="procName">储存过程名称</param>
        /// <returns>当前数据源下的DbCommand或OleSqlCommand</returns>
        public override DbCommand GetProcDbCommand(string procName)
        {
            // GetDbCommand already builds the command on its own new connection with procName as
            // its text. Setting CommandType to StoredProcedure makes the provider call the
            // procedure by that name instead of running the text as SQL.
            DbCommand cmd = this.GetDbCommand(procName);

            cmd.CommandText = procName;
            cmd.CommandType = CommandType.StoredProcedure;

            return cmd;
        }

        /// <summary>
        /// 分页获取一个泛型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="startIndex">Pagelist开始索引</param>
        /// <param name="endIndex">Pagelist结束索引</param>
        /// <param name="primaryKey">主键</param>
        /// <param name="sqlsForTempTable">临时表SQLS</param>
        /// <returns></returns>
        public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable)
        {
            // sqlsForTempTable must be everything after the select list, starting with FROM and
            // including any WHERE. It is placed after both SELECT COUNT(1) and SELECT *.
            string testCommand = @" SELECT COUNT(1) " + sqlsForTempTable + " ;";
            long count = Convert.ToInt64(this.GetFirstData(testCommand));

            // Positions are 1-based and counted from the newest row in descending key order.
            // Example: count 100, startIndex 11, endIndex 20 gives Start 90, To 81, limit 10 and
            // offset 100 - 90 = 10, so rows 11 through 20 are returned. Algebraically limit equals
            // endIndex - startIndex + 1 and the offset equals startIndex - 1.
            Int64 Start = count - startIndex + 1;
            Int64 To = count - endIndex + 1;
            Int64 limit = Start - To + 1;

            // The primary key's FieldName is the sort column, and the numbers are concatenated
            // directly into the LIMIT and OFFSET clauses.
            string cmdString = " SELECT * " + sqlsForTempTable + " ORDER BY " + primaryKey.FieldName + " DESC LIMIT " + limit + " OFFSET " + (count - Start);
            DBFactory.CurrentSql = cmdString;
            // The reader is opened with CommandBehavior.CloseConnection, so closing it below also
            // closes the connection that GetDbCommand created.
            DbDataReader reader = this.GetDbDataReader(cmdString);

            List<T> ret = new List<T>();
            while (reader.Read())
            {
                // Each row is passed to MoonFastInvoker<T>.GetTFrom, and the returned object is
                // appended, so the list keeps the database's row order.
                T model = MoonFastInvoker<T>.GetTFrom(reader);
                ret.Add(model);
            }
            reader.Close();
            return ret;
        }

        /// <summary>
        /// 取得一个分页列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="startIndex">开始页</param>
        /// <param name="endIndex">结束页</param>
        /// <param name="primaryKey">A "Field" instance for QuerySetting</param>
        /// <param name="onlyMark">任意的Field字段</param>
        /// <returns>List for T</returns>
        public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field onlyMark)
        {
            // The table comes from the primary key Field, and the COUNT query runs onlyMark's
            // WhereContent through WhereChecker.ToSafeString first. The result is converted with
            // Convert.ToInt64 because the scalar arrives as an object.
            string testCommand = @" SELECT COUNT(1) FROM " + primaryKey.TableName + " WHERE " + WhereChecker.ToSafeString(onlyMark.WhereContent);
            long count = Convert.ToInt64(this.GetFirstData(testCommand));

            // Example: count 50, startIndex 1, endIndex 10 gives Start 50, To 41, limit 10 and
            // offset 0, which are the ten rows with the highest keys.
            Int64 Start = count - startIndex + 1;
            Int64 To = count - endIndex + 1;
            Int64 limit = Start - To + 1;

            // The inner query takes the page from the descending order, and the outer query sorts
            // that page descending again. MySQL requires an alias for a derived table, which is
            // why the alias T is there.
            string cmdString = @" SELECT * FROM (SELECT * FROM " + primaryKey.TableName + " WHERE " + onlyMark.WhereContent + " ORDER BY " + primaryKey.FieldName + " DESC  LIMIT " + limit + " OFFSET " + (count - Start) + ") T ORDER BY " + primaryKey.FieldName + " DESC";
            DBFactory.CurrentSql = cmdString;
            DbDataReader reader = this.GetDbDataReader(cmdString);

            List<T> ret = new List<T>();
            while (reader.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(reader);
                ret.Add(model);
            }
            reader.Close();
            return ret;
        }

        /// <summary>
        /// 取得制定SQL下的第一列第一个数据((默认第一行为表的条目数))
        /// </summary>
        /// <param name="cmdString">Sql语句</param>
        /// <returns>object</returns>
        public override object GetFirstData(string cmdString)
        {
            // The SQL text is recorded before running it, so DBFactory.CurrentSql still holds it
            // if execution throws.
            DBFactory.CurrentSql = cmdString;

            DbCommand cmd = this.GetDbCommand(cmdString);
            cmd.Connection.Open();
            try
            {
                // By ADO.NET rules, ExecuteScalar returns the first column of the first row, null
                // when there are no rows, and DBNull.Value for a SQL NULL.
                return cmd.ExecuteScalar();
            }
            finally
            {
                // The finally block closes the command's own connection even when ExecuteScalar
                // throws.
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// 取得制定数据源下的数据库连接
        /// </summary>
        /// <param name="cmdString">Sql语句</param>
        /// <param name="conn">外部传入的数据库连接</param>
        /// <returns>当前数据源下的数据</returns>
        public override object GetFirstData(string cmdString, DbConnection conn)
        {
            DBFactory.CurrentSql = cmdString;

            DbCommand cmd = this.GetDbCommand(cmdString, conn);
            // The caller's connection is opened only when it is Closed and is never closed here,
            // so the caller keeps ownership.
            if (cmd.Connection.State == ConnectionState.Closed) cmd.Connection.Open();
            object val = cmd.ExecuteScalar();
            //不需要自动关闭连接，需要用户自行管理连接
            return val;
        }

        /// <summary>
        /// 取得制定数据源下的只读数据读取器
        /// </summary>
        /// <param name="cmdString">Sql语句</param>
        /// <returns>当前数据源下的只读数据读取器</returns>
        public override DbDataReader GetDbDataReader(string cmdString)
        {
            DbCommand cmd = this.GetDbCommand(cmdString);
            cmd.Connection.Open();
            // CloseConnection ties the new connection's lifetime to the reader. Callers must close
            // the reader, or the connection stays open.
            DbDataReader val = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            return val;
        }

        /// <summary>
        /// 创建指定数据源下的连接对象
        /// </summary>
        /// <returns>目前数据源下的连接对象</returns>
        public override DbConnection GetDbConnection()
        {
            DbConnection conn = null;
            //反射对象名

            System.Type connectionType = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlConnection");
            //创建反射对象
            System.Type[] ctorTypes = { typeof(string) };
            // Assembly.GetType returns null for an unknown type name, so a client assembly without
            // MySqlConnection fails here with a NullReferenceException. The constructor taking one
            // string receives ConnectionString, and the connection is returned closed.
            ConstructorInfo ctorBuilder = connectionType.GetConstructor(ctorTypes);
            object[] ctorArgs = { this.ConnectionString };
            object dbConnection = ctorBuilder.Invoke(ctorArgs);
            conn = (DbConnection)dbConnection;

            return conn;
        }

        /// <summary>
        /// 获取一个打开了的连接
        /// </summary>
        /// <returns></returns>
        public override DbConnection GetOpenDbConnection()
        {
            // The caller owns the opened connection and must close it.
            DbConnection conn = GetDbConnection();
            conn.Open();

            return conn;
        }

        /// <summary>
        /// 创建当前数据源下的数据库命令
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <returns>数据库命令</returns>
        public override DbCommand GetDbCommand(string cmdString)
        {
            // Every call creates its own connection, so commands from this overload never share a
            // connection or a transaction.
            DbConnection conn = GetDbConnection();
            //反射对象名
            System.Type cmdType = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlCommand");
            //创建反射对象
            System.Type[] typeRegister = { typeof(string), conn.GetType() };
            // The constructor is looked up by the runtime type of the connection, matching
            // MySqlCommand(string, MySqlConnection).
            ConstructorInfo ctorBuilder = cmdType.GetConstructor(typeRegister);
            object[] objConn = { cmdString, conn };
            object dbCommand = ctorBuilder.Invoke(objConn);

            return (DbCommand)dbCommand;
        }

        /// <summary>
        /// 取得当前数据源下的数据视图
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <param name="RowFilter">筛选器</param>
        /// <param name="Sort">排序</param>
        /// <param name="RowState">行状态</param>
        /// <returns>当前数据源下的数据视图</returns>
        public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState)
        {
            // The whole result is loaded first. The DataView then filters and sorts it in memory,
            // so RowFilter and Sort use DataColumn expression syntax, not SQL.
            DataView dv = new DataView(this.GetDataTable(cmdString), RowFilter, Sort, RowState);

            return dv;
        }

        /// <summary>
        /// 取得当前数据源指定命令下的DataTable
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <returns>DataTable表类型</returns>
        public override DataTable GetDataTable(string cmdString)
        {
            // Only the first result table is kept; further result sets of a multi-statement query
            // are dropped.
            DataTable dt = this.GetDataSet(cmdString).Tables[0];
            return dt;
        }

        /// <summary>
        /// 取得数据集
        /// </summary>
        /// <param name="cmdString"></param>
        /// <returns></returns>
        public override DataSet GetDataSet(string cmdString)
        {
            DbCommand cmd = this.GetDbCommand(cmdString);
            // The connection is opened before Fill. DbDataAdapter.Fill leaves an already open
            // connection open, which is why it is closed explicitly after filling.
            cmd.Connection.Open();
            //反射对象名
            System.Type adapterType = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlDataAdapter");
            //创建反射对象
            System.Type[] typeRegister = { cmd.GetType() };
            ConstructorInfo ctorBuilder = adapterType.GetConstructor(typeRegister);
            object[] objCmd = { cmd };
            object dbAdapter = ctorBuilder.Invoke(objCmd);
            DbDataAdapter dda = (DbDataAdapter)dbAdapter;
            //set DataSet
            DataSet ds = new DataSet();
            // Fill adds one DataTable for each result set the command returns.
            dda.Fill(ds);
            cmd.Connection.Close();

            return ds;
        }

        /// <summary>
        /// 执行带有超级参数的SQL语句或存储过程
        /// </summary>
        /// <param name="parameters">超参数集合</param>
        /// <param name="sql">SQL文本语句</param>
        /// <param name="startTransaction">是否启用事务</param>
        /// <param name="type">1.代表执行有返回值SQL语句,并返回第一行第一列的数据 2.代表执行语句</param>
        /// <returns>料想中的结果</returns>
        public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, bool startTransaction, int type)
        {
            object result = null;

            // A null or empty dictionary is rejected before any connection is created.
            if (parameters == null || parameters.Count == 0) throw new ArgumentException("执行带有参数的SQL命令必须带有参数!");

            DbCommand dbc = this.GetDbCommand(sql);

            // The parameters are named mysql1, mysql2 and so on, in the dictionary's enumeration
            // order. The dictionary keys are not used, so the SQL must refer to these generated
            // names in the same order as the values.
            int i = 1;
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                //反射对象名
                System.Type type2 = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                //创建反射对象
                System.Type[] typeOfParamater = { typeof(string), typeof(object) };
                ConstructorInfo cinfo = type2.GetConstructor(typeOfParamater);
                object[] obj = { "mysql" + i, pair.Value };
                var param = cinfo.Invoke(obj);
                dbc.Parameters.Add(param);
                i++;
            }
            // GetDbCommand supplies a new closed connection, so this check always opens it here.
            if (dbc.Connection.State == ConnectionState.Closed)
            {
                dbc.Connection.Open();
            }
            if (!startTransaction)
            {
                try
                {
                    // For any type other than 1, the result is whatever ExecuteScalar returns for
                    // the statement: the first column of the first row, or null.
                    result = dbc.ExecuteScalar();

                    if (type == 1)
                    {
                        // When type is 1, the same command, still on the same open connection, is
                        // reused to read LAST_INSERT_ID. MySQL keeps that value per connection, so
                        // it must run before the connection closes. The result then becomes that
                        // id.
                        dbc.CommandText = @" SELECT LAST_INSERT_ID();";
                        result = dbc.ExecuteScalar();
                    }
                }
                finally
                {
                    dbc.Connection.Close();
                }
            }
            else
            {
                // The transaction belongs to the command's own connection, so it covers only the
                // statement and the optional LAST_INSERT_ID query.
                DbTransaction tran = dbc.Connection.BeginTransaction();
                dbc.Transaction = tran;
                try
                {
                    result = dbc.ExecuteScalar();
                    if (type == 1)
                    {
                        dbc.CommandText = @" SELECT LAST_INSERT_ID();";
                        result = dbc.ExecuteScalar();
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // After rollback, the error is rethrown as InvalidOperationException, with the
                    // original kept as the inner exception. The finally block still closes the
                    // connection.
                    tran.Rollback();
                    throw new InvalidOperationException("事务回滚,由于Catch发现异常,异常信息：" + ex.Message, ex);
                }
                finally
                {
                    dbc.Connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// 取得制定数据源下的排序List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <param name="condition"></param>
        /// <param name="sumCount"></param>
        /// <returns></returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount)
        {
            // This overload always takes the positions from the query string and the total from
            // sumCount, without counting rows.
            HttpRequest request = HttpContext.Current.Request;
            int startIndex = int.Parse(request.QueryString["DeptWebPageList_StartIndex"]);
            int endIndex = int.Parse(request.QueryString["DeptWebPageList_EndIndex"]);

            // Example: sumCount 30, startIndex 21, endIndex 30 gives Start 10, To 1, limit 10 and
            // offset 20, which are the last ten rows in descending order. If sumCount is larger
            // than the real row count, only the offset shifts; limit stays endIndex - startIndex +
            // 1.
            Int64 Start = sumCount - startIndex + 1;
            Int64 To = sumCount - endIndex + 1;
            Int64 limit = Start - To + 1;

            // Unlike the Field overload of GetPagedListDesc, condition.WhereContent goes straight
            // into both the inner and the outer query without WhereChecker.
            string cmdString = @" SELECT * FROM (SELECT * FROM " + primaryKey.TableName + " WHERE " + condition.WhereContent + @" ORDER BY " + primaryKey.FieldName + " DESC  LIMIT " + limit + " OFFSET " + (sumCount - Start) + ") T ORDER BY " + primaryKey.FieldName + " DESC";
            DBFactory.CurrentSql = cmdString;
            DbDataReader reader = this.GetDbDataReader(cmdString);

            List<T> ret = new List<T>();
            while (reader.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(reader);
                ret.Add(model);
            }
            reader.Close();
            return ret;
        }

        /// <summary>
        /// 取得制定数据源的储存过程方法
        /// </summary>
        /// <param name="procName">储存过程名称</param>
        /// <param name="parameters">储存过程所需要的参数</param>
        /// <returns>返回受影响的行数</returns>
        public override int ExecuteProc(string procName, Queue<DbParameter> parameters)
        {
            // A null or empty queue is allowed; the procedure then runs without parameters.
            DbCommand command = this.GetProcDbCommand(procName);

            int ret = -1;
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    //反射对象名
                    System.Type type = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                    //创建反射对象
                    System.Type[] typeofParamater = { typeof(string), typeof(object) };
                    ConstructorInfo cinfo = type.GetConstructor(typeofParamater);
                    // Only each DbParameter's name and value are copied into a new MySqlParameter.
                    // The queued objects themselves are not attached, so their direction, type and
                    // size settings do not carry over.
                    object[] obj = { parameter.ParameterName, parameter.Value };
                    var param = cinfo.Invoke(obj);
                    command.Parameters.Add(param);
                }
            }
            if (command.Connection.State == ConnectionState.Closed)
            {
                command.Connection.Open();
            }

            // The initial -1 is always overwritten by the ExecuteNonQuery result, which is then
            // returned.
            ret = command.ExecuteNonQuery();

            command.Connection.Close();

            return ret;
        }

        /// <summary>
        /// 执行NonQuery
        /// </summary>
        /// <param name="cmdString"></param>
        /// <returns></returns>
        public override int ExecuteOneSql(string cmdString)
        {
            // The statement runs on its own connection, which is opened and then closed after
            // ExecuteNonQuery returns.
            DbCommand cmd = this.GetDbCommand(cmdString);
            cmd.Connection.Open();
            int ret = cmd.ExecuteNonQuery();
            cmd.Connection.Close();
            return ret;
        }

        /// <summary>
        /// 取得制定数据源下的只读数据读取器
        /// </summary>
        /// <param name="cmdString">Sql数据</param>
        /// <param name="conn">外部传入的数据库连接</param>
        /// <returns>当前数据源下的只读数据读取器</returns>
        public override DbDataReader GetDbDataReader(string cmdString, DbConnection conn)
        {
            DbCommand cmd = this.GetDbCommand(cmdString, conn);
            if (cmd.Connection.State == ConnectionState.Closed) cmd.Connection.Open();
            // Without CloseConnection, closing this reader leaves the caller's connection open.
            DbDataReader val = cmd.ExecuteReader();
            return val;
        }

        /// <summary>
        /// 创建指定数据源下的数据库命令对象
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <param name="conn">外部传入的数据库连接</param>
        /// <returns>数据库命令对象</returns>
        public override DbCommand GetDbCommand(string cmdString, DbConnection conn)
        {
            //反射对象名
            System.Type cmdType = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlCommand");
            //创建反射对象
            System.Type[] typeRegister = { typeof(string), conn.GetType() };
            // conn must be a MySQL connection, because the constructor lookup uses its runtime
            // type. For any other type GetConstructor returns null and Invoke throws a
            // NullReferenceException.
            ConstructorInfo ctorBuilder = cmdType.GetConstructor(typeRegister);
            object[] objConn = { cmdString, conn };
            object dbCommand = ctorBuilder.Invoke(objConn);

            return (DbCommand)dbCommand;
        }

        /// <summary>
        /// 取得制定数据源下的WebBasePageList
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="primaryKey"></param>
        /// <param name="condition"></param>
        /// <param name="sumCount"></param>
        /// <param name="conn">外部传入的数据库连接</param>
        /// <returns>当前数据源下的List</returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount, DbConnection conn)
        {
            HttpRequest request = HttpContext.Current.Request;
            int startIndex = int.Parse(request.QueryString["DeptWebPageList_StartIndex"]);
            int endIndex = int.Parse(request.QueryString["DeptWebPageList_EndIndex"]);

            // Same arithmetic as the overload without a connection: the page is rows startIndex
            // through endIndex of the descending order, with limit endIndex - startIndex + 1.
            Int64 Start = sumCount - startIndex + 1;
            Int64 To = sumCount - endIndex + 1;
            Int64 limit = Start - To + 1;

            string cmdString = @" SELECT * FROM (SELECT * FROM " + primaryKey.TableName + " WHERE " + condition.WhereContent + @" ORDER BY " + primaryKey.FieldName + " DESC  LIMIT " + limit + @" OFFSET " + (sumCount - Start) + ") T ORDER BY " + primaryKey.FieldName + " DESC";
            DBFactory.CurrentSql = cmdString;
            // The reader runs on the caller's connection, and closing it at the end leaves that
            // connection open.
            DbDataReader reader = this.GetDbDataReader(cmdString, conn);

            List<T> ret = new List<T>();
            while (reader.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(reader);
                ret.Add(model);
            }
            reader.Close();
            return ret;
        }

        /// <summary>
        /// Mysql取得当前数据库的WebPageList方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <param name="condition"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, DbConnection conn)
        {
            HttpRequest request = HttpContext.Current.Request;
            // Same dispatch as the overload without a connection: a total in the query string
            // skips the COUNT query. Both paths run on the caller's connection.
            if (!string.IsNullOrEmpty(request.QueryString["DeptWebPageList_CurSumCount"]))
            {
                long curSumCount = long.Parse(request.QueryString["DeptWebPageList_CurSumCount"]);
                return this.GetWebPagedListDesc<T>(primaryKey, condition, curSumCount, conn);

            }
            else
            {
                int startIndex = int.Parse(request.QueryString["DeptWebPageList_StartIndex"]);
                int endIndex = int.Parse(request.QueryString["DeptWebPageList_EndIndex"]);
                return this.GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition, conn);
            }
        }

        /// <summary>
        ///  取得当前数据源下的储存过程对象
        /// </summary>
        /// <param name="procName">存储过程名称</param>
        /// <param name="conn">外部传入的数据库连接</param>
        /// <returns>当前数据源下的存储过程对象</returns>
        public override DbCommand GetProcDbCommand(string procName, DbConnection conn)
        {
            // The command is bound to the caller's connection; procName is set again as the text
            // and run as a stored procedure.
            DbCommand cmd = this.GetDbCommand(procName, conn);

            cmd.CommandText = procName;
            cmd.CommandType = CommandType.StoredProcedure;

            return cmd;
        }

        /// <summary>
        /// 取得一个List<T>列表(适应较大数据量的WebPage)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="startIndex">开始页</param>
        /// <param name="endIndex">结束页</param>
        /// <param name="primaryKey"></param>
        /// <param name="sqlsForTempTable">制定表</param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable, DbConnection conn)
        {
            string testCommand = @" SELECT COUNT(1) " + sqlsForTempTable + " ;";
            // The COUNT and the page query run on the same caller connection, one after the other,
            // so the connection can be reused for both.
            long count = Convert.ToInt64(this.GetFirstData(testCommand, conn));

            Int64 Start = count - startIndex + 1;
            Int64 To = count - endIndex + 1;
            Int64 limit = Start - To + 1;

            // As in the overload without a connection, sqlsForTempTable supplies the FROM clause.
            // The result is ordered descending by the key in a single query, without an outer
            // re-sort.
            string cmdString = @" SELECT * " + sqlsForTempTable + @" ORDER BY " + primaryKey.FieldName + " DESC LIMIT " + limit + @" OFFSET " + (count - Start);
            DBFactory.CurrentSql = cmdString;
            DbDataReader reader = this.GetDbDataReader(cmdString, conn);

            List<T> ret = new List<T>();
            while (reader.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(reader);
                ret.Add(model);
            }
            reader.Close();
            return ret;
        }

        /// <summary>
        /// 分页获取一个泛型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <param name="primaryKey"></param>
        /// <param name="condition"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition, DbConnection conn)
        {
            // The COUNT query uses the WhereChecker-processed condition, and the page query embeds
            // condition.WhereContent directly.
            string testCommand = @" select count(1) from " + primaryKey.TableName + " where " + WhereChecker.ToSafeString(condition.WhereContent);
            long count = Convert.ToInt64(this.GetFirstData(testCommand, conn));
            // Example: count 25, startIndex 21, endIndex 30 gives Start 5, To -4, limit 10 and
            // offset 20, so MySQL returns only the 5 remaining rows.
            Int64 Start = count - startIndex + 1;
            Int64 To = count - endIndex + 1;
            Int64 limit = Start - To + 1;

            string cmdString = @" SELECT * FROM (SELECT * FROM " + primaryKey.TableName + " WHERE " + condition.WhereContent + " ORDER BY " + primaryKey.FieldName + " DESC  LIMIT " + limit + " OFFSET " + (count - Start) + ") T ORDER BY " + primaryKey.FieldName + " DESC";
            DBFactory.CurrentSql = cmdString;
            DbDataReader reader = this.GetDbDataReader(cmdString, conn);

            List<T> ret = new List<T>();
            while (reader.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(reader);
                ret.Add(model);
            }
            reader.Close();
            return ret;
        }

        /// <summary>
        /// 根据指定数据源取得数据视图
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <param name="RowFilter">筛选器</param>
        /// <param name="Sort">排序</param>
        /// <param name="RowState">行状态</param>
        /// <param name="conn">传入的数据库连接</param>
        /// <returns>当前数据源下的数据视图</returns>
        public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState, DbConnection conn)
        {
            // The table is filled on the caller's connection; filtering and sorting happen in
            // memory on the DataView.
            DataView dv = new DataView(this.GetDataTable(cmdString, conn), RowFilter, Sort, RowState);

            return dv;
        }

        /// <summary>
        /// 取得当前数据源指定命令下的DataTable
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <param name="conn">传入的数据库连接</param>
        /// <returns>DataTable表类型</returns>
        public override DataTable GetDataTable(string cmdString, DbConnection conn)
        {
            // Only the first result table of the DataSet is returned.
            DataTable dt = this.GetDataSet(cmdString, conn).Tables[0];
            return dt;
        }

        /// <summary>
        /// 取得制定数据源下的数据集（带有事务）
        /// </summary>
        /// <param name="cmdString"></param>
        /// <param name="dbtransation"></param>
        /// <returns></returns>
        public override DataSet GetDataSet(string cmdString, DbTransaction dbtransation)
        {
            // The command uses the transaction's own connection, and setting cmd.Transaction makes
            // the read run inside that transaction. Commit, rollback and closing are left to the
            // caller.
            DbCommand cmd = this.GetDbCommand(cmdString, dbtransation.Connection);
            if (cmd.Connection.State == System.Data.ConnectionState.Closed) cmd.Connection.Open();
            cmd.Transaction = dbtransation;
            //反射对象名
            System.Type adapterType = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlDataAdapter");
            //创建反射对象
            System.Type[] typeRegister = { cmd.GetType() };
            ConstructorInfo ctorBuilder = adapterType.GetConstructor(typeRegister);
            object[] objConn = { cmd };
            object dbAdapter = ctorBuilder.Invoke(objConn);
            DbDataAdapter dda = (DbDataAdapter)dbAdapter;
            //set DataSet
            DataSet ds = new DataSet();
            // The connection is not closed here, because it belongs to the caller's transaction.
            dda.Fill(ds);
            return ds;
        }

        /// <summary>
        /// 取得当前数据源指定命令下的数据集
        /// </summary>
        /// <param name="cmdString">Sql命令</param>
        /// <param name="conn">传入的数据库连接</param>
        /// <returns>数据集</returns>
        public override DataSet GetDataSet(string cmdString, DbConnection conn)
        {
            // The caller's connection is opened if needed and left open after Fill.
            DbCommand cmd = this.GetDbCommand(cmdString, conn);
            if (cmd.Connection.State == System.Data.ConnectionState.Closed)
                cmd.Connection.Open();
            //反射对象名
            System.Type adapterType = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlDataAdapter");
            //创建反射对象
            System.Type[] typeRegister = { cmd.GetType() };
            ConstructorInfo ctorBuilder = adapterType.GetConstructor(typeRegister);
            object[] objConn = { cmd };
            object dbAdapter = ctorBuilder.Invoke(objConn);
            DbDataAdapter dda = (DbDataAdapter)dbAdapter;
            //set DataSet
            DataSet ds = new DataSet();
            dda.Fill(ds);
            return ds;
        }

        /// <summary>
        /// 执行带有Parameters的Sql脚本或者储存过程（带有事务）
        /// </summary>
        /// <param name="parameters">参数集合</param>
        /// <param name="sql">Sql脚本</param>
        /// <param name="tran">外部传入的事务</param>
        /// <param name="type">是否需要取出第一行第一列的数据（代表受影响的行数）</param>
        /// <returns>返回第一行第一列的数据（代表受影响的行数）</returns>
        public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbTransaction tran, int type)
        {
            object result = null;
            if (parameters == null || parameters.Count == 0) throw new ArgumentException("执行带有参数的SQL命令必须带有参数!");

            // The command is created through the GetDbCommand overload that takes the transaction.
            DbCommand dbc = this.GetDbCommand(sql, tran);
            int i = 1;
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                //反射对象名 
                System.Type type2 = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                //创建反射对象 
                System.Type[] typeOfParamater = { typeof(string), typeof(object) };
                ConstructorInfo cinfo = type2.GetConstructor(typeOfParamater);
                object[] obj = { "mysql" + i, pair.Value };
                var param = cinfo.Invoke(obj);
                dbc.Parameters.Add(param);
                i++;
            }
            if (dbc.Connection.State == ConnectionState.Closed)
            {
                dbc.Connection.Open();
            }
            // Unlike the overload with startTransaction, this one uses ExecuteNonQuery, so for
            // types other than 1 the result is the boxed affected-row count.
            result = dbc.ExecuteNonQuery();
            // When type is 1, the same command and connection read LAST_INSERT_ID, replacing the
            // row count in the result. The parameters stay attached, but the new text does not use
            // them.
            if (type == 1)
            {
                dbc.CommandText = @" SELECT LAST_INSERT_ID();";
                result = dbc.ExecuteScalar();
            }

            return result;
        }

        /// <summary>
        /// 执行带有Parameters的Sql脚本或者储存过程（不带有事务）
        /// </summary>
        /// <param name="parameters">参数集合</param>
        /// <param name="sql">Sql脚本</param>
        /// <param name="conn">外部传入的连接</param>
        /// <param name="type">需要取出第一行第一列的数据（代表受影响的行数）</param>
        /// <returns></returns>
        public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbConnection conn, int type)
        {
            object result = null;
            if (parameters == null || parameters.Count == 0) throw new ArgumentException("执行带有参数的SQL命令必须带有参数!");

            // Same generated mysql1, mysql2 parameter names as above, on the caller's connection,
            // which is opened if closed and left open.
            DbCommand dbc = this.GetDbCommand(sql, conn);

            int i = 1;
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                //反射对象名 
                System.Type type2 = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                //创建反射对象 
                System.Type[] typeOfParamater = { typeof(string), typeof(object) };
                ConstructorInfo cinfo = type2.GetConstructor(typeOfParamater);
                object[] obj = { "mysql" + i, pair.Value };
                var param = cinfo.Invoke(obj);
                dbc.Parameters.Add(param);
                i++;
            }

            if (dbc.Connection.State == ConnectionState.Closed)
            {
                dbc.Connection.Open();
            }

            result = dbc.ExecuteNonQuery();

            // Reading LAST_INSERT_ID on the same connection returns the id from the insert just
            // run. If nothing was inserted, MySQL returns the connection's previous value.
            if (type == 1)
            {
                dbc.CommandText = @" SELECT LAST_INSERT_ID();";
                result = dbc.ExecuteScalar();
            }

            return result;
        }

        /// <summary>
        /// 执行储存过程，返回受影响的行数（使用外部传入的连接）
        /// </summary>
        /// <param name="procName">储存过程名称</param>
        /// <param name="parameters">储存过程所需要的参数</param>
        /// <param name="conn">外部传入的连接</param>
        /// <returns>返回受影响的行数</returns>
        public override int ExecuteProc(string procName, Queue<DbParameter> parameters, DbConnection conn)
        {
            // Parameters are copied by name and value as in the other ExecuteProc overloads, and
            // the caller's connection stays open afterwards.
            DbCommand command = this.GetProcDbCommand(procName, conn);

            int ret = -1;
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    //反射对象名
                    System.Type type = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                    //创建反射对象
                    System.Type[] typeofParamater = { typeof(string), typeof(object) };
                    ConstructorInfo cinfo = type.GetConstructor(typeofParamater);
                    object[] obj = { parameter.ParameterName, parameter.Value };
                    var param = cinfo.Invoke(obj);
                    command.Parameters.Add(param);
                }
            }
            if (command.Connection.State == ConnectionState.Closed)
            {
                command.Connection.Open();
            }

            ret = command.ExecuteNonQuery();

            return ret;
        }

        /// <summary>
        /// 执行单条T类型Sql脚本
        /// </summary>
        /// <param name="cmdString">Sql脚本</param>
        /// <param name="conn">外部传入的连接</param>
        /// <returns>受影响的行数</returns>
        public override int ExecuteOneSql(string cmdString, DbConnection conn)
        {
            // Opens the caller's connection only if it is closed, and returns the affected-row
            // count without closing it.
            DbCommand cmd = this.GetDbCommand(cmdString, conn);
            if (cmd.Connection.State == System.Data.ConnectionState.Closed)
                cmd.Connection.Open();
            int len = cmd.ExecuteNonQuery();
            return len;
        }

        /// <summary>
        /// 执行储存过程，返回受影响的行数（带有事务）
        /// </summary>
        /// <param name="procName">储存过程名</param>
        /// <param name="superSqlParameters">储存过程参数</param>
        /// <param name="dbtransation">事务</param>
        /// <returns>执行储存过程，返回受影响的行数（带有事务）</returns>
        public override int ExecuteProc(string procName, Queue<DbParameter> superSqlParameters, DbTransaction dbtransation)
        {
            // Unlike the other ExecuteProc overloads, this one requires at least one parameter; a
            // null queue fails with a NullReferenceException at Count.
            if (superSqlParameters.Count <= 0) throw new Exception("参数不正确，少于一个参数!");
            DbCommand command = this.GetProcDbCommand(procName, dbtransation.Connection);
            int ret = -1;
            foreach (var param in superSqlParameters)
            {
                //反射对象名
                System.Type type = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                //创建反射对象
                System.Type[] typeOfParamater = { typeof(string), typeof(object) };
                ConstructorInfo cinfo = type.GetConstructor(typeOfParamater);
                object[] obj = { param.ParameterName, param.Value };
                var mySqlParameter = cinfo.Invoke(obj);
                command.Parameters.Add(mySqlParameter);
            }

            if (command.Connection.State == System.Data.ConnectionState.Closed)
            {
                command.Connection.Open();
            }

            // The transaction is attached just before execution, on the transaction's own
            // connection, so the procedure runs within it. Commit or rollback is left to the
            // caller.
            command.Transaction = dbtransation;
            ret = command.ExecuteNonQuery();

            return ret;
        }

        /// <summary>
        /// ExecuteProAnyWithLeftJoin
        /// </summary>
        /// <typeparam name="LeftT"></typeparam>
        /// <typeparam name="RightT"></typeparam>
        /// <param name="onCondition"></param>
        /// <param name="whereCondition"></param>
        /// <param name="selectedfields"></param>
        /// <returns></returns>
        public override List<JoinData<LeftT, RightT>> GetLeftJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
        {
            StringBuilder sb = new StringBuilder(@" SELECT ");
            // A single field whose WhereContent is "*" selects every column. Otherwise the list is
            // TableName.FieldName entries joined by commas. With no fields at all, nothing is
            // appended after SELECT.
            if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
            {
                sb.Append(@" * ");
            }
            else
            {
                for (int i = 0; i < selectedfields.Length; i++)
                {
                    Field thisField = selectedfields[i];
                    string fieldname = thisField.TableName + "." + thisField.FieldName;
                    if (i == selectedfields.Length - 1) sb.Append(fieldname);
                    else sb.Append(fieldname + ",");
                }
            }

            // The table names are the CLR type names of LeftT and RightT, so the entity classes
            // must be named like their tables.
            string LeftName = typeof(LeftT).Name;
            sb.Append(" FROM " + LeftName + " ");

            string RightName = typeof(RightT).Name;
            sb.Append(" LEFT JOIN  " + RightName + " ");

            sb.Append(" on " + onCondition.WhereContent + " ");

            // The ON and WHERE conditions are inserted exactly as given in the Fields'
            // WhereContent.
            sb.Append(@" where " + whereCondition.WhereContent);

            string cmd = sb.ToString();
            DBFactory.CurrentSql = cmd;

            // The reader owns its own connection, which is closed together with the reader at the
            // end.
            DbDataReader reader = this.GetDbDataReader(cmd);

            List<JoinData<LeftT, RightT>> list = new List<JoinData<LeftT, RightT>>();
            while (reader.Read())
            {
                //最后交给反射器来赋值
                JoinData<LeftT, RightT> joinData = new JoinData<LeftT, RightT>();
                // Both sides start as new instances, so when the join finds no match, that side
                // keeps its default property values.
                joinData.Left = new LeftT();
                joinData.Right = new RightT();

                int fieldCount = reader.FieldCount;

                for (int i = 0; i < fieldCount; i++)
                {
                    // NULL columns are skipped, so a property keeps its default value instead of
                    // receiving DBNull.
                    if (!reader.IsDBNull(i))
                    {
                        string name = reader.GetName(i);
                        object val = reader[i];
                        if (val != null)
                        {
                            // Properties are matched to the column name case-insensitively on both
                            // types. A column whose name exists on both sides is written to both:
                            // with SELECT * and an Id column in each table, the later Id column
                            // overwrites Left.Id and Right.Id alike.
                            var proInfo_left = typeof(LeftT).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            //安全判断左边
                            if (proInfo_left != null)
                            {
                                MoonFastInvoker<LeftT>.SetTValue(joinData.Left, proInfo_left, val);
                            }

                            var proInfo_right = typeof(RightT).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            //安全判断右边
                            if (proInfo_right != null)
                            {
                                MoonFastInvoker<RightT>.SetTValue(joinData.Right, proInfo_right, val);
                            }
                        }
                    }
                }

                list.Add(joinData);
            }
            reader.Close();

            return list;
        }

        /// <summary>
        /// ExecuteProAnyWithRightJoin
        /// </summary>
        /// <typeparam name="LeftT"></typeparam>
        /// <typeparam name="RightT"></typeparam>
        /// <param name="onCondition"></param>
        /// <param name="whereCondition"></param>
        /// <param name="selectedfields"></param>
        /// <returns></returns>
        public override List<JoinData<LeftT, RightT>> GetRightJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
        {
            // Built the same way as GetLeftJoinEntities, except for the RIGHT JOIN: a "*" field
            // selects all columns, otherwise TableName.FieldName entries are joined by commas.
            StringBuilder sb = new StringBuilder(@" SELECT ");
            if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
            {
                sb.Append(@" * ");
            }
            else
            {
                for (int i = 0; i < selectedfields.Length; i++)
                {
                    Field thisField = selectedfields[i];
                    string fieldname = thisField.TableName + "." + thisField.FieldName;
                    if (i == selectedfields.Length - 1) sb.Append(fieldname);
                    else sb.Append(fieldname + ",");
                }
            }

            string LeftName = typeof(LeftT).Name;
            sb.Append(" FROM " + LeftName + " ");

            string RightName = typeof(RightT).Name;
            // With a right join, rows without a left match leave the Left object with its default
            // values, because its columns arrive as NULL and are skipped.
            sb.Append(" RIGHT JOIN  " + RightName + " ");

            sb.Append(" on " + onCondition.WhereContent + " ");

            sb.Append(@" where " + whereCondition.WhereContent);

            string cmd = sb.ToString();
            DBFactory.CurrentSql = cmd;

            DbDataReader reader = this.GetDbDataReader(cmd);

            List<JoinData<LeftT, RightT>> list = new List<JoinData<LeftT, RightT>>();
            while (reader.Read())
            {
                //最后交给反射器来赋值
                JoinData<LeftT, RightT> joinData = new JoinData<LeftT, RightT>();
                joinData.Left = new LeftT();
                joinData.Right = new RightT();

                int fieldCount = reader.FieldCount;

                for (int i = 0; i < fieldCount; i++)
                {
                    if (!reader.IsDBNull(i))
                    {
                        string name = reader.GetName(i);
                        object val = reader[i];
                        if (val != null)
                        {
                            // Same column-to-property mapping as the left join: case-insensitive,
                            // applied to both sides, and the last column wins when names repeat.
                            var proInfo_left = typeof(LeftT).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            //安全判断左边
                            if (proInfo_left != null)
                            {
                                MoonFastInvoker<LeftT>.SetTValue(joinData.Left, proInfo_left, val);
                            }

                            var proInfo_right = typeof(RightT).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            //安全判断右边
                            if (proInfo_right != null)
                            {
                                MoonFastInvoker<RightT>.SetTValue(joinData.Right, proInfo_right, val);
                            }
                        }
                    }
                }

                list.Add(joinData);
            }
            reader.Close();

            return list;
        }

        /// <summary>
        /// ExecuteProcToList
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameters"></param>
        /// <param name="procName">ProductlistForSearching</param>
        /// <returns></returns>
        public override List<T> ExecuteProToList<T>(List<DbParameter> parameters, string procName)
        {
            // The procedure runs on a new connection from GetProcDbCommand, and each parameter's
            // name and value are copied into a MySqlParameter.
            DbCommand command = this.GetProcDbCommand(procName);

            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    //反射对象名
                    System.Type type = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                    //创建反射对象
                    System.Type[] typeOfParamater = { typeof(string), typeof(object) };
                    ConstructorInfo cinfo = type.GetConstructor(typeOfParamater);
                    object[] obj = { parameter.ParameterName, parameter.Value };
                    var param = cinfo.Invoke(obj);
                    command.Parameters.Add(param);
                }
            }

            if (command.Connection.State == System.Data.ConnectionState.Closed)
            {
                command.Connection.Open();
            }
            // CloseConnection makes dr.Close below also close the procedure's connection. Each row
            // goes through MoonFastInvoker<T>.GetTFrom in result order.
            DbDataReader dr = command.ExecuteReader(CommandBehavior.CloseConnection);

            List<T> list = new List<T>();

            while (dr.Read())
            {
                T model = MoonFastInvoker<T>.GetTFrom(dr);
                list.Add(model);
            }
            dr.Close();
            return list;
        }

        /// <summary>
        /// ExecuteProcWith
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="procName"></param>
        /// <returns></returns>
        public override int ExecuteProWithNonQuery(List<DbParameter> parameters, string procName)
        {
            // Behaves like ExecuteProc but takes a List, and returns the affected-row count after
            // closing its own connection.
            DbCommand command = this.GetProcDbCommand(procName);

            int ret = -1;
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    //反射对象名
                    System.Type type = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                    //创建反射对象
                    System.Type[] typeOfParamater = { typeof(string), typeof(object) };
                    ConstructorInfo cinfo = type.GetConstructor(typeOfParamater);
                    object[] obj = { parameter.ParameterName, parameter.Value };
                    var param = cinfo.Invoke(obj);
                    command.Parameters.Add(param);
                }
            }
            if (command.Connection.State == ConnectionState.Closed)
            {
                command.Connection.Open();
            }

            ret = command.ExecuteNonQuery();
            command.Connection.Close();

            return ret;
        }

        /// <summary>
        /// ExecuteProcToDataSet
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="procName"></param>
        /// <returns></returns>
        public override DataSet ExecuteProToDataSet(List<DbParameter> parameters, string procName)
        {
            // Parameters are copied by name and value, the connection is opened, and a reflected
            // MySqlDataAdapter fills one DataTable for each result set the procedure returns.
            DbCommand command = this.GetProcDbCommand(procName);

            int ret = -1;
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    //反射对象名
                    System.Type type = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlParameter");
                    //创建反射对象
                    System.Type[] typeOfParamater = { typeof(string), typeof(object) };
                    ConstructorInfo cinfo = type.GetConstructor(typeOfParamater);
                    object[] obj = { parameter.ParameterName, parameter.Value };
                    var param = cinfo.Invoke(obj);
                    command.Parameters.Add(param);
                }
            }
            if (command.Connection.State == ConnectionState.Closed)
            {
                command.Connection.Open();
            }
            //反射对象名
            System.Type adapterType = this.mysqlAssembly.GetType("MySql.Data.MySqlClient.MySqlDataAdapter");
            //创建反射对象
            System.Type[] typeRegister = { command.GetType() };
            ConstructorInfo ctorBuilder = adapterType.GetConstructor(typeRegister);
            object[] objConn = { command };
            object dbAdapter = ctorBuilder.Invoke(objConn);
            DbDataAdapter dda = (DbDataAdapter)dbAdapter;
            //set DataSet
            DataSet ds = new DataSet();
            dda.Fill(ds);
            // The connection was opened before Fill, which leaves it open, so it is closed here
            // explicitly.
            command.Connection.Close();
            return ds;
        }
    }

    #endregion
}
