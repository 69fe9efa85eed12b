/*
 * Declares five file operations for an implementer: file and directory existence checks, file
 * size, opening a stream with a given access, and listing files by pattern, optionally
 * recursively.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using Garranix.Classes;

namespace Garranix.Tools
{
	public interface IFileContainer
	{
		bool FileExists (string sFilePath);
		bool DirectoryExists (string sFilePath);
		long GetFileSize (string sFilePath);
		Stream OpenFile (string sFilePath, FileAccess fileAccess);
		List<string> GetFiles (string sFilePath, string searchPattern, bool bRecursive);
	}
}
