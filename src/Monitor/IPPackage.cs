/*
 * Decodes the fixed IPv4 header at the start of a raw packet buffer. It pins the bytes, overlays
 * the ip_hdr struct on them and copies each field into a read-only property. Only the total length
 * is byte-swapped into host order. Identification, CheckSum, SourceIP and DestinationIP keep the
 * raw values as they sit in memory. VerifyChecksum works on its own, without building an instance,
 * and checks the header with the ones' complement sum.
 */
using System;
using System.Net.Sockets;

namespace SocketMonitor.Monitor
{
    public class IPPackage
    {
        #region 构造函数
        public unsafe IPPackage(byte[] buf)
        {
            if (buf == null)
            {
                throw new ArgumentNullException("buf");
            }
            // The check is against the struct size only; the header length stored in the buffer is
            // not compared with the buffer length here.
            if (buf.Length < sizeof(ip_hdr))
            {
                throw new ArgumentException("buf");
            }
            fixed (byte* pBuffer = buf)
            {
                ip_hdr* aIpHdr = (ip_hdr*)pBuffer;
                // The low nibble counts 32-bit words, so 0x45 gives 5 << 2 = 20 bytes and version
                // 4.
                HeardSize = ((aIpHdr->h_lenver) & 0x0f) << 2;
                Version = (aIpHdr->h_lenver & 0xf0) >> 4;
                // DiffServ is the single TOS byte. Next, total_len is swapped from network order:
                // wire bytes 0x00 0x3C are read as 0x3C00 and become 60.
                DiffServ = aIpHdr->tos;
                //总长度
                PackageSize = (aIpHdr->total_len & 0xff00) >> 8 | (aIpHdr->total_len & 0xff) << 8;
                Identification = aIpHdr->ident;
                // The field lies in network order: its first byte, the low one here, holds the three
                // flag bits and the top five bits of the 13-bit offset.
                FragmentFlags = (aIpHdr->frag_and_flags & 0xe0) >> 5;
                // For wire bytes 0x20 0x10 read as 0x1020, the flags become (0x20 & 0xE0) >> 5 = 1
                // and the offset becomes (0x20 & 0x1F) << 8 | 0x10 = 16.
                Fragment = (aIpHdr->frag_and_flags & 0x1f) << 8 | aIpHdr->frag_and_flags >> 8;
                TTL = aIpHdr->ttl;
                //协议类型
                //url://msdn.microsoft.com/zh-cn/library/system.net.sockets.protocoltype.aspx
                Protocol = (ProtocolType)aIpHdr->proto;
                //校验和  
                CheckSum = aIpHdr->checksum;
                // The addresses are not swapped, so their byte order matches the buffer layout as
                // read by the host.
                SourceIP = aIpHdr->sourceip;
                DestinationIP = aIpHdr->destip;
            }
        }
        #endregion

        #region 返回各个值
        public int HeardSize { get; private set; }
        public int Version { get; private set; }
        public int PackageSize { get; private set; }
        public ProtocolType Protocol { get; private set; }
        /// <summary>
        /// 标识一个包分成的多个分段。
        /// </summary>
        public int Identification { get; private set; }
        /// <summary>
        /// 为IP头部的3位分段标识
        /// </summary>
        public int FragmentFlags { get; private set; }
        /// <summary>
        /// IP头部的13位偏移量
        /// </summary>
        public int Fragment { get; private set; }
        /// <summary>
        /// 以秒为单位的包存在时间。
        /// </summary>
        public int TTL { get; private set; }
        /// <summary>
        /// 包的校检和
        /// </summary>
        public int CheckSum { get; private set; }
        /// <summary>
        /// 源IP
        /// </summary>
        public UInt32 SourceIP { get; private set; }
        /// <summary>
        /// 目标IP
        /// </summary>
        public UInt32 DestinationIP { get; private set; }

        public int DiffServ { get; private set; }
        #endregion

        /// <summary>
        /// 验证ip头校验
        /// </summary>
        /// <returns></returns>
        public unsafe static bool VerifyChecksum(byte[] buf)
        {
            // A null or too-short buffer is reported as invalid rather than throwing.
            if (buf == null || buf.Length < sizeof(ip_hdr))
            {
                return false;
            }
            fixed (byte* pBuffer = buf)
            {
                ip_hdr* aIpHdr = (ip_hdr*)pBuffer;
                int aHeardSize = ((aIpHdr->h_lenver) & 0x0f) << 2;

                // A header length that claims more bytes than the buffer holds fails, so the sum
                // never reads past the pinned array.
                if (aHeardSize > buf.Length)
                {
                    return false;
                }

                ushort* pwIP = (ushort*)pBuffer;
                // The checksum field itself is included in the sum below, so a correct header sums
                // to all ones.
                uint aIpcksum = aIpHdr->checksum;

                // A zero checksum field is accepted without summing.
                if (aIpcksum == 0)
                {
                    return true;
                }

                uint awCksum = 0;

                //rfc1071
                for (; aHeardSize > 1; aHeardSize -= 2)
                {
                    awCksum += *(pwIP++);
                }

                if (aHeardSize == 1) //奇校验 
                {
                    awCksum += *((byte*)pwIP);
                }

                // Carries are folded twice. For example, 0x2FFFD becomes 2 + 0xFFFD = 0xFFFF, and
                // the second fold adds 0, so the header passes.
                awCksum = (awCksum >> 16) + (awCksum & 0xffff);
                awCksum += (awCksum >> 16);
                return ((ushort)awCksum == 0xffff);
            }
        }
    }
}
