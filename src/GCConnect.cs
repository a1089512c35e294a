using System;
using System.Text;
using System.IO.Ports;
using System.Net.Sockets;

// Adapted to support GC-100 version 4.0 firmware (which requires carriage
// returns on all commands). 

// Port 15300 is not supported, use 4998 instead.



namespace GCConnect
{
public class GCConnect
{
    const Int32 READ_BUFFER_SIZE = 255;
    const Int32 PORT_NUM = 4998;
    const Int32 UI_CONNECTED = 1;
    const Int32 UI_DISCONNECTED = 0;

    private TcpClient tcpConn;
    Byte[] readBuffer = new Byte[READ_BUFFER_SIZE];

    private String strOutputBuffer = new String(' ', READ_BUFFER_SIZE);
    private String strLastCommandSent = new String(' ', 2048);

    public GCConnect()
    {
        strOutputBuffer = "";
        strLastCommandSent = "";
    }

    public void ClearOutputBuffer()
    {
        lock (readBuffer)
        {
            strOutputBuffer = "";
        }
    }

    public String GetResponseData()
    {
    	return strOutputBuffer;
    }

    public String GetLastCommandSent()
    {
        return strLastCommandSent;
    }

    public void DisconnectTcp()
    {
        // Throws if ConnectTcp never succeeded, since tcpConn is still null.
        tcpConn.Close();
    }

    public Boolean ConnectTcp(String strIPAddr)
    {
        ClearOutputBuffer();

        try
        {
            if (tcpConn != null)
            {
                tcpConn.Close();
            }
            tcpConn = new TcpClient(strIPAddr, PORT_NUM);
            // Starts the asynchronous receive loop at once, so replies pile up in strOutputBuffer
            // until ClearOutputBuffer is called.
            tcpConn.GetStream().BeginRead(readBuffer, 0, READ_BUFFER_SIZE, DoRead, null);
            return true;
        }
        catch (ArgumentNullException e)
        {
            Console.WriteLine("ArgumentNullException: {0}", e);
        }
        catch (SocketException e)
        {
            Console.WriteLine("SocketException: {0}", e);
        }

        return false;
    }
    
    private void DoRead(IAsyncResult ar)
    {
        try
        {
            Int32 iBytes = tcpConn.GetStream().EndRead(ar);

            // A zero-byte read means the remote side closed, so no further read is issued.
            if (iBytes < 1)
            {
                return;
            }

            // Drops the last received byte of a read when it is the reply's carriage return.
            String str = Encoding.ASCII.GetString(readBuffer, 0, readBuffer[iBytes - 1] == '\r' ? iBytes - 1 : iBytes);
            lock (readBuffer)
            {
                strOutputBuffer += str;
            }
            Console.WriteLine("Rcvd: {0}", str);
            
            // Re-arms the read so replies keep collecting.
            tcpConn.GetStream().BeginRead(readBuffer, 0, READ_BUFFER_SIZE, DoRead, null);
        }
        catch (Exception)
        {
        }
    }    

    private void SendData(String message)
    {
        // Translate the passed message into ASCII and store it as a Byte array.
        Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);

        // Requires a prior successful ConnectTcp.
        NetworkStream stream = tcpConn.GetStream();

        // Send the message to the connected TcpServer.
        stream.Write(data, 0, data.Length);

        Console.WriteLine("Sent: {0}", message);

        strLastCommandSent = message;
    }

    private void SendBytes(Byte[] data, Int32 numBytes)
    {
        NetworkStream stream = tcpConn.GetStream();

        // Send the message to the connected TcpServer.
        stream.Write(data, 0, numBytes);
    }


	public String SetRelay(Int32 iRelayNum, Boolean bCloseContact)
    {
        // Only relays 1 to 3 are accepted. Out-of-range numbers return an error string rather than
        // throwing.
        if (iRelayNum < 1 || iRelayNum > 3)
        {
            return "ERROR: Invalid relay number specified.";
        }

        String strBuffer = "";

        if (bCloseContact == true)
        {
            // The trailing carriage return is required by the box's firmware on every command. For
            // example, relay 2 closed sends "setstate,3:2,1\r".
            strBuffer = "setstate,3:" + iRelayNum + ",1" + "\r"; // Relays on module 3.
        }
        else
        {
            strBuffer = "setstate,3:" + iRelayNum + ",0" + "\r";
        }

        SendData(strBuffer);
        return "DONE.";
	}

    public void GetVersion()
    {
		String strBuffer = "version" + "\r";
        SendData(strBuffer);
    }
    
    public void GetDevices()
    {
		String strBuffer = "getdevices" + "\r";
        SendData(strBuffer);
    }
    
    public void GetMAC()
    {
		String strBuffer = "getmac" + "\r";
        SendData(strBuffer);
    }

    public void SetMAC(String strMAC)
    {
		String strBuffer = "setmac," + strMAC + "\r";
        SendData(strBuffer);
    }

    public void SendIR(Int32 module, Int32 connector, Int32 id, String strIRCmd)
    {
		// strIRCmd is appended as given, so it must already be in the comma-separated form the box
		// expects.
		String strBuffer = "sendir," + module +":" + connector + "," + id + "," + strIRCmd + "\r";
        SendData(strBuffer);
    }

    public void GetSensorState(Int32 module, Int32 connector)
    {
		String strBuffer = "getstate," + module + ":" + connector + "\r";
        SendData(strBuffer);
    }

}
}
