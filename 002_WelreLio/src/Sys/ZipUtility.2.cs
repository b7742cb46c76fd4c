/*
 * Wraps SharpZipLib to build a zip from a folder tree, to extract archives to a folder or through
 * caller-supplied callbacks, and to inspect archives for total uncompressed size and for entry
 * paths that exceed Windows path limits. Extraction passes from the folder-based Unzip overloads
 * through UnzipStream, which picks SharpZipLib or AlternateUnzipper. With SharpZipLib, a per-entry
 * loop cleans each name with PathCleaner and hands directories, output streams and skip decisions
 * to the callbacks. Errors and periodic progress both go to the onError callback. Smaller helpers
 * compare files byte by byte and choose an unused file name in a folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace WelreLio.Sys
{
    public static class ZipUtility
    {
        public const int CompressionLevel = 6;

        private static readonly Logging.ILogger Logger = Logging.LogManager.GetLogger(DecodeString("", "Å \u0014È·Û\u008Dªh"));

        /// <summary>
        /// Registers code-page encodings, which .NET Core does not supply by default, so entry
        /// names stored in legacy code pages can be decoded.
        /// </summary>
        static ZipUtility()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static string DecodeString(string encoded, string key)
        {
            var seed_ = (char)(key[0] + key[1] +
                                          key[2] + key[3]);
            var chars_ = encoded.ToCharArray();
            for (var i = 0; i < chars_.Length; i++)
                chars_[i] = (char)(chars_[i] ^ ((seed_ + i * 7) % 255));
            return new string(chars_);
        }

        /// <summary>
        /// Rewinds the stream first, so it must be seekable. Each path is measured after the same
        /// PathCleaner cleaning that extraction applies, with the caller's base path length added.
        /// </summary>
        public static List<string> GetTooLongPaths(Stream zipStream, int basePathLength)
        {
            var invalidPaths_ = new List<string>();
            zipStream.Position = 0;
            using (var zip_ = new ZipFile(zipStream))
            {
                foreach (ZipEntry entry_ in zip_)
                {
                    var cleanName_ = PathCleaner.CleanPath(entry_.Name, true, true);
                    var PathLength_ = cleanName_.Length + basePathLength;
                    var IsFolderPath_ = entry_.IsDirectory;
                    // Directories are limited to 248 characters and files to 260, the usual
                    // Windows limits. For example, with basePathLength 200, a file entry cleaned
                    // to 61 characters totals 261 and is reported, while a 48-character folder
                    // totals exactly 248 and is not.
                    if ((IsFolderPath_ && PathLength_ > 248) || (!IsFolderPath_ && PathLength_ > 260))
                    {
                        invalidPaths_.Add(cleanName_);
                    }
                }

                return invalidPaths_;
            }
        }

        /// <summary>
        /// Returns false when either path is null or empty. Paths that are equal ignoring case
        /// return true without touching the disk, even if no such file exists.
        /// </summary>
        public static bool FilesAreEqual(string firstPath, string secondPath)
        {
            if (!string.IsNullOrEmpty(firstPath) && !string.IsNullOrEmpty(secondPath))
            {
                if (firstPath.Equals(secondPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (!File.Exists(firstPath) || !File.Exists(secondPath))
                {
                    return false;
                }

                // Both files are read fully into memory; a length mismatch ends the check before
                // any bytes are compared.
                var fileBytes1_ = File.ReadAllBytes(firstPath);
                var fileBytes2_ = File.ReadAllBytes(secondPath);
                if (fileBytes1_.Length != fileBytes2_.Length)
                {
                    return false;
                }

                for (var i = 0; i < fileBytes1_.Length; i++)
                {
                    if (fileBytes1_[i] != fileBytes2_[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public static string GetLastPathSegment(string path)
        {
            // Splits only on '/'. With no slash, LastIndexOf returns -1, so the whole string comes
            // back; a trailing slash yields an empty string.
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        public static long GetUncompressedSize(string zipPath)
        {
            using (var dataStream_ = File.OpenRead(zipPath))
                return GetUncompressedSize(dataStream_);
        }

        /// <summary>
        /// Rewinds the stream, then sums the Size recorded for every entry, directories included.
        /// </summary>
        public static long GetUncompressedSize(Stream zipStream)
        {
            long sizeUncompressed_ = 0;
            zipStream.Position = 0;
            using (var zip_ = new ZipFile(zipStream))
            {
                foreach (ZipEntry entry_ in zip_)
                {
                    sizeUncompressed_ += entry_.Size;
                }

                return sizeUncompressed_;
            }
        }

        public static void CreateZip(string zipPath, string sourceFolder)
        {
            using FileStream fs_ = File.Create(zipPath);
            using var zipStream_ = new ZipOutputStream(fs_);
            zipStream_.SetLevel(6);
            // Entry names start at this index in each file path. It skips one extra character, the
            // separator after the folder, unless the folder ends with either decoded string. For a
            // six-character folder without such an ending the index is 7, so that folder plus a
            // separator plus a.txt yields the entry name a.txt.
            var startIndex_ = sourceFolder.Length + (sourceFolder.EndsWith(DecodeString("\\", "~\u008D÷û;ö°\r\\")) ||
                                        sourceFolder.EndsWith(DecodeString("©", "íåT^\u009D#\u0090"))
                ? 0
                : 1);
            AddFolderToZip(sourceFolder, zipStream_, startIndex_);
        }

        private static void AddFolderToZip(string folder, ZipOutputStream zipStream, int startIndex)
        {
            // Compress file names in the current folder
            foreach (var file_ in Directory.GetFiles(folder))
            {
                var fi_ = new FileInfo(file_);
                // ZipEntry.CleanName turns the relative file path into a zip entry name,
                // converting backslashes to forward slashes.
                var entry_ = new ZipEntry(ZipEntry.CleanName(file_.Substring(startIndex)))
                {
                    DateTime = fi_.LastWriteTime,
                    Size = fi_.Length
                };
                // Timestamp and size come from the file system before the entry is opened; the
                // contents are then streamed through a 40 KB buffer, and the entry is closed
                // before the next one starts.
                zipStream.PutNextEntry(entry_);

                var buffer_ = new byte[40960];
                using (var fs_ = File.OpenRead(file_))
                    StreamUtils.Copy(fs_, zipStream, buffer_);
                zipStream.CloseEntry();
            }
            // Recursively compress subfolders
            foreach (var folder_ in Directory.GetDirectories(folder))
            {
                // A folder's files are written before its subfolders are visited. The same start
                // index is passed down, so every name stays relative to the root; a folder holding
                // no files produces no entry at all.
                AddFolderToZip(folder_, zipStream, startIndex);
            }
        }

        public static void Unzip(string zipPath, string targetFolder,
            bool skipUpToDateFiles = false)
        {
            // Routes every error and progress message to the logger at error level.
            Unzip(zipPath, targetFolder,
                errorString_ => { Logger.Error(Logging.LogFormat.Format(errorString_, Array.Empty<object>())); },
                skipUpToDateFiles);
        }

        public static void Unzip(string zipPath, string targetFolder,
            Action<string> onError, bool skipUpToDateFiles)
        {
            var IsError_ = false;

            // With MaxRetry_ at 1 the archive is opened at most twice; the loop ends on the first
            // attempt that completes without a ZipException.
            int retry_ = 0, MaxRetry_ = 1;
            while (retry_ <= MaxRetry_)
            {
                try
                {
                    using Stream myStreamIn_ = new FileStream(zipPath, FileMode.Open, FileAccess.Read);
                    // IsError_ selects the unzipper. It is false on the first attempt, which uses
                    // SharpZipLib; after a ZipException it is true, so the second attempt goes
                    // through AlternateUnzipper.
                    UnzipStream(
                        myStreamIn_,
                        dirName_ => { Directory.CreateDirectory(Path.Combine(targetFolder, dirName_)); },
                        entryName_ =>
                        {
                            var runtimePath_ = Path.Combine(targetFolder, entryName_);
                            // Parent folders are created on demand, and FileMode.Create truncates
                            // any existing file.
                            Directory.CreateDirectory(Directory.GetParent(runtimePath_).FullName);
                            return new FileStream(runtimePath_, FileMode.Create);
                        },
                        (entryName_, entryDate_) =>
                        {
                            var SkipAssetFile_ = false;
                            var runtimePath_ = Path.Combine(targetFolder, entryName_);
                            var exists_ = File.Exists(runtimePath_);
                            // An existing file is skipped only when skipping was requested and the
                            // entry is not newer than the file's last write time. Extracted files
                            // are not stamped with the entry date, so that time is whenever the
                            // file was last written.
                            if (skipUpToDateFiles && exists_ &&
                                entryDate_ <= File.GetLastWriteTime(runtimePath_))
                            {
                                SkipAssetFile_ = true;
                            }

                            if (!SkipAssetFile_)
                            {
                                if (exists_)
                                {
                                    var fileInfo_ = new FileInfo(runtimePath_);
                                    // Clears the read-only flag on a file about to be replaced,
                                    // since a read-only file cannot be opened for writing.
                                    fileInfo_.IsReadOnly = false;
                                }
                            }

                            return SkipAssetFile_;
                        },
                        onError, IsError_);
                    break;
                }
                catch (ZipException x)
                {
                    // Only ZipException leads to a retry; any other exception, such as a missing
                    // archive, propagates out of the method.
                    onError(DecodeString("òÙÊ¡¥\u00A0û\u0087\u0091\u0093\u0092\u008Erd{u\u0002]BNW++s.\u000EH\n\u000E\töêñí\u008E\u0087ùÜÐ¯ê£½«\u0094\u0094Ô\u008Epc\u007F\u007F?jHSZ!0\u0016>2\09\u0007\u0013íû¯ÿû\u0084ÛÝÊ³®¬¹¹ÍÊ´\u0080cb~auLD\u000B\u0018", "Èé´J\u0098Ì\u0008") +
                                         x.Message);
                    IsError_ = true;

                    retry_++;
                }
            }

            // retry_ exceeds MaxRetry_ only after both attempts threw ZipException; files written
            // by a failed attempt are left in place.
            if (retry_ > MaxRetry_)
            {
                onError(DecodeString("_\u007FbvV\r[K';1#7\n\u0002S\u001Càáãóù\u0084ÊÔÍ¥µî§¹\u0097\u0098\u0088\u0091n`.buWB\u0011^^*!6:\u0001\u0002P\u001B\u0017çþòèØ\u0086", "9t\u001F="));
            }
        }

        /// <summary>
        /// Always extracts with SharpZipLib, leaving all paths and file handling to the callbacks.
        /// </summary>
        public static void Unzip(Stream zipStream,
            Action<string> createDirectory, Func<string, Stream> openFile,
            Func<string, DateTime, bool> shouldSkipFile, Action<string> onError)
        {
            UnzipStream(zipStream, createDirectory, openFile,
                shouldSkipFile, onError, false);
        }

        private static void UnzipStream(Stream zipStream,
            Action<string> createDirectory, Func<string, Stream> openFile,
            Func<string, DateTime, bool> shouldSkipFile, Action<string> onError, bool useAlternateUnzipper)
        {
            if (!useAlternateUnzipper)
            {
                UnzipWithSharpZipLib(zipStream, createDirectory, openFile,
                    shouldSkipFile, onError);
            }
            else
            {
                AlternateUnzipper.Unzip(zipStream, createDirectory,
                    openFile,
                    shouldSkipFile, onError);
            }
        }

        private static void UnzipWithSharpZipLib(Stream zipStream,
            Action<string> createDirectory, Func<string, Stream> openFile,
            Func<string, DateTime, bool> shouldSkipFile, Action<string> onError)
        {
            // Rewinds the stream, so the caller's stream must be seekable.
            zipStream.Position = 0;
            using (var zip_ = new ZipFile(zipStream))
            {
                var stopwatch_ = Stopwatch.StartNew();
                var UnzipStopWatch_ = Stopwatch.StartNew();

                long n_ = 0;
                var N_ = zip_.Count;
                // An archive with no entries is reported once, and the method returns without
                // calling any other callback.
                if (N_ == 0)
                {
                    if (onError != null)
                    {
                        onError(DecodeString("", "{\u0082\u00827¥+#¶¸0"));
                    }

                    return;
                }

                foreach (ZipEntry entry_ in zip_)
                {
                    var CleanName_ = PathCleaner.CleanPath(entry_.Name, true, true);
                    // A name changed by cleaning is reported, but extraction continues under the
                    // cleaned name, so the callbacks never see the raw entry name.
                    if (CleanName_ != entry_.Name)
                    {
                        if (onError != null)
                        {
                            onError(DecodeString("", "uRò,º\u0017múí") + entry_.Name +
                                              DecodeString("", "ÙjBN\u0002`\\~ùg") + CleanName_ +
                                              DecodeString("\u0018", "káyog9¾Ä\u009CL\rë"));
                        }
                    }

                    if (entry_.IsDirectory)
                    {
                        // createDirectory, openFile and shouldSkipFile must be non-null; only
                        // onError is checked before each use.
                        createDirectory(CleanName_);
                    }
                    else
                    {
                        var SkipAssetFile_ = shouldSkipFile(CleanName_, entry_.DateTime);

                        if (!SkipAssetFile_)
                        {
                            using Stream s_ = openFile(CleanName_);
                            using Stream zippedStream_ = zip_.GetInputStream(entry_);
                            // Both streams are disposed when this block ends, so each output file
                            // is closed before the next entry is read.
                            zippedStream_.CopyTo(s_);
                        }
                    }

                    n_ += 1;
                    // Progress goes through onError at most once a minute. UnzipStopWatch_
                    // measures that interval and restarts after each report, while stopwatch_
                    // keeps the total time.
                    if (onError != null && UnzipStopWatch_.Elapsed > TimeSpan.FromMinutes(1))
                    {
                        // p_ is the share of entries handled so far, and the remaining time is
                        // estimated as total elapsed divided by p_, minus elapsed. For example,
                        // 250 of 1000 entries after 2 minutes gives 25.00 percent, and 8 minus 2
                        // leaves 6 minutes.
                        double p_ = n_ / (double)N_;

                        onError(DecodeString("qEHP07+1|", "Z@AH\u0095z") +
                                          $"{p_ * 100d:N2}" +
                                          DecodeString("=?\u000E", "t°ê\u0008W\nÙ´\u0014·²Ì") +
                                          $"{n_:N0}" + DecodeString("\u0018P m", "¸¬\nÈÊÇ÷ÏÔ\u0010¢\u009D½") +
                                          $"{N_:N0}" + DecodeString("", "") +
                                          $"{stopwatch_.Elapsed / p_ - stopwatch_.Elapsed:c}");
                        UnzipStopWatch_.Restart();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a file name, not a path. It is the given name when nothing by that name exists
        /// in the folder, otherwise the first free numbered variant.
        /// </summary>
        public static string GetUniqueFileName(string folder,
            string fileName)
        {
            var ext_ = Path.GetExtension(fileName);
            int n_ = 0;
            var filenameWOExt_ = Path.GetFileNameWithoutExtension(fileName);
            var path_ = Path.Combine(folder, filenameWOExt_ + ext_);
            string checkfilename_;
            if (File.Exists(path_) || Directory.Exists(path_))
            {
                do
                {
                    n_++;
                    // Tries counters 1, 2, 3 and onward, placing each between two decoded strings
                    // before the extension. A name taken by either a file or a folder counts as
                    // used.
                    checkfilename_ = filenameWOExt_ + DecodeString("º\u0089", "=l¦J\u0091\u009A'}") + $"{n_}" +
                                     DecodeString("Î", "W¨.¹\u0018å$C") + ext_;
                    path_ = Path.Combine(folder, checkfilename_);
                } while (File.Exists(path_) || Directory.Exists(path_));

                return checkfilename_;
            }

            return fileName;
        }
    }
}
