/*
 * Orders files by last write time for the base explorer. CompareFileInfo sorts by the Ascending
 * flag, while CompareFileInfoAttribute compares one file against a given DateTime value.
 */
using System;
using System.IO;

namespace Util.IO
{
	internal class FileExplorerByDateTime : FileExplorer
	{
		internal FileExplorerByDateTime(FileAttribute fileAttribute, bool ascending) : base(fileAttribute, ascending)
		{
		}

		protected override int CompareFileInfoAttribute(FileInfo x, object val)
		{
			if(val == null)
			{
				throw new ArgumentException("Invalid object type. Expecting DateTime.");
			}

			// Any non-null value that is not a DateTime makes CompareTo throw an
			// ArgumentException.
			return (x.LastWriteTime.CompareTo(val));
		}

		protected override int CompareFileInfo(FileInfo x, FileInfo y)
		{
			if(this.Ascending)
			{
				return (x.LastWriteTime.CompareTo(y.LastWriteTime));
			}
			else
			{
				return (y.LastWriteTime.CompareTo(x.LastWriteTime));
			}
		}
	}
}
