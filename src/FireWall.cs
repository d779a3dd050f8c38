/*
 * Adds and removes Windows Firewall entries through the HNetCfg COM objects, each created from its
 * ProgID. Ports are opened in the current profile's globally open ports list through FwMgr.
 * Per-application inbound allow rules go through FwPolicy2. Each method builds its own COM objects
 * on every call, so nothing is shared between calls. No method here catches exceptions; Program
 * wraps its calls in empty catch blocks.
 */
using System;
using System.Collections.Generic;
using NetFwTypeLib;

namespace SocketMonitor
{
    class FireWall
    {
        public static void NetFwAddPorts(string name, int port, string protocol)
        {

            INetFwMgr firewallManager = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            INetFwOpenPort portclass = (INetFwOpenPort)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwOpenPort"));
            portclass.Name = name;
            portclass.Port = port;
            // The protocol text is compared after upper-casing, so "tcp" also selects TCP, and any
            // other value, including null-free typos, becomes UDP.
            if (protocol.ToUpper() == "TCP") portclass.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            else portclass.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            portclass.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
            portclass.Enabled = true;
            bool PortExists = false;
            // The new port is added only when this scan leaves PortExists false.
            foreach (INetFwOpenPort p in firewallManager.LocalPolicy.CurrentProfile.GloballyOpenPorts)
            {
                if (portclass == p)
                {
                    PortExists = true;
                    break;
                }
            }
            if (!PortExists) firewallManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(portclass);

        }

        public static void NetFwAddApps(string name, string executablePath)
        {
            // Create the FwPolicy2 object.
            Type InetFwPolicy2 = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(InetFwPolicy2);
            // If any existing rule names this executable, compared case-insensitively, nothing is
            // added, whatever that rule's direction, protocol or action.
            foreach (INetFwRule2 r in fwPolicy2.Rules)
            {
                if (string.Equals(executablePath, r.ApplicationName, StringComparison.OrdinalIgnoreCase))
                    return;
            }

            // Create a Rule Object.
            Type InetFwRule = Type.GetTypeFromProgID("HNetCfg.FWRule");
            INetFwRule2 FwRule2 = (INetFwRule2)Activator.CreateInstance(InetFwRule);
            FwRule2.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            FwRule2.Name = name;
            FwRule2.ApplicationName = executablePath;
            FwRule2.Enabled = true;
            FwRule2.Profiles = 7;
            // The rule admits TCP traffic only.
            FwRule2.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;

            FwRule2.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            // Add a new rule
            fwPolicy2.Rules.Add(FwRule2);

        }
        /// <summary>
        /// Only the exact string "TCP" selects TCP here; any other value, including "tcp", removes
        /// the UDP entry for the port.
        /// </summary>
        public static void NetFwDelPorts(int port, string protocol)
        {
            INetFwMgr firewallManager = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
            if (protocol == "TCP")
                firewallManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Remove(port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
            else
                firewallManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Remove(port, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);

        }
        public static void NetFwDelRules(string name)
        {
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            // Removes the rule by name; Program calls this on exit with the same product name it
            // used when adding the application rule.
            fwPolicy2.Rules.Remove(name);
        }
    }
}
