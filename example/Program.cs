/*
 * Opens a TCP connection, sends a fixed sequence of queries and settings with a pause after most
 * of them, then prints all collected replies and the last command text; it returns 1 only when the
 * connection fails.
 */
using System;
using System.Threading;

// Drives each job of GCConnect once against the GC-100 at the address given (this machine when
// none is given).

namespace Example
{
public class Program
{
    /// <summary>
    /// Milliseconds paused after a command, so its reply can arrive before the collected text is
    /// read at the end.
    /// </summary>
    const Int32 WAIT_MS = 300;

    public static Int32 Main(String[] args)
    {
        String strIPAddr = args.Length > 0 ? args[0] : "127.0.0.1";
        GCConnect.GCConnect gc = new GCConnect.GCConnect();

        if (!gc.ConnectTcp(strIPAddr))
        {
            Console.WriteLine("Could not connect to the GC-100 at {0}.", strIPAddr);
            return 1;
        }

        gc.GetVersion();
        Thread.Sleep(WAIT_MS);
        gc.GetDevices();
        Thread.Sleep(WAIT_MS);
        gc.GetMAC();
        Thread.Sleep(WAIT_MS);
        gc.SetMAC("02-00-00-00-00-02");
        Thread.Sleep(WAIT_MS);
        Console.WriteLine("SetRelay(2, true): {0}", gc.SetRelay(2, true));
        Thread.Sleep(WAIT_MS);
        // The tests expect relay 4 to give an error text without sending any command.
        Console.WriteLine("SetRelay(4, true): {0}", gc.SetRelay(4, true));
        gc.GetSensorState(3, 2);
        Thread.Sleep(WAIT_MS);
        gc.SendIR(2, 1, 1, "40000,1,1,96,24,48,24");
        Thread.Sleep(WAIT_MS);

        // Carriage returns inside the collected text become line breaks, so every part stays
        // visible on the console.
        Console.WriteLine("Replies: {0}", gc.GetResponseData().Replace("\r", "\n"));
        Console.WriteLine("Last command sent: {0}", gc.GetLastCommandSent());
        gc.DisconnectTcp();
        return 0;
    }
}
}
