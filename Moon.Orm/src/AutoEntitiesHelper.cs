/*
 * Builds entity classes at run time from the columns an SQL query returns. GetColumnNameToTypeMap
 * runs the query through the DB object and maps each column name to its CLR type name. The two
 * generators turn that map into C# source: either a plain property class, or that class plus a
 * static helper that fills an instance from an IDataReader. CompileCodeToEntityAssembly compiles
 * the plain class with CodeDom, writing a DLL named after the class. A static dictionary, guarded
 * by one lock, caches assemblies per class name for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Data;
using System.CodeDom.Compiler;
using System.IO;

namespace Moon.Orm
{
    /// <summary>
    /// 自动化实体类帮助类，用于从数据库查询后动态生成实体类，方便操作。
    /// </summary>
    public class AutoEntitiesHelper
    {
        /// <summary>
        /// Cache keyed only by class name, so a later call with the same name but different SQL
        /// gets the first assembly back.
        /// </summary>
        private static readonly Dictionary<string, Assembly> assemblyMap = new Dictionary<string, Assembly>();
        /// <summary>
        /// Guards assemblyMap and the on-disk DLL check and compile, so they happen as one step per
        /// call.
        /// </summary>
        private static readonly object assemblyLock = new object();

        /// <summary>
        /// 根据指定的SQL语句获得字段信息映射
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="db">DB实体对象，用于执行SQL</param>
        /// <returns>返回字段名与字段类型的映射表</returns>
        private static Dictionary<string, string> GetColumnNameToTypeMap(string sql, DB db)
        {
            Dictionary<string, string> columnNameToTypeMap = new Dictionary<string, string>();

            // The query is executed in full, but only its column metadata is read before the
            // reader is closed.
            var reader = db.GetDbDataReader(sql);
            int fieldCount = reader.FieldCount;
            for (int i = 0; i < fieldCount; i++)
            {
                string name = reader.GetName(i);
                // For example, System.Int32 becomes Int32 and System.String becomes String, which
                // the generated source resolves through its using System line.
                string type = reader.GetFieldType(i).ToString().Replace("System.", string.Empty);
                if (columnNameToTypeMap.ContainsKey(name))
                {
                    // Repeated column names get a numeric suffix: a second Id becomes Id1. The
                    // suffix is appended to the already-suffixed name, so if Id1 were taken the
                    // next try is Id12, not Id2.
                    int j = 1;
                    while (true)
                    {
                        name = name + j;
                        if (!columnNameToTypeMap.ContainsKey(name))
                        {
                            break;
                        }
                        j++;
                    }
                    columnNameToTypeMap[name] = type;
                }
                else
                {
                    columnNameToTypeMap[name] = type;
                }
            }
            // Closed here, after all names and types have been read; the map is all the caller
            // gets.
            reader.Close();
            return columnNameToTypeMap;
        }

        /// <summary>
        /// 根据SQL语句产生实体类的代码（仅限实体类代码）
        /// </summary>
        /// <remarks>此方法产生的类可以用于DB类带反射的查询方法[如GetArray等]中。</remarks>
        /// <param name="sql">用于查询的SQL语句</param>
        /// <param name="db">要操作的DB实体对象</param>
        /// <param name="className">类的名称，用于避免名称重复</param>
        /// <returns>返回C#代码</returns>
        public static string GenerateEntityCode(string sql, DB db, string className)
        {
            Dictionary<string, string> map = GetColumnNameToTypeMap(sql, db);
            StringBuilder sb = new StringBuilder("using System;");
            sb.AppendLine();
            sb.AppendLine("using System.Collections.Generic;");
            sb.AppendLine("namespace AutoEntities {");
            // className goes into the source unchanged, so it must be a valid C# identifier, as
            // must every column name used for members below.
            sb.AppendLine("public class " + className + " {");
            int i = 0;
            foreach (KeyValuePair<string, string> item in map)
            {
                // Each column becomes a backing field with an underscore prefix plus a public
                // get/set property of the same name and type.
                sb.AppendLine("    private " + item.Value + " _" + item.Key + ";");
                sb.AppendLine("    public " + item.Value + " " + item.Key + " {");
                sb.AppendLine("        get { return _" + item.Key + "; }");
                sb.AppendLine("        set { _" + item.Key + " = value; }");
                sb.AppendLine("}");
                i++;
            }
            sb.AppendLine("}");
            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// 根据SQL语句产生实体类的代码（包含实体类和按照字段查询的方法）
        /// </summary>
        /// <remarks>此方法产生的类不仅可以用于反射查询方法[如GetArray等]
        /// 同时在不推荐使用反射的情况下，您也可以手动调用类中GetByEntity方法创建实例</remarks>
        /// <param name="sql">用于查询的SQL语句</param>
        /// <param name="db">要执行操作的DB实体对象</param>
        /// <param name="className">类的名称</param>
        /// <returns>返回实体类的代码</returns>
        public static string GenerateEntityAndEntityGetMethodCode(string sql, DB db, string className)
        {
            // Same map and property layout as GenerateEntityCode, with extra using lines for the
            // data-reading helper class.
            Dictionary<string, string> map = GetColumnNameToTypeMap(sql, db);
            StringBuilder sb = new StringBuilder("using System;");
            sb.AppendLine();
            sb.AppendLine("using System.Collections.Generic;");
            sb.AppendLine("using System.Text;");
            sb.AppendLine("using System.Collections;");
            sb.AppendLine("using System.Reflection;");
            sb.AppendLine("using System.Data;");
            sb.AppendLine("using System.Data.Common;");
            sb.AppendLine("namespace AutoEntities {");
            sb.AppendLine("public class " + className + " {");
            int i = 0;
            foreach (KeyValuePair<string, string> item in map)
            {
                sb.AppendLine("    private " + item.Value + " _" + item.Key + ";");
                sb.AppendLine("    public " + item.Value + " " + item.Key + " {");
                sb.AppendLine("        get { return _" + item.Key + "; }");
                sb.AppendLine("        set { _" + item.Key + " = value; }");
                sb.AppendLine("}");
                i++;
            }
            sb.AppendLine("}");
            // The helper class is named from className, so each generated entity gets its own
            // QueryExtension class beside it in the AutoEntities namespace.
            sb.AppendLine("public class QueryExtension_" + className + " {");
            sb.AppendLine("");
            // Convenience overload that fills a new instance through the two-argument GetByEntity.
            sb.AppendLine("    public static " + className + " GetByEntity(IDataReader reader) { return GetByEntity(reader, new " + className + "()); }");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine("    public static " + className + " GetByEntity(IDataReader reader, " + className + " entity) {");
            i = 0;
            foreach (KeyValuePair<string, string> item in map)
            {
                // The generated code reads column i into the i-th map entry, so it relies on the
                // map enumerating in the reader's column order; null columns leave the property at
                // its default.
                sb.AppendLine("        if (!reader.IsDBNull(" + i + ")) {");
                // The value is cast directly to the recorded type, so a reader whose column types
                // differ from those seen when the code was generated fails at that cast.
                sb.AppendLine("            entity." + item.Key + " = (" + item.Value + ")reader.GetValue(" + i + ");");
                sb.AppendLine("}");
                i++;
            }
            sb.AppendLine("        return entity;");
            sb.AppendLine("}");
            // Returns the entity typed as object, for callers that take a reader-to-object
            // delegate.
            sb.AppendLine("    public static object GetObject(IDataReader reader) {");
            sb.AppendLine("        return GetByEntity(reader);");
            sb.AppendLine("}");
            sb.AppendLine("}");
            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// 使用CodeDom编译器动态编译代码后获得动态程序集，注意，动态程序集在不使用时将储存在内存中无法手动释放。
        /// </summary>
        /// <param name="sql">用于查询字段的SQL语句</param>
        /// <param name="db">要执行操作的DB实体对象</param>
        /// <param name="className">类的名称</param>
        /// <returns>返回动态类的程序集对象</returns>
        public static Assembly CompileCodeToEntityAssembly(string sql, DB db, string className)
        {
            lock (assemblyLock)
            {
                // A cache hit returns at once without running the SQL.
                if (assemblyMap.ContainsKey(className))
                {
                    return assemblyMap[className];
                }

                // Must match the output path built in CompileToResults, so a DLL written by an
                // earlier process is loaded instead of compiled again.
                string cachePath = GlobalData.AUTO_COMPLIE_DIRECTORY_PATH + "\\" + className + ".dll";
                if (File.Exists(cachePath))
                {
                    assemblyMap[className] = Assembly.LoadFrom(cachePath);
                    return assemblyMap[className];
                }

                // Compilation runs inside the lock too, so one name is compiled and its DLL written
                // once, however many threads ask for it.
                string code = GenerateEntityCode(sql, db, className);
                // Only the plain entity code is compiled, and null means no extra references
                // beyond those added in CompileToResults.
                CompilerResults result = CompileToResults(code, null, className);
                string errorInfo = null;
                if (result.Errors.Count > 0)
                {
                    for (int i = 0; i < result.Errors.Count; i++)
                    {
                        // Error texts are joined one per line so the exception shows every
                        // compiler error, not only the first.
                        errorInfo = errorInfo + "\r\n" + result.Errors[i];
                    }
                    // Nothing is cached on failure, so a later call with the same name tries to
                    // compile again.
                    throw new DataException(errorInfo);
                }
                else
                {
                    Assembly assembly = result.CompiledAssembly;

                    // Cached only after a successful compile.
                    assemblyMap[className] = assembly;

                    return assembly;
                }
            }
        }

        /// <summary>
        /// 使用CodeDom编译器动态编译代码后获得编译结果，如果有Error，则编译失败。
        /// </summary>
        /// <param name="code">要编译的代码</param>
        /// <param name="strArray">自行扩展的DLL文件</param>
        /// <param name="className">类的名称</param>
        /// <returns>返回结果</returns>
        public static CompilerResults CompileToResults(string code, String[] strArray, string className)
        {
            //获得编译器的实例
            CodeDomProvider objCodeCompiler = CodeDomProvider.CreateProvider("CSharp");
            //创建编译器参数对象
            CompilerParameters cp = new CompilerParameters();
            //是否为可执行文件
            cp.GenerateExecutable = false;
            //编译到内存中
            cp.GenerateInMemory = true;
            //将警告视为错误
            cp.TreatWarningsAsErrors = false;
            //将类中必须的Moon.Orm.dll引入
            cp.ReferencedAssemblies.Add(GlobalData.AUTO_COMPLIE_DIRECTORY_PATH + "\\Moon.Orm.dll");
            // Base references are Moon.Orm.dll from the compile directory and System.dll; strArray
            // appends to these.
            cp.ReferencedAssemblies.Add("System.dll");
            if (strArray != null)
            {
                //引用其它必须的DLL文件
                cp.ReferencedAssemblies.AddRange(strArray);
            }
            //输出的动态链接库的路径
            string strAssembly = GlobalData.AUTO_COMPLIE_DIRECTORY_PATH + "\\" + className + ".dll";
            // Although GenerateInMemory is set, the output path places the DLL at the location
            // CompileCodeToEntityAssembly later checks.
            cp.OutputAssembly = strAssembly;
            //开始动态编译并返回编译结果
            CompilerResults result = objCodeCompiler.CompileAssemblyFromSource(cp, code);
            return result;
        }
    }
}
