using System;
using System.IO;

namespace Moon.Orm
{
	public class Logger
	{
		private static object lock_obj = new object();

		public static void WriteLog(string sql)
		{
			lock (Logger.lock_obj)
			{
				if (GlobalData.WRITE_LOG_ENABLED)
				{
					StreamWriter streamWriter = new StreamWriter(GlobalData.LOG_PATH, true);
					string value = d.ar(676946486) + DateTime.Now.ToString() + d.ar(676946677);
					string value2 = d.ar(676937948);
					streamWriter.WriteLine(value + sql + value2);
					streamWriter.Close();
				}
			}
		}
	}
}
