// A stand-in for the GC-100 box, not the device: a small TCP server on 127.0.0.1:4998 that keeps
// the box's state and answers the commands that GCConnect sends.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GC100
{
public class GC100
{
    const Int32 PORT_NUM = 4998;
    const Int32 CONNECTORS = 3;

    // The box's module types by module number, and each connector's state by "module:connector".
    private Dictionary<String, String> modules = new Dictionary<String, String> { { "2", "IR" }, { "3", "RELAY" } };
    private Dictionary<String, String> states = new Dictionary<String, String>();
    private String strMAC = "02-00-00-00-00-01";

    public GC100()
    {
        foreach (String strModule in modules.Keys)
        {
            for (Int32 i = 1; i <= CONNECTORS; i++)
            {
                states[strModule + ":" + i] = "0";
            }
        }
    }

    public static void Main()
    {
        new GC100().Start();
        Console.WriteLine("GC-100 stand-in listening on 127.0.0.1:{0}", PORT_NUM);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, PORT_NUM);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    private async Task Serve(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        Byte[] readBuffer = new Byte[1024];
        String strBuffer = "";
        Int32 iBytes;
        Int32 iEnd;

        while ((iBytes = await stream.ReadAsync(readBuffer, 0, readBuffer.Length)) > 0)
        {
            strBuffer += Encoding.ASCII.GetString(readBuffer, 0, iBytes);

            // Each command ends in a carriage return; each reply goes out in one write.
            while ((iEnd = strBuffer.IndexOf('\r')) >= 0)
            {
                Byte[] data = Encoding.ASCII.GetBytes(Answer(strBuffer.Substring(0, iEnd)) + "\r");
                strBuffer = strBuffer.Substring(iEnd + 1);
                await stream.WriteAsync(data, 0, data.Length);
            }
        }
        client.Close();
    }

    private String Answer(String strCommand)
    {
        String[] args = strCommand.Split(',');

        lock (states)
        {
            if (strCommand == "version")
            {
                return "version,0,4.0";
            }
            if (strCommand == "getdevices")
            {
                String strBuffer = "";
                foreach (KeyValuePair<String, String> module in modules)
                {
                    strBuffer += "device," + module.Key + "," + CONNECTORS + " " + module.Value + "\r";
                }
                return strBuffer + "endlistdevices";
            }
            if (strCommand == "getmac")
            {
                return "macaddress," + strMAC;
            }
            if (args[0] == "setmac" && args.Length == 2)
            {
                strMAC = args[1];
                return "macaddress," + strMAC;
            }
            if (args[0] == "setstate" && args.Length == 3 && Has(args[1], "RELAY") && (args[2] == "0" || args[2] == "1"))
            {
                states[args[1]] = args[2];
                return "state," + args[1] + "," + args[2];
            }
            if (args[0] == "getstate" && args.Length == 2 && Has(args[1], null))
            {
                return "state," + args[1] + "," + states[args[1]];
            }
            if (args[0] == "sendir" && args.Length > 3 && Has(args[1], "IR"))
            {
                return "completeir," + args[1] + "," + args[2];
            }
            return "unknowncommand";
        }
    }

    // True where the box has the connector "module:connector", on a module of the type given
    // (of any type where strType is null).
    private Boolean Has(String strAddr, String strType)
    {
        return states.ContainsKey(strAddr) && (strType == null || modules[strAddr.Split(':')[0]] == strType);
    }
}
}
