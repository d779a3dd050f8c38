/*
 * Writes any serializable object graph to a file with BinaryFormatter and reads it back. Save
 * creates or overwrites the file, and Load returns an untyped object that the caller has to cast.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace SocketMonitor.UI
{
    class DataStore
    {
        public static void Save(object obj, string outFile)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (System.IO.FileStream fs = new System.IO.FileStream(outFile, System.IO.FileMode.Create))
            {
                bf.Serialize(fs, obj);
            }

        }

        /// <summary>
        /// 加载内存数据
        /// </summary>
        public static object Load(string dataFile)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (System.IO.FileStream fs = new System.IO.FileStream(dataFile, System.IO.FileMode.Open))
            {
                return bf.Deserialize(fs);
            }
        }
    }
}
