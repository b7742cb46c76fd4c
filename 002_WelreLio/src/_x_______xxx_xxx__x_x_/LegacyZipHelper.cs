/*
 * Extracts ZIP archives with DotNetZip, reading entry names through a UTF-8 encoding that swaps
 * one decoded character for another before encoding. ExtractStream sanitizes each entry name, logs
 * a warning when sanitizing changed it, creates directories and writes only the files that
 * isUpToDate rejects. ExtractBrainZip makes three passes over one archive. It builds a rename map
 * from sanitizing and from shortening segments of paths longer than maxPathLength, then repeats a
 * conflict scan that gives clashing names a letter suffix until none clash, then extracts every
 * entry under targetDirectory with mapped names and returns the map. The suffix letter lives in
 * the static suffixCounter, which ExtractBrainZip resets and MakeUniqueName advances.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WelreLio._x_______xxx_xxx__x_x_;

namespace WelreLio._x_______xxx_xxx__x_x_;

public static class LegacyZipHelper
{
    /// <summary>
    /// Passed as ReadOptions.Encoding. Only the GetBytes(string) overload is overridden, and it
    /// swaps one decoded character for another before normal UTF-8 encoding.
    /// </summary>
    private sealed class LineEndingEncoding : UTF8Encoding
    {

        /// <summary>
        /// One shared instance is enough because the class keeps no state.
        /// </summary>
        public static readonly LineEndingEncoding Instance = new LineEndingEncoding();

        public override byte[] GetBytes(string text)
        {
            text = text.Replace(DecodeString("\u0093", "Â\u001B Ñ*Ý\u000E5\u0017H.ë>"), DecodeString("ð", "\u0095%6îbÏ6~þ"));
            return base.GetBytes(text);
        }

        private static string DecodeString(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (char)(((seed + i * 7) % 255)));
            }

            return new string(chars);
        }

    }
    private static readonly WelreLio.Sys.Logging.ILogger Logger = WelreLio.Sys.Logging.LoggerFactory.GetLogger(DecodeString("ÓæðÞÑËØÖ\u0091\u0095´§õ®\u008C\u0097\u0096\u009D\u007FK}wG|D^R,8*", ""));
    /// <summary>
    /// Holds the next suffix letter as an offset from 'A'. It runs from 0 to 25 and is shared by
    /// all calls.
    /// </summary>
    private static int suffixCounter;
    /// <summary>
    /// Characters that RemoveInnerChars drops when they do not start a word.
    /// </summary>
    private static readonly string RemovableChars = DecodeString("ôùÊÅÄ", "");
    /// <summary>
    /// Characters after which RemoveInnerChars treats the next character as the start of a word and
    /// keeps it.
    /// </summary>
    private static readonly string WordSeparators = DecodeString("¢øâäêÐÚÄÂ;9=*Exp\b\u001Dmf`(|$HV\\Þ¡¤½µü\u0081ÊÅÃüïèåÝÉ", "MrÅ=oÂ");
    /// <summary>
    /// Characters that RemoveDroppableChars strips wherever they occur.
    /// </summary>
    private static readonly string DroppableChars = DecodeString("r4\u001D|si\u0007df~&~&NP^Ü¯º¿·ú\u0087ÈÇ½òíêãÛË", "YáR\u0084\u0001Ì\u008D,û9Á¨b§Ý1¯");

    [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for fallback in case of an error.")]
    public static void ExtractStream(Stream zipStream, Action<string> createDirectory, Func<string, Stream> openFile, Func<string, DateTime, bool> isUpToDate, Action<string> logWarning)
    {
        // The stream is rewound to the start, so it must be seekable and may already have been
        // read before the call.
        zipStream.Position = 0L;

        using (ZipFile zipFile = ZipFile.Read(zipStream, new ReadOptions
        {
            Encoding = LineEndingEncoding.Instance
        }))
        {
            foreach (ZipEntry entry in zipFile)
            {
                // isFile is true here, while ExtractBrainZip sanitizes with isFile false.
                string sanitizedName = WelreLio.Sys.PathSanitizer.Sanitize(entry.FileName, skipDotLeadingReplacement: true, isFile: true);
                if (sanitizedName != entry.FileName)
                {
                    logWarning(DecodeString("(äøã÷þÍÅÕ\u0099©«¢°»\u0082\u0086Ñ\u009Eikk{}NO\u0011", "R\u008CXC¢i") + entry.FileName + DecodeString("Ô\u008Cj~y8", "") + sanitizedName + DecodeString(".", "¶2$òp"));
                }

                // Directory entries are always passed to createDirectory. File entries are written
                // only when isUpToDate returns false for the sanitized name and the entry's
                // last-modified time, and the stream from openFile is disposed after each
                // extraction.
                if (entry.IsDirectory)
                {
                    createDirectory(sanitizedName);
                }
                else if (!isUpToDate(sanitizedName, entry.LastModified))
                {
                    using (Stream stream = openFile(sanitizedName))
                    {
                        entry.Extract(stream);
                    }
                }
            }
        }

    }

    [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for BrainZip import.")]
    public static Dictionary<string, string> ExtractBrainZip(string zipPath, string targetDirectory, int maxPathLength, Action<int> reportProgress)
    {
        // Maps a bare path segment to its replacement rather than a full path, so every segment
        // with the same name is renamed the same way wherever it appears. This map is also the
        // method's result.
        Dictionary<string, string> renames = new Dictionary<string, string>();
        using (ZipFile zipFile = ZipFile.Read(zipPath, new ReadOptions
        {
            Encoding = LineEndingEncoding.Instance
        }))
        {
            int count = zipFile.Count;
            int extracted = 0;
            foreach (ZipEntry entry in zipFile)
            {
                string entryName = entry.FileName.Replace('\\', '/');
                string sanitizedName = WelreLio.Sys.PathSanitizer.Sanitize(entryName, skipDotLeadingReplacement: true, isFile: false);
                if (sanitizedName != entryName)
                {
                    // Only the last segments are recorded, so a renamed directory enters the map
                    // when its own entry is reached.
                    renames[WelreLio.Sys.ZipRoutines.GetLastSegment(entryName)] = WelreLio.Sys.ZipRoutines.GetLastSegment(sanitizedName);
                    Logger.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("", "\"¤f¤\u000BÐ\u0096d<") + WelreLio.Sys.ZipRoutines.GetLastSegment(entryName) + DecodeString("¥ûúîÉ\u0088", "5¦Fc\u0018Ø×ºBQâ\u0081") + WelreLio.Sys.ZipRoutines.GetLastSegment(sanitizedName) + DecodeString("\u0017", "æ\u008AèÞÕVT\u0094g/")));
                }

                // Drops everything up to and including the second '/'. For example, "a/b/c/d.txt"
                // becomes "c/d.txt". With fewer than two slashes the whole name is kept, because
                // both IndexOf results plus one fall back to 0.
                string relativePath = sanitizedName.Substring(sanitizedName.IndexOf('/', sanitizedName.IndexOf('/') + 1) + 1);
                if (relativePath.Length <= maxPathLength)
                {
                    continue;
                }

                string[] originalParts = relativePath.Split('/');
                string[] renamedParts = new string[originalParts.Length];
                // The work copy starts from the original segments and takes any rename already
                // known, so a segment shortened for an earlier entry is reused rather than
                // shortened again.
                Array.Copy(originalParts, renamedParts, originalParts.Length);
                for (int i = 0; i < renamedParts.Length; i++)
                {
                    if (renames.ContainsKey(originalParts[i]))
                    {
                        renamedParts[i] = renames[originalParts[i]];
                    }
                }

                relativePath = string.Join(DecodeString("·", "v\u0084á»"), renamedParts);
                // Each round shortens the longest segment, after trimming its leading dots. Among
                // equal lengths it picks the first, because Array.IndexOf returns the first match.
                // If a round leaves the length unchanged the method throws, so the loop cannot run
                // forever.
                for (int length = relativePath.Length; length > maxPathLength; length = relativePath.Length)
                {
                    string longest = renamedParts.OrderByDescending((string part) => part.Length).First();
                    int index = Array.IndexOf(renamedParts, longest);
                    renamedParts[index] = ShortenName(renamedParts[index].TrimStart('.'));
                    relativePath = string.Join(DecodeString("S", "XjhQjSq3\u00A0î"), renamedParts);
                    if (relativePath.Length == length)
                    {
                        throw new Exception(DecodeString("?\u0017\tì«ñøÎÉÁÁ\u009C¡¯ñ«·\u0089\u009F\u0080\u009Emou8zHBA\\*i$8~\u0003\u0005\u0007@¡", "") + entryName);
                    }
                }

                for (int i = 0; i < renamedParts.Length; i++)
                {
                    // Records only segments whose replacement is new or differs from the map, so
                    // each changed segment appears once with its latest replacement.
                    if (renamedParts[i] != originalParts[i] && (!renames.ContainsKey(originalParts[i]) || renames[originalParts[i]] != renamedParts[i]))
                    {
                        Logger.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("ÜþòÖß××©©©õº\u008A\u0086\u0094×fhbqyQDPUZf", "") + originalParts[i] + DecodeString("S\u000Eî¨", "") + renamedParts[i]));
                        renames[originalParts[i]] = renamedParts[i];
                    }
                }
            }

            // The scan repeats until a full pass finds no clash, because a name given a suffix can
            // clash with another path on the next pass.
            bool retry = true;
            suffixCounter = 0;
            while (retry)
            {
                retry = false;
                bool conflictFound = false;
                HashSet<string> filePaths = new HashSet<string>();
                HashSet<string> directoryPaths = new HashSet<string>();
                foreach (ZipEntry entry in zipFile)
                {
                    string entryName = entry.FileName.Replace('\\', '/');
                    // Only entries under a decoded prefix, compared case-insensitively, with at
                    // least three segments take part.
                    if (!entryName.StartsWith(DecodeString("ªº¶\u0084\u009BÀ", "¨\u0094°ÞÔ1¸SåIô\u0085"), StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    string[] parts = entryName.Split('/');
                    if (parts.Length < 3)
                    {
                        continue;
                    }

                    // Checks every prefix from three segments up to the full path. Example:
                    // "a/b/c/d.txt" checks "a/b/c" as a directory and then the whole path as a
                    // file.
                    for (int j = 3; j < parts.Length + 1; j++)
                    {
                        string[] prefix = new string[j];
                        for (int k = 0; k < j; k++)
                        {
                            prefix[k] = parts[k];
                        }

                        string mappedPath = MapPath(string.Join('/', prefix), renames);
                        // Shorter prefixes are always directories, and the full path counts as a
                        // directory only when the entry is one.
                        bool isDirectory = j == parts.Length && entry.IsDirectory || j < parts.Length;
                        bool conflict = false;
                        // A directory clashes only with a file at the same mapped path, so shared
                        // parent directories never clash. A file clashes with a file or with a
                        // directory.
                        if (isDirectory)
                        {
                            if (filePaths.Contains(mappedPath))
                            {
                                conflict = true;
                            }
                        }
                        else if (filePaths.Contains(mappedPath) || directoryPaths.Contains(mappedPath))
                        {
                            conflict = true;
                        }

                        if (conflict)
                        {
                            conflictFound = true;
                            string name = prefix[prefix.Length - 1];
                            // A name that is already a rename target and not itself a source gets
                            // the suffix directly. Otherwise its current mapping gets the suffix.
                            string uniqueName = MakeUniqueName(renames.ContainsValue(name) && !renames.ContainsKey(name) ? name : renames[name]);
                            Logger.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("²\u008Cm`t~pB\u000CUS--`02\b\u000F\u0017\u000Bîæãð¼ÀÅÝÔÖµ¤»µÂ\u008B\u0089×\u009Dnlz|KGW\u0017", "LJ&7\u0088\u008B") + name + DecodeString("\u0017J*l", "vû\u000E¶\u0081_½") + uniqueName));
                            // The new mapping makes the same paths map differently on the next
                            // pass, which is what clears the clash.
                            renames[name] = uniqueName;
                        }
                        else if (isDirectory)
                        {
                            directoryPaths.Add(mappedPath);
                        }
                        else
                        {
                            filePaths.Add(mappedPath);
                        }
                    }
                }

                retry = conflictFound;
            }

            foreach (ZipEntry entry in zipFile)
            {
                string entryName = entry.FileName.Replace('\\', '/');
                // Only entries under the decoded prefix are mapped through renames. Other entries
                // keep their names as they are.
                if (entryName.StartsWith(DecodeString("ââþüÓ\u0088", ""), ignoreCase: true, CultureInfo.InvariantCulture))
                {
                    entryName = MapPath(entryName, renames);
                }

                string path = WelreLio.Sys.ZipRoutines.CombineWithinDirectory(targetDirectory, entryName);
                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    // The parent directory is created first because a file entry can come before,
                    // or without, its directory entry.
                    Directory.CreateDirectory(Directory.GetParent(path).FullName);
                    using FileStream destination = File.Create(path);
                    entry.Extract(destination);
                }

                extracted++;
                // Share of entries processed, rounded to the nearest percent. With 3 entries the
                // reports are 33, 67 and 100.
                int percent = (int)Math.Round((double)(100 * extracted) / (double)count);
                reportProgress(percent);

            }
        }

        return renames;
    }

    /// <summary>
    /// Cuts the last two characters off the base name when it has at least two, then adds a decoded
    /// separator, a letter from A to Z and the original extension. After Z the letter wraps back to
    /// A, so suffixes repeat after 26 calls.
    /// </summary>
    private static string MakeUniqueName(string fileName)
    {
        string extension = Path.GetExtension(fileName);
        string baseName = fileName.Substring(0, fileName.Length - extension.Length);

        char suffix = (char)(65 + suffixCounter);
        suffixCounter++;
        if (suffixCounter > 25)
        {
            suffixCounter = 0;
        }

        return string.Concat(baseName.Length < 2 ? baseName : baseName.Substring(0, baseName.Length - 2), DecodeString("Ë", ""), suffix.ToString(), extension);
    }

    [Obsolete("Kept only for BrainZip import.")]
    public static string MapPath(string path, Dictionary<string, string> renames)
    {
        string[] parts = path.Split('/');
        for (int i = 0; i < parts.Length; i++)
        {
            if (renames.ContainsKey(parts[i]))
            {
                parts[i] = renames[parts[i]];
            }
        }

        return Path.Combine(parts);
    }

    /// <summary>
    /// Tries three steps in order and stops at the first one that changes the length: remove inner
    /// removable characters, then remove droppable characters, then truncate the base name to about
    /// 70 percent. For example, a 9-char base name that neither step changes keeps 6 chars. The
    /// extension is always kept.
    /// </summary>
    private static string ShortenName(string fileName)
    {
        string extension = Path.GetExtension(fileName);
        string baseName = fileName.Substring(0, fileName.Length - extension.Length);
        int length = baseName.Length;
        string shortened = baseName;
        shortened = RemoveInnerChars(shortened);
        if (shortened.Length == length)
        {
            shortened = RemoveDroppableChars(shortened);
            if (shortened.Length == length)
            {
                shortened = shortened.Substring(0, (int)((float)shortened.Length * 0.7f));
            }
        }

        return shortened + extension;
    }

    /// <summary>
    /// Keeps every character not in RemovableChars and also the first character of each word.
    /// afterSeparator starts true, so the first character is always kept, and it is updated only by
    /// characters that were kept.
    /// </summary>
    private static string RemoveInnerChars(string text)
    {
        StringBuilder stringBuilder = new StringBuilder();
        bool afterSeparator = true;
        string source = text;
        for (int i = 0; i < source.Length; i++)
        {
            char ch = source[i];
            if (afterSeparator || RemovableChars.IndexOf(ch) == -1)
            {
                stringBuilder.Append(ch);
                afterSeparator = WordSeparators.IndexOf(ch) != -1;
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Uses the same XOR scheme as the other DecodeString methods, so the same key gives the same
    /// text.
    /// </summary>
    private static string DecodeString(string text, string key)
    {
        char seed = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = (char)(chars[i] ^ (char)(((seed + i * 7) % 255)));
        }

        return new string(chars);
    }

    private static string RemoveDroppableChars(string text)
    {
        StringBuilder stringBuilder = new StringBuilder();
        string source = text;
        for (int i = 0; i < source.Length; i++)
        {
            char ch = source[i];
            if (DroppableChars.IndexOf(ch) == -1)
            {
                stringBuilder.Append(ch);
            }
        }

        return stringBuilder.ToString();
    }
}
