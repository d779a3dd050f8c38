/*
 * Shows the cached config's filter lists, one tab each, and writes the edited lists back on OK.
 * The IP, excluded-IP and process lists pass through their panels' SetData and GetData. Ports are
 * copied into a two-column DataTable bound to a grid and rebuilt from its rows when OK is pressed.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SocketMonitor.Filter;

namespace SocketMonitor.UI
{
    /// <summary>
    /// Filter settings dialog over Config.Defualt's four lists. OK saves them to config.json, which
    /// applies them; Cancel leaves the config as it was.
    /// </summary>
    public class filterFrm : Form
    {
        /// <summary>
        /// Port rows as (Enable, port); internal, so code outside the form can add rows before OK.
        /// </summary>
        internal DataTable ports = new DataTable();

        public filterFrm()
        {
            InitializeComponent();
            Config cfg = Config.Defualt;
            ucIPs.SetData(cfg.IPs);
            ucEliminateIPs.SetData(cfg.EliminateIPs);
            ucProcess.SetData(cfg.Process);
            ports.Columns.Add("Enable", typeof(bool));
            ports.Columns.Add("port", typeof(ushort));
            // A config read from file can hold a null Ports list; it then shows as an empty grid
            // with the filter box clear.
            if (cfg.Ports != null)
                foreach (PortFilterSeting p in cfg.Ports.Data)
                    ports.Rows.Add(p.Enable, p.port);
            dgPorts.DataSource = ports;
            chkPorts.Checked = cfg.Ports != null && cfg.Ports.Enable;
        }

        /// <summary>
        /// A null from a UCIPFilter means the user aborted a failed name lookup: nothing is saved
        /// and the dialog stays open.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            DisableListT<IPFilterSetting> ips = ucIPs.GetData();
            if (ips == null)
                return;
            DisableListT<IPFilterSetting> eliminateIPs = ucEliminateIPs.GetData();
            if (eliminateIPs == null)
                return;
            // The new lists replace those on the cached instance itself, so every holder of
            // Config.Defualt sees them even before Save.
            Config cfg = Config.Defualt;
            cfg.IPs = ips;
            cfg.EliminateIPs = eliminateIPs;
            cfg.Process = ucProcess.GetData();
            // As in UCIPFilter, the row being typed is committed, and one typed in without its
            // enable box set counts as enabled.
            dgPorts.EndEdit();
            BindingContext[ports].EndCurrentEdit();
            // An empty port cell holds DBNull, not ushort, so its row is dropped; a row (null,
            // 443) becomes an enabled entry for port 443.
            PortFilterSeting[] portRows = (from DataRow r in ports.Rows
                                           where r["port"] is ushort
                                           select new PortFilterSeting { Enable = r["Enable"] as bool? ?? true, port = (ushort)r["port"] }).ToArray();
            cfg.Ports = new DisableListT<PortFilterSeting>(portRows) { Enable = chkPorts.Checked };
            // Save comes before DialogResult, so if writing the file throws, the dialog stays
            // open.
            cfg.Save();
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.tabFilter = new System.Windows.Forms.TabControl();
            this.tpIPs = new System.Windows.Forms.TabPage();
            this.tpEliminateIPs = new System.Windows.Forms.TabPage();
            this.tpPorts = new System.Windows.Forms.TabPage();
            this.tpProcess = new System.Windows.Forms.TabPage();
            this.ucIPs = new SocketMonitor.UI.UCIPFilter();
            this.ucEliminateIPs = new SocketMonitor.UI.UCIPFilter();
            this.ucProcess = new SocketMonitor.UI.UCProcess();
            this.dgPorts = new System.Windows.Forms.DataGridView();
            this.chkPorts = new System.Windows.Forms.CheckBox();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgPorts)).BeginInit();
            this.tabFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabFilter
            // 
            this.tabFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabFilter.Controls.Add(this.tpIPs);
            this.tabFilter.Controls.Add(this.tpEliminateIPs);
            this.tabFilter.Controls.Add(this.tpPorts);
            this.tabFilter.Controls.Add(this.tpProcess);
            this.tabFilter.Location = new System.Drawing.Point(0, 0);
            this.tabFilter.Name = "tabFilter";
            this.tabFilter.Size = new System.Drawing.Size(534, 345);
            this.tabFilter.TabIndex = 0;
            this.tpIPs.Controls.Add(this.ucIPs);
            this.tpIPs.Text = "IP";
            this.tpEliminateIPs.Controls.Add(this.ucEliminateIPs);
            this.tpEliminateIPs.Text = "排除IP";
            this.tpPorts.Controls.Add(this.dgPorts);
            this.tpPorts.Controls.Add(this.chkPorts);
            this.tpPorts.Text = "端口";
            this.tpProcess.Controls.Add(this.ucProcess);
            this.tpProcess.Text = "进程";
            this.ucIPs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucEliminateIPs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucProcess.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // dgPorts
            // 
            this.dgPorts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgPorts.Name = "dgPorts";
            this.dgPorts.TabIndex = 0;
            // 
            // chkPorts
            // 
            this.chkPorts.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.chkPorts.Name = "chkPorts";
            this.chkPorts.TabIndex = 1;
            this.chkPorts.Text = "使用该过滤器";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.Location = new System.Drawing.Point(366, 351);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "确定";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(447, 351);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "取消";
            // 
            // filterFrm
            // 
            this.AcceptButton = this.btOK;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(534, 386);
            this.Controls.Add(this.tabFilter);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btCancel);
            this.Name = "filterFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "过滤器";
            ((System.ComponentModel.ISupportInitialize)(this.dgPorts)).EndInit();
            this.tabFilter.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tabFilter;
        private System.Windows.Forms.TabPage tpIPs;
        private System.Windows.Forms.TabPage tpEliminateIPs;
        private System.Windows.Forms.TabPage tpPorts;
        private System.Windows.Forms.TabPage tpProcess;
        internal SocketMonitor.UI.UCIPFilter ucIPs;
        internal SocketMonitor.UI.UCIPFilter ucEliminateIPs;
        internal SocketMonitor.UI.UCProcess ucProcess;
        private System.Windows.Forms.DataGridView dgPorts;
        internal System.Windows.Forms.CheckBox chkPorts;
        internal System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;
    }
}
