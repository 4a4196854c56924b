/*
 * A single TCP client connects to a host and port on a background thread, retrying every 500 ms
 * until it succeeds. It then starts a receive thread that decodes each received chunk of up to
 * 1024 bytes as UTF-8 and enqueues it in dataQueue for the main program to drain. A failed receive
 * or closed connection ends that thread and, unless SocketQuit cleared the connected flag first,
 * reconnects and starts a new receive thread. StartConnect begins the cycle and SocketQuit stops
 * it.
 */
using System.IO;
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class SocketControl
{
    private static SocketControl instance = null;
    Socket m_clientSocket;
    /// <summary>
    /// Set only once Connect succeeds and cleared by SocketQuit; it decides whether a receive
    /// failure reconnects, while isConnected reports the socket's own state.
    /// </summary>
    private bool _isConnected = false;
    public bool isConnected
    {
        get
        {
            if (m_clientSocket != null)
            {
                return m_clientSocket.Connected;
            }
            return false;
        }
    }
    string ipAddress = "127.0.0.1";
    int port = 8888;
    //字符串数组
    public Queue dataQueue = new Queue();

    /// <summary>
    /// Created on first call; every later call returns the same object.
    /// </summary>
    public static SocketControl GetInstance()
    {
        if (instance == null)
        {
            instance = new SocketControl();
        }
        return instance;
    }

    /// <summary>
    /// SocketQuit runs first so any previous socket is closed and its receive thread will not
    /// reconnect; the connect thread is a background thread and does not keep the process alive.
    /// </summary>
    public void StartConnect(string ipAddress = "127.0.0.1", int port = 8888)
    {
        this.ipAddress = ipAddress;
        this.port = port;
        SocketQuit();

        //开启一个线程连接，必须的，否则主线程卡死
        Thread connectThread = new Thread(new ThreadStart(SocketConnect));
        connectThread.IsBackground = true;
        connectThread.Start();
    }

    public void SocketConnect()
    {
        while (!_isConnected)
        {
            try
            {
                // A new socket for each try: a socket that failed to connect, or was closed, can't be used again.
                m_clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //此处不能将IP地址写死
                IPAddress ip = IPAddress.Parse(ipAddress);
                IPEndPoint point = new IPEndPoint(ip, port);
                m_clientSocket.Connect(point);
                _isConnected = true;
            }
            catch
            {
                _isConnected = false;
                m_clientSocket.Close();
            }
            // The 500 ms pause also follows a success, before the receive thread starts.
            Thread.Sleep(500);
        }

        //每次链接成功启动一个线程不断的接收服务器发送的信息，并且存入字符串缓存队列
        Thread receiveThread = new Thread(ReceiveMessage);
        receiveThread.Start();
     
    }

    //服务器返回信息处理函数
    private void ReceiveMessage()
    {
        bool goOn = true;
        while (goOn)
        {
            try
            {
                byte[] message = new byte[1024];
                // Receive blocks until data arrives; each call's bytes become one queue entry, so
                // text the server sent in one write may arrive split or merged.
                int putLen = m_clientSocket.Receive(message);

                //假设服务器返回的数据为: abcd (utf-8 编码)
                //putLen = 4
                //buffer = 97 98 99 100 0 0 0 0 0 0 0 ....

                //将数据转换为utf8编码的字符串
                string cliendRecMsg = Encoding.UTF8.GetString(message, 0, putLen);

                //把消息存进队列；读到0字节表示服务器已断开
                if (putLen > 0)
                {
                    dataQueue.Enqueue(cliendRecMsg);
                }
                else
                {
                    // Zero bytes means the server closed the connection; throwing sends it down
                    // the same reconnect path as a socket error.
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

            }
            catch
            {
                goOn = false;
                //连接错误，需要重连；SocketQuit 主动断开时不重连
                if (_isConnected)
                {
                    // The reconnect runs on this thread, which ends once SocketConnect has
                    // connected and started a new receive thread.
                    SocketQuit();
                    SocketConnect();
                }
            }
        }
    }

    public void SocketQuit()
    {
        _isConnected = false;
        if (m_clientSocket != null)
        {
            if (m_clientSocket.Connected)
            {
                try
                {
                    m_clientSocket.Shutdown(SocketShutdown.Both);
                    m_clientSocket.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SocketQuit:" + ex);
                }
            }
            m_clientSocket.Close();
        }
    }


}
