/*
 * Appends SQL text, framed with the current time, to GlobalData.LOG_PATH when logging is enabled.
 */
using System;
using System.IO;

namespace Moon.Orm
{
	public class Logger
	{
		private static object lock_obj = new object();

		public static void WriteLog(string sql)
		{
			// One shared lock serialises writers so that entries don't interleave.
			lock (Logger.lock_obj)
			{
				if (GlobalData.WRITE_LOG_ENABLED)
				{
					StreamWriter streamWriter = new StreamWriter(GlobalData.LOG_PATH, true);
					string prefix = d.ar(676946486) + DateTime.Now.ToString() + d.ar(676946677);
					string suffix = d.ar(676937948);
					streamWriter.WriteLine(prefix + sql + suffix);
					streamWriter.Close();
				}
			}
		}
	}
}
