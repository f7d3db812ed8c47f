/*
 * Appends one line, made of the time, a space and the message, to dbbase.log in the program's base
 * directory, and quietly ignores any failure to write.
 */
using System;
using System.IO;

namespace dbbase
{
	public class log
	{
		/// <summary>
		/// 写日志：在程序目录的 dbbase.log 末尾追加一行带时间的记录
		/// </summary>
		public static void WriteMyLog(string msg)
		{
			try
			{
				File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dbbase.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
			}
			catch
			{}
		}
	}
}
