/*
 * One process-name entry; FilterProc keeps Name for exact matching only when Enable is true.
 */
using System.Runtime.Serialization;

namespace SocketMonitor.Filter
{
    [DataContract]
    public class ProcessFilterSetting
    {
        [DataMember]
        public bool Enable { get; set; }
        [DataMember(IsRequired = true)]
        public string Name { get; set; }
    }
}
