/*
 * Finds which process owns a TCP connection seen on this host by reading the Windows IPv4
 * owner-PID TCP table. The constructor records the host's IPv4 addresses as uints. The public
 * GetPIDByTcpPort picks whichever endpoint is local and searches a linked-list cache of unmanaged
 * nodes. On a miss the private overload fills pBuf from GetExtendedTcpTable and returns the
 * matching row, which is copied into a new node. pBuf and the nodes are unmanaged memory owned by
 * the instance and freed by Dispose or the finalizer.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
namespace SocketMonitor.Monitor
{
    internal class PortHelper:IDisposable
    {
        /// <summary>
        /// One table row; the ports hold network byte order in their low 16 bits, which is why
        /// lookups compare them with a byte-swapped port.
        /// </summary>
        public struct MIB_TCPROW_OWNER_PID
        {
            public uint state;
            public uint localAddr;
            public uint LocalPort;
            public uint remoteAddr;
            public uint RemotePort;
            public int owningPid;

        }
        public struct MIB_TCPTABLE_OWNER_PID
        {
            public uint dwNumEntries;
            MIB_TCPROW_OWNER_PID table;
        }
        private enum TCP_TABLE_CLASS
        {
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            TCP_TABLE_OWNER_PID_ALL,
            TCP_TABLE_OWNER_MODULE_LISTENER,
            TCP_TABLE_OWNER_MODULE_CONNECTIONS,
            TCP_TABLE_OWNER_MODULE_ALL
        }
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern unsafe uint GetExtendedTcpTable(MIB_TCPTABLE_OWNER_PID*
            pTcpTable,
         ref int dwOutBufLen, bool sort, int ipVersion, TCP_TABLE_CLASS tblClass,int reserved);
        /// <summary>
        /// Reused across lookups and grown with ReAllocHGlobal; pBufSize keeps its size so the next
        /// query can try it before growing.
        /// </summary>
        unsafe MIB_TCPTABLE_OWNER_PID* pBuf = null;
        int pBufSize;
        const int AF_INET = 2;    // IP_v4




        struct PPStuct
        {
            public uint localAddr;
            public ushort localPort;
            public uint remoteAddr;
            public ushort remotePort;
            public int pid;
            public uint ticks;
            public unsafe PPStuct* Next;
        }
        unsafe PPStuct* cache = null;
        int PPStuctSize;
        uint[] localIP;
        public unsafe PortHelper()
        {
            PPStuctSize=Marshal.SizeOf(typeof(PPStuct));
            pBuf = null;
            var tmp = Dns.GetHostAddresses(Dns.GetHostName());
            List<uint> list =new List<uint>();
            foreach (var ip in tmp)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    var t = ip.GetAddressBytes();
                    uint uip = t[0];
                    uip |= ((uint)t[1]) << 8;
                    uip |= ((uint)t[2] )<< 16;
                    uip |= ((uint)t[3]) << 24;
                    list.Add(uip);
                }

            }
            localIP= list.ToArray();
        }
        /// <summary>
        /// Returns the owning PID, or -1 when neither endpoint address is a local IPv4 address or
        /// when no table row matches.
        /// </summary>
        public unsafe int GetPIDByTcpPort(IPEndPoint sPoint,IPEndPoint dPoint)
        {
            uint ip = 0;
            uint sip;
            uint dip;
            var bip = sPoint.Address.GetAddressBytes();
            sip = bip[0];
            sip |= ((uint)bip[1]) << 8;
            sip |= ((uint)bip[2]) << 16;
            sip |= ((uint)bip[3]) << 24;
            bip = dPoint.Address.GetAddressBytes();
            dip = bip[0];
            dip |= ((uint)bip[1]) << 8;
            dip |= ((uint)bip[2]) << 16;
            dip |= ((uint)bip[3]) << 24;
            int port=-1;
            for (int i = localIP.Length - 1; i >= 0; i--)
            {
                if(sip==localIP[i])
                {
                    ip = sip;
                    port = sPoint.Port;
                    break;
                }
                else if(dip==localIP[i])
                {
                    ip =dip;
                    port = dPoint.Port;
                    break;
                }
            }
            if(port<0)
            {
                return -1;
            }
            // Swaps the port into network order to match the table: port 80 (0x0050) becomes
            // 0x5000.
            ushort p = (ushort)(((port & 0xff) << 8) | ((port & 0xff00) >> 8));
            uint ticks = GetTickCount();


            PPStuct* pp = null;
            PPStuct* c = cache;
            if (cache != null)
            {
                // One pass both looks for a node matching on either side and frees nodes idle for
                // more than 5000 ticks (100000 / 20); the unsigned subtraction stays correct when
                // GetTickCount wraps.
                while (c != null)
                {
                    if ((c->localAddr == ip && c->localPort == p) || (c->remoteAddr == ip && c->remotePort == p))
                    {
                        break;
                    }
                    else if (ticks - c->ticks > 100000 / 20)
                    {
                        if (pp == null)
                        {
                            cache = c->Next;
                            Marshal.FreeHGlobal((IntPtr)c);
                            c = cache;
                        }
                        else
                        {
                            pp->Next = c->Next;
                            Marshal.FreeHGlobal((IntPtr)c);
                            // Stepping back to the kept node makes the next pass re-test it and
                            // then move on to the freed node's successor.
                            c = pp;
                        }
                    }
                    else
                    {
                        pp = c;
                        c = c->Next;
                    }
                }
                // c is non-null only after a break, that is on a hit; refreshing ticks keeps an
                // active entry from expiring.
                if (c != null)
                {
                    c->ticks = ticks;
                    return c->pid;
                }
            }

            // On a miss pp is the last kept node, or null when the list is empty, so the new node
            // goes at the tail or becomes the head.
            var temp = GetPIDByTcpPort(ip, p);
            if (temp == null)
            {
                return -1;
            }
            // Fields are copied at once because the row points into pBuf, which the next table
            // query may move or overwrite.
            c = (PPStuct*)Marshal.AllocHGlobal(PPStuctSize);
            c->localAddr = temp->localAddr;
            c->localPort =(ushort)temp->LocalPort;
            c->Next = null;
            c->pid = temp->owningPid;
            c->remoteAddr = temp->remoteAddr;
            c->remotePort = (ushort)temp->RemotePort;
            c->ticks = ticks;
            if (pp == null)
            {
                cache = c;
            }
            else
            {
                pp->Next = c;
            }
            return c->pid;
        }
        private unsafe MIB_TCPROW_OWNER_PID* GetPIDByTcpPort(uint address, uint port)
        {
            int len = pBufSize;
            var r = GetExtendedTcpTable(pBuf, ref len, false, AF_INET, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0);
            while (true)
            {
                // 122 means the buffer was too small and len now holds the needed size; pBuf is
                // allocated or resized to it and the call is retried until it returns 0.
                if (r == 122)
                {
                    if (pBuf == null)
                        pBuf = (MIB_TCPTABLE_OWNER_PID*)Marshal.AllocHGlobal(len);
                    else
                        pBuf = (MIB_TCPTABLE_OWNER_PID*)Marshal.ReAllocHGlobal((IntPtr)pBuf, new IntPtr(len));
                    pBufSize = len;
                    r = GetExtendedTcpTable(pBuf, ref len, false, AF_INET, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0);
                }

                if (r == 0)
                {
                    break;
                }
                else if (r == 122)
                {
                    continue;
                }
                throw new Exception("bad ret on check " + r);
            }
            var p = pBuf;
            uint* pi = (uint*)(pBuf);
            // Rows begin right after the 4-byte dwNumEntries count.
            pi++;
            var row = (MIB_TCPROW_OWNER_PID*)pi;
            for (int i = 0; i < p->dwNumEntries; i++)
            {
                if (row->localAddr == address && row->LocalPort == port)
                {
                    return row;
                }
                if (row->remoteAddr == address && row->RemotePort == port)
                {
                    return row;
                }
                row++;
            }
            return null;
        }
        [DllImport("kernel32.dll")]
        static extern uint GetTickCount();
        /// <summary>
        /// Frees the unmanaged memory when Dispose was not called; after Dispose pBuf is null, so
        /// this does nothing.
        /// </summary>
        unsafe ~PortHelper()
        {
            if (pBuf != null)
            {
                Dispose();
            }
        }


        /// <summary>
        /// Frees the table buffer, then walks the cache freeing each node; a second call finds both
        /// pointers null and frees nothing.
        /// </summary>
        public unsafe void Dispose()
        {
            if (pBuf != null)
            {
                Marshal.FreeHGlobal((IntPtr)pBuf);
            }
            pBuf = null;
            while (cache != null)
            {
                var temp = cache->Next;
                Marshal.FreeHGlobal((IntPtr)cache);
                cache = temp;
            }
            cache = null;
        }
    }
}
