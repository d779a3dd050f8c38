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
            var ip = new IPPackage(buf);
            var tcp = new TCPPackage(ip, buf);

            Assert.Equal(20, ip.HeardSize);
            Assert.Equal(4, ip.Version);
            Assert.Equal(45, ip.PackageSize);
            Assert.Equal(ProtocolType.Tcp, ip.Protocol);
            Assert.False(((IFilterable)tcp).Discard);
            Assert.Equal(new IPEndPoint(IPAddress.Parse("10.0.0.1"), 1234), tcp.SourceEndPoint);
            Assert.Equal(new IPEndPoint(IPAddress.Parse("10.0.0.2"), 80), tcp.DestinationEndPoint);
            Assert.Equal(0x01020304u, tcp.SequenceNumber);
            Assert.Equal(20, tcp.HeadSize);
            Assert.Equal(Hello, tcp.Data);
            // The segment carries ACK (0x10) only; its data marks it Push (0x08) too.
            Assert.Equal((TCPFlags)0x18, tcp.Flags);
        }

        [Fact]
        public void Short_or_empty_segments_are_discarded_and_bytes_past_the_packet_are_not_data()
        {
            byte[] full = Packets.Segment("10.0.0.1", 1234, "10.0.0.2", 80, 1, Hello);
            byte[] cut = new byte[30];
            Array.Copy(full, cut, cut.Length);
            Assert.True(((IFilterable)Packets.Tcp(cut)).Discard);
            Assert.True(((IFilterable)Packets.Tcp(Packets.Segment("10.0.0.1", 1234, "10.0.0.2", 80, 1, new byte[0]))).Discard);
            Assert.Throws<ArgumentException>(() => new IPPackage(new byte[19]));

            TCPPackage padded = Packets.Tcp(Packets.Segment("10.0.0.1", 1234, "10.0.0.2", 80, 1, Hello, padding: 6));
            Assert.Equal(Hello, padded.Data);
        }

        [Fact]
        public void VerifyChecksum_accepts_an_intact_header_and_refuses_a_changed_or_short_one()
        {
            byte[] buf = Packets.Segment("192.168.1.10", 1234, "10.0.0.2", 80, 1, Hello);
            Assert.True(IPPackage.VerifyChecksum(buf));
            buf[15] ^= 1;
            Assert.False(IPPackage.VerifyChecksum(buf));
            Assert.False(IPPackage.VerifyChecksum(new byte[10]));
        }
    }
}
