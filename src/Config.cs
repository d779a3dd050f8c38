/*
 * Keeps the four filter lists in one process-wide instance, read lazily from config.json beside
 * the executable and written back there by Save. Defualt builds or loads the instance once and
 * caches it. Save serializes that same instance and then calls Apply, whose static OnChanged event
 * hands the current lists to every subscriber.
 */
using System;
using System.Windows.Forms;

using SocketMonitor.Monitor;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Runtime.Serialization;
using SocketMonitor.UI;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SocketMonitor
{
    public delegate void ConfigSavedEventHandler(Config sender);

    [DataContractAttribute]
    public class Config
    {
        /// <summary>
        /// Cache behind Defualt; once set, it is returned on every later read, so edits made
        /// through it are seen by all callers.
        /// </summary>
        private static Config _cfg = null;

        [DataMemberAttribute]
        public SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.IPFilterSetting> IPs = new SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.IPFilterSetting>();
        [DataMemberAttribute]
        public SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.PortFilterSeting> Ports = new SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.PortFilterSeting>();
        [DataMemberAttribute]
        public SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.ProcessFilterSetting> Process = new SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.ProcessFilterSetting>();
        [DataMemberAttribute]
        public SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.IPFilterSetting> EliminateIPs = new SocketMonitor.Filter.DisableListT<SocketMonitor.Filter.IPFilterSetting>();

        /// <summary>
        /// Private, so outside code gets instances only through Defualt or the JSON serializer.
        /// </summary>
        private Config() { }

        public static event SocketMonitor.ConfigSavedEventHandler OnChanged;

        public static Config Defualt
        {
            get
            {
                if (_cfg != null)
                    return _cfg;

                var cfgInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "config.json");
                // A missing file, or one under 10 bytes, yields a fresh config with empty default
                // lists and raises no OnChanged.
                if (!cfgInfo.Exists || cfgInfo.Length < 10)//无效的空文件
                    return _cfg = new Config();

                var cfgSvr = new DataContractJsonSerializer(typeof(Config));
                using (var cfgFs = cfgInfo.OpenRead())
                {
                    _cfg = (Config)cfgSvr.ReadObject(cfgFs);
                    // Loading from the file announces the lists at once, so subscribers receive
                    // them without a Save or Apply.
                    if (OnChanged != null)
                        OnChanged(_cfg);
                    return _cfg;
                }


            }

        }
        public void Save()
        {
            var cfgInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "config.json");
            var cfgSvr = new DataContractJsonSerializer(typeof(Config));
            using (var cfgFs = cfgInfo.OpenWrite())
            {
                // OpenWrite does not truncate; without this, a shorter JSON written over a longer
                // file would leave the old trailing bytes behind it.
                cfgFs.SetLength(0);
                cfgSvr.WriteObject(cfgFs, this);
            }
            Apply();
        }
        public void Apply()
        {
            if (OnChanged != null)
                OnChanged(this);

        }

    }

}
