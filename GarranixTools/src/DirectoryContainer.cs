/*
 * Serves files from a folder on disk. Every path is taken relative to a fixed root, and GetFiles
 * hands back relative paths, so callers can use it like the other file containers.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Garranix.Classes;
using FileMode = System.IO.FileMode;


namespace Garranix.Tools
{
    public class DirectoryContainer : IFileContainer
    {
        readonly string _root;

        public DirectoryContainer(string sRoot)
        {
            // The root is normalized and given a trailing slash once, since every member combines
            // paths with it.
            _root = Utils.EndWithSlash(Utils.FixSlashes(sRoot));
        }

        public bool FileExists(string sFilePath)
        {
            string path = Path.Combine(_root, sFilePath);

            return File.Exists(path);
        }

        public bool DirectoryExists(string sFilePath)
        {
            string path = Path.Combine(_root, sFilePath);

            return Directory.Exists(path);
        }

        public long GetFileSize(string sFilePath)
        {
            string path = Path.Combine(_root, sFilePath);

            return new FileInfo(path).Length;
        }

        public Stream OpenFile(string sFilePath, FileAccess fileAccess)
        {
            string path = Path.Combine(_root, sFilePath);

            // OpenOrCreate creates a missing file instead of throwing, even when only read access
            // is asked for.
            return new FileStream(path, FileMode.OpenOrCreate, fileAccess);
        }

        public List<string> GetFiles(string sFilePath, string searchPattern, bool bRecursive)
        {
            string path = Path.Combine(_root, sFilePath);

            var dirInfo = new DirectoryInfo(path);

            var filesList = new List<string>();

            // A missing folder yields an empty list instead of an exception.
            if (dirInfo.Exists)
            {
                FileInfo[] innerFiles = dirInfo.GetFiles(searchPattern, (bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));

                foreach (FileInfo file in innerFiles)
                {
                    string absolutePath = Path.Combine(file.DirectoryName, file.Name);

                    // Results are made relative to the root, the same form as the paths callers
                    // pass in.
                    string relPath = Utils.CreateRelativePath(_root, absolutePath);
                    filesList.Add(relPath);
                }
            }

            return filesList;
        }
    }
}
