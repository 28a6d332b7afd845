/*
 * Exception for a failed Sentinel LM call. It keeps the native status code and prefixes its
 * message with the service name and the library's text for that status.
 */
using System;

namespace AldeVex.Licensing.Provider
{
	/// <summary>
	/// Exception thrown when an error is reported by SentinelLM.
	/// </summary>
	public class SentinelLMException : Exception
	{
		private static string ServiceName = "SentinelLM 7.3";

        /// <summary>
        /// SentinelLM error code.
        /// </summary>
        public uint StatusCode = 0;

        public string Feature;
        /// <summary>
        /// Fetched from the native library on every read instead of being stored.
        /// </summary>
        public string ServiceMessage { get { return SentinelLM.GetMessage(StatusCode); } }
        public string Version;
        public string[] Servers;

		public SentinelLMException(string message, uint result)
            : base(ServiceName + " " + message + "\r\t" + SentinelLM.GetMessage(result))
		{
            this.StatusCode = result;
		}

        public override string ToString()
        {
            return string.Format("{0} {1}\n", Feature, Version) + base.ToString();
        }
    }
}
