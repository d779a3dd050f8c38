/*
 * One address entry for the include or exclude list; FilterProc copies IPaddress only from entries
 * whose Enable is true.
 */
using System.Runtime.Serialization;

namespace SocketMonitor.Filter
{
    [DataContract]
    public class IPFilterSetting
    {
        [DataMember]
        public bool Enable { get; set; }
        [DataMember(IsRequired = true)]
        public uint IPaddress { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
