/*
 * Turns a configuration into four cached arrays and answers per-packet filter questions from them.
 * Config_OnChnaged rebuilds ports, ips, process and eliminateIps from the enabled entries of the
 * matching lists. A list that is null, switched off or has no enabled entries leaves its array
 * null, which the check methods read as no restriction. PortFilter, IPFilter and ProcessNameFilter
 * only read these static arrays, which are replaced whole on each configuration change.
 */
using SocketMonitor.Monitor;
using System.Linq;

namespace SocketMonitor.Filter
{
    static class FilterProc
    {
        static ushort[] ports;
        static uint[] ips;
        /// <summary>
        /// Checked before ips, so an address listed here drops the packet even when ips also lists
        /// it.
        /// </summary>
        static uint[] eliminateIps;
        static string[] process;
        /// <summary>
        /// All four blocks follow one rule: Ports enabled with entries 80 (on) and 443 (off) yields
        /// ports = [80], while all entries off yields null and every port passes.
        /// </summary>
        internal static void Config_OnChnaged(Config sender)
        {
            if (sender.Ports != null && sender.Ports.Enable)
            {
                var _ports = from p in sender.Ports.Data
                             where p.Enable
                             select p.port;
                if (_ports.Count() == 0)
                {
                    ports = null;
                }
                else
                {
                    ports = _ports.ToArray();
                }
            }
            else
            {
                ports = null;
            }
          if(sender.IPs!=null && sender.IPs.Enable)
            {
                var _ips = from ip in sender.IPs.Data
                           where ip.Enable
                           select ip.IPaddress;
                if (_ips.Count()==0)
                {
                    ips = null;
                }
                else
                {
                    ips = _ips.ToArray();
                }
            }
            else
            {
                ips = null;
            }
            
            if(sender.Process!=null && sender.Process.Enable)
            {
           var _process =from p in sender.Process.Data
                         where p.Enable
                         select p.Name;
                if(_process.Count()==0)
                {
                    process = null;
                }
                else
                {
                    process = _process.ToArray();
                }
            }
            else
            {
                process = null;
            }


            if (sender.EliminateIPs != null && sender.EliminateIPs.Enable)
            {
                var _ips = from ip in sender.EliminateIPs.Data
                           where ip.Enable
                           select ip.IPaddress;
                if (_ips.Count() == 0)
                {
                    eliminateIps = null;
                }
                else
                {
                    eliminateIps = _ips.ToArray();
                }
            }
            else
            {
                eliminateIps = null;
            }
        }
        /// <summary>
        /// Passes when no port list is set, or when either the source or the destination port is in
        /// it.
        /// </summary>
        internal static bool PortFilter(ITProtocolPackage pack)
        {
            if (ports == null) return true;
            for (int i = ports.Length - 1; i >= 0; i--)
            {
                if (ports[i] == pack.DestinationPort || ports[i] == pack.SourcePort)
                {
                    return true;
            }
            }
            return false;
        }
        /// <summary>
        /// A match in eliminateIps on either address rejects at once; only after that is the
        /// inclusion list applied.
        /// </summary>
        internal static bool IPFilter(IPPackage ip)
        {
            if (eliminateIps != null)
            {
                for (int i = eliminateIps.Length - 1; i >= 0; i--)
                {
                    if (eliminateIps[i] == ip.SourceIP || eliminateIps[i] == ip.DestinationIP)
                    {
                        return false;
                    }
            }
            }
            // With no inclusion list, anything that survived the exclusion pass is kept.
            if (ips == null) return true;
            for (int i = ips.Length - 1; i >= 0; i--)
            {
                if (ips[i] == ip.SourceIP || ips[i] == ip.DestinationIP)
                {
                    return true;
            }
        }
            return false;
        }

        /// <summary>
        /// Contains uses default string equality, so names must match exactly, including case; a
        /// null array accepts every name.
        /// </summary>
        internal static bool ProcessNameFilter(string pName)
        {
            if (process == null) return true;
            return process.Contains(pName);
        }

    }
}
