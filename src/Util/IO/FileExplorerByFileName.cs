/*
 * Orders files by name for the base explorer. CompareFileInfo follows the Ascending flag, and
 * CompareFileInfoAttribute compares a file's name against a supplied string.
 */
using System;
using System.IO;

namespace Util.IO
{
	internal class FileExplorerByFileName : FileExplorer
	{
		internal FileExplorerByFileName(FileAttribute fileAttribute, bool ascending) : base(fileAttribute, ascending)
		{
		}

		protected override int CompareFileInfoAttribute(FileInfo x, object val)
		{
			string strName = val as string;
			if(strName == null)
			{
				throw new ArgumentException("Invalid object type. Expecting string.");
			}

			// The comparison is culture-sensitive, and unlike CompareFileInfo it ignores
			// Ascending.
			return (x.Name.CompareTo(strName));
		}

		protected override int CompareFileInfo(FileInfo x, FileInfo y)
		{
			if(this.Ascending)
			{
				return (x.Name.CompareTo(y.Name));
			}
			else
			{
				return (y.Name.CompareTo(x.Name));
			}
		}
	}
}
