// Part of the SQL Server stand-in: rewrites only what SQLite lacks from the T-SQL the project sends.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSql
    {
        private static readonly Regex CreateProcedure = new Regex(@"^\s*create\s+(?:or\s+alter\s+)?proc(?:edure)?\s+(?<name>[\[\]\w.]+)(?<params>.*?)\s+as\s+(?<body>.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Identity = new Regex(@"@@identity\b|\bscope_identity\(\)", RegexOptions.IgnoreCase);
        private static readonly Regex IdentityColumn = new Regex(@"\b(?:big)?int\s+identity\s*(?:\(\s*\d+\s*,\s*\d+\s*\))?\s+primary\s+key\b", RegexOptions.IgnoreCase);
        private static readonly Regex CatalogView = new Regex(@"\b(sys|INFORMATION_SCHEMA)\.(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex PrimaryKeys = new Regex(@"^\s*exec(?:ute)?\s+sp_pkeys\s+N?('(?:[^']|'')*')\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// CREATE [OR ALTER] PROCEDURE name [@parameters] AS statements: the name and the statements.
        /// </summary>
        public static bool IsCreateProcedure(string sql, out string name, out string body)
        {
            Match match = CreateProcedure.Match(sql);
            name = match.Groups["name"].Value.Replace("[", "").Replace("]", "");
            if (name.StartsWith("dbo.", System.StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(4);
            }
            body = match.Groups["body"].Value;
            return match.Success;
        }

        /// <summary>
        /// @@IDENTITY becomes last_insert_rowid(), an INT IDENTITY PRIMARY KEY column SQLite's
        /// INTEGER PRIMARY KEY AUTOINCREMENT, and SELECT TOP n becomes a LIMIT n at the end of
        /// that SELECT (before the parenthesis that closes it, or at the end of the statement).
        /// sys.x and INFORMATION_SCHEMA.x name the session's catalog views sys_x and
        /// INFORMATION_SCHEMA_x, and EXEC sp_pkeys 'table' reads its view sp_pkeys.
        /// </summary>
        public static string ToSqlite(string sql)
        {
            sql = PrimaryKeys.Replace(sql, "SELECT * FROM sp_pkeys WHERE TABLE_NAME = $1 ORDER BY KEY_SEQ");
            sql = CatalogView.Replace(sql, "$1_$2");
            sql = Identity.Replace(sql, "last_insert_rowid()");
            sql = IdentityColumn.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
            StringBuilder result = new StringBuilder();
            Stack<KeyValuePair<int, string>> limits = new Stack<KeyValuePair<int, string>>();
            int depth = 0;
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    int end = sql.IndexOf(close, i + 1);
                    while (end > 0 && close != ']' && end + 1 < sql.Length && sql[end + 1] == close)
                    {
                        end = sql.IndexOf(close, end + 2);
                    }
                    end = end < 0 ? sql.Length - 1 : end;
                    result.Append(sql, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '(')
                {
                    depth++;
                    result.Append(c);
                    i++;
                }
                else if (c == ')' || c == ';')
                {
                    while (limits.Count > 0 && limits.Peek().Key == depth)
                    {
                        result.Append(" LIMIT " + limits.Pop().Value);
                    }
                    depth -= c == ')' ? 1 : 0;
                    result.Append(c);
                    i++;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '$' || sql[i] == '#'))
                    {
                        i++;
                    }
                    string word = sql.Substring(start, i - start);
                    result.Append(word);
                    Match top = Regex.Match(sql.Substring(i), @"^\s+top\s*(?:\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);
                    if (string.Equals(word, "select", System.StringComparison.OrdinalIgnoreCase) && top.Success)
                    {
                        limits.Push(new KeyValuePair<int, string>(depth, top.Groups[1].Success ? top.Groups[1].Value : top.Groups[2].Value));
                        i += top.Length;
                    }
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }
            while (limits.Count > 0)
            {
                result.Append(" LIMIT " + limits.Pop().Value);
            }
            return result.ToString();
        }
    }
}
