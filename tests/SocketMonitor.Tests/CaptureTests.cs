using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SocketMonitor.Monitor;
using Xunit;

namespace SocketMonitor.Tests
{
    public class CaptureTests
    {
        [Fact]
        public void StartMonitor_captures_a_sent_payload_with_its_endpoints_and_owning_process()
        {
            App.FreshConfig();
            var arrived = new BlockingCollection<DataArrivedEventArgs>();
            Assert.True(Program.StartMonitor((s, e) => arrived.Add(e)));
            try
            {
                IPAddress ip = Program.rSck.BindIP;
                var listener = new TcpListener(ip, 0);
                listener.Start();
                using (var client = new TcpClient())
                {
                    client.Connect(ip, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (TcpClient server = listener.AcceptTcpClient())
                    {
                        byte[] payload = Encoding.ASCII.GetBytes("captured payload");
                        client.GetStream().Write(payload, 0, payload.Length);

                        DataArrivedEventArgs e;
                        do
                            Assert.True(arrived.TryTake(out e, 5000), "nothing captured");
                        while (!e.Data.SequenceEqual(payload));
                        Assert.Equal(client.Client.LocalEndPoint, e.Source);
                        Assert.Equal(server.Client.LocalEndPoint, e.Destination);
                        Assert.Equal(Process.GetCurrentProcess().Id, Program.TCPport2Pid(e.Source, e.Destination));
                    }
                }
                listener.Stop();
            }
            finally
            {
                Program.StopMonitor();
            }
            Assert.Null(Program.rSck);
        }
    }
}
