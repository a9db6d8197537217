/*
 * Appends messages to a per-day error log file in a configurable directory, which defaults to a
 * logs folder under the application base directory.
 */
using System;
using System.IO;

namespace webhosting
{
    public class LogHelper
    {
        /// <summary>
        /// Empty means not set: the getter fills in the default on first read, so assigning an
        /// empty string restores the default.
        /// </summary>
        private static string _logPath = string.Empty;
        public static string LogPath
        {
            get
            {
                //默认应用程序目录下,Log子目录
                if (_logPath == string.Empty)
                {
                    string pathCurrent = AppDomain.CurrentDomain.BaseDirectory;
                    _logPath = pathCurrent + @"\logs";
                }
                return _logPath;
            }
            set { _logPath = value; }
        }

        public static string WriteLog(string msg)
        {
            try
            {
                //判断路径是否存在
                if (!Directory.Exists(LogPath))
                {
                    try
                    {
                        // Creation failures are ignored; opening the file below then throws, and
                        // WriteLog returns empty.
                        Directory.CreateDirectory(LogPath);
                    }
                    catch { }
                }
                //写入文件名
                string fileName = DateTime.Now.ToString("yyyyMMdd") + "-error.Log";
                // The name is today's local date as yyyyMMdd, so all messages from the same day go
                // to the same file.
                FileInfo info = new FileInfo(LogPath + "\\" + fileName);

                StreamWriter writer = null;

                if (!info.Exists)
                {
                    writer = info.CreateText();
                }
                else
                {
                    writer = info.AppendText();
                }

                //写文件（写失败也关闭文件）
                try
                {
                    writer.WriteLine(msg);
                }
                finally
                {
                    // Closed even if writing fails, so the file is not left open for the next
                    // call.
                    writer.Close();
                }

                return info.FullName;

            }
            catch { }

            // Reached only when a step threw; callers get an empty path instead of an exception.
            return string.Empty;
        }
    }
}
