namespace SocketMonitor.Monitor
{
    public delegate bool IPPackageHandler(IPPackage ip);
    public delegate bool TCPPackageHandler(TCPPackage tcp);

    /// <summary>
    /// Packet filters that RawSocket and TCPPackage ask before a packet goes on; false drops it.
    /// </summary>
    public static class Filter
    {
        public static IPPackageHandler OnIPPackage;
        public static TCPPackageHandler OnPortPackage;
    }

    public interface ITProtocolPackage
    {
        int SourcePort { get; }
        int DestinationPort { get; }
    }

    public interface IFilterable
    {
        bool Discard { get; }
    }
}
