/*
 * Declares the part of the Windows Firewall COM API the program calls, as embedded interop
 * interfaces matched to the real ones by GUID. Two routes are described. INetFwMgr's LocalPolicy
 * leads through INetFwPolicy.CurrentProfile to GloballyOpenPorts, where INetFwOpenPort entries are
 * added, or removed by port number and protocol. INetFwPolicy2.Rules holds INetFwRule2 entries
 * that are added as objects and removed by name. The enums supply the numeric values these members
 * pass to COM.
 */
namespace NetFwTypeLib
{
	/// <summary>
	/// TypeIdentifier with the Guid makes the runtime treat this interface as equivalent to any
	/// other interface carrying the same GUID, so no separate interop assembly has to be
	/// referenced.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwOpenPort
	{
		/// <summary>
		/// Each DispId names the COM member an accessor binds to; the numbers follow the COM
		/// interface's own numbering, so they need not be consecutive.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1)]
		string Name
		{
			// BStr marshalling converts between .NET strings and COM BSTR values in both
			// directions.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
			[param: System.Runtime.InteropServices.In]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Typed with the protocol enum below, whose values 6 and 17 are the IP protocol numbers of
		/// TCP and UDP.
		/// </summary>
		[System.Runtime.InteropServices.DispId(3)]
		NET_FW_IP_PROTOCOL_ Protocol
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
			get;
			// The In attribute marks the new value as flowing only into the COM call.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
			[param: System.Runtime.InteropServices.In]
			set;
		}

		/// <summary>
		/// A plain int on this side; no range check happens before the value reaches COM.
		/// </summary>
		[System.Runtime.InteropServices.DispId(4)]
		int Port
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(4)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(4)]
			[param: System.Runtime.InteropServices.In]
			set;
		}

		/// <summary>
		/// Only NET_FW_SCOPE_ALL is declared, so any other scope read back arrives as an unnamed
		/// enum value.
		/// </summary>
		[System.Runtime.InteropServices.DispId(5)]
		NET_FW_SCOPE_ Scope
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(5)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(5)]
			[param: System.Runtime.InteropServices.In]
			set;
		}

		/// <summary>
		/// On COM interfaces a bool is marshalled as VARIANT_BOOL by default, so no MarshalAs
		/// attribute is needed here.
		/// </summary>
		[System.Runtime.InteropServices.DispId(7)]
		bool Enabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(7)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(7)]
			[param: System.Runtime.InteropServices.In]
			set;
		}
	}
	/// <summary>
	/// Start of the first route; only LocalPolicy is declared.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwMgr
	{
		[System.Runtime.InteropServices.DispId(1)]
		INetFwPolicy LocalPolicy
		{
			// Marshalling as Interface hands back a runtime callable wrapper for the COM object
			// the property returns.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
	/// <summary>
	/// Middle step of the first route, leading from the manager's local policy to its current
	/// profile.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwPolicy
	{
		[System.Runtime.InteropServices.DispId(1)]
		INetFwProfile CurrentProfile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
	/// <summary>
	/// The profile exposes only its GloballyOpenPorts collection through this interface.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwProfile
	{
		[System.Runtime.InteropServices.DispId(8)]
		INetFwOpenPorts GloballyOpenPorts
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(8)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
	/// <summary>
	/// Collection of globally open ports; Add takes a whole INetFwOpenPort object, while Remove
	/// names the entry by port number and protocol.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwOpenPorts
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(2)]
		void Add([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] INetFwOpenPort Port);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
		void Remove([System.Runtime.InteropServices.In] int portNumber, [System.Runtime.InteropServices.In] NET_FW_IP_PROTOCOL_ ipProtocol);

		/// <summary>
		/// DispId -4 is the COM new-enum member; it lets foreach walk the collection, yielding COM
		/// objects typed as object.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(-4)]
		System.Collections.IEnumerator GetEnumerator();
	}
	/// <summary>
	/// Start of the second route, which reaches the rule collection without going through a
	/// profile.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("98325047-C671-4174-8D81-DEFCD3F03186"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwPolicy2
	{
		[System.Runtime.InteropServices.DispId(7)]
		INetFwRules Rules
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(7)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
	/// <summary>
	/// Add takes a rule object and Remove takes a rule name, so a caller removes a rule by the Name
	/// it set.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwRules
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(2)]
		void Add([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] INetFwRule2 rule);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
		void Remove([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);

		/// <summary>
		/// The same new-enum member as on INetFwOpenPorts, so foreach works here too.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(-4)]
		System.Collections.IEnumerator GetEnumerator();
	}
	/// <summary>
	/// Exposes a rule's name, application name, protocol, direction, enabled state, profiles and
	/// action; nothing else of the rule is reachable through this interface.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C"), System.Runtime.InteropServices.TypeIdentifier]
	public interface INetFwRule2
	{
		[System.Runtime.InteropServices.DispId(1)]
		string Name
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
			[param: System.Runtime.InteropServices.In]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// BStr-marshalled like Name.
		/// </summary>
		[System.Runtime.InteropServices.DispId(3)]
		string ApplicationName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
			[param: System.Runtime.InteropServices.In]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Protocol is a plain int here rather than NET_FW_IP_PROTOCOL_, so callers convert the
		/// enum or pass 6 or 17 themselves.
		/// </summary>
		[System.Runtime.InteropServices.DispId(5)]
		int Protocol
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(5)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(5)]
			[param: System.Runtime.InteropServices.In]
			set;
		}

		/// <summary>
		/// Typed with an enum that declares only the inbound value 1.
		/// </summary>
		[System.Runtime.InteropServices.DispId(11)]
		NET_FW_RULE_DIRECTION_ Direction
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(11)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(11)]
			[param: System.Runtime.InteropServices.In]
			set;
		}

		[System.Runtime.InteropServices.DispId(14)]
		bool Enabled
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(14)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(14)]
			[param: System.Runtime.InteropServices.In]
			set;
		}

		/// <summary>
		/// A raw int; no enum constrains which profile values are passed.
		/// </summary>
		[System.Runtime.InteropServices.DispId(16)]
		int Profiles
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(16)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(16)]
			[param: System.Runtime.InteropServices.In]
			set;
		}

		/// <summary>
		/// Typed with NET_FW_ACTION_, which declares only the allow value 1.
		/// </summary>
		[System.Runtime.InteropServices.DispId(18)]
		NET_FW_ACTION_ Action
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(18)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(18)]
			[param: System.Runtime.InteropServices.In]
			set;
		}
	}
	/// <summary>
	/// Each enum declares one or two members; their numbers must equal the COM API's, since the
	/// values cross the interface unchanged as integers.
	/// </summary>
	public enum NET_FW_IP_PROTOCOL_
	{
		NET_FW_IP_PROTOCOL_TCP = 6,
		NET_FW_IP_PROTOCOL_UDP = 17
	}
	public enum NET_FW_SCOPE_
	{
		NET_FW_SCOPE_ALL = 0
	}
	public enum NET_FW_RULE_DIRECTION_
	{
		NET_FW_RULE_DIR_IN = 1
	}
	public enum NET_FW_ACTION_
	{
		NET_FW_ACTION_ALLOW = 1
	}
}
