/*
 * Appends one line, made of the time, a space and the message, to renrabex.log in the program's
 * base directory. Every exception is swallowed, so a failed write never reaches the caller.
 */
using System;
using System.IO;

namespace renrabex
{
    class log
    {
        /// <summary>
        /// 写日志：在程序目录的 renrabex.log 末尾追加一行带时间的记录
        /// </summary>
        public static void WriteMyLog(string msg)
        {
            try
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "renrabex.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
