/*
 * Turns a SQL query and an entity type into a compiled row mapper, caches it and runs it.
 * GetEntities looks up a shared delegate cache by the type's identity hash joined to the SQL, for
 * example "12345select * from T". On a miss, StartCompile has GetCodeBySql read the query's column
 * names and types through GetFields and emit C# source for a static GetList method. Compile then
 * builds that source in memory, and a delegate to GetList is stored. The delegate runs the query
 * again and fills a List of the entity type, one object per row. _LOCK guards the cache, but
 * compilation runs outside the lock.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System;
using System.Threading;
	//实体类自增编译
	namespace Moon.Orm
	{
		internal class EntityCatcherAutoCompiler2
		{
			public static string GetCodeBySql(string sql,DB db,System.Type tType)
			{
				// This is an identity-based hash of the Type object. Its value names the generated
				// class, for example Moon12345, which StartCompile later looks up with the same
				// hash.
				int EntityTypeHashCode=RuntimeHelpers.GetHashCode(tType);
				StringBuilder code=new StringBuilder();
				code.AppendLine("using System;");
				code.AppendLine("using System.Collections.Generic;");
				code.AppendLine("using System.Data;");
				code.AppendLine("using System.Data.Common;");
				code.AppendLine("using System.Text;");
				code.AppendLine("using System.Configuration;");
				code.AppendLine("using Moon.Orm;");
				code.AppendLine("namespace Moon.Orm{");
				code.AppendLine("public class Moon"+EntityTypeHashCode+" {");
				code.AppendLine("public static object GetList(string sql,DB db){");
				code.AppendLine("List<" + tType.FullName + "> list=new List<" + tType.FullName + ">();");
				
				code.AppendLine("DbDataReader reader=db.GetDbDataReader(sql);");
				code.AppendLine("try {");
				code.AppendLine("while (reader.Read()) {");
				code.AppendLine(tType.FullName+" obj=new "+tType.FullName+"();");
				// This executes the query once just to read its schema. Each column must match an
				// assignable member of the entity type by name and have a reader getter for its
				// type, or the generated source fails to compile.
				Dictionary<string,string> fields=GetFields(sql,db);
				int fieldIndex=0;
				foreach (KeyValuePair<string, string> entry in fields)
				{
					// A NULL column is skipped, so that member keeps its default value.
					code.AppendLine("if(!reader.IsDBNull("+fieldIndex+")){");
					// Column "Age" of type System.Int32 becomes "obj.Age=reader.GetInt32(0);", so
					// ordinals follow the reader's column order. A Byte[] column has no typed getter
					// and is read through GetValue.
					string getter=entry.Value=="Byte[]"?"(byte[])reader.GetValue(":"reader.Get"+entry.Value+"(";
					code.AppendLine("obj."+entry.Key+"="+getter+fieldIndex+");");
					code.AppendLine("}");
					fieldIndex++;
				}
				code.AppendLine("list.Add(obj);");
				code.AppendLine("}");
				code.AppendLine("} finally {");
				// Closing in finally releases the reader even when a getter throws, for example
				// when a column's type no longer matches.
				code.AppendLine("reader.Close();");
				code.AppendLine("}");
				code.AppendLine("return list;");
				
				code.AppendLine("}");
				code.AppendLine("}");
				code.AppendLine("}");
				
				string codestr=code.ToString();
				return codestr;
			}
			/// <summary>
			/// 获取实体类字段
			/// </summary>
			static Dictionary<string,string> GetFields(string sql,DB db){
				
				Dictionary<string,string> FIELDS=new Dictionary<string,string>();
				DbDataReader reader=db.GetDbDataReader(sql);
				try{
				int fieldCount=reader.FieldCount;
				for(int i=0;i<fieldCount;i++){
				    string fieldName=reader.GetName(i);
				    // Every "System." is removed, so System.String becomes String and later
				    // reader.GetString, while System.Byte[] becomes Byte[], the case GetCodeBySql
				    // treats separately.
				    string fieldType=reader.GetFieldType(i).ToString().Replace("System.","");
				    // Add throws on a repeated column name, so a query that returns two columns
				    // with the same name fails here.
				    FIELDS.Add(fieldName,fieldType);
				}
				}finally{
				reader.Close();
				}
				return FIELDS;
			}
			public static System.CodeDom.Compiler.CompilerResults Compile(string code,string[] strArray)
			{
				CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
			            CompilerParameters cp = new CompilerParameters();
			            cp.GenerateExecutable = false;
			            cp.GenerateInMemory = true;
			            cp.TreatWarningsAsErrors = false;
			            // Any other assembly the generated code needs, such as one defining the
			            // entity type, must come through strArray; a null array adds nothing.
			            cp.ReferencedAssemblies.Add("Moon.Orm.dll");
			            cp.ReferencedAssemblies.Add("System.Data.dll");
			            if(strArray!=null){
			            	cp.ReferencedAssemblies.AddRange(strArray);
			            }
			            
			            CompilerResults cr = provider.CompileAssemblyFromSource(cp, code);
			            return cr;
			}
			
			public static  object GetEntities(string sql,string[] strArray,DB db,System.Type tType){
				//获取值返回的类的哈希值
				int EntityTypeHashCode=RuntimeHelpers.GetHashCode(tType);
				bool isExist=false;
				lock(_LOCK){
					// The cache is keyed by the entity type and the SQL, because the mapping follows
					// the columns of the query it was built from.
					isExist=DIC_DATA_DELEGATE.ContainsKey(EntityTypeHashCode+sql);
				}
				// Two threads can both miss here and compile the same mapper; StartCompile keeps
				// whichever delegate is stored first.
				if(!isExist){
					//新的实体集合编译下
					Para p=new Para();
					p.EntityTypeHashCode=EntityTypeHashCode;
					p.Sql=sql;
					p.StrArray=strArray;
					p.Db=db;
					p.TType=tType;
					StartCompile(p);
					MyDelegate my;
					lock(_LOCK){
						// StartCompile has either stored this key or thrown a DataException, so
						// the lookup finds it.
						my=DIC_DATA_DELEGATE[EntityTypeHashCode+sql];
					}
					
					
					// Only the first call for a type and SQL records and logs the query.
					DBFactory.CurrentSql=sql;
					Logger.WriteLog(sql);
					return my(sql,db);
				}
				else{
					MyDelegate my;
					lock(_LOCK){
						my=DIC_DATA_DELEGATE[EntityTypeHashCode+sql];
					}
					return my(sql,db);
				}
			}
			
			static void StartCompile(Para parameter){
				
				Para p=parameter;
				string sql=p.Sql;
				string [] strArray=p.StrArray;
				int EntityTypeHashCode=p.EntityTypeHashCode;
				
                string code = GetCodeBySql(sql, p.Db, p.TType);
                
                
                CompilerResults cr=Compile(code, strArray);
                string compileInfo=null;
                
                // 检查错误
                if (cr.Errors.Count > 0)
                {
                    for (int i = 0; i < cr.Errors.Count; i++)
                    {
                        // Each error is prefixed with a CRLF, so the message starts with a line
                        // break and lists one error per line.
                        compileInfo = compileInfo +"\r\n"        + cr.Errors[i] ;
                    }
                    throw new DataException(compileInfo + "\r\n如数据库中有字段的增删改变动,请重新生成实体集:)");
                }
                //反射调用生成的类的方法
                Assembly ass = cr.CompiledAssembly;
                // This must match the namespace and class name that GetCodeBySql emits.
                string FullTypeName="Moon.Orm.Moon"+EntityTypeHashCode;
                Type t = ass.GetType(FullTypeName);
                // Binds the static GetList method, whose signature of string and DB returning
                // object matches MyDelegate.
                MyDelegate delMy=(MyDelegate)Delegate.CreateDelegate(typeof(MyDelegate), t, "GetList");

                lock(_LOCK){
                	// The key is checked again inside the lock because another thread may have
                	// stored it while this one compiled, and Add alone would throw.
                	if(!DIC_DATA_DELEGATE.ContainsKey(EntityTypeHashCode+sql))
                     DIC_DATA_DELEGATE.Add(EntityTypeHashCode+sql, delMy);
                }
			}
			
			/// <summary>
			/// 缓存实体集合编译
			/// </summary>
			public static Dictionary<string,MyDelegate> DIC_DATA_DELEGATE=new Dictionary<string, MyDelegate>();
			/// <summary>
			/// Guards each read and write of DIC_DATA_DELEGATE in this class, since Dictionary does
			/// not support concurrent writes.
			/// </summary>
			public static object _LOCK=new object();
			public delegate object MyDelegate(string sql,DB db);
			
			/// <summary>
			/// Bundles the arguments that GetEntities passes to StartCompile.
			/// </summary>
			public class Para
			{
				Thread th;
				string sql;
				string[] strArray;
				int entityTypeHashCode;
				DB db;
				System.Type _tType;
				public System.Type TType {
					get { return _tType; }
					set { _tType = value; }
				}
			
				public DB Db {
					get { return db; }
					set { db = value; }
				}
			
				public int EntityTypeHashCode {
					get { return entityTypeHashCode; }
					set { entityTypeHashCode = value; }
				}
			
				public string[] StrArray {
					get { return strArray; }
					set { strArray = value; }
				}
			
				public string Sql {
					get { return sql; }
					set { sql = value; }
				}
			
				public Thread Th {
					get { return th; }
					set { th = value; }
				}
			}
		}
}
