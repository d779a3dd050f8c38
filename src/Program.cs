/*
 * Entry point and holder of shared state. Main wires the config change handler and the port and IP
 * filter callbacks, adds an inbound firewall allow rule for the executable, creates the PortHelper
 * used for port-to-process lookups, and runs MainFrm. rSck holds the one raw socket: StartMonitor
 * creates it only when none exists, and StopMonitor disposes and clears it. On exit the rule named
 * after the product is removed, and the finally block disposes the socket and PortHelper.
 */
using System;
using System.Windows.Forms;
using SocketMonitor.Monitor;
using SocketMonitor.Filter;
using System.Threading;
using System.Net.NetworkInformation;

namespace SocketMonitor
{
    static class Program
    {
        /// <summary>
        /// Null whenever capture is stopped; MainFrm reads BindIP from it when excluding an IP.
        /// </summary>
        internal static RawSocket rSck;
        static PortHelper Porter;
        static string _title;
        [STAThread]
        static void Main(string[] args)
        {
            UserCounter.UserMacs();
            Application.EnableVisualStyles();
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            Config.OnChanged += new ConfigSavedEventHandler(SocketMonitor.Filter.FilterProc.Config_OnChnaged);
            Config cfg = Config.Defualt;
            // Filter delegates are installed before any socket can be started.
            Monitor.Filter.OnPortPackage = new TCPPackageHandler(SocketMonitor.Filter.FilterProc.PortFilter);
            Monitor.Filter.OnIPPackage = new IPPackageHandler(SocketMonitor.Filter.FilterProc.IPFilter);
            try
            {
                // A firewall failure is ignored so the program still starts.
                FireWall.NetFwAddApps(Application.ProductName, Application.ExecutablePath);
            }
            catch (Exception)
            {
            }
            try
            {
                Porter = new PortHelper();
                MainFrm f = new MainFrm();
                UserCounter.Startup();
                f.Show();
                // Captured after Show from the form's designed title; GetAppTitle builds on this
                // value.
                _title = f.Text;
                Application.Run(f);
            }
            finally
            {
                // Only Dispose is guarded by the null check; the assignment after it runs in every
                // case.
                if (rSck != null)
                    rSck.Dispose(); rSck = null;
                if (Porter != null)
                    Porter.Dispose();
            }
        }

        static void Application_ApplicationExit(object sender, EventArgs e)
        {
            UserCounter.Godied();
            try
            {
                FireWall.NetFwDelRules(Application.ProductName);
            }
            catch (Exception)
            {
            }
            UserCounter.WaitOne(1000);
        }
        public static bool StartMonitor(DataArrivedEventHandler eventHandler)
        {
            // An existing socket counts as success, and the passed handler is not attached to it.
            if (rSck != null)
            {
                return true;
            }
            rSck = new RawSocket();
            rSck.DataArrived += eventHandler;
            if (rSck.Start())
            {
                return true;
            }
            else
            {
                // After a failed start the socket is disposed and cleared, so the next call tries
                // again with a new one.
                StopMonitor();
                MessageBox.Show("建立RawSocket失败", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        internal static string GetAppTitle()
        {
            if (rSck == null || rSck.BindIP==null)
                return _title;

            return rSck.BindIP.ToString() + " - " + _title;
        }

        public static void StopMonitor()
        {
            if (rSck == null)
                return;

            rSck.Dispose();
            rSck = null;
        }

        internal static int TCPport2Pid(System.Net.IPEndPoint sEndport, System.Net.IPEndPoint dEndport)
        {
            // Porter is created in Main before the form exists, so per-packet calls from MainFrm
            // find it set.
            return Porter.GetPIDByTcpPort(sEndport, dEndport);
        }
    }
}
