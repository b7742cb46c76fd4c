/*
 * Extracts zip archives through DotNetZip, reading entry names with a customised UTF-8 encoding.
 * ExtractAll sanitizes each entry name and hands directory creation, file creation and skip
 * decisions to caller callbacks. ExtractLegacyArchive works in three passes over the same archive.
 * It builds a segment-rename map from sanitization and length limits, then renames segments until
 * mapped paths stop colliding, then writes every entry under a target directory. It returns the
 * map. Both passes two and three rely on the static distinctNameCounter and the shared rename map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using WelreLio.Sys.Logging;

namespace WelreLio.Logic {
  using FileNameSanitizer = WelreLio.Sys.PathSanitizer;
  using PathHelper = WelreLio.Sys.ZipRoutines;
  public static class LegacyZipExtractor {
    [System.Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for fallback in case of an error.")]
    public static void ExtractAll(Stream zipStream, Action<string> createDirectory, Func<string, Stream> createFile, Func<string, DateTime, bool> skipFile, Action<string> log) {
      // Rewinds the stream because ZipFile.Read starts from the current position.
      zipStream.Position = 0;
      using (var zip = ZipFile.Read(zipStream, new ReadOptions { Encoding = SafeUtf8Encoding.Instance
 })) {
        foreach (var e in zip) {
          string safeFileName = FileNameSanitizer.Sanitize(e.FileName, true, true);
          if (safeFileName != e.FileName)
            log(DecodeString("ýÓÍ¨ª±°\u008E\u0080Î\u009C\u0090hnuxL\u0007H\\P&$05:F", "\u009B»N\n±§¼xêuíH") + e.FileName + DecodeString("3mH\\G\u0016", "(K½á\u0081<c!cQ") + safeFileName + DecodeString("¥", "aP\u0095D"));
          if (e.IsDirectory)
            createDirectory(safeFileName);
          else if (!skipFile(safeFileName, e.LastModified)) {
            // The stream from createFile is disposed right after extraction.
            using (var output = createFile(safeFileName))
              e.Extract(output);
          }
        }
      }
    }
    [System.Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for BrainZip import.")]
    public static Dictionary<string, string> ExtractLegacyArchive(string zipPath, string targetDirectory, int maxPathLength, Action<int> reportProgress) {
      // Maps an original path segment to its replacement. Later passes and MapPath rewrite paths
      // segment by segment from it.
      var mapDirs = new Dictionary<string, string>();
      using (var zip = ZipFile.Read(zipPath, new ReadOptions { Encoding = SafeUtf8Encoding.Instance
 })) {
        var totalEntries = zip.Count;
        int currEntriesCount = 0;
        foreach (var e in zip) {
          string fileName = e.FileName.Replace('\\', '/');
          string safeFileName = FileNameSanitizer.Sanitize(fileName, true, false);
          if (safeFileName != fileName) {
            // Only the last segment is recorded, so every path containing that segment gets the
            // same replacement.
            mapDirs[PathHelper.GetLastSegment(fileName)] = PathHelper.GetLastSegment(safeFileName);
            Log.Info(LogMessage.Create(DecodeString("", "ûmY/z=ã62") + PathHelper.GetLastSegment(fileName) + DecodeString("ì¤³\u0095\u0080Ï", "î©èKÊÒA.Q®") + PathHelper.GetLastSegment(safeFileName) + DecodeString("M", "Ð\u0080¦kT\u0006")));
          }
          // only process file paths with > 2 levels to avoid keeping YYYY_MM or YYYY_MM_DD unchanged
          string levelSizedPath = safeFileName.Substring(safeFileName.IndexOf('/', safeFileName.IndexOf('/') + 1) + 1);
          // Example of the trim above: "a/b/c.txt" leaves "c.txt", and a name with fewer than two
          // slashes is kept whole, since IndexOf returns -1 and Substring(0) follows.
          if (levelSizedPath.Length > maxPathLength) {
            string[] pathParts = levelSizedPath.Split('/');
            string[] newPathParts = new string[pathParts.Length];
            System.Array.Copy(pathParts, newPathParts, pathParts.Length);
            for (int i = 0; i < newPathParts.Length; i++) {
              if (mapDirs.ContainsKey(pathParts[i]))
                newPathParts[i] = mapDirs[pathParts[i]];
            }
            // Existing renames are applied first; the length check then measures the segments
            // without separators.
            levelSizedPath = string.Join("", newPathParts);
            var safelen = levelSizedPath.Length;
            // Shortens the currently longest segment until the joined length fits.
            while (safelen > maxPathLength) {
              string longest = newPathParts.OrderByDescending(part => part.Length).First();
              int idx = System.Array.IndexOf(newPathParts, longest);
              newPathParts[idx] = ShortenName(newPathParts[idx].TrimStart('.'));
              levelSizedPath = string.Join(DecodeString("M", "íOdÀ>â\u0001"), newPathParts);
              // If shortening no longer changes the length, the loop stops with an exception
              // instead of spinning forever.
              if (levelSizedPath.Length == safelen)
                throw new Exception(DecodeString("ÀöêÍ\u008CÐÛ¯¦\u00A0¢ý\u0086\u008EÒ\u008Aig}bxJNV\u0019%)! ;\u000BJ\u0005\u0017_àäà¡\u0082", "¾\u00189\u0080") + fileName);
              else
                safelen = levelSizedPath.Length;
            }
            // Records each segment changed here so that other entries sharing it are renamed the
            // same way.
            for (int i = 0; i < newPathParts.Length; i++) {
              if (newPathParts[i] != pathParts[i]) {
                if (!mapDirs.ContainsKey(pathParts[i]) || mapDirs[pathParts[i]] != newPathParts[i]) {
                  Log.Info(LogMessage.Create(DecodeString("5\u0005\u001B\töìþþðÂ\u008CÕÓ\u00AD\u00ADà°²\u0088\u008F\u0097\u008Boibs=", "\u0093\u001Bµ\u0002>[") + pathParts[i] + DecodeString("ú\u0095\u0087Ï", "Ë\u0088U1³\u000F`ÛX?") + newPathParts[i]));
                  mapDirs[pathParts[i]] = newPathParts[i];
                }
              }
            }
          }
        }
        var start = true;
        distinctNameCounter = 0; // Reset just in case this were ran more than once.
        // Repeats the collision scan until a full pass makes no rename. Each rename can create a
        // new clash, and the sets are rebuilt from scratch every pass.
        while (start) {
          start = false;
          var additional = false;
          var existingKeysInvalidPath = new HashSet<string>();
          var existingKeysValidPath = new HashSet<string>();
          foreach (ZipEntry e in zip) {
            string fileName = e.FileName.Replace('\\', '/');
            if (fileName.StartsWith(DecodeString("ÅÃÝÝÌé", "p\u000B\u000F\u0019YWqS)"), StringComparison.InvariantCultureIgnoreCase)) {
              String[] fileNameParts = fileName.Split('/');
              // Entries with fewer than three segments are not checked for collisions.
              if (fileNameParts.Length < 3)
                continue;
              // The parts that make up what would be directory structure (as inside zips they are all flattened)
              for (int i = 3; i < fileNameParts.Length + 1; i++) {
                var pathArray = new string[i];
                for (int j = 0; j < i; j++) {
                  pathArray[j] = fileNameParts[j];
                }
                string dirName = MapPath(string.Join('/', pathArray), mapDirs);
                // isFile is true for every proper prefix and for the full path of a directory
                // entry. It is false only for a file entry's full path.
                var isFile = i == fileNameParts.Length && e.IsDirectory || i < fileNameParts.Length;
                var skip = false;
                // Prefixes of the first kind clash only with a file's full path. File paths clash
                // with any path already seen, including a second file mapping to the same place.
                if (isFile) {
                  if (existingKeysInvalidPath.Contains(dirName))
                    skip = true;
                }
                else if (existingKeysInvalidPath.Contains(dirName) || existingKeysValidPath.Contains(dirName))
                  skip = true;
                if (skip) {
                  additional = true;
                  string key = pathArray[pathArray.Length - 1];
                  // Starts from the segment itself when it is already a replacement value.
                  // Otherwise it starts from its current mapping.
                  string value = MakeDistinctName(mapDirs.ContainsValue(key) && !mapDirs.ContainsKey(key) ? key : mapDirs[key]);
                  Log.Info(LogMessage.Create(DecodeString("\u0010.0\u000F\t\u001D\u0015å©öþòÀ\u0083ÕÕ\u00AD¬ª¤³\u0085\u0086\u0097ÙbgcztWB]W`%7u?\u000B\u000B\u001F\u001F\u0016èê´", "") + key + DecodeString("S\u000Eî¨", "H~#\u0089KmL") + value));
                  mapDirs[key] = value; // Keep this one in mind, we'll keep checking incase we generate a colliding key and also skip that one.
                }
                else if (isFile)
                  existingKeysValidPath.Add(dirName);
                else
                  existingKeysInvalidPath.Add(dirName);
              }
            }
          }
          start = additional;
        }
        foreach (var e in zip) {
          string fileName = e.FileName.Replace('\\', '/');
          // Only entries under the same prefix as in the collision pass are remapped; the rest
          // keep their raw names.
          if (fileName.StartsWith(DecodeString("Ü¨¤ª¥ò", ""), true, CultureInfo.InvariantCulture))
            fileName = MapPath(fileName, mapDirs);
          string targetName = Sys.ZipRoutines.CombineWithinDirectory(targetDirectory, fileName);
          if (e.IsDirectory)
            Directory.CreateDirectory(targetName);
          else {
            // Creates the parent first, because a file entry can appear before, or without, its
            // directory entry.
            Directory.CreateDirectory(Directory.GetParent(targetName).FullName);
            using (FileStream fs = File.Create(targetName))
              e.Extract(fs);
          }
          currEntriesCount++;
          // Rounded percent of entries done: with 3 entries, progress reports 33, 67, 100.
          int progress = (int)System.Math.Round((double)(100 * currEntriesCount) / totalEntries);
          reportProgress(progress);
        }
      }
      return mapDirs;
    }
    private static readonly ILogger Log = LoggerFactory.GetLogger(DecodeString("ÒåñÙÐÈÙÙ\u0090\u0096µ\u00A0ô\u00AD\u008D\u0088\u0097\u009E|JzvD}[_Q-?+", "\u0089ã{\u009D4<ûG"));
    /// <summary>
    /// Shared by all calls. It supplies the suffix letter for MakeDistinctName and cycles through
    /// 26 values.
    /// </summary>
    private static int distinctNameCounter = 0;
    private static string MakeDistinctName(string name) {
      string ext = System.IO.Path.GetExtension(name);
      string namePart = name.Substring(0, name.Length - ext.Length);
      // 65 is 'A', so the suffix runs A to Z and wraps back to A after Z.
      char chr = (char)(65 + distinctNameCounter);
      distinctNameCounter++;
      if (distinctNameCounter > 25)
        distinctNameCounter = 0;
      // Drops the last two characters of the name part, unless it is shorter than two, then adds a
      // fixed separator, the letter and the extension. For example, counter 0 turns "report.pdf"
      // into "repo", the separator, "A", then ".pdf".
      return (namePart.Length < 2 ? namePart : namePart.Substring(0, namePart.Length - 2)) + DecodeString("¬", "jld¸\u0015ò75|à×WM©\u008F") + chr.ToString() + ext;
    }
    private static readonly string AbbreviatedChars = DecodeString("¨µ¾±\u0090", "Z;ïD4¸\u001CTZ");
    private static readonly string WordSeparatorChars = DecodeString(">T^@N´¾¸®¤\u0094\u0086\u008Fâ\u009D\u009BõòðÍÅ\u008FÙ@$*0B\u0005\0\u0019\u0011`m6)'XKLIA¥", "\u008Cz/(ó.");
    private static readonly string StrippableChars = DecodeString("", "Ç\u0090VÇ'ûÇ\u0019\u001CëB¢h");
    [System.Obsolete("Kept only for BrainZip import.")]
    public static string MapPath(string path, Dictionary<string, string> mapping) {
      String[] localDirs = path.Split('/');
      for (int j = 0; j < localDirs.Length; j++) {
        if (mapping.ContainsKey(localDirs[j]))
          localDirs[j] = mapping[localDirs[j]];
      }
      return System.IO.Path.Combine(localDirs);
    }
    /// <summary>
    /// Tries progressively harsher steps on the name without its extension, moving on only when a
    /// step removes nothing. The last step keeps 70%, truncated, so a 10-char name becomes 7.
    /// </summary>
    private static string ShortenName(string name) {
      string ext = System.IO.Path.GetExtension(name);
      string namePart = name.Substring(0, name.Length - ext.Length);
      int oriLen = namePart.Length;
      string newName = namePart;
      newName = AbbreviateWords(newName);
      if (newName.Length == oriLen) {
        newName = RemoveStrippableChars(newName);
        if (newName.Length == oriLen)
          newName = newName.Substring(0, (int)(newName.Length * 0.7f));
      }
      return newName + ext;
    }
    private static string DecodeString(string value, string key) {
      char seed = (char)(key[0] + key[1] + key[2] + key[3]);
      char[] chars = value.ToCharArray();
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
      }
      return new string(chars);
    }
    private static string AbbreviateWords(string text) {
      StringBuilder sb = new StringBuilder();
      // dash starts true so the first character is always kept. After that, a character in
      // AbbreviatedChars is kept only right after a separator character.
      bool dash = true;
      foreach (char c in text) {
        if (dash || AbbreviatedChars.IndexOf(c) == -1) {
          sb.Append(c);
          dash = !(WordSeparatorChars.IndexOf(c) == -1);
        }
      }
      return sb.ToString();
    }
    private static string RemoveStrippableChars(string text) {
      StringBuilder sb = new StringBuilder();
      foreach (char c in text) {
        if (StrippableChars.IndexOf(c) == -1) {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }
    private class SafeUtf8Encoding : UTF8Encoding {
      /// <summary>
      /// Only this GetBytes overload is changed; other encode and decode overloads behave as plain
      /// UTF-8.
      /// </summary>
      public override byte[] GetBytes(string text) {
        // handle cut-off emojis (https://www.compart.com/en/unicode/U+D83D)
        text = text.Replace(DecodeString("d", ""), DecodeString("s", "gàô\u001FGº\u009A"));
        return base.GetBytes(text);
      }
      private static string DecodeString(string value, string key) {
        char seed = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] chars = value.ToCharArray();
        for (int i = 0; i < chars.Length; i++) {
          chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
        }
        return new string(chars);
      }
      public SafeUtf8Encoding() {
      }
      /// <summary>
      /// One shared instance is passed to every ZipFile.Read call in this class.
      /// </summary>
      public static readonly LegacyZipExtractor.SafeUtf8Encoding Instance = new LegacyZipExtractor.SafeUtf8Encoding();
    }
  }
}
