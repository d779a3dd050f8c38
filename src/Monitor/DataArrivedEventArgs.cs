/*
 * Carries one captured TCP segment to handlers as event data: both endpoints, sequence number,
 * payload and a local timestamp. It can be serialized by hand, with each endpoint flattened to a
 * four-byte IPv4 address packed into a uint plus a port. The protected constructor reads back
 * exactly the keys that GetObjectData writes, so a key renamed in one must be renamed in the
 * other.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Runtime.Serialization;

namespace SocketMonitor.Monitor
{
	/// <summary>
	/// Handler signature for events that deliver a DataArrivedEventArgs.
	/// </summary>
	delegate void DataArrivedEventHandler(object sender, DataArrivedEventArgs e);

	[Serializable]
	class DataArrivedEventArgs : EventArgs,ISerializable
	{
		/// <summary>
		/// 到达数据的源IP，端口
		/// </summary>
		public readonly IPEndPoint Source;
		/// <summary>
		/// 到达数据的目标IP，端口
		/// </summary>
		public readonly IPEndPoint Destination;
        /// <summary>
        /// 包序列号
        /// </summary>
        public uint SequenceNumber { get; set; }
		/// <summary>
		/// 到达数据的协议类型
		/// </summary>
		public readonly ProtocolType Protocol;

		/// <summary>
		/// 到达的数据
		/// </summary>
		public readonly Byte[] Data;

		public DateTime Time { get; private set; }

		/// <summary>
		/// 根据tcp构造到达事件
		/// </summary>
		/// <param name="tcp"></param>
		public DataArrivedEventArgs(TCPPackage tcp)
		{
			// The time is taken when the args object is built from the parsed segment.
			this.Time = DateTime.Now;
			this.Source = tcp.SourceEndPoint;
			this.Destination = tcp.DestinationEndPoint;
			this.Data = tcp.Data;
			this.Protocol = ProtocolType.Tcp;
            this.SequenceNumber = tcp.SequenceNumber;
		}

		public override string ToString()
		{
			return string.Format("{0} -> {1}", Source, Destination);
		}

        #region ISerializable 成员
        /// <summary>
        /// Rebuilds the endpoints through IPEndPoint(long, int), whose address takes its first byte
        /// from the low byte of the value, which matches the packing done in GetObjectData.
        /// </summary>
        protected DataArrivedEventArgs(SerializationInfo info,StreamingContext context)
        {
            this.Protocol = (ProtocolType)info.GetInt32("Protocol");
            uint ip = info.GetUInt32("sourceIp");
            int port = info.GetInt32("sourcePort");
            this.Source = new IPEndPoint(ip, port);
            ip = info.GetUInt32("destinationIp");
            port = info.GetInt32("destinationPort");
            this.Destination = new IPEndPoint(ip, port);
            this.Time = info.GetDateTime("time");
            this.Data = (byte[])info.GetValue("data", typeof(byte[]));
            this.SequenceNumber = info.GetUInt32("SequenceNumber");
        }

		void ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
            info.AddValue("Protocol", (int)Protocol);

            byte[] ipBs = Source.Address.GetAddressBytes();
            uint ip = (uint)(ipBs[0] | ipBs[1] << 8 | ipBs[2] << 16 | ipBs[3] << 24);
            info.AddValue("sourceIp", ip);
            info.AddValue("sourcePort", Source.Port);

            ipBs = Destination.Address.GetAddressBytes();
            ip = (uint)(ipBs[0] | ipBs[1] << 8 | ipBs[2] << 16 | ipBs[3] << 24);
            info.AddValue("destinationIp", ip);
            info.AddValue("destinationPort", Destination.Port);

            info.AddValue("time", Time);
            info.AddValue("data", Data);

            info.AddValue("SequenceNumber", SequenceNumber);

		}
        #endregion
	}
}
