/*
 * Counts words in text by removing regex matches, HTML-decoding the rest, and streaming each
 * decoded character into a TextWriter subclass that runs a small state machine. CountWords is the
 * only entry point, because the constructor is private, and it creates a fresh counter on each
 * call. The count goes up only when a letter or digit starts a token after a non-token character.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WelreLio.Sys {

  /// <summary>
  /// Subclassing TextWriter lets WebUtility.HtmlDecode write decoded characters straight into
  /// Write(char) with no intermediate string.
  /// </summary>
  public class WordCounter : TextWriter {

    public override Encoding Encoding => Encoding.UTF8;

    private enum CharKind {
      Apostrophe,
      Letter,
      Digit,
      Period,
      Comma,
      Whitespace,
      Other
    }

    private enum ReadState {
      None,
      InWord,
      AfterApostrophe,
      AfterPunctuation,
      InNumber
    }

    private ReadState state;
    private int wordCount;
    private static readonly Regex IgnoredTextPattern = new(Unscramble("ZC^D¼", "\u0013Â=SGD¢h\u0091FI$"));

    /// <summary>
    /// U+2019 (8217) is treated as an apostrophe alongside '\''. Period and comma are tested before
    /// the letter, whitespace and number checks.
    /// </summary>
    private static CharKind GetKind(char character) {
      if (character == '\'' || character == 8217) {
        return CharKind.Apostrophe;
      } else if (character == '.') {
        return CharKind.Period;
      } else if (character == ',') {
        return CharKind.Comma;
      } else if (char.IsLetter(character)) {
        return CharKind.Letter;
      } else if (char.IsWhiteSpace(character)) {
        return CharKind.Whitespace;
      } else if (char.IsNumber(character)) {
        return CharKind.Digit;
      } else {
        return CharKind.Other;
      }
    }

    private WordCounter() {
    }
    /// <summary>
    /// Only leaving None increments the count; switching between InWord and InNumber does not. So
    /// "abc123", "don't" and "3.14" each count as one.
    /// </summary>
    public override void Write(char value) {
      CharKind kind = GetKind(value);
      switch (state) {
        case ReadState.None:
          switch (kind) {
            case CharKind.Letter:
              state = ReadState.InWord;
              wordCount++;
              break;
            case CharKind.Digit:
              state = ReadState.InNumber;
              wordCount++;
              break;
          }
          break;
        case ReadState.InWord:
          switch (kind) {
            case CharKind.Letter:
            case CharKind.Apostrophe:
              break;
            case CharKind.Digit:
              state = ReadState.InNumber;
              break;
            default:
              state = ReadState.None;
              break;
          }
          break;
        // Period and comma keep a number going, so "1,000.5" is one token. A period after letters
        // returns to None, so "a.b" counts two.
        case ReadState.InNumber:
          switch (kind) {
            case CharKind.Digit:
            case CharKind.Period:
            case CharKind.Comma:
              break;
            case CharKind.Letter:
              state = ReadState.InWord;
              break;
            default:
              state = ReadState.None;
              break;
          }
          break;
      }
    }

    /// <summary>
    /// The pattern matches are removed before decoding, so they never reach the state machine.
    /// </summary>
    public static int CountWords(string text) {
      string strippedText = WordCounter.IgnoredTextPattern.Replace(text, "");
      WordCounter counter = new();
      WebUtility.HtmlDecode(strippedText, counter);
      return counter.wordCount;
    }

    private static string Unscramble(string text, string key) {
      var seed = (char) (key[0] + key[1] + key[2] + key[3]);
      var characters = text.ToCharArray();
      for (var index = 0; index < characters.Length; index++) {
        characters[index] = (char) (characters[index] ^ (seed + index * 7) % 255);
      }
      return new string(characters);
    }
  }
}
