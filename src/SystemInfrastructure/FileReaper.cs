using System;
using System.Threading;
using System.IO;
using System.Collections;
using Util;

namespace SystemInfrastructure
{
	/// <summary>
	/// This thread starts up with a TTL in its constructor, and a list of files to remove.
	/// Once it reaches the TTL, it deletes all the files in the list.
	/// It will also delete all the files if it goes out of scope.
	/// </summary>
	public class FileReaper
	{

		private Thread mReapingThread;
		private ILogger mStatusLog;
		private ArrayList mReapableFiles = new ArrayList(); //List of files to be removed
		//This is the default timeout if one is not specified.
		public int mDefaultTimeout = 2;

		/// <summary>
		/// The reaping thread starts here. It is a background thread, so it never keeps the process
		/// alive.
		/// </summary>
		public FileReaper(ILogger StatusLog)
		{
			mStatusLog = StatusLog;
			mReapingThread = new Thread( new ThreadStart( this.FileCheckerproc));
			mReapingThread.Name = "FileReaper";
			mReapingThread.IsBackground = true;
			mReapingThread.Start();
		}

		/// <summary>
		/// The pattern goes to DirectoryInfo.GetFiles and matches the top directory only. A file
		/// that fails to delete is logged and skipped, and the return value counts only the
		/// successes.
		/// </summary>
		public int CleanAllFiles(string DirectoryToClean, string FileTypesToClean)
		{
			//Cleans all files by the rules set forth. Useful for NAS startup
			//where we clean all the files created during a previous false shutdown
			//of the NAS.
			DirectoryInfo Di = new DirectoryInfo(DirectoryToClean);
			FileInfo[] FilesToDelete = Di.GetFiles(FileTypesToClean);
			int DeletedFiles = 0;
			foreach (FileInfo file in FilesToDelete)
			{
				try
				{
					file.Delete();
					DeletedFiles++;
				}
				catch (Exception ex)
				{
					mStatusLog.WriteLine(this, "Error could not delete file on cleanup: {0} exception: {1}", file.FullName, ex.ToString());
				}
			}
			return DeletedFiles;
		}

		~FileReaper()
		{
			//Delete all the files, since the reaper is done.
			ReapAllFIles();
		}

		/// <summary>
		/// The thread is stopped first so it can't delete files at the same time. Every listed file
		/// is then deleted regardless of its reap time. Files added after this call are never
		/// reaped by the stopped thread.
		/// </summary>
		public void ReapAllFIles()
		{
			try
			{
				if (mReapingThread.IsAlive)
				{
					mReapingThread.Abort();
				}
			}
			catch (Exception ex)
			{
				mStatusLog.WriteLine(this, "Error could not stop reaping thread: {0}", ex.ToString());
			}
			//If we time out, take care of it now. The thread is stopped, but AddFile may still be called, so lock the list.
			lock (this)
			{
				foreach (fileStore Fs in mReapableFiles)
				{
					try
					{
						System.IO.File.Delete(Fs.FileName);
					}
					catch (Exception ex)
					{
						mStatusLog.WriteLine(this, "Error could not delete file on cleanup: {0} exception: {1}", Fs.FileName, ex.ToString());
					}
				}
				mReapableFiles.Clear();
			}
		}
		/// <summary>
		/// Adds a file to the file reaper, and schedules it for reaping.
		/// </summary>
		/// <param name="fileName">File to schedule for reaping.</param>
		/// <param name="ReapTime">Time for reaping.</param>
		public void AddFile(string fileName, DateTime ReapTime)
		{
			//Lock the object, and add the file to the list;
			lock (this)
			{
				mReapableFiles.Add(new fileStore(fileName, ReapTime));
			}
		}

		/// <summary>
		/// Adds a file to the file reaper, and schedules it for reaping based on the default timeout.
		/// </summary>
		/// <param name="fileName">Name of file to reap.</param>
		public void AddFile(string fileName)
		{
			//Lock the object, and add the file to the list;
			DateTime ReapTime = DateTime.Now;
			// mDefaultTimeout counts minutes. With the default of 2 and a 60-second poll, a file
			// goes between 2 and about 3 minutes after it is added.
			ReapTime = ReapTime.AddMinutes(mDefaultTimeout);
			lock (this)
			{
				mReapableFiles.Add(new fileStore(fileName, ReapTime));
			}
		}

		public void FileCheckerproc()
		{
			while (true)
			{
				ArrayList filestodelete = new ArrayList();
				// Timeouts are compared in UTC. DateTime.Now from AddFile, and any
				// Unspecified-kind time, are treated as local and converted.
				DateTime Time = DateTime.UtcNow;
				// Expired entries are collected under the lock and deleted outside it, so a slow
				// delete never blocks AddFile.
				mStatusLog.WriteLine(this, "BEGIN: Locking Reapable files list.");
				lock (this)
				{
					//Run through and collect each one that timed out.
					foreach (fileStore Fs in mReapableFiles)
					{
						//Only copy it if we reached the time.
						if (Fs.Timeout.ToUniversalTime() < Time)
						{
							filestodelete.Add(Fs);
						}
					}
					//Now remove them from the list.
					foreach (fileStore Fs in filestodelete)
					{
						// Removal is a second pass because modifying an ArrayList during foreach
						// throws InvalidOperationException.
						mReapableFiles.Remove(Fs);
					}
				}
				mStatusLog.WriteLine(this, "END: Unlocked Reapable files list.");
				mStatusLog.WriteLine(this, "BEGIN: Deleting files.");
				foreach (fileStore Fs in filestodelete)
				{
					try
					{
						System.IO.File.Delete(Fs.FileName);
					}
					catch (Exception ex)
					{
						mStatusLog.WriteLine(this, "Error could not delete file: {0} exception: {1}", Fs.FileName, ex.ToString());
					}
				}
				mStatusLog.WriteLine(this, "END: Done deleting files.");
				//Check out the file list once a minute
				Thread.Sleep(60000);
			}
		}

		/// <summary>
		/// No Equals override exists, so Remove matches by reference. Two entries for the same file
		/// name stay separate.
		/// </summary>
		internal class fileStore
		{
			public string FileName;
			public DateTime Timeout;

			public fileStore()
			{}

			public fileStore(string fileName, DateTime timeout)
			{
				FileName = fileName;
				Timeout = timeout;
			}

		}
	}
}
