/*
 * Static helpers for local files: existence checks, whole-file and first-line reads, line-by-line
 * writes, and key lookups and updates in ini files. LocalPath turns backslash-separated paths into
 * local ones where needed. The ini reader and writer share one lock, so a write's
 * read-modify-rewrite of a file never overlaps another thread's read of it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LA_02_00_DataAccessLib
{
    /// <summary>
    /// 文件、文件夹及ini文件操作
    /// </summary>
    public static class FileHelp
    {
        /// <summary>
        /// 文件夹是否存在；不存在且create为true时创建
        /// </summary>
        public static bool DirectoryExist(string path, bool create = true)
        {
            // Returns whether the folder already existed. A missing folder that gets created still
            // yields false, which lets a caller tell that it is new.
            path = LocalPath(path);
            if (Directory.Exists(path)) return true;
            if (create) Directory.CreateDirectory(path);
            return false;
        }

        /// <summary>
        /// 程序中的路径以"\\"分隔；非Windows系统上换成本机的分隔符
        /// </summary>
        public static string LocalPath(string path)
        {
            // On systems that use '/', backslashes are swapped, so Data\a.db becomes Data/a.db.
            // Elsewhere the path is returned unchanged.
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        public static bool FileExist(string path)
        {
            return File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        public static FileInfo GetFileInfo(string path)
        {
            return new FileInfo(path);
        }

        public static string ReadTxtFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }

        public static string ReadDatFile_FirstLine(string path)
        {
            // ReadLines is lazy, so only the first line is read. For an empty file FirstOrDefault
            // gives null, which is turned into an empty string.
            return File.Exists(path) ? File.ReadLines(path, Encoding.UTF8).FirstOrDefault() ?? "" : "";
        }

        /// <summary>
        /// 按行写入文件，mode为Append时追加
        /// </summary>
        public static void WriteCSV(string path, string[] lines, FileMode mode)
        {
            // Any mode other than Append truncates or creates the file. FileShare.Read lets other
            // readers open it while it is being written.
            using (FileStream fs = new FileStream(path, mode == FileMode.Append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
            using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
            {
                foreach (string line in lines) sw.WriteLine(line);
            }
        }

        #region ini文件

        /// <summary>
        /// 各线程读写ini文件时依次进行
        /// </summary>
        private static readonly object mIniLock = new object();

        /// <summary>
        /// 读ini文件中[section]下key的值，没有时返回""
        /// </summary>
        public static string ReadIniFile(string section, string key, string file)
        {
            if (!File.Exists(file)) return "";
            string current = null;
            string[] all;
            // Only reading the lines is locked; parsing then works on the copy.
            lock (mIniLock) all = File.ReadAllLines(file, Encoding.UTF8);
            foreach (string raw in all)
            {
                string line = raw.Trim();
                // A header's name is trimmed, so [ Main ] sets section Main. Section and key
                // comparisons are case-sensitive.
                if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2).Trim();
                else if (current == section && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    // Splits at the first '=', so a = b=c gives key a and value b=c. The first
                    // matching key in the section wins.
                    if (line.Substring(0, eq).Trim() == key) return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// 写ini文件中[section]下key的值，没有节或键时添加
        /// </summary>
        public static void WriteIniFile(string section, string key, string value, string file)
        {
            lock (mIniLock) WriteIniLine(section, key, value, file);
        }

        private static void WriteIniLine(string section, string key, string value, string file)
        {
            List<string> lines = File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8).ToList() : new List<string>();
            // A header matches only when the trimmed line equals the bracketed name exactly.
            int sectionAt = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            if (sectionAt < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                // The section ends at the next line starting with '[' or at the end of the file.
                int end = lines.FindIndex(sectionAt + 1, l => l.Trim().StartsWith("["));
                if (end < 0) end = lines.Count;
                // The key is looked up only inside the section. A new key goes at the section's
                // end, before the next header. For example, writing y=v to A in the lines [A] x=1
                // [B] gives [A] x=1 y=v [B].
                int keyAt = lines.FindIndex(sectionAt + 1, end - sectionAt - 1, l => l.Contains("=") && l.Substring(0, l.IndexOf('=')).Trim() == key);
                if (keyAt >= 0) lines[keyAt] = key + "=" + value;
                else lines.Insert(end, key + "=" + value);
            }
            // The file's folder is created first, then the whole file is rewritten.
            DirectoryExist(Path.GetDirectoryName(Path.GetFullPath(LocalPath(file))));
            File.WriteAllLines(file, lines, Encoding.UTF8);
        }

        #endregion
    }
}
