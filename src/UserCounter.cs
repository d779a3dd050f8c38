/*
 * Builds an identifying string from the process id and the network interfaces that are up, and
 * posts it as UTF-8 to the stats endpoint in _url, with action=startup or action=godied. Both
 * posts are asynchronous. Each post replaces the shared _ev, which the completion handler sets, so
 * WaitOne can give the latest upload time to finish.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using System.Diagnostics;
using System.Threading;

namespace SocketMonitor
{
    public class UserCounter
    {
        static string _macs;
        static string _url = "https://stats.example/api/usercounter.ashx";
        static ManualResetEvent _ev;

        /// <summary>
        /// Builds the string once and returns the cached value after that. The format is "pid;"
        /// followed by "MAC type,description;" for each interface that is up, except loopback, PPP,
        /// ISDN, DSL and IP-over-ATM ones.
        /// </summary>
        public static string UserMacs()
        {
            if (!string.IsNullOrEmpty(_macs))
                return _macs;

            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            _macs = pid.ToString()+";";
            NetworkInterface[] n= NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface item in n)
            {
                if (item.OperationalStatus != OperationalStatus.Up)
                    continue;
                switch(item.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ppp:
                    case NetworkInterfaceType.PrimaryIsdn:
                    case NetworkInterfaceType.Loopback:
                    case NetworkInterfaceType.Isdn:
                    case NetworkInterfaceType.AsymmetricDsl:
                    case NetworkInterfaceType.RateAdaptDsl:
                    case NetworkInterfaceType.IPOverAtm:
                        continue;
                }
               
                    _macs += item.GetPhysicalAddress().ToString();
                    _macs += item.NetworkInterfaceType.ToString();
                    _macs += ",";
                    _macs += item.Description;
                    _macs += ";";

            }
            return _macs;
        }
        
        public static void Startup()
        {
            string v = UserMacs();
            WebClient wc = new WebClient();
            byte[] buffer = Encoding.UTF8.GetBytes(v);
            _ev = new ManualResetEvent(false);
            // The client is disposed only when the upload completes, and only then is the wait
            // handle released.
            wc.UploadDataCompleted += new UploadDataCompletedEventHandler((s,e)=>
                {
                    wc.Dispose();
                    _ev.Set();
                });
            wc.UploadDataAsync(new Uri(_url+"?action=startup"), buffer);
        }

        public static void Godied()
        {
            string v = UserMacs();
            WebClient wc = new WebClient();
            byte[] buffer = Encoding.UTF8.GetBytes(v);
            _ev = new ManualResetEvent(false);
            wc.UploadDataCompleted += new UploadDataCompletedEventHandler((s, e) =>
            {
                wc.Dispose();
                _ev.Set();
            });
            wc.UploadDataAsync(new Uri(_url + "?action=godied"), buffer);
        }
        /// <summary>
        /// Blocks for up to mSecond milliseconds on the most recently started upload, or returns at
        /// once if none has started. The result is true in every case.
        /// </summary>
        public static bool WaitOne(int mSecond)
        {
            if(_ev!=null)
                _ev.WaitOne(mSecond);
            return true;
        }
    }
}
