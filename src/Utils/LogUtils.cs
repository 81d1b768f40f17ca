/*
 * All WriteLog overloads end in Write, which appends one entry, prefixed with the time to the
 * millisecond, to the current day's file. The static lock serializes writers among the threads of
 * this process.
 */
using System;
using System.IO;

namespace CallaRa.Import.Utils
{
    /// <summary>
    /// 日志：写入程序目录下 Log/yyyy-MM-dd.log，任何错误都不抛出
    /// </summary>
    public static class LogUtils
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// 记录异常及说明
        /// </summary>
        public static void WriteLog(Exception ex, string message)
        {
            // The message comes first, then the exception's ToString on the next line.
            Write(string.Format("{0}{1}{2}", message, Environment.NewLine, ex));
        }

        /// <summary>
        /// 记录异常
        /// </summary>
        public static void WriteLog(Exception ex)
        {
            // Convert.ToString turns a null exception into an empty string instead of throwing.
            Write(Convert.ToString(ex));
        }

        /// <summary>
        /// 记录格式化的文本
        /// </summary>
        public static void WriteLog(string format, params object[] args)
        {
            try
            {
                // Without args the text is written as it is, so braces in it need no escaping.
                // With args, a bad format string falls back to the raw format.
                Write(args == null || args.Length == 0 ? format : string.Format(format, args));
            }
            catch (FormatException)
            {
                Write(format);
            }
        }

        private static void Write(string text)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (lockObj)
                {
                    Directory.CreateDirectory(dir);
                    // The file name uses the date at the moment of writing, so entries move to a
                    // new file at midnight.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        string.Format("[{0:HH:mm:ss.fff}] {1}{2}", DateTime.Now, text, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}
