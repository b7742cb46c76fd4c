/*
 * Decides where text may wrap by sorting characters into symbol sets and a table of code ranges,
 * then uses them to cut a string at a break point, count segments, or strip characters. Field
 * initializers build some of the set texts with Decode. C# runs those initializers before the
 * static constructor body, which fills every HashSet once, so every query sees filled sets.
 * CanBreakAt joins set membership with IsInCjkRange, and CanBreakBetween adds a veto from the next
 * char. TruncateAtBreak walks from an index using CanBreakBetween. IsTerminalPunctuation and
 * IsBreakableClass instead ask Topten.RichTextKit for a CharBreakClass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelreLio.SkiaCommon
{
    public static class TextBreakHelper
    {
        /// <summary>
        /// Lookup form of CommonSymbolChars; these chars also go into BreakChars and are the only
        /// chars outside CjkRanges that CanBreakAt can accept.
        /// </summary>
        private static HashSet<char> CommonSymbols = new HashSet<char>();
        private static char[] CommonSymbolChars = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };
        private static HashSet<char> LocalSymbols = new HashSet<char>();
        /// <summary>
        /// The U+00A0 no-break space is appended after decoding, so it lands in LocalSymbols,
        /// BreakChars and PunctuationChars like the decoded chars.
        /// </summary>
        private static readonly string LocalSymbolText = Decode("⃨⃣„¡ªxa\u0007m\u0017\u001Fg\u0017v}vLA,GªÓÒíàø×\u0089\u0083çåâéòÝÅÎ⃫—", "ìe+wÂÇÆú\u000B\u0083\u0010«l") + "\u00A0";
        private static HashSet<char> LineStartSymbols = new HashSet<char>();
        private static readonly string LineStartSymbolText = Decode("\u0096₡", "5Â\u0019\u00A0.pN");
        private static HashSet<char> FullWidthMarks = new HashSet<char>();
        private static readonly string FullWidthMarkText = Decode("\u0088¦\u0016", "\u00982\u0004Ù");
        private static HashSet<char> SpecialMarks = new HashSet<char>();
        private static readonly string SpecialMarkText = Decode("b\n#", "Ö·\r®Z@º");
        /// <summary>
        /// Filled only from CommonSymbolChars and LocalSymbolText; IsBreakChar, ContainsBreakChar
        /// and CountSegments read it.
        /// </summary>
        private static HashSet<char> BreakChars = new HashSet<char>();
        /// <summary>
        /// Union of LocalSymbols and FullWidthMarks, read by IsPunctuation.
        /// </summary>
        private static HashSet<char> PunctuationChars = new HashSet<char>();
        private static HashSet<char> WrapChars = new HashSet<char>();
        private static readonly string WrapCharText = Decode("nxo\u2069‛\u202B‣", "sÊV«ãc´(");
        /// <summary>
        /// CanBreakAt refuses any char in this set, even a common symbol or a char inside
        /// CjkRanges.
        /// </summary>
        private static HashSet<char> ExcludedBreakChars = new HashSet<char>();
        private static readonly string ExcludedBreakCharText = Decode("\u0083\u0086\u0016\u0019tíóバフリャヤワ〕〗﹈﹃；ＮＣ／｠ﾣﾬ", "q\u007FìÉ") + Decode(".Vo¸\u0087\u000E\u0012\u2002〶く\u3040そぎぼ﹜︶︭ｵ\uFFDFﺾﺥﺠﺛﺚﺑﻴ\uFEFFﺌ", "(YÓ°7óÖ,") + Decode("\u0085ï￠ブチペホバヵヴュョ%+ｏ¼", "+f¿\\§.5H\u0087þé[ö");
        /// <summary>
        /// CanBreakBetween forbids a break when the next char is in this set, unless the current
        /// char is a full-width mark.
        /// </summary>
        private static HashSet<char> NoBreakBeforeChars = new HashSet<char>();
        private static readonly string NoBreakBeforeCharText = Decode("\u0005\u000E\u001B\u0015n}uj\u0001\u001EÈÁÏX¤₭₵₡↡⊟ケサソッベツツﺻﺴ￮\uFFF4\uFFF8＂％？４［ＳＰＷ\uFF00９５", "\u007F(¹Â\u0093!") + Decode("ö÷ÉÂÉÁ=Tmµ©‶‸\u0013\u001Dc\u206Aoしたぢふでばるりﺾﺤﺮﺐﻺﻠﻪﻬﺒﺘﺂﺃﺸﺵ\uFFF1\uFFFE\uFFF2（７／＄︔︑\uFE0A\uFE0B\uFE00\uFE05\uFE0E\uFE04ｧ］Ｕ＋", "Ý\u0083\u0010f") + Decode("¹ÊￃグゥジシノベブチヂÃÉﾒB", "\u0094ãØ?\u0011") + Decode("〆ヽヶグセズめやヷヘェギゾアエ〤〯〶〽トル「〓〚〪〾〤ㅉㄱㄵㄽㄡㄩㄕㄝㄉ\u3101ㇺㇼㇲ\u31E8㇢㇜〯《", "") + Decode("‐ェ”〉", "ô4[{8Ü±Ý´¯xð") + Decode("!\u0005\r\u0013\u2006a\u200Fo„}\u202D", "") + Decode("フ〴\u0006xf", "(Á\"\"Ú\u0080¬xiO@\u0002") + Decode("』:", "");
        /// <summary>
        /// Used two ways: CanBreakAt refuses these chars, and CanBreakBetween refuses a break
        /// before them.
        /// </summary>
        private static HashSet<char> NoBreakChars = new HashSet<char>();
        private static readonly string NoBreakCharText = Decode("\u206Cっっに", "");
        /// <summary>
        /// Flat list of inclusive low/high pairs read two at a time by IsInCjkRange; the order of
        /// pairs does not matter because every pair is checked.
        /// </summary>
        private static readonly uint[] CjkRanges = new uint[]
        {
            19968u, 25343u, 25344u, 30719u, 30720u, 36095u, 36096u, 40959u, 13312u, 19903u,
            131072u, 136703u, 136704u, 143615u, 143616u, 148991u, 148992u, 155903u, 155904u, 161279u,
            161280u, 168191u, 168192u, 173791u, 173824u, 177983u, 177984u, 178207u, 178208u, 183983u,
            183984u, 191471u, 63744u, 64255u
        };

        /// <summary>
        /// Runs once on first use of the class; a char listed in several texts goes into each
        /// matching set, and HashSet.Add ignores repeats.
        /// </summary>
        static TextBreakHelper()
        {
            foreach (var c in CommonSymbolChars)
            {
                CommonSymbols.Add(c);
                BreakChars.Add(c);
            }

            foreach (var c in LocalSymbolText)
            {
                LocalSymbols.Add(c);
                BreakChars.Add(c);
                PunctuationChars.Add(c);
            }

            foreach (var c in LineStartSymbolText)
            {
                LineStartSymbols.Add(c);
            }

            foreach (var c in FullWidthMarkText)
            {
                FullWidthMarks.Add(c);
                PunctuationChars.Add(c);
            }

            foreach (var c in SpecialMarkText)
            {
                SpecialMarks.Add(c);
            }

            foreach (var c in ExcludedBreakCharText)
            {
                ExcludedBreakChars.Add(c);
            }

            foreach (var c in NoBreakBeforeCharText)
            {
                NoBreakBeforeChars.Add(c);
            }

            foreach (var c in NoBreakCharText)
            {
                NoBreakChars.Add(c);
            }

            foreach (var c in WrapCharText)
            {
                WrapChars.Add(c);
            }
        }

        /// <summary>
        /// 不换行处理处理, 如 连接线、标点符号 不能出现在行尾, 因此需要换行的符号不接受换行的内容
        /// </summary>
        public static string RemoveTerminalPunctuation(string text)
        { 
            // Keeps, in order, each char for which IsTerminalPunctuation is false; that test also
            // covers the Letter, Control and Whitespace classes, so those chars are dropped too,
            // and empty text gives "".
            var builder = new System.Text.StringBuilder();

            foreach (var c in text)
            {
                if (!IsTerminalPunctuation(c))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// 获取前后字符
        /// </summary>
        /// <param name="text">字符串本体</param>
        /// <param name="index">游标位置</param>
        /// <param name="before">获取的前字符, 如果没有则为\0(NUL 0(0x00))</param>
        /// <param name="after">获取的后字符，如果没有值则为\0(NUL 0(0x00))</param>
        public static void GetSurroundingChars(string text, int index, out char before, out char after)
        {
            // Only the upper side is clamped: index 5 on "ab" becomes 2, giving before 'b' and
            // after '\0'; index 1 gives 'a' and 'b'.
            index = Math.Min(index, text.Length);

            if (index == 0)
            {
                before = '\0';
            }
            else
            {
                before = text[index - 1];
            }

            if (index < text.Length)
            {
                after = text[index];
            }
            else
            {
                after = '\0';
            }
        }

        /// <summary>
        /// 判断字符是否能进行换行
        /// </summary>
        public static bool IsWrapChar(char c)

        {
            // NUL is the placeholder GetSurroundingChars and TruncateAtBreak use for a missing
            // char, so it is rejected before the set lookup.
            if (c == 0)
            {
                return false;
            }

            return WrapChars.Contains(c);

        }

        /// <summary>
        /// 判断是不是 数字、字母、常见符号
        /// </summary>
        public static bool IsWordChar(char c)
        {
            // As in IsWrapChar, NUL counts as no char and is never a word char.
            if (c == 0)
            {
                return false;
            }
            // A char counts only when it is in none of the three symbol sets and lies outside
            // 0xF000–0xF8FF; any other char passes.
            return !CommonSymbols.Contains(c)   // 常用标记符号
                   && !LocalSymbols.Contains(c)   // 本地话符号
                   && !FullWidthMarks.Contains(c)   // 全角标记符号
                   && (c < 0xF000 || c > 0xF8FF)  // Unicode通用区域-自定义使用区域
                ;
        }

        /// <summary>
        /// 标点符号
        /// </summary>
        public static bool CanBreakBetween(char current, char next)
        {
            // A break after current first needs current itself to pass CanBreakAt; the next char
            // can then still veto it.
            if (CanBreakAt(current))
            {
                // Full-width marks skip the veto, so a break after one is allowed even before a
                // no-break char.
                if (!IsFullWidthMark(current) && (NoBreakBeforeChars.Contains(next) || NoBreakChars.Contains(next)))
                {
                    return false;
                }

                return true;

            }

            return false;
        }

        /// <summary>
        /// 不换行，String是引用类型没有bool值返回需要单独模拟
        /// </summary>
        public static string TruncateAtBreak(string text, int index, bool backward, out bool forced)
        {
            // Returns the leading part of text ending at a break point near index; forced tells
            // the caller that no break point was found and the cut was made at index anyway.
            forced = false;
            // 确认最小的裁剪范围在 [1, text.Length - 1]
            if (index < 1)
            {
                index = 1;
            }
            // For a one-char text the two clamps leave index at 0, so the loop is skipped and the
            // position == 0 branch returns that char.
            if (index >= text.Length)
            {
                index = text.Length - 1;
            }
            //  20230523: 为了在一行的头就开始换
            if (backward && index > 1 && !IsFullWidthMark(text[index]) && CanBreakAt(text[index]))
            {
                // After this step a backward search starts one char earlier, so the breakable char
                // at the old index lies after every position tried and never ends the returned
                // piece; full-width marks are exempt from the step.
                index--;
            }
            // 如果在一组中间，  向前寻找到可以折叠的点
            var position = index;
            // Stops at the first position where a break is allowed, or when position reaches 0
            // going backward or text.Length going forward; position 0 itself is never tested.
            while (position < text.Length && position > 0)
            {
                // At the last char there is no next char, so '\0' is passed to CanBreakBetween.
                var nextChar = '\0'; // 后面一个字符
                if (position + 1 < text.Length)
                {
                    nextChar = text[position + 1];
                }
                // The prefix check rejects a break when everything before position is whitespace,
                // so a piece is never just leading blanks plus a break char.
                if (CanBreakBetween(text[position], nextChar) && text.Substring(0, position).Trim().Length > 0)
                {
                    break;
                }

                if (backward)
                {
                    // 是反向取得
                    position--;
                }
                else
                {
                    // 正向取得  
                    position++;
                }
            }

            // 如果循环到了原文本的结尾， 如果第一个字符就不行， 则就从首字母截取一个字符，
            // 否则把整个字符串截取了
            if (position == text.Length)
            {
                // Only a forward search gets here: no break was found from index on, so the whole
                // text comes back and forced stays false.
                return text;
            }
            else
            {
                // Only a backward search or a one-char text reaches 0; the cut then falls back to
                // index, keeping chars 0 through index.
                if (position == 0)
                {
                    forced = true;
                    // 至少生成一个字符
                    if (text.Length == 1 && CanBreakAt(text[0]))
                    {
                        // A single char that is itself breakable counts as a real break, so forced
                        // is cleared.
                        forced = false;
                    }
                    // index is the clamped value, lowered by one if the backward step ran, so at
                    // least one char is returned.
                    return text.Substring(0, index + 1);
                }
                else
                {
                    // The break char at position stays as the last char. Example: "abc def"
                    // searched forward from index 1; 'b' and 'c' fail because ASCII letters are
                    // neither common symbols nor in CjkRanges; at position 3, if ' ' passes
                    // CanBreakAt and 'd' brings no veto, Substring(0, 4) gives "abc ".
                    return text.Substring(0, position + 1);
                }
            }
        }

        public static bool IsFullWidthMark(string text)
        {
            // An empty string has nothing to fail and returns true.
            foreach (var c in text)
            {
                if (!IsFullWidthMark(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Plain membership test; CanBreakBetween and TruncateAtBreak use it to exempt full-width
        /// marks from their break rules.
        /// </summary>
        public static bool IsFullWidthMark(char c)
        {
            return FullWidthMarks.Contains(c);
        }

        public static bool IsSpecialMark(char c)
        {
            return SpecialMarks.Contains(c);
        }


        public static bool IsLocalSymbol(char c)
        {
            return LocalSymbols.Contains(c);
        }


        /// <summary>
        /// 数字符号  中 不能处在开头的符号
        /// </summary>
        public static bool CanBreakAt(char c)
        {
            // Only common symbols and chars in CjkRanges are candidates; the two exclusion sets
            // then override that, so plain ASCII letters never qualify.
            if (CommonSymbols.Contains(c) || IsInCjkRange(c))
            {
                if (!ExcludedBreakChars.Contains(c) && !NoBreakChars.Contains(c))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsCjkChar(char c)
        {
            return IsInCjkRange(c);
        }

        /// <summary>
        /// 检查是否在CJK字符范围内
        /// </summary>
        public static bool IsInCjkRange(char c)
        {
            // Linear scan over the pairs: a char with code 20000 matches the first pair, 19968 to
            // 25343.
            for (var i = 0; i < CjkRanges.Length; i += 2)
            {
                var code = (uint)c;
                if (code >= CjkRanges[i] && code <= CjkRanges[i + 1])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// CountSegments uses this to let a break char stay inside a segment instead of ending it.
        /// </summary>
        public static bool CanStartLine(char c)
        {
            return LineStartSymbols.Contains(c);
        }

        /// <summary>
        /// 检查字符是否允许作为断点，即检查是否允许换行
        /// </summary>
        public static bool IsBreakChar(char c)
        {
            // Unlike CanBreakAt, this is plain membership in BreakChars and ignores CjkRanges and
            // the exclusion sets.
            return BreakChars.Contains(c);
        }

        /// <summary>
        /// Rebuilds a string by XOR-ing each char with a mask built from seed and position; seed is
        /// the sum of the first four key chars cut to a char, so later key chars have no effect.
        /// </summary>
        private static string Decode(string text, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var content = text.ToCharArray();
            for (int i = 0; i < content.Length; i++)
            {
                // The mask (seed + i * 7) % 255 stays within 0..254, so only the low byte of each
                // char changes; running Decode twice with the same key gives back the input.
                content[i] = (char)(content[i] ^ ((seed + i * 7) % 255));
            }
            return new string(content);
        }

        /// <summary>
        /// 判断是否是标点符号
        /// </summary>
        public static bool IsPunctuation(char c)
        {
            // True for chars from LocalSymbolText and FullWidthMarkText only.
            return PunctuationChars.Contains(c);
        }

        /// <summary>
        /// 判断是否是终端标点符号
        /// </summary>
        public static bool IsTerminalPunctuation(char c)
        {
           // Gets the CharBreakClass of c from Topten.RichTextKit; the switch accepts eleven
           // classes, and every other class, Unknown included, gives false.
           var  charClass =Topten.RichTextKit.  _xx_x__x__x_x_x__x_x_x_._______xx___x__xxxxxxxx(c);
       
            switch (charClass)
            {
                case Topten.RichTextKit.CharBreakClass.ClosePunctuation: 
                     case Topten.RichTextKit.CharBreakClass.OpenPunctuation: 
                     case Topten.RichTextKit.CharBreakClass.Ellipsis: 
                     case Topten.RichTextKit.CharBreakClass.Control: 
                     case Topten.RichTextKit.CharBreakClass.Letter:
                     case Topten.RichTextKit.CharBreakClass.Infix:
                     case Topten.RichTextKit.CharBreakClass.FullWidthExclamation:
                    
                    return true;
                case Topten.RichTextKit.CharBreakClass.FullWidthSeparator: 
                case Topten.RichTextKit.CharBreakClass.FullWidthFullStop:
                 case Topten.RichTextKit.CharBreakClass.Whitespace: 
                 case Topten.RichTextKit.CharBreakClass.PartialBlock: 
               
                    return true;
            }

            return false;
        }
        /// <summary>
        /// True only when c is classed Alphabetic or BreakBoth; every other class gives false.
        /// </summary>
        public static bool IsBreakableClass(char c)
        {
             var  charClass =Topten.RichTextKit.  _xx_x__x__x_x_x__x_x_x_._______xx___x__xxxxxxxx(c);
       
            switch (charClass)
            {
                case Topten.RichTextKit.CharBreakClass.Alphabetic: 
                 case Topten.RichTextKit.CharBreakClass.BreakBoth:
                 
                    return true;
  }

            return false;
        }
        public static int CountSegments(string text)
        {
            // Counts runs that start at a non-break char and extend over following chars until a
            // break char that cannot start a line; break chars outside runs are skipped, so empty
            // text or text made only of break chars gives 0.
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // 不是符号
                if (!IsBreakChar(text[i]))
                {
                    int j = i;
                    for (; j < text.Length; j++)
                    {
                        var m = text[j];
                        // 是符号                    // 并且不能居头
                        if (IsBreakChar(m) && !CanStartLine(m))
                        {
                            break;
                        }

                        // 如果符号可以出现在头，则继续
                    }
                    count = count + 1;
                    // Setting i to j - 1 makes the outer i++ resume at the ending break char,
                    // which is then skipped. Example, if ',' is not a line-start symbol: "ab,cd"
                    // gives runs "ab" and "cd", so 2.
                    i = j - 1;
                }
            }
            return count;
        }

        public static bool ContainsBreakChar(string text)
        {
            // Returns at the first break char found; empty text gives false.
            foreach (var c in text)
            {
                if (IsBreakChar(c))
                {
                    return true;
                }
            }

            return false;
        }


        public static string RemoveLocalSymbols(string text)
        {
            // Copies text without any char of LocalSymbols, U+00A0 included; empty text gives "".
            var builder = new System.Text.StringBuilder();

            foreach (var c in text)
            {
                if (!IsLocalSymbol(c))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

    }
}
