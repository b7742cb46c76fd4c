/*
 * Extracts zip archives through DotNetZip, reading entry names with ZipEncoding. ExtractZip
 * sanitizes each entry name and hands directories and stale files to the caller's callbacks.
 * ExtractBrainZip makes three passes over one archive. It first builds a map from original path
 * segments to new ones, sanitized and then shortened until the part after the first two segments
 * fits maxPathLength. It then repeats a collision scan that renames segments until no file shares
 * a mapped path with another file or a folder. Finally it writes every entry under targetFolder
 * with the map applied and returns the map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;

namespace WelreLio.BrainCom
{
    using Logging = WelreLio.Sys.Logging;
    using FileNameSanitizer = WelreLio.Sys.PathSanitizer;
    using PathHelper = WelreLio.Sys.ZipRoutines;
    public static class ZipHelper
    {
        private static readonly Logging.ILogger Logger = Logging.LoggerFactory.GetLogger(Decrypt("LwCoFZ+'~\u0004'\u0016B?\u001FæéìïÛÍÇ×ì´®¢¼¨\u009A", "ôcÙåñ\u001Dó'}pð»:\u0018"));

        /// <summary>
        /// Shared by every MakeUniqueName call; ExtractBrainZip resets it to 0 before its collision
        /// scan, so letters restart at A for each archive.
        /// </summary>
        private static int nameCounter = 0;

        /// <summary>
        /// Character sets used by DropInnerChars and DropRemovableChars, built once at type
        /// initialization.
        /// </summary>
        private static readonly string DroppableChars = Decrypt("", "ÊLÔrÃq");
        private static readonly string WordBreakChars = Decrypt("Ç\u009F\u0087\u008F÷ÿçïçßÝÙÆXWM#8\n\u0003\u001BEc\tss{;JYR¨×¤íàØ\u0091\u0090\u0085þøî", "«°\u009E¬ë\u00893k$Ôù");
        private static readonly string RemovableChars = Decrypt("x2\u001Bvigyn|x D,P^¤Ö©¼µ\u008Dô\u0099Â½»ô÷àÝÕÑ", "É(OÖÅHóÞØ\u0002G");

        [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for fallback in case of an error.")]
        public static void ExtractZip(Stream zipStream, Action<string> createDirectory, Func<string, Stream> openFile, Func<string, DateTime, bool> isUpToDate, Action<string> logMessage)
        {
            // Rewinds first, so a stream that was just written can be passed in; the stream must
            // be seekable.
            zipStream.Position = 0;
            var options = new ReadOptions { Encoding = ZipEncoding.Instance };
            using (ZipFile zip = ZipFile.Read(zipStream, options))
            {
                foreach (ZipEntry entry in zip)
                {
                    // Every callback receives the sanitized name; the original appears only in the
                    // log message.
                    string path = FileNameSanitizer.Sanitize(entry.FileName, true, true);
                    if (path != entry.FileName)
                    {
                        logMessage(Decrypt("L@\\_[\"!!1}\r\u0007\u001E\u001CçæâµúÊÆÔÖÞ«¨ô", "¶\u009B}NDr") + entry.FileName
                            + Decrypt(";U@D_\u001E", "`Úãûò") + path + Decrypt("9", "ö¨©Í\u0004\u00AD"));
                    }

                    if (entry.IsDirectory)
                    {
                        createDirectory(path);
                    }
                    else if (!isUpToDate(path, entry.LastModified))
                    {
                        // Reached only when isUpToDate returns false for the sanitized path and
                        // the entry's timestamp; the stream from openFile is disposed after
                        // Extract.
                        using (Stream output = openFile(path))
                        {
                            entry.Extract(output);
                        }
                    }
                }
            }
        }

        [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for BrainZip import.")]
        public static Dictionary<string, string> ExtractBrainZip(string zipPath, string targetFolder, int maxPathLength, Action<int> reportProgress)
        {
            // Keyed by a single segment name, not a full path, so one original name maps to the
            // same new name wherever it occurs.
            var renames = new Dictionary<string, string>();
            var options = new ReadOptions { Encoding = ZipEncoding.Instance };
            using (ZipFile zip = ZipFile.Read(zipPath, options))
            {
                int total = zip.Count;
                int done = 0;

                foreach (ZipEntry entry in zip)
                {
                    // Backslashes become '/' so the '/'-based splitting below sees every
                    // separator.
                    string entryPath = entry.FileName.Replace('\\', '/');
                    string safePath = FileNameSanitizer.Sanitize(entryPath, true, false);
                    if (safePath != entryPath)
                    {
                        // Records the change of the last segment only.
                        renames[PathHelper.GetLastSegment(entryPath)] = PathHelper.GetLastSegment(safePath);
                        Logger.Info(Logging.LogMessage.Create(Decrypt("'\u0019óæðûöÈÊ\u0094Ò®¥µ°¿\u0089Ì\u0095\u0093nl~vs@\u000C", "")
                            + PathHelper.GetLastSegment(entryPath) + Decrypt("L\u0004\u0013õà¯", "®)$pz¦\u008B\u0090")
                            + PathHelper.GetLastSegment(safePath) + Decrypt("/", ""), Array.Empty<object>()), 84);
                    }

                    // Keeps the text after the second '/', so a/b/c/d.txt gives c/d.txt. With
                    // fewer than two slashes the start works out to 0, and the whole path is kept.
                    string relativePath = safePath.Substring(safePath.IndexOf('/', safePath.IndexOf('/') + 1) + 1);
                    // Only paths longer than maxPathLength go on. The check measures the sanitized
                    // text before earlier renames are applied.
                    if (relativePath.Length <= maxPathLength)
                        continue;

                    string[] originalParts = relativePath.Split('/');
                    // parts is a working copy, so originalParts still holds the names to look up
                    // and compare against.
                    string[] parts = new string[originalParts.Length];
                    Array.Copy(originalParts, parts, originalParts.Length);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (renames.ContainsKey(originalParts[i]))
                            parts[i] = renames[originalParts[i]];
                    }

                    relativePath = string.Join(Decrypt("í", "ëjï|/\u0011\u0002x*ú"), parts);
                    int length = relativePath.Length;
                    // Each round shortens the currently longest part. On ties OrderByDescending
                    // keeps the earlier part and Array.IndexOf finds its first position. Leading
                    // dots are trimmed before ShortenName runs.
                    while (length > maxPathLength)
                    {
                        string longest = parts.OrderByDescending(part => part.Length).First();
                        int index = Array.IndexOf(parts, longest);
                        parts[index] = ShortenName(parts[index].TrimStart('.'));
                        relativePath = string.Join(Decrypt("¬", ""), parts);
                        // A round that leaves the joined length unchanged throws, which ends the
                        // loop instead of repeating on a part that no longer shrinks.
                        if (relativePath.Length == length)
                            throw new Exception(Decrypt("}UO*i360\u000B\u0003\u0007Zãí¯åõËÙÆÜ®¢ªõ¹\u008D\u0085\u0084\u009Fh'zz<ECE\u0002\u001F", "") + entryPath);
                        length = relativePath.Length;
                    }

                    // Stores each part the shortening changed and logs it. Parts that merely took
                    // an existing mapping already match renames and are skipped.
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (parts[i] == originalParts[i])
                            continue;
                        if (!renames.ContainsKey(originalParts[i]) || renames[originalParts[i]] != parts[i])
                        {
                            Logger.Info(Logging.LogMessage.Create(Decrypt("òÀÀÄÉ¡¥»·\u0087Ç\u0088\u009C\u0090a$tvLCKGR\"'4x", "i<\u0088ssæ6\u0086")
                                + originalParts[i] + Decrypt("À\u0093\u0081Õ", "") + parts[i], Array.Empty<object>()), 126);
                            renames[originalParts[i]] = parts[i];
                        }
                    }
                }

                // The whole archive is rescanned with fresh sets after any rename, because one new
                // name can collide elsewhere; the loop ends only after a scan finds no conflict.
                nameCounter = 0;
                bool conflictFound = true;
                while (conflictFound)
                {
                    conflictFound = false;
                    var files = new HashSet<string>();
                    var folders = new HashSet<string>();
                    foreach (ZipEntry entry in zip)
                    {
                        string entryPath = entry.FileName.Replace('\\', '/');
                        // Only entries under a fixed prefix, compared ignoring case, take part.
                        if (!entryPath.StartsWith(Decrypt("", "Ùþo¥\u009Fd¬¼\u000B"), StringComparison.InvariantCultureIgnoreCase))
                            continue;

                        string[] segments = entryPath.Split('/');
                        if (segments.Length < 3)
                            continue;

                        // Checks every prefix from three segments up to the full path, so the
                        // first two segments are never renamed here. For x/y/z/f.txt it checks
                        // x/y/z as a folder and then x/y/z/f.txt as a file.
                        for (int count = 3; count < segments.Length + 1; count++)
                        {
                            string[] head = new string[count];
                            Array.Copy(segments, head, count);
                            string mappedPath = ApplyRenames(string.Join('/', head), renames);
                            // A prefix shorter than the path is always a folder; the full path
                            // counts as a folder only for directory entries.
                            bool isFolder = (count == segments.Length && entry.IsDirectory) || count < segments.Length;

                            // A folder clashes only with a file at the same mapped path, while a
                            // file clashes with either, so the same folder prefix from sibling
                            // entries is allowed.
                            bool conflict = isFolder
                                ? files.Contains(mappedPath)
                                : files.Contains(mappedPath) || folders.Contains(mappedPath);

                            if (conflict)
                            {
                                conflictFound = true;
                                string name = head[head.Length - 1];
                                // The new name is built from name itself when name is a value some
                                // segment was renamed to and is not a key of its own; otherwise it
                                // is built from name's current mapping. The result then replaces
                                // name's mapping.
                                string newName = MakeUniqueName(renames.ContainsValue(name) && !renames.ContainsKey(name) ? name : renames[name]);
                                Logger.Info(Logging.LogMessage.Create(Decrypt("", "\u0016÷yD\u00916Mª") + name
                                    + Decrypt("\u009E±£ó", "\u0098¢Ì¶ÏQ\u0089eÌi") + newName, Array.Empty<object>()), 180);
                                renames[name] = newName;
                            }
                            else if (isFolder)
                            {
                                folders.Add(mappedPath);
                            }
                            else
                            {
                                files.Add(mappedPath);
                            }
                        }
                    }
                }

                // Writes entries in archive order. Renames apply only to entries under a
                // case-insensitive prefix; the others keep their normalized path.
                foreach (ZipEntry entry in zip)
                {
                    string entryPath = entry.FileName.Replace('\\', '/');
                    if (entryPath.StartsWith(Decrypt("m{uET\u0001", "\u0082³Ýöµ\u0005`®Ì"), true, CultureInfo.InvariantCulture))
                        entryPath = ApplyRenames(entryPath, renames);

                    string targetPath = Sys.ZipRoutines.CombineWithinDirectory(targetFolder, entryPath);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                    else
                    {
                        // Each file's parent directory is created first, because a file entry can
                        // come before its folder entry or without one.
                        Directory.CreateDirectory(Directory.GetParent(targetPath).FullName);
                        using (FileStream output = File.Create(targetPath))
                        {
                            entry.Extract(output);
                        }
                    }

                    done++;
                    // Reports a rounded percentage after each entry: 3 of 8 gives 37.5, which
                    // Math.Round's default round-to-even rule turns into 38. An empty archive
                    // never reaches this line, so total is never zero here.
                    reportProgress((int)Math.Round((double)(100 * done) / total));
                }
            }

            return renames;
        }

        [Obsolete("Kept only for BrainZip import.")]
        public static string ApplyRenames(string path, Dictionary<string, string> renames)
        {
            // Each '/'-separated segment is looked up on its own, so a rename applies to that name
            // at any depth.
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                if (renames.ContainsKey(parts[i]))
                    parts[i] = renames[parts[i]];
            }
            // Path.Combine rejoins the segments with the platform separator, so the result may not
            // use '/'. The collision sets compare only values returned by this method, so they
            // stay consistent with each other.
            return Path.Combine(parts);
        }

        /// <summary>
        /// Replaces the last two characters of the stem with a separator from Decrypt and the next
        /// letter from A to Z, keeping the extension; stems shorter than two characters are kept
        /// whole. With nameCounter at 0, report.txt becomes repo, then the separator, then A, then
        /// .txt. After Z the counter wraps back to A.
        /// </summary>
        private static string MakeUniqueName(string name)
        {
            string extension = Path.GetExtension(name);
            string stem = name.Substring(0, name.Length - extension.Length);

            char letter = (char)('A' + nameCounter);
            nameCounter++;
            if (nameCounter > 25)
                nameCounter = 0;

            return string.Concat(stem.Length < 2 ? stem : stem.Substring(0, stem.Length - 2), Decrypt("Í", "\u0004)J\u001Bé\u0007PH¨5Hj\u008C"), letter.ToString(), extension);
        }

        /// <summary>
        /// Tries three steps and stops at the first that shortens the stem: DropInnerChars, then
        /// DropRemovableChars, then a cut to 70% of the length, rounded down (10 characters become
        /// 7). The extension is never touched. When the first two steps change nothing, a
        /// one-character stem becomes empty.
        /// </summary>
        private static string ShortenName(string name)
        {
            string extension = Path.GetExtension(name);
            string stem = name.Substring(0, name.Length - extension.Length);
            int length = stem.Length;

            string shortened = DropInnerChars(stem);
            if (shortened.Length == length)
            {
                shortened = DropRemovableChars(shortened);
                if (shortened.Length == length)
                    shortened = shortened.Substring(0, (int)(shortened.Length * 0.7f));
            }
            return shortened + extension;
        }

        /// <summary>
        /// Always keeps the first character and any character right after a kept WordBreakChars
        /// character; elsewhere it drops DroppableChars characters. afterBreak is updated only from
        /// kept characters.
        /// </summary>
        private static string DropInnerChars(string text)
        {
            var result = new StringBuilder();
            bool afterBreak = true;
            foreach (char c in text)
            {
                if (afterBreak || DroppableChars.IndexOf(c) == -1)
                {
                    result.Append(c);
                    afterBreak = WordBreakChars.IndexOf(c) != -1;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Removes every RemovableChars character wherever it appears.
        /// </summary>
        private static string DropRemovableChars(string text)
        {
            var result = new StringBuilder();
            foreach (char c in text)
            {
                if (RemovableChars.IndexOf(c) == -1)
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// The key is the sum of pass's first four characters, so pass needs at least four. Each
        /// character is XORed with (key + 7·i) mod 255.
        /// </summary>
        private static string Decrypt(string text, string pass)
        {
            char key = (char)(pass[0] + pass[1] + pass[2] + pass[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (key + i * 7) % 255);
            }
            return new string(chars);
        }

        /// <summary>
        /// The UTF8Encoding given to DotNetZip's ReadOptions. Its only override is
        /// GetBytes(string), which replaces one fixed character sequence with another before
        /// encoding; decoding is inherited as is.
        /// </summary>
        private class ZipEncoding : UTF8Encoding
        {
            public static readonly ZipEncoding Instance = new ZipEncoding();

            public override byte[] GetBytes(string s)
            {
                s = s.Replace(Decrypt("b", "l\u0016âØ\nËÁ\u0096Ñ<"), Decrypt("E", "¨Z\u0088Þ£Ð$"));
                return base.GetBytes(s);
            }

            private static string Decrypt(string text, string pass)
            {
                char key = (char)(pass[0] + pass[1] + pass[2] + pass[3]);
                char[] chars = text.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char)(chars[i] ^ (key + i * 7) % 255);
                }
                return new string(chars);
            }
        }
    }
}
