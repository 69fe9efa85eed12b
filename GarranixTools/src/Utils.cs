using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using Garranix.Classes;

namespace Garranix.Tools
{
    /// <summary>
    /// Helpers for the file containers, for copying and extracting files and for small conversions.
    /// The detection and system helpers are in Utils.System.cs.
    /// </summary>
    public static partial class Utils
    {
        #region Containers

        /// <summary>
        /// Opens the file container named by the -container switch: an http(s) or ftp URL gives a
        /// WebContainer, a .zip or .exe file a ZipContainer and a folder a DirectoryContainer.
        /// Without the switch the folder of the executable is the container.
        /// </summary>
        /// <param name="arguments">The parsed command line.</param>
        /// <returns>The opened container.</returns>
        /// <exception cref="FileNotFoundException">The named container does not exist.</exception>
        public static IFileContainer LoadContainer(CmdParams arguments)
        {
            string sContainer = arguments == null ? null : arguments["container"];

            if (string.IsNullOrEmpty(sContainer))
            {
                TheLog.WriteLine("No container given, using the application folder <{0}>", Application.StartupPath);

                return new DirectoryContainer(Application.StartupPath);
            }

            if (IsUrl(sContainer))
            {
                string sScheme = sContainer.Substring(0, sContainer.IndexOf(':')).ToLower();

                if (sScheme == "http" || sScheme == "https" || sScheme == "ftp")
                {
                    TheLog.WriteLine("Loading web container <{0}>", sContainer);

                    return new WebContainer(sContainer);
                }

                throw new NotSupportedException("Unsupported container address <" + sContainer + ">, use http, https or ftp.");
            }

            // A relative path is taken from the current folder. DirectoryContainer needs the full
            // path, since it compares its root with the full names of the files it finds.
            string sPath = sContainer;
            if (!Path.IsPathRooted(sPath) && !Regex.IsMatch(sPath, @"^[A-Za-z]:"))
                sPath = Path.GetFullPath(sPath);

            string sExtension = Path.GetExtension(sPath).ToLower();
            if ((sExtension == ".zip" || sExtension == ".exe") && File.Exists(sPath))
            {
                TheLog.WriteLine("Loading zip container <{0}>", sPath);

                // An exe carries the zip after its own code; a plain zip has no stub.
                return new ZipContainer(sPath, ZipStubSize(sPath));
            }

            if (Directory.Exists(sPath))
            {
                TheLog.WriteLine("Loading directory container <{0}>", sPath);

                return new DirectoryContainer(sPath);
            }

            throw new FileNotFoundException("Container <" + sContainer + "> not found.", sContainer);
        }

        /// <summary>
        /// The manifest <c>&lt;AppName&gt;.xml</c> at the root of Program.FileContainer, or the
        /// local file that a package override in the registry puts in its place.
        /// </summary>
        /// <returns>The path to open through Program.FileContainer.</returns>
        /// <exception cref="FileNotFoundException">The container holds no manifest and there is no
        /// override.</exception>
        public static string FindSettingsXml()
        {
            string sSettingsFile = Program.AppName + ".xml";

            TORLADORSettings.CheckPackageOverride(ref sSettingsFile);

            // An override is a full path to an existing file, so only the container's own
            // manifest needs checking.
            if (!Path.IsPathRooted(sSettingsFile) && !Program.FileContainer.FileExists(sSettingsFile))
                throw new FileNotFoundException("Settings file <" + sSettingsFile + "> not found in the container.", sSettingsFile);

            return sSettingsFile;
        }

        /// <summary>
        /// Trims the path and turns its slashes the same way: a file path gets backslashes, a URL
        /// (scheme://...) forward slashes. For example "pkg/sub" becomes "pkg\sub". Null gives an
        /// empty string.
        /// </summary>
        public static string FixSlashes(string sPath)
        {
            if (sPath == null)
                return string.Empty;

            sPath = sPath.Trim();

            return IsUrl(sPath) ? sPath.Replace('\\', '/') : sPath.Replace('/', '\\');
        }

        /// <summary>
        /// Adds a trailing backslash (a slash for a URL) unless the path already ends with one. An
        /// empty path stays empty, so it keeps meaning the root of a container.
        /// </summary>
        public static string EndWithSlash(string sPath)
        {
            if (string.IsNullOrEmpty(sPath) || sPath.EndsWith("\\") || sPath.EndsWith("/"))
                return sPath ?? string.Empty;

            return sPath + (IsUrl(sPath) ? "/" : "\\");
        }

        /// <summary>
        /// The path of sPath seen from the folder sRoot, with backslashes, e.g. root "C:\pkg\" and
        /// "C:\pkg\sub\a.exe" give "sub\a.exe". Names compare case-insensitively. When the two have
        /// nothing in common (another drive) sPath comes back whole.
        /// </summary>
        public static string CreateRelativePath(string sRoot, string sPath)
        {
            char[] separator = { '\\' };
            string[] rootParts = FixSlashes(sRoot).Split(separator, StringSplitOptions.RemoveEmptyEntries);
            string[] pathParts = FixSlashes(sPath).Split(separator, StringSplitOptions.RemoveEmptyEntries);

            int nCommon = 0;
            while (nCommon < rootParts.Length && nCommon < pathParts.Length
                   && string.Equals(rootParts[nCommon], pathParts[nCommon], StringComparison.OrdinalIgnoreCase))
            {
                nCommon++;
            }

            if (nCommon == 0 && rootParts.Length > 0)
                return FixSlashes(sPath);

            var parts = new List<string>();
            for (int i = nCommon; i < rootParts.Length; i++)
                parts.Add("..");
            for (int i = nCommon; i < pathParts.Length; i++)
                parts.Add(pathParts[i]);

            return string.Join("\\", parts);
        }

        /// <summary>
        /// Picks from a list of container entries (backslash paths from the root) the files in the
        /// folder sFilePath whose name matches the wildcard searchPattern (* and ?). With bRecursive
        /// the files of its subfolders are included. Folder entries (ending in a slash) are left
        /// out. The entries are returned as listed.
        /// </summary>
        public static List<string> FindFiles(List<string> files, string sFilePath, string searchPattern, bool bRecursive)
        {
            var result = new List<string>();

            if (files == null)
                return result;

            string sFolder = EndWithSlash(FixSlashes(sFilePath));
            Regex pattern = WildcardToRegex(searchPattern);

            foreach (string sFile in files)
            {
                if (!sFile.StartsWith(sFolder, StringComparison.OrdinalIgnoreCase))
                    continue;

                string sRest = sFile.Substring(sFolder.Length);
                if (sRest.Length == 0 || sRest.EndsWith("\\"))
                    continue;

                int idx = sRest.LastIndexOf('\\');
                if (!bRecursive && idx >= 0)
                    continue;

                if (pattern.IsMatch(sRest.Substring(idx + 1)))
                    result.Add(sFile);
            }

            return result;
        }

        /// <summary>
        /// The size of a file on a web server from the Content-Length of a HEAD request. When the
        /// server refuses HEAD or sends no length, a GET is made and only its headers are read.
        /// </summary>
        /// <returns>The size in bytes, -1 when the server does not tell it.</returns>
        public static long GetWebFileSize(string sUrl)
        {
            string sAddress = ToUrl(sUrl);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(sAddress);
                request.Method = WebRequestMethods.Http.Head;

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.ContentLength >= 0)
                        return response.ContentLength;
                }
            }
            catch (WebException ex)
            {
                if (ex.Status != WebExceptionStatus.ProtocolError)
                    throw;

                TheLog.WriteLine(LogType.Warning, "HEAD request for <{0}> failed ({1}), trying GET", sAddress, ex.Message);
            }

            var getRequest = (HttpWebRequest)WebRequest.Create(sAddress);
            getRequest.Method = WebRequestMethods.Http.Get;

            using (var response = (HttpWebResponse)getRequest.GetResponse())
            {
                if (response.ContentLength < 0)
                    TheLog.WriteLine(LogType.Warning, "Server sent no size for <{0}>", sAddress);

                return response.ContentLength;
            }
        }

        /// <summary>
        /// The size of a file on an FTP server (the SIZE command).
        /// </summary>
        /// <returns>The size in bytes.</returns>
        public static long GetFtpFileSize(string sUrl)
        {
            var request = (FtpWebRequest)WebRequest.Create(ToUrl(sUrl));
            request.Method = WebRequestMethods.Ftp.GetFileSize;

            using (var response = (FtpWebResponse)request.GetResponse())
            {
                return response.ContentLength;
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Copies the container folder sContainerPath with its subfolders to sTarget, or, when
        /// sContainerPath names a .zip file, unpacks that zip to sTarget. Existing files are
        /// overwritten. A full path outside the container is read from the local file system.
        /// Failures are logged; a file that fails does not stop the others.
        /// </summary>
        public static void ExtractFromContainer(string sContainerPath, string sTarget)
        {
            TheLog.WriteLine("\tExtracting <{0}> to <{1}>", sContainerPath, sTarget);

            if (string.IsNullOrEmpty(sContainerPath) || string.IsNullOrEmpty(sTarget))
            {
                TheLog.WriteLine(LogType.Warning, "\tNothing to extract, source or target not set.");
                return;
            }

            try
            {
                string sTargetDir = ToLocalPath(sTarget);
                bool bLocal = Path.IsPathRooted(sContainerPath) && (File.Exists(sContainerPath) || Directory.Exists(sContainerPath));

                if (sContainerPath.Trim().EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    if (!bLocal && !Program.FileContainer.FileExists(sContainerPath))
                    {
                        TheLog.WriteLine(LogType.Warning, "\tZip file <{0}> not found.", sContainerPath);
                        return;
                    }

                    Directory.CreateDirectory(sTargetDir);

                    using (Stream zipStream = bLocal
                               ? new FileStream(sContainerPath, FileMode.Open, FileAccess.Read)
                               : Program.FileContainer.OpenFile(sContainerPath, FileAccess.Read))
                    {
                        UnpackZip(zipStream, sTargetDir);
                    }

                    return;
                }

                if (bLocal)
                {
                    CopyLocalFolder(sContainerPath, sTargetDir);
                    return;
                }

                if (!Program.FileContainer.DirectoryExists(sContainerPath))
                {
                    TheLog.WriteLine(LogType.Warning, "\tFolder <{0}> not found in the container.", sContainerPath);
                    return;
                }

                Directory.CreateDirectory(sTargetDir);

                string sFolder = EndWithSlash(FixSlashes(sContainerPath));
                List<string> files = Program.FileContainer.GetFiles(sContainerPath, "*", true);

                foreach (string sFile in files)
                {
                    string sRelative = CreateRelativePath(sFolder, sFile);
                    string sDestination = Path.Combine(sTargetDir, ToLocalPath(sRelative));

                    try
                    {
                        using (Stream source = Program.FileContainer.OpenFile(sFile, FileAccess.Read))
                        {
                            WriteStreamToFile(source, sDestination);
                        }
                    }
                    catch (Exception ex)
                    {
                        TheLog.WriteLine(LogType.Error, "\tFailed to extract <{0}>: {1}", sFile, ex.Message);
                    }
                }

                TheLog.WriteLine("\t{0} file(s) extracted.", files.Count);
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "\tFailed to extract <{0}> to <{1}>: {2}", sContainerPath, sTarget, ex.Message);
            }
        }

        /// <summary>
        /// Empties sTarget and then extracts sContainerPath into it, see ExtractFromContainer.
        /// </summary>
        public static void CleanupAndExtractFromContainer(string sContainerPath, string sTarget)
        {
            EmptyDirectory(sTarget);
            ExtractFromContainer(sContainerPath, sTarget);
        }

        /// <summary>
        /// Deletes the files and subfolders of a folder and keeps the folder itself. Read-only files
        /// are deleted too. A file or folder that cannot be deleted is logged and the rest are
        /// still tried. A missing folder is left alone.
        /// </summary>
        public static void EmptyDirectory(string sPath)
        {
            if (string.IsNullOrEmpty(sPath))
                return;

            string sDir = ToLocalPath(sPath);
            if (!Directory.Exists(sDir))
                return;

            TheLog.WriteLine("\tEmptying folder <{0}>", sPath);

            try
            {
                foreach (string sFile in Directory.GetFiles(sDir))
                    FileDelete(sFile);

                foreach (string sSubDir in Directory.GetDirectories(sDir))
                {
                    EmptyDirectory(sSubDir);

                    try
                    {
                        Directory.Delete(sSubDir, false);
                    }
                    catch (Exception ex)
                    {
                        TheLog.WriteLine(LogType.Warning, "\tCould not delete folder <{0}>: {1}", sSubDir, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "\tCould not empty folder <{0}>: {1}", sPath, ex.Message);
            }
        }

        /// <summary>
        /// Deletes a file, read-only or not. A missing file is no error; a failure is logged.
        /// </summary>
        public static void FileDelete(string sFile)
        {
            if (string.IsNullOrEmpty(sFile))
                return;

            string sPath = ToLocalPath(sFile);

            try
            {
                if (!File.Exists(sPath))
                    return;

                File.SetAttributes(sPath, FileAttributes.Normal);
                File.Delete(sPath);
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "\tCould not delete file <{0}>: {1}", sFile, ex.Message);
            }
        }

        /// <summary>
        /// Writes a stream to a file, creating its folder and replacing the file if it exists (also
        /// a read-only one). The stream is not closed.
        /// </summary>
        public static void WriteStreamToFile(Stream stream, string sFileName)
        {
            string sPath = ToLocalPath(sFileName);

            string sDir = Path.GetDirectoryName(sPath);
            if (!string.IsNullOrEmpty(sDir))
                Directory.CreateDirectory(sDir);

            if (File.Exists(sPath))
                File.SetAttributes(sPath, FileAttributes.Normal);

            // A file on disk is copied as a file, so that it keeps its attributes.
            if (stream is FileStream source)
            {
                File.Copy(source.Name, sPath, true);
                return;
            }

            using (var fileStream = new FileStream(sPath, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Makes sPath the current folder. A failure (e.g. a missing folder) is logged, not thrown.
        /// </summary>
        public static void SetWorkingFolder(string sPath)
        {
            try
            {
                Directory.SetCurrentDirectory(ToLocalPath(sPath));
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "Could not set the working folder to <{0}>: {1}", sPath, ex.Message);
            }
        }

        /// <summary>
        /// Looks for an executable in the folders of the PATH variable, also with the extensions of
        /// PATHEXT when the name has none. A full path is checked as it is.
        /// </summary>
        /// <returns>The full path of the file found, or null.</returns>
        public static string GetFullPath(string sExecutable)
        {
            if (string.IsNullOrEmpty(sExecutable))
                return null;

            if (Path.IsPathRooted(sExecutable))
                return File.Exists(sExecutable) ? sExecutable : null;

            var names = new List<string> { sExecutable };
            string sPathExt = Environment.GetEnvironmentVariable("PATHEXT");
            if (!Path.HasExtension(sExecutable) && !string.IsNullOrEmpty(sPathExt))
                names.AddRange(sPathExt.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(ext => sExecutable + ext));

            string sPathVar = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string sDir in sPathVar.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (string sName in names)
                {
                    try
                    {
                        string sCandidate = Path.Combine(sDir.Trim().Trim('"'), sName);
                        if (File.Exists(sCandidate))
                            return Path.GetFullPath(sCandidate);
                    }
                    catch (ArgumentException)
                    {
                        // A PATH entry with invalid characters is skipped.
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True when one of the listed files exists and cannot be opened exclusively, i.e. another
        /// process has it open. Each locked file is logged.
        /// </summary>
        public static bool CheckLockedFiles(List<string> files)
        {
            bool bLocked = false;

            if (files == null)
                return false;

            foreach (string sFile in files)
            {
                if (string.IsNullOrEmpty(sFile))
                    continue;

                string sPath = ToLocalPath(sFile);
                if (!File.Exists(sPath))
                    continue;

                try
                {
                    using (new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                    }
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine(LogType.Warning, "Locked file <{0}>: {1}", sFile, ex.Message);
                    bLocked = true;
                }
            }

            return bLocked;
        }

        /// <summary>
        /// The free space of a drive (e.g. "c:") available to the user, in MB. A drive this system
        /// does not have (e.g. "c:" under Mono) is replaced by the drive of the application folder.
        /// </summary>
        /// <returns>Free MB, 0 when it cannot be read.</returns>
        public static double FreeDiskSpace(string sDrive)
        {
            try
            {
                System.IO.DriveInfo drive;
                try
                {
                    drive = new System.IO.DriveInfo(sDrive);
                }
                catch (ArgumentException)
                {
                    string sRoot = Path.GetPathRoot(Application.StartupPath);
                    TheLog.WriteLine(LogType.Warning, "Drive <{0}> not found, using <{1}>", sDrive, sRoot);
                    drive = new System.IO.DriveInfo(sRoot);
                }

                double freeMb = drive.AvailableFreeSpace / (1024.0 * 1024.0);
                TheLog.WriteLine("\tFree disk space on <{0}>: {1:0.0} MB", drive.Name, freeMb);

                return freeMb;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Could not read the free disk space of <{0}>: {1}", sDrive, ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Creates the empty warning file (Program.WarningFilePath), so that an installer can write
        /// its warnings to it. An older one is replaced.
        /// </summary>
        public static void CreateWarningFile()
        {
            try
            {
                string sPath = ToLocalPath(Program.WarningFilePath);

                string sDir = Path.GetDirectoryName(sPath);
                if (!string.IsNullOrEmpty(sDir))
                    Directory.CreateDirectory(sDir);

                File.WriteAllText(sPath, string.Empty);
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "Could not create the warning file <{0}>: {1}", Program.WarningFilePath, ex.Message);
            }
        }

        /// <summary>
        /// The text of the warning file as it is, an empty string when it is missing or unreadable.
        /// </summary>
        public static string ReadWarnings()
        {
            try
            {
                string sPath = ToLocalPath(Program.WarningFilePath);

                return File.Exists(sPath) ? File.ReadAllText(sPath) : string.Empty;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Warning, "Could not read the warning file <{0}>: {1}", Program.WarningFilePath, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes the warning file.
        /// </summary>
        public static void RemoveWarningFile()
        {
            FileDelete(Program.WarningFilePath);
        }

        /// <summary>
        /// Writes "&lt;log name&gt; Summary.log" (UTF-8) beside the log file: one line per package
        /// with its name, status and exit code, followed by its installation messages, indented.
        /// An older summary is replaced. Failures are logged.
        /// </summary>
        public static void CreateSummaryFile(TorladorPackages packages)
        {
            try
            {
                if (Program.TalbeVia == null || string.IsNullOrEmpty(Program.TalbeVia.LogFullName))
                {
                    TheLog.WriteLine(LogType.Warning, "No log file, so no summary file is written.");
                    return;
                }

                string sLogFile = Program.TalbeVia.LogFullName;
                string sSummaryFile = Path.Combine(Path.GetDirectoryName(sLogFile) ?? string.Empty,
                                                   Path.GetFileNameWithoutExtension(sLogFile) + " Summary.log");

                var sb = new StringBuilder();
                sb.AppendLine(string.Format("Summary of {0} on {1} at {2}", Program.AppName,
                                            DateTime.Now.ToString("dd/MM/yy"), DateTime.Now.ToString("HH:mm:ss")));

                if (packages != null && packages.Packages != null)
                {
                    foreach (TorladorPackage package in packages.Packages)
                    {
                        sb.AppendLine(string.Format("[{0}] {1} (exit code {2})", package.Name, package.PackageStatus, package.ExitCode));

                        if (package.InstallationMessages == null)
                            continue;

                        foreach (string sMessage in package.InstallationMessages)
                        {
                            if (!string.IsNullOrEmpty(sMessage))
                                sb.AppendLine("\t" + sMessage);
                        }
                    }
                }

                string sPath = ToLocalPath(sSummaryFile);
                string sDir = Path.GetDirectoryName(sPath);
                if (!string.IsNullOrEmpty(sDir))
                    Directory.CreateDirectory(sDir);

                File.WriteAllText(sPath, sb.ToString(), new UTF8Encoding(false));

                TheLog.WriteLine("Summary written to <{0}>", sSummaryFile);
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, "Could not write the summary file: {0}", ex.Message);
            }
        }

        #endregion

        #region Small helpers

        /// <summary>
        /// True when the array holds the value; false for a null array.
        /// </summary>
        public static bool ArrayContains(int[] array, int value)
        {
            return array != null && Array.IndexOf(array, value) >= 0;
        }

        /// <summary>
        /// The items joined with ", ", an empty string for null.
        /// </summary>
        public static string ArrayToString(IEnumerable<string> items)
        {
            return items == null ? string.Empty : string.Join(", ", items);
        }

        /// <summary>
        /// Parses a version such as "1.2" or "1.2.3.4"; fallback when the text is empty or not a
        /// version.
        /// </summary>
        public static Version TryParse(string sVersion, Version fallback)
        {
            Version version;

            if (!string.IsNullOrEmpty(sVersion) && Version.TryParse(sVersion.Trim(), out version))
                return version;

            return fallback;
        }

        /// <summary>
        /// Waits the given number of milliseconds while the message loop keeps running, so the
        /// windows keep painting.
        /// </summary>
        public static void WaitNoLock(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();

            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep((int)Math.Max(1, Math.Min(50, milliseconds - watch.ElapsedMilliseconds)));
            }
        }

        /// <summary>
        /// Decrypts a value of the manifest that was encrypted with sKey: base64 of a 16-byte IV
        /// followed by the AES-256-CBC (PKCS7) cipher text of the UTF-8 text, the AES key being the
        /// SHA-256 hash of the UTF-8 bytes of sKey. A value not in that form (not base64, wrong
        /// length, not decryptable under sKey) is returned unchanged. languageId is the caller's
        /// current language; the decryption does not depend on it.
        /// </summary>
        public static string DecryptString(string sValue, string sKey, int languageId)
        {
            if (string.IsNullOrEmpty(sValue))
                return sValue;

            string sData = sValue.Trim();
            if (sData.Any(char.IsWhiteSpace))
                return sValue;

            byte[] data;
            try
            {
                data = Convert.FromBase64String(sData);
            }
            catch (FormatException)
            {
                return sValue;
            }

            // At least the IV and one block, and whole blocks only.
            if (data.Length < 32 || data.Length % 16 != 0)
                return sValue;

            try
            {
                using (SHA256 sha = SHA256.Create())
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(sKey ?? string.Empty));

                    byte[] iv = new byte[16];
                    Array.Copy(data, iv, 16);
                    aes.IV = iv;

                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);

                        // Invalid UTF-8 means the value was not encrypted under this key.
                        return new UTF8Encoding(false, true).GetString(plain);
                    }
                }
            }
            catch (CryptographicException)
            {
                return sValue;
            }
            catch (ArgumentException)
            {
                return sValue;
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// True for "scheme://..." (also with backslashes). A scheme has at least two letters, so
        /// a drive such as "c:\\" is no URL.
        /// </summary>
        private static bool IsUrl(string sPath)
        {
            return sPath != null && Regex.IsMatch(sPath, @"^[A-Za-z][A-Za-z0-9+.\-]+:[/\\]{2}");
        }

        /// <summary>
        /// A URL with forward slashes only and no empty path segments, e.g. "http://host/dir/\a"
        /// becomes "http://host/dir/a".
        /// </summary>
        private static string ToUrl(string sUrl)
        {
            string sFixed = sUrl.Trim().Replace('\\', '/');

            int idx = sFixed.IndexOf("://", StringComparison.Ordinal);
            if (idx < 0)
                return sFixed;

            string sPath = Regex.Replace(sFixed.Substring(idx + 3), "/{2,}", "/");

            return sFixed.Substring(0, idx + 3) + sPath;
        }

        /// <summary>
        /// The path with the separators of this system, for creating folders and files (Mono on
        /// Linux takes a backslash path as a single name there). On Windows nothing changes.
        /// </summary>
        private static string ToLocalPath(string sPath)
        {
            return sPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The number of bytes in front of the zip data of a file, e.g. the program of a
        /// self-extracting exe. It follows from the end of central directory record: the central
        /// directory ends where that record starts, and its offset counts from the start of the zip.
        /// 0 for a plain zip, a zip whose offsets already count from the start of the file, or a
        /// file without that record.
        /// </summary>
        private static long ZipStubSize(string sPath)
        {
            using (var stream = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The record is 22 bytes plus a comment of at most 65535 bytes.
                int nTail = (int)Math.Min(stream.Length, 22 + 65535);
                byte[] tail = new byte[nTail];

                stream.Seek(stream.Length - nTail, SeekOrigin.Begin);
                int nRead = 0;
                while (nRead < nTail)
                {
                    int n = stream.Read(tail, nRead, nTail - nRead);
                    if (n <= 0)
                        return 0;
                    nRead += n;
                }

                for (int i = nTail - 22; i >= 0; i--)
                {
                    // Signature PK\x05\x06.
                    if (tail[i] != 0x50 || tail[i + 1] != 0x4B || tail[i + 2] != 0x05 || tail[i + 3] != 0x06)
                        continue;

                    long nDirSize = ReadUInt32(tail, i + 12);
                    long nDirOffset = ReadUInt32(tail, i + 16);
                    long nRecordPos = stream.Length - nTail + i;
                    long nStub = nRecordPos - nDirSize - nDirOffset;

                    return nStub > 0 ? nStub : 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// A little-endian unsigned 32-bit number, as zip files store them.
        /// </summary>
        private static long ReadUInt32(byte[] data, int offset)
        {
            return data[offset] | ((long)data[offset + 1] << 8) | ((long)data[offset + 2] << 16) | ((long)data[offset + 3] << 24);
        }

        /// <summary>
        /// A regular expression for a file name wildcard: * for any text, ? for one character.
        /// Empty and "*.*" match every name, as on Windows.
        /// </summary>
        private static Regex WildcardToRegex(string searchPattern)
        {
            if (string.IsNullOrEmpty(searchPattern) || searchPattern == "*.*")
                searchPattern = "*";

            string sRegex = "^" + Regex.Escape(searchPattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";

            return new Regex(sRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Unpacks every file of a zip stream under sTargetDir. Entries that would land outside
        /// sTargetDir are skipped.
        /// </summary>
        private static void UnpackZip(Stream zipStream, string sTargetDir)
        {
            string sRoot = Path.GetFullPath(sTargetDir);
            if (!sRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sRoot += Path.DirectorySeparatorChar;

            int nCount = 0;

            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Folder entries have no name; their folders are made for the files in them.
                    if (string.IsNullOrEmpty(entry.Name))
                        continue;

                    string sDestination = Path.GetFullPath(Path.Combine(sRoot, ToLocalPath(entry.FullName)));
                    if (!sDestination.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        TheLog.WriteLine(LogType.Warning, "\tSkipping zip entry <{0}> outside the target folder.", entry.FullName);
                        continue;
                    }

                    try
                    {
                        using (Stream entryStream = entry.Open())
                        {
                            WriteStreamToFile(entryStream, sDestination);
                        }

                        nCount++;
                    }
                    catch (Exception ex)
                    {
                        TheLog.WriteLine(LogType.Error, "\tFailed to unpack <{0}>: {1}", entry.FullName, ex.Message);
                    }
                }
            }

            TheLog.WriteLine("\t{0} file(s) unpacked.", nCount);
        }

        /// <summary>
        /// Copies a folder of the local file system with its subfolders to sTargetDir. Copying a
        /// folder onto itself is skipped, since it would empty its files.
        /// </summary>
        private static void CopyLocalFolder(string sSource, string sTargetDir)
        {
            string sSourceDir = Path.GetFullPath(ToLocalPath(sSource)).TrimEnd(Path.DirectorySeparatorChar);
            string sDestDir = Path.GetFullPath(sTargetDir).TrimEnd(Path.DirectorySeparatorChar);

            if (string.Equals(sSourceDir, sDestDir, StringComparison.OrdinalIgnoreCase))
            {
                TheLog.WriteLine("\tSource and target are the same folder, nothing to copy.");
                return;
            }

            Directory.CreateDirectory(sDestDir);

            string[] files = Directory.GetFiles(sSourceDir, "*", SearchOption.AllDirectories);
            foreach (string sFile in files)
            {
                string sDestination = Path.Combine(sDestDir, sFile.Substring(sSourceDir.Length + 1));

                try
                {
                    using (var source = new FileStream(sFile, FileMode.Open, FileAccess.Read))
                    {
                        WriteStreamToFile(source, sDestination);
                    }
                }
                catch (Exception ex)
                {
                    TheLog.WriteLine(LogType.Error, "\tFailed to copy <{0}>: {1}", sFile, ex.Message);
                }
            }

            TheLog.WriteLine("\t{0} file(s) copied.", files.Length);
        }

        #endregion
    }
}
