using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GalraRio;
using GalraRio.Stubs;
using Xunit;

// The tests share the program's static settings and the stand-ins' ports, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host stand-ins of stubs/ once, in the test process, for the tests that talk to them.
/// </summary>
public static class StandIns
{
    private static bool mStarted;

    /// <summary>Waits up to the given seconds until done holds.</summary>
    public static bool Until(Func<bool> done, int seconds) => SpinWait.SpinUntil(done, seconds * 1000);

    public static void Start()
    {
        lock (typeof(StandIns))
        {
            if (mStarted) return;
            // 预更新的TFTP方式经命令行执行tftp:用stubs/tftp里的替身(测试在tests/GalraRio.Tests/bin/Debug/net48运行)
            Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoDirectory, "stubs", "tftp") + ":" + Environment.GetEnvironmentVariable("PATH"));
            CabinetStandIn.Start();
            WcsStandIn.Start();
            MesStandIn.Start();
            KafkaStandIn.Start();
            SqlServerStandIn.Start();
            mStarted = true;
        }
    }

    /// <summary>
    /// The links as the start creates them (Program.Start), pointed at the stand-ins, WCS control off; once per run.
    /// A test that calls SystemCls.Init itself restores SystemCls.AllDevice afterwards, so these stay the program's slots.
    /// </summary>
    public static List<WithDevice> Links;

    public static List<WithDevice> StartProgram()
    {
        Start();
        lock (typeof(StandIns))
        {
            if (Links == null)
                Links = GalraRio.Program.Start(new[] { "WCSPara.HttpURL=" + WcsUrl, "WCSPara.IsControl=False", "MESPara.HttpURL=" + MesUrl });
            return Links;
        }
    }

    /// <summary>Starts the real program (mono GalraRio.exe, WCS control on, links at the stand-ins) in dir; its output lines go to output.</summary>
    public static Process StartProgram(string dir, List<string> output)
    {
        Process child = Process.Start(new ProcessStartInfo("mono", "GalraRio.exe WCSPara.HttpURL=" + WcsUrl + " WCSPara.IsControl=True MESPara.HttpURL=" + MesUrl)
        { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, EnvironmentVariables = { ["MONO_IOMAP"] = "all" } });
        child.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
        child.ErrorDataReceived += (s, e) => { };
        child.BeginOutputReadLine();
        child.BeginErrorReadLine();
        return child;
    }

    /// <summary>Reads a log file ("" when missing) leaving it open for writing: the log threads drop a message whose file they cannot open.</summary>
    public static string ReadShared(string path)
    {
        if (!File.Exists(path)) return "";
        using (StreamReader sr = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return sr.ReadToEnd();
    }

    /// <summary>The repository folder (the tests run in tests/GalraRio.Tests/bin/Debug/net48).</summary>
    public static readonly string RepoDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

    public const string WcsUrl = WcsStandIn.Prefix;
    public const string MesUrl = MesStandIn.Prefix;
}
