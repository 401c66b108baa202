/*
 * Reads a program file into memory together with its CRC32, and runs a list of shell commands
 * while capturing their output and error text. The CRC is computed a byte at a time from a table
 * built once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LogFactory.Model;

namespace LogFactory.Controller
{
    /// <summary>
    /// 预更新的程序文件读取
    /// </summary>
    public static class PreUpdateController
    {
        private static readonly uint[] mCrcTable = new uint[256];

        /// <summary>
        /// Builds the 256-entry lookup table for the reflected CRC32 used in ReadFile; each entry
        /// is its byte value shifted through eight rounds.
        /// </summary>
        static PreUpdateController()
        {
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                mCrcTable[i] = c;
            }
        }

        /// <summary>
        /// 读入文件及其CRC32；文件不存在时返回null
        /// </summary>
        public static FileCacheCls ReadFile(string path)
        {
            // Surrounding double quotes are stripped, so a path pasted with quotes still resolves.
            path = path?.Trim('"');
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
            byte[] bytes = File.ReadAllBytes(path);
            // Starts from all ones and the result is inverted below, the usual CRC32 framing; an
            // empty file gives 0.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes) crc = mCrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return new FileCacheCls { FileBytes = bytes, CrcValue = ~crc };
        }
    }

    /// <summary>
    /// 通过系统命令行(Linux为/bin/sh，Windows为cmd.exe)执行命令
    /// </summary>
    public static class ShellHelper
    {
        /// <summary>
        /// 依次执行命令，返回出错信息：错误输出，无错误输出但退出码非0时为"exit code N"，成功时为空；output为其标准输出
        /// </summary>
        public static string RunCMD(List<string> cmds, ref string output)
        {
            bool win = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // On Windows the commands are joined with &, so each one runs even if an earlier one
            // fails. Elsewhere, sh -s reads them as a script from standard input.
            ProcessStartInfo info = win ? new ProcessStartInfo("cmd.exe", "/c " + string.Join(" & ", cmds)) : new ProcessStartInfo("/bin/sh", "-s");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardInput = !win;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process p = Process.Start(info))
            {
                if (!win)
                {
                    p.StandardInput.Write(string.Join("\n", cmds) + "\n");
                    p.StandardInput.Close();
                }
                // Standard error is read asynchronously while standard output is read to the end,
                // so a child that fills one pipe cannot stall against the other.
                var errTask = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                string err = errTask.Result.Trim();
                // An empty error text with a nonzero exit code still reports failure, e.g. "exit
                // code 2".
                if (err == "" && p.ExitCode != 0) err = "exit code " + p.ExitCode;
                return err;
            }
        }
    }
}
