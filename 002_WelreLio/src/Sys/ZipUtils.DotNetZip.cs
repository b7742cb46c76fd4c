/*
 * Extracts, inspects and creates zip archives with DotNetZip, reading and writing entry names
 * through a custom UTF-8 encoding. The progress-reporting ExtractZipFile makes three passes over
 * one open archive. It first sanitizes names and shortens over-long relative paths, then repeats a
 * collision pass that renames clashing segments, and finally writes the entries. Every rename goes
 * into one segment-to-segment dictionary, which TranslatePath applies and the method returns. The
 * static _replacementCounter is shared by all GetReplacementName calls and is reset before the
 * collision pass. Both extraction variants build output paths through CombineInsideFolder, which
 * throws for entries that resolve outside the output folder.
 */
namespace WelreLio.Sys
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Ionic.Zip;
    using WelreLio.Sys.Logging;

    public static partial class ZipUtils
    {
        private static readonly ILogger Log = LoggerFactory.GetLogger(SS("DxTGSZ)))u5\u000F\u0006\u0014\u001F\u001Eê\u00ADòòÎÌÞÖÓ\u00A0ì", "ÃPTqêØÙÇÞÊ³"));

        /// <summary>
        /// Index of the next letter GetReplacementName appends: 0 gives 'A' and 25 gives 'Z', after
        /// which it wraps to 0. Static, so it carries over between calls and archives, except where
        /// ExtractZipFile resets it.
        /// </summary>
        private static int _replacementCounter = 0;

        /// <summary>
        /// Encoding passed to ReadOptions and used as the archive's alternate encoding, so entry
        /// names are read and written through it.
        /// </summary>
        private class UTF8EncoderWithBOMRemoval : UTF8Encoding
        {
            /// <summary>
            /// One shared instance, reused by every read and save in this class.
            /// </summary>
            public static readonly UTF8EncoderWithBOMRemoval Instance = new UTF8EncoderWithBOMRemoval();

            /// <summary>
            /// Only the string overload is overridden, so the replacement applies only when the zip
            /// library encodes names through GetBytes(string); other encoding calls fall through to
            /// UTF8Encoding unchanged.
            /// </summary>
            public override byte[] GetBytes(string s)
            {
                s = s.Replace(SS("í", "¶\u0013[\u008Câ\u001B"), SS("\n", "PHû\u0090£wóÉ"));
                return base.GetBytes(s);
            }

            /// <summary>
            /// XORs each character with (sum of the first four key characters + 7 × position) mod
            /// 255, so the mask changes by 7 per position and stays between 0 and 254. The key
            /// needs at least four characters. Applying it twice with the same key gives back the
            /// input.
            /// </summary>
            private static string SS(string s, string k)
            {
                char x = (char)(k[0] + k[1] + k[2] + k[3]);
                char[] a = s.ToCharArray();
                for (int i = 0; i < a.Length; i++)
                {
                    a[i] = (char)(a[i] ^ ((x + i * 7) % 255));
                }
                return new string(a);
            }
        }

        /// <summary>
        /// Counts how many times the character c occurs in the file, read as text with
        /// StreamReader's default encoding detection. It returns a line count only when c is '\n'.
        /// </summary>
        public static int lineCount(char c, string file)
        {
            using (StreamReader reader = new StreamReader(file))
            {
                int lastCharCount = 0;
                int x;
                while ((x = reader.Read()) != -1)
                {
                    if (x == c)
                    {
                        lastCharCount++;
                    }
                }

                return lastCharCount;
            }
        }

        /// <summary>
        /// Lists the output paths that would exceed 248 characters for directory entries or 260 for
        /// file entries, after sanitizing names without replacing leading dots. Nothing is
        /// extracted.
        /// </summary>
        public static List<string> GetLongPaths(string zipFile, string outputFolder)
        {
            var longPaths = new List<string>();

            using (var zip = ZipFile.Read(zipFile, new ReadOptions { Encoding = UTF8EncoderWithBOMRemoval.Instance }))
            {
                foreach (var e in zip)
                {
                    var safeName = PathSanitizer.Sanitize(e.FileName, true, true); /** unpack 2byte chars */
                    var clean = Path.Combine(outputFolder, safeName);
                    // && binds tighter than ||, so each limit applies only to its own entry kind.
                    if (e.IsDirectory && clean.Length > 248 || (!e.IsDirectory && clean.Length > 260))
                    {
                        longPaths.Add(clean);
                    }
                }
            }

            return longPaths;
        }

        /// <summary>
        /// Returns true for the same path compared case-insensitively without reading either file,
        /// false when either is empty or missing, and otherwise true only if both files have
        /// identical length and bytes.
        /// </summary>
        public static bool ValidateCheckSum(string file1, string file2)
        {
            if (string.IsNullOrEmpty(file1) || string.IsNullOrEmpty(file2))
            {
                return false;
            }
            if (file1.Equals(file2, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (!File.Exists(file1) || !File.Exists(file2))
            {
                return false;
            }
            var content1 = File.ReadAllBytes(file1);
            var content2 = File.ReadAllBytes(file2);

            if (content1.Length != content2.Length)
            {
                return false;
            }

            for (var i = 0; i < content1.Length; i++)
            {
                if (content1[i] != content2[i])
                {
                    return false;
                }
            }

            return true;
        }

        private static string SS(string s, string k)
        {
            char x = (char)(k[0] + k[1] + k[2] + k[3]);
            char[] a = s.ToCharArray();
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = (char)(a[i] ^ ((x + i * 7) % 255));
            }

            return new string(a);
        }

        /// <summary>
        /// Returns the last '/'-separated segment after trailing slashes are trimmed: "a/b/c/"
        /// gives "c", and "name" gives "name" because LastIndexOf returns -1 and the substring
        /// starts at 0.
        /// </summary>
        public static string OnlyFileName(string fileWithPath)
        {
            fileWithPath = fileWithPath.TrimEnd('/');
            return fileWithPath.Substring(fileWithPath.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Checks the fully resolved target against the resolved root plus a trailing separator,
        /// case-insensitively. Example: root "C:\out" and entry "../x" resolve to "C:\x", which
        /// does not start with "C:\out\", so it throws. The returned path is the unresolved
        /// combination of the two inputs.
        /// </summary>
        private static string CombineInsideFolder(string baseFolder, string entryPath)
        {
            // An empty base folder is checked against the current directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(root, entryPath));
            if (!full.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase) && !string.Equals(full, root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Zip entry resolves outside the output folder: " + entryPath);
            }

            return Path.Combine(baseFolder, entryPath);
        }

        /// <summary>
        /// Builds a shorter unique-looking name: the stem loses its last two characters, unless it
        /// is shorter than 2, and gets a fixed fragment plus the next counter letter, with the
        /// extension kept. Example: "report.pdf" with counter 0 gives "repo", the fragment, "A" and
        /// ".pdf".
        /// </summary>
        private static string GetReplacementName(string path)
        {
            string ext = Path.GetExtension(path);
            string file = path.Substring(0, path.Length - ext.Length);
            char c = (char)(65 + _replacementCounter);
            _replacementCounter++;
            if (_replacementCounter > 25)
            {
                _replacementCounter = 0;
            }

            return (file.Length < 2 ? file : file.Substring(0, file.Length - 2)) + SS("ã", "w\t\t3iîQ") + c + ext;
        }

        /// <summary>
        /// Returns the dictionary of renamed segments so callers can map original names to the
        /// names written to disk. progressCallback receives a rounded percentage after each entry.
        /// </summary>
        public static Dictionary<string, string> ExtractZipFile(string fileZipPath, string outputFolder, int maxPathLenght, Action<int> progressCallback)
        {
            var translateNames = new Dictionary<string, string>();

            using (ZipFile zip = ZipFile.Read(fileZipPath, new ReadOptions { Encoding = UTF8EncoderWithBOMRemoval.Instance }))
            {

                var entryCount = zip.Count;
                var entryDone = 0;

                // First pass to be able to translate parent directory analog to real directory
                foreach (ZipEntry e in zip)
                {
                    // Backslashes become '/' so the Split and IndexOf calls below see one
                    // separator.
                    var sharePointName = e.FileName.Replace('\\', '/');
                    var safeName = PathSanitizer.Sanitize(sharePointName, true, false); /** unpack 2byte chars */
                    if (safeName != sharePointName)
                    {
                        // Only last segments are recorded, so the rename applies wherever that
                        // segment appears in later paths.
                        translateNames[OnlyFileName(sharePointName)] = OnlyFileName(safeName);
                        Log.Info(LogMessage.Create(SS("DxTGSZ)))u5\u000F\u0006\u0014\u001F\u001Eê\u00ADòòÎÌÞÖÓ\u00A0ì", "") + OnlyFileName(sharePointName) + SS("°à÷ÑÄ\u0093", "\u000C~\"ãö´\u0097N\u0094") + OnlyFileName(safeName) + SS("c", "")));
                    }
                    // Drops the first two segments: "a/b/c/d.txt" gives "c/d.txt". With fewer than
                    // two slashes both IndexOf results fall back so that the substring starts at 0
                    // and the name stays whole.
                    var clean = safeName.Substring(safeName.IndexOf('/', safeName.IndexOf('/') + 1) + 1);
                    if (clean.Length > maxPathLenght)
                    {
                        // The copy keeps split as the original segments, so the changes can be
                        // found by comparing result to it after shortening.
                        var split = clean.Split('/');// split path
                        var result = new string[split.Length];
                        Array.Copy(split, result, split.Length); //do a copy of existing split
                        for (int i = 0; i < result.Length; i++)
                        {
                            if (translateNames.ContainsKey(split[i]))
                            {
                                result[i] = translateNames[split[i]];
                            }
                        }

                        clean = string.Join(SS("u", "òõ\u00ADÃº\u008B"), result);
                        var lenght = clean.Length;

                        // Each round shortens the longest segment (the first one on ties) with
                        // leading dots trimmed. If a round leaves the joined length unchanged, no
                        // further progress is possible and it throws instead of looping forever.
                        while (lenght > maxPathLenght)
                        {
                            var block = result.OrderByDescending(_ => _.Length).First();
                            var i = System.Array.IndexOf(result, block);
                            result[i] = GetReplacementName72(result[i].TrimStart('.'));
                            clean = string.Join(SS("\u0015", ""), result);
                            if (clean.Length == lenght)
                            {
                                throw new Exception(SS(",âþù¸üÇÃÚÔ¶é²²þ\u0096\u0084\u009C\u0088vl~rz\u0005I]U4/'v)\u000BK\u0014\u0010ô½®", "O3Õ$ãí") + sharePointName);
                            }

                            lenght = clean.Length;
                        }

                        // Records each segment that shortening changed, unless the dictionary
                        // already maps it to that same value.
                        for (int i = 0; i < result.Length; i++)
                        {
                            if (result[i] != split[i])
                            {
                                if (!(translateNames.ContainsKey(split[i]) && translateNames[split[i]] == result[i]))
                                {
                                    Log.Info(LogMessage.Create(SS("", "\u0010\u0083xS\u000B³Nç") + split[i] + SS("Ï\u0082\u0092%", "¢}õÙ'èr") + result[i]));
                                    translateNames[split[i]] = result[i];
                                }

                            }
                        }
                    }
                }

                // Second pass to translate directories
                var isOptimized = true;
                // Restarting at 'A' makes names from this pass depend only on this archive.
                _replacementCounter = 0;

                // Repeats while any pass renamed something, because a rename can create a new
                // clash that only a fresh pass over empty sets detects.
                while (isOptimized)
                {
                    isOptimized = false;
                    var directories = new HashSet<string>();
                    var files = new HashSet<string>();
                    foreach (ZipEntry e in zip)
                    {
                        var sharePointName = e.FileName.Replace('\\', '/');
                        if (sharePointName.StartsWith(SS("·±³\u0083\u009EÛ", "\u0016õ_fØ\u000FçWX"), StringComparison.InvariantCultureIgnoreCase))
                        {
                            var split = sharePointName.Split('/');
                            if (split.Length >= 3)
                            {
                                // Builds every prefix of the entry path from three segments up to
                                // the full path and translates it with the current renames.
                                for (var i = 3; i < split.Length + 1; i++)
                                {
                                    var sub = new string[i];
                                    for (var j = 0; j < i; j++)
                                    {
                                        sub[j] = split[j];
                                    }

                                    var path = string.Join('/', sub);
                                    var subPath = TranslatePath(path, translateNames);
                                    // A prefix counts as a directory if it is shorter than the
                                    // full path, or if it is the full path of a directory entry.
                                    var isRealDirectory = (i == split.Length && e.IsDirectory) || i < split.Length;

                                    var pathAlreadyExistAsDirectory = false;

                                    // A directory-level prefix clashes only with recorded
                                    // directory paths, while a file-level path clashes with either
                                    // set.
                                    if (isRealDirectory)
                                    {
                                        if (directories.Contains(subPath))
                                        {
                                            pathAlreadyExistAsDirectory = true;
                                        }
                                    }
                                    else
                                    {
                                        if (directories.Contains(subPath) || files.Contains(subPath))
                                        {
                                            pathAlreadyExistAsDirectory = true;
                                        }
                                    }

                                    if (pathAlreadyExistAsDirectory)
                                    {
                                        isOptimized = true;
                                        var currentName = sub[sub.Length - 1];
                                        // When the clashing segment appears only as a replacement
                                        // value and not as a key, that name is itself shortened.
                                        // Otherwise the value it already maps to is shortened, and
                                        // the original segment is remapped to the new name.
                                        var replacementName = GetReplacementName(translateNames.ContainsValue(currentName) && !translateNames.ContainsKey(currentName) ? currentName : translateNames[currentName]);
                                        Log.Info(LogMessage.Create(SS("'\u001B\u001B\u0012æàþð¾ÃÅßßî®\u00A0º¹\u0081\u0099\u009C\u0098lm/urHG[J)( u>\u001AJ\u0012\u0010\u001EèêýõÅ\u0089", "") + currentName + SS("Â\u009D\u009F×", "#P5:3¬\u008AMnJÈ=;") + replacementName));
                                        translateNames[currentName] = replacementName;
                                    }
                                    else
                                    {
                                        if (isRealDirectory)
                                        {
                                            files.Add(subPath);
                                        }
                                        else
                                        {
                                            directories.Add(subPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (ZipEntry e in zip)
                {
                    var sharePointName = e.FileName.Replace('\\', '/');
                    if (sharePointName.StartsWith(SS("", ""), true, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        sharePointName = TranslatePath(sharePointName, translateNames);
                    }

                    // Paths rejected here throw and stop the extraction of the remaining entries.
                    string outputPath = CombineInsideFolder(outputFolder, sharePointName);

                    if (e.IsDirectory)
                    {
                        Directory.CreateDirectory(outputPath);
                    }
                    else
                    {
                        // Parent folders are created first because File.Create does not create
                        // directories.
                        Directory.CreateDirectory(Directory.GetParent(outputPath).FullName);
                        using (Stream fs = File.Create(outputPath))
                        {
                            e.Extract(fs);
                        }
                    }
                    entryDone++;
                    // Example: 3 of 7 entries done gives 300/7 ≈ 42.86, rounded to 43. With zero
                    // entries this loop never runs, so there is no division by zero.
                    var donePercent = (int)Math.Round((double)(100 * entryDone) / entryCount);
                    progressCallback(donePercent);
                }
            } // using (ZipFile zip ...

            return translateNames;
        }

        /// <summary>
        /// Replaces each '/'-separated segment found as a key, then joins the segments with the
        /// platform separator through Path.Combine. Example: "a/b" with b→c gives "a", the
        /// separator and "c".
        /// </summary>
        public static string TranslatePath(string path, Dictionary<string, string> translateNames)
        {
            var split = path.Split('/');
            for (int i = 0; i < split.Length; i++)
            {
                if (translateNames.ContainsKey(split[i]))
                {
                    split[i] = translateNames[split[i]];
                }
            }

            return Path.Combine(split);
        }

        private static readonly string DashChars = SS("\ná{ü\u0007Ó\u00AD\u0003Ö\u008F¬º0\rc7A\u001A~c×á&@Á\u00A0DàR\n'[k§$¾yÕüÓ;m\u008Bx\u008E¯.<v³\u0006\u00A0xá¡´JÒë+Ú\n·°?¨É", "YäÙEÒ£\u0089i9");
        private static readonly string SeparatorChars = SS("", "ßÑ&Ì\nW^\u0008Ø6ª\u0085");
        /// <summary>
        /// Removes dash characters except at the start or directly after a separator character. The
        /// start flag is updated only when a character is kept.
        /// </summary>
        private static string _ignoreDash(string s)
        {
            bool start = true;
            var result = new StringBuilder();
            foreach (var c in s)
            {
                if (start || DashChars.IndexOf(c) == -1)
                {
                    result.Append(c);
                    start = SeparatorChars.IndexOf(c) != -1;
                }
            }
            return result.ToString();
        }

        private static readonly string IgnoredChars = SS("", "\u0089lB³bÒåp?èê");
        /// <summary>
        /// Removes every character listed in IgnoredChars.
        /// </summary>
        private static string _ignoreAnyChars(string s)
        {
            var result = new StringBuilder();
            foreach (var c in s)
            {
                if (IgnoredChars.IndexOf(c) == -1)
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Tries one shortening step at a time. Dashes are removed first, then ignored characters
        /// only if no dash was removed, and finally the stem is cut to 70%, truncated toward zero,
        /// only if neither step removed anything. Example: a 10-character stem with nothing to
        /// remove keeps 7 characters. The extension is always kept.
        /// </summary>
        private static string GetReplacementName72(string path)
        {
            string ext = Path.GetExtension(path);
            string fileName = path.Substring(0, path.Length - ext.Length);

            var originalLength = fileName.Length;
            string tmpFileName = fileName;

            tmpFileName = _ignoreDash(tmpFileName);
            if (tmpFileName.Length == originalLength)
            {
                tmpFileName = _ignoreAnyChars(tmpFileName);
                if (tmpFileName.Length == originalLength)
                {
                    tmpFileName = tmpFileName.Substring(0, (int)(tmpFileName.Length * 0.7f));
                }
            }

            return tmpFileName + ext;
        }

        /// <summary>
        /// Sums the uncompressed sizes of all entries, which is the space extraction needs rather
        /// than the archive's size on disk.
        /// </summary>
        public static long GetZipContentLenght(string zipFile)
        {
            var filepath = zipFile;
            using (var zip = ZipFile.Read(filepath, new ReadOptions { Encoding = UTF8EncoderWithBOMRemoval.Instance }))
            {
                return zip.Entries.Sum(e => e.UncompressedSize);
            }
        }

        /// <summary>
        /// Applies the encoding and Zip64 settings before adding the folder. The progress handler
        /// is attached only when given, and before AddDirectory so that it sees every added entry.
        /// </summary>
        public static void CreateZipFile(string fileZipPath, string folderToZip, EventHandler<AddProgressEventArgs> progressCallback)
        {
            using (var zip = new ZipFile())
            {
                UfeZip(zip);
                if (progressCallback != null)
                {
                    zip.AddProgress += progressCallback;
                }
                zip.AddDirectory(folderToZip);
                zip.Save(fileZipPath);
            }
        }

        /// <summary>
        /// Entry names are always written through the custom encoding, and Zip64 headers are always
        /// used, whatever the archive size.
        /// </summary>
        public static void UfeZip(ZipFile zip)
        {
            zip.AlternateEncodingUsage = ZipOption.Always;
            zip.AlternateEncoding = UTF8EncoderWithBOMRemoval.Instance;
            zip.UseZip64WhenSaving = Zip64Option.Always;
        }

        /// <summary>
        /// Sends rename notices to the class logger at info level.
        /// </summary>
        public static void ExtractZipFile(string fileZipPath, string outputFolder, bool onlyIfNewOrModfied = false)
        {
            ExtractZipFile(fileZipPath, outputFolder, (whereProblem) =>
            {
                Log.Info(LogMessage.Create(whereProblem));
            }, onlyIfNewOrModfied);
        }

        /// <summary>
        /// Sanitizes names without replacing leading dots and reports each rename through
        /// problemCallback. Unlike the progress variant, it does not shorten paths or resolve
        /// collisions.
        /// </summary>
        public static void ExtractZipFile(string fileZipPath, string outputFolder, Action<string> problemCallback, bool onlyIfNewOrModfied)
        {

            var filepath = fileZipPath;
            using (var zip = ZipFile.Read(filepath, new ReadOptions { Encoding = UTF8EncoderWithBOMRemoval.Instance }))
            {
                foreach (ZipEntry e in zip)
                {
                    var safeName = PathSanitizer.Sanitize(e.FileName, true, true); /** unpack 2byte chars */
                    if (safeName != e.FileName)
                    {
                        problemCallback(SS("", "\u0086µÔç¾Õ") + e.FileName + SS("I\u0007\u001E\ní¬", "b[ÅåÒ") + safeName + SS("=", "dºÑ\"&\u009F\u008BÞû"));
                    }

                    var clean = CombineInsideFolder(outputFolder, safeName);
                    if (e.IsDirectory)
                    {
                        Directory.CreateDirectory(clean);
                    }
                    else
                    {
                        Directory.CreateDirectory(Directory.GetParent(clean).FullName);

                        var skipWriteFile = false;
                        var exists = File.Exists(clean);
                        // With onlyIfNewOrModfied, an existing file is kept when the entry's
                        // LastModified is not later than the file's last write time.
                        if (onlyIfNewOrModfied && exists && e.LastModified <= File.GetLastWriteTime(clean)) //It's an old version of a new file
                        {
                            skipWriteFile = true;
                        }

                        if (!skipWriteFile)
                        {
                            if (exists)
                            {
                                FileInfo fileInfo = new FileInfo(clean);
                                // File.Create would fail on a read-only file, so that attribute is
                                // cleared before overwriting.
                                fileInfo.IsReadOnly = false;
                            }

                            using (Stream fs = File.Create(clean))
                            {
                                e.Extract(fs);
                            }
                        }
                    }
                }
            } /** using (ZipFile zip ...**/
        } /** end of ExtractZipFile*/

        /// <summary>
        /// Returns the file name unchanged when no file or directory of that name exists. Otherwise
        /// it tries counters 1, 2, … between fixed fragments until a free name is found. Only the
        /// name is returned, not the combined path.
        /// </summary>
        public static string GetAvailableName(string dirPath, string file)
        {
            var ext = Path.GetExtension(file);
            var name = Path.GetFileNameWithoutExtension(file);

            string uniqueFilePath = Path.Combine(dirPath, name + ext);
            if (File.Exists(uniqueFilePath) || Directory.Exists(uniqueFilePath))
            {
                int counter = 0;

                string uniqueName;
                do
                {
                    counter++;
                    uniqueName = name + SS("\u0015\u0014", "") + String.Format("{0}", counter) + SS("t", "ïÛELDE\u0018úñ") + ext;
                    uniqueFilePath = Path.Combine(dirPath, uniqueName);
                } while (File.Exists(uniqueFilePath) || Directory.Exists(uniqueFilePath));
                return uniqueName;
            }
            else
            {
                return file;
            }
        }
    }
}
