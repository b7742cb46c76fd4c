using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys
{
    public static class LegacyZip
    {
        private class EntryNameEncoding : UTF8Encoding
        {
            public static readonly EntryNameEncoding Instance = new();

            public override byte[] GetBytes(string s)
            {
                s = s.Replace(Unscramble("e", ""), Unscramble("¬", ""));
                return base.GetBytes(s);
            }

            private static string Unscramble(string text, string key)
            {
                char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                char[] chars = text.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
                }
                return new string(chars);
            }
        }
        
        /// <summary>
        /// DON'T USE THIS THIS RELIES ON DODGY DOTNET ZIP THAT FAILED ALREADY ONCE
        /// KEEPED ONLY AS FALLBACK IN CASE OF ERROR
        /// </summary>
        [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. " + "Kept only for fallback in case of an error.")]
        public static void ExtractFromStream(Stream source, Action<string> createDirectory, Func<string, Stream> openFile, Func<string, DateTime, bool> isUpToDate, Action<string> log)
        {
            source.Position = 0L;
            Stream stream = source;
            ReadOptions options = new ReadOptions();
            options.Encoding = EntryNameEncoding.Instance;
            using (ZipFile zipFile = ZipFile.Read(stream, options))
            {
                foreach (ZipEntry item in zipFile)
                {
                    string text = PathSanitizer.Sanitize(item.FileName, true, true);
                    if (text != item.FileName)
                    {
                        log(Unscramble("àÜ°«¯¶µ\u008D\u008DÑ\u0091lkkr}O\nWQS##56\u0007I", "") + item.FileName + Unscramble("\u001C4#%0\u007F", "ã¤¥\u000Eëm-\u0085\u0013ªÎ=Âø·H>\u000B") + text + Unscramble("ç", ""));
                    }
                    if (item.IsDirectory)
                    {
                        createDirectory(text);
                    }
                    else if (!isUpToDate(text, item.LastModified))
                    {
                        using Stream target = openFile(text);
                        item.Extract(target);
                    }
                }
            }
        }

        [Obsolete("Don't use this method as it relies on DotNetZip which is proven unreliable. " + "Kept only for BrainZip import.")]
        public static Dictionary<string, string> ImportBrainZip(string zipPath, string targetDirectory, int maxPathLength, Action<int> reportProgress)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string path = zipPath;
            ReadOptions options = new ReadOptions();
            options.Encoding = EntryNameEncoding.Instance;
            using (ZipFile zipFile = ZipFile.Read(path, options))
            {
                int count = zipFile.Count;
                int num = 0;
                foreach (ZipEntry zipEntry in zipFile)
                {
                    string text = zipEntry.FileName.Replace('\\', '/');
                    string text2 = PathSanitizer.Sanitize(text, true, false);
                    if (text2 != text)
                    {
                        dictionary[ZipRoutines.GetLastSegment(text)] = ZipRoutines.GetLastSegment(text2);
                        Logger.Info(LogMessage.Create(Unscramble("àÜ°«¯¶µ\u008D\u008DÑ\u0091lkkr}O\nWQS##56\u0007I", "Ä\u0099Æ\u008DÁiu\u001Cðø'\u007F¶ëî¯/") + ZipRoutines.GetLastSegment(text) + Unscramble("2nISF\u0015", "QW\u000E[Y3ð(") + ZipRoutines.GetLastSegment(text2) + Unscramble("ë", "\u000B\u0088\u0012 þî©Gz¡f"), Array.Empty<object>()), 84);
                    }
                    string text3 = text2.Substring(text2.IndexOf('/', text2.IndexOf('/') + 1) + 1);
                    if (text3.Length > maxPathLength)
                    {
                        string[] array = text3.Split('/');
                        string[] array2 = new string[array.Length];
                        Array.Copy(array, array2, array.Length);
                        for (int i = 0; i < array2.Length; i++)
                        {
                            if (dictionary.ContainsKey(array[i]))
                            {
                                array2[i] = dictionary[array[i]];
                            }
                        }
                        text3 = string.Join(Unscramble("\u0013", "\u0089÷Ok¯ò\u0013"), array2);
                        for (int num2 = text3.Length; num2 > maxPathLength; num2 = text3.Length)
                        {
                            string text4 = array2.OrderByDescending((string part) => part.Length).First();
                            int num3 = Array.IndexOf(array2, text4);
                            array2[num3] = ShortenName(array2[num3].TrimStart('.'));
                            text3 = string.Join(Unscramble(">", "(¿ÖR\u008E\u0093\u007F;'z1ØÌ"), array2);
                            if (text3.Length == num2)
                            {
                                throw new Exception(Unscramble("tJFQ`$/;2\u000C\u001EQ\u001A\u001A¦þüôÐÝÕÙÛ¡ì¶´\u008E\u009D\u0088\u009EÝqc3|H\\\u0015\u0016", "_Ûxp¡`R\u008F+.p\u001D9") + text);
                            }
                        }
                        for (int j = 0; j < array2.Length; j++)
                        {
                            if (array2[j] != array[j])
                            {
                                if (!dictionary.ContainsKey(array[j]) || dictionary[array[j]] != array2[j])
                                {
                                    Logger.Info(LogMessage.Create(Unscramble("n,$ -\u0005\t\u0007\u001B\u001B£ìøôú\u0089ËÛ×¦¬¢¹¿\u0088\u0089Ó", "") + array[j] + Unscramble("'zz<", "÷A+¢õ».") + array2[j], Array.Empty<object>()), 126);
                                    dictionary[array[j]] = array2[j];
                                }
                            }
                        }
                    }
                }
                bool p = true;
                _suffixIndex = 0;
                while (p)
                {
                    p = false;
                    bool flag = false;
                    HashSet<string> hashSet = new HashSet<string>();
                    HashSet<string> hashSet2 = new HashSet<string>();
                    foreach (ZipEntry zipEntry2 in zipFile)
                    {
                        string text5 = zipEntry2.FileName.Replace('\\', '/');
                        if (!text5.StartsWith(Unscramble("ùÏÁÑÈí", ""), StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }
                        string[] array3 = text5.Split('/');
                        if (array3.Length < 3)
                        {
                            continue;
                        }
                        for (int k = 3; k < array3.Length + 1; k++)
                        {
                            string[] array4 = new string[k];
                            for (int l = 0; l < k; l++)
                            {
                                array4[l] = array3[l];
                            }
                            string text6 = ApplyRenames(Path.Combine(array4), dictionary);
                            bool num4 = k == array3.Length && zipEntry2.IsDirectory || k < array3.Length;
                            bool flag2 = false;
                            if (num4)
                            {
                                if (hashSet.Contains(text6))
                                {
                                    flag2 = true;
                                }
                            }
                            else if (hashSet.Contains(text6) || hashSet2.Contains(text6))
                            {
                                flag2 = true;
                            }
                            if (flag2)
                            {
                                flag = true;
                                string text7 = array4[array4.Length - 1];
                                string text8 = MakeUniqueName(dictionary[text7]);
                                Logger.Info(LogMessage.Create(Unscramble("", "Ö÷Ý)ãÂË{") + text7 + Unscramble("\u008BÆÖà", "½¾mÁ-,\"\u009FÉW²{Ì") + text8, Array.Empty<object>()), 180);
                                dictionary[text7] = text8;
                            }
                            else if (num4)
                            {
                                hashSet2.Add(text6);
                            }
                            else
                            {
                                hashSet.Add(text6);
                            }
                        }
                    }
                    p = flag;
                }
                foreach (ZipEntry zipEntry3 in zipFile)
                {
                    string text9 = zipEntry3.FileName.Replace('\\', '/');
                    if (text9.StartsWith(Unscramble("\t\u001F\u0011áø½", ""), ignoreCase: true, CultureInfo.InvariantCulture))
                    {
                        text9 = ApplyRenames(text9, dictionary);
                    }
                    string path2 = Path.Combine(targetDirectory, text9);
                    if (zipEntry3.IsDirectory)
                    {
                        Directory.CreateDirectory(path2);
                    }
                    else
                    {
                        Directory.CreateDirectory(Directory.GetParent(path2).FullName);
                        using FileStream target = File.Create(path2);
                        zipEntry3.Extract(target);
                    }
                    num++;
                    int percent = (int)Math.Round((double)(100 * num) / count);
                    reportProgress(percent);
                }
            }
            return dictionary;
        }

        private static string MakeUniqueName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            string text = fileName.Substring(0, fileName.Length - extension.Length);
            if (text.Length < 2)
            {
                return fileName;
            }
            char c = (char)(65 + _suffixIndex);
            _suffixIndex++;
            if (_suffixIndex > 25)
            {
                _suffixIndex = 0;
            }
            return text.Substring(0, text.Length - 2) + Unscramble("#", "ÄJc\n1¦") + c.ToString() + extension;
        }

        /// <summary>
        /// Kept only for BrainZip import.
        /// </summary>
        [Obsolete("Kept only for BrainZip import.")]
        public static string ApplyRenames(string path, Dictionary<string, string> renames)
        {
            string[] array = path.Split('/');
            for (int i = 0; i < array.Length; i++)
            {
                if (renames.ContainsKey(array[i]))
                {
                    array[i] = renames[array[i]];
                }
            }
            return Path.Combine(array);
        }

        private static readonly ILogger Logger = LoggerFactory.GetLogger(Unscramble("vAUuL$%=t2\u0011\u001CX1áìóúÙáÇÙÙ\u0096¾¸´¶\u0092\u0094", ""));

        private static int _suffixIndex = 0;

        private static readonly string RemovableChars = Unscramble("IJ_R1", "\u0087Ó¢*ìIÊ\u0080");

        private static readonly string WordSeparators = Unscramble("P\u0006\u000CvxflVPVFP¹ÐÏÅ\u009B\u0080\u0082\u009B\u0093½ë\u0091ûûÃ³ÒÑ+#N3d[Q\u000E\u0019~wow", "ìàüeJ6T¡¥");

        private static readonly string FillerChars = Unscramble("U\u000fNx\u001e=ay\u001c%hU<", "");

        private static string RemoveInnerChars(string name)
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool flag = true;
            string text = name;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (flag || RemovableChars.IndexOf(c) == -1)
                {
                    stringBuilder.Append(c);
                    flag = (WordSeparators.IndexOf(c) != -1);
                }
            }
            return stringBuilder.ToString();
        }

        private static string RemoveFillerChars(string name)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = name;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (FillerChars.IndexOf(c) == -1)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }

        private static string Unscramble(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }

        private static string ShortenName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            string text = fileName.Substring(0, fileName.Length - extension.Length);
            int length = text.Length;
            string text2 = text;
            text2 = RemoveInnerChars(text2);
            if (text2.Length == length)
            {
                text2 = RemoveFillerChars(text2);
                if (text2.Length == length)
                {
                    text2 = text2.Substring(0, (int)((float)text2.Length * 0.7f));
                }
            }
            return text2 + extension;
        }
    }
}
