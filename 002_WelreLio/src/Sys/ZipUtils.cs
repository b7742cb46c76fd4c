/*
 * Packs, inspects and unpacks ZIP archives with SharpZipLib. Every extraction goes through
 * ExtractCore, which takes callbacks to create directories, open output streams and decide whether
 * to skip a file, so one entry loop serves both disk targets and targets the caller defines. The
 * path-based Extract opens the file again and retries once through BrainCom.ZipHelper when
 * SharpZipLib throws ZipException. The SharpZipLib readers set the stream back to position 0
 * first, so a stream that has already been read can be passed in.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WelreLio.Sys {
	public static partial class ZipUtils {
		/// <summary>
		/// Used only by the Extract overloads that take no log callback from the caller.
		/// </summary>
		private readonly static Logging.ILogger _logger = Logging.LoggerFactory.GetLogger(nameof(ZipUtils));
		public const int DefaultCompressionLevel = 6;

		/// <summary>
		/// Runs once, before any member of ZipUtils is first used, so entry-name encodings from
		/// legacy code pages can be found whenever an archive is opened.
		/// </summary>
		static ZipUtils(){
			// для того что бы работа с кодировкой которая не UTF8
			// https://learn.microsoft.com/en-us/dotnet/api/system.text.codepagesencodingprovider.instance
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// Returns the sanitized entry paths that would be too long once joined to a target of
		/// targetPathLength characters. For example, with a target of 200 characters, a file entry
		/// of 61 characters gives 261 and is reported, while a 60-character file entry gives 260
		/// and is not.
		/// </summary>
		public static List<string> GetTooLongPaths(Stream zipStream, int targetPathLength) {
			var result = new List<string>();

			zipStream.Position = 0;
			using (var zipFile = new ZipFile(zipStream)) {
				foreach (ZipEntry entry in zipFile) {
					var localPath = PathSanitizer.Sanitize(entry.Name, true, true);
					var fullLength = localPath.Length + targetPathLength;
					// && binds tighter than ||, so this reads as (directory and over 248) or (file
					// and over 260).
					if (entry.IsDirectory && fullLength > 248 || !entry.IsDirectory && fullLength > 260) {
						result.Add(localPath);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Same path text, ignoring case, returns true without touching the disk, even if the file
		/// does not exist. Otherwise both files are read fully into memory and compared byte by
		/// byte.
		/// </summary>
		public static bool FilesEqual(string firstPath, string secondPath) {
			if (string.IsNullOrEmpty(firstPath) || string.IsNullOrEmpty(secondPath)) return false;
			if (firstPath.Equals(secondPath, StringComparison.OrdinalIgnoreCase)) return true;
			if (!File.Exists(firstPath) || !File.Exists(secondPath)) return false;

			var firstBytes = File.ReadAllBytes(firstPath);
			var secondBytes = File.ReadAllBytes(secondPath);
			if (firstBytes.Length != secondBytes.Length) return false;

			for (int i = 0; i < firstBytes.Length; i++)
				if (firstBytes[i] != secondBytes[i]) return false;

			return true;
		}

		/// <summary>
		/// Extracts filename from entry path
		/// </summary>
		/// <param name="entryPath"></param>
		/// <returns></returns>
		public static string GetEntryFileName(string entryPath) {
			// With no '/', LastIndexOf gives -1, so the whole string comes back. "a/b/c.txt" gives
			// "c.txt", and a trailing slash gives an empty string.
			return entryPath.Substring(entryPath.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// XORs each character with (seed + 7*i) % 255, where seed is the sum of the first four key
		/// characters, cut to a char.
		/// </summary>
		private static string DecodeString(string data, string key) {
			var seed = (char)(key[0] + key[1] + key[2] + key[3]);
			var chars = data.ToCharArray();
			for (int i = 0; i < chars.Length; i++) chars[i] = (char)(((uint)chars[i]) ^ (((seed + i * 7) % 255)));
			return new string(chars);
		}

		public static long GetUncompressedSize(string zipPath) {
			using (var zipStream = File.OpenRead(zipPath)) {
				return GetUncompressedSize(zipStream);
			}
		}

		/// <summary>
		/// Adds up each entry's recorded uncompressed Size without decompressing any data.
		/// </summary>
		public static long GetUncompressedSize(Stream zipStream) {
			long totalSize = 0;
			zipStream.Position = 0;
			using (var zipFile = new ZipFile(zipStream)) {
				foreach (ZipEntry entry in zipFile) {
					totalSize += entry.Size;
				}
				return totalSize;
			}
		}

		public static void CreateZip(string zipPath, string sourceDir) {
			// File.Create overwrites an existing archive at zipPath.
			using (var fileStream = File.Create(zipPath)) {
				using (var zipOutput = new ZipOutputStream(fileStream)) {
					zipOutput.SetLevel(6);
					// rootLength is how many leading characters are cut from each file path to
					// make entry names relative. If sourceDir ends with neither checked suffix,
					// one more character is cut, so for a 6-character sourceDir the names start at
					// index 7.
					int rootLength = sourceDir.Length + (
						sourceDir.EndsWith(DecodeString("E", "")) || sourceDir.EndsWith(DecodeString("»", "»¶\u0082\u009F°¬"))
							? 0
							: 1
					);

					AddDirectory(sourceDir, zipOutput, rootLength);
				}
			}
		}

		/// <summary>
		/// Goes depth first, writing a directory's files before it descends into its
		/// subdirectories. Empty directories add no entry. CleanName turns backslashes into forward
		/// slashes.
		/// </summary>
		private static void AddDirectory(string directory, ZipOutputStream zipOutput, int rootLength) {
			foreach (string filePath in Directory.GetFiles(directory)) {
				var fileInfo = new FileInfo(filePath);
				var entry = new ZipEntry(ZipEntry.CleanName(filePath.Substring(rootLength))) {
					// Setting Size before PutNextEntry lets the entry header carry the length.
					DateTime = fileInfo.LastWriteTime,
					Size = fileInfo.Length
				};
				zipOutput.PutNextEntry(entry);

				var buffer = new byte[4096 * 10];
				using (var fileStream = File.OpenRead(filePath)) {
					StreamUtils.Copy(fileStream, zipOutput, buffer);
				}
				zipOutput.CloseEntry();
			}

			// and all sub directories
			foreach (string subDirectory in Directory.GetDirectories(directory)) {
				AddDirectory(subDirectory, zipOutput, rootLength);
			}

		}

		public static void Extract(string zipPath, string targetDir, bool skipUpToDate = false) {
			Extract(zipPath, targetDir
			, message => { _logger.Info(Logging.LogMessage.Create(message)); }
			, skipUpToDate
			);
		}

		/// <summary>
		/// attempt 0 uses SharpZipLib. A ZipException there turns on useFallback, and attempt 1
		/// uses BrainCom.ZipHelper. Other exception types propagate at once. Files written by a
		/// failed first attempt stay in targetDir.
		/// </summary>
		public static void Extract(string zipPath, string targetDir, Action<string>? log, bool skipUpToDate) {
			var useFallback = false;
			var attempt = 0;
			for (; attempt <= 1; attempt++) {
				try {
					using (Stream zipStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read)) {
						ExtractCore(
							zipStream
							, (directoryName) => {
								Directory.CreateDirectory(Path.Combine(targetDir, directoryName));
							}
							, (fileName) => {
								var outPath = Path.Combine(targetDir, fileName);
								Directory.CreateDirectory(Directory.GetParent(outPath).FullName);
								return new FileStream(outPath, FileMode.Create);
							}
							, (fileName, entryTime) => {
								bool skip = false;
								var outPath = Path.Combine(targetDir, fileName);
								var exists = File.Exists(outPath);
								if (skipUpToDate && exists) {
									// A file is skipped only when the archive entry is not newer
									// than the file already on disk.
									if (entryTime <= File.GetLastWriteTime(outPath)) {
										skip = true;
									}
								}
								if (!skip) {
									if (exists) {
										FileInfo? fileInfo = new FileInfo(outPath);
										// The read-only flag is cleared so the FileMode.Create
										// open can overwrite the file.
										fileInfo.IsReadOnly = false;
									}
								}
								return skip;
							}
							, log
							, useFallback
						);
					}
					// On success the loop ends before attempt is incremented, so attempt stays 0
					// or 1.
					break;
				} catch (ZipException ex) {
					log?.Invoke(DecodeString("Ãæûòô×\u008AÔÀÜ£½\u00A0²\u008D\u0087Ð\u0083\u008C\u007Fdz|\u0002]_\u0017[=8!;\u0002\u001CAV*íçþ¹ÒÂÚÇÅã¿¢±±\u0081Í¸\u009EdkraYOAQn6 <$~\u000C\nS\nîûüÿÿÈÎ\u009C\u0099\u0085¿\u00AD°¬\u0097\u0083\u009E\u0096:'", "cz»æÑ\u0013p«SJC") + ex.Message);
					useFallback = true;
					continue;
				}
			}
			// attempt reaches 2 only after both attempts threw ZipException.
			if (attempt > 1) log?.Invoke(DecodeString("\u0014&5?-D\u0004\u0002\u001CòæúüóÍ\u008A×ÙÖª¨°û\u0083\u008F\u0084\u0092\u008C&\u007FqoPPYYYe;:.\tH\t\u0017\u0011èéóúË\u0087ÂÜÞ±«£¡ñ", ""));
		}

		/// <summary>
		/// This stream overload never uses the fallback reader.
		/// </summary>
		public static void Extract(Stream zipStream, Action<string> createDirectory, Func<string, Stream> openFile, Func<string, DateTime, bool> skipFile, Action<string>? log) {
			ExtractCore(zipStream, createDirectory, openFile, skipFile, log, false);
		}

		public static void Extract(Stream zipStream, string targetDir) {
			Extract(zipStream,
				directoryName => {
					Directory.CreateDirectory(Path.Combine(targetDir, directoryName));
				},
				fileName => {
					var outPath = Path.Combine(targetDir, fileName);
					Directory.CreateDirectory(Path.GetDirectoryName(outPath));
					return File.Create(outPath);
				},
				(fileName, entryTime) => {
					// Never skips anything, and File.Create overwrites existing files.
					return false;
				}
				, message => { _logger.Debug(Logging.LogMessage.Create(message)); }
			);
		}

		private static void ExtractCore(Stream zipStream, Action<string> createDirectory, Func<string, Stream> openFile, Func<string, DateTime, bool> skipFile, Action<string>? log, bool useFallback) {
			if (!useFallback) ExtractEntries(zipStream, createDirectory, openFile, skipFile, log);
			else BrainCom.ZipHelper.ExtractZip(zipStream, createDirectory, openFile, skipFile, log);
		}

		/// <summary>
		/// If the archive has no entries, it logs a message and returns before the loop.
		/// </summary>
		private static void ExtractEntries(Stream zipStream, Action<string> createDirectory, Func<string, Stream> openFile, Func<string, DateTime, bool> skipFile, Action<string>? log) {
			zipStream.Position = 0;
			using (var zipFile = new ZipFile(zipStream)) {
				var reportTimer = System.Diagnostics.Stopwatch.StartNew();
				var totalTimer = System.Diagnostics.Stopwatch.StartNew();
				long processed = 0;
				long toProcess = zipFile.Count;
				if (toProcess == 0) {
					log?.Invoke(DecodeString("úÎÞ\u0095Úª¦´ø¼\u0089\u0083\u0080\u009Ajdb8qI\rQU6;92-K", "\u0014äx/\u0081U@uÓñ¹T\u000B"));
					return;
				}

				foreach (ZipEntry entry in zipFile) {
					var localName = PathSanitizer.Sanitize(entry.Name, true, true);
					// Logs only when PathSanitizer changed the entry name. The sanitized name is
					// what gets written.
					if (localName != entry.Name) log?.Invoke(DecodeString("÷ÉÃÖ\u00A0«¦¸ºÄ\u0082\u009E\u0095donz=BB^\\.&#0|", "¨\u0014\"Æ±¸") + entry.Name + DecodeString("J\u0006\u0011\u000Bî\u00AD", "\"Ã%_¯´£QôÉ\u009Fò") + localName + DecodeString("Ö", ""));

					if (entry.IsDirectory) createDirectory(localName);
					else if (!skipFile(localName, entry.DateTime)) {
						using (Stream outStream = openFile(localName)) {
							using (Stream inStream = zipFile.GetInputStream(entry)) {
								inStream.CopyTo(outStream);
							}
						}
					}

					// Directories and skipped entries count toward progress as well.
					processed++;

					// Reports at most about once a minute. The remaining time is elapsed/progress
					// − elapsed: 25% done after 2 minutes gives 8 − 2 = 6 minutes.
					if (reportTimer.Elapsed > TimeSpan.FromMinutes(1)) {
						var progress = (double)processed / (double)toProcess;
						log?.Invoke(
							DecodeString("", "¤\u001A.ÙÇ©A£") + $"{progress * 100:N2}" + DecodeString("hts", "") + $"{processed:N0}" +
							DecodeString("\u0015S%j", "\u009A9cýrsÀM«\u000FlÖ") + $"{toProcess:N0}" + DecodeString("", "\n§\u0084¤\u001BÀ") + $"{totalTimer.Elapsed / progress - totalTimer.Elapsed:c}"
						);
						reportTimer.Restart();
					}
				}
			}
		}

		/// <summary>
		/// Returns name unchanged if no file or directory has that path. Otherwise it puts a
		/// counter, starting at 1, between two fixed pieces before the extension, and raises it
		/// until the path is free. For "a.txt" it tries "a" + piece + "1" + piece + ".txt" first.
		/// </summary>
		public static string GetUniqueName(string directory, string name) {
			string extension = Path.GetExtension(name); //to cut off it. if dir does not have
			string baseName = Path.GetFileNameWithoutExtension(name);

			var fullPath = Path.Combine(directory, baseName + extension);
			if (File.Exists(fullPath) || Directory.Exists(fullPath)) {
				int counter = 0;
				string uniqueName;
				do {
					counter++;
					uniqueName = baseName + DecodeString("\u0017\u0016", "ò\u0001`âá") + $"{counter}" + DecodeString("Ï", "ýæR¯a") + extension;
					fullPath = Path.Combine(directory, uniqueName);
				} while (File.Exists(fullPath) || Directory.Exists(fullPath));
				return uniqueName;
			} else return name;
		}
	}
}
