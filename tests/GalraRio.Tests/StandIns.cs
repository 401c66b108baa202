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

    public static void Start()
    {
        lock (typeof(StandIns))
        {
            if (mStarted) return;
            CabinetStandIn.Start();
            WcsStandIn.Start();
            MesStandIn.Start();
            KafkaStandIn.Start();
            SqlServerStandIn.Start();
            mStarted = true;
        }
    }
}
