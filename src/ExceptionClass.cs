/*
 * Formats an exception as text with a prefix and a timestamp, and appends such text to a per-day
 * file in a Log folder next to the program.
 */
using System;
using System.IO;

namespace RenviRo
{
    /// <summary>
    /// 异常信息记录(程序目录下的 Log 文件夹)
    /// </summary>
    public static class ExceptionClass
    {
        /// <summary>
        /// 生成异常信息文本
        /// </summary>
        public static string GetExceptionMsg(Exception ex, string backStr)
        {
            return backStr + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n" + ex.GetType().Name + ": " + ex.Message + "\r\n" + ex.StackTrace + "\r\n";
        }

        /// <summary>
        /// 写入当天的日志文件
        /// </summary>
        public static void WriteException(string msg)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                // CreateDirectory does nothing if the folder already exists. Only IOException is
                // caught, so a failed write of that kind is dropped silently.
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".txt"), msg + "\r\n");
            }
            catch (IOException)
            {
            }
        }
    }
}
