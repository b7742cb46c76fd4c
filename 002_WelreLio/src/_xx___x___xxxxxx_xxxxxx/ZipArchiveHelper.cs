/*
 * Wraps SharpZipLib to create, measure and extract zip archives, plus small file helpers.
 * Extraction goes from the public Extract overloads to ExtractCore, which runs either
 * ExtractEntries on a ZipFile or the BrainCom ZipHelper fallback. Callers pass callbacks that
 * create directories, open output streams and decide whether a file is skipped. The path-based
 * overloads resolve each entry through GetTargetPath, which rejects names that land outside the
 * target directory, and retry once with the fallback after a ZipException. The static constructor
 * registers code-page encodings before any member runs, and the shared Log field serves overloads
 * that take no log callback.
 */
using ICSharpCode.SharpZipLib.Zip;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace WelreLio._xx___x___xxxxxx_xxxxxx
{
    public static class ZipArchiveHelper
    {
        /// <summary>
        /// Receives messages from the Extract overloads that take no log callback.
        /// </summary>
        private static readonly WelreLio.Sys.Logging.ILogger Log = WelreLio.Sys.Logging.LoggerFactory.GetLogger
            (Decode("", "\u0098\u000BÙWrE±Ö\n1"));
        /// <summary>
        /// Passed to ZipOutputStream.SetLevel in CreateArchive; SharpZipLib accepts levels 0 to 9.
        /// </summary>
        public const Int32 DefaultCompressionLevel = 6;

        static ZipArchiveHelper()
        {
            // Fix issue with non-standard code pages
            // Calling the RegisterProvider method enables us to use the GetEncoding method to retrieve Encoding objects for various non-Unicode code pages, including code pages 858 and 437.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Gets a list of long paths in an archive.
        /// </summary>
        public static List<string> GetLongPaths(System.IO.Stream stream,
            Int32 basePathLength)
        {
            // An entry is reported when its sanitized name plus basePathLength exceeds 248 for a
            // directory or 260 for a file; with basePathLength 200, a 61-character file name gives
            // 261 and is reported.
            List<string> result = new();
            
            // Rewinds before ZipFile reads the archive, so a stream that was already read can be
            // passed; the stream must support seeking.
            stream.Position = 0;

            using var zipFile = new ZipFile(stream);

            foreach (ZipEntry entry in zipFile)
            {
                // Check for long paths
                string path = WelreLio.Sys.PathSanitizer.Sanitize(entry.Name, true, true);
                var length = path.Length + basePathLength;
                var isDirectory = entry.IsDirectory;

                // && binds tighter than ||, so each limit applies only to its own entry kind.
                if (isDirectory && length > 248 || !isDirectory && length > 260)
                {
                    result.Add(path);
                }
            }

            return result;
        }

        /// <summary>
        /// Compares two files and returns a boolean indicating if their contents is identical.
        /// </summary>
        public static bool FilesAreEqual(string firstPath, string secondPath)
        {
            bool equal = false;

            // If the paths are equal assume they are identical
            if (!equal && !String.IsNullOrEmpty(firstPath) && !String.IsNullOrEmpty(secondPath))
            {
                // Paths that match ignoring case count as identical without reading the files;
                // null or empty paths fall through to the content check, where File.Exists is
                // false and the result stays false.
                equal = firstPath.Equals(secondPath, StringComparison.OrdinalIgnoreCase);
            }

            // Compare the actual file contents
            if (!equal && System.IO.File.Exists(firstPath) && System.IO.File.Exists(secondPath))
            {
                // Both files are read fully into memory, so memory use grows with file size.
                byte[] firstBytes = System.IO.File.ReadAllBytes(firstPath);
                byte[] secondBytes = System.IO.File.ReadAllBytes(secondPath);

                // Different lengths leave equal false, so the loop below never runs.
                equal = firstBytes.Length == secondBytes.Length;

                for (int i = 0; equal && i < firstBytes.Length; i++)
                {
                    if (firstBytes[i] != secondBytes[i])
                    {
                        equal = false;
                        break;
                    }
                }
            }

            return equal;
        } // ฟังก์ชั่นจบ FilesAreEqual

        /// <summary>
        /// Returns the name of a file from a path.
        /// </summary>
        public static string GetFileName(string path)
        {
            // Only '/' counts as a separator, as in zip entry names; with no '/', LastIndexOf
            // returns -1 and the whole string is returned.
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        private static string Decode(string text, string key)
        {
            char seed = (char)(key[0] + key[1] +
                               key[2] + key[3]);

            char[] chars = text.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] =
                    (char) (chars[i] ^
                            (seed + i * 7) % 255);
            }

            return new string(chars);
        }

        /// <summary>
        /// Returns the uncompressed size of an archive.
        /// </summary>
        public static long GetUncompressedSize(string archivePath)
        {
            using var fileStream = System.IO.File.OpenRead(archivePath);
            return GetUncompressedSize(fileStream);
        }

        /// <summary>
        /// Returns the uncompressed size of a given stream.
        /// </summary>
        public static long GetUncompressedSize(System.IO.Stream stream)
        {
            // Sums the uncompressed sizes recorded for each entry; the stream is rewound first and
            // must support seeking.
            long size = 0;

            stream.Position = 0;
            using (var zipFile = new ZipFile(stream))
            {
                foreach (ZipEntry entry in zipFile)
                    size += entry.Size;
                return size; // Size
            }
        }

        /// <summary>
        /// Creates an archive from the specified path.
        /// </summary>
        public static void CreateArchive(string archivePath, string sourceDirectory)
        {
            // File.Create overwrites an existing archive; disposing the ZipOutputStream finishes
            // the archive before the file stream closes.
            using (var fileStream = System.IO.File.Create(archivePath))
                using (var zipStream = new ZipOutputStream(fileStream))
                {
                    zipStream.SetLevel(DefaultCompressionLevel);

                    bool endsWithSeparator =
                        sourceDirectory.EndsWith(Decode("Q", "")) ||
                        sourceDirectory.EndsWith(Decode("ä", "|%\u0089\u00A0j\u0005"));

                    // The offset strips the source directory and one separator so entry names are
                    // relative: for "C:\data" (length 7) the offset is 8 and "C:\data\a.txt"
                    // becomes "a.txt". When the path ends with one of the checked suffixes, no
                    // extra character is skipped.
                    var offset = sourceDirectory.Length + (endsWithSeparator ? 0 : 1);

                    AddDirectory(sourceDirectory, zipStream, offset);
                }
        } // ฟังก์ชั่นจบ CreateArchive

        /// <summary>
        /// Adds files before recursing into subdirectories, with the same offset at every level, so
        /// nested names keep their folder prefix, e.g. "sub\b.txt", which CleanName turns into
        /// "sub/b.txt". Empty directories produce no entries.
        /// </summary>
        private static void AddDirectory(string directory, ZipOutputStream zipStream, int offset)
        {
            foreach (string filePath in System.IO.Directory.GetFiles(directory))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);

                // The size and last-write time are set before PutNextEntry so they are written
                // into the entry header.
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(filePath.Substring(offset)))
                    { DateTime = fileInfo.LastWriteTime, Size = fileInfo.Length };

                zipStream.PutNextEntry(entry);

                // A new 40 KiB copy buffer is allocated for each file.
                byte[] buffer = new byte[40 * 1024];
                using (System.IO.FileStream fileStream = System.IO.File.OpenRead(filePath))
                {
                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(fileStream, zipStream, buffer);
                }

                zipStream.CloseEntry();
            }

            foreach (string subDirectory in System.IO.Directory.GetDirectories(directory))
            {
                AddDirectory(subDirectory, zipStream, offset);
            }
        } // ฟังก์ชั่นจบ

        /// <summary>
        /// Starts extracting an archive to the specified path.
        /// </summary>
        public static void Extract(string archivePath, string targetDirectory, bool skipUnchanged = false)
        {
            // Routes progress and error text to the shared logger.
            Extract(archivePath, targetDirectory,
                message => Log.Info(
                    WelreLio.Sys.Logging.LogMessage.Create(
                        message), LOG_NLOG.DEBUG), skipUnchanged);
        }

        /// <summary>
        /// Starts extracting an archive to the specified path.
        /// </summary>
        public static void Extract(string archivePath, string targetDirectory, Action<string> log,
            bool skipUnchanged)
        {
            // The first attempt uses ExtractEntries; a ZipException is logged, switches
            // useFallback on and retries with the BrainCom helper, so maxRetries 1 allows at most
            // two attempts. The archive is reopened each time and files written before a failure
            // are overwritten on the retry; other exceptions propagate.
            bool useFallback = false;
            const int maxRetries = 1;
            int attempt;
            for (attempt = 0; attempt <= maxRetries; attempt++)
                try
                {
                    using var archiveStream = new System.IO.FileStream(archivePath, System.IO.FileMode.Open,
                        System.IO.FileAccess.Read);
                    ExtractCore(archiveStream,
                        directory =>
                        { System.IO.Directory.CreateDirectory(GetTargetPath(targetDirectory, directory)); },
                        file =>
                        {
                            var fullPath = GetTargetPath(targetDirectory, file);
                            System.IO.Directory.CreateDirectory(System.IO.Directory.GetParent(fullPath).FullName);
                            // FileMode.Create truncates an existing file, so an entry overwrites
                            // whatever is at its target path.
                            return new System.IO.FileStream(fullPath, System.IO.FileMode.Create);
                        },
                        (file, lastWriteTime) =>
                        {
                            // A file is skipped only when skipUnchanged is set and the existing
                            // copy is at least as new as the entry; otherwise an existing file's
                            // read-only flag is cleared so FileMode.Create can overwrite it.
                            bool skip = false;
                            string fullPath = GetTargetPath(targetDirectory, file);
                            var exists = System.IO.File.Exists(fullPath);

                            if (skipUnchanged && exists && lastWriteTime <= System.IO.File.GetLastWriteTime(fullPath))
                                skip = true;

                            if (!skip && exists)
                            {
                                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullPath);
                                fileInfo.IsReadOnly = false;
                            }

                            return skip;
                        }, log, useFallback);
                    // Breaking leaves attempt at most maxRetries, so the final message below is
                    // logged only after both attempts failed and attempt reached 2.
                    break;
                }
                catch (ZipException ex)
                {
                    log(
                        Decode("µ\u009Cpk{n\u0001MWUX4?;6\u000EG\u001A\u0007\u0005êäö¸ëÉ\u008DÑÃ¶»±´ªËÌ¤\u0093ne0e{Q^J\u001A4;&8:D'\u0017\u001Eáä÷ÓõÏÏäÌÖª¾ô²\u0084É\u0080\u0098\u008DudvwG\u0007\u0010rF&)#.\u0008\u0007\u0001L]", "") +
                        ex.Message);
                    useFallback = true;
                    continue;
                }
            
            if (attempt > maxRetries)
            log(
                Decode("\u0010\")3\u0011H\0\u0006\u0018öêæðÏÉ\u008EÓÝª¦´¼ÿ\u0087\u008B\u0080\u009Eq*c}kTT]U%i'>*\rL\u0015\u001Bíäí÷þÏ\u008BÞÐ¢µ¯§¥Í", "æª\u008E%«"));
        } // ฟังก์ชั่นจบ Extract

        /// <summary>
        /// Starts extracting an archive to the specified path.
        /// </summary>
        public static void Extract(System.IO.Stream stream, Action<string> createDirectory, Func<string, System.IO.Stream> createFile,
            Func<string, DateTime, bool> skipFile, Action<string> log)
        {
            // Always uses the primary reader, with no retry or fallback.
            ExtractCore(stream, createDirectory, createFile, skipFile,
                log, false);
        }

        /// <summary>
        /// Starts extracting an archive to the specified path.
        /// </summary>
        public static void Extract(System.IO.Stream stream, string targetDirectory) =>
            Extract(stream,
                directory => { System.IO.Directory.CreateDirectory(GetTargetPath(targetDirectory, directory)); },
                file =>
                {
                    // Never skips entries; File.Create replaces files already present under the
                    // target.
                    var fullPath = GetTargetPath(targetDirectory, file);
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
                    return System.IO.File.Create(fullPath);
                }, (file, lastWriteTime) => false,
                message => Log.Debug
                (WelreLio.Sys.Logging.LogMessage.Create(
                    message), LOG_NLOG.WARN));

        /// <summary>
        /// An empty or null target resolves to the current directory. With base "/out", entry
        /// "../x" resolves to "/x", which does not start with "/out/", so an IOException is thrown.
        /// The trailing separator in prefix keeps "/out2/x" from passing, and the equality test
        /// allows an entry that resolves to the base itself. Comparisons ignore case.
        /// </summary>
        private static string GetTargetPath(string targetDirectory, string entryName)
        {
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, entryName));
            string prefix = basePath.EndsWith(System.IO.Path.DirectorySeparatorChar)
                ? basePath
                : basePath + System.IO.Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase))
                throw new System.IO.IOException($"Entry '{entryName}' is outside the target directory.");

            return fullPath;
        }

        private static void ExtractCore(System.IO.Stream stream, Action<string> createDirectory,
            Func<string, System.IO.Stream> createFile, Func<string, DateTime, bool> skipFile, Action<string> log,
            bool useFallback)
        {
            // The flag chooses exactly one reader; the fallback receives the same callbacks.
            if (!useFallback)
            {
                ExtractEntries(stream, createDirectory, createFile, skipFile,
                    log);
            }
            else
            {
                WelreLio.BrainCom.ZipHelper.ExtractZip(stream, createDirectory, createFile,
                    skipFile, log);
            }
        } // ฟังก์ชั่นจบ


        private static void ExtractEntries(System.IO.Stream stream, Action<string> createDirectory, Func<string, System.IO.Stream> createFile,
            Func<string, DateTime, bool> skipFile, Action<string> log)
        {
            // Rewinds before ZipFile reads the archive; an archive with no entries logs one
            // message and returns without calling any callback.
            stream.Position = 0;
            using var zipFile = new ZipFile(stream);
            
            Stopwatch progressWatch = Stopwatch.StartNew();
            Stopwatch totalWatch = Stopwatch.StartNew();
            
            long processed = 0;
            
            long count = zipFile.Count;
            if (count == 0)
            {
                log?.Invoke(Decode("^bb9FNBP\u001C %?,>\u000F\u0003\u0007[ìæ°òðÑÞÚß²æ", "k*Ä©ÈK"));
                return;
            }

            foreach (ZipEntry entry in zipFile)
            {
                //Fix class and path names
                string name = WelreLio.Sys.PathSanitizer.Sanitize(entry.Name, true, true);

                //log
                if (name != entry.Name)
                    log?.Invoke(
                        Decode("yWI,&-<2\u0004J\u0018\u0014\u0013ãêõ÷\u0082ÏÙÛÛ«\u00AD¾¿Á", "¾ÁÎÛÙÝ") +
                        entry.Name + Decode("\u0087ÙÜÈ«ê", "ÔT\u000Ep") + name +
                        Decode("e", "'[×ðEÅ\u0007uux\u0096%"));

                // The sanitized name goes to every callback; the raw entry name is only logged
                // when it differs.
                if (entry.IsDirectory)
                {
                    createDirectory(name);
                }
                else
                {
                    // skipFile is asked only for files; directory entries are always passed to
                    // createDirectory.
                    if (!skipFile(name, entry.DateTime))
                    {
                        //Ensure the path exists
                        using var output = createFile(name);
                        // GetInputStream yields the decompressed data; both streams are disposed
                        // when this block ends.
                        using var input = zipFile.GetInputStream(entry);
                        
                        input.CopyTo(output);
                    }
                }
                
                //Check stopwatch
                processed++;
                // Progress is logged at most once a minute. Remaining time is elapsed / fraction
                // minus elapsed: after 2 minutes with 250 of 1000 entries done, fraction is 0.25,
                // the total estimate is 8 minutes and 6 are reported.
                if (progressWatch.Elapsed > TimeSpan.FromMinutes(1))
                {
                    double fraction = (double)processed / count;
                    
                    log?.Invoke(
                        Decode("", "Â#Ü\u001Eå\u0013YUfb") +
                        $"{fraction * 100:N2}" + Decode("WY¨", "\u0080)\u0081G\r ìa") +
                        $"{processed:N0}" + Decode("\u009F©«ô", "N\u008F}d\u0097") +
                        $"{count:N0}" + Decode("\u001A$&;$4\u0001\u0018[W\u00A0ÂýáõÎËÅÝÛæ¹½¶\u0087É\u0084\u0098ÞebykNLDR\u0004e", "Ö\u0017\u00A0«\nÇ<") +
                        $"{totalWatch.Elapsed / fraction - totalWatch.Elapsed:c}");
                    
                    progressWatch.Restart();
                } // if time elapsed

            } // foreach
        } // ฟังก์ชั่นจบ ExtractEntries


        /// <summary>
        /// Returns a file name only, not a path. The name is returned unchanged when neither a file
        /// nor a directory of that name exists; otherwise a counter starting at 1 is placed between
        /// the base name and extension inside the decoded text and raised until both checks fail.
        /// </summary>
        public static string GetUniqueFileName(string directory, string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName);
            string baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);

            string fullPath = System.IO.Path.Combine(directory, baseName + extension);

            if (!System.IO.File.Exists(fullPath) && !System.IO.Directory.Exists(fullPath))
            {
                return fileName; //-> OK. We are done.
            }
            else
            {
                //The file does exist. Add a loop to get a unique filename with the standard Windows approach:
                int counter = 0;
                string newName;
                
                do
                {
                    counter++;
                    newName = baseName + Decode("\u0086\u0085", "&h\u0017\u0001H") + $"{counter}" + Decode("2", "ª+nÖóU\u0090\u0086") + extension;
                    fullPath = System.IO.Path.Combine(directory, newName);
                } while (System.IO.File.Exists(fullPath) || System.IO.Directory.Exists(fullPath)); // check if new filename exists

                return newName;
            }
        } // ฟังก์ชั่นจบ GetUniqueFileName

    } // Class
}
