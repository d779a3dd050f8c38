/*
 * Drives the packet filters through the config: lists are set and applied, saved and reloaded, or
 * entered through the filter dialog, and the result is read off synthetic packets. IP checks run
 * FilterProc.IPFilter on a segment from port 1000 to 2000. Port checks read Discard from a built
 * TCP package, and process checks call ProcessNameFilter by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using SocketMonitor.Filter;
using SocketMonitor.Monitor;
using SocketMonitor.UI;
using Xunit;

namespace SocketMonitor.Tests
{
    public class FilterTests
    {
        static readonly byte[] Hello = Encoding.ASCII.GetBytes("hello");

        static IPFilterSetting IP(string ip, bool enable = true)
        {
            // Stores the address in the numeric form that IPFilterSetting keeps, via
            // Helper.IP2UInt.
            return new IPFilterSetting { IPaddress = Helper.IP2UInt(IPAddress.Parse(ip)), Enable = enable };
        }

        static bool Passes(string src, string dst)
        {
            return FilterProc.IPFilter(new IPPackage(Packets.Segment(src, 1000, dst, 2000, 1, Hello)));
        }

        static bool PortPasses(int sport, int dport)
        {
            return !((IFilterable)Packets.Tcp(Packets.Segment("10.0.0.1", sport, "10.0.0.2", dport, 1, Hello))).Discard;
        }

        [Fact]
        public void Applied_config_keeps_and_drops_packets_by_ip_excluded_ip_port_and_process()
        {
            Config cfg = App.FreshConfig();
            // A fresh config filters nothing.
            Assert.True(Passes("10.0.0.9", "10.0.0.8"));

            cfg.IPs = new DisableListT<IPFilterSetting>(new[] { IP("10.0.0.1"), IP("10.0.0.3"), IP("10.0.0.4", false) }) { Enable = true };
            cfg.EliminateIPs = new DisableListT<IPFilterSetting>(new[] { IP("10.0.0.3") }) { Enable = true };
            cfg.Ports = new DisableListT<PortFilterSeting>(new[] { new PortFilterSeting { port = 80, Enable = true }, new PortFilterSeting { port = 81 } }) { Enable = true };
            cfg.Process = new DisableListT<ProcessFilterSetting>(new[] { new ProcessFilterSetting { Name = "curl", Enable = true } }) { Enable = true };
            cfg.Apply();

            Assert.True(Passes("10.0.0.9", "10.0.0.1"));
            Assert.False(Passes("10.0.0.9", "10.0.0.2"));
            Assert.False(Passes("10.0.0.1", "10.0.0.3"));
            Assert.False(Passes("10.0.0.4", "10.0.0.9"));
            // Port 80 matches at either end; port 81's entry was left with Enable false, so it
            // drops.
            Assert.True(PortPasses(80, 5000));
            Assert.True(PortPasses(5000, 80));
            Assert.False(PortPasses(81, 5000));
            Assert.True(FilterProc.ProcessNameFilter("curl"));
            Assert.False(FilterProc.ProcessNameFilter("wget"));

            // Turning each list off lets everything through while its entries stay in place.
            cfg.IPs.Enable = false;
            cfg.EliminateIPs.Enable = false;
            cfg.Ports.Enable = false;
            cfg.Process.Enable = false;
            cfg.Apply();
            Assert.True(Passes("10.0.0.3", "10.0.0.2"));
            Assert.True(PortPasses(81, 5000));
            Assert.True(FilterProc.ProcessNameFilter("wget"));
        }

        [Fact]
        public void Saved_config_is_read_back_on_the_next_start_even_over_a_longer_file()
        {
            Config cfg = App.FreshConfig();
            // Fifty entries make the first file longer than the second, so any leftover bytes
            // would break the read.
            cfg.IPs = new DisableListT<IPFilterSetting>(Enumerable.Range(1, 50).Select(i => IP("10.0.1." + i)).ToArray()) { Enable = true };
            cfg.Save();
            cfg.IPs = new DisableListT<IPFilterSetting>(new[] { IP("10.0.0.1") }) { Enable = true };
            cfg.Ports = new DisableListT<PortFilterSeting>(new[] { new PortFilterSeting { port = 8080, Enable = true } }) { Enable = true };
            cfg.Save();

            // A separate instance read from the file; the IP check after it shows that loading
            // alone puts the saved list into effect.
            Config read = App.ReloadConfig();
            Assert.NotSame(cfg, read);
            Assert.True(read.IPs.Enable);
            Assert.Equal(new[] { Helper.IP2UInt(IPAddress.Parse("10.0.0.1")) }, read.IPs.Data.Select(s => s.IPaddress));
            Assert.Equal((ushort)8080, read.Ports.Data.Single().port);
            Assert.False(Passes("10.0.0.2", "10.0.0.3"));
        }

        [Fact]
        public void Filter_dialog_OK_saves_what_was_entered_and_applies_it()
        {
            App.FreshConfig();
            using (var frm = new filterFrm())
            {
                frm.Show();
                // The IP panel keeps the fresh config's list, so only the exclusion, process and
                // port filters change.
                frm.ucEliminateIPs.SetData(new DisableListT<IPFilterSetting>(new[] { IP("10.0.0.7") }) { Enable = true });
                frm.ucProcess.SetData(new DisableListT<ProcessFilterSetting>(new[] { new ProcessFilterSetting { Name = "curl", Enable = true } }) { Enable = true });
                // A row with no Enable value, saved as an enabled entry for port 443.
                frm.ports.Rows.Add(null, (ushort)443);
                frm.chkPorts.Checked = true;
                frm.btOK.PerformClick();
                Assert.Equal(System.Windows.Forms.DialogResult.OK, frm.DialogResult);
            }

            // OK wrote the file; the reloaded config then shows what the dialog held.
            Assert.True(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "config.json"));
            Config read = App.ReloadConfig();
            Assert.Equal("curl", read.Process.Data.Single().Name);
            Assert.False(Passes("10.0.0.7", "10.0.0.1"));
            Assert.True(PortPasses(443, 5000));
            Assert.False(PortPasses(80, 5000));
            Assert.False(FilterProc.ProcessNameFilter("wget"));
        }

        [Fact]
        public void A_name_resolving_to_an_address_already_listed_twice_joins_the_first_entry()
        {
            App.FreshConfig();
            using (var frm = new filterFrm())
            {
                frm.Show();
                var rows = App.Get<System.Data.DataTable>(frm.ucIPs, "dt").Rows;
                rows.Add(true, null, "localhost");
                rows.Add(true, "loop", "127.0.0.1");
                rows.Add(true, null, "localhost");
                Assert.Equal(new[] { "localhost", "loop" }, frm.ucIPs.GetData().Data.Select(s => s.Description));
            }
        }

        /// <summary>
        /// A press on the new row's cell, delivered to the grid as a click is, then a value
        /// entered into the row that Mono's grid makes current.
        /// </summary>
        static void Type(DataGridView grid, string column, object value)
        {
            // The cell's rectangle exists only while the grid is displayed; pressing 5 px inside
            // keeps the press off its border.
            System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns[column].Index, grid.NewRowIndex, false);
            App.Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
            grid.CurrentRow.Cells[column].Value = value;
        }

        [Fact]
        public void An_address_and_a_port_typed_into_new_rows_are_saved_by_OK()
        {
            App.FreshConfig();
            using (var frm = new filterFrm())
            {
                // The work runs in Shown so both grids are laid out, and PerformClick ends the
                // ShowDialog call, which would otherwise block.
                frm.Shown += (s, e) =>
                {
                    Type(App.Get<DataGridView>(frm.ucIPs, "dgView"), "txtIP", "10.1.2.3");
                    App.Get<CheckBox>(frm.ucIPs, "chkEnable").Checked = true;
                    // Tab 2 is the ports page, the third one added; selecting it displays dgPorts
                    // so its cells can be pressed.
                    App.Get<TabControl>(frm, "tabFilter").SelectedIndex = 2;
                    Type(App.Get<DataGridView>(frm, "dgPorts"), "port", (ushort)8080);
                    frm.chkPorts.Checked = true;
                    frm.btOK.PerformClick();
                };
                frm.ShowDialog();
            }

            Config read = App.ReloadConfig();
            Assert.Equal("10.1.2.3", new IPAddress(read.IPs.Data.Single().IPaddress).ToString());
            Assert.Equal((ushort)8080, read.Ports.Data.Single().port);
            Assert.True(Passes("10.0.0.9", "10.1.2.3"));
            Assert.False(Passes("10.0.0.9", "10.0.0.8"));
            Assert.True(PortPasses(8080, 5000));
            Assert.False(PortPasses(80, 5000));
        }
    }
}
