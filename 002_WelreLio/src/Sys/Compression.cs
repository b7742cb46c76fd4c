/*
 * Provides zip archive helpers built on SharpZipLib: creating an archive from a directory tree,
 * extracting archives, summing entry sizes, finding entries whose paths would be too long,
 * comparing files byte by byte and picking unused file names. Every extraction overload funnels
 * into ExtractEntries. ExtractEntries hands the archive to one of two extractors, each driven by
 * three caller-supplied callbacks: one creates directories, one decides whether to skip a file,
 * and one opens the target stream. Methods that take a Stream rewind it to position 0 first, so
 * callers may pass a stream that has already been read.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys
{
    public static class Compression
    {
        #region Member Variables

        private static readonly ILogger Logger = LoggerFactory.GetLogger(Decode("", ""));

        /// <summary>
        /// Passed to ZipOutputStream.SetLevel in CreateArchive; SharpZipLib accepts levels 0 to 9.
        /// </summary>
        public const int CompressionLevel = 6;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once, before the class is first used, so every method below can rely on the
        /// registration.
        /// </summary>
        static Compression()
        {
            // Make sure the code page encodings are registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the list of entries that can cause issues with Windows
        /// where they are being deployed to a file system location.
        /// </summary>
        public static List<string> GetLongEntries(Stream stream, int directoryLength)
        {
            var fileNames = new List<string>();

            // Rewinds the stream because ZipFile reads the central directory from the stream's
            // current position.
            stream.Position = 0;

            using (var zip = new ZipFile(stream))
            {
                foreach (ZipEntry entry in zip)
                {
                    // Length is measured on the sanitized name, since that is the name extraction
                    // actually writes.
                    string name = PathSanitizer.Sanitize(entry.Name, true, true);
                    int length = name.Length + directoryLength;

                    // Directories get 12 fewer characters than files (248 versus 260). With
                    // directoryLength 200, a 55-character name gives 255: a directory entry is
                    // listed, a file entry is not.
                    if
                    (
                        (entry.IsDirectory && length > (260 - 12)) ||
                        (!entry.IsDirectory && length > 260)
                    )
                    {
                        fileNames.Add(name);
                    }
                }

                return fileNames;
            }
        }

        /// <summary>
        /// Returns true when both paths are non-empty and either match ignoring case or name two
        /// existing files with identical bytes; a missing file or an empty path gives false.
        /// </summary>
        public static bool AreSame
        (
            string firstPath,
            string secondPath
        )
        {
            bool result = false;

            if
            (
                !String.IsNullOrEmpty(firstPath) &&
                !String.IsNullOrEmpty(secondPath)
            )
            {
                if (firstPath.Equals(secondPath, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
                else if
                (
                    File.Exists(firstPath) &&
                    File.Exists(secondPath)
                )
                {
                    // Both files are read fully into memory, so memory use grows with file size.
                    byte[] archive = File.ReadAllBytes(firstPath);
                    byte[] file = File.ReadAllBytes(secondPath);

                    // Files of different lengths are rejected before any byte is compared.
                    if (archive.Length != file.Length)
                    {
                        return false;
                    }

                    for (int i = 0; i < archive.Length; i++)
                    {
                        if (archive[i] != file[i])
                        {
                            return false;
                        }
                    }

                    result = true;
                }
            }

            return result;
        }

        public static string GetEntryFileName(string entryName)
        {
            // With no '/', LastIndexOf returns -1 and the whole name is returned; "a/b/c.txt"
            // gives "c.txt" and "dir/" gives an empty string.
            return (entryName.Substring(entryName.LastIndexOf('/') + 1));
        }

        public static long GetUncompressedSize(string archivePath)
        {
            long bytes;

            using (FileStream fs = File.OpenRead(archivePath))
            {
                bytes = GetUncompressedSize(fs);
            }

            return bytes;
        }

        /// <summary>
        /// Sums each entry's declared uncompressed Size from the archive directory, including
        /// directory entries; no data is decompressed.
        /// </summary>
        public static long GetUncompressedSize(System.IO.Stream stream)
        {
            long bytes = 0;

            stream.Position = 0;

            using (ZipFile zf = new ZipFile(stream))
            {
                foreach (ZipEntry entry in zf)
                {
                    bytes += entry.Size;
                }
            }

            return bytes;
        }

        /// <summary>
        /// Creates or truncates archivePath and writes every file under directory, recursively,
        /// with names relative to directory.
        /// </summary>
        public static void CreateArchive(string archivePath, string directory)
        {
            using (var fos = File.Create(archivePath))
                using (var zos = new ZipOutputStream(fos))
                {
                    zos.SetLevel(CompressionLevel);

                    // Entry names start after the directory and its trailing separator.
                    int offset = directory.Length + (directory.EndsWith(Decode("9", ";\u000C¼a\u0098ÚVc")) || directory.EndsWith(Decode("\u0087", "")) ? 0 : 1);

                    // The same offset is passed down every recursion level, so nested files keep
                    // their path relative to the root directory.
                    AddDirectory(directory, zos, offset);
                }
        }

        /// <summary>
        /// Writes this directory's files first and then recurses depth-first into subdirectories;
        /// only files get entries, so empty directories do not appear in the archive.
        /// </summary>
        private static void AddDirectory(string directory, ZipOutputStream zos, int offset)
        {
            foreach (string file in Directory.GetFiles(directory))
            {
                FileInfo fi = new FileInfo(file);

                // Cutting the first offset characters leaves the path relative to the root;
                // CleanName then turns it into zip entry-name form.
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.Substring(offset)))
                {
                    DateTime = fi.LastWriteTime,
                    Size = fi.Length
                };

                // DateTime and Size must be set on the entry before PutNextEntry writes its
                // header.
                zos.PutNextEntry(entry);

                // A new 40 KB copy buffer is allocated for each file.
                byte[] buffer = new byte[4096 * 10];
                using (var fs = File.OpenRead(file))
                {
                    StreamUtils.Copy(fs, zos, buffer);
                }

                // The entry must be closed before the next PutNextEntry starts another one.
                zos.CloseEntry();
            }

            foreach (string subdirectory in Directory.GetDirectories(directory))
            {
                AddDirectory(subdirectory, zos, offset);
            }
        }

        /// <summary>
        /// Logs through the class logger at Info level with event id 126 and delegates to the
        /// four-argument overload.
        /// </summary>
        public static void Extract(string archiveName, string expansionPath, bool overwrite = false)
        {
            Extract
            (
                archiveName,
                expansionPath,
                message => Logger.Info(LogMessage.Create(message), 126),
                overwrite
            );
        }

        /// <summary>
        /// Each character is XORed with (seed + 7·i) mod 255, where seed is the char sum of the
        /// key's first four characters, so key needs at least four characters. Applying it again
        /// with the same key restores the input.
        /// </summary>
        private static string Decode(string value, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] original = value.ToCharArray();

            for (int i = 0; i < original.Length; i++)
            {
                original[i] = (char)((original[i] ^ ((seed + (i * 7)) % 255)));
            }

            return (new string(original));
        }

        public static void Extract
        (
            string archiveName,
            string expansionPath,
            Action<string> log,
            bool overwrite
        )
        {
            bool errorOccurred = false;
            int attempt;

            // At most two attempts. A ZipException on the first sets errorOccurred, which is
            // passed as useAlternateExtractor, so the second attempt uses the alternate extractor.
            // Other exceptions propagate without a retry.
            for (attempt = 0; attempt <= 1; attempt++)
            {
                try
                {
                    // The archive file is reopened on each attempt, so the retry reads it from a
                    // fresh stream.
                    using (Stream zipFile = new FileStream(archiveName, FileMode.Open, FileAccess.Read))
                    {
                        ExtractEntries
                        (
                            zipFile,
                            directory => Directory.CreateDirectory(Path.Combine(expansionPath, directory)),
                            (entryName) =>
                            {
                                string path = Path.Combine(expansionPath, entryName);
                                // Parent directories are created for nested entries, because a
                                // file entry may precede its directory entry or have none.
                                Directory.CreateDirectory(Directory.GetParent(path).FullName);
                                // FileMode.Create truncates an existing file.
                                return new FileStream(path, FileMode.Create);
                            },
                            (entryName, entryTime) =>
                            {
                                bool result = false;

                                string path = Path.Combine(expansionPath, entryName);
                                bool exists = File.Exists(path);

                                // A file is skipped only when overwrite is set, the file exists
                                // and the entry is not newer than it. An entry dated 10:00 against
                                // a file written at 11:00 is skipped; one dated 12:00 is
                                // rewritten. With overwrite false the callback never skips.
                                if (overwrite && exists && entryTime <= File.GetLastWriteTime(path))
                                {
                                    result = true;
                                }

                                if (!result)
                                {
                                    if (exists)
                                    {
                                        FileInfo fi = new FileInfo(path);
                                        // Clearing the read-only flag lets the FileMode.Create
                                        // open above replace the file.
                                        fi.IsReadOnly = false; // If it exists, make sure it's writeable
                                    }
                                }

                                return result;
                            },
                            log,
                            errorOccurred
                        );

                        // Leaving on success keeps attempt at 0 or 1, which the check after the
                        // loop relies on.
                        break;
                    }
                }
                catch (ZipException e)
                {
                    log(Decode("ÅìáüÊÝ\u0090ÒÆ¦©£®\u0088\u0087\u0081Ö\u0089wuztF\u0008[Y\u001D!3&+\u0001\u0004\u001A[\\Ôãýô¿ÔÈÀÉ»é¥¤·\u008B\u008BÓ¶gnqtgcE__\u0014<&:.D\u0002\u0014YðèýæõÁÆÔ\u0096\u009F\u0083µ·¾\u0092\u009D\u0099\u0098\u0090<-", "·n>\"9_Rß-") + e.Message);
                    errorOccurred = true;
                    continue;
                }
            }

            // attempt reaches 2 only when both attempts threw ZipException.
            if (attempt > 1)
            {
                log(Decode("ScnrR\t_G[7-'3\u000E\u0006O\u0010\u001Cíç÷ý\u0080ÆÈÁÙ±ê£½«\u0094\u0094\u009D\u0095d*fqkN\rRZ.%26=\u000EL\u001F\u0013ãúîää\u008A", "ïx¹ã<é"));
            }
        }

        public static void Extract
        (
            System.IO.Stream archive,
            Action<string> createDirectory,
            Func<string, Stream> createFile,
            Func<string, DateTime, bool> skipEntry,
            Action<string> log
        )
        {
            // Always uses the SharpZipLib extractor and makes no retry.
            ExtractEntries(archive, createDirectory, createFile, skipEntry, log, false);
        }

        /// <summary>
        /// Extracts every entry under expansionPath, replacing existing files, and logs at Debug
        /// level with event id 213.
        /// </summary>
        public static void Extract
        (
            Stream archive,
            string expansionPath
        )
        {
            Extract
            (
                archive,
                directory => Directory.CreateDirectory(Path.Combine(expansionPath, directory)),
                (entryName) =>
                {
                    string path = Path.Combine(expansionPath, entryName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    return File.Create(path);
                },
                (entryName, entryTime) =>
                {
                    // Always return false since we are blindly extracting and overwriting
                    return false;
                },
                message => Logger.Debug(LogMessage.Create(message), 213)
            );
        }

        private static void ExtractEntries
        (
            Stream archive,
            Action<string> createDirectory,
            Func<string, Stream> createFile,
            Func<string, DateTime, bool> skipEntry,
            Action<string> log,
            bool useAlternateExtractor
        )
        {
            // false selects the SharpZipLib path; true selects the alternate ZipHelper.ExtractZip,
            // which receives the same callbacks.
            if (!useAlternateExtractor)
            {
                ExtractWithSharpZipLib
                (
                    archive,
                    createDirectory,
                    createFile,
                    skipEntry,
                    log
                );

                return;
            }

            BrainCom.ZipHelper.ExtractZip
            (
                archive,
                createDirectory,
                createFile,
                skipEntry,
                log
            );
        }

        private static void ExtractWithSharpZipLib
        (
            Stream archive,
            Action<string> createDirectory,
            Func<string, Stream> createFile,
            Func<string, DateTime, bool> skipEntry,
            Action<string> log
        )
        {
            // Rewinds so an already-read stream is parsed from the start.
            archive.Position = 0;

            using (ZipFile zipFile = new ZipFile(archive))
            {
                var statisticsStopwatch = System.Diagnostics.Stopwatch.StartNew();
                var totalStopwatch = System.Diagnostics.Stopwatch.StartNew();

                long entriesExtracted = 0;
                long count = zipFile.Count;

                // An empty archive ends after at most one log message, and no callback is invoked.
                if (count == 0)
                {
                    if (log == null)
                    {
                        return;
                    }

                    log(Decode("\u00AD\u0097v-rrNL\u0010TQ+823\u000F\u001BO\u0018\u0012¤îüíÒÎËÆ\u0092", "Ñ¾òt{~7\u0013\rÜ0\u0012"));
                    return;
                }

                foreach (ZipEntry entry in zipFile)
                {
                    // Callbacks receive the sanitized name, not the raw entry name; a logged
                    // message records each rename.
                    string name = PathSanitizer.Sanitize(entry.Name, true, true);

                    if (name != entry.Name && log != null)
                    {
                        log(Decode("k%7\"4?\n\u0004\u0016X\u0016êáñüÃÅ\u0090Ñ×©©½»\u008C\u008DÏ", "\u008C@³¸ÛYÀÇõ") + entry.Name + Decode("Î\u0082\u0095pc2", "\u0097½ÇÑfu+]1C") + name + Decode("ä", ""));
                    }

                    if (entry.IsDirectory)
                    {
                        createDirectory(name);
                    }
                    else
                    {
                        // Only file entries consult skipEntry; directory entries are always passed
                        // to createDirectory.
                        if (!skipEntry(name, entry.DateTime))
                        {
                            // Both streams are disposed after the copy, so createFile's stream is
                            // closed before the next entry.
                            using (Stream target = createFile(name))
                                using (Stream source = zipFile.GetInputStream(entry))
                                {
                                    source.CopyTo(target);
                                }
                        }
                    }

                    // Directories and skipped files are counted too, so progress is measured
                    // against zipFile.Count.
                    ++entriesExtracted;

                    // Progress is logged at most once per minute of extraction.
                    if (statisticsStopwatch.Elapsed > TimeSpan.FromMinutes(1.0))
                    {
                        // Remaining time is estimated as elapsed / fraction − elapsed; 250 of 1000
                        // entries after 2 minutes gives 25.00% and 8 − 2 = 6 minutes left.
                        double percentage = (double)entriesExtracted / count;
                        log(Decode("ßÿâöÖÝÑßâ", "Þ+{\u0005K\u009Ct\u001BT") + (percentage * 100.0).ToString("N2") + Decode("\u0013\u001Dl", "") + entriesExtracted.ToString("N0") + Decode("ê¾¾ÿ", "\rÏ©Dm") + count.ToString("N0") + Decode ("", "") + ((totalStopwatch.Elapsed / percentage) - totalStopwatch.Elapsed).ToString("c"));
                        // Restarting only this stopwatch keeps the total elapsed time used by the
                        // estimate.
                        statisticsStopwatch.Restart();
                    }
                }
            }
        }

        /// <summary>
        /// Given a file name suggestion, returns another file name that is unique.
        /// </summary>
        public static string GetUniqueFileName(string directory, string fileName)
        {
            var extension = Path.GetExtension(fileName);
            var withoutExtension = Path.GetFileNameWithoutExtension(fileName);

            var path = Path.Combine(directory, withoutExtension + extension);
            
            // An existing directory with the same name also counts as taken.
            if (File.Exists(path) || Directory.Exists(path))
            {
                int counter = 0;
                string result;

                // The counter starts at 1 and grows until neither a file nor a directory has the
                // candidate name. The return value is a name only, not a full path.
                do
                {
                    ++counter;
                    result = withoutExtension + Decode("hg", "ÊÁ\u0001ºAQJ") + counter + Decode("Ì", "r¬\u0083C¦#¨xÀÁ¬\u009F") + extension;
                    path = Path.Combine(directory, result);
                } while (File.Exists(path) || Directory.Exists(path));

                return (result);
            }

            // When the suggested name is free it is returned unchanged.
            return (fileName);
        }

        #endregion
    }
}
