/*
 * Main window of the capture tool. Start toggles a raw socket monitor held by Program, and each
 * arriving packet is marshalled onto the UI thread, tagged with its owning process name, filtered,
 * and appended to both the list view and the packet list. List rows and packet entries stay
 * index-aligned: add, delete and clear touch both, and selection handlers index packet by row
 * index. Selecting a row renders a hex dump and a text view; context menu items select or show
 * every packet of the same connection in either direction, or add a remote IP to the exclusion
 * config.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.Threading;
using SocketMonitor.Monitor;
using SocketMonitor.UI;
using SocketMonitor.Filter;

namespace SocketMonitor
{
    public partial class MainFrm : Form
    {
        /// <summary>
        /// True while the monitor runs; flipped only after a successful start or a stop, and read
        /// by FormClosing to stop capture.
        /// </summary>
        private bool iRun = false;
        

        public MainFrm()
        {
            InitializeComponent();
            // SetStyle and UpdateStyles are protected on Control, so reflection is used to turn on
            // double buffering for the list view, which gets a row per packet.
            Type iType = lv.GetType();
            iType.GetMethod("SetStyle", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic).Invoke(lv, new object[]{
                ControlStyles.AllPaintingInWmPaint | 
                ControlStyles.DoubleBuffer|
                ControlStyles.OptimizedDoubleBuffer, 
                true});
            iType.GetMethod("UpdateStyles", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic).Invoke(lv, null);
            // Save and load stay hidden, though their click handlers remain wired.
            this.bt_save.Visible = false;
            this.bt_load.Visible = false;
        }
        /// <summary>
        /// Parallel to lv.Items: entry i is the packet shown in row i.
        /// </summary>
        private List<DataArrivedEventArgs> packet = new List<DataArrivedEventArgs>();

        private void btStart_Click(object sender, EventArgs e)
        {
            if (DateTime.Today.Year > 2023)
            {
                MessageBox.Show("生命周期已经到，请登陆网站(http://jalvaza.cn/)更新软件！", "-_-||", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!iRun)
            {
                // On failure StartMonitor has already shown its message and cleaned up, so the
                // button text and iRun stay as they were.
                if (!Program.StartMonitor(Sock_OnDataArrive))
                    return;
                btStart.Text = "停止";
            }
            else
            {
                Program.StopMonitor();
                btStart.Text = "开始";
            }
            // Refreshed after both start and stop; while a socket with a bound IP exists the title
            // is prefixed with that IP.
            this.Text = Program.GetAppTitle();
            iRun = !iRun;

        }

        /// <summary>
        /// Raised on the socket's thread; the call re-enters itself through Invoke on the UI
        /// thread, and an ObjectDisposedException from a form closing between the IsDisposed check
        /// and Invoke is swallowed.
        /// </summary>
        void Sock_OnDataArrive(object sender, DataArrivedEventArgs e)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new DataArrivedEventHandler(Sock_OnDataArrive), new object[] { sender,e});
                }
                catch (ObjectDisposedException)
                {
                }
                return;

            }
            // The pending count is updated before filtering, so it also counts packets the filter
            // drops.
            tsslPackcount.Text = ((RawSocket)sender).PackCount.ToString();
            
           // The process is found from both endpoints through Program's PortHelper; if the filter
           // rejects that name, the packet is not stored.
           string pName = UI.ProcessHelper.GetNameByPid(Program.TCPport2Pid(e.Source,e.Destination));
           bool flt = Filter.FilterProc.ProcessNameFilter(pName);
           if (!flt)
                return;
           AddItem(e,pName);
           // Added right after its row so both collections keep the same index.
           packet.Add(e);
           tsslPick.Text = packet.Count.ToString();
        }
        private void AddItem(DataArrivedEventArgs e,string pName)
        { 
           lv.Items.Add(new ListViewItem(new string[]{
               e.Source.Address.ToString(),
               e.Source.Port.ToString(),
               e.Destination.Address.ToString(),
               e.Destination.Port.ToString(),
               e.Data.Length.ToString(),
               pName,
               e.Time.ToString ("HH:mm:ss.fff")
           }));
        }

        private void lv_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both boxes are cleared first, so an empty selection or empty payload leaves them
            // blank.
            txtHex.Text = null;
            txtStr.Text = null;
            ListView.SelectedIndexCollection selIndex = lv.SelectedIndices;
            if (selIndex.Count == 0)
                return;
            byte[] data = packet[selIndex[0]].Data;
            if (data.Length == 0)
                return;
            StringBuilder displayHex = new StringBuilder();
            
            // Each line holds 16 bytes after a four-digit hex offset, with an extra space after
            // byte 7; 20 bytes give a line at 0000 with 16 bytes and a line at 0010 with 4.
            for (int i = 0; i < data.Length; i++)
            {
                if (i % 16 == 0)
                    displayHex.AppendFormat("\r\n{0:X4} {1:X2} ", i, data[i]);
                else if (i % 16 == 7)
                    displayHex.AppendFormat("{0:X2}  ", data[i]);
                else
                    displayHex.AppendFormat("{0:X2} ", data[i]);
            }
            // Every line, the first included, starts with CR LF, so the first two characters are
            // dropped.
            displayHex.Remove(0, 2);//移除第一个回车换行符
            txtHex.Text = displayHex.ToString();
            displayHex.Clear();
            displayHex.Capacity = data.Length + 10;
            // Bytes 32 to 127 and CR or LF appear as characters; every other byte shows as a dot.
            foreach (byte b in data)
                if (b >= 32 && b <= 127 || b == 13 || b == 10)
                    displayHex.Append((char)b);
                else
                    displayHex.Append('.');
            txtStr.Text = displayHex.ToString();
        }

        private void btFilter_Click(object sender, EventArgs e)
        {
            using (filterFrm frm = new filterFrm())
            {
                frm.ShowDialog();
            }
        }

        private void MainFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops through the start button's handler so the label, title and iRun are updated
            // the same way as a manual stop.
            if (iRun)
                btStart_Click(btStart,new EventArgs());
            Thread.Sleep(0);
        }

        private void tsmClear_Click(object sender, EventArgs e)
        {
            lv.Items.Clear();
            packet.Clear();
            tsslPick.Text = "0";
            
        }

        private void tsmDelete_Click(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection sSelIdx = lv.SelectedIndices;
            // Walks the selection from last to first, so each removal shifts only rows after those
            // still to be removed.
            for (int i = sSelIdx.Count - 1; i >= 0; --i)
            {
                int idx = sSelIdx[i];
                lv.Items.RemoveAt(idx);
                packet.RemoveAt(idx);
            }
            tsslPick.Text = packet.Count.ToString();
        }

        private void tsmSelectPipe_Click(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection sSelIdx = lv.SelectedIndices;
            if (sSelIdx.Count == 0)
                return;
            DataArrivedEventArgs arg = packet[sSelIdx[0]];
            // Cleared first so that only rows of the chosen connection end up selected; IPEndPoint
            // equality compares both address and port.
            lv.SelectedItems.Clear();
            for (int i = packet.Count - 1; i >= 0; --i)
            {
                DataArrivedEventArgs arg2 = packet[i];
                if (arg2.Source.Equals(arg.Source) && arg2.Destination.Equals(arg.Destination) ||
                    arg2.Source.Equals(arg.Destination) && arg2.Destination.Equals(arg.Source))
                {
                    lv.Items[i].Selected = true;
                }
            }
        }

        private void tsmNoIP_Click(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection sSelIdx = lv.SelectedIndices;
            if (sSelIdx.Count == 0)
                return;
            int idx = sSelIdx[0];
            DataArrivedEventArgs arg = packet[idx];
            System.Net.IPAddress dstIP;
            // The remote side is the first endpoint whose address differs from the socket's bound
            // IP; if both match it, nothing is excluded.
            if (!arg.Source.Address.Equals(Program.rSck.BindIP))
                dstIP = arg.Source.Address;
            else if (!arg.Destination.Address.Equals(Program.rSck.BindIP))
                dstIP = arg.Destination.Address;
            else
            {
                MessageBox.Show("本地IP不能排除", "无操作", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            uint iip = Helper.IP2UInt(dstIP);
            Config cfg = Config.Defualt;
            IPFilterSetting[] flts = cfg.EliminateIPs.Data;
            var ipFltSetting = new List<IPFilterSetting>();
            
            // If the IP is already listed and enabled, nothing changes; if listed but disabled,
            // the element is enabled in place and iip set to 0 so no new entry is appended and
            // Data is left as is.
            foreach (var set in flts)
            { 
                if(set.IPaddress==iip)
                {
                    if (set.Enable) return;
                    set.Enable = true;
                    iip = 0;
                    break;
                }
                ipFltSetting.Add(set);
            }
            if (iip != 0)
            {
                // A new entry is appended after the copied existing ones, replacing the array.
                ipFltSetting.Add(new IPFilterSetting() { IPaddress = iip, Enable = true, Description = "快速添加" });
                cfg.EliminateIPs.Data = ipFltSetting.ToArray();
            }
            // Apply runs whether an entry was enabled or appended.
            cfg.Apply();
           
        }

        private void tsmContent_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection sSelIf = lv.SelectedItems;
            if (sSelIf.Count == 0)
                return;
            ListViewItem sel = sSelIf[0];
            
            DataArrivedEventArgs argSel=packet[sel.Index];
            // Collects both directions of the selected connection in capture order; the selected
            // packet itself always matches.
            var argAry = packet.Where(arg =>
                arg.Destination.Equals(argSel.Destination) && arg.Source.Equals(argSel.Source)
                ||
                arg.Source.Equals(argSel.Destination) && arg.Destination.Equals(argSel.Source)
                )
                .ToArray();
            if (argAry.Length == 0)
                return;
            ConnectFrm.Show(argAry);

        }

        private void bt_save_Click(object sender, EventArgs e)
        {
            using (var sFrm = new SaveFileDialog())
            {

                sFrm.Filter = "Raw socket picker File|*.rsp|All file|*.*";
                if (sFrm.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                    return;
                var fname = sFrm.FileName;
                // Writes the whole packet list, not only the shown rows.
                DataStore.Save(packet, fname);
            }

        }

        private void bt_load_Click(object sender, EventArgs e)
        {

            using (var oFrm = new OpenFileDialog())
            {
                oFrm.Filter = "Raw socket picker File|*.rsp|All file|*.*";
                if (oFrm.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                    return;
                var fname = oFrm.FileName;
                // The loaded list replaces packet and the rows are rebuilt with a null process
                // name, so that column stays empty; the capture counter is not updated.
                this.packet = (List<DataArrivedEventArgs>)DataStore.Load(fname);
                lv.Items.Clear();
                foreach (var p in packet)
                {
                    AddItem(p, null);

                }
            }
        }

        private void MainFrm_Load(object sender, EventArgs e)
        {

        }

        private void lbWebsite_Click(object sender, EventArgs e)
        {
            try
            {
                // Any failure to open the page is ignored.
                System.Diagnostics.Process.Start("http://jalvaza.cn/app/SocketMonitor.aspx");
            }
            catch
            { }
        }
    }
}
