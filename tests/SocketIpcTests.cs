using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TalroLin.IPC;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The socket channel between this program and the connection helper.
    /// </summary>
    public class SocketIpcTests
    {
        [Fact]
        public async Task BroadcastWhileClientsConnectDoesNotThrow()
        {
            var server = new SocketServer();
            var port = server.Listen();
            var clients = new List<TcpClient>();
            var connecting = Task.Run(() =>
            {
                for (var i = 0; i < 500; i++)
                {
                    var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, port);
                    lock (clients) clients.Add(client);
                }
            });
            try
            {
                while (!connecting.IsCompleted) server.BroadcastWrite("quit");
                await connecting;
            }
            finally
            {
                server.CloseChannel();
                lock (clients) clients.ForEach(c => c.Close());
            }
        }

        [Fact]
        public async Task ClientReturnsAndWritesWhileTheServerKeepsTheStreamOpen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 5000);
            listener.Start();
            try
            {
                var creating = Task.Run(() => new SocketClient());
                using (var server = listener.AcceptTcpClient())
                {
                    Assert.True(await Task.WhenAny(creating, Task.Delay(10000)) == creating, "the constructor did not return");
                    (await creating).Write("close jid@relay.example/pipe");
                    Assert.Equal("close jid@relay.example/pipe", new StreamReader(server.GetStream()).ReadLine());
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
