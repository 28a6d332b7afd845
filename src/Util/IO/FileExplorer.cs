using System;
using System.IO;									// for directory/filesInfo
using System.Collections;

namespace Util.IO
{

	/// <summary>
	/// A base class designed to allow file searching by criteria and sorting.
	/// </summary>
	public class FileExplorer : IComparer, IFileSortBy, IFileFilterBy
	{
		/// <summary>
		/// Returns null, not an empty array, when the path is null or missing.
		/// </summary>
		public static DirectoryInfo[]	GetDirectories(string baseDirPath) {
			DirectoryInfo[] dirInfos = null ;

			if ( baseDirPath != null && Directory.Exists(baseDirPath) ) {
				DirectoryInfo baseDirectory = new DirectoryInfo( baseDirPath )  ;
				
				// get the sub-dirs from the base
				dirInfos = baseDirectory.GetDirectories() ;
			}
			
			return dirInfos ;
		}
	

		/// <summary>
		/// subDirName is a search pattern, so wildcards may match several directories. Anything
		/// other than exactly one match returns null.
		/// </summary>
		public static DirectoryInfo		GetDirectory(DirectoryInfo dirInfo, string subDirName) {
			DirectoryInfo enclosedDir = null ;

			// ensure the base dir exists
			if ( dirInfo != null && dirInfo.Exists && (subDirName != null) ) {
				// find the enclosed directory 
				DirectoryInfo[] dirInfos = dirInfo.GetDirectories(subDirName) ;
		
				// there should be exactly 1
				if ( dirInfos.Length == 1 ) {
					enclosedDir = dirInfos[0] ;
				} 
			}

			return enclosedDir ;
		}


		/// <summary>
		/// FileName and FileDateTime get their own subclasses. Every other attribute falls through
		/// to FileExplorerBySize.
		/// </summary>
		public static IFileSortBy		GetSortBy(FileAttribute sortBy, bool ascending) {
			return FileExplorer.GetExplorer( sortBy, ascending ) ;
		}

		public static IFileFilterBy		GetFilterBy(FileAttribute filterBy) {
			return FileExplorer.GetExplorer( filterBy, true ) ;
		}



		/// <summary>
		/// Returns false for a null or empty array. An IOException stops the loop and leaves the
		/// earlier files deleted. Access and security exceptions propagate to the caller.
		/// </summary>
		public static bool				DeleteFiles(FileInfo[] files) {			
			bool deleted = false ;
			if ( files != null && files.Length > 0 ) {
				deleted = true ;			// assumie sucess
				foreach ( FileInfo fileInfo in files ) {
					// delete the file
					try {
						// A file that no longer exists counts as deleted.
						if ( fileInfo.Exists ) {
							fileInfo.Delete() ;
						}
					}
					catch (IOException) {
						deleted = false ;		// We had a failure. Fail
						break ;					// can't delete all, break out of loop					
					} 
					catch (UnauthorizedAccessException e) {
						throw e ;
					} 
					catch (System.Security.SecurityException e) {
						throw e ;
					}
				}
			}
			return deleted ;
		}


		// factory methods for creating the file explorer
		private static FileExplorer		GetExplorer(FileAttribute fileAttribute, bool ascending) {
			FileExplorer explorer = null;

			// which types we sort/filter by depends on the attribute header for the file explorer
			switch ( fileAttribute ) {
				case FileAttribute.FileName:
					explorer = new FileExplorerByFileName( fileAttribute, ascending ) ;
					break;
				case FileAttribute.FileDateTime:
					explorer = new FileExplorerByDateTime( fileAttribute, ascending ) ;
					break;
				default:
					explorer = new FileExplorerBySize( fileAttribute, ascending ) ;
					break;
			}

			return explorer ;
		}


		// members
		private bool					mAscending = true ;												// sort order
		/// <summary>
		/// Used as is by the protected parameterless constructor: sorts by size, ascending.
		/// </summary>
		private FileAttribute			mByFileAttribute = FileAttribute.FileSize ;						// for filtering/sorting


		/// <summary>
		/// Default Constructor.  Hidden by design.
		/// </summary>
		protected FileExplorer()
		{
		}


		/// <summary>
		/// Parameterized Constructor.  Hidden by design.
		/// </summary>
		protected FileExplorer(FileAttribute fileAttribute, bool ascending) {
			mByFileAttribute = fileAttribute ;
			mAscending = ascending ;
		}


		/// <summary>
		/// Indicates the file attribute to sort by.
		/// </summary>
		public FileAttribute SortBy {
			// SortBy and FilterBy return this same field, so one explorer sorts and filters by a
			// single attribute.
			get { return mByFileAttribute ; }
		}


		/// <summary>
		/// Indicates whether to sort in ascending or descending order.
		/// </summary>
		public bool				Ascending {
			get { return mAscending ; }
			set { mAscending = value ; }
		}


		/// <summary>
		/// Sorts the files contained in the given directory and returns the sorted fileInfo's
		/// </summary>
		/// <param name="dirPath">The directory to sort its file contents</param>
		/// <returns>The sorted file contents</returns>
		public FileInfo[]		GetSortedFileInfo(string dirPath, string searchPattern) {
			FileInfo[] sortedFiles = null ;

			// ensure the base dir exists
			if ( dirPath != null && Directory.Exists(dirPath) ) {
				DirectoryInfo baseDirectory = new DirectoryInfo( dirPath )  ;
				sortedFiles = this.GetSortedFileInfo(baseDirectory, searchPattern) ;
			}
			
			return sortedFiles ;
		}


		/// <summary>
		/// Sorts the files contained in the given directory and returns the sorted fileInfo's
		/// </summary>
		/// <param name="dirInfo">The directory to sort its file contents</param>
		/// <returns>The sorted file contents</returns>
		public FileInfo[]		GetSortedFileInfo(DirectoryInfo dirInfo, string searchPattern) {
			// Returns null rather than an empty array when the directory is missing or no file
			// matches.
			FileInfo[] sortedFiles = null ;

			// ensure the base dir exists
			if ( dirInfo != null && dirInfo.Exists ) {
				
				// get the files from the given directory
				FileInfo[] fileInfos = ( searchPattern != null ) ? 
					dirInfo.GetFiles(searchPattern) :
					dirInfo.GetFiles() ;

				// sort them if any exist
				if ( fileInfos != null && fileInfos.Length > 0 ) {
					// Order comes from the subclass's CompareFileInfo. Array.Sort is unstable, so
					// files that compare equal may come out in any order.
					Array.Sort( fileInfos, this ) ;
					sortedFiles = fileInfos ;
				}
			}
			
			return sortedFiles ;
		}



		/// <summary>
		/// Indicates the file attribute to filter on.
		/// </summary>
		public	FileAttribute	FilterBy {
			get { return mByFileAttribute ; }
		}


		/// <summary>
		/// The comparisons are strict, so files equal to compareValue fall in neither group. How
		/// compareValue is read is up to the subclass. Returns null when nothing passes.
		/// </summary>
		public	FileInfo[]		GetFilteredFileInfo(FileInfo[] files, object compareValue, bool lessThan) {
			FileInfo[] filteredFiles = null ;

			if ( files != null && files.Length > 0 ) {
				ArrayList filteredList = new ArrayList() ;
				
				if ( lessThan ) {
					// get the lower-limit group and exclude everything else
					foreach ( FileInfo fileInfo in files ) {
						if ( CompareFileInfoAttribute(fileInfo, compareValue) < 0 ) {
							filteredList.Add( fileInfo ) ;
						}						
					}
				}
				else {
					// get the upper-limit group and exclude everything else
					foreach ( FileInfo fileInfo in files ) {
						if ( CompareFileInfoAttribute(fileInfo, compareValue) > 0 ) {
							filteredList.Add( fileInfo ) ;
						}						
					}
				}

				if ( filteredList.Count > 0 ) {
					// return the filtered group 
					filteredFiles = (FileInfo[]) filteredList.ToArray(typeof(FileInfo)) ;
				}
			}

			return filteredFiles ;
		}


		public	FileInfo[]		GetFilteredFileInfo(DirectoryInfo dirInfo, string searchPattern, object compareValue, bool lessThan) {
			FileInfo[] filteredFiles = null ;

			// get the files from this directory
			FileInfo[] sortedFiles = GetSortedFileInfo( dirInfo, searchPattern ) ;
			// Filtering walks the sorted array, so the result keeps the sort order.
			if ( sortedFiles != null && sortedFiles.Length > 0 ) {
				// return the filtered group 
				filteredFiles = this.GetFilteredFileInfo( sortedFiles, compareValue, lessThan ) ;
			}

			return filteredFiles ;
		}


		public	FileInfo[]		GetFilteredFileInfo(string dirPath, string searchPattern, object compareValue, bool lessThan) {
			FileInfo[] filteredFiles = null ;

			// ensure the base dir exists
			if ( dirPath != null && Directory.Exists(dirPath) ) {
				DirectoryInfo baseDirectory = new DirectoryInfo( dirPath )  ;
				filteredFiles = GetFilteredFileInfo( baseDirectory, searchPattern, compareValue, lessThan ) ;
			}
			
			return filteredFiles ;
		}


	


		// IComparer interface
		public	int				Compare(Object x, Object y) {
			// Nulls are rejected too, since null is never a FileInfo.
			if ( !(x is FileInfo) ) {
				throw new ArgumentException("Compared objects must be of expected type.","x");
			}
			if ( !(y is FileInfo) ) {
				throw new ArgumentException("Compared objects must be of expected type.","y");
			}

			FileInfo xFile = (FileInfo) x ;
			FileInfo yFile = (FileInfo) y ;

			// sort the file infos according to the File attribute and ascending criteria specified
			return this.CompareFileInfo(xFile, yFile) ;
		}


		// methods for comparing files based on File attributes (IFileFilterBy, IFileSortBy)
		protected virtual int	CompareFileInfoAttribute(FileInfo x, object val) {
			// The base returns 0, so a base instance filters every file out and leaves the sort
			// order to Array.Sort.
			return 0 ;
		}

		protected virtual int	CompareFileInfo(FileInfo x, FileInfo y) {
			return 0 ;
		}

	}

}
