using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Globalization;
using System.Threading;


namespace Util
{
	/// <summary>
	/// Loads strings, bitmaps, icons and text files from the resources of an assembly.
	/// </summary>
	public class ResourceLoader
	{
		#region members
		private ResourceManager mResources;
		private Assembly mResourceAssembly;
		private CultureInfo mResourceCulture;
        private Type mResType; // Type of the class where the resource is located.

		//Holds the images, so we don't need to keep loading from the assembly.
		private Hashtable mResourceMap = new Hashtable();

		private enum FileType 
		{
			ICON,
			BITMAP,
			TEXT
		};
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="resType">
		/// The type of the class where the resource file is located.
		/// </param>
		public ResourceLoader (string resourceName, Type resType)
		{
			mResType = resType;
			mResourceAssembly = mResType.Assembly;
			// The culture is captured once from the constructing thread; later lookups use it
			// regardless of the calling thread's culture.
			mResourceCulture = Thread.CurrentThread.CurrentCulture;
			mResources = new ResourceManager (resourceName, mResourceAssembly);
		}

		/// <summary>
		/// Same as the primary ctor, but insures that the resourceName
		/// matches that of the fully qualified TypeName
		/// </summary>
		/// <param name="resType"></param>
		public ResourceLoader(Type resType): this(resType.FullName,resType)
		{
		}

		#region Resource Retrieval

		/// <summary>
		/// Retrieves a string from a ResourceFile.
		/// </summary>
		public string ResolveString (string key)
		{
			// The ResourceManager lookup uses the thread's UI culture, so it is forced to the
			// captured culture first; this changes the calling thread's UI culture as a side
			// effect.
			SetUICulture();

			string ret = mResources.GetString(key);

			// A missing key yields an empty string rather than null.
			if (ret == null) ret = "";

			return ret;
		}

		private object GetFile (string name, FileType kindOfFile)
		{
			object resource = null;

			SetUICulture();
	
			// The check and insert happen under one lock so two threads cannot load and add the
			// same name twice, which would make Hashtable.Add throw.
			lock(mResourceMap.SyncRoot)
			{
				resource = mResourceMap[name];

				if (resource == null)
				{
					//Try to find it in compiled satellite assemblies.
					try 
					{
						resource = ExtractFileFromAssembly (
							name,
							mResourceAssembly.GetSatelliteAssembly (mResourceCulture),
							kindOfFile);
					} 
					catch (Exception) 
					{
						//Do nothing.
					}
			
					//Try to find it in the default assembly.
					if (resource == null)
					{
						resource = ExtractFileFromAssembly (name,mResourceAssembly, kindOfFile);
					}

					// A missing resource is stored as null, so a later call looks it up again and
					// throws below each time.
					mResourceMap[name] = resource;
				}
			}

			if (resource == null)
			{
				// Callers get a shared cached object per name; disposing a returned Bitmap or Icon
				// affects every later caller for that name.
				throw new ApplicationException ("Could not find resource" + name);	
			}

			return resource;
		}

		public System.Drawing.Bitmap GetBitmap (string name)
		{
			return (System.Drawing.Bitmap) GetFile(name, FileType.BITMAP);
		}

		public System.Drawing.Icon GetIcon (string name)
		{
			return (System.Drawing.Icon) GetFile(name, FileType.ICON);
		}

		public string GetTextFile (string name)
		{
			return (string)GetFile(name, FileType.TEXT);
		}

		#endregion
		#region Private Methods

		private void SetUICulture()
		{
			if( !Thread.CurrentThread.CurrentUICulture.Equals(mResourceCulture) )
			{
				Thread.CurrentThread.CurrentUICulture = mResourceCulture;
			}
		}
		
		/// <summary>
		/// Tile an image over a specified rectangle.
		/// </summary>
		/// <param name="img">Image to tile.</param>
		/// <param name="gfx">The image will be tiled to this gfx.</param>
		/// <param name="rect">The dimensions for the tile.</param>
		public void TileImage (Image img, Graphics gfx, Rectangle rect)
		{
			int width = img.Width;
			int height = img.Height;

			// Drawing starts at the graphics origin, not at rect's location; only rect's size is
			// used. A zero-width or zero-height image makes these loops never end.
			for (int i=0; i < rect.Width; i+=width )
			{
				for (int j=0; j < rect.Height; j+=height )
				{
					gfx.DrawImageUnscaled (img, i, j);
				}
			}
		}
		
		/// <summary>
		/// The workhorse function of this class.  Attempts to extract the icon, 
		/// bitmap, or text file given, or throws an error.
		/// </summary>
		/// <param name="kindOfFile">Specify either "Bitmap" or "Icon" or "Text"</param>
		/// <param name="name">The full name of the resource to load.</param>
		/// <returns>The requested file, as a raw object.</returns>
		/// <remarks>
		/// This is actually the first place fault intolerance exists in this class
		/// as there is no way to determine if a file exists in the ResourceManager
		/// besides GetObject.  So there is no way to see if 'GetObject' returns a null
		/// for the object, or if the resource file was not found, (thus a null returned
		/// from GetObject).  An Exception is thrown if you call 'GetObject' and an object
		/// name that can't be found in an EXISTING resource file.
		///</remarks>
		private object ExtractFileFromAssembly(
			string name, 
			Assembly assm,
			FileType kindOfFile)
		{
			object ret = null;

			// The key is mapped through the string table to a file name, which is then prefixed
			// with the namespace of mResType to form the manifest resource name.
			string origFileName = mResources.GetString (name);

			//
			//Build the Fully qualified name
			string resourceName = mResType.Namespace + "." + origFileName;
			string[] manifestResources = assm.GetManifestResourceNames();

			foreach(string res in manifestResources)
			{
				if(res.Equals(resourceName) )
				{
					using( Stream s = assm.GetManifestResourceStream(resourceName) )
					{
						switch( kindOfFile )
						{
							case FileType.BITMAP:
							{
								Bitmap extractingBitmap = new Bitmap(s) ;
								// Copies the bitmap because a Bitmap built from a stream needs
								// that stream kept open, and the stream is disposed when this
								// block ends.
								ret = new Bitmap(extractingBitmap) ;
								extractingBitmap.Dispose() ;
								break ;
							}
							case FileType.ICON:
							{
								Icon extractingIcon = new Icon( s ) ;
								// Copied for the same reason as the bitmap, so the icon outlives
								// the disposed stream.
								ret = new Icon(extractingIcon, extractingIcon.Size) ;
								extractingIcon.Dispose() ;
								break;
							}
							case FileType.TEXT:
							{
								using(StreamReader sr = new StreamReader (s))
								{
									ret = sr.ReadToEnd();
								}
								break;
							}
							default:
							{
								throw new ApplicationException(
									"Unrecognized File Type " + kindOfFile) ;
							}
						}
					}
					return ret ; // we are done, get out with what we found
				}
			}
			return ret;
		}
		#endregion
	}
}
