/*
 * Appends timestamped lines to daily text files, one folder per log category.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace LogFactory
{
    /// <summary>
    /// 按目录、按天记录的文本日志
    /// </summary>
    public static class LogHelper
    {
        private static readonly object mLock = new object();

        /// <summary>
        /// 写入 root\folder\yyyyMMdd.log；root缺省为程序目录下的Log
        /// </summary>
        public static void LogInfoFolder(string msg, string folder, string root = null)
        {
            // folder is appended directly, so a caller's root must end with a path separator.
            string dir = (root ?? Application.StartupPath + "\\Log\\") + folder;
            // The lock serializes folder creation and appends from threads in this process.
            lock (mLock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(dir + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
        }
    }
}
