/*
 * Checks how the connection window renders a captured packet, and that saved packet lists load
 * back unchanged. Each HTTP case puts a hand-built response into one packet and opens the window
 * on it. It picks an encoding, selects the packet, then compares the text box with what the
 * headers and body should give.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SocketMonitor.Monitor;
using SocketMonitor.UI;
using Xunit;

namespace SocketMonitor.Tests
{
    public class ConnectFrmTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts from a fresh config.
        /// </summary>
        public ConnectFrmTests()
        {
            App.FreshConfig();
        }

        /// <summary>
        /// The text that the connection window shows for one packet, with the encoding first set
        /// to the given name, and the encoding it ends on.
        /// </summary>
        static string[] Shown(byte[] payload, string encoding = "ASCII")
        {
            ConnectFrm.Show(new[] { Packets.Arrived("10.0.0.2", 80, "10.0.0.1", 1000, 1, payload) });
            // Last() is the window just opened; disposing it keeps windows from piling up across
            // calls.
            using (var cf = Application.OpenForms.OfType<ConnectFrm>().Last())
            {
                cf.Controls.Find("cbEncoder", true)[0].Text = encoding;
                var lbCnt = (ListBox)cf.Controls.Find("lbCnt", true)[0];
                // Clearing first makes selecting index 0 a real change, so the text is rendered
                // again with the encoding just set.
                lbCnt.ClearSelected();
                lbCnt.SelectedIndex = 0;
                return new[] { cf.Controls.Find("txtString", true)[0].Text, cf.Controls.Find("cbEncoder", true)[0].Text };
            }
        }

        static byte[] Bytes(string head, byte[] body)
        {
            return Encoding.ASCII.GetBytes(head).Concat(body).ToArray();
        }

        [Fact]
        public void Chunked_gzip_http_response_is_shown_as_headers_and_body_in_its_charset()
        {
            const string head = "HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Encoding: gzip\r\nTransfer-Encoding: chunked\r\n\r\n";
            const string body = "<p>你好, chunked</p>";
            var zipped = new MemoryStream();
            using (var gz = new GZipStream(zipped, CompressionMode.Compress))
                gz.Write(Encoding.UTF8.GetBytes(body), 0, Encoding.UTF8.GetByteCount(body));
            byte[] z = zipped.ToArray();
            var wire = new MemoryStream();
            // The compressed bytes go out as two chunks, the first 10 bytes long, then a zero-size
            // chunk. Each is its size in hex, CRLF, the data and CRLF, so the first begins with
            // "a" and CRLF.
            foreach (byte[] part in new[] { z.Take(10).ToArray(), z.Skip(10).ToArray(), new byte[0] })
            {
                byte[] size = Encoding.ASCII.GetBytes(part.Length.ToString("x") + "\r\n");
                wire.Write(size, 0, size.Length);
                wire.Write(part, 0, part.Length);
                wire.Write(new byte[] { 13, 10 }, 0, 2);
            }
            // The header's charset decides the body text, not the ASCII picked in the box, so the
            // Chinese characters come through.
            Assert.Equal(head + body, Shown(Bytes(head, wire.ToArray()))[0]);
        }

        [Fact]
        public void Cut_corrupt_or_unknown_charset_http_responses_are_shown_as_far_as_they_go()
        {
            const string text = "<p>hello, a body that is cut short</p>";
            byte[] body = Encoding.ASCII.GetBytes(text);
            const string chunked = "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n";
            // The size line claims 0x64 = 100 bytes, but only 20 follow; those 20 are shown.
            Assert.Equal(chunked + text.Substring(0, 20), Shown(Bytes(chunked + "64\r\n", body.Take(20).ToArray()))[0]);
            // A size line with an extension, 0x1e = 30 bytes, leaves only the headers in the text.
            Assert.Equal(chunked, Shown(Bytes(chunked + "1e;ext=1\r\n", body))[0]);

            const string gzip = "HTTP/1.1 200 OK\r\nContent-Encoding: gzip\r\n\r\n";
            var zipped = new MemoryStream();
            using (var gz = new GZipStream(zipped, CompressionMode.Compress))
                gz.Write(body, 0, body.Length);
            // Removing bytes 15 to 24 breaks the gzip stream, and the text then equals the raw
            // bytes read as ASCII.
            byte[] gap = zipped.ToArray().Take(15).Concat(zipped.ToArray().Skip(25)).ToArray();
            // The text box ends its text at the first NUL.
            Assert.Equal((gzip + Encoding.ASCII.GetString(gap)).Split('\0')[0], Shown(Bytes(gzip, gap))[0]);

            const string quoted = "HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=\"utf-8\"\r\n\r\n";
            // A quoted charset still yields the body text, and the encoding box is left at ASCII.
            Assert.Equal(new[] { quoted + text, "ASCII" }, Shown(Bytes(quoted, body)));
            // An encoding name that cannot be found appears in the text, and the call still
            // returns.
            Assert.Contains("no-such-charset", Shown(Bytes(quoted, body), "no-such-charset")[0]);
        }

        [Fact]
        public void Saved_packets_load_back_the_same()
        {
            // A sequence number near the uint maximum and the bytes 0 and 255 probe the edges of
            // the stored values.
            var packets = new List<DataArrivedEventArgs>
            {
                Packets.Arrived("192.168.200.1", 443, "10.0.0.1", 50000, 0xFFFFFFF0, new byte[] { 0, 1, 255 }),
                Packets.Arrived("10.0.0.1", 50000, "192.168.200.1", 443, 7, Encoding.ASCII.GetBytes("GET /")),
            };
            string file = Path.GetTempFileName();
            DataStore.Save(packets, file);
            var loaded = (List<DataArrivedEventArgs>)DataStore.Load(file);
            File.Delete(file);

            Assert.Equal(packets.Count, loaded.Count);
            for (int i = 0; i < packets.Count; i++)
            {
                Assert.Equal(packets[i].Source, loaded[i].Source);
                Assert.Equal(packets[i].Destination, loaded[i].Destination);
                Assert.Equal(packets[i].SequenceNumber, loaded[i].SequenceNumber);
                Assert.Equal(packets[i].Time, loaded[i].Time);
                Assert.Equal(packets[i].Data, loaded[i].Data);
            }
        }
    }
}
