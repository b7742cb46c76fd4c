/*
 * Reads and writes zip archives with Ionic.Zip, encoding entry names through a UTF-8 subclass that
 * replaces one character before encoding. Extract sanitizes each entry name and writes it under
 * the target directory, optionally leaving existing files that are not older than the entry.
 * ExtractWithShortPaths makes three passes over one archive: it records renames for sanitized
 * segments and for segments shortened to keep a relative path within a length limit, then sweeps
 * repeatedly to rename colliding files and directories with MakeUnique, and finally extracts with
 * the renames applied while reporting percent progress. CombineWithinDirectory checks every
 * extraction path against the target directory. The static uniqueCounter is shared by all calls
 * and reset at the start of each collision pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys {
    public static class ZipRoutines {
        /// <summary>
        /// Reads the file one character at a time with StreamReader's default encoding and returns
        /// how often the character occurs; an empty file gives 0.
        /// </summary>
        public static int CountCharacter(
            char character,
            string filePath)
        {
            using (StreamReader reader =
                    new StreamReader(filePath))
            {
                int count = 0;
                while (true) {
                    var value = reader.Read();
                    // The cast runs before the end-of-stream check, but the loop breaks before the
                    // cast value is used when Read returns -1.
                    char current = (char)value;
                    if (value == -1) {
                        break;
                    }
                    if (current == character) {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Returns the combined, unresolved target paths that would exceed the Windows MAX_PATH
        /// limits: 248 characters for directories and 260 for files.
        /// </summary>
        public static List<string> GetTooLongPaths(
            string zipPath,
            string targetDirectory)
        {
            List<string> tooLongPaths =
                    new List<string>();
            string path = zipPath;
            ReadOptions readOptions = new ReadOptions {
                Encoding = ZipNameEncoding.Instance
            };
            using (ZipFile zip = ZipFile.Read(path, readOptions)) {
                foreach (ZipEntry zipEntry in zip) {
                    string validName =
                            PathSanitizer.
                            Sanitize(
                                zipEntry.FileName,
                                true,
                                true);

                    string targetPath =
                            Path.Combine(
                                targetDirectory,
                                validName);

                    // A 250-character target path is reported for a directory entry but not for a
                    // file entry.
                    if ((zipEntry.IsDirectory &&
                        targetPath.Length > 248)
                        || (!zipEntry.IsDirectory &&
                        targetPath.Length > 260)) {
                        tooLongPaths.Add(targetPath);
                    }
                }
            }
            return tooLongPaths;
        }

        /// <summary>
        /// Returns false when either path is null or empty, true without reading anything when the
        /// paths match ignoring case, false when either file is missing, and otherwise compares
        /// lengths and then every byte, loading both files fully into memory.
        /// </summary>
        public static bool FilesAreEqual(
            string firstPath,
            string secondPath)
        {
            if (!string.IsNullOrEmpty(firstPath) &&
                !string.IsNullOrEmpty(secondPath)) {
                if (firstPath.Equals(
                        secondPath,
                        StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
                if (!File.Exists(firstPath) ||
                    !File.Exists(secondPath)) {
                    return false;
                }
                byte[] firstBytes = File.ReadAllBytes(
                        firstPath);
                byte[] secondBytes = File.ReadAllBytes(
                        secondPath);
                if (firstBytes.Length != secondBytes.Length) {
                    return false;
                }
                for (int index = 0;
                     index < firstBytes.Length;
                     index++) {
                    if (firstBytes[
                        index] !=
                        secondBytes[
                            index]) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Trailing slashes are removed first, so "a/b/c/" gives "c"; with no slash, LastIndexOf
        /// returns -1 and the whole string is returned.
        /// </summary>
        public static string GetLastSegment(
            string path)
        {
            path = path.TrimEnd('/');
            return path
                .Substring(
                    path
                        .LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Drops the last two characters of the base name when it has at least two, then appends
        /// the Decode result, a letter from 'A' upward chosen by uniqueCounter, and the original
        /// extension.
        /// </summary>
        private static string MakeUnique(
            string name)
        {
            string extension =
                    Path.GetExtension(
                        name);
            string baseName =
                    name
                        .Substring(0,
                            name.Length
                            - extension.Length);
            char suffix =
                    (char)(65 + uniqueCounter);
            uniqueCounter++;
            // After 'Z' at counter 25 the counter returns to 0, so suffixes repeat every 26 calls.
            if (uniqueCounter > 25) {
                uniqueCounter = 0;
            }
            return (baseName.Length < 2 ? baseName : baseName.Substring(0, baseName.Length - 2))
                + Decode(
                    "\u009F",
                    "q*×M/")
                + suffix
                + extension;
        }

        /// <summary>
        /// Returns the renames map from original path segment to new segment; maxLength limits each
        /// entry's path after its first two segments, and progress gets a percentage after each
        /// extracted entry.
        /// </summary>
        public static Dictionary<string, string>
                ExtractWithShortPaths(
            string zipPath,
            string targetDirectory,
            int maxLength,
            Action<int> progress)
        {
            Dictionary<string, string> renames =
                    new Dictionary<string, string>();
            string path =
                    zipPath;
            ReadOptions readOptions = new ReadOptions {
                Encoding = ZipNameEncoding.Instance
            };
            using (ZipFile zip =
                    ZipFile.Read(path, readOptions))
            {
                int total =
                        zip.Count;
                int done = 0;
                foreach (ZipEntry zipEntry
                        in zip)
                {
                    // Backslashes become '/' so that splitting, GetLastSegment and Sanitize output
                    // all use one separator.
                    string entryName =
                            zipEntry.FileName.Replace('\\', '/');
                    string validName =
                            PathSanitizer.
                                Sanitize(
                                    entryName,
                                    true,
                                    false);

                    if (validName !=
                        entryName)
                    {
                        // Renames are keyed by the last segment alone, so equal names in different
                        // folders share one rename.
                        renames[GetLastSegment(entryName)] =
                                GetLastSegment(validName);
                        Log.Info(LogMessage.Create(
                                Decode(
                                    "[\u000B\f%q;\u0001 <q4,\u007Fv:ht.%t" +
                                        "O5m7",
                                    "áú\u0086\u009A§ñ") +
                                GetLastSegment(entryName) +
                                Decode("²îÉÓÆ\u0095", "÷þ)rù}9\u0085î(") +
                                GetLastSegment(validName) +
                                Decode("\u0016", "Ú\u001CÃ}«4")));
                    }

                    // Drops everything up to and including the second '/', so "a/b/c/d.txt"
                    // becomes "c/d.txt"; with fewer than two slashes both IndexOf results make the
                    // start index 0 and the whole name remains.
                    string relativePath =
                            validName.Substring(
                                validName.IndexOf('/',
                                    validName.IndexOf('/') + 1) + 1);
                    if (relativePath.Length > maxLength)
                    {
                        // parts keeps the original segments for later comparison, while shortParts
                        // takes any renames already recorded.
                        string[] parts = relativePath.Split('/');
                        string[] shortParts = new string[parts.Length];
                        Array.Copy(parts, shortParts, parts.Length);
                        for (int index = 0; index < shortParts.Length; index++)
                        {
                            if (renames.ContainsKey(parts[index]))
                            {
                                shortParts[index] = renames[parts[index]];
                            }
                        }
                        relativePath = string.Join(
                                Decode("\u0089", "\n5¦À"),
                                shortParts);
                        int length = relativePath.Length;
                        // Each round shortens the longest segment, the first one on ties, until
                        // the joined length fits; a round that leaves the length unchanged throws,
                        // which stops the loop when nothing can be shortened further.
                        while (length > maxLength)
                        {
                            string longest = shortParts
                                    .OrderByDescending(part => part.Length)
                                    .First();
                            int longestIndex = Array.IndexOf(shortParts, longest);
                            // Leading dots are removed before shortening, so a name such as
                            // ".config" is shortened as "config".
                            shortParts[longestIndex] =
                                    ShortenName(
                                        shortParts[longestIndex].TrimStart('.'));
                            relativePath = string.Join(
                                    Decode("x", ""),
                                    shortParts);
                            if (relativePath.Length == length)
                            {
                                throw new Exception(
                                        Decode("", "¶Q|»$-ØÉ") + entryName);
                            }
                            length = relativePath.Length;
                        }
                        // Every segment that differs from its original is stored in renames; a log
                        // line is written only when the mapping is new or different.
                        for (int index = 0; index < shortParts.Length; index++)
                        {
                            if (shortParts[index] != parts[index])
                            {
                                if (!renames.ContainsKey(parts[index]) ||
                                    renames[parts[index]] != shortParts[index])
                                {
                                    Log.Info(LogMessage.Create(
                                            Decode(
                                                "Ùù÷íÒÈÚÒ¬®ð±·\u0089\u0089Ü\u009CmetrlKM^_a",
                                                "IBh\u0096M\u0015Ò`") +
                                            parts[index] +
                                            Decode("\u008BÆÖà", "à`V\u0014Ò¸ÜÆ.9") +
                                            shortParts[index]));
                                    renames[parts[index]] = shortParts[index];
                                }
                            }
                        }
                    }
                }

                // Sweeps are repeated until one finds no collision; each sweep rebuilds the file
                // and directory sets from scratch, so renames made in the last sweep are applied
                // in the next.
                bool changed = true;
                // Resetting here makes suffixes start at 'A' for each archive.
                uniqueCounter = 0;
                while (changed)
                {
                    changed = false;
                    HashSet<string> files = new HashSet<string>();
                    HashSet<string> directories = new HashSet<string>();
                    foreach (ZipEntry zipEntry in zip)
                    {
                        string entryName = zipEntry.FileName.Replace('\\', '/');
                        if (!entryName.StartsWith(
                                Decode("{MGWJo", ""),
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }
                        string[] segments = entryName.Split('/');
                        // Only entries with at least three segments are checked, and prefixes
                        // start at three segments, so the first two levels never get unique names.
                        if (segments.Length < 3)
                        {
                            continue;
                        }
                        for (int count = 3; count < segments.Length + 1; count++)
                        {
                            string[] prefix = new string[count];
                            for (int index = 0; index < count; index++)
                            {
                                prefix[index] = segments[index];
                            }
                            string renamedPrefix = ApplyRenames(
                                    string.Join('/', prefix),
                                    renames);
                            // Any prefix shorter than the full entry path is a parent directory;
                            // the full path counts as a directory only when the entry itself is
                            // one.
                            bool isDirectory =
                                    (count == segments.Length && zipEntry.IsDirectory)
                                    || count < segments.Length;
                            bool collides = false;
                            // A directory collides only with a file of the same renamed path,
                            // while a file collides with either a file or a directory, so several
                            // entries may share one directory.
                            if (isDirectory)
                            {
                                if (files.Contains(renamedPrefix))
                                {
                                    collides = true;
                                }
                            }
                            else if (files.Contains(renamedPrefix) ||
                                     directories.Contains(renamedPrefix))
                            {
                                collides = true;
                            }
                            if (collides)
                            {
                                changed = true;
                                string originalName = prefix[prefix.Length - 1];
                                // The segment itself is used when it occurs only as a rename
                                // value; otherwise its current rename is looked up, which requires
                                // the segment to be a key of renames.
                                string uniqueName = MakeUnique(renames.ContainsValue(originalName) && !renames.ContainsKey(originalName) ? originalName : renames[originalName]);
                                Log.Info(LogMessage.Create(
                                        Decode(
                                            "¿pb}\u007FKGW\u0017X, 6u\u0007\u0007\u0003\u0012\u0018öåóôÅ\u0087ÍÚÐ¯£¢±°\u0088Í\u0096\u0082#iyyqADZ\\b",
                                            "iÂéè\u0098yÜûæ") +
                                        originalName +
                                        Decode("Q\u000C\u0010¦", "") +
                                        uniqueName));
                                renames[originalName] = uniqueName;
                            }
                            else if (isDirectory)
                            {
                                directories.Add(renamedPrefix);
                            }
                            else
                            {
                                files.Add(renamedPrefix);
                            }
                        }
                    }
                }

                // Only entries matching the decoded prefix get renames applied; all others are
                // extracted under their normalized names, and CombineWithinDirectory throws
                // IOException for any path outside the target directory.
                foreach (ZipEntry zipEntry in zip)
                {
                    string entryName = zipEntry.FileName.Replace('\\', '/');
                    if (entryName.StartsWith(
                            Decode("\u0090\u0094ii`5", "½\u0003YÜ\u008E\\í%ü"),
                            true,
                            CultureInfo.InvariantCulture))
                    {
                        entryName = ApplyRenames(entryName, renames);
                    }
                    string targetPath =
                            CombineWithinDirectory(
                                targetDirectory,
                                entryName);
                    if (zipEntry.IsDirectory) {
                        Directory.CreateDirectory(targetPath);
                    } else {
                        Directory.CreateDirectory(Directory.GetParent(
                                targetPath)
                            .FullName);
                        using (FileStream stream =
                                File.Create(targetPath))
                        {
                            zipEntry.Extract(
                                stream);
                        }
                    }
                    done += 1;
                    // Math.Round uses banker's rounding, so entry 3 of 8 gives 37.5, reported as
                    // 38; an empty archive never reaches this division.
                    int percent = (int)Math.Round(
                            (double)(100 * done)
                                / total);
                    progress(percent);
                }
            }
            return renames;
        }

        internal static string CombineWithinDirectory(
            string targetDirectory,
            string entryName)
        {
            // An empty target directory is resolved as the current directory, and both paths are
            // made absolute so that ".." segments are applied before the check.
            string basePath = Path.GetFullPath(
                    string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
            string fullPath = Path.GetFullPath(
                    Path.Combine(basePath, entryName));
            // The separator is appended so that a sibling such as "C:\out2" does not pass as
            // inside "C:\out".
            string basePrefix =
                    basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                        ? basePath
                        : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(
                        "Zip entry lies outside the target directory: " + entryName);
            }
            // The returned path is built from the unresolved arguments, so it stays relative when
            // targetDirectory is relative.
            return Path.Combine(targetDirectory, entryName);
        }

        /// <summary>
        /// Replaces only whole segments that are keys of renames and rejoins them with
        /// Path.Combine, so the result uses the platform's separator.
        /// </summary>
        public static string
                ApplyRenames(
            string path,
            Dictionary<string, string> renames)
        {
            string[] segments =
                    path
                        .Split(
                            '/');
            for (int index = 0;
                index <
                    segments.Length;
                index++)
            {
                if (renames
                        .ContainsKey(
                            segments[
                                index]))
                {
                    segments[
                            index] =
                        renames[
                            segments[
                                index]];
                }
            }
            string result =
                    Path.Combine(
                        segments);
            return result;
        }

        /// <summary>
        /// The first character is always kept; after that, a character listed in RemovableChars is
        /// dropped unless the last kept character is listed in KeepAfterChars.
        /// </summary>
        private static string RemoveInnerChars(
            string text)
        {
            StringBuilder builder =
                    new StringBuilder();
            bool keepNext = true;
            string source =
                    text;
            for (int index = 0;
                 index < source.Length;
                 index++)
            {
                var character =
                        source[
                            index];
                if (keepNext ||
                    RemovableChars.
                            IndexOf(
                                character) ==
                        -1)
                {
                    builder.Append(
                            character);
                    // keepNext changes only when a character is kept, so a run of removed
                    // characters all look back to the same kept character.
                    keepNext = KeepAfterChars.
                                            IndexOf(
                                                character) !=
                                        -1;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Removes every character listed in DroppedChars, wherever it occurs.
        /// </summary>
        private static string RemoveDroppedChars(
            string text)
        {
            StringBuilder builder =
                    new StringBuilder();
            string source =
                    text;
            for (int index = 0;
                index <
                source
                    .Length;
                index++)
            {
                var character =
                        source[
                            index];
                if (DroppedChars.
                        IndexOf(
                            character) ==
                    -1)
                {
                    builder.Append(
                            character);
                }
            }
            return builder.ToString();
        }

        private static string Decode(
            string text,
            string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] characters = text.ToCharArray();
            for (int index = 0; index < characters.Length; index++) {
                characters[index] =
                        (char)(characters[index] ^ (seed + index * 7) % 255);
            }
            return new string(characters);
        }

        /// <summary>
        /// Tries three steps on the base name, each only when the step before removed nothing, and
        /// keeps the extension unchanged.
        /// </summary>
        private static string ShortenName(
            string name)
        {
            string extension =
                    Path.GetExtension(
                        name);
            string baseName =
                    name
                        .Substring(
                            0,
                            name.Length
                          - extension.Length);
            int originalLength =
                    baseName.Length;
            string shortName =
                    baseName;
            shortName = RemoveInnerChars(
                    shortName);
            if (shortName.Length ==
                originalLength)
            {
                shortName =
                        RemoveDroppedChars(
                                shortName);
                if (shortName.Length ==
                    originalLength)
                {
                    // The last step keeps 70% of the base, rounded down, so a 10-character base
                    // keeps 7 characters and a 1-character base becomes empty.
                    shortName =
                            shortName.Substring(
                                0,
                                (int)(shortName.Length * 0.7f));
                }
            }
            return shortName + extension;
        }

        /// <summary>
        /// Sums UncompressedSize over all entries, directory entries included.
        /// </summary>
        public static long
                GetUncompressedSize(
            string zipPath)
        {
            string path =
                    zipPath;
            ReadOptions readOptions = new ReadOptions {
                Encoding = ZipNameEncoding.Instance
            };
            using (ZipFile zip = ZipFile.Read(path, readOptions)) {
                return zip.Entries.Sum(entry => entry.UncompressedSize);
            }
        }

        /// <summary>
        /// Builds a new archive with ConfigureEncoding applied before the directory is added,
        /// attaches the progress handler only when one is given, and saves it to zipPath.
        /// </summary>
        public static void CreateFromDirectory(
            string zipPath,
            string sourceDirectory,
            EventHandler<AddProgressEventArgs> addProgress)
        {
            using (ZipFile zip = new ZipFile()) {
                ConfigureEncoding(zip);
                if (addProgress != null) {
                    zip.AddProgress += addProgress;
                }
                zip.AddDirectory(sourceDirectory);
                zip.Save(zipPath);
            }
        }

        /// <summary>
        /// Names are always written with ZipNameEncoding, the same encoding the read methods use,
        /// and Zip64 is always used when saving.
        /// </summary>
        public static void ConfigureEncoding(
            ZipFile zip)
        {
            zip.AlternateEncodingUsage =
                ZipOption.Always;
            zip.AlternateEncoding =
                    ZipNameEncoding.Instance;
            zip.UseZip64WhenSaving =
                Zip64Option.Always;
        }

        public static void Extract(
            string zipPath,
            string targetDirectory,
            bool skipUpToDate =
                    false)
        {
            // Routes trace messages to Log.Info.
            Extract(
                    zipPath,
                    targetDirectory,
                    (string message) =>
                        Log.
                            Info(
                                    LogMessage.Create(message)),
                    skipUpToDate);
        }

        /// <summary>
        /// Each entry name is sanitized, traced when it changes, checked by CombineWithinDirectory,
        /// and written after its parent directory is created.
        /// </summary>
        public static void Extract(
            string zipPath,
            string targetDirectory,
            Action<string> trace,
            bool skipUpToDate)
        {
            string path =
                    zipPath;
            ReadOptions readOptions = new ReadOptions {
                Encoding = ZipNameEncoding.Instance
            };
            using (ZipFile zip = ZipFile.Read(path, readOptions)) {
                foreach (ZipEntry e in zip) {
                    string validName =
                            PathSanitizer.
                                Sanitize(
                                    e.FileName,
                                    true,
                                    true);
                    if (validName !=
                        e.FileName)
                    {
                        trace(
                                Decode(
                                        "áß±¤®µ´\u008A\u008CÒ\u0090mdjq|H\u000BTP,\" 41\u0006J",
                                        "}\\NU\ná¬ÀÍ¦Å") +
                                e.FileName +
                                Decode("Ë\u0085\u0090u`/", "K*\u001A\\hà%À^¥Ç") +
                                validName +
                                Decode("6", "\u008d¯×8Ëâ"));
                    }
                    string targetPath =
                            CombineWithinDirectory(
                                targetDirectory,
                                validName);

                    if (e.IsDirectory) {
                        Directory.CreateDirectory(
                            targetPath);
                    } else {
                        Directory.CreateDirectory(
                                Directory.GetParent(
                                        targetPath)
                                    .FullName);
                        bool ok = false;
                        bool exists = File.Exists(
                                targetPath);
                        // With skipUpToDate, an existing file whose last write time is not earlier
                        // than the entry's LastModified is left as it is.
                        if (skipUpToDate && exists)
                        {
                            if (e.LastModified <=
                                File.GetLastWriteTime(
                                    targetPath))
                            {
                                ok = true;
                            }
                        }
                        if (!ok) {
                            if (exists) {
                                FileInfo fileInfo =
                                        new FileInfo(
                                            targetPath);
                                // File.Create fails on a read-only file, so the flag is cleared
                                // before overwriting.
                                fileInfo.IsReadOnly = false;
                            }
                            using (FileStream stream = File.Create(
                                       targetPath))
                            {
                                e.Extract(stream);
                            }
                        }
                    }
                }
            }
        }

        private static readonly ILogger Log =
                LoggerFactory.GetLogger(
                    Decode("vAUuL$%=t2\u0011\u001CX;íç÷ÌÔÎÂÜÈº", "ü\u0013\u009EsÐ"));

        /// <summary>
        /// Shared by all MakeUnique calls and reset only by ExtractWithShortPaths.
        /// </summary>
        private static int uniqueCounter = 0;

        private static readonly string RemovableChars =
                Decode("", "<ûËÒ\r");

        private static readonly string KeepAfterChars =
                Decode("", "©%÷Ë¶");

        private static readonly string DroppedChars =
                Decode("g#(G~v\n\u001F\u0013i3u\u001BAMU)X¯¤ºÅ\u008AÓÒÊ\u0087æ÷ìæÀ", "");

        /// <summary>
        /// A UTF-8 encoding that replaces one Decode-produced string with another before encoding;
        /// decoding uses UTF-8 unchanged, and one shared Instance is used by both reading and
        /// writing.
        /// </summary>
        private class ZipNameEncoding : UTF8Encoding {
            public static readonly ZipNameEncoding Instance =
                    new ZipNameEncoding();

            public override byte[] GetBytes(string text)
            {
                text = text.Replace(
                        Decode("\u000F", "£tïKl"),
                        Decode("|", "µ¹,·¯\u0004ôÛÆq"));
                return base.GetBytes(text);
            }

            private static string Decode(
                string text,
                string key)
            {
                char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                char[] characters = text.ToCharArray();
                for (int index = 0; index < characters.Length; index++) {
                    characters[index] =
                            (char)(characters[index] ^ (seed + index * 7) % 255);
                }
                return new string(characters);
            }
        }
    }
}
