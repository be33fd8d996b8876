/*
 * Implements the DB operations for SQLite through System.Data.SQLite. It covers creating
 * connections and commands, scalar, reader and DataSet queries, parameterized execution,
 * stored-procedure style commands, descending LIMIT/OFFSET paging, and mapping left/right join
 * rows into JoinData pairs. Most methods without a DbConnection argument build a fresh connection
 * per call through GetDbConnection, then either close it themselves or hand it to the returned
 * reader through CommandBehavior.CloseConnection. Overloads that take a connection or transaction
 * open it only when needed and leave it open for the caller. Paging methods count matching rows,
 * build an "order by key desc limit offset, count" query, record it in DBFactory.CurrentSql and
 * map each row into T with MoonFastInvoker.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Reflection;
using System.Text;
using System.Web;
namespace Moon.Orm
{
	/// <summary>
	/// 采用开源免费的SQLiteHelper框架
	/// SQLiteHelpers主要实现用于本地轻量级客户端的快速访问和交互，同时避免使用第三方应用程序的安装和配置，
	/// 采用了高效的读写锁定技术，比较适合数据量相对较少且真正发生并发访问几率较低的应用场景，例如WinForm的桌面应用。
	/// </summary>
	public class SQLITE : DB
	{
		/// <summary>
		/// 创建一个连接管理类。并指定连接字符串.默认数据库类型为SQLite
		/// </summary>
		/// <param name="connectionString">连接字符串</param>
		public SQLITE(string connectionString)
		{
			// Stored as given. GetDbConnection later reads it either as a complete connection
			// string or, when a DBPassword app setting exists, only as the data source value.
			this.ConnectionString = connectionString;
			this.DBType = DatabasesType.SQLITE;
		}
		/// <summary>
		/// 为避免与SQLServer数据库通过sql语句交互时，字符串的特殊性构成sql注入。
		/// 为此我们必须将sql语言中特殊意义的符号给替换
		/// </summary>
		/// <param name="str">替换的字符串</param>
		/// <returns>返回替换之后的安全字符串</returns>
		public override string ToSafeString(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				// Null and empty input are returned unchanged, so a null argument stays null
				// instead of becoming an empty string.
				return str;
			}
			return str.Replace(@"'", @"''").Replace(@"%", @"[%]").Replace(@"[", @"\[").Replace("]", @"[]]");
		}
		/// <summary>
		/// 获取web分页查询动态生成临时表的方式
		/// </summary>
		/// <typeparam name="T">实体类型</typeparam>
		/// <param name="primaryKey">主键</param>
		/// <param name="condition">条件</param>
		/// <param name="sumCount">查询总数量</param>
		/// <returns>返回希望得到的数据</returns>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount)
		{
			// HttpContext.Current is dereferenced directly, so this overload needs a live ASP.NET
			// request; outside one it throws NullReferenceException.
			HttpRequest request = HttpContext.Current.Request;
			// int.Parse throws when the query-string value is missing or not numeric. In the
			// arithmetic below, the values read under PageIndex and PageSize act as the first and
			// last 1-based row positions of the page.
			int startIndex = int.Parse(request.QueryString[PageConst.PageIndex]);
			int endIndex = int.Parse(request.QueryString[PageConst.PageSize]);
			long start = sumCount - startIndex + 1;
			long end = sumCount - endIndex + 1;
			// Algebraically limit = endIndex - startIndex + 1, and the offset sumCount - start
			// reduces to startIndex - 1, so sumCount cancels out. For example, startIndex 11 and
			// endIndex 20 give offset 10 and limit 10, which is rows 11 to 20 of the descending
			// order.
			long limit = start - end + 1;
			// The table name, the condition's WhereContent and the key name are concatenated
			// verbatim, so WhereContent must already be a complete predicate with any literal
			// values escaped.
			string sql = "select * from " + primaryKey.TableName + " where " + condition.WhereContent + " order by " + primaryKey.FieldName + " desc limit " + (sumCount - start) + ", " + limit;
			// Recorded before execution, so the statement is available in DBFactory.CurrentSql
			// even if the query then fails.
			DBFactory.CurrentSql = sql;
			// This reader owns a fresh connection opened with CommandBehavior.CloseConnection, so
			// the reader.Close below also releases that connection.
			DbDataReader reader = GetDbDataReader(sql);
			List<T> listT = new List<T>();
			while (reader.Read())
			{
				// One T is built from each row the reader advances to, in the descending key order
				// of the query.
				T model = MoonFastInvoker<T>.GetTFrom(reader);
				listT.Add(model);
			}
			//释放
			reader.Close();
			return listT;
		}
		/// <summary>
		/// 获取web分页查询动态生成临时表的方式
		/// </summary>
		/// <typeparam name="T">实体类型</typeparam>
		/// <param name="primaryKey">主键</param>
		/// <param name="condition">条件</param>
		/// <returns>返回希望得到的数据</returns>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition)
		{
			HttpRequest request = HttpContext.Current.Request;
			// A non-empty TotalCount query value skips the database count and pages with the
			// supplied total. Otherwise the Field-condition overload of GetPagedListDesc runs its
			// own count(*).
			if (!string.IsNullOrEmpty(request.QueryString[PageConst.TotalCount]))
			{
				long sumCount = long.Parse(request.QueryString[PageConst.TotalCount]);
				return this.GetWebPagedListDesc<T>(primaryKey, condition, sumCount);
			}
			else
			{
				// Same parse rules as above: missing or non-numeric values make int.Parse throw
				// before any SQL runs.
				int startIndex = int.Parse(request.QueryString[PageConst.PageIndex]);
				int endIndex = int.Parse(request.QueryString[PageConst.PageSize]);
				return this.GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition);
			}
		}
		/// <summary>
		/// 通过分页sql语句得到相应的对象列表.如果每页数据很大
		/// 将很耗费内存系统提供类似的分页动态创建临时表的方式
		///
		/// 为了更加通用支持全数据库的分页，我们要这只primarykey
		/// 为我们自己构造分页情况下表的primary key,加入条件primary is null.
		/// 才能构造成标准的分页条件语义.
		///
		/// 不然到那时分页获取失败。语义、算法都存在问题。
		/// </summary>
		/// <typeparam name="T">返回的类型</typeparam>
		/// <param name="startIndex">起始索引，从0开始</param>
		/// <param name="endIndex">结束索引</param>
		/// <param name="primaryKey">主键</param>
		/// <param name="sqlsYorTempTable">自定义sql语句或者是临时表名，如果是自定义语句那么就是构造成为临时表，否则就直接使用</param>
		/// <returns>返回结果</returns>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsYorTempTable)
		{
			//首先得到总共多少条记录
			string countsql = "select count(*) from " + sqlsYorTempTable + " as tempsql";
			//得到总记录数
			long counts = Convert.ToInt64(this.GetFirstData(countsql));
			//限定分页规则
			long start = counts - startIndex + 1;
			long end = counts - endIndex + 1;
			if (end < 0)
			{
				end = 0;
			}
			// The count query aliases the source as tempsql, so a parenthesized select can be
			// counted as a derived table as well as a plain table name. The offset counts - start
			// reduces to startIndex - 1 and the limit to endIndex - startIndex + 1. For example,
			// counts 50, startIndex 1 and endIndex 10 give offset 0 and limit 10, the ten highest
			// keys.
			long limit = endIndex - startIndex + 1;
			//重新构造sql语句
			string sql = "select * from " + sqlsYorTempTable + " order by " + primaryKey.FieldName + " desc limit " + (counts - start) + ", " + limit;
			// sqlsYorTempTable is spliced in without an alias, so it must be usable directly in a
			// FROM clause, either as a table name or a parenthesized select.
			DBFactory.CurrentSql = sql;
			//构造成新的datareader
			DbDataReader reader = GetDbDataReader(sql);
			List<T> listT = new List<T>();
			while (reader.Read())
			{
				T model = MoonFastInvoker<T>.GetTFrom(reader);
				listT.Add(model);
			}
			//释放
			reader.Close();
			return listT;
		}
		/// <summary>
		/// 创建一个DbCommand对象包含着将要被执行存储过程
		/// 他是SqlCommand、SqlConnection、OleDbCommand等的基类
		/// 采用DbCommand使我们可以采用ADO.NET的抽象工程来完成平滑的过进移植
		/// </summary>
		/// <param name="procName">存储过程名字</param>
		/// <returns>返回一个构造好的DbCommand</returns>
		public override DbCommand GetProcDbCommand(string procName)
		{
			// The connection comes from GetDbConnection and is not opened here; the callers below
			// open it and decide when it is closed.
			SQLiteConnection conn = (SQLiteConnection)this.GetDbConnection();
			SQLiteCommand cmd = new SQLiteCommand();
			cmd.CommandText = procName;
			cmd.CommandType = CommandType.StoredProcedure;
			// The command text is the procedure name itself, with no parameters attached yet.
			cmd.Connection = conn;
			return cmd;
		}
		/// <summary>
		/// 通过only sql示范进行分页，这个主要是考虑兼容平滑的web分页
		/// sql server的分页示范
		///通过读者可以修改限制条件来显示指定页的数据内容，
		///只要修改@[email protected]中的前后分割点的数量。
		///分页主要是处理当按照某个条件显示时，显示那个页面的的内容数据
		///如果不是按照条件显示那么最通用的分页算法如下：
		///要显示 10条数据，显示第几页的数据？
		///那么这个就是一个公式问题。
		///按照降序排列是：例如这里的 100 为总共的数目，第一条从99开始
		///那么第一页数据开始是：（100-1*10+1）至（100-1+1）
		///第二页数据为：等于（100-2*10+1）至（100-10+1）
		///以此类推。。。。。。。。。
		///当然如果显示升序分页则构造order by ID asc 。
		///当然类似适用于oracle等数据库。
		///
		///总行数可以通过总数只需要
		///必须保证主键是唯一性的和查询效率的的高效。
		/// select count(*) from [Northwind].[dbo].Orders
		///pagesize=3;//每页数目为3条
		///pageindex=3;//当前页数
		/// 总行数为n
		///首先：得到分页数目
		///start=10-3*3+1  开始
		///end=10-3+1; 结束
		/// SELECT * from  authors where productID order by ID desc
		///</summary>
		/// <param name="startIndex">起始索引，从0开始</param>
		/// <param name="endIndex">结束索引</param>
		/// <param name="primaryKey">主键</param>
		/// <param name="onlyMark">自定义sql 然后拼凑成只属于自己的标记才能保证成功执行</param>
		/// <returns>返回查询结构</returns>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field onlyMark)
		{
			// Rows are counted with the same predicate the page query uses, so the count reflects
			// only the filtered set.
			object result = this.GetFirstData("select count(*) from " + primaryKey.TableName + " where " + onlyMark.WhereContent);
			long counts = Convert.ToInt64(result);
			long start = counts - endIndex + 1;
			long end = counts - startIndex + 1;
			if (start < 0)
			{
				start = 0;
			}
			// With counts 100, startIndex 11 and endIndex 20, end is 90, the offset counts - end
			// is 10 and the limit is 10, giving rows 11 to 20 in descending key order. An offset
			// past the last matching row yields an empty list.
			long limit = endIndex - startIndex + 1;

			// Both the count and the page query open their own separate connections, so rows
			// inserted between the two statements are not reflected in the count.
			string sql = "select * from " + primaryKey.TableName + " where " + onlyMark.WhereContent + " order by " + primaryKey.FieldName + " desc limit " + (counts - end) + ", " + limit;
			DBFactory.CurrentSql = sql;
			DbDataReader reader = GetDbDataReader(sql);
			List<T> listT = new List<T>();
			while (reader.Read())
			{
				T model = MoonFastInvoker<T>.GetTFrom(reader);
				listT.Add(model);
			}
			//释放
			reader.Close();
			return listT;
		}
		/// <summary>
		///执行一条计算查询结果语句，返回查询结果（object）。
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <returns>返回sql语句查询之后的结果集中的第一行第一列的值</returns>
		public override object GetFirstData(string cmdString)
		{
			DBFactory.CurrentSql = cmdString;
			DbCommand cmd = GetDbCommand(cmdString);
			// The command's connection is fresh and closed, so it is opened here. The finally
			// block closes it whether ExecuteScalar returns or throws.
			cmd.Connection.Open();
			try
			{
				// ExecuteScalar yields the first column of the first row, or null when the
				// statement returns no rows. Paging callers pass the result through
				// Convert.ToInt64.
				return cmd.ExecuteScalar();
			}
			finally
			{
				cmd.Connection.Close();
			}
		}
		/// <summary>
		/// 得到DbDataReader通过string类型的sql语句
		/// </summary>
		/// <param name="cmdString">表示准备进行操作的sql语句</param>
		/// <returns>返回sql语句查询之后的数据的游标</returns>
		public override DbDataReader GetDbDataReader(string cmdString)
		{
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(cmdString);
			//这里很重要，不能 使用using来 释放connection对象
			//否则data要用到connectin来获取数据，就不可能工作了。
			//系统读取完毕之后自动关闭连接.
			cmd.Connection.Open();
			// The caller must close or dispose the returned reader, because that is the only step
			// that closes this connection.
			return cmd.ExecuteReader(CommandBehavior.CloseConnection);
		}
		/// <summary>
		/// 得到SQLiteConnection对象
		/// </summary>
		/// <returns>返回连接对象</returns>
		public override DbConnection GetDbConnection()
		{
			// The presence of the DBPassword app setting decides how ConnectionString is
			// interpreted below.
			string pwd =System.Configuration.ConfigurationManager.AppSettings["DBPassword"];
			if (string.IsNullOrEmpty(pwd))
			{
				// Without a password, ConnectionString is used as a complete SQLite connection
				// string, including whatever keywords it holds.
				return new SQLiteConnection(this.ConnectionString);
			}
			else
			{
				SQLiteConnection conn = new SQLiteConnection();
				SQLiteConnectionStringBuilder connectionbuilder = new SQLiteConnectionStringBuilder();
				// With a password, ConnectionString is used only as the Data Source value, so it
				// must be a bare database path rather than a keyword list.
				connectionbuilder.DataSource = this.ConnectionString;
				connectionbuilder.Password =pwd;
				conn.ConnectionString = connectionbuilder.ToString();
				// Returned unopened. Every call produces a new connection object, and nothing is
				// cached between calls.
				return conn;
			}

		}
		/// <summary>
		/// 创建DbCommand对象通过传递进来的sql语句给这个DbCommand对象
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <returns>返回对应的DbCommand对象，主要用于执行sql</returns>
		public override DbCommand GetDbCommand(string cmdString)
		{
			// Each command gets its own new, closed connection, so successive calls never share a
			// connection or a transaction.
			SQLiteConnection conn = (SQLiteConnection)this.GetDbConnection();
			DbCommand cmd = new SQLiteCommand(cmdString, conn);
			return cmd;
		}
		/// <summary>
		/// 从DbConnection中创建一个DataView.
		/// </summary>
		/// <param name="cmdString">表示查询sql语句</param>
		/// <param name="RowFilter">过滤条件描述</param>
		/// <param name="Sort">描述那些是字段是需要显示的.</param>
		/// <param name="RowState">枚举表示那些哥DataRow将被添加进入DataView</param>
		/// <returns>返回得到的DataView</returns>
		public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState)
		{
			//采用DataTable来构造DataView
			//我们知道DataView实际上是一个DataTable
			DataView dataView = new DataView(this.GetDataTable(cmdString), RowFilter, Sort, RowState);
			// Filtering and sorting happen in memory over the already loaded DataTable; RowFilter
			// and Sort use DataView expression syntax, not SQL.
			return dataView;
		}
		/// <summary>
		/// 通过sql语句得到相应的DataTable 使用了共享池规则节约资源机制
		/// </summary>
		/// <param name="cmdString">查询sql</param>
		/// <returns>返回查询到DataTable对象</returns>
		public override DataTable GetDataTable(string cmdString)
		{
			// Only the first result table is kept. A statement that produces no result set leaves
			// Tables empty, and indexing [0] then throws IndexOutOfRangeException.
			DataTable dt = this.GetDataSet(cmdString).Tables[0];
			return dt;
		}
		/// <summary>
		/// 通过sqlstring来得到DataSet结果集
		/// </summary>
		/// <param name="cmdString">查询sql语句</param>
		/// <returns>返回DataSet数据集</returns>
		public override DataSet GetDataSet(string cmdString)
		{
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(cmdString);
			//这里很重要，不能 使用using来 释放connection对象
			//否则data要用到connectin来获取数据，就不可能工作了。
			//系统读取完毕之后自动关闭连接.
			cmd.Connection.Open();
			SQLiteDataAdapter sqlDataAdapter = new SQLiteDataAdapter();
			sqlDataAdapter.SelectCommand = cmd;
			DataSet ds = new DataSet();
			// Fill loads every result set the statement returns into ds. The connection is closed
			// right after, so the DataSet holds detached data.
			sqlDataAdapter.Fill(ds);
			cmd.Connection.Close();
			return ds;
		}
		/// <summary>
		/// 参数with数据单引号任何情况转换为两个单引号
		/// 保证字符串是安全的，入库出错。
		/// </summary>
		/// <param name="str">替换的字符串</param>
		/// <returns>返回替换之后的安全字符串</returns>
		public override string ToSimplieSafe(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return str;
			}
			// Only single quotes are doubled, so it's becomes it''s for use inside a '...' SQL
			// literal. Unlike ToSafeString, %, [ and ] are left untouched.
			return str.Replace(@"'", @"''");
		}
		/// <summary>
		/// 执行构造好的字符串文本不过采用参数的方式构造
		/// 确保相应的操作是安全的.sql语句中不存在着安全威胁
		/// </summary>
		/// <param name="parameters">构造好的参数表。</param>
		/// <param name="sql">参数数组</param>
		/// <param name="startTransaction">是否开启事务</param>
		/// <param name="type">1为SQLServer，2为Oracle 3，OledbData，4，odbc</param>
		/// <returns>返回执行结果，一般是返回受影响的行数，如果执行的是insert或是identiy,返回null，则返回刚刚插入的那一行的identity的值</returns>
		public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, bool startTransaction, int type)
		{
			object result = null;
			if (parameters == null || parameters.Count == 0)
			{
				// A null or empty dictionary is rejected before any command or connection is
				// created.
				throw new ArgumentException("parameters sql 不合法请检查");
			}

			if (type == 1)
			{
				// With type 1 the batch ends with select last_insert_rowid(), so for an INSERT the
				// ExecuteScalar call returns the new row's rowid. Any other type value sends the
				// SQL unchanged.
				sql += ";select last_insert_rowid()";
			}
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(sql);
			//命令参数
			int paramindex = 1;
			// Dictionary keys are ignored. Values are bound as @param1, @param2 and so on, in the
			// order the dictionary enumerates them, so the SQL must refer to those generated
			// names.
			foreach (KeyValuePair<string, object> kp in parameters)
			{
				cmd.Parameters.AddWithValue("@param" + paramindex, kp.Value);
				paramindex++;
			}

			// The connection from GetDbCommand is new, so this branch opens it.
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}

			if (startTransaction == false)
			{
				// Without an explicit transaction the statement runs under SQLite's autocommit,
				// and the connection is closed after the scalar is read.
				result = cmd.ExecuteScalar();
				cmd.Connection.Close();
			}
			else
			{
				//开启事务提交。
				SQLiteTransaction tran = cmd.Connection.BeginTransaction();
				// The transaction belongs to this method's private connection, so it covers only
				// this one command.
				cmd.Transaction = tran;
				try
				{
					result = cmd.ExecuteScalar();
					//提交事务修改
					tran.Commit();
				}
				catch (Exception ex)
				{
					tran.Rollback();//撤销操作，异常.
					// A failure is rolled back and rethrown as InvalidOperationException with the
					// original exception as InnerException, so callers must look there for the
					// SQLiteException.
					throw new InvalidOperationException("The insert error", ex);
				}
				finally
				{
					// Runs after either commit or rollback, releasing the private connection.
					cmd.Connection.Close();
				}

			}
			// A null scalar, or one whose text is -1, comes back as null. For example, a rowid of
			// 7 is returned as the boxed value, while a statement without a result row gives null.
			return result != null && result.ToString() != "-1" ? result : null;
		}

		/// <summary>
		/// 为带有参数的存储过程提供强大的数据库操作功能.得到执行成功的行数
		/// </summary>
		/// <param name="procName">存储过程名字</param>
		/// <param name="parameters">参数类</param>
		/// <returns>返回对应的执行结果，默认为-1</returns>
		public override int ExecuteProc(string procName, Queue<DbParameter> parameters)
		{
			// The procedure command uses a fresh, unopened connection. The foreach casts each
			// queued item to SQLiteParameter, so a parameter from another provider throws
			// InvalidCastException. The queue is enumerated, not dequeued, so it keeps its items.
			SQLiteCommand cmd = (SQLiteCommand)this.GetProcDbCommand(procName);
			int result = -1;
			//首先查看是否有参数传递给存储过程
			if (parameters != null && parameters.Count > 0)
			{
				//批量的添加参数
				foreach (SQLiteParameter parameter in parameters)
				{
					//一个一个的添加到参数列表中
					cmd.Parameters.Add(parameter);
				}
			}
			//处理参数之后，开始操作数据库,关闭连接
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			// The return value is ExecuteNonQuery's affected-row count; the -1 set above is
			// overwritten here.
			result = cmd.ExecuteNonQuery();
			cmd.Connection.Close();
			return result;
		}
		/// <summary>
		/// 执行给定的sql语句
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <returns>执行的影响行数</returns>
		public override int ExecuteOneSql(string cmdString)
		{
			// Runs on its own fresh connection, opened here and closed after ExecuteNonQuery
			// returns the affected-row count.
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(cmdString);
			cmd.Connection.Open();
			int result = cmd.ExecuteNonQuery();
			cmd.Connection.Close();
			return result;
		}
		/// <summary>
		/// 获取sql的DbDataReader指针
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <param name="conn">数据库连接、</param>
		/// <returns>返回一个游标，但是连接未关闭，需要手动关闭</returns>
		public override DbDataReader GetDbDataReader(string cmdString, DbConnection conn)
		{
			// Works on the caller's connection and opens it only when it is not already Open.
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(cmdString, conn);
			if (cmd.Connection.State != ConnectionState.Open)
			{
				cmd.Connection.Open();
			}
			// No CommandBehavior.CloseConnection here, so closing the reader leaves conn open and
			// the caller stays responsible for closing it.
			DbDataReader myReader = cmd.ExecuteReader();
			return myReader;
		}
		/// <summary>
		/// 返回带有连接的DbCommand
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <param name="conn">连接</param>
		/// <returns>返回一个带有连接的DbCommand对象</returns>
		public override DbCommand GetDbCommand(string cmdString, DbConnection conn)
		{
			// The cast requires a SQLiteConnection; a connection from another provider throws
			// InvalidCastException.
			DbCommand cmd = new SQLiteCommand(cmdString, (SQLiteConnection)conn);
			return cmd;
		}
		/// <summary>
		/// 获取web分页查询动态生成临时表的方式
		/// </summary>
		/// <typeparam name="T">实体类型</typeparam>
		/// <param name="primaryKey">主键</param>
		/// <param name="condition">条件</param>
		/// <param name="sumCount">查询总数量</param>
		/// <param name="conn">连接</param>
		/// <returns>返回得到的数据</returns>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumCount, DbConnection conn)
		{
			// Same page arithmetic as the overload without a connection, so the offset is
			// startIndex - 1 and the limit is endIndex - startIndex + 1. Here the reader runs on
			// conn, which stays open after reader.Close.
			HttpRequest request = HttpContext.Current.Request;
			int startIndex = int.Parse(request.QueryString[PageConst.PageIndex]);
			int endIndex = int.Parse(request.QueryString[PageConst.PageSize]);
			long start = sumCount - startIndex + 1;
			long end = sumCount - endIndex + 1;
			long limit = start - end + 1;
			string sql = "select * from " + primaryKey.TableName + " where " + condition.WhereContent + " order by " + primaryKey.FieldName + " desc limit " + (sumCount - start) + ", " + limit;
			DBFactory.CurrentSql = sql;
			DbDataReader reader = GetDbDataReader(sql, conn);
			List<T> listT = new List<T>();
			while (reader.Read())
			{
				T model = MoonFastInvoker<T>.GetTFrom(reader);
				listT.Add(model);
			}
			//释放
			reader.Close();
			return listT;
		}
		/// <summary>
		/// 获取web分页查询动态生成临时表的方式
		/// </summary>
		/// <typeparam name="T">实体</typeparam>
		/// <param name="primaryKey">主键</param>
		/// <param name="condition">条件</param>
		/// <param name="conn">连接</param>
		/// <returns>返回得到的数据集合</returns>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, DbConnection conn)
		{
			HttpRequest request = HttpContext.Current.Request;
			// Same dispatch as the connection-less overload, with conn passed on to whichever
			// method is chosen.
			if (!string.IsNullOrEmpty(request.QueryString[PageConst.TotalCount]))
			{
				long sumCount = long.Parse(request.QueryString[PageConst.TotalCount]);
				return this.GetWebPagedListDesc<T>(primaryKey, condition, sumCount, conn);
			}
			else
			{
				int startIndex = int.Parse(request.QueryString[PageConst.PageIndex]);
				int endIndex = int.Parse(request.QueryString[PageConst.PageSize]);
				return this.GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition, conn);
			}
		}
		/// <summary>
		/// 创建一个DbCommand对象包含着将要被执行存储过程
		/// 他是SqlCommand、SqlConnection、OleDbCommand等的基类
		/// 采用DbCommand使我们可以采用ADO.NET的抽象pipeline
		/// 完成1对n,n对n,的过程驱动
		/// 1,IDb->2,(Sql,Oledb)Command->3(Reader,command,dataadpater,dataview,dataset)
		/// 多层代码抽象出同一层的持久化代码。然而层的任务是相同的
		/// 思路
		/// 通过采用抽象的方式避免用于和ADO.NET的代码耦合
		/// 同时通使得ADO.NET的代码抽象化，
		/// 主要是通过包装思想的使用，思维，python编成思想。
		/// </summary>
		/// <param name="procName">存储过程名字</param>
		/// <param name="conn">连接</param>
		/// <returns>返回一个构造好的DbCommand</returns>
		public override DbCommand GetProcDbCommand(string procName, DbConnection conn)
		{
			// Cast to SQLiteConnection. The command is neither opened nor enlisted in a
			// transaction here.
			SQLiteConnection dbconn = (SQLiteConnection)conn;
			SQLiteCommand cmd = new SQLiteCommand();
			cmd.CommandText = procName;
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Connection = dbconn;
			return cmd;
		}
		/// <summary>
		/// 通过分页sql语句得到相应的对象列表.如果每页数据很大
		/// 将很耗费内存系统提供类似的分页动态创建临时表的方式
		///
		/// 为了更加通用支持全数据库的分页，我们要这只primarykey
		/// 为我们自己构造分页情况下表的primary key,加入条件primary is null.
		/// 才能构造成标准的分页条件语义.
		///
		/// 不然到那时分页获取失败。语义、算法都存在问题。
		/// </summary>
		/// <typeparam name="T">返回的类型</typeparam>
		/// <param name="startIndex">起始索引，从0开始</param>
		/// <param name="endIndex">结束索引</param>
		/// <param name="primaryKey">主键</param>
		/// <param name="sqlsForTempTable">自定义sql语句或者是临时表名，如果是自定义语句那么就是构造成为临时表，否则就直接使用</param>
		/// <param name="conn">连接</param>
		/// <returns>返回得到的list数据集</returns>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable, DbConnection conn)
		{
			//首先得到总共多少条记录
			string countsql = "select count(*) from " + sqlsForTempTable + " as tempsql";
			//得到总记录数
			long counts = Convert.ToInt64(this.GetFirstData(countsql, conn));
			//限定分页规则,降序
			long start = counts - startIndex + 1;
			long end = counts - endIndex + 1;
			if (end < 0)
			{
				end = 0;
			}
			// As in the connection-less overload, the offset counts - start reduces to startIndex
			// - 1 and the limit to endIndex - startIndex + 1. Both the count and the page query
			// run on conn.
			long limit = endIndex - startIndex + 1;
			//重新构造sql语句
			string sql = "select * from " + sqlsForTempTable + " order by " + primaryKey.FieldName + " desc limit " + (counts - start) + ", " + limit;
			DBFactory.CurrentSql = sql;
			//构造成新的datareader
			DbDataReader reader = GetDbDataReader(sql, conn);
			List<T> listT = new List<T>();
			while (reader.Read())
			{
				T model = MoonFastInvoker<T>.GetTFrom(reader);
				listT.Add(model);
			}
			//释放
			reader.Close();
			// reader.Close releases only the reader; conn remains open for the caller's next
			// statement.
			return listT;
		}
		/// <summary>
		/// 获取已经连接的连接对象
		/// </summary>
		/// <returns>返回打开的连接.</returns>
		public override DbConnection GetOpenDbConnection()
		{
			// A new connection is opened and handed to the caller, who must close or dispose it;
			// none of the overloads taking a DbConnection close it.
			DbConnection conn = this.GetDbConnection();
			conn.Open();
			return conn;
		}
		/// <summary>
		/// 通过分页sql语句得到相应的对象列表.如果每页数据很大
		/// 将很耗费内存系统提供类似的分页动态创建临时表的方式
		///
		/// 为了更加通用支持全数据库的分页，我们要这只primarykey
		/// 为我们自己构造分页情况下表的primary key,加入条件primary is null.
		/// 才能构造成标准的分页条件语义.
		///
		/// 不然到那时分页获取失败。语义、算法都存在问题。
		/// </summary>
		/// <typeparam name="T">返回的实体类型</typeparam>
		/// <param name="startIndex">起始索引，从0开始</param>
		/// <param name="endIndex">结束索引</param>
		/// <param name="primaryKey">主键</param>
		/// <param name="condition">如果sqlsForTempTable和primaryKey是叶子节点时那么就只采用sqlsForTempTable参数。默认为Field.Empty</param>
		/// <param name="conn">连接</param>
		/// <returns>返回得到的列表</returns>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition, DbConnection conn)
		{
			//首先得到总共多少条记录
			object totalResult = this.GetFirstData("select count(*) from " + primaryKey.TableName + " where " + condition.WhereContent, conn);
			//得到总记录数
			long counts = Convert.ToInt64(totalResult);
			//限定分页规则
			long start = counts - endIndex + 1;
			long end = counts - startIndex + 1;
			if (start < 0)
			{
				start = 0;
			}
			// Same arithmetic as the connection-less Field overload: the offset counts - end
			// equals startIndex - 1 and the limit is endIndex - startIndex + 1. For example,
			// startIndex 1 and endIndex 5 read the five highest keys matching condition.
			long limit = endIndex - startIndex + 1;
			//重新构造sql语句
			string sql = "select * from " + primaryKey.TableName + " where " + condition.WhereContent + " order by " + primaryKey.FieldName + " desc limit " + (counts - end) + ", " + limit;
			DBFactory.CurrentSql = sql;
			//构造成新的datareader
			DbDataReader reader = GetDbDataReader(sql, conn);
			List<T> listT = new List<T>();
			while (reader.Read())
			{
				T model = MoonFastInvoker<T>.GetTFrom(reader);
				listT.Add(model);
			}
			//释放
			reader.Close();
			return listT;
		}
		/// <summary>
		/// 执行一条计算查询结果语句，返回查询结果（object）。
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <param name="conn">链接</param>
		/// <returns>返回第一行第一列查询的结果</returns>
		public override object GetFirstData(string cmdString, DbConnection conn)
		{
			DBFactory.CurrentSql = cmdString;
			DbCommand cmd = GetDbCommand(cmdString, conn);
			// Opens conn only when it is not already Open and never closes it, so repeated calls
			// can reuse one open connection.
			if (cmd.Connection.State != ConnectionState.Open)
			{
				cmd.Connection.Open();
			}
			object obj = cmd.ExecuteScalar();
			return obj;
		}
		/// <summary>
		/// 从DbConnection中创建一个DataView.
		/// </summary>
		/// <param name="cmdString">表示查询sql语句</param>
		/// <param name="RowFilter">过滤条件描述</param>
		/// <param name="Sort">描述那些是字段是需要显示的.</param>
		/// <param name="RowState">枚举表示那些哥DataRow将被添加进入DataView</param>
		/// <param name="conn">描述是DbConnection对象</param>
		/// <returns>返回一个dataview对象</returns>
		public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState, DbConnection conn)
		{
			//采用DataTable来构造DataView
			//我们知道DataView实际上是一个DataTable
			DataView dataView = new DataView(this.GetDataTable(cmdString, conn), RowFilter, Sort, RowState);
			// RowFilter, Sort and RowState are applied in memory to the table loaded over conn.
			return dataView;
		}
		/// <summary>
		/// 通过sql语句得到相应的DataTable
		/// </summary>
		/// <param name="cmdString">查询sql</param>
		/// <param name="conn">描述连接对象参数</param>
		/// <returns>返回一个datatable</returns>
		public override DataTable GetDataTable(string cmdString, DbConnection conn)
		{
			// Same first-table rule as GetDataTable(string): no result set means Tables[0] throws.
			DataTable dt = this.GetDataSet(cmdString, conn).Tables[0];
			return dt;
		}
		/// <summary>
		/// 通过sqlstring来得到DataSet结果集
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <param name="tran">事务</param>
		/// <returns>返回得到的数据对象集合</returns>
		public override DataSet GetDataSet(string cmdString, DbTransaction tran)
		{
			// The command runs on the transaction's own connection, which is the connection the
			// transaction was begun on.
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(cmdString, tran.Connection);
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			// The as-cast yields null for a transaction that is not a SQLiteTransaction.
			cmd.Transaction = tran as SQLiteTransaction;
			SQLiteDataAdapter sqlDataAdapter = new SQLiteDataAdapter();
			sqlDataAdapter.SelectCommand = cmd;
			DataSet ds = new DataSet();
			// The connection was already open before Fill, so it stays open afterwards for further
			// work inside the same transaction.
			sqlDataAdapter.Fill(ds);
			return ds;
		}
		/// <summary>
		/// 通过sqlstring来得到DataSet结果集
		/// </summary>
		/// <param name="cmdString">sql语句</param>
		/// <param name="conn">连接语句</param>
		/// <returns>返回查询出来的集合</returns>
		public override DataSet GetDataSet(string cmdString, DbConnection conn)
		{
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(cmdString, conn);
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			SQLiteDataAdapter sqlDataAdapter = new SQLiteDataAdapter();
			sqlDataAdapter.SelectCommand = cmd;
			DataSet ds = new DataSet();
			// conn is left open after Fill, because it was opened explicitly above or by the
			// caller.
			sqlDataAdapter.Fill(ds);
			return ds;
		}
		/// <summary>
		/// 执行构造好的字符串文本不过采用参数的方式构造
		///1,确保相应的操作是安全的.sql语句中不存在着安全威胁
		///2,采用事务的方式后，
		///3,看的实质上不过在循环中包含一个一个操作.
		///4，主要是分割代码的过程，从加深到抽象的过程
		/// </summary>
		/// <param name="parameters">构造好的参数表。</param>
		/// <param name="sql">参数数组</param>
		/// <param name="tran">事务</param>
		/// <param name="type">1为SQLServer，2为Oracle 3，OledbData，4，odbc</param>
		/// <returns>返回执行结果，一般是返回受影响的行数</returns>
		public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbTransaction tran, int type)
		{
			// Same validation, rowid suffix and @paramN binding as the transaction-flag overload.
			// The result is returned as is, without the -1 filtering, and no commit, rollback or
			// close happens here.
			object result = null;
			if (parameters == null || parameters.Count == 0)
			{
				throw new ArgumentException("parameters sql 不合法请检查");
			}

			if (type == 1)
			{
				sql += ";select last_insert_rowid()";
			}
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(sql, tran);
			//命令参数
			int paramindex = 1;
			foreach (KeyValuePair<string, object> kp in parameters)
			{
				cmd.Parameters.AddWithValue("@param" + paramindex, kp.Value);
				paramindex++;
			}
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			result = cmd.ExecuteScalar();
			// Commit or rollback belongs to whoever owns the transaction passed in.
			return result;
		}
		/// <summary>
		/// 执行构造好的字符串文本不过采用参数的方式构造
		/// 确保相应的操作是安全的.sql语句中不存在着安全威胁
		/// </summary>
		/// <param name="parameters">构造好的参数表。</param>
		/// <param name="sql">参数数组</param>
		/// <param name="conn">连接</param>
		/// <param name="type">1为SQLServer，2为Oracle 3，OledbData，4，odbc</param>
		/// <returns>返回执行的结果</returns>
		public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbConnection conn, int type)
		{
			// Same binding rules as the other ExecuteSqlByParameters overloads. The scalar is
			// returned unfiltered and conn is left open.
			object result = null;
			if (parameters == null || parameters.Count == 0)
			{
				throw new ArgumentException("parameters sql 不合法请检查");
			}

			if (type == 1)
			{
				sql += ";select last_insert_rowid()";
			}
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(sql, conn);
			//命令参数
			int paramindex = 1;
			foreach (KeyValuePair<string, object> kp in parameters)
			{
				cmd.Parameters.AddWithValue("@param" + paramindex, kp.Value);
				paramindex++;
			}
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			result = cmd.ExecuteScalar();
			return result;
		}
		/// <summary>
		/// 为带有事务参数的存储过程提供强大的数据库操作功能.得到执行成功的行数
		/// </summary>
		/// <param name="procName">存储过程名字</param>
		/// <param name="parameters">参数类</param>
		/// <param name="dbtransation">事务类</param>
		/// <returns>返回对应的执行结果，默认为-1</returns>
		public override int ExecuteProc(string procName, Queue<DbParameter> parameters, DbTransaction dbtransation)
		{
			// The command is built on the transaction's connection and enlisted in that
			// transaction below. Nothing is committed or closed here, and parameters must be
			// SQLiteParameter instances because of the foreach cast.
			SQLiteCommand cmd = (SQLiteCommand)this.GetProcDbCommand(procName, dbtransation.Connection);
			int result = -1;
			//首先查看是否有参数传递给存储过程
			if (parameters != null && parameters.Count > 0)
			{
				//批量的添加参数
				foreach (SQLiteParameter parameter in parameters)
				{
					//一个一个的添加到参数列表中
					cmd.Parameters.Add(parameter);
				}
			}
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			// The as-cast yields null when the transaction is not a SQLiteTransaction.
			cmd.Transaction = dbtransation as SQLiteTransaction;
			result = cmd.ExecuteNonQuery();
			return result;
		}
		/// <summary>
		/// 为带有连接参数的存储过程提供强大的数据库操作功能.得到执行成功的行数
		/// </summary>
		/// <param name="procName">存储过程名字</param>
		/// <param name="parameters">参数类</param>
		/// <param name="conn">连接</param>
		/// <returns>返回对应的执行结果，默认为-1</returns>
		public override int ExecuteProc(string procName, Queue<DbParameter> parameters, DbConnection conn)
		{
			// Runs on the caller's connection, which is opened only if it is Closed and then left
			// open. The same SQLiteParameter cast applies to the queued parameters.
			SQLiteCommand cmd = (SQLiteCommand)this.GetProcDbCommand(procName, conn);
			int result = -1;
			//首先查看是否有参数传递给存储过程
			if (parameters != null && parameters.Count > 0)
			{
				//批量的添加参数
				foreach (SQLiteParameter parameter in parameters)
				{
					//一个一个的添加到参数列表中
					cmd.Parameters.Add(parameter);
				}
			}
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			result = cmd.ExecuteNonQuery();
			return result;
		}
		/// <summary>
		/// 执行一条sql语句
		/// </summary>
		/// <param name="cmdString">sql</param>
		/// <param name="conn">连接</param>
		/// <returns>主要是执行受影响的行数</returns>
		public override int ExecuteOneSql(string cmdString, DbConnection conn)
		{
			// Opens conn only when it is Closed and leaves it open. The return value is
			// ExecuteNonQuery's affected-row count.
			SQLiteCommand cmd = (SQLiteCommand)this.GetDbCommand(cmdString, conn);
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			int result = cmd.ExecuteNonQuery();
			return result;
		}
		/// <summary>
		/// 关联查询,left join to struct-T-object
		/// 关联类型分为三类型
		///第一类：左外关联
		///说明：主要是通过主表来匹配次表的上的数据
		///没有匹配上的都复制为主表的数据，匹配上的就采用
		///次表的数据。总结：左外关联有四类。返回的内容是实体在前
		///进行强制转换类型返回的类型。
		/// </summary>
		/// <typeparam name="LeftT">left表的数据类型</typeparam>
		/// <typeparam name="RightT">right表的数据类型</typeparam>
		/// <param name="onCondition">通过on来限定表的字段</param>
		/// <param name="whereCondition">限定条件，没有时使用Field.Empty</param>
		/// <param name="selectedfields">查询的字段名字，可以是通过遍历自己主观设置的</param>
		/// <returns>返回多个Joindata类型数据.</returns>
		/// <remarks>
		///Field leftonCondition = new Field("BArea", "BucketID", Filedata.Eq, "BArea", "BucketID");
		///Field leftwhereCondition=new Field("BArea", "BucketID", Filedata.Gt, 13);
		///Field[] fe = new Field[] { new Field("BArea", "BucketID",Filedata.None,null), new Field("BArea", "BucketValue",Filedata.None,null) 
		///,new Field("ZArea", "BucketID",Filedata.None,null),new Field("ZArea", "BucketValue",Filedata.None,null)};
		///List&lt;JoinData&lt;BArea,ZArea&gt;&gt; joinData = db.GetLeftJoinEntities&lt;BArea, ZArea&gt;(leftonCondition, leftwhereCondition, fe);
		/// </remarks>
		public override List<JoinData<LeftT, RightT>> GetLeftJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
		{
			// The select list, the FROM and LEFT JOIN tables, and the ON and WHERE texts are
			// concatenated into one statement. Table names come from the CLR names of LeftT and
			// RightT, so entity classes must be named like their tables.
			StringBuilder sql = new StringBuilder("select ");
			//开始构造相应的sql语句
			//构造相应的select from 部分
			//如果没有指定属性选择那么就默认选择全部的属性

			if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
			{
				// Reached only when exactly one Field is passed and its WhereContent is "*".
				sql.Append(" * ");
			}
			else
			{
				//构造相应的字段
				for (int i = 0; i < selectedfields.Length; i++)
				{
					Field f = selectedfields[i];
					string field = f.TableName + "." + f.FieldName;
					// Commas go between items only. For example, fields BArea.BucketID and
					// ZArea.BucketValue produce BArea.BucketID, ZArea.BucketValue.
					if (i == selectedfields.Length - 1)
					{
						sql.Append(field);
					} //是最后一个字段的时候不用添加“,”
					else
					{
						sql.Append(field + ", ");
					}
				}
			}

			string leftTableName = typeof(LeftT).Name;
			sql.Append(" from " + leftTableName + " ");
			//开始构造相应的right的表参数
			string rightTableName = typeof(RightT).Name;
			sql.Append(" left join " + rightTableName + " ");
			//查找相应的关键字.
			sql.Append(" on " + onCondition.WhereContent + " ");
			//添加where条件语句
			sql.Append(" where " + whereCondition.WhereContent);
			//执行相应的语句
			string cmdString = sql.ToString();
			DBFactory.CurrentSql = cmdString;
			// Runs on a fresh connection owned by the reader, which reader.Close releases after
			// all rows are mapped.
			DbDataReader reader = GetDbDataReader(cmdString);
			List<JoinData<LeftT, RightT>> result = new List<JoinData<LeftT, RightT>>();
			//构造关联查询
			while (reader.Read())
			{
				JoinData<LeftT, RightT> joindata = new JoinData<LeftT, RightT>();
				// Both sides are constructed for every row, so a left row with no match gets a
				// default-constructed RightT instead of null.
				joindata.Left = new LeftT();
				joindata.Right = new RightT();
				int fieldcount = reader.FieldCount;
				for (int i = 0; i < fieldcount; i++)
				{
					// NULL columns are skipped, leaving the property at the value the
					// parameterless constructor gave it.
					if (!reader.IsDBNull(i))
					{
						// Columns are matched by the name the reader reports, case-insensitively,
						// against the public instance properties of both types. A name present on
						// both types, such as BucketID in the remarks example, is written into
						// Left and Right alike, and a later column of the same name overwrites an
						// earlier one. Columns with no matching property are ignored.
						string propertyName = reader.GetName(i);
						object value = reader[i];
						if (value != null)
						{
							Type ltype = typeof(LeftT);
							PropertyInfo pi = ltype.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
							if (pi != null)
							{
								MoonFastInvoker<LeftT>.SetTValue(joindata.Left, pi, value);
							}
							Type rtype = typeof(RightT);
							PropertyInfo pr = rtype.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
							if (pr != null)
							{
								MoonFastInvoker<RightT>.SetTValue(joindata.Right, pr, value);
							}
						}

					}

				}
				result.Add(joindata);
			}
			//释放资源
			reader.Close();
			return result;
		}
		/// <summary>
		///右外关和左外联类似
		///右外关联有四类。返回的内容是实体在前
		///不过这里是匹配右表的数据，左表中不符合的都被抛弃捏
		///第二类：右外关联
		///说明：主要是通匹配右表的所有记录，凡是匹配上记录的左表的数据
		///也采用，否则就被丢弃捏。
		/// </summary>
		/// <typeparam name="LeftT">left表的数据类型</typeparam>
		/// <typeparam name="RightT">right表的数据类型</typeparam>
		/// <param name="onCondition">通过on来限定表的字段</param>
		/// <param name="whereCondition">限定条件，没有时使用Field.Empty</param>
		/// <param name="selectedfields">查询的字段名字，可以是通过遍历自己主观设置的</param>
		/// <returns>返回右外关和左外联类似</returns>
		public override List<JoinData<LeftT, RightT>> GetRightJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
		{
			// Identical to GetLeftJoinEntities except for the join keyword, so the same
			// select-list, table-name and column-to-property rules apply.
			StringBuilder sql = new StringBuilder("select ");
			//开始构造相应的sql语句
			//构造相应的select from 部分
			//如果没有指定属性选择那么就默认选择全部的属性
			if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
			{
				sql.Append(" * ");
			}
			else
			{
				//构造相应的字段
				for (int i = 0; i < selectedfields.Length; i++)
				{
					Field f = selectedfields[i];
					string field = f.TableName + "." + f.FieldName;
					if (i == selectedfields.Length - 1)
					{
						sql.Append(field);
					} //是最后一个字段的时候不用添加“,”
					else
					{
						sql.Append(field + ", ");
					}
				}
			}

			//接着构造左表的
			string leftTableName = typeof(LeftT).Name;
			sql.Append(" from " + leftTableName + " ");
			//接着构造右表的
			//开始构造相应的right的表参数
			string rightTableName = typeof(RightT).Name;
			// With right join, a row lacking a left match still yields a default-constructed LeftT
			// in Left, with only the matching right columns filled.
			sql.Append(" right join " + rightTableName + " ");
			//查找相应的关键字.
			sql.Append(" on " + onCondition.WhereContent + " ");
			//添加where条件语句
			sql.Append(" where " + whereCondition.WhereContent);
			//执行相应的语句
			string cmdString = sql.ToString();
			DBFactory.CurrentSql = cmdString;
			DbDataReader reader = GetDbDataReader(cmdString);
			List<JoinData<LeftT, RightT>> result = new List<JoinData<LeftT, RightT>>();
			//构造关联查询
			while (reader.Read())
			{
				JoinData<LeftT, RightT> joindata = new JoinData<LeftT, RightT>();
				joindata.Left = new LeftT();
				joindata.Right = new RightT();
				int fieldcount = reader.FieldCount;
				for (int i = 0; i < fieldcount; i++)
				{
					if (!reader.IsDBNull(i))
					{
						string propertyName = reader.GetName(i);
						object value = reader[i];
						if (value != null)
						{
							Type ltype = typeof(LeftT);
							PropertyInfo pi = ltype.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
							if (pi != null)
							{
								MoonFastInvoker<LeftT>.SetTValue(joindata.Left, pi, value);
							}
							Type rtype = typeof(RightT);
							PropertyInfo pr = rtype.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
							if (pr != null)
							{
								MoonFastInvoker<RightT>.SetTValue(joindata.Right, pr, value);
							}
						}

					}

				}
				result.Add(joindata);
			}
			//释放资源
			reader.Close();
			return result;
		}
		/// <summary>
		/// 通过一组参数集合来执行存储过程得到对应的结果
		/// </summary>
		/// <typeparam name="T">返回的list的内容集合</typeparam>
		/// <param name="parameters">提供的参数.这样的可以避免注入式编程</param>
		/// <param name="procName">需要调用的存储过程名字</param>
		/// <returns>返回通过参数运行之后的结果集</returns>
		public override List<T> ExecuteProToList<T>(List<DbParameter> parameters, String procName)
		{
			// The procedure command uses a fresh, unopened connection.
			SQLiteCommand cmd = (SQLiteCommand)this.GetProcDbCommand(procName);
			//设置参数
			if (parameters != null && parameters.Count > 0)
			{
				// Only each parameter's name and value are copied through AddWithValue; the
				// direction, type and size of the source DbParameter are not carried over.
				foreach (DbParameter parameter in parameters)
				{
					//参数化技术可以从一定程度上避免注入式编程
					cmd.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
				}
			}
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			// CloseConnection ties the connection to the reader, so the reader.Close below also
			// releases it.
			DbDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
			List<T> list = new List<T>();
			while (reader.Read())
			{
				// One T is built from each row returned by the call.
				T model = MoonFastInvoker<T>.GetTFrom(reader);

				list.Add(model);
			}
			//关闭reader
			reader.Close();
			return list;

		}
		/// <summary>
		/// 调用存储过程不返回任何值
		/// </summary>
		/// <param name="parameters">传递的参数</param>
		/// <param name="procName">存储过程的名字</param>
		/// <returns>返回执行执行的受影响的行数</returns>
		public override int ExecuteProWithNonQuery(List<DbParameter> parameters, String procName)
		{
			// Fresh connection, opened below and closed after ExecuteNonQuery.
			SQLiteCommand cmd = (SQLiteCommand)this.GetProcDbCommand(procName);
			int result = -1;
			//设置参数
			if (parameters != null && parameters.Count > 0)
			{
				foreach (DbParameter parameter in parameters)
				{

					// As in ExecuteProToList, only the parameter name and value are copied.
					cmd.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
				}
			}
			//then we begin executing it.
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			// Returns the affected-row count reported by ExecuteNonQuery.
			result = cmd.ExecuteNonQuery();
			//close the connection
			cmd.Connection.Close();
			return result;
		}
		/// <summary>
		/// 通过调用存储过程得到相应的对应的集合
		/// </summary>
		/// <param name="parameters">参数队列</param>
		/// <param name="procName">存储过程名字</param>
		/// <returns>返回一个DataSet集合，返回运行之后的结果</returns>
		public override DataSet ExecuteProToDataSet(List<DbParameter> parameters, String procName)
		{
			// Fresh connection with the same name-and-value parameter copying as the other
			// List-based procedure methods.
			SQLiteCommand cmd = (SQLiteCommand)this.GetProcDbCommand(procName);
			//设置相应的参数
			if (parameters != null && parameters.Count > 0)
			{
				foreach (DbParameter parameter in parameters)
				{
					cmd.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
				}
			}
			if (cmd.Connection.State == ConnectionState.Closed)
			{
				cmd.Connection.Open();
			}
			//vital difference: don't use data-reader to return result
			//采用如下的语法结构
			SQLiteDataAdapter sqlDataAdapter = new SQLiteDataAdapter(cmd);
			DataSet ds = new DataSet();
			// Every result set returned by the call becomes a table in ds, in order.
			sqlDataAdapter.Fill(ds);
			return ds;
		}
	}
}
