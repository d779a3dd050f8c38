/*
 * Runs the capture end to end: it starts monitoring, opens a real TCP connection on the bound
 * address and waits for the sent bytes to come back as a DataArrivedEventArgs. Other tests stop
 * the capture at awkward moments and drive the packet worker directly with a hand-filled queue.
 * One cancels or breaks the bind-address dialog to check that Start fails and asks again each
 * time.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SocketMonitor.Monitor;
using Xunit;

namespace SocketMonitor.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// A connection on the bound address; the client comes first.
        /// </summary>
        static TcpClient[] Connect(IPAddress ip)
        {
            // Port 0 lets the system pick a free port; the listener is stopped after the one
            // accept it is needed for.
            var listener = new TcpListener(ip, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(ip, ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient server = listener.AcceptTcpClient();
            listener.Stop();
            return new[] { client, server };
        }

        static DataArrivedEventArgs SendAndCapture(TcpClient client, BlockingCollection<DataArrivedEventArgs> arrived, string text)
        {
            byte[] payload = Encoding.ASCII.GetBytes(text);
            client.GetStream().Write(payload, 0, payload.Length);
            DataArrivedEventArgs e;
            // Captured packets that differ from the payload, such as other segments of the
            // connection, are skipped; each wait gives up after five seconds and fails the test.
            do
                Assert.True(arrived.TryTake(out e, 5000), "nothing captured");
            while (!e.Data.SequenceEqual(payload));
            return e;
        }

        [Fact]
        public void StartMonitor_captures_a_sent_payload_with_its_endpoints_and_owning_process()
        {
            App.FreshConfig();
            var arrived = new BlockingCollection<DataArrivedEventArgs>();
            Assert.True(Program.StartMonitor((s, e) => arrived.Add(e)));
            try
            {
                TcpClient[] pair = Connect(Program.rSck.BindIP);
                DataArrivedEventArgs e = SendAndCapture(pair[0], arrived, "captured payload");
                // The client sent, so its local endpoint is the source and the server's is the
                // destination.
                Assert.Equal(pair[0].Client.LocalEndPoint, e.Source);
                Assert.Equal(pair[1].Client.LocalEndPoint, e.Destination);
                // This test process owns both sockets, so the endpoint pair maps back to its id.
                Assert.Equal(Process.GetCurrentProcess().Id, Program.TCPport2Pid(e.Source, e.Destination));

                // A wakeup that finds nothing queued leaves the capture going.
                Thread.Sleep(300);
                // Signals the worker's wait handle with no packet queued; the capture that follows
                // shows the worker kept running.
                App.Get<EventWaitHandle>(Program.rSck, "_syncer").Set();
                Thread.Sleep(300);
                SendAndCapture(pair[0], arrived, "after a wakeup");
                pair[0].Close();
                pair[1].Close();
            }
            finally
            {
                // Stopping in finally keeps a failed assertion from leaving the capture running
                // for later tests.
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

        [Fact]
        public void Stop_while_a_packet_is_handed_on_lets_the_worker_end_cleanly()
        {
            App.FreshConfig();
            var sck = new RawSocket();
            var handing = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The handler reports that a packet is being handed on, then blocks until released,
            // holding the worker inside the call.
            sck.DataArrived += (s, e) => { handing.Set(); release.Wait(); };
            // The worker as Core starts it, with one packet queued and a socket that is never read.
            var queue = new System.Collections.Generic.Queue<byte[]>();
            queue.Enqueue(Packets.Segment("10.0.0.1", 1000, "10.0.0.2", 80, 1, Encoding.ASCII.GetBytes("x")));
            App.Set(sck, "_packCount", 1);
            App.Set(sck, "_socket", new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
            App.Set(sck, "_syncer", new EventWaitHandle(true, EventResetMode.ManualReset));
            Task worker = Task.Run(() => App.Call(sck, "DataProc", queue));

            Assert.True(handing.Wait(5000));
            // Disposing while the handler is blocked is the case under test; once released, the
            // worker must still return within five seconds.
            sck.Dispose();
            release.Set();
            Assert.True(worker.Wait(5000));
        }

        static void Ip(string args)
        {
            // Runs the iproute2 command and waits, so the address change is in place before the
            // test goes on.
            Process.Start("ip", args).WaitForExit();
        }

        [Fact]
        public void A_cancelled_or_failed_bind_fails_Start_and_lets_go_of_its_socket_so_the_next_Start_asks_again()
        {
            App.FreshConfig();
            var closed = new System.Collections.Generic.List<string>();
            bool gone = false;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // Every 100 ms, each open modal form is recorded by type name and cancelled, which
                // answers both the bind dialog and the failure message box.
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        closed.Add(f.GetType().Name);
                        f.DialogResult = DialogResult.Cancel;
                        if (gone && f is UI.BindIPFrm)
                        {
                            // The address goes away while the dialog is open, and is then chosen.
                            Ip("addr del 10.77.0.2/24 dev smv1");
                            App.Get<ListBox>(f, "lbIP").SelectedItem = IPAddress.Parse("10.77.0.2");
                            f.DialogResult = DialogResult.OK;
                        }
                    }
                };
                timer.Start();
                // Gives interface smv1 another IPv4 address, so Start has more than one to offer
                // and shows the dialog.
                Ip("addr add 10.77.0.2/24 dev smv1");
                try
                {
                    Assert.False(Program.StartMonitor((s, e) => { }));
                    Assert.Null(Program.rSck);
                    Assert.False(Program.StartMonitor((s, e) => { }));
                    // Starting a RawSocket directly shows only the dialog; the failure message box
                    // shows up in the record only for StartMonitor.
                    var sck = new RawSocket();
                    Assert.False(sck.Start());
                    Assert.False(sck.Start());
                    gone = true;
                    Assert.False(Program.StartMonitor((s, e) => { }));
                    Assert.Null(Program.rSck);
                }
                finally
                {
                    Ip("addr del 10.77.0.2/24 dev smv1");
                }
            }
            // Two StartMonitor calls give a dialog and a message each, and two Start calls give
            // one dialog each. The last StartMonitor gives a dialog answered OK on an address just
            // removed, then a message: eight forms in all.
            Assert.Equal(new[] { "BindIPFrm", "MessageBoxForm", "BindIPFrm", "MessageBoxForm", "BindIPFrm", "BindIPFrm", "BindIPFrm", "MessageBoxForm" }, closed);
        }
    }
}
