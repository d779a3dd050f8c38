/*
 * Drives the main form as a user would, without a live capture. Each test resets the configuration
 * and shows the form. It then feeds packets from Packets.Arrived straight into the form's private
 * arrival handler and clicks context-menu items. Finally it checks the list rows, the private
 * packet list and the detail boxes. Dispose clears Program.rSck because one test sets it, and that
 * value would otherwise reach the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using SocketMonitor.Filter;
using SocketMonitor.Monitor;
using Xunit;

namespace SocketMonitor.Tests
{
    public class MainFrmTests : IDisposable
    {
        readonly MainFrm frm = new MainFrm();
        readonly ListView lv;

        public MainFrmTests()
        {
            App.FreshConfig();
            frm.Show();
            lv = Find<ListView>("lv");
        }

        public void Dispose()
        {
            Program.rSck = null;
            frm.Dispose();
        }

        T Find<T>(string name) where T : Control
        {
            // Searches nested controls too and takes the first match; a missing name throws
            // IndexOutOfRangeException.
            return (T)frm.Controls.Find(name, true)[0];
        }

        List<DataArrivedEventArgs> Stored
        {
            // The form's private packet list, which the tests expect to stay in the same order as
            // the list view's rows.
            get { return App.Get<List<DataArrivedEventArgs>>(frm, "packet"); }
        }

        void Arrive(DataArrivedEventArgs e)
        {
            // Calls the private handler directly with a fresh, unbound RawSocket as sender, so no
            // capture runs.
            App.Call(frm, "Sock_OnDataArrive", new RawSocket(), e);
        }

        void Select(params int[] rows)
        {
            lv.SelectedItems.Clear();
            foreach (int i in rows)
                lv.Items[i].Selected = true;
        }

        void Menu(string item)
        {
            lv.ContextMenuStrip.Items[item].PerformClick();
        }

        static byte[] Text(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        [Fact]
        public void An_arriving_packet_is_listed_with_its_process_and_shown_in_hex_and_text()
        {
            // Port 0 lets the system pick a free port; while the listener holds it, this process
            // owns the packet's source endpoint and fills the process column.
            var listener = new TcpListener(IPAddress.Parse("10.77.0.1"), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // 16 ASCII bytes plus 4 others give the 20 in the length column and a second hex line
            // at offset 0010.
            byte[] payload = Text("GET / HTTP/1.1\r\n").Concat(new byte[] { 0x00, 0x9F, 0x7E, 0x20 }).ToArray();
            DataArrivedEventArgs e = Packets.Arrived("10.77.0.1", port, "10.77.0.9", 40000, 1, payload);
            Arrive(e);
            listener.Stop();

            Assert.Equal(new[] { "10.77.0.1", port.ToString(), "10.77.0.9", "40000", "20", Process.GetCurrentProcess().ProcessName, e.Time.ToString("HH:mm:ss.fff") },
                lv.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Select(0);
            // Sixteen bytes per line, an extra space after the eighth, a space after every byte,
            // and lines joined by CRLF.
            Assert.Equal("0000 47 45 54 20 2F 20 48 54  54 50 2F 31 2E 31 0D 0A \r\n0010 00 9F 7E 20 ", Find<TextBox>("txtHex").Text);
            // 0x00 and 0x9F show as dots, while 0x7E, 0x20 and the CR LF pass through.
            Assert.Equal("GET / HTTP/1.1\r\n..~ ", Find<TextBox>("txtStr").Text);

            Config cfg = Config.Defualt;
            // With an enabled process filter naming only curl, the next packet is neither listed
            // nor stored.
            cfg.Process = new DisableListT<ProcessFilterSetting>(new[] { new ProcessFilterSetting { Name = "curl", Enable = true } }) { Enable = true };
            cfg.Apply();
            Arrive(Packets.Arrived("10.0.0.1", 1000, "10.0.0.2", 80, 1, payload));
            Assert.Equal(1, lv.Items.Count);
            Assert.Single(Stored);
        }

        [Fact]
        public void Select_connection_delete_and_clear_keep_rows_and_packets_aligned()
        {
            Arrive(Packets.Arrived("10.0.0.1", 1000, "10.0.0.2", 80, 1, Text("a")));
            Arrive(Packets.Arrived("10.0.0.3", 1000, "10.0.0.4", 80, 1, Text("b")));
            Arrive(Packets.Arrived("10.0.0.2", 80, "10.0.0.1", 1000, 1, Text("c")));
            Arrive(Packets.Arrived("10.0.0.1", 1001, "10.0.0.2", 80, 1, Text("d")));
            Arrive(Packets.Arrived("10.0.0.1", 1000, "10.0.0.2", 80, 2, Text("e")));

            Select(2);
            Menu("tsmSelectPipe");
            // Both directions of the selected row's endpoint pair are picked; row 3 is left out
            // because its port differs.
            Assert.Equal(new[] { 0, 2, 4 }, lv.SelectedIndices.Cast<int>().OrderBy(i => i));

            Menu("tsmDelete");
            // Deleting rows 0, 2 and 4 drops packets a, c and e too, so rows and packets still
            // match.
            Assert.Equal(new[] { "10.0.0.3", "10.0.0.1" }, lv.Items.Cast<ListViewItem>().Select(r => r.Text));
            Assert.Equal(new[] { "b", "d" }, Stored.Select(p => Encoding.ASCII.GetString(p.Data)));

            Menu("tsmClear");
            Assert.Equal(0, lv.Items.Count);
            Assert.Empty(Stored);
        }

        [Fact]
        public void Exclude_IP_adds_or_reenables_the_far_end_and_applies_it()
        {
            // The bound address marks which end of a row is local; the other end is the one
            // excluded.
            Program.rSck = App.BoundSocket("10.77.0.1");
            uint far = Helper.IP2UInt(IPAddress.Parse("10.0.0.5"));
            Func<bool> farPasses = () => FilterProc.IPFilter(new IPPackage(Packets.Segment("10.0.0.5", 80, "10.77.0.1", 5000, 1, Text("x"))));
            Arrive(Packets.Arrived("10.77.0.1", 5000, "10.0.0.5", 80, 1, Text("out")));
            Arrive(Packets.Arrived("10.0.0.5", 80, "10.77.0.1", 5000, 1, Text("in")));

            Select(0);
            // Row 0 is outgoing, so its far end is the destination, 10.0.0.5.
            Menu("tsmNoIP");
            Config cfg = Config.Defualt;
            IPFilterSetting entry = cfg.EliminateIPs.Data.Single();
            Assert.Equal(far, entry.IPaddress);
            Assert.True(entry.Enable);
            // The new entry is enabled, but the fresh configuration's list is not, so the packet
            // still passes.
            Assert.True(farPasses());

            cfg.EliminateIPs.Enable = true;
            entry.Enable = false;
            cfg.Apply();
            Assert.True(farPasses());
            Select(1);
            // Row 1 is incoming, so its far end is the source. The existing entry is enabled again
            // rather than added twice, and the menu applies the change itself.
            Menu("tsmNoIP");
            Assert.Same(entry, cfg.EliminateIPs.Data.Single());
            Assert.True(entry.Enable);
            Assert.False(farPasses());
        }

        [Fact]
        public void Connection_window_sorts_each_direction_merges_neighbours_and_shows_ascii()
        {
            // The first two packets reach the same direction out of sequence order; the third is
            // another connection and the fourth runs the other way.
            Arrive(Packets.Arrived("10.0.0.1", 1000, "10.0.0.2", 80, 200, Text("world")));
            Arrive(Packets.Arrived("10.0.0.1", 1000, "10.0.0.2", 80, 100, Text("hello ")));
            Arrive(Packets.Arrived("10.0.0.3", 1000, "10.0.0.4", 80, 1, Text("other")));
            Arrive(Packets.Arrived("10.0.0.2", 80, "10.0.0.1", 1000, 7, new byte[] { 1, (byte)'o', (byte)'k', 13, 10 }));

            Select(0);
            Menu("tsmContent");
            // The window the menu item opened is the last open ConnectFrm; using closes it
            // afterwards.
            using (var cf = Application.OpenForms.OfType<UI.ConnectFrm>().Last())
            {
                var lbCnt = (ListBox)cf.Controls.Find("lbCnt", true)[0];
                var txtString = (TextBox)cf.Controls.Find("txtString", true)[0];
                // The other connection's packet is left out, and each direction is listed by
                // sequence number.
                Assert.Equal(new uint[] { 100, 200, 7 }, lbCnt.Items.Cast<DataArrivedEventArgs>().Select(p => p.SequenceNumber));

                lbCnt.ClearSelected();
                lbCnt.SelectedIndex = 1;
                // With chkContiune checked, selecting a packet also selects its same-direction
                // neighbour, and the text joins both payloads.
                Assert.Equal(new[] { 0, 1 }, lbCnt.SelectedIndices.Cast<int>().OrderBy(i => i));
                Assert.Equal("hello world", txtString.Text);

                ((CheckBox)cf.Controls.Find("chkContiune", true)[0]).Checked = false;
                // With the box unchecked, only the chosen packet shows: byte 1 becomes a dot and
                // CR LF is kept.
                lbCnt.ClearSelected();
                lbCnt.SelectedIndex = 2;
                Assert.Equal(".ok\r\n", txtString.Text);
            }
        }
    }
}
