using System;
using System.Runtime.InteropServices;

namespace SafeNet
{
	/// <summary>
	/// Structures must have a bit of smarts for each field since 
	/// the C library will not be able to allocate the appropriate
	/// amounts of space, so we provide a character buffer which
	/// will be of the right type after marshalling
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CHALLENGERESPONSE
	{
		/// <summary>
		/// Sequential layout means field order must match the native struct exactly. Reordering or
		/// removing a field shifts every later offset.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)]
		public uint ulResponseSize;

		/// <summary>
		/// ByValTStr is an inline buffer of SizeConst characters, one byte each under the default
		/// Ansi charset. It holds at most 15 characters plus the terminator, which makes the struct
		/// 4 + 16 = 20 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
		public string ResponseData;
	}

	/// <summary>
	/// Structures must have a bit of smarts for each field since 
	/// the C library will not be able to allocate the appropriate
	/// amounts of space, so we provide a character buffer which
	/// will be of the right type after marshalling
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct LS_LIBVERSION
	{
		/// <summary>
		/// Layout is 4 + 5 × 32 = 164 bytes. Even the unused buffer must stay so the size matches.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)]
		public uint	ulInfoCode;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
		public string szVersion;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
		public string szProtocol;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
		public string szPlatform;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
		public string szLocale;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
		public string szUnused2;
	}

	/// <summary>
	/// Description of the SafeNet enum for streaming error output.
	/// </summary>
	public enum VLS_ERR_FILE
	{
		/// <summary>
		/// Values follow declaration order: 0, 1 and 2. Reordering changes the integers passed
		/// across.
		/// </summary>
		VLS_NULL,
		VLS_STDOUT,
		VLS_STDERR
	}

	public enum VLS_LOC_UPD_STAT
	{
		/// <summary>
		/// Values follow declaration order, 0 then 1, so keep this order.
		/// </summary>
		VLS_LOCAL_UPD_ENABLE,
		VLS_LOCAL_UPD_DISABLE
	}

	/// <summary>
	/// Structures must have a bit of smarts for each field since 
	/// the C library will not be able to allocate the appropriate
	/// amounts of space, so we provide a character buffer which
	/// will be of the right type after marshalling
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VLSmachineID
	{
		[MarshalAs(UnmanagedType.U4)]
		public	uint		id_prom;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string ip_addr;

		[MarshalAs(UnmanagedType.U4)]
		public uint				disk_id;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string host_name;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string ethernet;

		[MarshalAs(UnmanagedType.U4)]
		public uint				nw_ipx;

		[MarshalAs(UnmanagedType.U4)]
		public uint				nw_serial;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string portserv_addr;

		[MarshalAs(UnmanagedType.U4)]
		public	uint	custom;

		[MarshalAs(UnmanagedType.U4)]
		public	uint	reserved;

		/// <summary>
		/// This 25-byte buffer ends at offset 305, so 3 padding bytes come before unused2 at 308.
		/// The struct totals 312 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=25)]
		public string cpu_id;
		
		[MarshalAs(UnmanagedType.U4)]
		public	uint	unused2; 
	}

	/// <summary>
	/// Structures must have a bit of smarts for each field since 
	/// the C library will not be able to allocate the appropriate
	/// amounts of space, so we provide a character buffer which
	/// will be of the right type after marshalling
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CHALLENGE
	{
		[MarshalAs(UnmanagedType.U4)]
		public uint ulReserved;

		[MarshalAs(UnmanagedType.U4)]
		public uint ulChallengedSecret;

		[MarshalAs(UnmanagedType.U4)]
		public uint ulChallengeSize;

		/// <summary>
		/// 12 bytes of uints plus 30 characters makes 42 bytes, padded to 44 for 4-byte alignment.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=30)]
		public string ChallengeData;
	}

	/// <summary>
	/// Structures must have a bit of smarts for each field since 
	/// the C library will not be able to allocate the appropriate
	/// amounts of space, so we provide a character buffer which
	/// will be of the right type after marshalling
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VLSdiscoverInfo
	{
		/// <summary>
		/// The two shorts share one 4-byte slot, so num_clients starts at offset 4. The whole
		/// struct is 96 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.I2)]
		public	short		protocol;

		[MarshalAs(UnmanagedType.I2)]
		public	short 		isRedundant;

		[MarshalAs(UnmanagedType.I4)]
		public	int		num_clients;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string ip_address;

		[MarshalAs(UnmanagedType.I4)]
		public	int		num_units_available;

		[MarshalAs(UnmanagedType.I4)]
		public	int		is_served;

		/// <summary>
		/// Only 8 bytes, so a pool name is cut to 7 characters.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
		public	string pool_name;

		[MarshalAs(UnmanagedType.I4)]
		public	int		reserved1;

		[MarshalAs(UnmanagedType.I4)]
		public	int		reserved2;
	}    

	/// <summary>
	/// Structures must have a bit of smarts for each field since 
	/// the C library will not be able to allocate the appropriate
	/// amounts of space, so we provide a character buffer which
	/// will be of the right type after marshalling
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public  struct VLSClientInfo
	{
		/// <summary>
		/// All fields are multiples of 4 bytes, so there is no padding: 5 × 64 + 9 × 4 = 356 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string user_name; 		/* 64 bytes */

		[MarshalAs(UnmanagedType.U4)]
		public	uint		host_id;	/* 4 bytes */

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string group;        /* 64 bytes - Extra space was added */

		[MarshalAs(UnmanagedType.I4)]
		public	int		start_time;		/* 4 bytes */

		[MarshalAs(UnmanagedType.I4)]
		public	int		hold_time;		/* 4 bytes */

		[MarshalAs(UnmanagedType.I4)]
		public	int		end_time;		/* 4 bytes */

		[MarshalAs(UnmanagedType.I4)]
		public	int		key_id;			/* 4 bytes */

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string host_name;	/* 64 bytes - Extra space was added */

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string x_display_name; 	/* 64 bytes - Extra space was added */

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string shared_id_name;	/* 64 bytes - Extra space was added */

		//These are new for queuing in SentinelRMS 7.5
		[MarshalAs(UnmanagedType.I4)]
		public	int		q_wait_time;	
		
		/// <summary>
		/// The trailing int fields must stay last and in this order, or the earlier offsets no
		/// longer match the native struct.
		/// </summary>
		[MarshalAs(UnmanagedType.I4)]
		public	int		is_holding;

		[MarshalAs(UnmanagedType.I4)]
		public	int		is_sharing;

		[MarshalAs(UnmanagedType.I4)]
		public	int		is_commuted; 
	}

    /// <summary>
    /// Five 64-byte strings followed by thirteen 4-byte fields gives 320 + 52 = 372 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VLSqueuedClientInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string user_name; 		/* 64 bytes */

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string host_name; 		/* 64 bytes */

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string x_display_name; 		/* 64 bytes */

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string shared_id_name; 		/* 64 bytes */

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string group_name; 		/* 64 bytes */



        [MarshalAs(UnmanagedType.U4)]
        public uint host_id;			/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int server_start_time;	/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int server_end_time;		/* 4 bytes */

        [MarshalAs(UnmanagedType.U4)]
        public uint qkey_id;				/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int num_units;			/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int num_resvd_default;		/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int num_resvd_native;		/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int wait_time;			/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int hold_time;			/* 4 bytes */

        [MarshalAs(UnmanagedType.I4)]
        public int priority_num;		/* 4 bytes */
        
        /* To really sort all queueing clients, we need an absolute
        queueing position */

        [MarshalAs(UnmanagedType.I4)]
        public int absPosition;		/* 4 bytes */

        /* This is the position of the client within that feature alone
        without counting the other members of the client's group */

        [MarshalAs(UnmanagedType.I4)]
        public int grpPosition;		/* 4 bytes */

        /* This is only used when a feature becomes available for
        a client group. It is new for SentinelLM 7.7. Set by the
        server when checking who to wake up for a given resource. */

        [MarshalAs(UnmanagedType.I4)]
        public int availabilityTime;	
    }

	/// <summary>
	/// Describes a feature that is check out or in queue
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VLSqueuePreference
	{
		/// <summary>
		/// Five ints, 20 bytes, with no padding.
		/// </summary>
		[MarshalAs(UnmanagedType.I4)]
		public	int		wait_time;

		[MarshalAs(UnmanagedType.I4)]
		public	int		hold_time;

		[MarshalAs(UnmanagedType.I4)]
		public	int		priority_numl;

		/*
		** This is the absolute queueing position of the client
		*/
		[MarshalAs(UnmanagedType.I4)]
		public	int		absPosition;

		/*
		** This is the position of the client within that feature alone
		** without counting the other members of the client's group
		*/
		[MarshalAs(UnmanagedType.I4)]
		public	int		grpPosition;
	}

	/// <summary>
	/// Structures must have a bit of smarts for each field since 
	/// the C library will not be able to allocate the appropriate
	/// amounts of space, so we provide a character buffer which
	/// will be of the right type after marshalling
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public struct VLSFeatureInfo
	{
		/// <summary>
		/// The offset of every later field depends on this one staying first and 4 bytes wide.
		/// </summary>
		[MarshalAs(UnmanagedType.I4)]
		public	int		structSz;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string feature_name;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string version;

		[MarshalAs(UnmanagedType.I4)]
		public	int		lic_type;

		[MarshalAs(UnmanagedType.I4)]
		public	int		trial_days_count;

		[MarshalAs(UnmanagedType.I4)]
		public	int		birth_day;

		[MarshalAs(UnmanagedType.I4)]
		public	int		death_day;

		[MarshalAs(UnmanagedType.I4)]
		public	int		num_licenses;

		[MarshalAs(UnmanagedType.I4)]
		public	int		total_resv;

		[MarshalAs(UnmanagedType.I4)]
		public	int		lic_from_resv;

		[MarshalAs(UnmanagedType.I4)]
		public	int		qlic_from_resv;

		[MarshalAs(UnmanagedType.I4)]
		public	int		lic_from_free_pool;

		[MarshalAs(UnmanagedType.I4)]
		public	int		qlic_from_free_pool;

		[MarshalAs(UnmanagedType.I4)]
		public	int		is_node_locked;

		[MarshalAs(UnmanagedType.I4)]
		public	int		concurrency;

		[MarshalAs(UnmanagedType.I4)]
		public	int		sharing_crit;

		[MarshalAs(UnmanagedType.I4)]
		public	int		locking_crit;

		[MarshalAs(UnmanagedType.I4)]
		public	int		holding_crit;

		[MarshalAs(UnmanagedType.I4)]
		public	int		num_subnets;

		/// <summary>
		/// This 150-byte buffer ends at offset 346, so 2 padding bytes place hold_time at 348.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=150)]
		public string site_license_info;

		/*
		 * The next two fields are new for SentinelLM 7.5 and are,
		 * respectively, The hold_time (in minutes) and the meter_value
		 * (in units).
		 */

		[MarshalAs(UnmanagedType.I4)]
		public	int		hold_time;

		[MarshalAs(UnmanagedType.I4)]
		public	int		meter_value;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=99)]
		public string vendor_info;

		/// <summary>
		/// vendor_info and cl_lock_info together end at offset 655, so 1 padding byte places
		/// key_life_time at 656.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=200)]
		public string cl_lock_info;

		/*
		** END OF EXTENSION
		*/
		[MarshalAs(UnmanagedType.I4)]
		public	int		key_life_time;

		[MarshalAs(UnmanagedType.I4)]
		public	int		sharing_limit;

		[MarshalAs(UnmanagedType.I4)]
		public	int		soft_num_licenses;

		[MarshalAs(UnmanagedType.I4)]
		public	int		is_standalone;

		[MarshalAs(UnmanagedType.I4)]
		public	int		check_time_tamper;

		[MarshalAs(UnmanagedType.I4)]
		public	int		is_additive;

		[MarshalAs(UnmanagedType.I4)]
		public	int		isRedundant;

		[MarshalAs(UnmanagedType.I4)]
		public	int		majority_rule;

		[MarshalAs(UnmanagedType.I4)]
		public	int		num_servers;

		[MarshalAs(UnmanagedType.I4)]
		public	int		isCommuter;

		[MarshalAs(UnmanagedType.I4)]
		public	int		log_encrypt_level;

		[MarshalAs(UnmanagedType.I4)]
		public	int		elan_key_flag;			/* ELAN Key Flags */

		[MarshalAs(UnmanagedType.I4)]
		public	int		conversion_time;

		[MarshalAs(UnmanagedType.I4)]
		public	int		avg_queue_time;

		[MarshalAs(UnmanagedType.I4)]
		public	int		queue_length;

		[MarshalAs(UnmanagedType.I4)]
		public	int		tot_lic_reqd;

		[MarshalAs(UnmanagedType.I4)]
		public	int		isELMEnabled;

		[MarshalAs(UnmanagedType.I4)]
		public	int		commuted_keys;

		[MarshalAs(UnmanagedType.I4)]
		public	int		commuter_keys_left;

		/// <summary>
		/// The last buffer ends at 982, and the struct is padded to 984 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=250)]
		public string server_locking_info;
	}
}
