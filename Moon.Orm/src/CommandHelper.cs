/*
 * Holds a named, typed and sized value for a database command, and screens text by rejecting any
 * string that contains one of a fixed set of characters, such as the apostrophe, semicolon or
 * percent sign. WhereChecker's static constructor fills that list once; IsLegal scans it and
 * ToSafeString turns a rejected string into an empty one.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Moon.Orm
{
    public class SuperSqlParameter
    {
        /// <summary>
        /// Value is not set here; callers assign it after construction.
        /// </summary>
        public SuperSqlParameter(string procName, DbType parameterDbType,int size)
        {
            ProcName = procName;
            ParameterDbType = parameterDbType;
            Size = size;
        }

        public object Value
        {
            set;
            get;
        }
        public DbType ParameterDbType
        {
            set;
            get;
        }
        public String ProcName
        {
            set;
            get;
        }
        public int Size
        {
            get;
            set;
        }
    }
    public static class WhereChecker
    {
        private static readonly List<string> IllegalWhereList = new List<string>();
        static WhereChecker()
        {
            IllegalWhereList.Add("\0");
            IllegalWhereList.Add("&");
            IllegalWhereList.Add("*");

            IllegalWhereList.Add(";");
            IllegalWhereList.Add("^");
            IllegalWhereList.Add("&");
            IllegalWhereList.Add("'");
            IllegalWhereList.Add("%");
            IllegalWhereList.Add("$");
        }
        /// <summary>
        /// Null or empty input counts as legal; otherwise the first listed character found makes
        /// the result false, so "a;b" fails while "ab" passes.
        /// </summary>
        public static bool IsLegal(string sql)
        {
            bool result = true;
            if (string.IsNullOrEmpty(sql) == false)
            {
                sql = sql.ToLower();
                result = true;
                foreach (string illegalWhere in IllegalWhereList)
                {
                    if (sql.Contains(illegalWhere) == true)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Legal input, including null, comes back unchanged; a rejected string becomes empty
        /// rather than partly cleaned.
        /// </summary>
        public static string ToSafeString(string str)
        {
            if (IsLegal(str) == true)
            {
                return str;
            }
            else
            {
                return "";
            }
        }
    }

}
