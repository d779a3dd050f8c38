/*
 * Parses the TCP header and payload of a captured IPv4 packet, and keeps a per-connection payload
 * accumulator. The TCPPackage constructor reads header fields at the IP header offset, runs the
 * port filter delegate, then copies the payload into Data. It marks itself discarded, visible
 * through IFilterable.Discard, when the buffer is too short, the filter rejects it, or there is no
 * payload. VerifyChecksum works from the raw buffer alone, and TCPState joins appended chunks on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Net;
namespace SocketMonitor.Monitor
{
    /// <summary>
    /// Payload chunks are kept in append order and DataLength is their running total, so chunks of
    /// 3 and 5 bytes make GetData return one 8-byte array.
    /// </summary>
    public class TCPState
    {
        public int lPort;
        public int rPort;
        public UInt32 SeqNum;
        public uint AckNum;
        List<byte[]> dataList;
        public byte[] GetData()
        {
            if(dataList==null)
            {
                return null;
            }
            byte[] ret = new byte[DataLength];
            int p = 0;
            for(int i=0;i<dataList.Count;i++)
            {
                var temp = dataList[i];
                Array.Copy(dataList[i], 0, ret, p, temp.Length);
                p += temp.Length;
            }
            return ret;
        }
        public int DataLength
        {
            get;private set;
        }
        public void AppendData(byte[] data)
        {
            if(data==null)
            {
                return;
            }
            if(data.Length==0)
            {
                return;
            }
            if(dataList==null)
            {
                dataList=new List<byte[]>();
            }
            dataList.Add(data);
            DataLength += data.Length;
        }
        public void ClearData()
        {
            DataLength = 0;
            if(dataList==null)
            {
                return;
            }
            dataList.Clear();
            dataList = null;
        }
    }
    public class TCPPackage : ITProtocolPackage, IFilterable
    {
        static Dictionary<uint, TCPState> tcpFlags = new Dictionary<uint, TCPState>();//连接表
        bool _discard;
        public byte[] Data
        {
            get;
            private set;
        }
        public unsafe TCPPackage(IPPackage ipPack, byte[] buf)
        {
            // Rejects a negative IP header size, or too few bytes after it for a full TCP header,
            // before any pointer read.
            if (ipPack.HeardSize < 0 || buf.Length - ipPack.HeardSize < sizeof(Tcp_hdr))
            {
                _discard = true;
                return;
            }
            fixed (byte* p = buf)
            {
                var ptcp = (Tcp_hdr*)(p + ipPack.HeardSize);
                // The swap moves the two port bytes into the upper half of an int, so shifting by
                // 16 gives host order: raw bytes 0x00 0x50 give 80.
                SourcePort = 0xffff & (IPAddress.NetworkToHostOrder((int)ptcp->th_sport)>>16);
                DestinationPort = 0xffff & (IPAddress.NetworkToHostOrder((int)ptcp->th_dport)>>16);
                
                SequenceNumber = (uint)(IPAddress.NetworkToHostOrder((int)ptcp->th_seq));
                AcknowledgementNumber = (uint)(IPAddress.NetworkToHostOrder((int)ptcp->th_ack));
                // The data-offset nibble counts 32-bit words; masking the high nibble and shifting
                // right by 2 multiplies it by 4, so 0x50 gives 20 bytes.
                HeadSize = (ptcp->th_lenres & 0xf0) >> 2;
                Flags = (TCPFlags)ptcp->th_flag;
                WindowSize = (ushort)IPAddress.NetworkToHostOrder((short)ptcp->th_win);
                UrgentPoint = (ushort)IPAddress.NetworkToHostOrder((short)ptcp->th_urp);
            }
           // The filter runs once the ports are set, but IPPackge is assigned only after it, so
           // the delegate must not read the endpoint properties.
           if(Filter.OnPortPackage!=null && !Filter.OnPortPackage(this))
            {
                _discard = true;

                return;
            }
            IPPackge = ipPack;
            int headEnd = ipPack.HeardSize + HeadSize;
            // Payload ends at the smaller of the IP total length and the captured byte count: a
            // total of 60 with 20-byte IP and TCP headers leaves 20 bytes.
            int dataLen = Math.Min(ipPack.PackageSize, buf.Length) - headEnd;
            if (dataLen <1)
            {
                _discard = true;
                return;
            }
            Data = new byte[dataLen];

            if(dataLen>0)
            {
                Flags |= TCPFlags.Push;
                Array.Copy(buf, headEnd, Data, 0, dataLen);
            }
        }



        public IPPackage IPPackge
        {
            get;private set;
        }

        /// <summary>
        /// Built on first read and cached; it reads IPPackge, so it is only usable on packages that
        /// were not discarded.
        /// </summary>
        public IPEndPoint SourceEndPoint

        {
            get
            {
                if(_sEP!=null)
                {
                    return _sEP;
                }
                _sEP = new IPEndPoint(IPPackge.SourceIP, SourcePort);
                return _sEP;
            }
        }
        IPEndPoint _sEP;
        IPEndPoint _dEP;
        public IPEndPoint DestinationEndPoint

        {
            get
            {
                if (_dEP != null)
                {
                    return _dEP;
                }
                _dEP = new IPEndPoint( IPPackge.DestinationIP,DestinationPort);
                return _dEP;
            }
        }
        public int SourcePort
        {
            get;private set;
        }
        public int DestinationPort
        {
            get;private set;
        }
        public UInt32 SequenceNumber
        {
            get;private set;
        }
        public UInt32 AcknowledgementNumber
        {
            get;private set;
        }

        public int HeadSize {
            get;private set;
        }

        public TCPFlags Flags
        {
            get; private set;
        }
 
        public ushort WindowSize
        {
            get;private set;
        }
        public UInt16 CheckSum
        {
            get;private set;
        }
        public UInt16 UrgentPoint
        {
            get;private set;
        }
        /// <summary>
        /// Takes the IP header length from the buffer's low nibble and treats every byte after it,
        /// up to the buffer's end, as the segment. Returns true when the one's-complement sum,
        /// stored checksum included, is 0xffff.
        /// </summary>
        public unsafe static bool VerifyChecksum(byte[] buf)
        {
            if (buf == null || buf.Length < sizeof(ip_hdr))
            {
                return false;
            }
            fixed (byte* mp = buf)
            {
                var h = (ip_hdr*)mp;
                int ipHeadSize = (h->h_lenver & 0xf) << 2;
                if (buf.Length - ipHeadSize < sizeof(Tcp_hdr))
                {
                    return false;
                }
                var t = (Tcp_hdr*)(mp + ipHeadSize);
                ushort* p;

                p = (ushort*)t;

                uint checkSum = 0;
                ushort oSum = t->th_sum;

                // The words below are summed as they lie in the buffer, and the stored checksum with
                // them, so the pseudo-header's length and protocol go in network order too.
                checkSum = (ushort)IPAddress.HostToNetworkOrder((short)(buf.Length - ipHeadSize));

                checkSum += (ushort)IPAddress.HostToNetworkOrder((short)h->proto);
                checkSum += (h->sourceip &0xffff);//分高低16位累加，避免溢出
                checkSum += (h->sourceip >>16);
                checkSum += (h->destip &0xffff);
                checkSum += (h->destip >> 16);

                
         
                ipHeadSize = buf.Length - ipHeadSize;
                while (ipHeadSize > 1)
                {
                    checkSum += *p++;
                    ipHeadSize -= 2;
                }

                if (ipHeadSize == 1)
                {
                    // An odd last byte is added as the low byte of a word, which in this byte
                    // order equals padding it with a trailing zero.
                    checkSum += *(byte*)p;
                }
                checkSum = (checkSum >> 16) + (checkSum & 0xffff);//结果可能超过16位，把高16位加到低16位上
                // A second carry fold is needed: 0x2FFFF folds to 0x10001, adding its carry gives
                // 0x10002, and its low 16 bits 0x0002 are the correct sum.
                checkSum += (checkSum >> 16);

                bool access = (ushort)checkSum == 0xffff;
                int fromPort = t->th_sport >> 8 | (t->th_sport & 0xff) << 8;
                System.Console.WriteLine("fromPort:{2} oSum:{0},cSum{1} {3}", oSum, checkSum, fromPort, access);
                return access;
            }
        }

        bool IFilterable.Discard
        {
            get
            {
                return _discard;
            }
        }
    }
}
