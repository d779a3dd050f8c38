/*
 * Displays captured packet records in a window, with the records listed on the left and the bytes
 * of the selected ones shown as text on the right. Show sorts the array so that, within each run
 * of neighbouring records with the same source and destination, records are in sequence-number
 * order. It then fills the list from that same array, so list index i and data[i] are always the
 * same record. Selecting an entry can widen the selection to adjacent entries with the same text.
 * ShowSelected joins the payloads of the selected records and decodes them, going through
 * HttpDecode when the bytes begin with "HTTP/".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SocketMonitor.UI
{
    public class ConnectFrm : Form
    {
        //上一次选择状态
        List<int> lastSlected=new List<int>();

        public ConnectFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the records in the same order as the lbCnt items, so SelectedIndices can be used
        /// directly as indices into this array.
        /// </summary>
        SocketMonitor.Monitor.DataArrivedEventArgs[] data;
        /// <summary>
        /// 弹出内存中的数据连接
        /// </summary>
        /// <param name="data"></param>
        internal static void Show( SocketMonitor.Monitor.DataArrivedEventArgs[] data)
        {
            ConnectFrm f=new ConnectFrm();

            ListBox.ObjectCollection items = f.lbCnt.Items;
            // Sorting has to happen before AddRange so that the list shows the records in the
            // sorted order that data also holds.
            f.DataSort(data);
            items.AddRange(data);
            f.data = data;
            f.Show();
        }

        /// <summary>
        /// Splits the array into runs of consecutive records sharing Source and Destination and
        /// sorts only runs of two or more. For sources A,A,B,A the runs are [0,2), [2,3) and [3,4),
        /// so only the first run is sorted. Records for the same pair that are not adjacent stay in
        /// separate runs.
        /// </summary>
        private void DataSort(SocketMonitor.Monitor.DataArrivedEventArgs[] data)
        {
            int lastIndex = 0;
            SocketMonitor.Monitor.DataArrivedEventArgs last=data[0];
            for (int i = 1; i < data.Length; i++)
            {
                SocketMonitor.Monitor.DataArrivedEventArgs curr = data[i];
                if (!curr.Source.Equals(last.Source) || !curr.Destination.Equals(last.Destination))
                {
                    if ((i - lastIndex) > 1)
                        DataSort(data, lastIndex, i);

                    lastIndex = i;
                    last = curr;
                }
            }

            // The final run never meets a change of endpoints inside the loop, so it is sorted
            // here.
            if ((data.Length - lastIndex) > 1)
                DataSort(data, lastIndex, data.Length);
        }

        /// <summary>
        /// Selection sort on SequenceNumber over the half-open range [s, e). For sequence numbers
        /// 30,10,20: at j=0 the minimum 10 is swapped forward, giving 10,30,20; at j=1 the 20 is
        /// swapped forward, giving 10,20,30.
        /// </summary>
        private void DataSort(SocketMonitor.Monitor.DataArrivedEventArgs[] data, int s, int e)
        {
            SocketMonitor.Monitor.DataArrivedEventArgs t = data[s];
            int minIndex = s;
            for (int j = s; j < e; j++)
            {
                minIndex = j;
                uint min = data[j].SequenceNumber;
                for (int i = j + 1; i < e; i++)
                {
                    if (data[i].SequenceNumber < min)
                    {
                        minIndex = i;
                        min = data[i].SequenceNumber;
                    }
                }
                if (minIndex != j)
                {
                    t = data[minIndex];
                    data[minIndex] = data[j];
                    data[j] = t;
                }
            }
        }

        private void ConnectFrm_Shown(object sender, EventArgs e)
        {

            // Selecting the first entry raises SelectedIndexChanged, so the text box is filled as
            // soon as the form appears.
            lbCnt.SelectedIndex = 0;
        }
       
        /// <summary>
        /// Set while the selection is being widened. Each SetSelected call raises
        /// SelectedIndexChanged again, and this flag makes those nested calls return straight away.
        /// </summary>
        bool iLocked;
        private void lbCnt_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbCnt.SelectedIndex == -1)
                return;

           // With merging off, only the entries the user picked are shown.
           if (!chkContiune.Checked)
           {
               ShowSelected();
               return;
           }
          
            if (iLocked)
                return;
            lock (this)
            {
                iLocked = true;
                // Walks outwards from the selected index in both directions and adds neighbours
                // whose ToString matches, stopping at the first one that differs. The list is
                // MultiExtended, so SetSelected adds to the selection rather than replacing it.
                int sel = lbCnt.SelectedIndex;
                string key = data[sel].ToString();
                for (int i = sel - 1; i >= 0; i--)
                {
                    if (data[i].ToString() != key)
                        break;
                    lbCnt.SetSelected(i, true);
                }

                for (int i = sel + 1; i < data.Length; i++)
                {
                    if (data[i].ToString() != key)
                        break;
                    lbCnt.SetSelected(i, true);
                }
            }
        
            iLocked = false;
            ShowSelected();
        }

        /// <summary>
        /// Concatenates the payloads of all selected records, in the order SelectedIndices yields
        /// them, into one buffer. The first pass works out the total length and the second pass
        /// copies the bytes.
        /// </summary>
        private void ShowSelected()
        {
            int len = 0;
            foreach (int i in lbCnt.SelectedIndices)
            {
                len += data[i].Data.Length;
            }

            byte[] buffer = new byte[len];
            len = 0;
            foreach (int i in lbCnt.SelectedIndices)
            {
                Array.Copy(data[i].Data, 0, buffer, len, data[i].Data.Length);
                len += data[i].Data.Length;
            }

            // The HTTP path needs at least five bytes that spell "HTTP/". If HttpDecode returns
            // false, the buffer falls through to the plain decoding below.
            if ( 
                chkHttp.Checked
                && buffer.Length > 4
                && buffer[0] == 'H')
            {
                if (buffer[1] == 'T'
                && buffer[2] == 'T'
                && buffer[3] == 'P'
                && buffer[4] == '/')
                {
                    if (HttpDecode(buffer))
                        return;
                }
            }

            // In ASCII mode, each byte outside 32..127 other than CR (13) and LF (10) is shown as
            // '.'. A byte of 127 is kept.
            if (string.Equals("ascii", cbEncoder.Text, StringComparison.OrdinalIgnoreCase))
            {
                StringBuilder str = new StringBuilder(buffer.Length + 10);

                foreach (byte j in buffer)
                {
                    if ((j < 32 || j > 127))
                    {
                        if (j != 13 && j != 10){
                            str.Append('.');
                            continue;
                        }
                    }
                    str.Append((char)j);
                }
                txtString.Text = str.ToString();
                return;
            }
            // Any other combo text is treated as an encoding name, and an unknown name puts the
            // exception message into the text box.
            Encoding c = null;
            try {
                c = Encoding.GetEncoding(cbEncoder.Text);
            }catch(Exception ex)
            {
                txtString.Text = ex.Message;
                return;
            }

            string strx = c.GetString(buffer);

            txtString.Text = strx;
        }

        /// <summary>
        /// Finds the blank line that ends the headers and shows the headers as ASCII followed by
        /// the decoded body. It returns false when no header end is found or the chosen encoding is
        /// unknown.
        /// </summary>
        private bool HttpDecode(byte[] bin)
        {
            int idx = -1;
            // The search starts at byte 10 and stops before Length-4, because bin[i+3] is read on
            // each step.
            for (int i = 10; i < bin.Length - 4; i++)
            {
                if (bin[i] == '\r' && bin[i + 1] == '\n' && bin[i + 3] == '\n' && bin[i + 2] == '\r')
                {
                    idx = i;
                    break;
                }
            }

            

            if (idx == -1)
                return false;

            // idx now points to the first body byte, just past CRLFCRLF.
            idx += 4;
            Encoding c = Encoding.ASCII;
            string sHandle = c.GetString(bin, 0, idx);
            string[] headers = sHandle.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            bool isGzip = false;
            bool isChunked = false;
            foreach (string header in headers)
            {
                int eqIdx = header.IndexOf(':');
                if (eqIdx == -1)
                    continue;

                switch (header.Substring(0, eqIdx).ToLower())
                {
                    case "content-type":
                        // The text after the colon still has its leading space. For " text/html;
                        // charset=utf-8", group 3 is "utf-8".
                        Match match = Regex.Match(header.Substring(eqIdx + 1), @"([^/]+)[^;]+(; charset=(.+)$){0,1}");
                        if (match.Success == false)
                            break;

                        string charset = match.Groups[3].Value;
                        if (String.IsNullOrEmpty(charset))
                            break;

                        // A charset that the runtime does not know leaves the chosen encoding as it is.
                        try {
                            Encoding.GetEncoding(charset);
                            // Setting the combo changes the encoding used for this body and for
                            // every later selection.
                            cbEncoder.Text = charset;
                        }catch(ArgumentException)
                        {
                        }
                        break;

                    case "content-encoding":
                        isGzip = header.Substring(eqIdx + 1).IndexOf("gzip") != -1;
                        break;
                    case "transfer-encoding":
                        isChunked = header.Substring(eqIdx + 1).IndexOf("chunked") != -1;
                        break;
                }
            }


            if (isChunked)
            {
                // ChunkData returns only the body bytes without the chunk size lines, so the body
                // now starts at index 0.
                bin = ChunkData(bin, idx, isGzip);
                if (bin == null)
                    bin = new byte[0];
                idx = 0;
            }

            if (isGzip)
            {
                // A body that does not inflate (packets missing or out of order) is shown as it came.
                try {
                    bin = GzipData(bin, idx);
                    idx = 0;
                }catch(Exception)
                {
                }
            }

            // An encoding name that is not known is reported as ShowSelected reports it.
            try {
                c = Encoding.GetEncoding(cbEncoder.Text);
            }catch(ArgumentException)
            {
                return false;
            }
            // The header text is kept as decoded above, and only the body uses the selected
            // encoding.
            txtString.Text = sHandle + c.GetString(bin, idx, bin.Length - idx);


            return true;
        }

        /// <summary>
        /// Inflates a gzip stream that starts at offset p and returns every decompressed byte. The
        /// bin parameter is then reused as a 1024-byte read buffer, while the input stays in
        /// unzipMs.
        /// </summary>
        private byte[] GzipData(byte[] bin, int p)
        {
            using (System.IO.MemoryStream unzipMs = new System.IO.MemoryStream(bin))
            {
                unzipMs.Position = p;
                bin = new byte[1024];

                using (System.IO.Compression.GZipStream unzipStream = new System.IO.Compression.GZipStream(unzipMs, System.IO.Compression.CompressionMode.Decompress))
                using (System.IO.MemoryStream destinationStream = new System.IO.MemoryStream())
                {
                    int length = 0;

                    while ((length = unzipStream.Read(bin, 0, 1024)) != 0)
                    {
                        destinationStream.Write(bin, 0, length);
                    }
                    return destinationStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns the index of the '\r' of the first CRLF at or after p, or -1. The loop stops at
        /// Length-1 so that bin[p+1] is always in range.
        /// </summary>
        int FindNewLine(byte[] bin, int p)
        {
            for (int i = bin.Length - 1; p < i; p++)
            {
                if (bin[p] == '\r' && bin[p + 1] == '\n')
                    return p;
            }

            return -1;
        }

        /// <summary>
        /// Reads chunk size lines from p, records the start and length of each chunk, and then
        /// copies all chunks into one array. For "5\r\nhello\r\n0\r\n\r\n" with p=0: the size is 5
        /// at pos 1, data starts at 3, and p moves to 10; the next size is 0, which ends the loop,
        /// and the result is "hello".
        /// </summary>
        byte[] ChunkData(byte[] bin, int p,bool iGzip)
        {
            int len = 0;
            Encoding c = Encoding.ASCII;
            List<int[]> idpos = new List<int[]>();
            int total = 0;
            do
            {
                int pos = FindNewLine(bin, p);
                if (pos == -1)
                    break;
                string hex = c.GetString(bin, p, pos - p);
                // A size line that is not hex ends the body; a size past the captured bytes takes
                // what was captured.
                if (!int.TryParse(hex, NumberStyles.HexNumber, null, out len))
                    break;
                len = Math.Min(len, bin.Length - pos - 2);
                total += len;
                idpos.Add(new int[] { pos + 2, len });
                // Skips the chunk data and the CRLF that follows it to reach the next size line.
                p = pos + 2 + len + 2;
            } while (len != 0);

            byte[] ret = new byte[total];
            total = 0;
            foreach (int[] i in idpos)
            {
                Array.Copy(bin, i[0], ret, total, i[1]);
                total += i[1];
            }

            return ret;
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list allows extended multi-selection. Merging and HTTP detection start checked, and
        /// the encoder starts as "ASCII".
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectFrm));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lbCnt = new System.Windows.Forms.ListBox();
            this.chkContiune = new System.Windows.Forms.CheckBox();
            this.chkHttp = new System.Windows.Forms.CheckBox();
            this.txtString = new System.Windows.Forms.TextBox();
            this.cbEncoder = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.lbCnt);
            this.splitContainer1.Panel1.Controls.Add(this.chkContiune);
            this.splitContainer1.Panel1MinSize = 190;
            this.splitContainer1.Panel2.Controls.Add(this.chkHttp);
            this.splitContainer1.Panel2.Controls.Add(this.txtString);
            this.splitContainer1.Panel2.Controls.Add(this.cbEncoder);
            this.splitContainer1.Panel2.Controls.Add(this.label1);
            this.splitContainer1.Size = new System.Drawing.Size(555, 414);
            this.splitContainer1.SplitterDistance = 190;
            this.splitContainer1.TabIndex = 0;
            // 
            // lbCnt
            // 
            this.lbCnt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbCnt.FormattingEnabled = true;
            this.lbCnt.ItemHeight = 12;
            this.lbCnt.Location = new System.Drawing.Point(3, 36);
            this.lbCnt.Name = "lbCnt";
            this.lbCnt.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbCnt.Size = new System.Drawing.Size(188, 376);
            this.lbCnt.TabIndex = 0;
            this.lbCnt.SelectedIndexChanged += new System.EventHandler(this.lbCnt_SelectedIndexChanged);
            // 
            // chkContiune
            // 
            this.chkContiune.AutoSize = true;
            this.chkContiune.Checked = true;
            this.chkContiune.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkContiune.Location = new System.Drawing.Point(3, 12);
            this.chkContiune.Name = "chkContiune";
            this.chkContiune.Size = new System.Drawing.Size(96, 16);
            this.chkContiune.TabIndex = 1;
            this.chkContiune.Text = "合并单向数据";
            this.chkContiune.UseVisualStyleBackColor = true;
            // 
            // chkHttp
            // 
            this.chkHttp.AutoSize = true;
            this.chkHttp.Checked = true;
            this.chkHttp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkHttp.Location = new System.Drawing.Point(193, 12);
            this.chkHttp.Name = "chkHttp";
            this.chkHttp.Size = new System.Drawing.Size(72, 16);
            this.chkHttp.TabIndex = 3;
            this.chkHttp.Text = "HTTP检测";
            this.chkHttp.UseVisualStyleBackColor = true;
            // 
            // txtString
            // 
            this.txtString.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtString.Location = new System.Drawing.Point(3, 36);
            this.txtString.Multiline = true;
            this.txtString.Name = "txtString";
            this.txtString.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtString.Size = new System.Drawing.Size(355, 376);
            this.txtString.TabIndex = 2;
            // 
            // cbEncoder
            // 
            this.cbEncoder.FormattingEnabled = true;
            this.cbEncoder.Items.AddRange(new object[] {
            "ASCII",
            "GB2312",
            "UTF-8"});
            this.cbEncoder.Location = new System.Drawing.Point(68, 10);
            this.cbEncoder.Name = "cbEncoder";
            this.cbEncoder.Size = new System.Drawing.Size(119, 20);
            this.cbEncoder.TabIndex = 1;
            this.cbEncoder.Text = "ASCII";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "文本编码:";
            // 
            // ConnectFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(555, 414);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConnectFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "数据连接";
            this.Shown += new System.EventHandler(this.ConnectFrm_Shown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListBox lbCnt;
        private System.Windows.Forms.CheckBox chkContiune;
        private System.Windows.Forms.TextBox txtString;
        private System.Windows.Forms.ComboBox cbEncoder;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkHttp;
    }
}
