/*
 * Adapts a zip archive to the file container interface, passing an optional stub size through to
 * ZipReader. Entry names are normalized with FixSlashes both in the cached list and in each
 * incoming path, so the two compare alike. Lookups of single files go to the reader, and folder
 * queries go to the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Garranix.Classes;

namespace Garranix.Tools
{
    /// <summary>
    /// File source backed by a ZipReader. FileExists, GetFileSize and OpenFile query the archive.
    /// DirectoryExists and GetFiles use a list of entry names cached here.
    /// </summary>
    public class ZipContainer : IFileContainer
    {
        readonly string _sourceContainer;
        readonly ZipReader _zip;
        readonly List<string> _files;

        public ZipContainer(string sourceContainer, long nStubSize=0)
        {
            _sourceContainer = sourceContainer;
            _zip = new ZipReader(_sourceContainer, nStubSize);

            // Cache the zip's file list
            IEnumerable<string> files = _zip.GetFiles();
            // The list is built once, so DirectoryExists and GetFiles never read the archive
            // again.
            _files = new List<string>();

            foreach (string line in files)
                _files.Add(Utils.FixSlashes(line));
        }

        public bool FileExists(string sFilePath)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            return _zip.FileExists(sFilePath);
        }

        public bool DirectoryExists(string sFilePath)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            // This is a plain prefix test with no trailing slash added. Any entry whose name
            // starts with the given text counts, so "bin" also matches "binary.txt".
            return _files.Any(line => line.StartsWith(sFilePath));
        }

        public long GetFileSize(string sFilePath)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            return _zip.GetFileSize(sFilePath);
        }

        public Stream OpenFile(string sFilePath, System.IO.FileAccess fileAccess)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            // fileAccess is not passed on; the stream comes from the archive reader.
            return _zip.GetFileStream(sFilePath);
        }

        public List<string> GetFiles(string sFilePath, string searchPattern, bool bRecursive)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            // Uses the same cached-list filtering as the web container, so results are entry names
            // in normalized form.
            return Utils.FindFiles(_files, sFilePath, searchPattern, bRecursive);
        }
    }
}
