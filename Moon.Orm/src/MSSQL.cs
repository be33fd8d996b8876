/*
 * Connects the ORM to SQL Server: it builds SqlConnection and SqlCommand objects, runs SQL text or
 * stored procedures, and turns result rows into lists, DataSets or joined entity pairs. Overloads
 * without a connection argument make a new SqlConnection from ConnectionString for each command,
 * then close it themselves or leave that to the returned reader. Overloads that take a
 * DbConnection or DbTransaction open the caller's connection only if it is closed and leave it
 * open afterwards. Paging and join methods build their SQL by string concatenation and store it in
 * DBFactory.CurrentSql before running it. The Web paging variants read their bounds from the
 * current HTTP request's query string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Web;
namespace Moon.Orm
{
	/// <summary>
	/// SQLServer数据库帮助类
	/// </summary>
	public class MSSQL : DB
	{
		/// <summary>
		/// Stores the connection string that every connection-less overload uses for its own new
		/// SqlConnection, and tags the instance as the MSSQL database type.
		/// </summary>
		public MSSQL(string connectionString)
		{
			this.ConnectionString = connectionString;
			base.DBType = DatabasesType.MSSQL;
		}
		/// <summary>
		/// Null or empty input is returned unchanged. Otherwise "--" and ";" are removed, single
		/// quotes are doubled and "&lt;" becomes "&amp;lt;", in that order. For example,
		/// "a'b;--&lt;" becomes "a'b;&lt;", then "a'b&lt;", then "a''b&lt;", and finally
		/// "a''b&amp;lt;".
		/// </summary>
		public override string ToSafeString(string str)
		{
			return string.IsNullOrEmpty(str) ? str : str.Replace("--", string.Empty).Replace(";", string.Empty).Replace("'", "''").Replace("<", "&lt;");
		}
		/// <summary>
		/// Null or empty input is returned unchanged; otherwise only occurrences of "--" are
		/// removed, and quotes and semicolons are kept.
		/// </summary>
		public override string ToSimplieSafe(string str)
		{
			return string.IsNullOrEmpty(str) ? str : str.Replace("--", string.Empty);
		}        
		#region 实现抽象方法
		/// <summary>
		/// The command gets a new, unopened connection built from ConnectionString, so the method
		/// that executes it must open and close that connection.
		/// </summary>
		public override DbCommand GetProcDbCommand(string procName)
		{
			SqlConnection sqlConnection = (SqlConnection)this.GetDbConnection();
			SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.CommandText = procName;
			sqlCommand.CommandType = CommandType.StoredProcedure;
			sqlCommand.Connection = sqlConnection;
			return sqlCommand;
		}
		/// <summary>
		/// Returns rows ordered by primary key descending, where startIndex and endIndex are
		/// 1-based positions counted from the largest key. The first query counts the matching
		/// rows. The inner query then takes the lowest (count - startIndex + 1) keys, and the outer
		/// query takes the top (endIndex - startIndex + 1) of those in descending order.
		/// </summary>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition)
		{
			// The count uses the WhereChecker.ToSafeString form of the condition, while the page
			// query below uses condition.WhereContent as given.
			string testCommand = "SELECT COUNT(*)  FROM " + primaryKey.TableName + " WHERE " + WhereChecker.ToSafeString(condition.WhereContent);
			long count = Convert.ToInt64(this.GetFirstData(testCommand));
			// Worked example: with count = 100, startIndex = 11 and endIndex = 20, start is 90.
			// The inner query keeps key ranks 1..90 in ascending order, and the outer query
			// returns ranks 90..81.
			long start = count - startIndex + 1;
			// The derived-table alias is the table name with "_" appended. The key column is
			// referenced without a table prefix, so it must resolve inside that alias.
			string cmdString = "Select Top " + (endIndex - startIndex + 1) + " * From (Select Top " + start + " * From " + primaryKey.TableName + " Where " + condition.WhereContent + " Order By " + primaryKey.FieldName + ") " + primaryKey.TableName + "_ Order By " + primaryKey.FieldName + " Desc";
			// Records the page SQL so that DBFactory.CurrentSql holds the most recent statement;
			// GetFirstData overwrote it with the count query a moment earlier.
			DBFactory.CurrentSql = cmdString;
			// The reader comes from the connection-less GetDbDataReader, which opens with
			// CommandBehavior.CloseConnection, so closing the reader also closes its private
			// connection.
			DbDataReader dbDataReader = this.GetDbDataReader(cmdString);
			List<T> list = new List<T>();
			try
			{
				while (dbDataReader.Read())
				{
					T item = MoonFastInvoker<T>.GetTFrom(dbDataReader);
					list.Add(item);
				}
			}
			finally
			{
				// Closing in finally releases the reader and its connection even if mapping a row
				// throws.
				dbDataReader.Close();
			}
			return list;
		}
		/// <summary>
		/// Works like the Field-condition overload, but the row source is an arbitrary SELECT
		/// wrapped as derived table "temp_". The count query wraps the same SQL as "temp".
		/// </summary>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable)
		{
			// The count query runs through GetFirstData on its own connection, separate from the
			// one the page query opens afterwards.
			string testCommand = "Select Count(*)from (" + sqlsForTempTable + ") temp";
			long count = Convert.ToInt64(this.GetFirstData(testCommand));
			long start = count - startIndex + 1;
			// The outer derived table is aliased "temp", so the final ordering and the selected
			// columns use "temp." while the inner sort refers to the bare key name.
			string cmdString = "Select Top " + (endIndex - startIndex + 1) + " temp.* From (Select Top " + start + " * From (" + sqlsForTempTable + ") as temp_ Order By " + primaryKey.FieldName + ") as temp  Order By temp." + primaryKey.FieldName + " Desc";
			DBFactory.CurrentSql = cmdString;
			DbDataReader dbDataReader = this.GetDbDataReader(cmdString);
			List<T> list = new List<T>();
			while (dbDataReader.Read())
			{
				T item = MoonFastInvoker<T>.GetTFrom(dbDataReader);
			    list.Add(item);
			}
			// The reader's connection is released only when this Close runs, because the reader
			// was opened with CommandBehavior.CloseConnection.
			dbDataReader.Close();
			return list;
		}
		/// <summary>
		/// Reads the page bounds from the "pagestart" and "pageend" query-string values, and takes
		/// the total row count from the caller instead of running a COUNT query. This needs
		/// HttpContext.Current, and int.Parse throws if either value is absent or not an integer.
		/// </summary>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumcount)
		{
			HttpRequest request = HttpContext.Current.Request;
			int startIndex = int.Parse(request.QueryString["pagestart"]);
			int endIndex = int.Parse(request.QueryString["pageend"]);
			// With sumcount = 50, pagestart = 1 and pageend = 10, start is 50. The inner query
			// keeps all 50 rows, and the outer query returns the 10 highest keys.
			long start = sumcount - startIndex + 1;
			string cmdString = "Select Top " + (endIndex - startIndex + 1) + " * From (Select Top " + start + " * From " + primaryKey.TableName + " Where " + condition.WhereContent + " Order By " + primaryKey.FieldName + ") " + primaryKey.TableName + "_ Order By " + primaryKey.FieldName + " Desc";
			DBFactory.CurrentSql = cmdString;
			DbDataReader dbDataReader = this.GetDbDataReader(cmdString);
			List<T> list = new List<T>();
			while (dbDataReader.Read())
			{
				T item = MoonFastInvoker<T>.GetTFrom(dbDataReader);
				list.Add(item);
			}
			dbDataReader.Close();
			return list;
		}
		/// <summary>
		/// Dispatches on the "sumcount" query-string value. When it is present, the known total is
		/// reused; when it is absent, GetPagedListDesc counts the rows itself using the "pagestart"
		/// and "pageend" values.
		/// </summary>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition)
		{
			HttpRequest request = HttpContext.Current.Request;
			List<T> result;
			if (!string.IsNullOrEmpty(request.QueryString["sumcount"]))
			{
				// long.Parse throws if "sumcount" is present but not numeric; the empty-string
				// case was already routed to the else branch.
				long sumcount = long.Parse(request.QueryString["sumcount"]);
				result = this.GetWebPagedListDesc<T>(primaryKey, condition, sumcount);
			}
			else
			{
				int startIndex = int.Parse(request.QueryString["pagestart"]);
				int endIndex = int.Parse(request.QueryString["pageend"]);
				result = this.GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition);
			}
			return result;
		}
		/// <summary>
		/// Runs a scalar query on a new connection and closes it in finally. The result is the
		/// first column of the first row, null when there are no rows, or DBNull when that value is
		/// SQL NULL.
		/// </summary>
		public override object GetFirstData(string cmdString)
		{
			DBFactory.CurrentSql = cmdString;
			DbCommand dbCommand = this.GetDbCommand(cmdString);
			dbCommand.Connection.Open();
			try
			{
				return dbCommand.ExecuteScalar();
			}
			finally
			{
				dbCommand.Connection.Close();
			}
		}
		public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, bool startTransaction, int type)
		{
			object obj = null;
			if (parameters == null || parameters.Count == 0)
			{
				throw new ArgumentException("不接受空parameters");
			}
			// With type 1, scope_identity() is appended as a second statement, so ExecuteScalar
			// returns the identity value generated in the same scope by an INSERT in sql. Any
			// other type value leaves sql unchanged.
			if (type == 1)
			{
				sql += ";select scope_identity()";
			}
			SqlCommand sqlCommand = (SqlCommand)this.GetDbCommand(sql);
			// Parameter numbering is 1-based. For example, two entries become @P1 and @P2,
			// whatever their keys are.
			int index = 1;
			foreach (KeyValuePair<string, object> current in parameters)
			{
				sqlCommand.Parameters.AddWithValue("@P" + index, current.Value);
				index++;
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			// Without a transaction, the scalar runs directly and the connection is then closed.
			if (!startTransaction)
			{
				obj = sqlCommand.ExecuteScalar();
				sqlCommand.Connection.Close();
			}
			else
			{
				// The transaction is attached to the command before execution, as SqlClient
				// requires for commands on a connection with a pending local transaction.
				SqlTransaction sqlTransaction = sqlCommand.Connection.BeginTransaction();
				sqlCommand.Transaction = sqlTransaction;
				try
				{
					obj = sqlCommand.ExecuteScalar();
					sqlTransaction.Commit();
				}
				catch (Exception ex)
				{
					// On failure, the work is rolled back and the original exception is wrapped as
					// the InnerException of an InvalidOperationException. The finally block still
					// closes the connection.
					sqlTransaction.Rollback();
					throw new InvalidOperationException("最新插入执行后的插入事务提交出错", ex);
				}
				finally
				{
					sqlCommand.Connection.Close();
				}
			}
			return obj;
		}
		/// <summary>
		/// Opens a new connection for the reader and hands ownership of it to the reader through
		/// CommandBehavior.CloseConnection, so the caller must close the reader to free the
		/// connection.
		/// </summary>
		public override DbDataReader GetDbDataReader(string cmdString)
		{
			DbCommand dbCommand = this.GetDbCommand(cmdString);
			dbCommand.Connection.Open();
			return dbCommand.ExecuteReader(CommandBehavior.CloseConnection);
		}
		/// <summary>
		/// Uses the caller's connection, opening it only if it is closed. The reader is opened
		/// without CloseConnection, so closing the reader leaves the connection open for the
		/// caller.
		/// </summary>
		public override DbDataReader GetDbDataReader(string cmdString, DbConnection conn)
		{
			DbCommand dbCommand = this.GetDbCommand(cmdString, conn);
			if (dbCommand.Connection.State == ConnectionState.Closed)
			{
				dbCommand.Connection.Open();
			}
			return dbCommand.ExecuteReader();
		}
		/// <summary>
		/// Returns a new, unopened connection for each call; the callers here rely on that to give
		/// each command its own connection.
		/// </summary>
		public override DbConnection GetDbConnection()
		{
			return new SqlConnection(this.ConnectionString);
		}
		/// <summary>
		/// The caller receives an already open connection and owns closing it.
		/// </summary>
		public override DbConnection GetOpenDbConnection()
		{
			DbConnection dbConnection = new SqlConnection(this.ConnectionString);
			dbConnection.Open();
			return dbConnection;
		}
		/// <summary>
		/// Each command carries its own new connection; methods that use this overload must open it
		/// and close it themselves.
		/// </summary>
		public override DbCommand GetDbCommand(string cmdString)
		{
			return new SqlCommand(cmdString, (SqlConnection)this.GetDbConnection());
		}
		/// <summary>
		/// Filtering and sorting happen in memory over the DataTable, after the whole result has
		/// been loaded.
		/// </summary>
		public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState)
		{
			return new DataView(this.GetDataTable(cmdString), RowFilter, Sort, RowState);
		}
		/// <summary>
		/// Returns the first result set only; Tables[0] throws if the command produced no result
		/// set.
		/// </summary>
		public override DataTable GetDataTable(string cmdString)
		{
			return this.GetDataSet(cmdString).Tables[0];
		}
		/// <summary>
		/// The connection is opened before Fill, so Fill leaves it open, and the finally block
		/// closes it after loading even if Fill throws.
		/// </summary>
		public override DataSet GetDataSet(string cmdString)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetDbCommand(cmdString);
			sqlCommand.Connection.Open();
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
			sqlDataAdapter.SelectCommand = sqlCommand;
			DataSet dataSet = new DataSet();
			try
			{
				sqlDataAdapter.Fill(dataSet);
			}
			finally
			{
				sqlCommand.Connection.Close();
			}
			return dataSet;
		}
		/// <summary>
		/// Runs a stored procedure on a new connection and returns ExecuteNonQuery's affected-row
		/// count.
		/// </summary>
		public override int ExecuteProc(string procName, Queue<DbParameter> parameters)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetProcDbCommand(procName);
			int result = -1;
			if (parameters != null && parameters.Count > 0)
			{
				// Only the name and value of each given parameter are copied through AddWithValue,
				// so the direction, type and size of the passed DbParameter objects are not
				// carried over.
				foreach (DbParameter current in parameters)
				{
					sqlCommand.Parameters.AddWithValue(current.ParameterName, current.Value);
				}
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			result = sqlCommand.ExecuteNonQuery();
			sqlCommand.Connection.Close();
			return result;
		}
		/// <summary>
		/// Runs one non-query statement on its own connection and returns the affected-row count
		/// reported by ExecuteNonQuery.
		/// </summary>
		public override int ExecuteOneSql(string cmdString)
		{
			DbCommand dbCommand = this.GetDbCommand(cmdString);
			dbCommand.Connection.Open();
			int result = dbCommand.ExecuteNonQuery();
			dbCommand.Connection.Close();
			return result;
		}
		/// <summary>
		/// The cast requires conn to be a SqlConnection; any other DbConnection type throws
		/// InvalidCastException.
		/// </summary>
		public override DbCommand GetDbCommand(string cmdString, DbConnection conn)
		{
			return new SqlCommand(cmdString, (SqlConnection)conn);
		}
		/// <summary>
		/// Same query as the sumcount overload above, but run on the caller's connection. The
		/// connection stays open after the reader is closed.
		/// </summary>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, long sumcount, DbConnection conn)
		{
			HttpRequest request = HttpContext.Current.Request;
			int startIndex = int.Parse(request.QueryString["pagestart"]);
			int endIndex = int.Parse(request.QueryString["pageend"]);
			long start = sumcount - startIndex + 1;
			string cmdString = "Select Top " + (endIndex - startIndex + 1) + " * From (Select Top " + start + " * From " + primaryKey.TableName + " Where " + condition.WhereContent + " Order By " + primaryKey.FieldName + ") " + primaryKey.TableName + "_ Order By " + primaryKey.FieldName + " Desc";
			DBFactory.CurrentSql = cmdString;
			DbDataReader dbDataReader = this.GetDbDataReader(cmdString, conn);
			List<T> list = new List<T>();
		    while (dbDataReader.Read())
		    {
		        T item = MoonFastInvoker<T>.GetTFrom(dbDataReader);
		        list.Add(item);
		    }
			dbDataReader.Close();
			return list;
		}
		/// <summary>
		/// Uses the same "sumcount" dispatch as the connection-less version, with both branches
		/// running on the caller's connection.
		/// </summary>
		public override List<T> GetWebPagedListDesc<T>(Field primaryKey, Field condition, DbConnection conn)
		{
			HttpRequest request = HttpContext.Current.Request;
			List<T> result;
			if (!string.IsNullOrEmpty(request.QueryString["sumcount"]))
			{
				long sumcount = long.Parse(request.QueryString["sumcount"]);
				result = this.GetWebPagedListDesc<T>(primaryKey, condition, sumcount, conn);
			}
			else
			{
				int startIndex = int.Parse(request.QueryString["pagestart"]);
				int endIndex = int.Parse(request.QueryString["pageend"]);
				result = this.GetPagedListDesc<T>(startIndex, endIndex, primaryKey, condition, conn);
			}
			return result;
		}
		/// <summary>
		/// Builds the stored-procedure command on the caller's connection without opening it; the
		/// executing method opens it if it is closed.
		/// </summary>
		public override DbCommand GetProcDbCommand(string procName, DbConnection conn)
		{
			SqlConnection sqlConnection = (SqlConnection)conn;
			SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.CommandText = procName;
			sqlCommand.CommandType = CommandType.StoredProcedure;
			sqlCommand.Connection = sqlConnection;
			return sqlCommand;
		}
		/// <summary>
		/// Same paging arithmetic as the connection-less temp-table overload, with the count query
		/// and the page query both running on conn and leaving it open.
		/// </summary>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, string sqlsForTempTable, DbConnection conn)
		{
			string testCommand = "Select Count(*)from (" + sqlsForTempTable + ") temp";
			long count = Convert.ToInt64(this.GetFirstData(testCommand, conn));
			long start = count - startIndex + 1;
			string cmdString = "Select Top " + (endIndex - startIndex + 1) + " temp.* From (Select Top " + start + " * From (" + sqlsForTempTable + ") as temp_ Order By " + primaryKey.FieldName + ") as temp  Order By temp." + primaryKey.FieldName +" Desc";
			DBFactory.CurrentSql = cmdString;
			DbDataReader dbDataReader = this.GetDbDataReader(cmdString, conn);
			List<T> list = new List<T>();
			while (dbDataReader.Read())
			{
				T item = MoonFastInvoker<T>.GetTFrom(dbDataReader);
				list.Add(item);
			}
			dbDataReader.Close();
			return list;
		}
		/// <summary>
		/// Same paging arithmetic as the first GetPagedListDesc overload, with both queries sharing
		/// the caller's connection.
		/// </summary>
		public override List<T> GetPagedListDesc<T>(int startIndex, int endIndex, Field primaryKey, Field condition, DbConnection conn)
		{
			string testCommand = "SELECT COUNT(*)  FROM " + primaryKey.TableName + " WHERE " + WhereChecker.ToSafeString(condition.WhereContent);
			long count = Convert.ToInt64(this.GetFirstData(testCommand, conn));
			long start = count - startIndex + 1;
			string cmdString = "Select Top " + (endIndex - startIndex + 1) + " * From (Select Top " + start + " * From " + primaryKey.TableName + " Where " + condition.WhereContent + " Order By " + primaryKey.FieldName + ") " + primaryKey.TableName + "_ Order By " + primaryKey.FieldName + " Desc";
			DBFactory.CurrentSql = cmdString;
			DbDataReader dbDataReader = this.GetDbDataReader(cmdString, conn);
			List<T> list = new List<T>();
			while (dbDataReader.Read())
			{
				T item = MoonFastInvoker<T>.GetTFrom(dbDataReader);
				list.Add(item);
			}
			dbDataReader.Close();
			return list;
		}
		/// <summary>
		/// Unlike the connection-less overload, this one does not close the connection after
		/// ExecuteScalar, so conn stays open for further commands.
		/// </summary>
		public override object GetFirstData(string cmdString, DbConnection conn)
		{
			DBFactory.CurrentSql = cmdString;
			DbCommand dbCommand = this.GetDbCommand(cmdString, conn);
			if (dbCommand.Connection.State == ConnectionState.Closed)
			{
				dbCommand.Connection.Open();
			}
			object result = dbCommand.ExecuteScalar();
			return result;
		}
		public override DataView GetDataView(string cmdString, string RowFilter, string Sort, DataViewRowState RowState, DbConnection conn)
		{
			return new DataView(this.GetDataTable(cmdString, conn), RowFilter, Sort, RowState);
		}
		public override DataTable GetDataTable(string cmdString, DbConnection conn)
		{
			return this.GetDataSet(cmdString, conn).Tables[0];
		}
		/// <summary>
		/// The connection is opened before Fill if it is closed, and it remains open after Fill.
		/// </summary>
		public override DataSet GetDataSet(string cmdString, DbConnection conn)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetDbCommand(cmdString, conn);
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
			sqlDataAdapter.SelectCommand = sqlCommand;
			DataSet dataSet = new DataSet();
			sqlDataAdapter.Fill(dataSet);
			return dataSet;
		}
		/// <summary>
		/// Runs on the transaction's own connection.
		/// </summary>
		public override DataSet GetDataSet(string cmdString, DbTransaction dbtransation)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetDbCommand(cmdString, dbtransation.Connection);
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			// The transaction must be set on the command because the connection has a pending
			// local transaction; without it, SqlClient rejects the command.
			sqlCommand.Transaction = (dbtransation as SqlTransaction);
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
			sqlDataAdapter.SelectCommand = sqlCommand;
			DataSet dataSet = new DataSet();
			sqlDataAdapter.Fill(dataSet);
			return dataSet;
		}
		public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbConnection conn, int type)
		{
			object obj = null;
			if (parameters == null || parameters.Count == 0)
			{
				throw new ArgumentException("不接受空parameters");
			}
			if (type == 1)
			{
				sql += ";select scope_identity()";
			}
			SqlCommand sqlCommand = (SqlCommand)this.GetDbCommand(sql, conn);
			int index = 1;
			foreach (KeyValuePair<string, object> current in parameters)
			{
				sqlCommand.Parameters.AddWithValue("@P" + index, current.Value);
				index++;
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			obj = sqlCommand.ExecuteScalar();
			return obj;
		}
		/// <summary>
		/// Same binding and identity suffix as the other overloads. The command is obtained from
		/// GetDbCommand for tran, and its connection is opened only if it is closed, then left
		/// open.
		/// </summary>
		public override object ExecuteSqlByParameters(Dictionary<string, object> parameters, string sql, DbTransaction tran, int type)
		{
			object obj = null;
			if (parameters == null || parameters.Count == 0)
			{
				throw new ArgumentException("不接受空parameters");
			}
			if (type == 1)
			{
				sql += ";select scope_identity()";
			}
			SqlCommand sqlCommand = (SqlCommand)this.GetDbCommand(sql, tran);
			int index = 1;
			foreach (KeyValuePair<string, object> current in parameters)
			{
				sqlCommand.Parameters.AddWithValue("@P" + index, current.Value);
				index++;
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			obj = sqlCommand.ExecuteScalar();
			return obj;
		}
		/// <summary>
		/// Runs the procedure on the caller's connection, leaves it open, and returns the
		/// affected-row count.
		/// </summary>
		public override int ExecuteProc(string procName, Queue<DbParameter> parameters, DbConnection conn)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetProcDbCommand(procName, conn);
			int result = -1;
			if (parameters != null && parameters.Count > 0)
			{
				foreach (DbParameter current in parameters)
				{
					sqlCommand.Parameters.AddWithValue(current.ParameterName, current.Value);
				}
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			result = sqlCommand.ExecuteNonQuery();
			return result;
		}
		/// <summary>
		/// Takes the connection from the transaction and enlists the command in that transaction
		/// before execution.
		/// </summary>
		public override int ExecuteProc(string procName, Queue<DbParameter> parameters, DbTransaction dbtransation)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetProcDbCommand(procName, dbtransation.Connection);
			int result = -1;
			if (parameters != null && parameters.Count > 0)
			{
				foreach (DbParameter current in parameters)
				{
					sqlCommand.Parameters.AddWithValue(current.ParameterName, current.Value);
				}
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			// The assignment happens after the open check but before ExecuteNonQuery, so the
			// procedure runs inside the caller's transaction.
			sqlCommand.Transaction = (dbtransation as SqlTransaction);
			result = sqlCommand.ExecuteNonQuery();
			return result;
		}
		/// <summary>
		/// Opens conn only if it is closed and leaves it open after returning the affected-row
		/// count.
		/// </summary>
		public override int ExecuteOneSql(string cmdString, DbConnection conn)
		{
			DbCommand dbCommand = this.GetDbCommand(cmdString, conn);
			if (dbCommand.Connection.State == ConnectionState.Closed)
			{
				dbCommand.Connection.Open();
			}
			int result = dbCommand.ExecuteNonQuery();
			return result;
		}
		/// <summary>
		/// Builds a LEFT JOIN between the tables named after LeftT and RightT, so each type name
		/// must match its table name. Every row is returned as a JoinData holding a new LeftT and a
		/// new RightT, filled from the row's columns.
		/// </summary>
		public override List<JoinData<LeftT, RightT>> GetLeftJoinEntities<LeftT, RightT>(Field onCondition, Field whereCondition, params Field[] selectedfields)
		{
			StringBuilder stringBuilder = new StringBuilder("select ");
			// A single field whose WhereContent is "*" selects all columns. Otherwise the fields
			// are joined as "Table.Field" separated by commas, for example "A.Id,B.Name".
			if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
			{
				stringBuilder.Append("*");
			}
			else
			{
				for (int i = 0; i < selectedfields.Length; i++)
				{
					Field field = selectedfields[i];
					string columnName = field.TableName + "." + field.FieldName;
					if (i == selectedfields.Length - 1)
					{
						stringBuilder.Append(columnName);
					}
					else
					{
						stringBuilder.Append(columnName + ",");
					}
				}
			}
			string leftTableName = typeof(LeftT).Name;
			stringBuilder.Append(" From " + leftTableName + " ");
			string rightTableName = typeof(RightT).Name;
			stringBuilder.Append("Left  Join " + rightTableName + " ");
			stringBuilder.Append("On " + onCondition.WhereContent + " ");
			stringBuilder.Append("Where " + whereCondition.WhereContent);
			string cmdString = stringBuilder.ToString();
			DBFactory.CurrentSql = cmdString;
			DbDataReader dbDataReader = this.GetDbDataReader(cmdString);
			List<JoinData<LeftT, RightT>> list = new List<JoinData<LeftT, RightT>>();
			while (dbDataReader.Read())
			{
				JoinData<LeftT, RightT> joinData = new JoinData<LeftT, RightT>();
			    joinData.Left = new LeftT();
			    joinData.Right = new RightT();
				int fieldCount = dbDataReader.FieldCount;
				// Each non-NULL column is offered by name to both objects, so a column name that
				// exists on both types sets that value on both Left and Right.
				for (int i = 0; i < fieldCount; i++)
				{
					if (!dbDataReader.IsDBNull(i))
					{
						string fieldName = dbDataReader.GetName(i);
						object value = dbDataReader[i];
						if (value != null)
						{
							MoonFastInvoker<LeftT>.SetTValue(joinData.Left, fieldName, value);
							MoonFastInvoker<RightT>.SetTValue(joinData.Right, fieldName, value);
						}
					}
				}
				list.Add(joinData);
			}
			dbDataReader.Close();
			return list;
		}

        /// <summary>
        /// Builds the same query shape as GetLeftJoinEntities with RIGHT JOIN. Before setting a
        /// value, it looks up a public instance property by column name, ignoring case, on each
        /// type.
        /// </summary>
        public override List<JoinData<LeftT, RightT>> GetRightJoinEntities<LeftT, RightT>(Field onCondition,
            Field whereCondition, params Field[] selectedfields)
        {
            StringBuilder stringBuilder = new StringBuilder("select ");
            if (selectedfields.Length == 1 && selectedfields[0].WhereContent == "*")
            {
                stringBuilder.Append("*");
            }
            else
            {
                for (int i = 0; i < selectedfields.Length; i++)
                {
                    Field field = selectedfields[i];
                    string columnName = field.TableName + "." + field.FieldName;
                    if (i == selectedfields.Length - 1)
                    {
                        stringBuilder.Append(columnName);
                    }
                    else
                    {
                        stringBuilder.Append(columnName + ",");
                    }
                }
            }
            string leftTableName = typeof(LeftT).Name;
            stringBuilder.Append(" From " + leftTableName + " ");
            string rightTableName = typeof (RightT).Name;
            stringBuilder.Append("Right Join " + rightTableName + " ");
            stringBuilder.Append("On " + onCondition.WhereContent + " ");
            stringBuilder.Append("Where " + whereCondition.WhereContent);
            string cmdString = stringBuilder.ToString();
            DBFactory.CurrentSql = cmdString;
            DbDataReader dbDataReader = this.GetDbDataReader(cmdString);
            List<JoinData<LeftT, RightT>> list = new List<JoinData<LeftT, RightT>>();
            while (dbDataReader.Read())
            {

                JoinData<LeftT, RightT> joinData = new JoinData<LeftT, RightT>();
                joinData.Left = new LeftT();
                joinData.Right = new RightT();
                int fieldCount = dbDataReader.FieldCount;
                for (int i = 0; i < fieldCount; i++)
                {
                    if (!dbDataReader.IsDBNull(i))
                    {
                        string fieldName = dbDataReader.GetName(i);
                        object value = dbDataReader[i];
                        if (value != null)
                        {
                            var leftt = typeof(LeftT);
                            // A column is written to an object only when the lookup finds a
                            // property of that name on its type; a column with no matching
                            // property on either type is dropped.
                            var lt_property = leftt.GetProperty(fieldName,BindingFlags.Public|BindingFlags.Instance|BindingFlags.IgnoreCase);
                            if (lt_property!=null)
                            {
                                MoonFastInvoker<LeftT>.SetTValue(joinData.Left, lt_property, value);
                            }
                            var rightt = typeof (RightT);
                            var rt_property = rightt.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            if (rt_property != null)
                            {
                                MoonFastInvoker<RightT>.SetTValue(joinData.Right, rt_property, value);
                            }
                        }
                    }
                }
                list.Add(joinData);
            }
            dbDataReader.Close();
            return list;
        }
	    /// <summary>
	    /// Runs the procedure on a new connection. Each row is mapped through
	    /// MoonFastInvoker&lt;T&gt;.GetTFrom, and closing the reader also closes the connection.
	    /// </summary>
	    public override List<T> ExecuteProToList<T>(List<DbParameter> parameters, string procName)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetProcDbCommand(procName);
			if (parameters != null && parameters.Count > 0)
			{
				foreach (DbParameter current in parameters)
				{
					sqlCommand.Parameters.AddWithValue(current.ParameterName, current.Value);
				}
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			// The command comes from GetProcDbCommand, so its connection was always closed until
			// just before this call; CloseConnection gives that connection to the reader.
			DbDataReader dbDataReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
			List<T> list = new List<T>();
			while (dbDataReader.Read())
			{
				T item = MoonFastInvoker<T>.GetTFrom(dbDataReader);
				list.Add(item);
			}
			dbDataReader.Close();
			return list;
		}
		/// <summary>
		/// Same parameter copying as ExecuteProc. Here the caller passes a List, and the connection
		/// is closed after the count is returned by ExecuteNonQuery.
		/// </summary>
		public override int ExecuteProWithNonQuery(List<DbParameter> parameters, string procName)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetProcDbCommand(procName);
			int result = -1;
			if (parameters != null && parameters.Count > 0)
			{
				foreach (DbParameter current in parameters)
				{
					sqlCommand.Parameters.AddWithValue(current.ParameterName, current.Value);
				}
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			result = sqlCommand.ExecuteNonQuery();
			sqlCommand.Connection.Close();
			return result;
		}
		/// <summary>
		/// Fills a DataSet with every result set the procedure returns. The connection is opened
		/// before Fill so that the explicit Close afterwards controls its lifetime.
		/// </summary>
		public override DataSet ExecuteProToDataSet(List<DbParameter> parameters, string procName)
		{
			SqlCommand sqlCommand = (SqlCommand)this.GetProcDbCommand(procName);
			if (parameters != null && parameters.Count > 0)
			{
				foreach (DbParameter current in parameters)
				{
					sqlCommand.Parameters.AddWithValue(current.ParameterName, current.Value);
				}
			}
			if (sqlCommand.Connection.State == ConnectionState.Closed)
			{
				sqlCommand.Connection.Open();
			}
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
			DataSet dataSet = new DataSet();
			sqlDataAdapter.Fill(dataSet);
			sqlCommand.Connection.Close();
			return dataSet;
		}

		#endregion
	}
}
