using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Each job of GCConnect against the GC-100 stand-in, which listens on the fixed port 4998, so the
// tests stay in this one class and run one after another.

namespace GCConnectTests
{
public class GCConnectTests
{
    /// <summary>
    /// Runs once, before the first test of the class. Start begins listening before it returns, so
    /// the connections that follow can succeed at once.
    /// </summary>
    static GCConnectTests()
    {
        new GC100.GC100().Start();
    }

    private static GCConnect.GCConnect Connect()
    {
        GCConnect.GCConnect gc = new GCConnect.GCConnect();
        Assert.True(gc.ConnectTcp("127.0.0.1"));
        return gc;
    }

    // Polls the collected replies for a few seconds at most.
    private static void AssertReplies(GCConnect.GCConnect gc, String strExpected)
    {
        // The loop ends on an exact match or after 3000 ms. The final assert then shows the actual
        // text, and any reply left over from an earlier command makes it fail.
        Stopwatch watch = Stopwatch.StartNew();
        while (gc.GetResponseData() != strExpected && watch.ElapsedMilliseconds < 3000)
        {
            Thread.Sleep(10);
        }
        Assert.Equal(strExpected, gc.GetResponseData());
    }

    [Fact]
    public void RepliesCollectUntilCleared()
    {
        GCConnect.GCConnect gc = Connect();
        gc.GetVersion();
        AssertReplies(gc, "version,0,4.0");
        gc.GetVersion();
        // The expected text shows that a reply's closing carriage return is not kept, so two
        // replies run together.
        AssertReplies(gc, "version,0,4.0version,0,4.0");
        gc.ClearOutputBuffer();
        Assert.Equal("", gc.GetResponseData());
        gc.DisconnectTcp();
    }

    [Fact]
    public void ReadingStopsWhenBoxCloses()
    {
        TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.3"), 4998);
        listener.Start();
        GCConnect.GCConnect gc = new GCConnect.GCConnect();
        Assert.True(gc.ConnectTcp("127.0.0.3"));
        listener.AcceptTcpClient().Close();
        listener.Stop();
        // Other work of the test host comes in bursts, so one quiet span of five is enough.
        Boolean bQuiet = false;
        for (Int32 i = 0; i < 5 && !bQuiet; i++)
        {
            TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(200);
            // A 200 ms span counts as quiet when it used less than 100 ms of processor time, that
            // is, under half a core. A read loop that kept spinning after the close would fail
            // this in every span.
            bQuiet = Process.GetCurrentProcess().TotalProcessorTime - cpu < TimeSpan.FromMilliseconds(100);
        }
        Assert.True(bQuiet);
        gc.DisconnectTcp();
    }

    [Fact]
    public void ConnectTcpFailsWithoutBox()
    {
        GCConnect.GCConnect gc = new GCConnect.GCConnect();
        Assert.False(gc.ConnectTcp("127.0.0.2"));
        Assert.False(gc.ConnectTcp(null));
    }

    [Fact]
    public void SetRelaySetsStateAndRejectsInvalidRelay()
    {
        GCConnect.GCConnect gc = Connect();
        Assert.Equal("DONE.", gc.SetRelay(2, true));
        Assert.Equal("setstate,3:2,1\r", gc.GetLastCommandSent());
        AssertReplies(gc, "state,3:2,1");
        gc.ClearOutputBuffer();
        gc.GetSensorState(3, 2);
        AssertReplies(gc, "state,3:2,1");
        gc.ClearOutputBuffer();
        gc.SetRelay(2, false);
        AssertReplies(gc, "state,3:2,0");

        // Relay numbers 0 and 4 are rejected without sending anything, so the last command stays
        // the one from the earlier SetRelay(2, false).
        Assert.Equal("ERROR: Invalid relay number specified.", gc.SetRelay(0, true));
        Assert.Equal("ERROR: Invalid relay number specified.", gc.SetRelay(4, true));
        Assert.Equal("setstate,3:2,0\r", gc.GetLastCommandSent());
        gc.DisconnectTcp();
    }

    [Fact]
    public void SendIRSendsCode()
    {
        GCConnect.GCConnect gc = Connect();
        gc.SendIR(2, 1, 7, "40000,1,1,96,24,48,24");
        // The module and connector are joined by a colon, followed by the id and then the code
        // unchanged.
        Assert.Equal("sendir,2:1,7,40000,1,1,96,24,48,24\r", gc.GetLastCommandSent());
        AssertReplies(gc, "completeir,2:1,7");
        gc.DisconnectTcp();
    }

    [Fact]
    public void QueriesAnswerDevicesAndMAC()
    {
        GCConnect.GCConnect gc = Connect();
        gc.GetDevices();
        // Carriage returns between the lines of a multi-line reply are kept; only the closing one
        // is dropped.
        AssertReplies(gc, "device,2,3 IR\rdevice,3,3 RELAY\rendlistdevices");
        gc.ClearOutputBuffer();
        // This changes the shared server's MAC address for the rest of the run.
        gc.SetMAC("02-00-00-00-00-02");
        AssertReplies(gc, "macaddress,02-00-00-00-00-02");
        gc.ClearOutputBuffer();
        gc.GetMAC();
        AssertReplies(gc, "macaddress,02-00-00-00-00-02");
        gc.DisconnectTcp();
    }
}
}
