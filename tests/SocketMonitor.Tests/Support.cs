using System;
using System.IO;
using System.Net;
using System.Reflection;
using SocketMonitor;
using SocketMonitor.Filter;
using SocketMonitor.Monitor;

// Config, FilterProc and Program hold static state, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SocketMonitor.Tests
{
    /// <summary>
    /// Joins the parts as Program.Main does, and reaches the forms' private members.
    /// </summary>
    static class App
    {
        const BindingFlags Instance = BindingFlags.NonPublic | BindingFlags.Instance;
        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;

        static App()
        {
            Config.OnChanged += new ConfigSavedEventHandler(FilterProc.Config_OnChnaged);
            Monitor.Filter.OnPortPackage = new TCPPackageHandler(FilterProc.PortFilter);
            Monitor.Filter.OnIPPackage = new IPPackageHandler(FilterProc.IPFilter);
            typeof(Program).GetField("Porter", Static).SetValue(null, new PortHelper());
        }

        /// <summary>
        /// Config.Defualt as on a first start: no config.json and nothing loaded yet.
        /// </summary>
        public static Config FreshConfig()
        {
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "config.json");
            return ReloadConfig();
        }

        /// <summary>
        /// Config.Defualt read again from config.json, as the next start reads it.
        /// </summary>
        public static Config ReloadConfig()
        {
            typeof(Config).GetField("_cfg", Static).SetValue(null, null);
            Config cfg = Config.Defualt;
            cfg.Apply();
            return cfg;
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, Instance).GetValue(o);
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, Instance).SetValue(o, value);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, Instance).Invoke(o, args);
        }

        public static RawSocket BoundSocket(string ip)
        {
            var sck = new RawSocket();
            typeof(RawSocket).GetProperty("BindIP").SetValue(sck, IPAddress.Parse(ip));
            return sck;
        }
    }

    static class Packets
    {
        /// <summary>
        /// An IPv4 packet (20-byte header with its checksum) holding a TCP segment (20-byte
        /// header with its checksum, ACK only) with the payload, followed by padding bytes outside
        /// the packet.
        /// </summary>
        public static byte[] Segment(string src, int sport, string dst, int dport, uint seq, byte[] payload, int padding = 0)
        {
            byte[] b = new byte[40 + payload.Length + padding];
            int total = 40 + payload.Length;
            b[0] = 0x45;
            b[2] = (byte)(total >> 8);
            b[3] = (byte)total;
            b[8] = 64;
            b[9] = 6;
            IPAddress.Parse(src).GetAddressBytes().CopyTo(b, 12);
            IPAddress.Parse(dst).GetAddressBytes().CopyTo(b, 16);
            Checksum(b, 0, 20, 0, 10);
            b[20] = (byte)(sport >> 8);
            b[21] = (byte)sport;
            b[22] = (byte)(dport >> 8);
            b[23] = (byte)dport;
            b[24] = (byte)(seq >> 24);
            b[25] = (byte)(seq >> 16);
            b[26] = (byte)(seq >> 8);
            b[27] = (byte)seq;
            b[32] = 0x50;
            b[33] = 0x10;
            payload.CopyTo(b, 40);
            // The TCP checksum covers the pseudo-header: both addresses (bytes 12 to 19), the
            // protocol and the segment's length.
            Checksum(b, 12, total, 6u + (uint)total - 20, 36);
            return b;
        }

        static void Checksum(byte[] b, int from, int to, uint sum, int at)
        {
            for (int i = from; i < to; i += 2)
                sum += (uint)(b[i] << 8 | (i + 1 < to ? b[i + 1] : 0));
            sum = (sum >> 16) + (sum & 0xffff);
            sum += sum >> 16;
            b[at] = (byte)(~sum >> 8);
            b[at + 1] = (byte)~sum;
        }

        public static TCPPackage Tcp(byte[] buf)
        {
            return new TCPPackage(new IPPackage(buf), buf);
        }

        public static DataArrivedEventArgs Arrived(string src, int sport, string dst, int dport, uint seq, byte[] payload)
        {
            return new DataArrivedEventArgs(Tcp(Segment(src, sport, dst, dport, seq, payload)));
        }
    }
}
