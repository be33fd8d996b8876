/*
 * Builds SQL text fragments for columns and conditions. A column Field holds a table-qualified
 * name such as User.[Name] in WhereContent. Each comparison or combinator returns a new Field
 * whose WhereContent holds the composed fragment, and the receiver is left unchanged. Conditions
 * nest by passing one result into another: Age.Equal(3).And(Name.Equal(x)) yields "((User.[Age] =
 * 3) and (...))". Value rendering depends on DBFactory.DefaultDB, whose DBType picks the boolean
 * and date forms and whose ToSimplieSafe processes text values before they are quoted.
 */
using System;

namespace Moon.Orm
{
	public struct Field
	{
		private string fieldName;

		private string tableName;

		private bool isPrimaryKey;

		/// <summary>
		/// The SQL text this Field contributes: the qualified column for a column Field, or the
		/// composed condition for values returned by the comparison methods.
		/// </summary>
		private string whereContent;

		public static readonly Field ALL_FIELDS;

		public static readonly Field ALL_WHERE;

		/// <summary>
		/// WhereContent starts as the qualified name, so ("Name", false, "User") gives
		/// "User.[Name]".
		/// </summary>
		public Field(string fieldName, bool isPrimaryKey, string tableName)
		{
			this.fieldName = fieldName;
			this.isPrimaryKey = isPrimaryKey;
			this.tableName = tableName;
			this.whereContent = tableName + ".[" + fieldName + "]";
		}
		

		/// <summary>
		/// WhereContent is overwritten after construction because the null table name would
		/// otherwise produce ".[*]" and ".[1=1]".
		/// </summary>
		static Field()
		{
			ALL_FIELDS = new Field("*", false, null);
			ALL_WHERE = new Field("1=1", false, null);
			ALL_WHERE.WhereContent = "1=1";
			ALL_FIELDS.WhereContent = "*";
		}

		public string FieldName
		{
			get
			{
				return  this.fieldName; 
			}
			set
			{
				this.fieldName = value; 
			}
		}

		public string TableName
		{
			get
			{
				return  this.tableName; 
			}
			set
			{
				this.tableName = value; 
			}
		}

		public bool IsPrimaryKey
		{
			get
			{
				return  this.isPrimaryKey; 
			}
			set
			{
				this.isPrimaryKey = value; 
			}
		}

		/// <summary>
		/// Recomputed from tableName and fieldName on each read, so it ignores any condition text
		/// later placed in WhereContent.
		/// </summary>
		public string T_FieldName
		{
			get
			{
				return this.tableName + ".[" + fieldName + "]"; 
			}
			
		}


		/// <summary>
		/// Adds two columns as SQL arithmetic: with f1 = User.[A] and f2 = User.[B], FieldName and
		/// WhereContent both become "User.[A] + User.[B]". The table comes from f1 only, and
		/// T_FieldName is used, so any condition text already in WhereContent is ignored.
		/// </summary>
		public static Field operator +(Field f1, Field f2)
		{
			Field result = new Field(null, false, f1.TableName);
			result.FieldName = f1.T_FieldName + " + " + f2.T_FieldName;
			result.WhereContent = result.FieldName;
			return result;
		}

		public string WhereContent
		{
			get
			{
				return  this.whereContent; 
			}
			set
			{
				this.whereContent = value; 
			}
		}

		/// <summary>
		/// Non-date values go through ToSqlValue, which returns a string, so only an original
		/// DateTime reaches the date branch. For example, 5 gives "(User.[Age] &gt; 5)" and "x"
		/// gives "(User.[Age] &gt; 'x')".
		/// </summary>
		public Field BiggerThan(object value)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				// Dates are framed with d.ar text chosen by the default database type. The
				// DateTime is inserted through its default ToString, so the current culture
				// decides its format.
				if (DBFactory.DefaultDB.DBType == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953636) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953814) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " > " + value + ")";
			}
			return result;
		}

		/// <summary>
		/// Same steps as the one-argument overload, but the date framing follows the given type;
		/// non-date values are still processed through DefaultDB inside ToSqlValue.
		/// </summary>
		public Field BiggerThan(object value,DatabasesType type)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				if (type == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953636) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953814) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " > " + value + ")";
			}
			return result;
		}

		/// <summary>
		/// Produces "column like 'value%'" without parentheses; a null value skips processing and
		/// concatenates as empty text.
		/// </summary>
		public Field StartWithString(string value)
		{
			if (value != null)
			{
				value = DBFactory.DefaultDB.ToSimplieSafe(value);
			}
			return new Field(null, false, this.TableName)
			{
				WhereContent = this.WhereContent + " like '" + value + "%'"
			};
		}

		/// <summary>
		/// Mirror of StartWithString with the wildcard first: "column like '%value'".
		/// </summary>
		public Field EndWithString(string value)
		{
			if (value != null)
			{
				value = DBFactory.DefaultDB.ToSimplieSafe(value);
			}
			return new Field(null, false, this.TableName)
			{
				WhereContent = this.WhereContent + " like '%" + value + "'"
			};
		}

		/// <summary>
		/// Renders "(column &lt; value)" by the same conversion and DateTime steps as BiggerThan.
		/// </summary>
		public Field SmallerThan(object value)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				if (DBFactory.DefaultDB.DBType == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953830) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953759) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " < " + value + ")";
			}
			return result;
		}

		public Field SmallerThan(object value,DatabasesType dbType)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				if (dbType == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953830) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953759) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " < " + value + ")";
			}
			return result;
		}

		public Field SmallerThanOrEqual(object value)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				if (DBFactory.DefaultDB.DBType == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953736) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953730) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " <= " + value + ")";
			}
			return result;
		}

		public Field SmallerThanOrEqual(object value,DatabasesType dbType)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				if (dbType == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953736) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676953730) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " <= " + value + ")";
			}
			return result;
		}


		/// <summary>
		/// Branches on the value type in this order: long, int and short are inserted bare; bool
		/// becomes true/false on PostgreSql and 1/0 elsewhere; strings are processed and framed
		/// with d.ar text; null gets its own d.ar suffix; any other type, such as decimal or
		/// DateTime, goes through Convert.ToString and processing and is framed by database type.
		/// </summary>
		public Field Equal(object value)
		{
			Field result = new Field(null, false, this.TableName);
			if (value is long)
			{
				result.WhereContent = "(" + this.WhereContent + " = " + value + ")";
			}
			else if (value is int)
			{
				result.WhereContent = "(" + this.WhereContent + " = " + value + ")";
			}
			else if (value is short)
			{
				result.WhereContent = "(" + this.WhereContent + " = " + value + ")";
			}
			else if (value is bool)
			{
				if (DBFactory.DefaultDB.DBType == DatabasesType.PostgreSql)
				{
					result.WhereContent = "(" + this.WhereContent + " = " + value.ToString().ToLower() + ")";
				}
				else
				{
					// bool.ToString gives "True" or "False", so true renders as "(User.[Active] =
					// 1)".
					int num = 0;
					if (string.Equals(value.ToString(), "true", StringComparison.OrdinalIgnoreCase))
					{
						num = 1;
					}
					result.WhereContent = "(" + this.WhereContent + " = " + num + ")";
				}
			}
			else if (value is string)
			{
				value = DBFactory.DefaultDB.ToSimplieSafe(value.ToString());
				result.WhereContent = "(" + this.WhereContent + d.ar(676953788) + value + "'";
			}
			else if (value == null)
			{
				result.WhereContent = "(" + this.WhereContent + d.ar(676947474);
			}
			else if (DBFactory.DefaultDB.DBType == DatabasesType.ACCESS)
			{
				result.WhereContent = "(" + this.WhereContent + d.ar(676938067) + DBFactory.DefaultDB.ToSimplieSafe(Convert.ToString(value)) + d.ar(676953821);
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + d.ar(676953788) + DBFactory.DefaultDB.ToSimplieSafe(Convert.ToString(value)) + "'";
			}
			return result;
		}

		/// <summary>
		/// Mirror of Equal using &lt;&gt;; a null value renders "(column is not null)".
		/// </summary>
		public Field NotEqual(object value)
		{
			Field result = new Field(null, false, this.TableName);
			if (value is long)
			{
				result.WhereContent = "(" + this.WhereContent + " <> " + value + ")";
			}
			else if (value is int)
			{
				result.WhereContent = "(" + this.WhereContent + " <> " + value + ")";
			}
			else if (value is short)
			{
				result.WhereContent = "(" + this.WhereContent + " <> " + value + ")";
			}
			else if (value is bool)
			{
				if (DBFactory.DefaultDB.DBType == DatabasesType.PostgreSql)
				{
					result.WhereContent = "(" + this.WhereContent + " <> " + value.ToString().ToLower() + ")";
				}
				else
				{
					int num = 0;
					if (string.Equals(value.ToString(), "true", StringComparison.OrdinalIgnoreCase))
					{
						num = 1;
					}
					result.WhereContent = "(" + this.WhereContent + " <> " + num + ")";
				}
			}
			else if (value is string)
			{
				value = DBFactory.DefaultDB.ToSimplieSafe(value.ToString());
				result.WhereContent = "(" + this.WhereContent + d.ar(676938053) + value + "'";
			}
			else if (value == null)
			{
				result.WhereContent = "(" + this.WhereContent + " is not null)";
			}
			else if (DBFactory.DefaultDB.DBType == DatabasesType.ACCESS)
			{
				result.WhereContent = "(" + this.WhereContent + d.ar(676938111) + DBFactory.DefaultDB.ToSimplieSafe(Convert.ToString(value)) + d.ar(676953821);
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + d.ar(676938053) + DBFactory.DefaultDB.ToSimplieSafe(Convert.ToString(value)) + "'";
			}
			return result;
		}

		/// <summary>
		/// Compares two fragments as given, such as one column against another, with no value
		/// conversion.
		/// </summary>
		public Field Equal(Field condition)
		{
			return new Field(null, false, this.TableName)
			{
				WhereContent = "(" + this.WhereContent + " = " + condition.WhereContent + ")"
			};
		}

		/// <summary>
		/// Joins both fragments with a comma and appends the direction, so A.OrderBy(B, true) gives
		/// "(A,B DESC".
		/// </summary>
		public Field OrderBy(Field value,bool isDESC)
		{
			string text = " DESC";
			if (!isDESC)
			{
				text = " ASC";
			}
			return new Field(null, false, this.TableName)
			{
				WhereContent = "(" + this.WhereContent + "," + value.WhereContent + text
			};
		}

		/// <summary>
		/// Puts both sides in one pair of parentheses: x.Or(y) gives "(x or y)". OrWithBrackets,
		/// And and AndWithBrackets build the same shape.
		/// </summary>
		public Field Or(Field condition)
		{
			return new Field(null, false, this.TableName)
			{
				WhereContent = "(" + this.WhereContent + " or " + condition.WhereContent + ")"
			};
		}

		public Field OrWithBrackets(Field condition)
		{
			Field result = new Field(null, false, this.TableName)
			{
				WhereContent = "(" + this.WhereContent + " or " + condition.WhereContent + ")"
			};
			result.TableName = this.TableName;
			return result;
		}

		public Field NotEqual(Field condition)
		{
			Field result = new Field(null, false, this.TableName)
			{
				WhereContent = "(" + this.WhereContent + " <> " + condition.WhereContent + ")"
			};
			result.TableName = this.TableName;
			return result;
		}

		public Field BiggerThanOrEqual(object value)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				if (DBFactory.DefaultDB.DBType == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676938201) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676938195) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " >= " + value + ")";
			}
			result.TableName = this.TableName;
			return result;
		}

		public Field BiggerThanOrEqual(object value,DatabasesType dbType)
		{
			Field result = new Field(null, false, this.TableName);
			if (!(value is DateTime))
			{
				value = Field.ToSqlValue(value);
			}
			if (value is DateTime)
			{
				if (dbType == DatabasesType.ACCESS)
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676938201) + value + d.ar(676953821);
				}
				else
				{
					result.WhereContent = "(" + this.WhereContent + d.ar(676938195) + value + "'";
				}
			}
			else
			{
				result.WhereContent = "(" + this.WhereContent + " >= " + value + ")";
			}
			return result;
		}

		public Field And(Field condition)
		{
			return new Field(null, false, this.TableName)
			{
				WhereContent = "(" + this.WhereContent + " and " + condition.WhereContent + ")"
			};
		}

		public Field AndWithBrackets(Field value)
		{
			return new Field(null, false, this.TableName)
			{
				WhereContent = "(" + this.WhereContent + " and " + value.WhereContent + ")"
			};
		}

		/// <summary>
		/// Builds "column in (...)" from another Field's WhereContent, such as the SELECT text from
		/// SelectWhere.
		/// </summary>
		public Field In(Field condition)
		{
			return new Field(null, false, this.TableName)
			{
				WhereContent = this.WhereContent + " in (" + condition.WhereContent + ")"
			};
		}

		/// <summary>
		/// Quotes each value and joins them with commas: ("a", null) gives "column in ('a','')". An
		/// empty array throws ArgumentException, and a null array fails at values.Length.
		/// </summary>
		public Field In(params string[] values)
		{
			if (values.Length < 1)
			{
				throw new ArgumentException("参数不能为空!");
			}
			string text = null;
			foreach (string str in values)
			{
				string safe = str;
				if (safe != null)
				{
					safe = DBFactory.DefaultDB.ToSimplieSafe(safe);
				}
				text = text + "'" + safe + "',";
			}
			// Drops the trailing comma; the length check guarantees text is non-null here.
			text = text.Substring(0, text.Length - 1);
			return new Field("In", false, this.TableName)
			{
				WhereContent = this.WhereContent + " in (" + text + ")"
			};
		}

		/// <summary>
		/// Numbers go in bare: (1, 2, 3) gives "column in (1,2,3)".
		/// </summary>
		public Field In(params int[] values)
		{
			if (values.Length < 1)
			{
				throw new ArgumentException("参数不能为空!");
			}
			string text = null;
			foreach (int num in values)
			{
				text = text + num + ",";
			}
			text = text.Substring(0, text.Length - 1);
			return new Field("In", false, this.TableName)
			{
				WhereContent = this.WhereContent + " in (" + text + ")"
			};
		}

		/// <summary>
		/// Same as the int overload, except the result's FieldName stays null.
		/// </summary>
		public Field In(params long[] values)
		{
			if (values.Length < 1)
			{
				throw new ArgumentException("参数不能为空!");
			}
			string text = null;
			foreach (long num in values)
			{
				text = text + num + ",";
			}
			text = text.Substring(0, text.Length - 1);
			return new Field(null, false, this.TableName)
			{
				WhereContent = this.WhereContent + " in (" + text + ")"
			};
		}

		/// <summary>
		/// With this = User.[Id] and condition c, this gives "SELECT User.[Id] FROM User WHERE c".
		/// It uses T_FieldName, so the receiver's own WhereContent is ignored.
		/// </summary>
		public Field SelectWhere(Field onlyMark)
		{
			string whereContent = "SELECT " + this.T_FieldName + " FROM " + this.TableName + " WHERE " + onlyMark.WhereContent;
			return new Field(null, false, this.TableName)
			{
				WhereContent = whereContent
			};
		}

		/// <summary>
		/// Produces "column like '%value%'". There is no null guard here, so a null value throws at
		/// value.ToString().
		/// </summary>
		public Field ContainsString(string value)
		{
			Field result = new Field("*", false, this.TableName);
			value = DBFactory.DefaultDB.ToSimplieSafe(value.ToString());
			result.WhereContent = this.WhereContent + " like '%" + value + "%'";
			return result;
		}

		/// <summary>
		/// Bounds go in bare only when both are long, both int or both short: Between(1, 5) gives
		/// "column BETWEEN 1 AND 5". Mixed or other types, such as an int with a long, are
		/// converted with ToString, processed and quoted. The result has no parentheses.
		/// </summary>
		public Field Between<T>(T v1, T v2)
		{
			Field result = new Field("*", false, this.TableName);
			if (v1 is long && v2 is long)
			{
				result.WhereContent = this.WhereContent + " BETWEEN " + v1 + " AND " + v2;
			}
			else if (v1 is int && v2 is int)
			{
				result.WhereContent = this.WhereContent + " BETWEEN " + v1 + " AND " + v2;
			}
			else if (v1 is short && v2 is short)
			{
				result.WhereContent = this.WhereContent + " BETWEEN " + v1 + " AND " + v2;
			}
			else
			{
				string str = DBFactory.DefaultDB.ToSimplieSafe(v1.ToString());
				string str2 = DBFactory.DefaultDB.ToSimplieSafe(v2.ToString());
				result.WhereContent = this.WhereContent + " BETWEEN '" + str + "' AND '" + str2 + "'";
			}
			return result;
		}

		public override string ToString()
		{
			return string.Format("FieldName={0},TableName={1},IsPrimaryKey={2},WhereString={3}", this.fieldName, this.tableName, this.isPrimaryKey, this.whereContent);
		}

		/// <summary>
		/// Null, decimal, enums and primitive types other than char pass through Convert.ToString
		/// unquoted, so 5 gives 5. Everything else, including char and string, is processed by the
		/// default database and wrapped in single quotes.
		/// </summary>
		private static string ToSqlValue(object value)
		{
			if (value == null || value is decimal || value is Enum || (value.GetType().IsPrimitive && !(value is char)))
			{
				return Convert.ToString(value);
			}
			return "'" + DBFactory.DefaultDB.ToSimplieSafe(value.ToString()) + "'";
		}
	}
}
