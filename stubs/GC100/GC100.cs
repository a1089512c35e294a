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
    // The box's module types, and each connector's state by "module:connector".
    private Dictionary<String, String> modules = new Dictionary<String, String> { { "2", "IR" }, { "3", "RELAY" } };
    private Dictionary<String, String> states = new Dictionary<String, String>
        { { "2:1", "0" }, { "2:2", "0" }, { "2:3", "0" }, { "3:1", "0" }, { "3:2", "0" }, { "3:3", "0" } };
    private String strMAC = "02-00-00-00-00-01";

    public static void Main()
    {
        new GC100().Start();
        Console.WriteLine("GC-100 stand-in listening on 127.0.0.1:4998");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 4998);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        });
    }

    private void Serve(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        Byte[] readBuffer = new Byte[1024];
        String strBuffer = "";
        Int32 iBytes;
        Int32 iEnd;

        while ((iBytes = stream.Read(readBuffer, 0, readBuffer.Length)) > 0)
        {
            strBuffer += Encoding.ASCII.GetString(readBuffer, 0, iBytes);
            while ((iEnd = strBuffer.IndexOf('\r')) >= 0)
            {
                Byte[] data = Encoding.ASCII.GetBytes(Answer(strBuffer.Substring(0, iEnd)) + "\r");
                strBuffer = strBuffer.Substring(iEnd + 1);
                stream.Write(data, 0, data.Length);
            }
        }
        client.Close();
    }

    private String Answer(String strCommand)
    {
        String[] args = strCommand.Split(',');

        lock (states)
        {
            // The type of the module that holds the connector args[1], or null where the box lacks it.
            String strType = args.Length > 1 && states.ContainsKey(args[1]) ? modules[args[1].Substring(0, 1)] : null;

            if (strCommand == "version")
            {
                return "version,0,4.0";
            }
            if (strCommand == "getdevices")
            {
                String strBuffer = "";
                foreach (KeyValuePair<String, String> module in modules)
                {
                    strBuffer += "device," + module.Key + ",3 " + module.Value + "\r";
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
            if (args[0] == "setstate" && args.Length == 3 && strType == "RELAY" && (args[2] == "0" || args[2] == "1"))
            {
                states[args[1]] = args[2];
                return "state," + args[1] + "," + args[2];
            }
            if (args[0] == "getstate" && args.Length == 2 && strType != null)
            {
                return "state," + args[1] + "," + states[args[1]];
            }
            if (args[0] == "sendir" && args.Length > 3 && strType == "IR")
            {
                return "completeir," + args[1] + "," + args[2];
            }
            return "unknowncommand";
        }
    }
}
}
