namespace SocketMonitor
{
    partial class MainFrm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrm));
            this.lv = new System.Windows.Forms.ListView();
            this.dhSrcIP = new System.Windows.Forms.ColumnHeader();
            this.dhSrcPort = new System.Windows.Forms.ColumnHeader();
            this.dhDstIP = new System.Windows.Forms.ColumnHeader();
            this.dhDstPort = new System.Windows.Forms.ColumnHeader();
            this.dhDataLen = new System.Windows.Forms.ColumnHeader();
            this.dhProcess = new System.Windows.Forms.ColumnHeader();
            this.dhTime = new System.Windows.Forms.ColumnHeader();
            this.cmsLV = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmContent = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmClear = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmSelectPipe = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmNoIP = new System.Windows.Forms.ToolStripMenuItem();
            this.btStart = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.txtStr = new System.Windows.Forms.TextBox();
            this.txtHex = new System.Windows.Forms.TextBox();
            this.btFilter = new System.Windows.Forms.Button();
            this.bt_save = new System.Windows.Forms.Button();
            this.bt_load = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tsslPackcount = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslPick = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lbWebsite = new System.Windows.Forms.ToolStripStatusLabel();
            this.cmsLV.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lv
            // 
            this.lv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.dhSrcIP,
            this.dhSrcPort,
            this.dhDstIP,
            this.dhDstPort,
            this.dhDataLen,
            this.dhProcess,
            this.dhTime});
            this.lv.ContextMenuStrip = this.cmsLV;
            this.lv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lv.FullRowSelect = true;
            this.lv.GridLines = true;
            this.lv.HideSelection = false;
            this.lv.Location = new System.Drawing.Point(0, 0);
            this.lv.Name = "lv";
            this.lv.Size = new System.Drawing.Size(762, 329);
            this.lv.TabIndex = 0;
            this.lv.UseCompatibleStateImageBehavior = false;
            this.lv.View = System.Windows.Forms.View.Details;
            this.lv.SelectedIndexChanged += new System.EventHandler(this.lv_SelectedIndexChanged);
            // 
            // dhSrcIP
            // 
            this.dhSrcIP.Text = "来源IP";
            this.dhSrcIP.Width = 110;
            // 
            // dhSrcPort
            // 
            this.dhSrcPort.Text = "来源端口";
            // 
            // dhDstIP
            // 
            this.dhDstIP.Text = "目的IP";
            this.dhDstIP.Width = 110;
            // 
            // dhDstPort
            // 
            this.dhDstPort.Text = "目的端口";
            // 
            // dhDataLen
            // 
            this.dhDataLen.Text = "数据长度";
            // 
            // dhProcess
            // 
            this.dhProcess.Text = "进程";
            // 
            // dhTime
            // 
            this.dhTime.Text = "时间";
            this.dhTime.Width = 90;
            // 
            // cmsLV
            // 
            this.cmsLV.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmContent,
            this.toolStripMenuItem1,
            this.tsmClear,
            this.tsmDelete,
            this.tsmSelectPipe,
            this.tsmNoIP});
            this.cmsLV.Name = "cmsLV";
            this.cmsLV.Size = new System.Drawing.Size(152, 120);
            // 
            // tsmContent
            // 
            this.tsmContent.Name = "tsmContent";
            this.tsmContent.Size = new System.Drawing.Size(151, 22);
            this.tsmContent.Text = "仅看该连接(&T)";
            this.tsmContent.Click += new System.EventHandler(this.tsmContent_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(148, 6);
            // 
            // tsmClear
            // 
            this.tsmClear.Name = "tsmClear";
            this.tsmClear.Size = new System.Drawing.Size(151, 22);
            this.tsmClear.Text = "清空(&C)";
            this.tsmClear.Click += new System.EventHandler(this.tsmClear_Click);
            // 
            // tsmDelete
            // 
            this.tsmDelete.Name = "tsmDelete";
            this.tsmDelete.Size = new System.Drawing.Size(151, 22);
            this.tsmDelete.Text = "删除选定(&D)";
            this.tsmDelete.Click += new System.EventHandler(this.tsmDelete_Click);
            // 
            // tsmSelectPipe
            // 
            this.tsmSelectPipe.Name = "tsmSelectPipe";
            this.tsmSelectPipe.Size = new System.Drawing.Size(151, 22);
            this.tsmSelectPipe.Text = "选中连接(&S)";
            this.tsmSelectPipe.Click += new System.EventHandler(this.tsmSelectPipe_Click);
            // 
            // tsmNoIP
            // 
            this.tsmNoIP.Name = "tsmNoIP";
            this.tsmNoIP.Size = new System.Drawing.Size(151, 22);
            this.tsmNoIP.Text = "排除该IP(&E)";
            this.tsmNoIP.Click += new System.EventHandler(this.tsmNoIP_Click);
            // 
            // btStart
            // 
            this.btStart.Location = new System.Drawing.Point(15, 12);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(70, 24);
            this.btStart.TabIndex = 2;
            this.btStart.Text = "开始";
            this.btStart.UseVisualStyleBackColor = true;
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 42);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lv);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.txtStr);
            this.splitContainer1.Panel2.Controls.Add(this.txtHex);
            this.splitContainer1.Size = new System.Drawing.Size(762, 483);
            this.splitContainer1.SplitterDistance = 329;
            this.splitContainer1.TabIndex = 3;
            // 
            // txtStr
            // 
            this.txtStr.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStr.Location = new System.Drawing.Point(357, 0);
            this.txtStr.Multiline = true;
            this.txtStr.Name = "txtStr";
            this.txtStr.ReadOnly = true;
            this.txtStr.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtStr.Size = new System.Drawing.Size(405, 150);
            this.txtStr.TabIndex = 0;
            // 
            // txtHex
            // 
            this.txtHex.Dock = System.Windows.Forms.DockStyle.Left;
            this.txtHex.Location = new System.Drawing.Point(0, 0);
            this.txtHex.Multiline = true;
            this.txtHex.Name = "txtHex";
            this.txtHex.ReadOnly = true;
            this.txtHex.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtHex.Size = new System.Drawing.Size(351, 150);
            this.txtHex.TabIndex = 0;
            // 
            // btFilter
            // 
            this.btFilter.Location = new System.Drawing.Point(91, 12);
            this.btFilter.Name = "btFilter";
            this.btFilter.Size = new System.Drawing.Size(71, 24);
            this.btFilter.TabIndex = 4;
            this.btFilter.Text = "过滤器";
            this.btFilter.UseVisualStyleBackColor = true;
            this.btFilter.Click += new System.EventHandler(this.btFilter_Click);
            // 
            // bt_save
            // 
            this.bt_save.Location = new System.Drawing.Point(168, 12);
            this.bt_save.Name = "bt_save";
            this.bt_save.Size = new System.Drawing.Size(71, 24);
            this.bt_save.TabIndex = 5;
            this.bt_save.Text = "保存";
            this.bt_save.UseVisualStyleBackColor = true;
            this.bt_save.Click += new System.EventHandler(this.bt_save_Click);
            // 
            // bt_load
            // 
            this.bt_load.Location = new System.Drawing.Point(245, 12);
            this.bt_load.Name = "bt_load";
            this.bt_load.Size = new System.Drawing.Size(72, 24);
            this.bt_load.TabIndex = 6;
            this.bt_load.Text = "载入";
            this.bt_load.UseVisualStyleBackColor = true;
            this.bt_load.Click += new System.EventHandler(this.bt_load_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsslPackcount,
            this.tsslPick,
            this.toolStripStatusLabel1,
            this.lbWebsite});
            this.statusStrip1.Location = new System.Drawing.Point(0, 528);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(762, 22);
            this.statusStrip1.TabIndex = 7;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tsslPackcount
            // 
            this.tsslPackcount.AutoSize = false;
            this.tsslPackcount.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsslPackcount.Name = "tsslPackcount";
            this.tsslPackcount.Size = new System.Drawing.Size(48, 17);
            this.tsslPackcount.Text = "0";
            this.tsslPackcount.ToolTipText = "待处理数据包";
            // 
            // tsslPick
            // 
            this.tsslPick.AutoSize = false;
            this.tsslPick.Name = "tsslPick";
            this.tsslPick.Size = new System.Drawing.Size(48, 17);
            this.tsslPick.Text = "0";
            this.tsslPick.ToolTipText = "已经捕捉数据包";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(557, 17);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.Text = "Kestrel@2018";
            // 
            // lbWebsite
            // 
            this.lbWebsite.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lbWebsite.IsLink = true;
            this.lbWebsite.Name = "lbWebsite";
            this.lbWebsite.Size = new System.Drawing.Size(94, 17);
            this.lbWebsite.Text = "http://jalvaza.cn/";
            this.lbWebsite.Click += new System.EventHandler(this.lbWebsite_Click);
            // 
            // MainFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(762, 550);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.bt_load);
            this.Controls.Add(this.bt_save);
            this.Controls.Add(this.btFilter);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btStart);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "X-RawSocket Picker http://jalvaza.cn/";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrm_FormClosing);
            this.Load += new System.EventHandler(this.MainFrm_Load);
            this.cmsLV.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ListView lv;
        private System.Windows.Forms.ColumnHeader dhSrcIP;
        private System.Windows.Forms.ColumnHeader dhSrcPort;
        private System.Windows.Forms.ColumnHeader dhDstIP;
        private System.Windows.Forms.ColumnHeader dhDstPort;
        private System.Windows.Forms.ColumnHeader dhDataLen;
        private System.Windows.Forms.Button btStart;
        private System.Windows.Forms.ColumnHeader dhProcess;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TextBox txtHex;
        private System.Windows.Forms.TextBox txtStr;
        private System.Windows.Forms.Button btFilter;
        private System.Windows.Forms.ContextMenuStrip cmsLV;
        private System.Windows.Forms.ToolStripMenuItem tsmContent;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem tsmClear;
        private System.Windows.Forms.ToolStripMenuItem tsmDelete;
        private System.Windows.Forms.ColumnHeader dhTime;
        private System.Windows.Forms.Button bt_save;
        private System.Windows.Forms.Button bt_load;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel tsslPackcount;
        private System.Windows.Forms.ToolStripStatusLabel tsslPick;
        private System.Windows.Forms.ToolStripMenuItem tsmSelectPipe;
        private System.Windows.Forms.ToolStripMenuItem tsmNoIP;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel lbWebsite;
    }
}
