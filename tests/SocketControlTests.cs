using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class SocketControlTests
{
    /// <summary>
    /// Waits up to three seconds for the client under test to connect, and fails the test
    /// otherwise.
    /// </summary>
    static TcpClient Accept(TcpListener server)
    {
        Task<TcpClient> accepted = server.AcceptTcpClientAsync();
        Assert.True(accepted.Wait(3000), "no connection");
        return accepted.Result;
    }

    /// <summary>
    /// Dequeues the first entry, so dataQueue must be empty beforehand for the comparison to hold.
    /// </summary>
    static void Says(TcpClient connection, string text)
    {
        connection.GetStream().Write(Encoding.UTF8.GetBytes(text));
        Assert.True(SpinWait.SpinUntil(() => SocketControl.GetInstance().dataQueue.Count > 0, 2000));
        Assert.Equal(text, SocketControl.GetInstance().dataQueue.Dequeue());
    }

    [Fact]
    public void ConnectsWhenTheServerIsUpReconnectsAfterADropAndQuits()
    {
        // Port 0 lets the system choose a free port; stopping the listener leaves nothing there,
        // so early connect attempts find no server.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        int port = ((IPEndPoint)server.LocalEndpoint).Port;
        server.Stop();
        SocketControl.GetInstance().StartConnect("127.0.0.1", port);
        // Gives the client time to try before the server starts.
        Thread.Sleep(700);
        server = new TcpListener(IPAddress.Loopback, port);
        server.Start();
        try
        {
            using (TcpClient first = Accept(server))
            {
                Says(first, "hello");
            }
            // Accepting again after the first connection closes shows the client reconnected.
            using (TcpClient second = Accept(server))
            {
                Says(second, "again");
                SocketControl.GetInstance().SocketQuit();
                second.GetStream().ReadTimeout = 2000;
                // A read of 0 bytes means the client closed its end.
                Assert.Equal(0, second.GetStream().Read(new byte[16]));
            }
            Thread.Sleep(1200);
            // Nothing pending after the wait shows quitting stops reconnection.
            Assert.False(server.Pending());
        }
        finally
        {
            server.Stop();
        }
    }
}
