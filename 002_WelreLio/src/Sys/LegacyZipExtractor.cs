/*
 * Extracts zip archives with DotNetZip's ZipFile, passing a custom name encoding, in two ways.
 * ExtractZipToStream walks the entries of a stream and leaves directory creation, output streams
 * and freshness checks to caller delegates. ExtractBrainZip reads a file path and makes three
 * passes over the same entries. The first sanitizes names and shortens paths longer than a limit.
 * The second keeps renaming segments until no file path collides with another file or directory.
 * The third writes to disk with those renames and reports percent progress. One segment-rename
 * dictionary links the passes and is returned, and a static suffix counter is reset before the
 * conflict pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;

namespace WelreLio.Sys;

public static class LegacyZipExtractor {

  /// <summary>
  /// Its name is computed by Unscramble at type initialization; only ExtractBrainZip writes to it.
  /// </summary>
  private static readonly Logging.ILogger Logger = Logging.LoggerFactory.GetLogger(Unscramble("", "è©\u009C\u001FWÍÑ4@É\u0089ÓÌ"));

#region ExtractZipToStream
  [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for fallback in case of an error.")]
  public static void ExtractZipToStream(Stream zipStream, Action<string> createDirectory, Func<string, Stream> openOutput, Func<string, DateTime, bool> isUpToDate, Action<string> log) {
    // Rewinds so ZipFile.Read parses the archive from the start, which requires a seekable stream.
    zipStream.Position = 0;
    // ZipNameEncoding routes entry-name byte conversion through its overridden GetBytes.
    using (ZipFile forRead = ZipFile.Read(zipStream, new ReadOptions {Encoding = LegacyZipExtractor.ZipNameEncoding.Instance})) {
      foreach (ZipEntry entry in forRead)
      {
        // Every delegate below receives the sanitized name, not entry.FileName; a changed name is
        // only logged, never rejected.
        string cleanName = PathSanitizer.Sanitize(entry.FileName, true, true);
        if (cleanName != entry.FileName) {
          log(Unscramble("n&:=9<\u000F\u0003\u0013[ëåüòùÄÀ\u0093Ü¨¤ª¸¼\u0089\u008EÒ", "øµ»Ñ\u0094\u007F") + entry.FileName + Unscramble("\u009C´£¥°ÿ", "") + cleanName + Unscramble("T", "åS[åmIuÙ&v"));
        }
        // Directory entries only reach createDirectory, and file entries are opened only when
        // isUpToDate returns false for the clean name and LastModified, so true skips the entry
        // entirely.
        if (entry.IsDirectory) {
          createDirectory(cleanName);
        }
        else if (!isUpToDate(cleanName, entry.LastModified)) {
          // The stream from openOutput is disposed here, so the caller hands over ownership of it.
          using (Stream outputStream = openOutput(cleanName))
          {
            entry.Extract(outputStream);
          }
        }
      }
    }
  }
#endregion

  [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. Kept only for BrainZip import.")]
  public static Dictionary<string, string> ExtractBrainZip(string zipPath, string targetDirectory, int maxPathLength, Action<int> reportProgress) {
    // Keys are single path segments, not full paths, so a replacement applies to every entry
    // containing that segment anywhere.
    var renames = new Dictionary<string, string>();

    using (var zip = ZipFile.Read(zipPath, new ReadOptions {Encoding = LegacyZipExtractor.ZipNameEncoding.Instance })) {
      var entryCount = zip.Count;
      var extractedCount = 0;

      #region Get and sanitize all entry names (paths), keep a list of replacements
      foreach (var entry in zip) {
        var entryPath = entry.FileName.Replace('\\', '/');
        var sanitizedPath = PathSanitizer.Sanitize(entryPath, true, false);
        if (sanitizedPath != entryPath) {
          // Only the last segment is recorded as a rename at this step, even if sanitizing changed
          // earlier segments too.
          renames[ZipRoutines.GetLastSegment(entryPath)] = ZipRoutines.GetLastSegment(sanitizedPath);
          Logger.Info(Logging.LogMessage.Create(Unscramble("i'9<6=\u000C\u0002\u0014ZèäãóúÅÇ\u0092ß©««»½\u008E\u008FÑ", "\u0002]cxH{¸") + ZipRoutines.GetLastSegment(entryPath) + Unscramble("=SBFQ`", "") + ZipRoutines.GetLastSegment(sanitizedPath) + Unscramble("\u009F", "ï\u001AÁå\\ëbôS")));
        }
        // Drops everything through the second '/', so the limit counts only what follows the first
        // two segments. For example, "a/b/c/d.txt" gives "c/d.txt". With fewer than two slashes
        // the whole path is kept.
        var relativePath = sanitizedPath.Substring(sanitizedPath.IndexOf('/', sanitizedPath.IndexOf('/') + 1) + 1);
        if (relativePath.Length > maxPathLength) {
          // originalSegments stays unmodified so it can serve as the rename keys while segments is
          // edited.
          var originalSegments = relativePath.Split('/');
          var segments = new string[originalSegments.Length];
          Array.Copy(originalSegments, segments, originalSegments.Length);
          for (var index = 0; index < segments.Length; index++) {
            // Applies renames from earlier entries first, so a directory shared by several entries
            // is shortened the same way each time.
            if (renames.ContainsKey(originalSegments[index])) {
              segments[index] = renames[originalSegments[index]];
            }
          }
          relativePath = string.Join(Unscramble("\u008F", "${¢^Ei×Ö\u007F\u001FáÎ*"), segments);
          var previousLength = relativePath.Length;
          // Each round shortens one segment: the first of the longest ones, found by the stable
          // OrderByDescending and IndexOf. Leading dots are trimmed before ShortenName.
          while (previousLength > maxPathLength) {
            var longestSegment =
              segments.OrderByDescending(segment => segment.Length)
                      .First();
            var longestIndex = Array.IndexOf(segments, longestSegment);
            segments[longestIndex] = ShortenName(segments[longestIndex].TrimStart('.'));
            relativePath = string.Join(Unscramble("¢", ""), segments);
            // A round that leaves the joined length unchanged can make no further progress, so
            // this throws with the entry path instead of looping forever.
            if (relativePath.Length == previousLength) {
              throw new Exception(Unscramble("¾\u0094\u0088l+qxNIAA\u001C!/q+7\t\u001F\0\u001Eììô·ûËÃÆÝ©è»¹ý\u0082\u0082\u0086Ã!", "\u000B\u0001L\u0096uÙ") + entryPath);
            }
            previousLength = relativePath.Length;
          }
          for (var index = 0; index < segments.Length; index++) {
            // Records only segments changed by this shortening that are not already mapped to the
            // same value, so each new replacement is logged and stored once.
            if (segments[index] != originalSegments[index] && (!renames.ContainsKey(originalSegments[index]) || renames[originalSegments[index]] != segments[index])) {
              Logger.Info(Logging.LogMessage.Create(Unscramble("SoaghFDXVXf+=7\u0007F\u0016\u0018\u0012áéáôÀÅÊ\u0096", "") + originalSegments[index] + Unscramble("\u0011LPf", "\u0096'N%\u0014M{>") + segments[index]));
              renames[originalSegments[index]] = segments[index];
            }
          }
        }
      }
      #endregion

      // Scans repeat until one full pass finds no conflict, because each rename can create new
      // collisions.
      var hasConflicts = true;
      // Starts the suffix letters of MakeUniqueName again at 'A' for this archive.
      uniqueSuffixIndex = 0;
      while (hasConflicts) {
        hasConflicts = false;
        var filePaths = new HashSet<string>();
        var directoryPaths = new HashSet<string>();
        foreach (var e in zip) {
          var entryPath = e.FileName.Replace('\\', '/');
          // Only entries under a case-insensitive prefix, and with at least three segments, take
          // part in conflict checks.
          if(!entryPath.StartsWith(Unscramble(")?1\u0001\u0018]", "6\u0088\u009AõÝ³´"), StringComparison.InvariantCultureIgnoreCase)) continue;
          var pathParts = entryPath.Split('/');
          if (pathParts.Length < 3) continue;
          // Checks every prefix from three segments up to the full path, so intermediate
          // directories are tested as well. For "a/b/c/d.txt", "a/b/c" is checked as a directory
          // and the full path as a file.
          for (int depth = 3; depth < pathParts.Length + 1; depth++) {
            var partialParts = new string[depth];
            for (int index = 0; index < depth; index++) {
              partialParts[index] = pathParts[index];
            }
            var renamedPath = ReplacePathSegments(string.Join('/', partialParts), renames);
            // A prefix counts as a directory when it is shorter than the full path, or when it is
            // the full path of a directory entry.
            var isDirectory = depth == pathParts.Length && e.IsDirectory || depth < pathParts.Length;
            var isConflict = false;
            // A directory clashes only with a file of the same renamed path, so directories shared
            // by many entries are fine. A file clashes with either a file or a directory.
            if (isDirectory) {
              if (filePaths.Contains(renamedPath)) {
                isConflict = true;
              }
            }
            else {
              if (filePaths.Contains(renamedPath) || directoryPaths.Contains(renamedPath)) {
                isConflict = true;
              }
            }
            if (isConflict) {
              hasConflicts = true;
              var conflictingName = partialParts[partialParts.Length - 1];
              // Uses the conflicting name itself when it is already a rename target and not a key,
              // otherwise its current replacement in renames.
              var uniqueName = MakeUniqueName(renames.ContainsValue(conflictingName) && !renames.ContainsKey(conflictingName) ? conflictingName : renames[conflictingName]);
              Logger.Info(Logging.LogMessage.Create(Unscramble("", "µ®\u001EÔÔEÖfÔ\u0014\\í¹\u0016s") + conflictingName + Unscramble("\u001D0$r", "\u0006»E6î'2â49\u008A") + uniqueName));
              // The scan goes on with stale sets, but hasConflicts forces a fresh pass that
              // re-checks everything with this rename.
              renames[conflictingName] = uniqueName;
            }
            else if (isDirectory) {
              directoryPaths.Add(renamedPath);
            }
            else {
              filePaths.Add(renamedPath);
            }
          }
        }
      }

      #region Write the extracted files to disk and update the progress
      foreach (var e in zip) {
        var entryPath = e.FileName.Replace('\\', '/');
        // Renames are applied only to entries under a case-insensitive prefix; others keep their
        // stored path.
        if (entryPath.StartsWith(Unscramble("Ü¨¤ª¥ò", "/úT<*¼"), true, CultureInfo.InvariantCulture)) {
          entryPath = ReplacePathSegments(entryPath, renames);
        }
        var targetPath = ZipRoutines.CombineWithinDirectory(targetDirectory, entryPath);
        if (e.IsDirectory) {
          Directory.CreateDirectory(targetPath);
        }
        else {
          // Parent directories are created for files too, so extraction does not depend on
          // directory entries coming first.
          Directory.CreateDirectory(Directory.GetParent(targetPath).FullName);
          using (var output = File.Create(targetPath)) {
            e.Extract(output);
          }
        }
        extractedCount++;

        // The double division keeps fractions before rounding. With 3 entries, reports are 33, 67
        // and 100.
        var percent =
          (int) Math.Round(100 * extractedCount / (double) entryCount);
        reportProgress(percent);
      }
      #endregion

      return renames;
    }
  }

  /// <summary>
  /// Replaces the last two characters of the base name (all of it if shorter than two) with an
  /// Unscramble separator and a letter, keeping the extension. Index 0 gives 'A' (65).
  /// </summary>
  private static string MakeUniqueName(string fileName) {
    var extension = Path.GetExtension(fileName);
    var baseName = fileName.Substring(0, fileName.Length -
                                         extension.Length);
    var suffixLetter = (char) (65 + uniqueSuffixIndex);
    uniqueSuffixIndex++;
    // After 'Z' the counter wraps, so the 27th unique name reuses 'A'.
    if (uniqueSuffixIndex > 25)
      uniqueSuffixIndex = 0;
    return (baseName.Length < 2 ? baseName : baseName.Substring(0, baseName.Length - 2)) + Unscramble("\u0014", "") +
           suffixLetter + extension;
  }

  /// <summary>
  /// Splits on '/' and replaces each segment found as a key. Path.Combine rejoins them, so the
  /// result uses the platform separator.
  /// </summary>
  [Obsolete("Kept only for BrainZip import.")]
  public static string ReplacePathSegments(string path,
    Dictionary<string, string> replacements) {
    var segments = path.Split('/');
    for (var index = 0; index < segments.Length; index++) {
      if (replacements.ContainsKey(segments[index]))
        segments[index] = replacements[segments[index]];
    }
    return Path.Combine(segments);
  }

  /// <summary>
  /// Tries three reductions of the base name in order, keeping the first that shortens it:
  /// DropInnerChars, then RemoveStrippableChars, then cutting to 70% rounded down (10 characters
  /// become 7). The extension is kept.
  /// </summary>
  private static string ShortenName(string fileName) {
    var extension = Path.GetExtension(fileName);
    var baseName = fileName.Substring(0, fileName.Length - extension.Length);
    var originalLength = baseName.Length;
    var shortened = baseName;
    shortened = DropInnerChars(shortened);
    if (shortened.Length == originalLength) {
      shortened = RemoveStrippableChars(shortened);
      if (shortened.Length == originalLength)
        shortened = shortened.Substring(0, (int) (shortened.Length * 0.7f));
    }
    return shortened + extension;
  }

  /// <summary>
  /// Inherits UTF-8 decoding unchanged; only GetBytes substitutes one character before encoding.
  /// Instance is shared by both extract methods.
  /// </summary>
  private class ZipNameEncoding : UTF8Encoding {
    public override byte[] GetBytes(string text) {
      text = text.Replace(Unscramble("\u000F", "9£yü\u00A0øé¯ÏÓ6"), Unscramble("Ã", ""));
      return base.GetBytes(text);
    }

    private static string Unscramble(string text, string key) {
      var seed = (char) (key[0] + key[1] + key[2] + key[3]);
      var characters = text.ToCharArray();
      for (var index = 0; index < characters.Length; index++) {
        characters[index] = (char) (characters[index] ^ (seed + index * 7) % 255);
      }
      return new string(characters);
    }

    public static readonly ZipNameEncoding Instance = new ZipNameEncoding();
  }

  /// <summary>
  /// Keeps the first character and any character not in DroppableChars. atWordStart is updated only
  /// by kept characters, so a character right after a WordStartChars member is always kept.
  /// </summary>
  private static string DropInnerChars(string text) {
    var builder = new StringBuilder();
    var atWordStart = true;
    foreach (var character in text) {
      if (atWordStart || DroppableChars.IndexOf(character) == -1) {
        builder.Append(character);
        atWordStart = WordStartChars.IndexOf(character) != -1;
      }
    }
    return builder.ToString();
  }

  /// <summary>
  /// Removes every character found in StrippableChars and keeps the rest in order.
  /// </summary>
  private static string RemoveStrippableChars(string text) {
    var builder = new StringBuilder();
    foreach (var character in text) {
      if (StrippableChars.IndexOf(character) == -1)
        builder.Append(character);
    }
    return builder.ToString();
  }

  /// <summary>
  /// XORs each character with (seed + 7 × index) % 255, the seed being the sum of the first four
  /// key characters. Applying it twice with the same key restores the text.
  /// </summary>
  private static string Unscramble(string text, string key) {
    var seed = (char) (key[0] + key[1] + key[2] + key[3]);
    var characters = text.ToCharArray();
    for (var index = 0; index < characters.Length; index++) {
      characters[index] = (char) (characters[index] ^ (seed + index * 7) % 255);
    }
    return new string(characters);
  }

  /// <summary>
  /// These sets are only searched with IndexOf by DropInnerChars and RemoveStrippableChars.
  /// </summary>
  private static readonly string DroppableChars = Unscramble("mvsN]", "");
  private static readonly string WordStartChars = Unscramble("Zpz|bhR\\J@°ª³ÎÁÿ\u0091\u0096\u0094\u0091é³õ\u009BÁÍÕ©Ø,%=D\tRMK\u0004gpmeA", "");
  private static readonly string StrippableChars = Unscramble("w3\u0018wnfzocy#E+Q]¥Ù¨¿´\u008Aõ\u009AÃÂº÷öçÜÖÐ", "\u00066\u0017Ã'ï©8ýÚ");

  /// <summary>
  /// Static, so the value carries across calls until ExtractBrainZip resets it.
  /// </summary>
  private static int uniqueSuffixIndex = 0;
}
