/*
 * Edits a process-name filter. The left list view holds the chosen names, each with a checkbox
 * meaning enabled. The right list box shows the distinct names of running processes, filled at
 * construction and again when the refresh link is clicked. Double-clicking a running name adds it
 * to the chosen list, or reuses a matching item, and leaves it checked and selected. Double-click
 * or Delete removes chosen items. SetData appends stored settings as items, and GetData returns
 * one setting per item, in list order, together with the overall enable checkbox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

namespace SocketMonitor.UI
{
    public class UCProcess : UserControl,IUCFilter<Filter.ProcessFilterSetting>
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView lvProcess;
        private System.Windows.Forms.ListBox lbRuning;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.CheckBox chkEnable;

        public UCProcess()
        {
            InitializeComponent();
            RefreshList();
        }

        private void RefreshList()
        {
            //查找系统进程
            IEnumerable<string> runs = from p in Process.GetProcesses()
                                       select p.ProcessName;
            lbRuning.Items.Clear();
            // Several processes can share a name, so names are de-duplicated before being sorted
            // with the default string comparer.
            lbRuning.Items.AddRange(runs.Distinct().OrderBy(e => e).ToArray());
        }

     
        private void lvProcess_DoubleClick(object sender, EventArgs e)
        {
            //双击就删除选中的项
            if (lvProcess.SelectedItems.Count == 0) return;

            // Only the first selected item is removed here; the Delete key removes all selected
            // items.
            lvProcess.Items.RemoveAt(lvProcess.SelectedIndices[0]);

        }

        private void lbRuning_DoubleClick(object sender, EventArgs e)
        {
            string name = (string)lbRuning.SelectedItem;
            if (name == null) return;
            ListViewItem item;
            // The search runs only when the list has items; with prefix search off, only an item
            // whose whole text matches is found.
            if (lvProcess.Items.Count==0)
            {
                item = null;
            }
            else
            {
                item = lvProcess.FindItemWithText(name, false, 0, false);
            }
            if (item == null)
            {
                item = new ListViewItem(name);
                lvProcess.Items.Add(item);
            }
            // An existing item is re-checked and selected rather than added a second time.
            item.Checked = true;
            item.Selected = true;
        }

        public void SetData(SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.ProcessFilterSetting> proCfg)
        {
            // Null settings leave the list unchanged. Items already present are not cleared, so a
            // second call appends them again.
            if (proCfg == null) return;
            foreach (Filter.ProcessFilterSetting p in proCfg.Data)
            {
                ListViewItem item = new ListViewItem(p.Name);
                item.Checked = p.Enable;
                lvProcess.Items.Add(item);
            }
            chkEnable.Checked = proCfg.Enable;
        }

        /// <summary>
        /// Every item becomes a setting, unchecked ones included, with Enable taken from its
        /// checkbox; duplicate names are kept as they are.
        /// </summary>
        public SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.ProcessFilterSetting> GetData()
        {
            List<Filter.ProcessFilterSetting> proCfg = new List<SocketMonitor.Filter.ProcessFilterSetting>();
            foreach (ListViewItem item in lvProcess.Items)
            {
                Filter.ProcessFilterSetting pfs = new SocketMonitor.Filter.ProcessFilterSetting();
                pfs.Enable = item.Checked;
                pfs.Name = item.Text;
                proCfg.Add(pfs);
            }
            return new Filter.DisableListT<Filter.ProcessFilterSetting>(proCfg.ToArray())
            {
                Enable = chkEnable.Checked
            };
       }

		
		private void lvProcess_Resize(object sender, EventArgs e)
		{
			// Keeps the single column 8 pixels narrower than the list so it fills the width as the
			// control resizes.
			lvProcess.Columns[0].Width = lvProcess.Bounds.Width - 8;
		}
		
        private void lvProcess_KeyUp(object sender, KeyEventArgs e)
        {
            //按delete删除
            if (e.KeyCode != Keys.Delete) return;

            // Walks the selected indices from last to first so a removal does not shift the ones
            // still to go. For example, with 1 and 3 selected, item 3 is removed first, then item
            // 1.
            for (int i = lvProcess.SelectedIndices.Count - 1; i >= 0; i--)
            {
                lvProcess.Items.RemoveAt(lvProcess.SelectedIndices[i]);
            }
        }
		
		
        private void linkLabel1_Click(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void lvProcess_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void lbRuning_SelectedIndexChanged(object sender, EventArgs e)
        {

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
            this.lvProcess = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.lbRuning = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.chkEnable = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvProcess
            // 
            this.lvProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvProcess.CheckBoxes = true;
            this.lvProcess.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvProcess.HideSelection = false;
            this.lvProcess.Location = new System.Drawing.Point(6, 39);
            this.lvProcess.Name = "lvProcess";
            this.lvProcess.Size = new System.Drawing.Size(199, 245);
            this.lvProcess.TabIndex = 0;
            this.lvProcess.UseCompatibleStateImageBehavior = false;
            this.lvProcess.View = System.Windows.Forms.View.Details;
            this.lvProcess.SelectedIndexChanged += new System.EventHandler(this.lvProcess_SelectedIndexChanged);
            this.lvProcess.DoubleClick += new System.EventHandler(this.lvProcess_DoubleClick);
            this.lvProcess.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvProcess_KeyUp);
            this.lvProcess.Resize += new System.EventHandler(this.lvProcess_Resize);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "进程名";
            this.columnHeader1.Width = 182;
            // 
            // lbRuning
            // 
            this.lbRuning.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbRuning.FormattingEnabled = true;
            this.lbRuning.ItemHeight = 12;
            this.lbRuning.Location = new System.Drawing.Point(5, 39);
            this.lbRuning.Name = "lbRuning";
            this.lbRuning.Size = new System.Drawing.Size(266, 244);
            this.lbRuning.TabIndex = 1;
            this.lbRuning.SelectedIndexChanged += new System.EventHandler(this.lbRuning_SelectedIndexChanged);
            this.lbRuning.DoubleClick += new System.EventHandler(this.lbRuning_DoubleClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "已经添加";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "系统进程";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            this.splitContainer1.Panel1.Controls.Add(this.lvProcess);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.linkLabel1);
            this.splitContainer1.Panel2.Controls.Add(this.label2);
            this.splitContainer1.Panel2.Controls.Add(this.lbRuning);
            this.splitContainer1.Size = new System.Drawing.Size(487, 286);
            this.splitContainer1.SplitterDistance = 208;
            this.splitContainer1.TabIndex = 4;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(243, 15);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(29, 12);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "刷新";
            this.linkLabel1.Click += new System.EventHandler(this.linkLabel1_Click);
            // 
            // chkEnable
            // 
            this.chkEnable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkEnable.AutoSize = true;
            this.chkEnable.Location = new System.Drawing.Point(3, 292);
            this.chkEnable.Name = "chkEnable";
            this.chkEnable.Size = new System.Drawing.Size(96, 16);
            this.chkEnable.TabIndex = 5;
            this.chkEnable.Text = "使用该过滤器";
            this.chkEnable.UseVisualStyleBackColor = true;
            // 
            // UCProcess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkEnable);
            this.Controls.Add(this.splitContainer1);
            this.Name = "UCProcess";
            this.Size = new System.Drawing.Size(487, 311);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
