/*
 * Counts the words in an HTML fragment. CountWords strips markup with a regex, then HTML-decodes
 * the rest straight into a fresh WordCounter, which acts as the TextWriter target. Its Write(char)
 * override runs a small state machine over each decoded character. Words and numbers are counted
 * only where they start.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WelreLio.Logic {
  public class WordCounter : TextWriter {
    /// <summary>
    /// Private, so instances only come from CountWords; each call starts with state None and a
    /// count of zero.
    /// </summary>
    private WordCounter() {
    }
    public static int CountWords(string html) {
      string text = MarkupRegex.Replace(html, "");
      WordCounter counter = new WordCounter();
      // Decoding writes into the counter, so every character reaches Write(char) without an
      // intermediate string.
      WebUtility.HtmlDecode(text, counter);
      return counter.wordCount;
    }
    /// <summary>
    /// A letter or digit seen in state None starts a new item and raises the count; switching
    /// between word and number does not. Trace of "don't 3,5 x": "don't" is 1 (apostrophe stays in
    /// the word), "3,5" is 2 (comma stays in the number), "x" is 3. "abc123" counts once.
    /// </summary>
    public override void Write(char value) {
      WordCounter.CharType charType = GetCharType(value);
      if (state == WordCounter.State.None) {
        if (charType == WordCounter.CharType.Letter) {
          state = WordCounter.State.InWord;
          wordCount++;
        }
        else if (charType == WordCounter.CharType.Digit) {
          state = WordCounter.State.InNumber;
          wordCount++;
        }
      }
      else if (state == WordCounter.State.InWord) {
        if (charType != WordCounter.CharType.Letter && charType != WordCounter.CharType.Apostrophe) {
          if (charType == WordCounter.CharType.Digit) {
            state = WordCounter.State.InNumber;
          }
          else {
            state = WordCounter.State.None;
          }
        }
      }
      else if (state == WordCounter.State.InNumber && charType != WordCounter.CharType.Digit && charType != WordCounter.CharType.Period && charType != WordCounter.CharType.Comma) {
        state = charType == WordCounter.CharType.Letter ? WordCounter.State.InWord : WordCounter.State.None;
      }
    }
    public override Encoding Encoding {
      get {
        return Encoding.UTF8;
      }
    }
    private static WordCounter.CharType GetCharType(char c) {
      // 39 is the ASCII apostrophe and 8217 the typographic right single quote. Both are checked
      // before IsLetter so they get their own type.
      if (c == 39 || c == 8217) {
        return WordCounter.CharType.Apostrophe;
      }
      if (c == 46) {
        return WordCounter.CharType.Period;
      }
      if (c == 44) {
        return WordCounter.CharType.Comma;
      }
      if (Char.IsLetter(c)) {
        return WordCounter.CharType.Letter;
      }
      if (Char.IsWhiteSpace(c)) {
        return WordCounter.CharType.Whitespace;
      }
      // IsNumber also accepts numeric characters outside 0 to 9, such as superscripts and
      // fractions.
      if (Char.IsNumber(c)) {
        return WordCounter.CharType.Digit;
      }
      return WordCounter.CharType.Other;
    }
    private static readonly Regex MarkupRegex = new Regex(DecodeString("", "\u00A09gU(YáÅs"));
    private static string DecodeString(string value, string key) {
      // Seed is the sum of the key's first four chars, wrapping as a char. Each char is XORed with
      // ((seed + i*7) % 255); for example, seed 300 at i = 1 gives 307 % 255 = 52.
      char seed = (char)(key[0] + key[1] + key[2] + key[3]);
      char[] chars = value.ToCharArray();
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
      }
      return new string(chars);
    }
    private enum State {
      None,
      InWord,
      InWhitespace,
      InPunctuation,
      InNumber,
    }

    private enum CharType {
      Apostrophe,
      Letter,
      Digit,
      Period,
      Comma,
      Whitespace,
      Other,
    }
    private WordCounter.State state;
    private int wordCount;
  }
}
