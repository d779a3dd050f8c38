/*
 * Maps a process id to its process name. Successful lookups are cached in a static dictionary for
 * the life of the program. The id -1 and any lookup that throws return fixed placeholders.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace SocketMonitor.UI
{
	class ProcessHelper
	{
		/// <summary>
		/// Entries are only added, never removed.
		/// </summary>
		static Dictionary<int, string> names=new Dictionary<int,string>();
		public static string GetNameByPid(int pid)
		{
			if (pid == -1)
				return "<Unkonw>";
			if (names.ContainsKey(pid))
				return names[pid];
			Process p = null;
			try
			{
				p = Process.GetProcessById(pid);
				names[pid] = p.ProcessName;
				return p.ProcessName;
			}
			catch//process.getprocessbyid会在系统进程的时候报错
			{
				// Failures are not cached, so the same pid is looked up again on the next call.
				return "<NULL>";
			}
			finally
			{
				if (p != null)
					p.Dispose();
			}
		}
	}
}
