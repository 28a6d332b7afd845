#region usings

using System;
using Util;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

#endregion

namespace AldeVex.IO
{
	/// <summary>
	/// Manage the creation and deletion of temporary files. There are 3 stages
	/// for using this class: creation, use and cleanup.
	/// </summary>
	public class TemporaryFileManager : System.IDisposable
	{
		// If this value is not null, the automatically generated filenames will be put
		// in that directory.
		private string		mLocalStorageDirectory = null;
		
		// Track the absolute paths of all temporary files.
		private ArrayList	mFileList = new ArrayList();

        // normally set to true; when false the files are kept after disposal.
        private bool mDeleteOnDispose = true;

		public TemporaryFileManager()
		{
			// Generated names go into the system temp folder unless LocalStorageDirectory is
			// changed before files are added.
			mLocalStorageDirectory = Path.GetTempPath();
		}
		
		public string LocalStorageDirectory
		{
			get
			{
				return mLocalStorageDirectory;
			}
			set
			{
				mLocalStorageDirectory = value;
			}
		}

        public bool DeleteOnDispose
        {
            get { return mDeleteOnDispose; }
            set { mDeleteOnDispose = value; }
        }
        
		/// <summary>
		/// Based on the string passed in and a random Guid, return a unique (well, as unique
		/// as a Guid is) absolute path that can refer to a temporary file. No file is actually 
		/// created.
		/// </summary>
		/// <param name="applicationPrefix"></param>
		/// <returns></returns>
		private string GenerateTempFilename(string applicationPrefix, string extension)
		{
			Guid	guid = Guid.NewGuid();
			string	filename = "";

			if (applicationPrefix != null)
			{
				filename += applicationPrefix + "-";
			}

			filename += guid + "." + extension;

			return Path.Combine(mLocalStorageDirectory, filename);
        }

        public string AddBitmap(Bitmap bmp, ImageFormat imgFormat, string applicationPrefix)
        {
            // The extension is the format's text, so ImageFormat.Png gives "Png".
            string extension = imgFormat.ToString();
            string path = GenerateTempFilename(applicationPrefix, extension);
            bmp.Save(path, imgFormat);
            mFileList.Add(path);

            string uri = Uri.UriSchemeFile + Uri.SchemeDelimiter + path;

            return uri;
        }

        public string AddHtml(string html, string applicationPrefix)
        {
            string path = GenerateTempFilename(applicationPrefix, "html");

            using (StreamWriter outStream = new StreamWriter(path, false, EncodingUtility.PreferredTemplateEncoding))
            {
                outStream.Write(html);
            }

            // The path is recorded only after the write and close succeed, so a failed write
            // leaves nothing listed.
            mFileList.Add(path);

            return path;
        }

        /// <summary>
        /// Delete all managed temp files.
        /// </summary>
        public void CleanupFiles()
        {
            ArrayList deletedFilenames = new ArrayList();

            try
            {
                // Only files that were actually deleted are dropped from the list in the finally
                // block. If one Delete throws, it and the files after it stay listed for a later
                // call.
                foreach (string filename in mFileList)
                {
                    if (filename != null)
                    {
                        File.Delete(filename);
                        deletedFilenames.Add(filename);
                    }
                }
            }
            finally
            {
                foreach (string filename in deletedFilenames)
                {
                    mFileList.Remove(filename);
                }
            }
        }

        /// <summary>
        /// Given a URI represented as a string, return the filename portion of that URI
        /// as a string. Throws an ApplicationException if the URI is null or 
        /// in an invalid format.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string ExtractFilenameFromURI(string uri)
        {
            if (uri == null)
            {
                throw new ApplicationException("TemporaryFileManager.ExtractFilenameFromURI(): null URI supplied");
            }
            // The prefix check ignores case, and the 7 characters it covers are removed below.
            if (!uri.ToUpper().StartsWith("FILE://"))
            {
                throw new ApplicationException("TemporaryFileManager.ExtractFilenameFromURI(): invalid URI supplied: \"" + uri + "\"");
            }

            return uri.Substring(7);
        }
        
        /// <summary>
        /// Files removed here stay in the managed list, and CleanupFiles later calls Delete on them
        /// again.
        /// </summary>
        public void CleanupFileByURI(string uri)
        {
            string		filename = ExtractFilenameFromURI(uri);
	
            if (filename != null)
            {
                File.Delete(filename);
            }
        }
        
        public void CleanupFilesByURIs(ArrayList uris)
        {
            foreach (string uri in uris)
            {
                if (uri != null)
                {
                    CleanupFileByURI(uri);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (mDeleteOnDispose)
            {
                CleanupFiles();
            }
        }

        ~TemporaryFileManager()
        {
            // This also runs from the finalizer, so listed files are deleted even without a
            // Dispose call, unless DeleteOnDispose is false. A file that cannot be deleted then is
            // left, as an exception thrown here would end the process.
            try
            {
                Dispose(false);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
