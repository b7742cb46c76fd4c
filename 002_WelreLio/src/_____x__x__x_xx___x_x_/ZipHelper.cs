/*
 * Reads, extracts and builds zip archives through Ionic.Zip. ZipNameEncoding is used for entry
 * names when reading and saving. Extraction paths are cleaned by PathSanitizer and then resolved
 * by CombineWithinDirectory, which throws when a path would land outside the target directory.
 * ExtractWithShortenedPaths makes three passes over one open archive. The first fills a map from
 * original segment names to new ones, from sanitizing and shortening. The second adds distinct
 * names until no mapped paths collide, using a static letter counter. The third writes every entry
 * through MapPath and returns the map. Other methods report over-long paths, compare files byte by
 * byte, count characters, pick free file names and sum uncompressed sizes.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WelreLio.Sys.Logging;
using ILogger = WelreLio.Sys.Logging.ILogger;
using TbLog = WelreLio.Sys.Logging.LoggerFactory;
namespace WelreLio._____x__x__x_xx___x_x_
{
    public static class ZipHelper
    {
        /// <summary>
        /// The logger name is built at run time by Decode.
        /// </summary>
        private static readonly ILogger Logger = TbLog.GetLogger(Decode("ûÞØ\u0086¹³°\u008EÉ½\u008C\u008F*M{uErZ\\P*>(", ""));

        public static int CountCharacter(char character, string filePath)
        {
            // StreamReader detects a byte-order mark and defaults to UTF-8, so the count is over
            // decoded UTF-16 characters, not bytes; an empty file returns 0.
            using (var sr = new StreamReader(filePath))
            {
                int count = 0;
                int current;

                while ((current = sr.Read()) != -1)
                {
                    if (current == character)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Nothing is extracted; each entry is sanitized as Extract does, and the resulting full
        /// path is reported when it would exceed the length limit.
        /// </summary>
        public static List<string> GetTooLongPaths(string zipPath, string targetDirectory)
        {
            List<string> tooLongPaths = new List<string>();
            string archivePath = zipPath;

            var readOptions = new ReadOptions
            {
                Encoding = ZipNameEncoding.Instance,
            };

            using (var zip = ZipFile.Read(archivePath, readOptions))
            {
                foreach (var entry in zip)
                {
                    string cleanedName = WelreLio.Sys.PathSanitizer.Sanitize
                    (
                        entry.FileName,
                        true,
                        true
                    );

                    string fullPath = Path.Combine
                    (
                        targetDirectory,
                        cleanedName
                    );

                    bool isDirectory = entry.IsDirectory;

                    // Directory paths are allowed 248 characters and file paths 260, so a
                    // 249-character directory path or a 261-character file path is listed.
                    if
                    (
                        (
                            isDirectory
                            &&
                            fullPath.Length > 248
                        )
                        ||
                        (
                            !isDirectory
                            &&
                            fullPath.Length > 260
                        )
                    )
                    {
                        tooLongPaths.Add
                        (
                            fullPath
                        );
                    }
                }
            }

            return tooLongPaths;
        }

        /// <summary>
        /// Null or empty paths give false. The same path, ignoring case, gives true without
        /// touching the disk. A missing file gives false; otherwise both files are read fully into
        /// memory and compared.
        /// </summary>
        public static bool AreFilesEqual(string firstPath, string secondPath)
        {
            bool result = false;

            if
            (
                !string.IsNullOrEmpty(firstPath)
                &&
                !string.IsNullOrEmpty(secondPath)
            )
            {
                if (firstPath.Equals(secondPath, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
                else if (!File.Exists(firstPath) || !File.Exists(secondPath))
                {
                    result = false;
                }
                else
                {
                    byte[] firstBytes = File.ReadAllBytes(firstPath);
                    byte[] secondBytes = File.ReadAllBytes(secondPath);

                    // Comparing lengths first keeps the loop index valid for both arrays and skips
                    // the scan for files of different sizes.
                    result = firstBytes.Length == secondBytes.Length;

                    if (result)
                    {
                        for (int i = 0; i < firstBytes.Length; i++)
                        {
                            if (firstBytes[i] != secondBytes[i])
                            { result = false; break; }
                        }
                    }
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        public static string GetLastSegment(string path)
        {
            // Trailing slashes are trimmed first, so "a/b/" yields "b". With no slash, LastIndexOf
            // gives -1 and the whole string is returned.
            path = path.TrimEnd('/');
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// The last two characters of the base name are dropped, if it has two or more, and a
        /// separator plus a letter A–Z is added before the extension. With the counter at 0,
        /// "report.txt" becomes "repo", the separator, "A" and ".txt".
        /// </summary>
        private static string MakeDistinctName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            string baseName = fileName.Substring
            (
                0,
                fileName.Length - extension.Length
            );

            // 65 is 'A'; the counter runs 0–25, so the letters run A–Z and then wrap back to A.
            char suffix = ((char)(65 + distinctNameCounter));

            distinctNameCounter++;
            if (distinctNameCounter > 25)
            {
                distinctNameCounter = 0;
            }

            string distinctName = ((baseName.Length < 2 ? baseName : baseName.Substring(0, baseName.Length - 2)) +
              Decode("#", "") +
              suffix.ToString() + extension);

            return distinctName;
        }

        /// <summary>
        /// This is static state shared by every call; ExtractWithShortenedPaths resets it to 0
        /// before its collision pass.
        /// </summary>
        private static int distinctNameCounter = 0;

        /// <summary>
        /// These three sets are built by Decode and read by FilterCharacters and RemoveCharacters.
        /// </summary>
        private static readonly string RemovableCharacters = Decode("¬±²\u008D\u009C", "û;7_¶");
        private static readonly string BoundaryCharacters = Decode("", "À\u00AD)^\u009A¤µ+$¼1");
        private static readonly string DroppableCharacters = Decode("", "\u0090/lþú´³9");

        /// <summary>
        /// maxPathLength limits the path after its first two segments. The progress callback, which
        /// must not be null, receives a percentage after each written entry. The returned map is
        /// keyed by single segment names.
        /// </summary>
        public static Dictionary<string, string> ExtractWithShortenedPaths
        (
            string zipPath,
            string targetDirectory,
            int maxPathLength,
            Action<int> progress
        )
        {
            // Keys are single segment names, not full paths, so a rename applies to every place
            // that name appears in the archive.
            var renames = new Dictionary<string, string>();

            string archivePath = zipPath;
            Ionic.Zip.ReadOptions readOptions = new Ionic.Zip.ReadOptions()
            {
                Encoding = ZipNameEncoding.Instance,
            };
            using (ZipFile zip = ZipFile.Read(archivePath, readOptions))
            {
                int entryCount = zip.Count;

                System.Int32 processedCount = 0;

                foreach (ZipEntry entry in zip)
                {
                    // Backslashes become '/' so the splits and segment lookups below see one
                    // separator.
                    string entryName = entry.FileName.Replace('\\', '/');
                    string cleanedName = (WelreLio.Sys.PathSanitizer.Sanitize
                    (
                        entryName,
                        true,
                        false
                    ));

                    if (cleanedName != entryName)
                    {
                        // Only the last segments of the original and sanitized names are mapped.
                        renames[GetLastSegment(entryName)] = GetLastSegment(cleanedName);

                        Logger.Info(LogMessage.Create(Decode("ÓíÿúüÇÂÜÞà®¢¹¹\u0084\u008B\u009DØfnbprBGT\u0018", "_\u0080|%WKP") + GetLastSegment(entryName) + Decode("\u0002^YCVe", "V'bB]úq\u001D") + GetLastSegment(cleanedName) + Decode("î", "Ü,\u008A-²÷\u0086þø")));
                    }

                    // The text after the second '/' is kept: "a/b/c/d.txt" gives "c/d.txt". With
                    // fewer than two slashes the inner IndexOf returns -1, so the whole name is
                    // kept.
                    string relativePath = cleanedName.Substring(cleanedName.IndexOf('/', cleanedName.IndexOf('/') + 1) + 1);

                    if (relativePath.Length > maxPathLength)
                    {
                        string[] originalParts = relativePath.Split('/');
                        string[] parts = new string[originalParts.Length];
                        // The copy leaves originalParts untouched so changed segments can be
                        // detected afterwards.
                        Array.Copy(originalParts, parts, originalParts.Length);

                        for (int i = 0; i < parts.Length; i++)
                        {
                            // Earlier renames are applied first, so the length check counts names
                            // as they will actually be written.
                            if (renames.ContainsKey(originalParts[i]))
                            {
                                parts[i] = renames[originalParts[i]];
                            }
                        }

                        relativePath = string.Join(Decode("É", ""), parts);

                        int currentLength = relativePath.Length;

                        while (currentLength > maxPathLength)
                        {
                            // Each round shortens whichever segment is currently longest.
                            // OrderByDescending is stable, and Array.IndexOf finds the first equal
                            // string, so ties go to the earliest segment.
                            string longestPart = parts.OrderByDescending
                            (
                                part => part.Length
                            )
                            .First();

                            int longestIndex = Array.IndexOf
                            (
                                parts,
                                longestPart
                            );

                            // Leading dots are removed before shortening, so a segment like
                            // ".cache" is shortened from "cache".
                            parts[longestIndex] = ShortenName(parts[longestIndex].TrimStart(new char[] { '.' }));

                            relativePath = string.Join(Decode("\u0004", "´åÏÀC+7"), parts);

                            // If a round cannot shorten anything, the loop would never end, so it
                            // stops with an exception naming the entry.
                            if (relativePath.Length == currentLength)
                            {
                                throw new Exception(Decode("ÈþÒÅ\u0094Ø£§¾¸ªÅ\u008E\u0096Úqa\u007Fej@BV^a-!9(\u0003\u0003R\rï§èüè\u0099\u008A", "\toz¥Ñ\u008B\u008C") + entryName);
                            }

                            currentLength = relativePath.Length;
                        }

                        for (int i = 0; i < parts.Length; i++)
                        {
                            if (parts[i] != originalParts[i])
                            {
                                // A segment is logged and mapped only when the map lacks it or
                                // holds a different value, so repeated entries are not logged
                                // again.
                                if
                                (
                                    !renames.ContainsKey(originalParts[i])
                                    ||
                                    renames[originalParts[i]] != parts[i]
                                )
                                {
                                    Logger.Info(LogMessage.Create(Decode("èª¦¢£»\u008B\u0085\u009D\u009D\"oy{{\nJ\\V%-=8<\t\u000ER", "\u001Czl¸") + originalParts[i] + Decode("¥øüº", "´Sq\u000C2M<\u001B") + parts[i]));

                                    renames[originalParts[i]] = parts[i];
                                }
                            }
                        }
                    }
                }

                // The scan repeats until a whole pass finds no conflict. Each conflict renames one
                // segment, and the path sets are rebuilt on the next pass.
                bool conflictFound = true;
                distinctNameCounter = 0;

                while (conflictFound)
                {
                    conflictFound = false;

                    HashSet<string> filePaths = new HashSet<string>();
                    HashSet<string> directoryPaths = new HashSet<string>();

                    foreach (ZipEntry entry in zip)
                    {
                        string entryName = entry.FileName.Replace('\\', '/');

                        // Only entries whose name starts with this case-insensitive prefix are
                        // checked here and remapped when written; others keep their names.
                        if (entryName.StartsWith(Decode("ÈÜÐ¦¹þ", "\u0019ñ0sµÝ"), StringComparison.InvariantCultureIgnoreCase))
                        {
                            string[] segments = entryName.Split('/');

                            if (segments.Length >= 3)
                            {
                                // Leading paths from three segments up to the full name are
                                // checked, so "p/q/r/s.txt" tests "p/q/r" as a directory and then
                                // the full name as a file.
                                for (int depth = 3; depth < segments.Length + 1; depth++)
                                {
                                    string[] leadingSegments =
                                        new string[depth];

                                    for (int i = 0; i < depth; i++)
                                    {
                                        leadingSegments[i] = segments[i];
                                    }

                                    string mappedPath =
                                        MapPath(
                                            string.Join('/', leadingSegments),
                                            renames);

                                    // Every shorter prefix is a directory; the full path is a
                                    // directory only when the entry itself is one.
                                    bool isDirectory =
                                        depth == segments.Length && entry.IsDirectory ||
                                        (depth < segments.Length);

                                    // Many entries share a directory, so a directory conflicts
                                    // only with a file at the same mapped path, while a file
                                    // conflicts with any file or directory already seen there.
                                    if (
                                        (isDirectory && filePaths.Contains(mappedPath))
                                        ||
                                        (!isDirectory &&
                                        (filePaths.Contains(mappedPath) ||
                                        directoryPaths.Contains(mappedPath))))
                                    {
                                        conflictFound = true;

                                        string originalName = leadingSegments[leadingSegments.Length - 1];
                                        // If the name is already a rename result, meaning a value
                                        // but not a key, it is used as the base; otherwise its
                                        // current mapping is.
                                        string distinctName = MakeDistinctName(renames.ContainsValue(originalName) && !renames.ContainsKey(originalName) ? originalName : renames[originalName]);

                                        Logger.Info(LogMessage.Create(Decode("&\u0018\u001A\u0015çãÿÿ¿ÀÄØÞí¯¿»º\u0080\u009E\u009D\u009Bol0tqI@ZI('!v?\u001DK\u0011\u0011áééüòÄ\u008A", "?Î¿\u0099ù¿¦É>ÚË") + originalName + Decode("ó®\u008EÈ", "\u0099,°]>Ì\u008D") + distinctName));

                                        // Recording the new name under the original segment makes
                                        // every later MapPath call, in this pass and the next, use
                                        // it.
                                        renames[originalName] = distinctName;
                                    }
                                    else
                                    {
                                        if (isDirectory)
                                        {
                                            directoryPaths.Add
                                            (
                                                mappedPath
                                            );
                                        }
                                        else
                                        {
                                            filePaths.Add
                                            (
                                                mappedPath
                                            );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (var entry in zip)
                {
                    string entryName = entry.FileName.Replace('\\', '/');

                    if (entryName.StartsWith(Decode("ÁÇÙÙ°å", "X<ÉIe²\u008C"), StringComparison.InvariantCultureIgnoreCase))

                    {
                        // Mapped names come back from MapPath with the platform separator, which
                        // the following Path calls accept.
                        entryName = MapPath(entryName, renames);
                    }

                    string destinationPath = CombineWithinDirectory(targetDirectory, entryName);

                    if ((entry.IsDirectory))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }
                    else
                    {
                        // A file's parent directory is created here because its directory entry
                        // may be missing or may come later in the archive.
                        Directory.CreateDirectory(Directory.GetParent(destinationPath).FullName);

                        using (var stream = File.Create(destinationPath))
                        {
                            entry.Extract(stream);
                        }
                    }

                    processedCount++;

                    // For example, 3 of 8 entries gives 37.5, which Math.Round's default banker's
                    // rounding turns into 38.
                    int percent = (int)System.Math.Round(((double)(100 * processedCount) / (double)entryCount));

                    progress.Invoke(percent);
                }
            }

            return renames;
        }

        /// <summary>
        /// Each segment is swapped for its mapped name, if any, and Path.Combine joins the segments
        /// with the platform separator rather than '/'.
        /// </summary>
        public static string MapPath(string path, Dictionary<string, string> renames)
        {
            string[] segments = path.Split('/');
            for (int x = 0; x < segments.Length; x++)
            {
                if (renames.ContainsKey(segments[x]))
                {
                    segments[x] = renames[segments[x]];
                }
            }
            return Path.Combine(segments);
        }

        private static string CombineWithinDirectory(string directory, string entryName)
        {
            // Both the base and the combined path are made absolute. An empty directory counts as
            // the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string combined = Path.Combine(directory ?? string.Empty, entryName);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined);
            string trimmedFullPath = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // The path is accepted only if it equals the base or starts with the base plus a
            // separator. The separator keeps a sibling like "out2" from passing as inside "out".
            if (!string.Equals(trimmedFullPath, basePath, StringComparison.Ordinal)
                && !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new IOException("Entry is outside the target directory: " + entryName);
            }

            // The combined path is returned as given, not the absolute form, so it stays relative
            // when the directory was relative.
            return combined;
        }

        private static string FilterCharacters(string text)
        {
            StringBuilder builder = new StringBuilder();
            // The first character is always kept. After that, a removable character survives only
            // right after a kept boundary character; any other character is always kept and
            // decides whether the next one may be.
            bool keepNext = true;

            foreach (char character in text)
            {
                if (keepNext || RemovableCharacters.IndexOf(character) == -1)
                {
                    builder.Append(character);
                    keepNext = (BoundaryCharacters.IndexOf(character) != -1);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Every character found in DroppableCharacters is dropped, wherever it appears.
        /// </summary>
        private static string RemoveCharacters(string text)
        {
            StringBuilder builder = new StringBuilder();

            foreach (char character in text)
            {
                if (DroppableCharacters.IndexOf(character) == -1)
                {
                    builder.Append(character);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Three stages run in turn, each only when the previous one removed nothing: filtering,
        /// dropping characters, then cutting the base to 70 percent. For example, "abcdefghij.txt"
        /// left unchanged by both filters becomes "abcdefg.txt". The extension is always kept.
        /// </summary>
        private static string ShortenName(string fileName)
        {
            string extension = Path.GetExtension(fileName);

            string baseName = fileName.Substring
            (
                0,
                fileName.Length - extension.Length
            );

            int originalLength = baseName.Length;

            string shortened = baseName;
            shortened = FilterCharacters(shortened);

            if (shortened.Length == originalLength)
            {
                shortened = RemoveCharacters(shortened);

                if (shortened.Length == originalLength)
                {
                    // The cast truncates toward zero, so a one-character base becomes empty and an
                    // empty base stays empty.
                    shortened = shortened.Substring(0, (int)(shortened.Length * 0.7f));
                }
            }

            return shortened + extension;
        }

        public static long GetUncompressedSize(string zipPath)
        {
            string archivePath = zipPath;

            var readOptions = new Ionic.Zip.ReadOptions()
            {
                Encoding = ZipNameEncoding.Instance
            };

            using (var zip = ZipFile.Read(
                archivePath, readOptions))
            {
                // Sizes are summed as longs across all entries; an empty archive gives 0.
                return zip.Entries.Sum
                (
                    entry => entry.UncompressedSize
                );
            }
        }

        private static string Decode(string text, string key)
        {
            char seed = ((char)(key[0]
                + key[1]
                + key[2]
                + key[3]));

            char[] characters = text.ToCharArray();

            for (int i = 0; i < characters.Length; i++)
            {
                characters[i] =
                    (char)(characters[i] ^
                        (seed + i * 7) % 255);
            }

            return new string(characters);
        }

        /// <summary>
        /// A UTF-8 encoding whose GetBytes replaces one fixed string with another before encoding;
        /// it is used to read entry names and as the alternate encoding when saving.
        /// </summary>
        private class ZipNameEncoding : UTF8Encoding
        {
            public static readonly ZipNameEncoding
                Instance = new ZipNameEncoding();

            public override byte[] GetBytes(string text)
            {
                text =
                    text.Replace
                    (DecodeText("¼", "ñÊ¸k¸\u008A\u001B.è"), DecodeText("5", "=æ²Cö;¦\u0004äÌ\u0016õ¯"));

                return base.GetBytes(text);
            }

            /// <summary>
            /// Same XOR scheme as ZipHelper.Decode, repeated here for the nested class.
            /// </summary>
            private static string DecodeText(string text, string key)
            {
                char seed = ((char)(key[0]
                    + key[1]
                    + key[2]
                    + key[3]));

                char[] characters = text.ToCharArray();

                for (int i = 0; i < characters.Length; i++)
                {
                    characters[i] =
                        (char)(characters[i] ^
                            (seed + i * 7) % 255);
                }

                return new string(characters);
            }
        }

        public static void CreateZip(string zipPath, string sourceDirectory, System.EventHandler<AddProgressEventArgs> progressHandler)
        {
            using (var zip = new ZipFile())
            {
                // Options must be set before entries are added and saved, so they take effect on
                // Save.
                ConfigureZipFile(zip);
                if (progressHandler != null)
                {
                    // The handler is optional; AddProgress reports as the directory's files are
                    // added.
                    zip.AddProgress += progressHandler;
                }
                zip.AddDirectory(sourceDirectory);
                zip.Save(zipPath);
            }
        }

        public static void ConfigureZipFile(Ionic.Zip.ZipFile zip)
        {
            // A threshold of -1 turns off parallel deflate. Alternate name encoding and Zip64 are
            // forced for every save.
            zip.ParallelDeflateThreshold = -1L;
            zip.AlternateEncodingUsage = ZipOption.Always;
            zip.AlternateEncoding = ZipNameEncoding.Instance;
            zip.UseZip64WhenSaving = Zip64Option.Always;
        }

        public static void Extract(string zipPath, string targetDirectory, bool skipUnchanged = false)
        {
            // This overload sends extraction messages to the class logger as info entries.
            Extract(zipPath, targetDirectory, ((string message) => Logger.Info(LogMessage.Create(message))), skipUnchanged);
        }

        public static void Extract(string zipPath, string targetDirectory
            , System.Action<string> log, bool skipUnchanged)
        {
            string archivePath = zipPath;

            var readOptions = new Ionic.Zip.ReadOptions()
            {
                Encoding = ZipNameEncoding.Instance
            };

            using (var zip = ZipFile.Read
                (archivePath, readOptions))
            {
                foreach (var entry in zip)
                {
                    string cleanedName = WelreLio.Sys.PathSanitizer.Sanitize
                    (
                        entry.FileName,
                        true,
                        true
                    );

                    // A changed name is logged before extraction, and the sanitized name is the
                    // one actually written.
                    if (cleanedName != entry.FileName)
                    {
                        log.Invoke(Decode("NFZ]Y\\/#3{\u000B\u0005\u001C\u0012\u0019äà³üÈÄÊØÜ©®ò", "") + entry.FileName + Decode("\u000EBU7\"q", "ºµ \u009D") + cleanedName + Decode("\u0006", "Ù=ÁOD§õ_H"));
                    }

                    string destinationPath = CombineWithinDirectory(targetDirectory, cleanedName);

                    if ((entry.IsDirectory))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(Directory.GetParent(destinationPath).FullName);

                        bool skip = false;

                        bool exists = File.Exists(destinationPath);

                        // Both operands are plain bools, so & acts like &&. An entry dated 10:00
                        // is skipped when the file on disk was last written at 10:05.
                        if (skipUnchanged & exists)
                        {
                            if (entry.LastModified <= File.GetLastWriteTime(destinationPath))
                            {
                                skip = true;
                            }
                        }

                        if (!skip)
                        {
                            // The read-only flag is cleared first because File.Create cannot open
                            // a read-only file.
                            if ((exists))
                            {
                                FileInfo fileInfo = new FileInfo(destinationPath);
                                fileInfo.IsReadOnly = false;
                            }

                            // File.Create truncates an existing file, so the extracted entry fully
                            // replaces its contents.
                            using (var stream = File.Create(destinationPath))
                            {
                                entry.Extract(stream);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A free name is returned unchanged. Otherwise counters from 1 upward are tried between
        /// two separators until neither a file nor a directory has that name. Only the name is
        /// returned, not the full path.
        /// </summary>
        public static string GetUniqueFileName(string directory, string fileName)
        {
            string extension = Path.GetExtension(fileName);
            string baseName = Path.GetFileNameWithoutExtension(fileName);
            string candidatePath = Path.Combine(directory, baseName + extension);

            int counter = 0;

            string candidateName;

            if (File.Exists(candidatePath)
                || Directory.Exists(candidatePath))
            {
                do
                {
                    counter++;
                    candidateName = baseName
                        + Decode("}L", "") + string.Format("{0}", counter)
                        + Decode("\u0089", "") + extension;
                    candidatePath = Path.Combine(directory, candidateName);
                } while (File.Exists(candidatePath)
                    || Directory.Exists(candidatePath));


                return candidateName;
            }

            return fileName;
        }
    }
}
