using System;
using System.IO;

namespace Util.IO
{
	/// <summary>
	/// One attribute set serves both sorting and filtering.
	/// </summary>
	public enum FileAttribute
	{
		FileName,
		FileDateTime,
		FileSize
	}

	/// <summary>
	/// Sorts files by one of their attributes.
	/// </summary>
	public interface IFileSortBy
	{
		/// <summary>
		/// SortBy is get-only while Ascending is settable, so the attribute is fixed for each
		/// instance.
		/// </summary>
		FileAttribute SortBy {get;}

		bool Ascending{get;set;}

		FileInfo[] GetSortedFileInfo(string dirPath, string searchPattern);
		FileInfo[] GetSortedFileInfo(DirectoryInfo dirInfo, string searchPattern);
	}

	public interface IFileFilterBy
	{
		FileAttribute FilterBy {get;}

		/// <summary>
		/// Function filters through array of file names. 
		/// </summary>
		/// <param name="files">specified which files to filter</param>
		/// <param name="compareValue">size or time to compare to, based on which FilterByAttribute we are using</param>
		/// <param name="lessThan">select the file with Attribute less than compareValue</param>
		/// <returns></returns>
		FileInfo[] GetFilteredFileInfo(FileInfo[] files, object compareValue, bool lessThan);

		/// <summary>
		/// compareValue must match FilterBy: a time for FileDateTime, a size for FileSize.
		/// </summary>
		FileInfo[] GetFilteredFileInfo(DirectoryInfo dirInfo, string searchPattern, object compareValue, bool lessThan);
		FileInfo[] GetFilteredFileInfo(string dirPath, string searchPattern, object compareValue, bool lessThan);
	}
}
