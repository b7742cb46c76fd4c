/*
 * Zip helpers built on SharpZipLib pack a folder tree, extract archives through callbacks, and
 * measure or check entries and files. The path-based Extract overloads map entry names under a
 * target folder through GetEntryPath. They then funnel into ExtractCore, which picks the
 * SharpZipLib reader or the BrainCom fallback. The file-path Extract retries once with the
 * fallback after a ZipException. Every method that opens a ZipFile on a stream first rewinds it to
 * position zero.
 */
namespace WelreLio.__x__x_xx_xx_xx___x__x_;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using WelreLio.Sys.Logging;


public static class ZipTools
{
	private static readonly ILogger Log;

	public const int CompressionLevel = 6;

	static ZipTools()
	{
		Log = LoggerFactory.GetLogger(Decode("", "\u0096×Ü\" ½Ð"));

		// Makes code-page encodings available to Encoding.GetEncoding, which .NET Core lacks by
		// default; the static constructor runs before any member is used.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
	}

	private static string Decode(string text, string key)
	{
		char seed = (char)((key[0] + key[1] + key[2] + key[3]));
		char[] chars = text.ToCharArray();
		for(int i = 0; i < chars.Length; i++)
		{
			chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
		}

		return new string(chars);
	}

	public static List<string> GetTooLongEntryPaths(Stream zipStream, int targetPathLength)
	{
		List<string> paths = new();

		zipStream.Position = 0;

		using(ZipFile zip = new(zipStream))
		{
			foreach(ZipEntry entry in zip)
			{
				string name = WelreLio.Sys.PathSanitizer.Sanitize(entry.Name, true, true);

				int length = name.Length + targetPathLength;

				bool isDirectory = entry.IsDirectory;

				// Windows path limits apply: 248 characters for directories and 260 for files. For
				// example, a target length of 200 plus a 61-character file name gives 261, so the
				// name is reported.
				if(isDirectory && length > 248 || !isDirectory && length > 260)
				{
					paths.Add(name);
				}
			}

			return paths;
		}
	}

	public static bool FilesAreEqual(string firstPath, string secondPath)
	{
		// Null or empty paths are unequal, and identical paths (ignoring case) are equal without
		// reading. Otherwise both files are loaded whole and compared by length, then byte by
		// byte.
		if(!string.IsNullOrEmpty(firstPath) && !string.IsNullOrEmpty(secondPath))
		{
			if(firstPath.Equals(secondPath, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if(!File.Exists(firstPath) || !File.Exists(secondPath))
			{
				return false;
			}

			byte[] first = File.ReadAllBytes(firstPath);
			byte[] second = File.ReadAllBytes(secondPath);

			if(first.Length != second.Length)
			{
				return false;
			}

			for(int i = 0; i < first.Length; i++)
			{
				if(first[i] != second[i])
				{
					return false;
				}
			}

			return true;
		}

		return false;
	}

	public static string GetLastUrlSegment(string url)
	{
		// With no '/', LastIndexOf returns -1 and the whole string comes back; a trailing '/'
		// yields an empty string.
		return url.Substring(url.LastIndexOf('/') + 1);
	}

	public static long GetUncompressedSize(string zipPath)
	{
		using(FileStream stream = File.OpenRead(zipPath))
		{
			return GetUncompressedSize(stream);
		}
	}

	public static long GetUncompressedSize(Stream zipStream)
	{
		long size = 0L;

		zipStream.Position = 0;

		using(ZipFile zip = new(zipStream))
		{
			foreach(ZipEntry entry in zip)
			{
				size += entry.Size;
			}

			return size;
		}
	}

	public static void CreateZip(string zipPath, string folder)
	{
		using(FileStream file = File.Create(zipPath))
		{
			using(ZipOutputStream zip = new(file))
			{
				zip.SetLevel(CompressionLevel);
				// Offset is where relative entry names begin: the folder length, plus one unless
				// the folder ends with either Decode result. For example, a 7-character folder
				// that ends with neither gives 8, which also strips the following character.
				int offset = folder.Length + (folder.EndsWith(Decode("!", "K¦\u000B\u0080Ö«¾É!\u008EVã\u001BÏ\u0084")) || folder.EndsWith(Decode("{", "\u008F\u0096\n$þk\u000BïO")) ? 0 : 1);

				AddFolder(folder, zip, offset);
			}
		}
	}

	private static void AddFolder(string folder, ZipOutputStream zip, int offset)
	{
		foreach(string file in Directory.GetFiles(folder))
		{
			FileInfo info = new(file);

			// CleanName turns the relative remainder into an entry name, stamped with the file's
			// last write time and length.
			ZipEntry entry = new(ZipEntry.CleanName(file.Substring(offset)))
			{
				DateTime = info.LastWriteTime,

				Size = info.Length
			};

			// ZipOutputStream writes one entry at a time, so each entry is opened, filled through
			// a 40 KB buffer and closed before the next.
			zip.PutNextEntry(entry);

			byte[] buffer = new byte[40 * 1024];

			using(FileStream source = File.OpenRead(file))
			{
				StreamUtils.Copy(source, zip, buffer);
			}

			zip.CloseEntry();
		}

		// Files come before subfolders, and only files get entries, so empty folders vanish from
		// the archive.
		foreach(string subFolder in Directory.GetDirectories(folder))
		{
			AddFolder(subFolder, zip, offset);
		}
	}

	public static void Extract(string zipPath, string targetFolder, bool skipNewer = false)
	{
		Extract(zipPath, targetFolder,

		message =>
		{
			Log.Info(LogMessage.Create(message), 127);
		},

		skipNewer);
	}

	public static void Extract(string zipPath, string targetFolder, Action<string> onMessage, bool skipNewer)
	{
		bool useFallback = false;

		int attempts = 0;
		int maxRetries = 1;

		// At most maxRetries + 1 = 2 passes run: the SharpZipLib reader first, then the fallback
		// after any ZipException. That includes the one GetEntryPath throws for an entry outside
		// the target folder. Other exceptions propagate.
		while(attempts <= maxRetries)
		{
			try
			{
				using(Stream stream = new FileStream(zipPath, FileMode.Open, FileAccess.Read))
				{
					ExtractCore(stream, directory =>
					{
						Directory.CreateDirectory(GetEntryPath(targetFolder, directory));
					},

					entryName =>
					{
						string path = GetEntryPath(targetFolder, entryName);

						Directory.CreateDirectory(Directory.GetParent(path).FullName);

						// FileMode.Create overwrites an existing file. In ExtractEntries, the skip
						// callback runs first and has already cleared its read-only flag.
						return new FileStream(path, FileMode.Create);
					},

					(entryName, entryTime) =>
					{
						bool skip = false;

						string path = GetEntryPath(targetFolder, entryName);

						if(System.IO.File.Exists(path))
						{
							// An existing file is kept only when skipNewer is set and the entry is
							// no newer; e.g. an entry from 10:00 against a file written at 10:05
							// is skipped.
							if((skipNewer && (entryTime <= System.IO.File.GetLastWriteTime(path))))
							{
								skip = true;
							}
						}

						if(!skip)
						{
							if(System.IO.File.Exists(path))
							{
								System.IO.FileInfo info = new(path);
								info.IsReadOnly = false;
							}
						}

						return skip;
					},
					onMessage, useFallback
					);

					// On success the loop ends with attempts at most 1, so the final message is
					// not sent.
					break;
				}
			}
			catch(ZipException ex)
			{
				onMessage(
					Decode("¯\u0092\u008Fead7{]OVJ5! 8}\u0010\u0019\u000B\u0010îà®áó\u0083ÏÉÌÍ§®\u00A0õÂ¾\u0099\u009B\u0092&\u007FqoPP\u0010BM,\"4z-\r\u0008\u0017\u001EýÍûõÅòÚÜÐ°ê¸¾ÿ\u0096\u0082\u0087\u0088jh}}1\u0006hLX'9$>1\u000BVS", "\u009B²h6õ\u001FTîë_®") + ex.Message);

				useFallback = true;


				attempts++;
			}
		}

		if(attempts > maxRetries)
		{
			onMessage(Decode("\r1\u001C\u0004\u0004[íùõåÿÑÅÜÔá®®¿±\u0081\u008FÒ\u0098g|jd=VNFK9. 2|\u0014\u0003\u0005\u0010_àìø÷ÀÈÓÜ\u009E©¥±¨\u0080\u009A\u0096Ø", ""));
		}
	}

	public static void Extract(Stream zipStream,
	Action<string> createDirectory, Func<string, Stream> createFile, Func<string, DateTime, bool> shouldSkip, Action<string> onMessage) => ExtractCore(zipStream, createDirectory, createFile, shouldSkip, onMessage, false);



	public static void Extract(Stream zipStream, string targetFolder)
	{
		Extract(zipStream,
		directory =>
		{
			Directory.CreateDirectory(GetEntryPath(targetFolder, directory));
		},

		entryName =>
		{
			string path = GetEntryPath(targetFolder, entryName);

			Directory.CreateDirectory(Path.GetDirectoryName(path));

			return File.Create(path);
		},

		(entryName, entryTime) =>
		{
			// Nothing is skipped, and File.Create overwrites existing files.
			return false;
		},

		message => // OnError
		{
			Log.Debug(LogMessage.Create(message), 204);
		});
	}

	private static string GetEntryPath(string targetFolder, string entryName)
	{
		// A null or empty target means the current directory. GetFullPath collapses ".." segments
		// before the check, so an entry "../x" under C:\out resolves to C:\x and throws.
		string root = Path.GetFullPath(string.IsNullOrEmpty(targetFolder) ? "." : targetFolder);
		string path = Path.GetFullPath(Path.Combine(root, entryName));
		// The trailing separator stops a sibling such as C:\out2 from passing as inside C:\out; a
		// path equal to the root is still accepted.
		string prefix = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;

		if(!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && !string.Equals(path, root, StringComparison.OrdinalIgnoreCase))
		{
			throw new ZipException("Entry is outside the target folder: " + entryName);
		}

		return path;
	}

	private static void ExtractCore(Stream zipStream, Action<string> createDirectory, Func<string, Stream> createFile, Func<string, DateTime, bool> shouldSkip, Action<string> onMessage, bool useFallback)
	{
		if(!useFallback)
		{
			ExtractEntries(zipStream, createDirectory, createFile, shouldSkip, onMessage);
		}

		else
		{
			WelreLio.BrainCom.ZipHelper.ExtractZip(zipStream, createDirectory, createFile, shouldSkip, onMessage);
		}
	}

	private static void ExtractEntries(Stream zipStream, Action<string> createDirectory, Func<string, Stream> createFile, Func<string, DateTime, bool> shouldSkip, Action<string> onMessage)
	{
		zipStream.Position = 0;

		using(ZipFile zip = new(zipStream))
		{
			Stopwatch reportTimer = Stopwatch.StartNew();
			Stopwatch totalTimer = Stopwatch.StartNew();

			long done = 0L;
			long count = zip.Count;

			// An empty archive extracts nothing and sends one message when onMessage is given.
			if(count == 0L)
			{
				if(onMessage == null)
				{
					return;
				}

				onMessage(Decode("éÓ±è©¿±\u0081Ë\u0091\u0096o|n\u007FsW\u000B\\V`\" !.\n\u000F\u0002V", ""));

				return;
			}

			foreach(ZipEntry entry in zip)
			{
				string name = WelreLio.Sys.PathSanitizer.Sanitize(entry.Name, true, true);

				// The sanitized name, not the raw entry name, is what every callback receives.
				if(name != entry.Name && onMessage != null)
				{
					onMessage(Decode("", "\u009FFríDî»Ãæ\u009C\u000B") + entry.Name + Decode("\u009C´£¥°ÿ", "") + name + Decode("X", "Ö6\u0017R6I1á"));
				}

				if(entry.IsDirectory)
				{
					createDirectory(name);
				}

				else
				{
					// createDirectory, shouldSkip and createFile are invoked without null checks,
					// unlike onMessage. createFile runs only for files that are not skipped.
					if(!shouldSkip(name, entry.DateTime))
					{
						using(Stream target = createFile(name))
						{
							using(Stream source = zip.GetInputStream(entry))
							{
								source.CopyTo(target);
							}
						}
					}
				}


				done++;

				// Progress is reported at most once a minute, timed from the previous report.
				if(reportTimer.Elapsed > TimeSpan.FromMinutes(1))
				{
					double fraction = ((double)done) / count;

					// Remaining time is elapsed / fraction − elapsed; e.g. 2 minutes at 25% gives
					// 8 − 2 = 6 minutes.
					onMessage?.Invoke(
						Decode("ÒàïõÓÚÔÜ\u009F", "°ÊµV(N-\u001D") + $"{fraction * 100:N2}" +
						Decode("ÌÐß", "Y¬F\u009DóTmDQÞ»") + $"{done:N0}" +
						Decode("\u0008@P\u001D", "") + $"{count:N0}" +
						Decode("»ÇÇÄÅ×\u00A0¿úôÁ\u00AD\u009C\u0082\u0094hmg\u007FE\u0008[_P!k&6@\u0004\u0001\u0018\u000Cïïåý¥\u0086", "(_ú\u00192\u0016fÅ\u009Bø@9þ") + $"{(totalTimer.Elapsed / fraction) - totalTimer.Elapsed:c}"
					);

					reportTimer.Restart();
				}
			}
		}
	}

	public static string GetUniqueName(string folder, string name) // Create unique folder or file name
	{
		string extension = Path.GetExtension(name);
		string baseName = Path.GetFileNameWithoutExtension(name);

		string path = Path.Combine(folder, baseName + extension);

		// A free name is returned unchanged. Otherwise counters from 1 upward are placed between
		// the base name and the extension until no file or folder has that path, and only the name
		// is returned.
		if(File.Exists(path) || Directory.Exists(path))
		{
			int counter = 0;

			string candidate;

			do
			{
				counter++;

				candidate = baseName + Decode("èç", "") + counter + Decode("?", "\u0099y/ÓÙ\u000B") + extension;

				path = Path.Combine(folder, candidate);
			}

			while(File.Exists(path) || Directory.Exists(path));

			return candidate;
		}

		return name;
	}
}
