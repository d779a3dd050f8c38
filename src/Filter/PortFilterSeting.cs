/*
 * One port entry; FilterProc copies port into its filter only when Enable is true.
 */
using System.Runtime.Serialization;

namespace SocketMonitor.Filter
{
    [DataContract]
    public class PortFilterSeting
    {
        
        [DataMember]
        public bool Enable
        {
            get; set;
        }
        [DataMember(IsRequired = true)]
        public ushort port { get; set; }
   
    }
}
