using System;
using System.IO;

namespace HH.Project.Utils.Log
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public static class LogHelper
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// Appends a timestamped line with its type to the day's file in the Logs folder.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        public static void WriteLog(string message, string type)
        {
            var now = DateTime.Now;
            lock (FileLock)
            {
                Directory.CreateDirectory("Logs");
                File.AppendAllText(Path.Combine("Logs", $"{now:yyyy-MM-dd}.log"), $"{now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{Environment.NewLine}");
            }
        }
    }
}
