/*
 * Zip helpers built on SharpZipLib: they measure archives, list entries whose sanitized names
 * exceed path length limits, zip a directory tree and extract archives through callbacks. Every
 * extraction ends in ExtractCore, which uses SharpZipLib, or BrainCom.ZipHelper when useFallback
 * is set. The path-based ExtractToDirectory catches one ZipException and retries from the file
 * with the fallback, while the stream-based overloads run once. The static constructor assigns the
 * shared Logger and registers code-page encodings before any member runs. The private DecodeString
 * XORs each char with (seed + 7i) % 255, where seed is the sum of the key's first four chars.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys
{
    public static class ZipUtility
    {
        private static readonly ILogger Logger;
        /// <summary>
        /// Deflate level that CreateFromDirectory passes to SetLevel.
        /// </summary>
        public const int Compression = 6;

        static ZipUtility()
        {
            Logger = LoggerFactory.GetLogger(DecodeString("", "]ìÊµ\u0090\u008C"));
            // Makes code-page encodings available through Encoding for the rest of the process.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Returns the sanitized names whose length plus nameOffest exceeds 248 for directories or
        /// 260 for files. For example, a 250-char file name with offset 20 gives 270 and is listed,
        /// while a 240-char directory with offset 5 gives 245 and is not. The stream is rewound
        /// first, so it must be seekable.
        /// </summary>
        public static List<string> GetTooLongEntries(Stream stream, int nameOffest)
        {
            var badFiles = new List<string>();

            stream.Position = 0;
            using (var zipFile = new ZipFile(stream))
                foreach (ZipEntry entry in zipFile)
                {
                    var entryName = PathSanitizer.Sanitize(entry.Name, true, true);
                    var lengthWithOffset = entryName.Length + nameOffest;
                    var isPath = entry.IsDirectory;
                    if ((isPath && lengthWithOffset > 248) || (!isPath && lengthWithOffset > 260))
                    {
                        badFiles.Add(entryName);
                    }
                }

            return badFiles;
        }

        public static bool AreFilesEqual(string fileA, string fileB)
        {
            // Null or empty paths give false. Paths that are equal ignoring case count as equal
            // without touching the disk. Otherwise both files must exist and match byte for byte,
            // and each is read fully into memory.
            if (!string.IsNullOrEmpty(fileA) && !string.IsNullOrEmpty(fileB))
            {
                if (fileA.Equals(fileB, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (File.Exists(fileA) && File.Exists(fileB))
                {
                    var a = File.ReadAllBytes(fileA);
                    var b = File.ReadAllBytes(fileB);

                    if (a.Length != b.Length)
                        return false;

                    for (var i = 0; i < a.Length; i++)
                        if (a[i] != b[i])
                            return false;
                    return true;
                }
            }

            return false;
        }

        public static string GetEntryFileName(string fullName)
        {
            // When there is no '/', LastIndexOf returns -1 and the whole name comes back, while a
            // trailing '/' yields an empty string.
            return fullName.Substring(fullName.LastIndexOf('/') + 1);
        }

        public static long GetUncompressedSize(string zipPath)
        {
            using (var fs = File.OpenRead(zipPath))
                return GetUncompressedSize(fs);
        }

        private static string DecodeString(string value, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = value.ToCharArray();
            for (int i = 0, length = chars.Length; i < length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
            }
            return new string(chars);
        }

        /// <summary>
        /// Adds ZipEntry.Size for every entry, directories included, after rewinding the stream.
        /// </summary>
        public static long GetUncompressedSize(Stream stream)
        {
            long totalSize = 0;

            stream.Position = 0;
            using (var zipFile = new ZipFile(stream))
                foreach (ZipEntry entry in zipFile)
                    totalSize += entry.Size;

            return totalSize;
        }

        public static void CreateFromDirectory(string targetZipPath, string sourceDirectory)
        {
            using (var outChan = File.Create(targetZipPath))
            using (var outChan2 = new ZipOutputStream(outChan))
            {
                outChan2.SetLevel(Compression);
                // Gives the count of leading chars to cut from each file path: the directory
                // length, plus one unless sourceDirectory ends with one of two decoded suffixes.
                // For example, a 10-char directory without either suffix gives 11.
                var nameOffset = sourceDirectory.Length + (sourceDirectory.EndsWith(DecodeString("·", "¶:*ÐmfU}")) || sourceDirectory.EndsWith(DecodeString("\u0083", "uEÏ\"°íÙf\u0087{q\u001E")) ? 0 : 1);
                AddFolder(sourceDirectory, outChan2, nameOffset);
            }
        }

        /// <summary>
        /// Writes this folder's files before recursing into its subfolders. Every file uses the
        /// same nameOffset into its full path, which keeps entry names relative to the root given
        /// to CreateFromDirectory. Folders without files get no entry of their own.
        /// </summary>
        private static void AddFolder(string folder, ZipOutputStream zipStream, int nameOffset)
        {
            foreach (var file1 in Directory.GetFiles(folder))
            {
                var fileInfo = new FileInfo(file1);
                var entry = new ZipEntry(ZipEntry.CleanName(file1.Substring(nameOffset)))
                {
                    DateTime = fileInfo.LastWriteTime,
                    Size = fileInfo.Length
                };
                zipStream.PutNextEntry(entry);
                // Allocates a 40 KB copy buffer for each file.
                var buffer = new byte[4096 * 10];
                using (var fileStream = File.OpenRead(file1))
                {
                    StreamUtils.Copy(fileStream, zipStream, buffer);
                }

                zipStream.CloseEntry();
            }

            foreach (var folder1 in Directory.GetDirectories(folder))
                AddFolder(folder1, zipStream, nameOffset);
        }

        public static void ExtractToDirectory(string sourceZipPath, string targetDirectory, bool overwriteExisting = false)
        {
            // Sends extraction messages to Logger.Info.
            ExtractToDirectory(sourceZipPath, targetDirectory, msg => Logger.Info(LogMessage.Create(msg), 0x88), overwriteExisting);
        }

        public static void ExtractToDirectory(string sourceZipPath, string targetDirectory, Action<string> log, bool overwriteExisting)
        {
            var useFallback = false;
            var retryCount = 0;
            // Makes at most two passes: SharpZipLib first, then the fallback extractor after a
            // ZipException. A successful pass breaks out, so retryCount > 1 afterwards means both
            // passes failed. Exceptions other than ZipException propagate.
            while (retryCount <= 1)
            {
                try
                {
                    using (var fileStream = new FileStream(sourceZipPath, FileMode.Open, FileAccess.Read))
                    {
                        ExtractCore(fileStream, dir => Directory.CreateDirectory(Path.Combine(targetDirectory, dir)),
                            filePath =>
                            {
                                var path = Path.Combine(targetDirectory, filePath);
                                // Creates the parent folder because a file entry can come before
                                // its directory entry, or without one.
                                Directory.CreateDirectory(Directory.GetParent(path).FullName);
                                return new FileStream(path, FileMode.Create);
                            },
                            (filePath, entryDate) =>
                            {
                                // With overwriteExisting set, an existing file is kept when the
                                // entry date is not later than the file's last write time. Without
                                // the flag, every file is written again. A file that will be
                                // written has its read-only flag cleared so FileMode.Create can
                                // replace it.
                                var skip = false;
                                var path = Path.Combine(targetDirectory, filePath);
                                var exists = File.Exists(path);
                                if (overwriteExisting && exists && entryDate <= File.GetLastWriteTime(path))
                                    skip = true;
                                if (!skip && exists)
                                    new FileInfo(path).IsReadOnly = false;
                                return skip;
                            },
                            log,
                            useFallback);
                        break;
                    }
                }
                catch (ZipException ex)
                {
                    // Logs the failure message and switches the next pass to the fallback
                    // extractor.
                    log(DecodeString("nUN%!$w;\u001D\u000F\u0016\nõáàø½ÐÙËÐ®\u00A0î¡³Ã\u008F\u0089\u008Crfma2\u0003}XTSf?1/\u0010\u0010P\u0002\rìâôºíÍÈ×Þ½\u008D»µ\u0085²\u009A\u009C\u0090w+{\u007F\0WAFO*(==qF(\u000C\u0018çùäþñË\u0096\u0093", "LÐÖ9à") + ex.Message);
                    useFallback = true;
                    retryCount++;
                }
            }

            if (retryCount > 1)
                log(DecodeString("\u0013#.2\u0012I\u001F\u0007\u001B÷íçóÎÆ\u008FÐÜ\u00AD§·½À\u0086\u0088\u0081\u0099v+`|TUW\\R$j&1+\u000EM\u0012\u001AîåòöýÎ\u008CßÓ£º®¤¤Ê", "&)üùÇ¼(¿½"));
        }

        /// <summary>
        /// Extracts through the caller's callbacks with SharpZipLib only, with no fallback and no
        /// retry.
        /// </summary>
        public static void ExtractToDirectory(Stream stream, Action<string> createDirectory, Func<string, Stream> createFile, Func<string, DateTime, bool> shouldSkip, Action<string>? log)
        {
            ExtractCore(stream, createDirectory, createFile, shouldSkip, log, false);
        }

        public static void ExtractToDirectory(Stream stream, string targetDirectory)
        {
            // Writes every entry under targetDirectory and never skips one, so File.Create
            // overwrites existing files. Messages go to Logger.Debug.
            ExtractToDirectory(stream,
                dir => Directory.CreateDirectory(Path.Combine(targetDirectory, dir)),
                filePath =>
                {
                    var path = Path.Combine(targetDirectory, filePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    return File.Create(path);
                },
                (s, s1) => false,
                m => Logger.Debug(LogMessage.Create(m), 0xd5));
        }

        private static void ExtractCore(Stream stream, Action<string> createDirectory, Func<string, Stream> createFile, Func<string, DateTime, bool> shouldSkip, Action<string>? log, bool useFallback)
        {
            // useFallback is true only on the retry pass of the path-based ExtractToDirectory.
            if (!useFallback)
                ExtractWithSharpZipLib(stream, createDirectory, createFile, shouldSkip, log);
            else
                BrainCom.ZipHelper.ExtractZip(stream, createDirectory, createFile, shouldSkip, log);
        }

        private static void ExtractWithSharpZipLib(Stream stream, Action<string> createDirectory, Func<string, Stream> createFile, Func<string, DateTime, bool> shouldSkip, Action<string>? log)
        {
            // Rewinds to the start, so the stream must be seekable, and any earlier reads do not
            // matter.
            stream.Position = 0;
            using (var zipFile = new ZipFile(stream))
            {
                var reportTimer = Stopwatch.StartNew();
                var totalTimer = Stopwatch.StartNew();
                long processed = 0;
                var count = zipFile.Count;
                // An archive without entries logs one message and returns.
                if (count == 0)
                {
                    log?.Invoke(DecodeString("", "©RóH\"ß\ra"));
                    return;
                }

                foreach (ZipEntry zipEntry in zipFile)
                {
                    // Callbacks only ever receive sanitized names, and any change made by
                    // sanitizing is logged together with both names.
                    var entryName = PathSanitizer.Sanitize(zipEntry.Name, true, true);
                    if (entryName != zipEntry.Name && log != null)
                        log(DecodeString("ôÈÄ×£ª¹¹¹Å\u0085\u009F\u0096gnq{>CE__/)\"3}", "\u001EÉòËÒr") + zipEntry.Name + DecodeString("\u0091ÏÖ²¥ô", "") + entryName + DecodeString("1", "Þ¥MM§Ôâþà°«^g\u007F\u0017"));

                    // Directory entries go to createDirectory. File entries pass through
                    // shouldSkip, and only files that are not skipped are opened and copied.
                    // processed still counts skipped entries.
                    if (zipEntry.IsDirectory)
                        createDirectory(entryName);
                    else if (!shouldSkip(entryName, zipEntry.DateTime))
                        using (var output = createFile(entryName))
                        using (var input = zipFile.GetInputStream(zipEntry))
                        {
                            input.CopyTo(output);
                        }

                    processed++;

                    // Checks after each entry and writes at most one progress line per minute.
                    if (reportTimer.Elapsed > TimeSpan.FromMinutes(1))
                    {
                        // Remaining time is elapsed / ratio - elapsed. For example, 250 of 1000
                        // entries after 2 minutes gives ratio 0.25, an estimated total of 8
                        // minutes and 6 minutes left.
                        var ratio = (double)processed / count;

                        log?.Invoke(DecodeString("wGJ^N5)7z", "") + $"{ratio * 100:N2}" + DecodeString("ÍÏÞ", "Ã\u0084A_oN\u00AD`") + $"{processed:N0}" + DecodeString("}\u000B\rR", "") + $"{count:N0}" + DecodeString("", "ó\u0095\u00A0Í«Ü\u0083SB=cû") + $"{totalTimer.Elapsed / ratio - totalTimer.Elapsed:c}");

                        reportTimer.Restart();
                    }
                }
            }
        }

        /// <summary>
        /// Returns name unchanged when no file or folder of that name exists in directory.
        /// Otherwise it counts from 1 and puts the counter between two decoded pieces ahead of the
        /// extension, until the combined path names no file or folder.
        /// </summary>
        public static string GetUniqueName(string directory, string name)
        {
            var extension = Path.GetExtension(name);
            var baseName = Path.GetFileNameWithoutExtension(name);
            var path = Path.Combine(directory, baseName + extension);

            if (File.Exists(path) || Directory.Exists(path))
            {
                var counter = 0;
                string uniqueName;
                do
                {
                    counter++;
                    uniqueName = baseName + DecodeString(";\n", "\u0091\u009Dry]¯e") + $"{counter}" + DecodeString("°", ">S6Ñ~,Î©\u009ARGpÈb") + extension;
                    path = Path.Combine(directory, uniqueName);
                } while (File.Exists(path) || Directory.Exists(path));

                return uniqueName;
            }

            return name;
        }
    }
}
