/*
 * Modal list dialog that offers IP addresses and returns the one picked. GetIP fills the list,
 * preselects the first entry and shows the dialog, then reads the selection only when the result
 * is OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace SocketMonitor.UI
{
    /// <summary>
    /// Asks which local IPv4 address the raw socket binds when the machine has other than one.
    /// </summary>
    public class BindIPFrm : Form
    {
        public BindIPFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen address, or null when the dialog is cancelled or there is nothing to choose.
        /// </summary>
        internal static IPAddress GetIP(IEnumerable<IPAddress> addresses)
        {
            using (BindIPFrm f = new BindIPFrm())
            {
                // Items.AddRange takes objects, hence the cast; each address is shown as its
                // ToString text.
                f.lbIP.Items.AddRange(addresses.Cast<object>().ToArray());
                if (f.lbIP.Items.Count == 0)
                    return null;
                // With the first entry preselected, OK or Enter alone returns it.
                f.lbIP.SelectedIndex = 0;
                if (f.ShowDialog() != DialogResult.OK)
                    return null;
                return (IPAddress)f.lbIP.SelectedItem;
            }
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog, so a double-click accepts the entry under
        /// it.
        /// </summary>
        private void lbIP_DoubleClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lbIP = new System.Windows.Forms.ListBox();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbIP
            // 
            this.lbIP.Location = new System.Drawing.Point(12, 12);
            this.lbIP.Name = "lbIP";
            this.lbIP.Size = new System.Drawing.Size(200, 112);
            this.lbIP.TabIndex = 0;
            this.lbIP.DoubleClick += new System.EventHandler(this.lbIP_DoubleClick);
            // 
            // btOK
            // 
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(56, 132);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 1;
            this.btOK.Text = "确定";
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(137, 132);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "取消";
            // 
            // BindIPFrm
            // 
            this.AcceptButton = this.btOK;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(224, 167);
            this.Controls.Add(this.lbIP);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BindIPFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "选择绑定IP";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox lbIP;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;
    }
}
