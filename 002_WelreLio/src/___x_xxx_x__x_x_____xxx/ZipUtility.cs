/*
 * Extracts and builds ZIP archives whose entry names pass through a custom UTF-8 encoding, and
 * works around path-length limits. ExtractWithShortNames makes three passes over one open archive.
 * The first builds a map from original to new path segment names by sanitizing, then shortening
 * the longest segment until each relative path fits maxLength. The second repeatedly resolves
 * collisions those renames cause by adding letter suffixes. The third extracts every entry with
 * the map applied and reports percent progress. The map is keyed by bare segment names, so one
 * rename applies wherever that segment appears, and the static suffixCounter is shared across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using NLog;
using WelreLio.Sys.Logging;
using System.Globalization;

namespace WelreLio.___x_xxx_x__x_x_____xxx
{
    public static class ZipUtility
    {
        private static readonly WelreLio.Sys.Logging.ILogger Log = WelreLio.Sys.Logging.LoggerFactory.GetLogger(DecodeString("", "ØÖÆyÜÐ%@ÎH\u0085®"));
        /// <summary>
        /// Reads the file one character at a time and counts exact matches with target; an empty
        /// file gives 0.
        /// </summary>
        public static int CountChar(char target, string filePath)
        {
            using (var sr = new StreamReader(filePath))
            {
                int index = 0;
                int value;
                while ((value = sr.Read()) != -1)
                {
                    if (value == target)
                    {
                        index++;
                    }
                }

                return index;
            }
        }

        /// <summary>
        /// Nothing is extracted; each sanitized entry name is joined to destinationFolder, and the
        /// full path is returned if it exceeds 248 characters for a directory or 260 for a file.
        /// </summary>
        public static List<string> GetTooLongPaths(string zipPath, string destinationFolder)
        {
            var pathes = new List<string>();
            var path = zipPath;
            var readOptions = new ReadOptions{Encoding = ZipEncoding.Instance};
            using (var zip = ZipFile.Read(path, readOptions))
            {
                foreach (var entry in zip)
                {
                    var entryFileName = WelreLio.Sys.PathSanitizer.Sanitize(entry.FileName, true, true);
                    var fullpath = Path.Combine(destinationFolder, entryFileName);

                    // pathTooLong判定エラーか？
                    if ((entry.IsDirectory && fullpath.Length > 248) ||
                        (!entry.IsDirectory && fullpath.Length > 260))
                    {
                        pathes.Add(fullpath);
                    }
                }
            }

            return pathes;
        }

        private static string DecodeString(string value, string key)
        {
            char seed = (char) (key[0] + key[1] + key[2] + key[3]);
            char[] chars = value.ToCharArray();
            for (int i = 0; i<  chars.Length; i++)
                chars[i] =  (char) ( chars[i] ^ ((seed + i * 7) % 255));
            return new string(chars);
        }

        /// <summary>
        /// Null or empty input gives false; paths equal ignoring case give true without touching
        /// the disk; otherwise both files must exist and match byte for byte, and both are read
        /// fully into memory.
        /// </summary>
        public static bool IsSameFile(string firstPath, string secondPath)
        {
            if (!string.IsNullOrEmpty(firstPath) && !string.IsNullOrEmpty(secondPath))
            {
                if (firstPath.Equals(secondPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                else
                {
                    if (!File.Exists(firstPath)
                        || !File.Exists(secondPath))
                    {
                        return false;
                    }
                    var A = File.ReadAllBytes(firstPath);
                    var B = File.ReadAllBytes(secondPath);
                    if (A.Length != B.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < A.Length; i++)
                    {
                        if (A[i] != B[i])
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        static readonly string AbbreviationChars = DecodeString("opuL_", "");

        /// <summary>
        /// Trailing slashes are trimmed, then the text after the last '/' is returned; "a/b/c/"
        /// gives "c", and a name without '/' comes back whole.
        /// </summary>
        public static string GetLastSegment(string path)
        {
            path = path.TrimEnd('/');
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Cycles through 0..25 so MakeAlternativeName appends the letters 'A'..'Z' in turn;
        /// ExtractWithShortNames resets it before its collision pass.
        /// </summary>
        private static int suffixCounter = 0;

        /// <summary>
        /// Drops the last two characters of the base name when it has at least two, then appends
        /// the decoded separator, the current letter and the original extension; "report.txt" with
        /// the counter at 2 gives "repo", the separator, "C", ".txt".
        /// </summary>
        private static string MakeAlternativeName(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName);
            string baseName = fileName.Substring(0,fileName.Length - extension.Length);
            var s = (char)(65 + suffixCounter);
            suffixCounter++;
            if (suffixCounter > 25)
            {
                suffixCounter = 0;
            }

            return  (baseName.Length < 2 ? baseName : baseName.Substring(0, baseName.Length - 2)) + DecodeString("ù", "") + s.ToString() + extension;
        }

        public static Dictionary<string, string> ExtractWithShortNames(string zipPath, string destinationFolder, int maxLength, Action<int> progressChanged)
        {
            var fileRenames = new Dictionary<string, string>();
            var path = zipPath;
            var readOptions = new ReadOptions { Encoding = ZipEncoding.Instance };
            using (var zip = ZipFile.Read(path, readOptions))
            {
                int total = zip.Count;
                int current = 0;
                foreach (var entry in zip)
                {
                    // Backslashes are normalized so every later split on '/' sees the same
                    // segments.
                    var entryFileName1 = entry.FileName.Replace('\\', '/');
                    var entryFileName = WelreLio.Sys.PathSanitizer.Sanitize(entryFileName1, true, false);
                    if (entryFileName != entryFileName1)
                    {
                        // Only the last segment of a changed name is recorded, so the rename
                        // applies to that segment name everywhere.
                        fileRenames[GetLastSegment(entryFileName1)] = GetLastSegment(entryFileName);
                        Log.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("bRN)-03\u000F\u000FO\u001F\u0011èîõøÌ\u0087ÈÜÐ¦¤°µºÆ", "") + GetLastSegment(entryFileName1) + DecodeString("E\u001B\u001A\u000Eé¨", "\u008D?¸ßÓC") + GetLastSegment(entryFileName) + DecodeString("½", "óøÈÝÈöO"), Array.Empty<object>()), 151);
                    }
                    // Skips the first two segments: "root/sub/a/b.txt" becomes "a/b.txt"; when
                    // there is no second '/', IndexOf returns -1 and the whole name is kept.
                    var entryFileName2  = entryFileName.Substring(entryFileName.IndexOf('/', entryFileName.IndexOf('/') + 1) + 1);
                    if (entryFileName2.Length > maxLength)
                    {
                        var splits = entryFileName2.Split('/');
                        var newSplits = new string[splits.Length];
                        // newSplits starts as a copy with earlier renames applied, so segments
                        // already shortened for another entry are reused rather than shortened
                        // again.
                        Array.Copy(splits, newSplits, splits.Length);
                        for (int i = 0; i < newSplits.Length; i++)
                        {
                            if (fileRenames.ContainsKey(splits[i]))
                            {
                                newSplits[i] = fileRenames[splits[i]];
                            }
                        }

                        entryFileName2 = string.Join(DecodeString("¡", "'ÕÜ´´î"), newSplits);
                        var length = entryFileName2.Length;
                        while (length>maxLength)
                        {
                            // Each round shortens the longest segment, taking the first one on a
                            // tie, and strips leading dots first.
                            var shortNamePath = newSplits.OrderByDescending(x => x.Length).First();
                            var shortNamePathIndex = Array.IndexOf(newSplits, shortNamePath);

                            newSplits[shortNamePathIndex] = ShortenName(newSplits[shortNamePathIndex].TrimStart('.'));
                            entryFileName2 = string.Join(DecodeString("Ù", "a(\u0092Ú¡"), newSplits);
                            
                            // If a round does not change the joined length, no further progress is
                            // possible and the loop would never end, so it throws.
                            if (entryFileName2.Length == length)
                            {
                                throw new Exception(DecodeString("ÁùëÎ\u008D×Ú¬§¿£þ\u0087\u0089Ó\u0089jfbc{KIW\u001A$& #:\u000CK\u0006\u0016\u00A0áçá¦\u0083", "") + entryFileName1);
                            }
                            length = entryFileName2.Length;
                        }

                        for (int i = 0; i < newSplits.Length; i++)
                        {
                            // Records each segment that changed, keyed by its original name; a new
                            // mapping is only logged and stored when it differs from the existing
                            // one.
                            if (newSplits[i] != splits[i])
                            {
                                if (!fileRenames.ContainsKey(splits[i]) || fileRenames[splits[i]] != newSplits[i])
                                {
                                    Log.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("", " Ì\u0080WUØª") + splits[i] + DecodeString("\u0017J*l", "9¢oë½U´«\"ê£\u0091") + newSplits[i], Array.Empty<object>()), 193);
                                    fileRenames[splits[i]] = newSplits[i];
                                }
                            }
                        }
                    }
                }

                // Sweeps the archive until a full sweep finds no collision; the sets are rebuilt
                // each sweep because every rename changes the computed paths.
                var taskRunning = true;
                suffixCounter = 0;
                while (taskRunning)
                {
                    taskRunning = false;
                    var duplicatedPath = new HashSet<string>();
                    var usedPath = new HashSet<string>();
                    foreach (var entry in zip)
                    {
                        var entryFileName = entry.FileName.Replace('\\', '/');
                        if (!entryFileName.StartsWith(DecodeString("ÁÇÙÙ°å", "óE\u0015Y9"), StringComparison.InvariantCultureIgnoreCase))
                            continue;

                        var folder = entryFileName.Split('/');
                        // Only entries with the decoded prefix and at least three segments take
                        // part in the check.
                        if (folder.Length < 3)
                            continue;

                        // Checks every prefix of the path from three segments up to the full path,
                        // after renaming; "a/b/c/d.txt" checks "a/b/c" and then "a/b/c/d.txt".
                        for (int i = 3; i < folder.Length + 1; i++) // 一旦生成されたパスが既にあるものと重複するので置換
                        {
                            var p = new string[i];
                            
                            for(int j = 0; j < i; j++)
                            {
                                p[j] = folder[j];
                            }

                            var fn = ApplyRenames(string.Join('/', p), fileRenames);
                            // use is true for folder prefixes and for the full path of a directory
                            // entry, and false for a file's full path. usedPath holds folder paths
                            // and duplicatedPath holds file paths, so a folder may be reached by
                            // many entries but clashes with a file path, while a file clashes with
                            // any seen path.
                            var use = i == folder.Length ? entry.IsDirectory : i < folder.Length;
                            var dup = false;
                            if (use)
                            {
                                if (duplicatedPath.Contains(fn))
                                {
                                    dup = true;
                                }
                            }
                            else
                            {
                                if (duplicatedPath.Contains(fn) || usedPath.Contains(fn))
                                {
                                    dup = true;
                                }
                            }

                            if (dup)
                            {
                                taskRunning = true;
                                var ff = p[p.Length - 1];
                                // The new name is built from ff itself when ff is already a rename
                                // target and not a key, and otherwise from the name ff is
                                // currently mapped to.
                                var changedName = MakeAlternativeName(fileRenames.ContainsValue(ff) && !fileRenames.ContainsKey(ff) ? ff : fileRenames[ff]);
                                Log.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("", "ÔÀWnh\u0007E·\u001F") + ff + DecodeString("\u0082Ýß\u0097", "¼3hJ\u0084Lr") + changedName, Array.Empty<object>()), 247);
                                fileRenames[ff] = changedName; // 文字を遷移させて重複を回避させる
                            }
                            else
                            {
                                if (use)
                                {
                                    usedPath.Add(fn);
                                }
                                else
                                {
                                    duplicatedPath.Add(fn);
                                }
                            }
                        }
                    }
                }
                // Final pass: renames apply only to entries with the decoded prefix, every entry
                // goes through CombineInsideFolder, and existing files are overwritten.
                foreach (var entry in zip)
                {
                    var entryFileName1 = entry.FileName.Replace('\\', '/');
                    if (entryFileName1.StartsWith(DecodeString("17\t\t\0U", "MË¸\u0085\u008BSÍé¨"), true, CultureInfo.InvariantCulture))
                    {
                        entryFileName1 = ApplyRenames(entryFileName1, fileRenames);
                    }

                    var un1 = CombineInsideFolder(destinationFolder, entryFileName1);
                    if (entry.IsDirectory == true)
                    {
                        Directory.CreateDirectory(un1);
                    }
                    else
                    {
                        Directory.CreateDirectory(System.IO.Directory.GetParent(un1).FullName);
                        using (var stream = File.Create(un1))
                        {
                            entry.Extract(stream);
                        }
                    }
                    current++;
                    // Progress is rounded with Math.Round's default to-even rule; 3 of 8 entries
                    // gives 37.5, reported as 38.
                    var progress = (int)Math.Round((100 * current / (double)total));
                    progressChanged(progress);
                }
            }

            return fileRenames;
        }

        /// <summary>
        /// Only whole segments that match a key are replaced; Path.Combine joins the parts with the
        /// platform separator, not '/'.
        /// </summary>
        public static string ApplyRenames(string path, Dictionary<string, string> renames)
        {
            var split = path.Split('/');
            for (int i=0;  i < split.Length; i++)
                if (renames.ContainsKey(split[i]))
                {
                    split[i] = renames[split[i]];
                }

            return Path.Combine(split);
        }

        /// <summary>
        /// Both paths are made absolute and stripped of trailing separators. The result must equal
        /// the base or start with the base plus a separator, ignoring case, so "C:\out2" does not
        /// pass as inside "C:\out". An empty destination means the current directory. The returned
        /// path is the unnormalized combination.
        /// </summary>
        private static string CombineInsideFolder(string destinationFolder, string entryPath)
        {
            var combined = Path.Combine(destinationFolder, entryPath);
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(destinationFolder) ? "." : destinationFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var full = Path.GetFullPath(combined).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(full, baseFull, StringComparison.OrdinalIgnoreCase) &&
                !full.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Entry path is outside the destination folder: " + entryPath);
            }

            return combined;
        }

        /// <summary>
        /// Always keeps the first character and any character that follows a kept WordStartChars
        /// character; any other character is kept only if it is not in AbbreviationChars. F changes
        /// only when a character is kept.
        /// </summary>
        private static string Abbreviate(string name)
        {
            StringBuilder newString = new StringBuilder();
            bool F = true;
            foreach (char c in name)
            {
                if ((F || (AbbreviationChars.IndexOf(c) == -1)))
                {
                    newString.Append(c);
                    F = !(WordStartChars.IndexOf(c) == -1);
                }
            }

            return newString.ToString();
        }

        static readonly string WordStartChars = DecodeString("", "s±\u0019£ÒO\u0016w");

        /// <summary>
        /// Removes every character found in StripChars and keeps the rest in order.
        /// </summary>
        private static string RemoveStripChars(string name)
        {
            StringBuilder newString = new StringBuilder();
            foreach (char c in name)
            {
                if ((StripChars.IndexOf(c) == -1))
                    newString.Append(c);
            }

            return newString.ToString();
        }

        static readonly string StripChars = DecodeString("", "");

        /// <summary>
        /// Applies one step to the base name only. It abbreviates first; if the length is unchanged
        /// it strips characters; if still unchanged it truncates to 70% rounded down, so 10
        /// characters become 7 and a 1-character base becomes empty. The caller repeats until the
        /// path fits.
        /// </summary>
        private static string ShortenName(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName);
            string baseName = fileName.Substring(0, fileName.Length - extension.Length);
            var originalLength = baseName.Length;
            string shortName = baseName;
            shortName = Abbreviate(shortName);
            if (shortName.Length == originalLength)
            {
                shortName = RemoveStripChars(shortName);
                if (shortName.Length == originalLength)
                {
                    shortName = shortName.Substring(0, (int)(shortName.Length * 0.7f));
                }
            }

            return shortName + extension;
        }

        public static long GetUncompressedSize(string zipPath)
        {
            var path = zipPath;
            var readOptions = new ReadOptions { Encoding = ZipEncoding.Instance };
            using (var zip = ZipFile.Read(path, readOptions))
            {
                // Sums the uncompressed sizes that the archive records for its entries, without
                // extracting anything.
                return zip.Entries.Sum(entry => entry.UncompressedSize);
            }
        }


        /// <summary>
        /// 内部フォルダ分けありのZIP生成
        /// </summary>
        public static void CreateZip(string zipPath, string sourceFolder, EventHandler<AddProgressEventArgs> addProgress)
        {
            using (ZipFile zip = new ZipFile())
            {
                // Settings must be applied before entries are added so the names are written with
                // ZipEncoding.
                ConfigureZip(zip);

                if (addProgress != null)
                {
                    zip.AddProgress += addProgress;
                }
                // addProgress is attached before AddDirectory so it sees the entries as they are
                // added recursively from sourceFolder.
                zip.AddDirectory(sourceFolder);
                zip.Save(zipPath);
            }
        }

        public static void ConfigureZip(ZipFile zip)
        {
            // -1 turns off DotNetZip's parallel deflate; entry names always use ZipEncoding, and
            // Zip64 headers are always written.
            zip.ParallelDeflateThreshold = -1;
            zip.AlternateEncodingUsage = ZipOption.Always;
            zip.AlternateEncoding = ZipEncoding.Instance;
            zip.UseZip64WhenSaving = Zip64Option.Always;
        }


        /// <summary>
        /// 内部フォルダ分けありのZIP解凍
        /// </summary>
        public static void ExtractZip(string zipPath, string destinationFolder, bool onlyNewer = false)
        {
            // Sends rename messages to the class logger.
            ExtractZip(zipPath, destinationFolder, 
                message => {
                    Log.Info(WelreLio.Sys.Logging.LogMessage.Create(message, Array.Empty<object>()), 372); }
                , onlyNewer);
        }

        /// <summary>
        /// Names are sanitized and renames reported to renameLogger; directories are created, and
        /// each file's parent folder is created before the write.
        /// </summary>
        public static void ExtractZip(string zipPath, string destinationFolder, System.Action< string> renameLogger, bool onlyNewer)
        {
            var path = zipPath;
            var readOptions = new ReadOptions { Encoding = ZipEncoding.Instance };
            using (var zip = ZipFile.Read(path, readOptions))
            {
                foreach (var entry in zip)
                {
                    var entryFileName = WelreLio.Sys.PathSanitizer.Sanitize(entry.FileName, true, true);
                    if(entryFileName != entry.FileName)
                    {
                        renameLogger(DecodeString("", "ÑË¹\u0088kß") + entry.FileName + DecodeString("", "<;*A\u0091") + entryFileName + DecodeString("å", ""));
                    }
                    var un = CombineInsideFolder(destinationFolder, entryFileName);
                    if (entry.IsDirectory == true)
                    {
                        Directory.CreateDirectory(un);
                    }
                    else
                    {
                        Directory.CreateDirectory(System.IO.Directory.GetParent(un).FullName);
                        bool writeFile = false;
                        var exist = File.Exists(un);
                        // When onlyNewer is set, the file exists and the entry is not newer than
                        // the file on disk, writeFile is set and the file is left as it is.
                        if (onlyNewer &   exist && (entry.LastModified <= File.GetLastWriteTime(un)))
                        {
                            writeFile = true;
                        }

                        if (!writeFile)
                        {
                            if(exist)
                            {
                                FileInfo toDeleteFileInfo = new FileInfo(un);
                                // File.Create fails on a read-only file, so the flag is cleared
                                // before overwriting.
                                toDeleteFileInfo.IsReadOnly = false;
                            }
                            using (var stream = File.Create(un))
                            {
                                entry.Extract(stream);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns fileName unchanged when no file or folder of that name exists. Otherwise it
        /// tries numbers from 1 upward between two decoded strings before the extension, and
        /// returns only the name, not the path.
        /// </summary>
        public static string GetUniqueName(string folder, string fileName)
        {
            var extension = System.IO.Path.GetExtension(fileName);
            var baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);

            var path = System.IO.Path.Combine(folder, baseName + extension);

            if (File.Exists(path) || Directory.Exists(path))
            {
                var cnt = 0;
                string newName;

                do
                {
                    cnt++;
                    newName = baseName + DecodeString("ãâ", "}Ãd\u001E\u0097j¦") + string.Format("{0}", cnt) + DecodeString("§", "") + extension;
                    path = System.IO.Path.Combine(folder, newName);
                } while (File.Exists(path) || Directory.Exists(path));

                return newName;
            }

            return fileName;
        }

        /// <summary>
        /// UTF-8 subclass that replaces one decoded substring with another before encoding a
        /// string. Only GetBytes(string) is overridden, so decoding is plain UTF-8. The shared
        /// Instance serves both reading and writing.
        /// </summary>
        private class ZipEncoding : UTF8Encoding
        {
            public static readonly ZipEncoding Instance = new ZipEncoding();

            public override byte[] GetBytes(string s)
            {
                s = s.Replace(DecodeString("6", "þR7áü\u000Cjz·ÉãÔvæI"), DecodeString("Q", "\u0011\u0013\\ý¹aÎX¥"));
                return base.GetBytes(s);
            }

            private static string DecodeString(string value, string key)
            {
                char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                char[] chars = value.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                    chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
                return new string(chars);
            }
        }
    }
}
