/*
 * Receives UDP datagrams on one port through a single shared instance. StartConnect closes any
 * earlier socket, binds a new one and starts a background thread that decodes each datagram as
 * UTF-8 and enqueues it on the synchronized dataQueue for the main thread. UDPClose ends that
 * thread by closing its socket. SendUdp sends one datagram from a short-lived client.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Lazy singleton UDP listener; a background thread queues each datagram as text for the main
/// thread.
/// </summary>
public class UDPManager
{
    private static UDPManager instance = null;
    UdpClient udpClient;
    //字符串队列，线程安全
    public Queue dataQueue = Queue.Synchronized(new Queue());

    public static UDPManager GetInstance()
    {
        if (instance == null)
        {
            instance = new UDPManager();
        }
        return instance;
    }

    public void StartConnect(int port)
    {
        UDPClose();
        // The thread receives on its own local client. After a later StartConnect replaces
        // udpClient, the old thread still ends when its own socket is closed instead of reading
        // the new one.
        UdpClient client = new UdpClient(port);
        udpClient = client;

        //开启一个线程接收，否则主线程卡死
        Thread receiveThread = new Thread(() => ReceiveMessage(client));
        receiveThread.IsBackground = true;
        receiveThread.Start();
    }

    private void ReceiveMessage(UdpClient client)
    {
        IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
        // Any exception ends the loop silently, including the one Receive throws when the socket
        // is closed.
        try
        {
            while (true)
            {
                byte[] message = client.Receive(ref remote);
                dataQueue.Enqueue(Encoding.UTF8.GetString(message));
            }
        }
        catch
        {
            // UDPClose closed the client.
        }
    }

    public void UDPClose()
    {
        if (udpClient != null)
        {
            udpClient.Close();
            udpClient = null;
        }
    }

    public static void SendUdp(int port, string ip, string text)
    {
        using (UdpClient client = new UdpClient())
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // The client is disposed right after this single send.
            client.Send(data, data.Length, ip, port);
        }
    }
}
