using System;

namespace AldeVex.Util
{
	/// <summary>
	/// A snapshot taken at construction; none of the values update afterwards.
	/// </summary>
	public class EnvironmentInfo
	{
        private long mBytesAllocated;
        private long mMappedMemory;
        private string mHost   = Environment.MachineName;
        private OperatingSystem mOS    = Environment.OSVersion;
        private string mDomain = Environment.UserDomainName;
        private string mUser   = Environment.UserName;

        public EnvironmentInfo()
        {
			// Passing false means no collection is forced first, so the figure can include garbage
			// not yet collected.
			mBytesAllocated = GC.GetTotalMemory( false );
			mMappedMemory   = Environment.WorkingSet;
		}

        /// <summary>
        /// The user's login name
        /// </summary>
        public string User
        {
            get{ return mUser;}
        }

        /// <summary>
        /// The user's domain
        /// </summary>
        public string Domain
        {
            get{ return mDomain;}
        }

        public OperatingSystem OS
        {
            get{ return mOS;}
        }

        /// <summary>
        /// The process host's name
        /// </summary>
        public string Host
        {
            get{ return mHost;}
        }

        /// <summary>
        /// The process mapped memory
        /// </summary>
        public long MappedProcessMemory
        {
            get{ return mMappedMemory;}
        }

        /// <summary>
        /// The runtime memory usage
        /// </summary>
        public long RuntimeMemUsage
        {
            get{ return mBytesAllocated;}
        }
	}
}
