/*
 * Orders files by length in bytes for the base explorer, sorting by the Ascending flag and
 * comparing single files against a supplied size.
 */
using System;
using System.IO;

namespace Util.IO
{
	internal class FileExplorerBySize : FileExplorer
	{
		internal FileExplorerBySize(FileAttribute fileAttribute, bool ascending) : base(fileAttribute, ascending)
		{
		}

		protected override int CompareFileInfoAttribute(FileInfo x, object val)
		{
			if(val == null)
			{
				throw new ArgumentException("Invalid object type. Expecting long.");
			}

			// The value must be a boxed long, since a boxed int makes CompareTo throw.
			return (x.Length.CompareTo(val));
		}

		protected override int CompareFileInfo(FileInfo x, FileInfo y)
		{
			if(this.Ascending)
			{
				return (x.Length.CompareTo(y.Length));
			}
			else
			{
				return (y.Length.CompareTo(x.Length));
			}
		}
	}
}
