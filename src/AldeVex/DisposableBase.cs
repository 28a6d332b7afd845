using System;
using System.Diagnostics;

namespace AldeVex
{
	/// <summary>
	/// Base class for objects that release managed and unmanaged resources.
	/// </summary>
	[Serializable]
	public abstract class DisposableBase: IDisposable
	{
		/// <summary>
		/// Whether releases of managed and unmanaged resources are traced, read from the application settings
		/// </summary>
		[NonSerialized] protected bool TrackManagedReleases = bool.Parse(Configuration.AppSettings.GetSetting("DisposableBase.TrackManagedReleases",false));
		[NonSerialized] protected bool TrackUnmanagedReleases = bool.Parse(Configuration.AppSettings.GetSetting("DisposableBase.TrackUnmanagedReleases",false));
		/// <summary>
		/// Binary deserialization skips initializers, so these fields come back false.
		/// </summary>
		[NonSerialized] private bool disposed = false;
		#region Protected methods
		/// <summary>
		/// Override if there are managed links to objects within the derived class that should be released
		/// </summary>
		protected virtual void ReleaseManagedResources()
		{
			Trace.WriteLineIf(TrackManagedReleases,"Released managed resources",this.GetType().Name);
		}
		/// <summary>
		/// Override if there are links to unmanaged objects that should be released
		/// </summary>
		protected virtual void ReleaseUnmanagedResources()
		{
			Trace.WriteLineIf(TrackUnmanagedReleases,"Released unmanaged resources",this.GetType().Name);
		}
		#endregion
		#region IDisposable Members
		/// <summary>
		/// This "standard" dispose routine gets called from the consumer of this object lifetime.
		/// </summary>
		public void Dispose()
		{
			// Release exceptions are caught inside, so finalization is suppressed even when a
			// failed release leaves the object undisposed.
			Dispose(true);
			// This object will be cleaned up (managed and unmanaged references) by the Dispose method.
			GC.SuppressFinalize(this);
		}
		/// <summary>
		///  This virtual dispose method can be overriden to handle clean up in derived objects.
		///  (Be sure to call the base classes dispose with disposing argument: base.Dispose(disposing).)
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// If already disposed, return.
			if(disposed) return;
			// disposed becomes true only if both releases succeed, so after a caught failure a
			// later Dispose or the finalizer runs both releases again; overrides must tolerate
			// being called more than once.
			bool managedReleased = true;
			bool unmanagedReleased = true;
			// If disposing equals true, dispose all managed and unmanaged resources.
			if(disposing)
			{
				// Dispose managed resources.
				try
				{
					ReleaseManagedResources();
				}
				catch (Exception ex)
				{
					managedReleased = false;
					Trace.WriteLine(ex,GetType().Name+".ReleaseManagedResources");
				}
			}

			// Free unmanaged resources
			try
			{
				// Runs even when the managed release threw.
				ReleaseUnmanagedResources();
			}
			catch (Exception ex)
			{
				unmanagedReleased = false;
				Trace.WriteLine(ex,GetType().Name+".ReleaseUnmanagedResources");
			}
			// Set disposed to true
			disposed = managedReleased && unmanagedReleased;
		}
		#endregion

		/// <summary>
		/// The finalizer releases only the unmanaged resources.
		/// </summary>
		~DisposableBase()
		{
			// Passes false, so managed references are not touched from the finalizer thread.
			Dispose(false);
		}

		/// <summary>
		/// Called whenever a method on a disposed object is called, throws ObjectDisposedException
		/// </summary>
		protected void CheckDisposed()
		{
			if(disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}
	}
}
