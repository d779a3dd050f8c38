/*
 * Wraps an array of settings with a serialized on/off flag; the parameterless constructor starts
 * Data as an empty array, so Length reads 0 instead of throwing.
 */
using System.Runtime.Serialization;

namespace SocketMonitor.Filter
{
    public class DisableListT<T>
    {

        public DisableListT(T[] value)
        {
            Data = value;
        }
        public DisableListT()
        {
            Data = new T[0];
        }
        [DataMember]
        public bool Enable { get; set; }
        [DataMember]
        public T[] Data { get; set; }

        [IgnoreDataMember]
        public int Length
        {
            get
            {
                return Data.Length;
            }
        }

        
    }
}
