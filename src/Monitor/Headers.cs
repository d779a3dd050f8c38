using System;

namespace SocketMonitor.Monitor
{
    [Flags]
    public enum TCPFlags
    {
        Push = 0x08
    }

    /// <summary>
    /// IPv4 header as it lies on the wire, 20 bytes without options.
    /// </summary>
    struct ip_hdr
    {
        public byte h_lenver;
        public byte tos;
        public ushort total_len;
        public ushort ident;
        public ushort frag_and_flags;
        public byte ttl;
        public byte proto;
        public ushort checksum;
        public uint sourceip;
        public uint destip;
    }

    /// <summary>
    /// TCP header as it lies on the wire, 20 bytes without options.
    /// </summary>
    struct Tcp_hdr
    {
        public ushort th_sport;
        public ushort th_dport;
        public uint th_seq;
        public uint th_ack;
        public byte th_lenres;
        public byte th_flag;
        public ushort th_win;
        public ushort th_sum;
        public ushort th_urp;
    }
}
