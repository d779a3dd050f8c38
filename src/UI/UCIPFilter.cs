/*
 * Edits an IP filter list in a grid bound to a DataTable with enable, description and ip columns.
 * SetData builds the table on its first call and appends one row per stored setting. GetData
 * commits any pending grid edit, then turns each non-blank row into IPFilterSetting values. Text
 * that does not parse as an address is resolved through DNS, and the resulting IPv4 addresses are
 * merged with entries already collected. DNS failures ask the user to abort, retry or ignore, and
 * Abort makes GetData return null. IPExist and the AddItem overloads look up and add rows by their
 * ip text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Data;
using SocketMonitor.Filter;


namespace SocketMonitor.UI
{
    public class UCIPFilter : UserControl,IUCFilter<Filter.IPFilterSetting>
    {
        //检查鼠标是否位于某单元上
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetCursorPos(ref Point lpPoint);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int ScreenToClient(IntPtr hwnd, ref Point lpPoint);

		DataTable dt;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.DataGridView dgView;
		private System.Windows.Forms.CheckBox chkEnable;
		private System.Windows.Forms.DataGridViewCheckBoxColumn chkBox;
		private System.Windows.Forms.DataGridViewTextBoxColumn txtIP;
		private System.Windows.Forms.DataGridViewTextBoxColumn txtDescription;

        public UCIPFilter()
        {
            InitializeComponent();
        }

		public void SetData(DisableListT<SocketMonitor.Filter.IPFilterSetting> IPs)
		{  
			// The table is created once; later calls add rows to it without clearing earlier ones.
			if (dt == null)
			{
				this.dt = new DataTable();
				dt.Columns.Add("enable", typeof(bool));
				dt.Columns.Add("description", typeof(string));
				dt.Columns.Add("ip",typeof(string));
			}

			dgView.DataSource = dt;

			// With null settings the grid shows the empty table and the enable checkbox keeps its
			// state.
			if (IPs == null) return;

			if (IPs != null && IPs.Length != 0)
			{
				foreach (SocketMonitor.Filter.IPFilterSetting ip in IPs.Data)
				{
					DataRow dr = dt.NewRow();
					dr["enable"] = ip.Enable;
					// The stored uint is shown through IPAddress(long) as dotted text.
					dr["ip"] = new IPAddress(ip.IPaddress).ToString();
					dr["description"] = ip.Description;
                    dt.Rows.Add(dr);
				}
			}
			chkEnable.Checked = IPs.Enable;
		}

		public DisableListT<IPFilterSetting> GetData()
		{
			List<IPFilterSetting> IPs = new List<IPFilterSetting>();
			IPFilterSetting iCfg;
			bool enable = false;
			// Mono's grid keeps the row being typed uncommitted when 确定 takes the focus.
			dgView.EndEdit();
			// Commits through the binding's currency manager so the row under edit reaches dt
			// before the rows are read.
			BindingContext[dt].EndCurrentEdit();

			foreach (DataRow row in dt.Rows)
			{
				// Mono's grid leaves blank rows behind; they hold no address and are skipped.
				if (string.IsNullOrEmpty(row["ip"] as string))
					continue;
				// A new row may leave the enable cell as DBNull; such rows count as enabled.
				if (row["enable"] is bool)
				{
					enable = (bool)row["enable"];
				}
				else
				{
					enable = true;
				}

				//是不是IP
				IPAddress ip;
				if (IPAddress.TryParse((string)row["ip"], out ip))
				{
					iCfg = new IPFilterSetting();
					iCfg.IPaddress = Helper.IP2UInt(ip);
					iCfg.Enable = enable;
					iCfg.Description = row["description"] as string;
					IPs.Add(iCfg);
				}
				else
				{
					//不是ip，那么是域名
					//域名解析
					IPAddress[] hostip=null;
					string url = (string)row["ip"];
					bool ignored = false;
					// Retry repeats the lookup. Ignore skips this row. Abort discards everything
					// collected so far.
					while (true)
					{
						try
						{
							hostip = Dns.GetHostAddresses(url);
							break;
						}
						catch (SocketException)
						{
							DialogResult err = MessageBox.Show("无法解释域名：" + url, "DNS Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
							if (err == DialogResult.Abort)
							{
								return null;
							}
							else if (err == DialogResult.Ignore)
							{
								ignored = true;
								break;
							}
						}
					}
					if (ignored)
					{
						continue;
					}


					foreach (var address in hostip)
					{
						UInt32 intIp;
						//转换成Ipv4类型
						if (address.AddressFamily == AddressFamily.InterNetwork)
						{
							intIp = Helper.IP2UInt(address);
							//20111215 解释域名时合并。
							if (IPs.Exists(e => e.IPaddress == intIp))
							{
								// A literal row may already hold the address too; the first entry takes the name.
								iCfg = IPs.First(e => e.IPaddress == intIp);
								if (iCfg.Description == null || !iCfg.Description.Contains(url))
								{
									iCfg.Description = string.Format("{0};{1}", url, iCfg.Description);
								}
							}
							else
							{
								iCfg = new IPFilterSetting();
								iCfg.IPaddress = intIp;
								iCfg.Enable = enable;
								iCfg.Description = url;
								IPs.Add(iCfg);
								// A new entry's description is the name followed by the row's own
								// note, for example "host1;mail".
								if (!string.IsNullOrEmpty(row["description"] as string))
								{
									iCfg.Description = iCfg.Description+";" +(string)row["description"];
								}
							}
						}
					}
				}
			}
			// The returned list carries the state of the "use this filter" checkbox.
			return new DisableListT<SocketMonitor.Filter.IPFilterSetting>(IPs.ToArray()){Enable=chkEnable.Checked};
		}

		bool IPExist(string ip, bool update)
		{
			// Single quotes are doubled so the text stays one string literal inside the Select
			// expression; null searches for the empty string.
			string key = ip == null ? "" : ip.Replace("'", "''");
			DataRow[] rs = dt.Select("ip='" + key + "'");
			//更新已经有的使之都enable
			if (update && rs.Length != 0)
			{
				foreach (DataRow r in rs)
				{
					r["enable"] = true;
				}
			}
			return rs.Length != 0;
		}
		void AddItem(bool enable, string ip, string description)
		{
			// An ip that is already listed only re-enables the existing rows; no duplicate row is
			// added.
			if (IPExist(ip, true)) return;
			DataRow dr = dt.NewRow();
			dr["enable"] = enable;
			dr["ip"] = ip;
			// The description is left empty when it would just repeat the ip.
			if (ip != description)
			{
				dr["description"] = description;
			}
			dt.Rows.Add(dr);
		}

		private void dgView_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
		{

		}


		/// <summary>
		/// Fills an existing grid row instead of adding a table row. It returns false when the
		/// table already has this ip, sets the ip, keeps any description already typed, and ticks
		/// the enable cell.
		/// </summary>
		bool AddItem(DataGridViewRow row, String ip, string description)
		{
			if (IPExist(ip, false))
			{
				return false;
			}
			row.Cells[txtIP.Name].Value = ip;
			//描述不可复盖
			if (description != ip && String.IsNullOrEmpty(row.Cells[txtDescription.Name].Value as string))
			{
				row.Cells[txtDescription.Name].Value = description;
			}
			row.Cells[chkBox.Name].Value = true;
			return true;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.dgView = new System.Windows.Forms.DataGridView();
			this.chkBox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.txtIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.txtDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.chkEnable = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.dgView)).BeginInit();
			this.SuspendLayout();
			// 
			// dgView
			// 
			this.dgView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dgView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.chkBox,
            this.txtIP,
            this.txtDescription});
			this.dgView.Location = new System.Drawing.Point(0, 0);
			this.dgView.Name = "dgView";
			this.dgView.RowTemplate.Height = 23;
			this.dgView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgView.Size = new System.Drawing.Size(517, 263);
			this.dgView.TabIndex = 0;
			// 
			// chkBox
			// 
			this.chkBox.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
			this.chkBox.DataPropertyName = "enable";
			this.chkBox.Frozen = true;
			this.chkBox.HeaderText = "";
			this.chkBox.Name = "chkBox";
			this.chkBox.Width = 21;
			// 
			// txtIP
			// 
			this.txtIP.DataPropertyName = "ip";
			this.txtIP.HeaderText = "IP地址";
			this.txtIP.Name = "txtIP";
			this.txtIP.Width = 110;
			// 
			// txtDescription
			// 
			this.txtDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.txtDescription.DataPropertyName = "description";
			this.txtDescription.HeaderText = "备注";
			this.txtDescription.Name = "txtDescription";
			// 
			// chkEnable
			// 
			this.chkEnable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkEnable.AutoSize = true;
			this.chkEnable.Location = new System.Drawing.Point(3, 269);
			this.chkEnable.Name = "chkEnable";
			this.chkEnable.Size = new System.Drawing.Size(96, 16);
			this.chkEnable.TabIndex = 1;
			this.chkEnable.Text = "使用该过滤器";
			this.chkEnable.UseVisualStyleBackColor = true;
			// 
			// UCIPFilter
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.chkEnable);
			this.Controls.Add(this.dgView);
			this.Name = "UCIPFilter";
			this.Size = new System.Drawing.Size(517, 288);
			((System.ComponentModel.ISupportInitialize)(this.dgView)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
 }
