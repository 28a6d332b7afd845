/*
 * Creates a directory and turns any failure into a user-facing message instead of an exception. An
 * empty string means success, either because the directory already existed or because it was
 * created.
 */
using System;
using System.IO;

namespace Util
{
	/// <summary>
	/// Summary description for InstallHelper.
	/// </summary>
	public class InstallHelper
	{
        /// <summary>
        /// These are public and not readonly, so callers can reassign them; CreateDir returns
        /// whichever text is current.
        /// </summary>
        public static string ErrMsgBadPath = "Specified directory is not valid.";
        public static string ErrMsgPathNotFound = "Specified path cannot be found.";
        public static string ErrMsgUnauthorized = "You are not authorized to create the specified directory.";
        public static string ErrMsgUnknown = "Unable to create specified directory.";

        public static string CreateDir(string dir)
        {
            string result = string.Empty;
        
            // An existing directory is left untouched and reported as success.
            if (!Directory.Exists(dir))
            {
                try
                {
                    // Catch order matters: DirectoryNotFoundException derives from IOException, so
                    // it is listed first to get its own message. The final Exception catch maps
                    // anything else to ErrMsgUnknown.
                    Directory.CreateDirectory(dir);
                }
                catch (DirectoryNotFoundException)
                {
                    result = ErrMsgPathNotFound;            
                }
                catch (IOException)
                {
                    result = ErrMsgBadPath;
                }
                catch (ArgumentException)
                {
                    result = ErrMsgBadPath;
                }
                catch (NotSupportedException)
                {
                    result = ErrMsgBadPath;
                }
                catch (UnauthorizedAccessException)
                {
                    result = ErrMsgUnauthorized;
                }
                catch (Exception)
                {
                    result = ErrMsgUnknown;
                }
            }

            return result;
        }
	}
}
