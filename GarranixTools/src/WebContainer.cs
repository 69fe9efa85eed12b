/*
 * Serves files from an HTTP or FTP location, using a directory.txt listing at the base URL as the
 * index of what exists. The listing is downloaded once in the constructor. Existence checks and
 * GetFiles then use only that cached list, while GetFileSize and OpenFile make one network request
 * per call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using Garranix.Classes;
using Microsoft.Win32;


namespace Garranix.Tools
{
    public class WebContainer : IFileContainer
    {
        readonly string _webUrl;
        readonly WebClient _client;
        readonly List<string> _files;

        public WebContainer(string sWebUrl)
        {
            // The trailing slash lets file names be appended directly to form URLs.
            _webUrl = Utils.EndWithSlash(Utils.FixSlashes(sWebUrl));
            _client = new WebClient();
            _files = new List<string>();

            // The listing is fetched eagerly, so constructing the container fails if it cannot be
            // downloaded.
            string sList = _client.DownloadString(_webUrl + "directory.txt");
            string[] lines = sList.Split('\n');
            foreach (string line in lines)
            {
                string fixedLine = Utils.FixSlashes(line);
                // Blank lines, such as the one after a final newline, are skipped.
                if (!String.IsNullOrEmpty(fixedLine))
                    _files.Add(fixedLine);
            }
        }

        public bool FileExists(string sFilePath)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            // This is an exact, case-sensitive match against the listing; nothing is requested
            // from the server.
            return _files.Contains(sFilePath);
        }

        public bool DirectoryExists(string sFilePath)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            // Any listed path under the given folder counts. A directory therefore exists only if
            // some file under it is listed.
            return _files.Any(line => line.StartsWith(Utils.EndWithSlash(sFilePath)));
        }

        public long GetFileSize(string sFilePath)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            // The scheme is compared in upper case, so any letter case matches. Any other scheme
            // gives a size of 0.
            if (_webUrl.ToUpper().StartsWith("HTTP://"))
                return Utils.GetWebFileSize(Utils.FixSlashes(_webUrl + sFilePath));

            if (_webUrl.ToUpper().StartsWith("FTP://"))
                return Utils.GetFtpFileSize(Utils.FixSlashes(_webUrl + sFilePath));

            return 0;
        }

        public Stream OpenFile(string sFilePath, FileAccess fileAccess)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            // The whole file is read into memory and fileAccess is not used, so the stream is an
            // in-memory copy and writes never reach the server.
            byte[] data = _client.DownloadData(Utils.FixSlashes(_webUrl + sFilePath));

            return new MemoryStream(data);
        }

        public List<string> GetFiles(string sFilePath, string searchPattern, bool bRecursive)
        {
            sFilePath = Utils.FixSlashes(sFilePath);

            return Utils.FindFiles(_files, sFilePath, searchPattern, bRecursive);
        }
    }
}
