/*
 * Exception for licensing failures that carries an ErrorType category and builds its message from
 * a localized resource.
 */
using System;


namespace AldeVex.Licensing
{
	public class LicenseException : ApplicationException
	{
        private static global::Util.ResourceLoader ResMgr = new global::Util.ResourceLoader(typeof(LicenseException));

		public enum ErrorType
		{
			UNKNOWN,
			NO_LICENSES_AVAILABLE,
			CANNOT_ACCESS_LICENSE_SERVER,
			LICENSE_EXPIRED,
			VENDOR_SPECIFIC
		}

		public ErrorType ErrorCode = ErrorType.UNKNOWN;

		public LicenseException() { }

        public LicenseException(ErrorType errType, Exception providerException) : base(LicenseException.GetErrorMessageForType(errType, providerException), providerException)
		{
			ErrorCode = errType;
		}

        /// <summary>
        /// Looks up the key "ErrorType." plus the enum name, e.g. "ErrorType.LICENSE_EXPIRED", and
        /// fills {0} with the provider exception's message.
        /// </summary>
        public static string GetErrorMessageForType(ErrorType type, Exception providerException)
        {
            return string.Format(ResMgr.ResolveString("ErrorType." + type.ToString()), providerException.Message);
        }
    }
}
