using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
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

        [Fact]
        public void Stop_before_anything_arrived_ends_the_capture()
        {
            App.FreshConfig();
            Assert.True(Program.StartMonitor((s, e) => { }));
            Program.StopMonitor();
            Assert.Null(Program.rSck);
        }

        static void Ip(string args)
        {
            Process.Start("ip", args).WaitForExit();
        }

        [Fact]
        public void A_cancelled_bind_fails_Start_and_lets_go_of_its_socket_so_the_next_Start_asks_again()
        {
            App.FreshConfig();
            var closed = new System.Collections.Generic.List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        closed.Add(f.GetType().Name);
                        f.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                Ip("addr add 10.77.0.2/24 dev smv1");
                try
                {
                    Assert.False(Program.StartMonitor((s, e) => { }));
                    Assert.Null(Program.rSck);
                    Assert.False(Program.StartMonitor((s, e) => { }));
                }
                finally
                {
                    Ip("addr del 10.77.0.2/24 dev smv1");
                }
            }
            Assert.Equal(new[] { "BindIPFrm", "MessageBoxForm", "BindIPFrm", "MessageBoxForm" }, closed);
        }
    }
}
