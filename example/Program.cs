/*
 * Runs Moon.Orm against a fresh SQLite file in the temp folder. It registers the engine as
 * DBFactory.DefaultDB and creates the Note table. It inserts four titles through a parameterized
 * statement, printing each returned object. Then it prints the notes that GetPagedListDesc returns
 * for indices 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Moon.Orm;

namespace Example
{
    /// <summary>
    /// 一条笔记,属性与表的列同名
    /// </summary>
    public class Note
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Moon.Orm的简单示例:在新的SQLite文件上建表,用参数插入几行,读出最新的一页
    /// </summary>
    class Program
    {
        static void Main()
        {
            string file = Path.Combine(Path.GetTempPath(), "moon-example.db");
            // File.Delete does nothing when the file is missing, so the first run needs no check.
            File.Delete(file);
            DB db = new SQLITE("Data Source=" + file);
            DBFactory.DefaultDB = db;
            db.ExecuteOneSql("CREATE TABLE Note(Id INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT)");
            foreach (string title in new[] { "first", "second", "third", "fourth" })
            {
                object id = db.ExecuteSqlByParameters(new Dictionary<string, object> { { "Title", title } }, "INSERT INTO Note(Title) VALUES (@param1)", false, 1);
                Console.WriteLine("inserted " + id);
            }
            Field key = new Field("Id", true, "Note");
            foreach (Note note in db.GetPagedListDesc<Note>(1, 3, key, key.BiggerThan(0)))
            {
                Console.WriteLine(note.Id + " " + note.Title);
            }
        }
    }
}
