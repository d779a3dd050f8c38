/*
 * Captures IPv4 packets on one local interface through a raw socket in receive-all mode, and
 * raises DataArrived for TCP segments that carry data. Start binds the socket and queues Core on
 * the thread pool. Core queues DataProc, then copies each received packet into a shared queue and
 * signals _syncer. DataProc drains the queue and parses each packet through Receive. _packCount
 * counts queued packets under the queue lock. A null _socket is the stop signal both loops poll,
 * and Dispose sets it before closing the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace SocketMonitor.Monitor
{
    internal class RawSocket : IDisposable
    {
        /// <summary>
        /// Serves as both the socket receive buffer size and the read buffer length, enough for the
        /// largest IPv4 packet.
        /// </summary>
        private const int receive_buf_size = 65535;
        private Socket _socket;
        public event DataArrivedEventHandler DataArrived;
        private EventWaitHandle _syncer;
        private int _packCount;
        /// <summary>
        /// 启动捕获监听功能
        /// </summary>
        public bool Start()
        {
            if(_socket!=null)
            {
                return true;
            }

            if (!CreateAndBindSocket())
            {
                return false;
            }

            ThreadPool.QueueUserWorkItem(Core);
            return true;
        }
        public IPAddress BindIP

        {
            get;private set;
        }
        /// <summary>
        /// _syncer is created here before DataProc is queued, so DataProc never finds it null.
        /// </summary>
        void Core(object s)
        {
            byte[] buf = new byte[receive_buf_size];
            Queue<byte[]> dataPool=new Queue<byte[]>();
            _syncer=new EventWaitHandle(false, EventResetMode.ManualReset);
       
            ThreadPool.QueueUserWorkItem(DataProc,dataPool);
            int revSize = 0;
            int errorCount=0;
            while (_socket != null)
            {
                try
                {
                    revSize = _socket.Receive(buf, SocketFlags.None);
                    errorCount = 0;
                }
                catch (SocketException)
                {
                    // A null socket means Dispose closed it, which is what made Receive fail, so
                    // the loop ends quietly.
                    if (_socket == null)
                        break;
                    // Consecutive errors are skipped until the twelfth, which is rethrown on the
                    // pool thread; any successful read resets the count.
                    if (errorCount++ > 10)
                        throw;

                    continue;
                }
                if (revSize == 0)
                    continue;
                // Copies only the received bytes into a new array because buf is overwritten by
                // the next Receive.
                var tempBuf = new byte[revSize];
                for (int i = 0; i < revSize; i++)
                {
                    tempBuf[i] = buf[i];
                }
                lock (dataPool)
                {
                    dataPool.Enqueue(tempBuf);
                    _packCount++;
                }
                // Set after the lock is released, so DataProc may already have taken this packet
                // and later wake to an empty queue, which it handles.
                _syncer.Set();
               
            }

        }
        public int PackCount
        {
            get
            {
                return _packCount;
            }
        }
        void DataProc(object s)
        {
            Queue<byte[]> q = (Queue<byte[]>) s;
            _syncer.WaitOne();
            do
            {
                byte[] dataPack = null;
                try
                {
                    lock (q)
                    {
                        // _packCount drops only when Dequeue succeeds; on an empty queue Dequeue
                        // throws and dataPack stays null.
                        dataPack = q.Dequeue();
                        _packCount--;
                    }
                }catch
                {
                    // An empty queue after a late Set: stop if stopped, else wait for the next packet.
                    if (_socket == null)
                        break;
                }

                if (dataPack != null)
                    Receive(dataPack,dataPack.Length);
                
                if(_packCount<=0)
                {
                    _syncer.Reset();
                    // A packet queued, or a stop, between the check and the Reset would otherwise wait for the next packet.
                    if (_packCount <= 0 && _socket != null)
                        _syncer.WaitOne();
                }


            } while (_socket!=null);
        }

        /// <summary>
        /// On any failure _socket is disposed and reset to null before returning false, so Start
        /// can be called again.
        /// </summary>
        private bool CreateAndBindSocket()
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw,
                                             ProtocolType.IP);
            _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AcceptConnection, 1);
            _socket.ReceiveBufferSize = receive_buf_size;
            _socket.Blocking = true;
            var ips = from addr in GetIPS()
                      where addr.AddressFamily == AddressFamily.InterNetwork
                      select addr;
            // Exactly one up IPv4 address is used directly; with none or several the choice goes
            // to UI.BindIPFrm.GetIP, and a null answer aborts.
            if (ips.Count() == 1)
            {
                BindIP = ips.First();
            }
            else
            {
               
                BindIP = UI.BindIPFrm.GetIP(ips);
            }
            if(BindIP==null)
            {
                _socket.Dispose();
                _socket = null;
                return false;
            }




            int revCount = 0;
                try
                {
                    _socket.Bind(new IPEndPoint(BindIP, 0));
                    // ReceiveAll with input 1 switches the bound socket to receive every IP packet
                    // on that interface, which is why Bind comes first.
                    byte[] inData = new byte[] { 1, 0, 0, 0 }; // true
                    byte[] outData = new byte[4];

                    revCount = _socket.IOControl(IOControlCode.ReceiveAll, inData, outData);
                    unchecked
                    {
                        // The output word is read as a little-endian int; any nonzero value is
                        // thrown and turned into a false return by the catch below.
                        revCount = outData[0];
                        revCount |= (outData[1] << 8);
                        revCount |= (outData[2] << 16);
                        revCount |= (outData[3] << 24);
                    }
                    if (revCount!=0)
                    {
                        throw new Exception("Socket低级设置出错 ret:" + revCount);
                    }
                }
                catch (Exception)
                {
                    _socket.Dispose();
                    _socket = null;
                
                    return false;
                }
            return true;
        }
        private List<IPAddress> GetIPS()
        {
            List<IPAddress> list = new List<IPAddress>();
            var temp = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var n in temp)
            {
                if (n.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var ip in n.GetIPProperties().UnicastAddresses.ToArray())
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(ip.Address);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Drops the packet when the IP-level filter delegate rejects it, parses only TCP further,
        /// and drops segments that the TCPPackage constructor flagged for discard.
        /// </summary>
        private void Receive(byte[] buf, int len)
        {
            IPPackage ipPac=new IPPackage(buf);
            if (Filter.OnIPPackage != null && !Filter.OnIPPackage(ipPac))
            {
                return;
            }
            if (ipPac.Protocol == ProtocolType.Tcp)
            {
                TCPPackage tcp = new TCPPackage(ipPac,buf);
                if(((IFilterable)tcp).Discard)
                {
                    return;
                }
                TCPPackage.VerifyChecksum(buf);
                Console.WriteLine("{0} ", tcp.SourceEndPoint);
                OnTCPPacketArrival(tcp);
            }

        }
        /// <summary>
        /// TCPPackage sets Push on every segment it keeps with payload, so every segment reaching
        /// here passes this test.
        /// </summary>
        private void OnTCPPacketArrival(TCPPackage tcp)
        {
            if ((tcp.Flags& TCPFlags.Push)!= TCPFlags.Push)
            {
                return;
            }
            if (DataArrived != null)
            {
                DataArrived(this, new DataArrivedEventArgs(tcp));
            }
        }
        
        /// <summary>
        /// Clearing DataArrived first stops further events; setting _syncer wakes a waiting
        /// DataProc so it sees the null socket, and closing the socket makes a blocked Receive in
        /// Core fail.
        /// </summary>
        public void Dispose()
        {
            DataArrived = null;
            if (_socket != null)
            {

                var tmp = _socket;
                _socket = null;
                if(_syncer!=null)
                _syncer.Set();
                Thread.Sleep(10);
                // Shutdown on the unconnected raw socket may report NotConnected; ignoring it lets
                // Close and Dispose still run.
                try
                {
                    tmp.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.NotConnected)
                {
                }
                tmp.Close();
                tmp.Dispose();
                // _syncer is left to the collector: the worker threads may still use it after this returns.
            }

        }
    }
}
