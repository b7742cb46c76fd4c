/*
 * Reads zip archives through DotNetZip, with entry-name bytes going through EntryNameEncoding,
 * which rewrites one string before UTF-8 encoding. ExtractFromStream hands sanitized entry names
 * to caller-supplied callbacks. ImportBrainZip extracts to disk in three passes over the same
 * archive. The first pass builds a map from original path segment names to new names, for
 * sanitized names and for paths over a length limit. The second adds suffixed names until file and
 * directory paths no longer collide. The third extracts entries under the renamed paths and
 * reports progress. MakeUniqueName draws letters from the static _suffixIndex, which is shared by
 * all calls and reset when each collision pass begins.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys
{
    public static class LegacyZip
    {
        /// <summary>
        /// A singleton UTF-8 encoding given to DotNetZip through ReadOptions. Only GetBytes(string)
        /// is overridden, so only encoding of names changes and decoding keeps the base behaviour.
        /// </summary>
        private class EntryNameEncoding : UTF8Encoding
        {
            public static readonly EntryNameEncoding Instance = new();

            public override byte[] GetBytes(string s)
            {
                s = s.Replace(Unscramble("e", ""), Unscramble("¬", ""));
                return base.GetBytes(s);
            }

            /// <summary>
            /// Same XOR scheme as the file's other Unscramble: a seed from the first four key
            /// characters, then each character XORed with (seed + 7 * index) % 255.
            /// </summary>
            private static string Unscramble(string text, string key)
            {
                char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                char[] chars = text.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
                }
                return new string(chars);
            }
        }
        
        /// <summary>
        /// DON'T USE THIS THIS RELIES ON DODGY DOTNET ZIP THAT FAILED ALREADY ONCE
        /// KEEPED ONLY AS FALLBACK IN CASE OF ERROR
        /// </summary>
        [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. " + "Kept only for fallback in case of an error.")]
        public static void ExtractFromStream(Stream source, Action<string> createDirectory, Func<string, Stream> openFile, Func<string, DateTime, bool> isUpToDate, Action<string> log)
        {
            // Rewinds before reading, so the source stream must be seekable and may already have
            // been read.
            source.Position = 0L;
            Stream stream = source;
            ReadOptions options = new ReadOptions();
            options.Encoding = EntryNameEncoding.Instance;
            using (ZipFile zipFile = ZipFile.Read(stream, options))
            {
                foreach (ZipEntry item in zipFile)
                {
                    // A log line is written only when sanitizing changed the entry name. Callbacks
                    // always receive the sanitized name, never the raw entry name.
                    string safeName = PathSanitizer.Sanitize(item.FileName, true, true);
                    if (safeName != item.FileName)
                    {
                        log(Unscramble("àÜ°«¯¶µ\u008D\u008DÑ\u0091lkkr}O\nWQS##56\u0007I", "") + item.FileName + Unscramble("\u001C4#%0\u007F", "ã¤¥\u000Eëm-\u0085\u0013ªÎ=Âø·H>\u000B") + safeName + Unscramble("ç", ""));
                    }
                    // Directory entries only reach createDirectory. A file entry is extracted only
                    // when isUpToDate returns false for its name and last-modified time. The
                    // stream from openFile is disposed after each entry.
                    if (item.IsDirectory)
                    {
                        createDirectory(safeName);
                    }
                    else if (!isUpToDate(safeName, item.LastModified))
                    {
                        using Stream target = openFile(safeName);
                        item.Extract(target);
                    }
                }
            }
        }

        [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. " + "Kept only for BrainZip import.")]
        public static Dictionary<string, string> ImportBrainZip(string zipPath, string targetDirectory, int maxPathLength, Action<int> reportProgress)
        {
            // Maps an original segment name to its replacement, keyed by the bare segment rather
            // than the full path. ApplyRenames later swaps every segment with that name, wherever
            // it sits in a path.
            Dictionary<string, string> renames = new Dictionary<string, string>();
            string path = zipPath;
            ReadOptions options = new ReadOptions();
            options.Encoding = EntryNameEncoding.Instance;
            using (ZipFile zipFile = ZipFile.Read(path, options))
            {
                int count = zipFile.Count;
                int processedCount = 0;
                foreach (ZipEntry zipEntry in zipFile)
                {
                    // Backslashes become slashes, so the splits and prefix checks below work on
                    // '/' only.
                    string entryName = zipEntry.FileName.Replace('\\', '/');
                    string sanitizedName = PathSanitizer.Sanitize(entryName, true, false);
                    if (sanitizedName != entryName)
                    {
                        // Only the final segments are recorded, so a sanitized directory name gets
                        // an entry when the directory's own entry is processed.
                        renames[ZipRoutines.GetLastSegment(entryName)] = ZipRoutines.GetLastSegment(sanitizedName);
                        Logger.Info(LogMessage.Create(Unscramble("àÜ°«¯¶µ\u008D\u008DÑ\u0091lkkr}O\nWQS##56\u0007I", "Ä\u0099Æ\u008DÁiu\u001Cðø'\u007F¶ëî¯/") + ZipRoutines.GetLastSegment(entryName) + Unscramble("2nISF\u0015", "QW\u000E[Y3ð(") + ZipRoutines.GetLastSegment(sanitizedName) + Unscramble("ë", "\u000B\u0088\u0012 þî©Gz¡f"), Array.Empty<object>()), 84);
                    }
                    // Drops everything up to and including the second '/'. For example
                    // "a/b/c/d.txt" gives IndexOf 1, then 3, so the result is "c/d.txt". With
                    // fewer than two slashes both IndexOf calls end at -1 and the whole name is
                    // kept.
                    string relativePath = sanitizedName.Substring(sanitizedName.IndexOf('/', sanitizedName.IndexOf('/') + 1) + 1);
                    if (relativePath.Length > maxPathLength)
                    {
                        // segments keeps the original names as keys. shortenedSegments starts as a
                        // copy and first takes any replacements already recorded for those names.
                        string[] segments = relativePath.Split('/');
                        string[] shortenedSegments = new string[segments.Length];
                        Array.Copy(segments, shortenedSegments, segments.Length);
                        for (int i = 0; i < shortenedSegments.Length; i++)
                        {
                            if (renames.ContainsKey(segments[i]))
                            {
                                shortenedSegments[i] = renames[segments[i]];
                            }
                        }
                        relativePath = string.Join(Unscramble("\u0013", "\u0089÷Ok¯ò\u0013"), shortenedSegments);
                        // Each round shortens only the longest segment, the first one in the array
                        // when lengths tie, and rejoins the path. A round that leaves the length
                        // unchanged throws, so the loop cannot spin forever.
                        for (int previousLength = relativePath.Length; previousLength > maxPathLength; previousLength = relativePath.Length)
                        {
                            string longestPart = shortenedSegments.OrderByDescending((string part) => part.Length).First();
                            int longestIndex = Array.IndexOf(shortenedSegments, longestPart);
                            // Leading dots are trimmed first. Otherwise Path.GetExtension would
                            // treat a name such as ".hidden" as all extension, leaving ShortenName
                            // an empty base to work on.
                            shortenedSegments[longestIndex] = ShortenName(shortenedSegments[longestIndex].TrimStart('.'));
                            relativePath = string.Join(Unscramble(">", "(¿ÖR\u008E\u0093\u007F;'z1ØÌ"), shortenedSegments);
                            if (relativePath.Length == previousLength)
                            {
                                throw new Exception(Unscramble("tJFQ`$/;2\u000C\u001EQ\u001A\u001A¦þüôÐÝÕÙÛ¡ì¶´\u008E\u009D\u0088\u009EÝqc3|H\\\u0015\u0016", "_Ûxp¡`R\u008F+.p\u001D9") + entryName);
                            }
                        }
                        // Records each segment changed by shortening, unless the same mapping
                        // already exists, so later entries sharing that segment reuse the
                        // shortened name.
                        for (int j = 0; j < shortenedSegments.Length; j++)
                        {
                            if (shortenedSegments[j] != segments[j])
                            {
                                if (!renames.ContainsKey(segments[j]) || renames[segments[j]] != shortenedSegments[j])
                                {
                                    Logger.Info(LogMessage.Create(Unscramble("n,$ -\u0005\t\u0007\u001B\u001B£ìøôú\u0089ËÛ×¦¬¢¹¿\u0088\u0089Ó", "") + segments[j] + Unscramble("'zz<", "÷A+¢õ».") + shortenedSegments[j], Array.Empty<object>()), 126);
                                    renames[segments[j]] = shortenedSegments[j];
                                }
                            }
                        }
                    }
                }
                // Repeats full scans with fresh path sets until a whole scan finds no collision.
                // Each rename can create a new clash that only the next scan sees.
                bool p = true;
                _suffixIndex = 0;
                while (p)
                {
                    p = false;
                    bool collisionFound = false;
                    HashSet<string> filePaths = new HashSet<string>();
                    HashSet<string> directoryPaths = new HashSet<string>();
                    foreach (ZipEntry zipEntry in zipFile)
                    {
                        string entryName = zipEntry.FileName.Replace('\\', '/');
                        // Only entries whose name begins with this fixed prefix, compared ignoring
                        // case, take part in collision checks. Entries with fewer than three
                        // segments are skipped as well.
                        if (!entryName.StartsWith(Unscramble("ùÏÁÑÈí", ""), StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }
                        string[] segments = entryName.Split('/');
                        if (segments.Length < 3)
                        {
                            continue;
                        }
                        // Checks every path prefix from three segments up to the full entry path.
                        // For "x/y/z/f" that means "x/y/z" and then "x/y/z/f", each after applying
                        // the current renames.
                        for (int k = 3; k < segments.Length + 1; k++)
                        {
                            string[] prefixSegments = new string[k];
                            for (int l = 0; l < k; l++)
                            {
                                prefixSegments[l] = segments[l];
                            }
                            string prefixPath = ApplyRenames(string.Join('/', prefixSegments), renames);
                            // && binds before ||, so a prefix is a directory when it is an
                            // intermediate segment, or when it is the full path of a directory
                            // entry.
                            bool isDirectory = k == segments.Length && zipEntry.IsDirectory || k < segments.Length;
                            bool collides = false;
                            // A directory clashes only with an existing file path, so several
                            // entries may share a directory. A file clashes with any known file or
                            // directory path.
                            if (isDirectory)
                            {
                                if (filePaths.Contains(prefixPath))
                                {
                                    collides = true;
                                }
                            }
                            else if (filePaths.Contains(prefixPath) || directoryPaths.Contains(prefixPath))
                            {
                                collides = true;
                            }
                            if (collides)
                            {
                                collisionFound = true;
                                string lastSegment = prefixSegments[prefixSegments.Length - 1];
                                // The name passed on is the segment itself when it already appears
                                // as a replacement value but not as a key. Otherwise it is the
                                // segment's current replacement. The result is then stored under
                                // the original segment name.
                                string uniqueName = MakeUniqueName(renames.ContainsValue(lastSegment) && !renames.ContainsKey(lastSegment) ? lastSegment : renames[lastSegment]);
                                Logger.Info(LogMessage.Create(Unscramble("", "Ö÷Ý)ãÂË{") + lastSegment + Unscramble("\u008BÆÖà", "½¾mÁ-,\"\u009FÉW²{Ì") + uniqueName, Array.Empty<object>()), 180);
                                renames[lastSegment] = uniqueName;
                            }
                            else if (isDirectory)
                            {
                                directoryPaths.Add(prefixPath);
                            }
                            else
                            {
                                filePaths.Add(prefixPath);
                            }
                        }
                    }
                    p = collisionFound;
                }
                foreach (ZipEntry zipEntry in zipFile)
                {
                    string entryPath = zipEntry.FileName.Replace('\\', '/');
                    // Renames apply only to entries with this prefix, matched case-insensitively
                    // with invariant culture. ApplyRenames returns a path built with Path.Combine,
                    // so its separators become the platform's.
                    if (entryPath.StartsWith(Unscramble("\t\u001F\u0011áø½", ""), ignoreCase: true, CultureInfo.InvariantCulture))
                    {
                        entryPath = ApplyRenames(entryPath, renames);
                    }
                    string targetPath = ZipRoutines.CombineWithinDirectory(targetDirectory, entryPath);
                    if (zipEntry.IsDirectory)
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                    else
                    {
                        // The parent directory is created before File.Create, so file entries
                        // extract even when the archive has no entry for their folder.
                        Directory.CreateDirectory(Directory.GetParent(targetPath).FullName);
                        using FileStream target = File.Create(targetPath);
                        zipEntry.Extract(target);
                    }
                    processedCount++;
                    // Example: the third of eight entries gives 300 / 8 = 37.5, which Math.Round
                    // rounds to even, giving 38. The last entry always reports 100.
                    int percent = (int)Math.Round((double)(100 * processedCount) / count);
                    reportProgress(percent);
                }
            }
            // The returned map goes from original segment names to their final names, covering
            // sanitizing, shortening and collision suffixes.
            return renames;
        }

        /// <summary>
        /// Cuts the last two characters off the base name when it has at least two, then adds a
        /// fixed separator, a letter and the original extension. For example "report.txt" at index
        /// 0 becomes "repo", then the separator, then "A.txt". The letter runs from 'A' to 'Z' and
        /// wraps back to 'A' after 26 names.
        /// </summary>
        private static string MakeUniqueName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            string baseName = fileName.Substring(0, fileName.Length - extension.Length);
            char suffixLetter = (char)(65 + _suffixIndex);
            _suffixIndex++;
            if (_suffixIndex > 25)
            {
                _suffixIndex = 0;
            }
            return (baseName.Length < 2 ? baseName : baseName.Substring(0, baseName.Length - 2)) + Unscramble("#", "ÄJc\n1¦") + suffixLetter.ToString() + extension;
        }

        /// <summary>
        /// Kept only for BrainZip import.
        /// </summary>
        [Obsolete("Kept only for BrainZip import.")]
        public static string ApplyRenames(string path, Dictionary<string, string> renames)
        {
            // Only whole segments that exactly match a key are replaced. Parts of segments are
            // never changed.
            string[] segments = path.Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                if (renames.ContainsKey(segments[i]))
                {
                    segments[i] = renames[segments[i]];
                }
            }
            return Path.Combine(segments);
        }

        /// <summary>
        /// One logger is shared by every method in the class, used for rename and collision
        /// messages.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(Unscramble("vAUuL$%=t2\u0011\u001CX1áìóúÙáÇÙÙ\u0096¾¸´¶\u0092\u0094", ""));

        /// <summary>
        /// Advanced by MakeUniqueName and kept between calls. ImportBrainZip resets it to zero
        /// before its collision pass.
        /// </summary>
        private static int _suffixIndex = 0;

        private static readonly string RemovableChars = Unscramble("IJ_R1", "\u0087Ó¢*ìIÊ\u0080");

        private static readonly string WordSeparators = Unscramble("P\u0006\u000CvxflVPVFP¹ÐÏÅ\u009B\u0080\u0082\u009B\u0093½ë\u0091ûûÃ³ÒÑ+#N3d[Q\u000E\u0019~wow", "ìàüeJ6T¡¥");

        private static readonly string FillerChars = Unscramble("U\u000fNx\u001e=ay\u001c%hU<", "");

        /// <summary>
        /// Keeps the first character of each word and drops later characters found in
        /// RemovableChars. A word starts at the beginning of the name and after any kept character
        /// found in WordSeparators. Dropped characters never change the word-start flag.
        /// </summary>
        private static string RemoveInnerChars(string name)
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool atWordStart = true;
            string text = name;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (atWordStart || RemovableChars.IndexOf(c) == -1)
                {
                    stringBuilder.Append(c);
                    atWordStart = (WordSeparators.IndexOf(c) != -1);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Drops every character found in FillerChars, wherever it appears.
        /// </summary>
        private static string RemoveFillerChars(string name)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = name;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (FillerChars.IndexOf(c) == -1)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }

        private static string Unscramble(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }

        /// <summary>
        /// Tries one step at a time, stopping at the first that shortens the base name:
        /// inner-character removal, then filler removal, then keeping the first 70%. A 10-character
        /// base becomes 7 characters and a 1-character base becomes empty. The extension is always
        /// kept, so a name can stop shrinking, and the caller then throws.
        /// </summary>
        private static string ShortenName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            string baseName = fileName.Substring(0, fileName.Length - extension.Length);
            int length = baseName.Length;
            string shortName = baseName;
            shortName = RemoveInnerChars(shortName);
            if (shortName.Length == length)
            {
                shortName = RemoveFillerChars(shortName);
                if (shortName.Length == length)
                {
                    shortName = shortName.Substring(0, (int)((float)shortName.Length * 0.7f));
                }
            }
            return shortName + extension;
        }
    }
}
