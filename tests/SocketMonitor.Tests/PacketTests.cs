/*
 * Builds raw IPv4/TCP buffers with Packets.Segment and edits single bytes in them. It then checks
 * the fields that IPPackage and TCPPackage read and which segments get marked for discarding. It
 * also checks how the static VerifyChecksum methods judge intact, altered and short buffers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SocketMonitor.Monitor;
using Xunit;

namespace SocketMonitor.Tests
{
    public class PacketTests
    {
        static readonly byte[] Hello = Encoding.ASCII.GetBytes("hello");

        public PacketTests()
        {
            App.FreshConfig();
        }

        [Fact]
        public void A_segment_is_read_from_its_ip_and_tcp_headers()
        {
            byte[] buf = Packets.Segment("10.0.0.1", 1234, "10.0.0.2", 80, 0x01020304, Hello);
            // More fragments at offset 0x102; ack 0x05060708, window 0x0A0B, urgent pointer 3.
            buf[6] = 0x21;
            buf[7] = 0x02;
            // Bytes 28 to 31 hold the acknowledgement number; neither checksum is recomputed after
            // these edits.
            new byte[] { 5, 6, 7, 8 }.CopyTo(buf, 28);
            buf[34] = 0x0A;
            buf[35] = 0x0B;
            // Low byte of the urgent pointer, which sits in bytes 38 and 39.
            buf[39] = 3;
            var ip = new IPPackage(buf);
            var tcp = new TCPPackage(ip, buf);

            Assert.Equal(20, ip.HeardSize);
            Assert.Equal(4, ip.Version);
            // 20 IP header bytes + 20 TCP header bytes + 5 payload bytes, taken from bytes 2 and
            // 3.
            Assert.Equal(45, ip.PackageSize);
            Assert.Equal(ProtocolType.Tcp, ip.Protocol);
            Assert.Equal(1, ip.FragmentFlags);
            Assert.Equal(0x102, ip.Fragment);
            Assert.False(((IFilterable)tcp).Discard);
            Assert.Equal(new IPEndPoint(IPAddress.Parse("10.0.0.1"), 1234), tcp.SourceEndPoint);
            Assert.Equal(new IPEndPoint(IPAddress.Parse("10.0.0.2"), 80), tcp.DestinationEndPoint);
            Assert.Equal(0x01020304u, tcp.SequenceNumber);
            Assert.Equal(0x05060708u, tcp.AcknowledgementNumber);
            Assert.Equal(0x0A0B, tcp.WindowSize);
            Assert.Equal(3, tcp.UrgentPoint);
            // Data offset nibble 5 in byte 32 gives 5 × 4 = 20 bytes.
            Assert.Equal(20, tcp.HeadSize);
            Assert.Equal(Hello, tcp.Data);
            // The segment carries ACK (0x10) only; its data marks it Push (0x08) too.
            Assert.Equal((TCPFlags)0x18, tcp.Flags);
        }

        [Fact]
        public void Short_or_empty_segments_are_discarded_and_bytes_past_the_packet_are_not_data()
        {
            byte[] full = Packets.Segment("10.0.0.1", 1234, "10.0.0.2", 80, 1, Hello);
            // 30 bytes stop inside the TCP header, which ends at byte 40.
            byte[] cut = new byte[30];
            Array.Copy(full, cut, cut.Length);
            Assert.True(((IFilterable)Packets.Tcp(cut)).Discard);
            // A whole segment with no payload is discarded as well.
            Assert.True(((IFilterable)Packets.Tcp(Packets.Segment("10.0.0.1", 1234, "10.0.0.2", 80, 1, new byte[0]))).Discard);
            // Fewer than 20 bytes cannot hold an IP header, so the constructor throws instead of
            // discarding.
            Assert.Throws<ArgumentException>(() => new IPPackage(new byte[19]));

            // The six bytes past the 45 given by the total length field are not taken as data.
            TCPPackage padded = Packets.Tcp(Packets.Segment("10.0.0.1", 1234, "10.0.0.2", 80, 1, Hello, padding: 6));
            Assert.Equal(Hello, padded.Data);
        }

        [Fact]
        public void VerifyChecksum_accepts_intact_ip_and_tcp_headers_and_refuses_a_changed_or_short_one()
        {
            byte[] buf = Packets.Segment("192.168.1.10", 1234, "10.0.0.2", 80, 1, Hello);
            byte[] copy = (byte[])buf.Clone();
            Assert.True(TCPPackage.VerifyChecksum(buf));
            // Verifying leaves the buffer unchanged.
            Assert.Equal(copy, buf);
            Assert.True(IPPackage.VerifyChecksum(buf));
            // Byte 15 is the last source-address byte, covered by both the IP header checksum and
            // the TCP pseudo-header, so both checks now fail.
            buf[15] ^= 1;
            Assert.False(IPPackage.VerifyChecksum(buf));
            Assert.False(TCPPackage.VerifyChecksum(buf));
            // A buffer too short for a header gives false rather than throwing.
            Assert.False(IPPackage.VerifyChecksum(new byte[10]));
        }
    }
}
