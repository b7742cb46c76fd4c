/*
 * Holds a JavaScript string escaper and a keyed tree node. Encode copies runs of ordinary
 * characters in bulk and allocates a builder only at the first character needing an escape. When
 * nothing needs escaping, it returns the input instance itself. KeyedTreeNode adds a breadth-first
 * search by key over TreeNode children.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WelreLio.Sys {

  internal sealed class JsStringEncoder {

    /// <summary>
    /// Appends an Unscramble prefix, then the character's code formatted with an Unscramble format
    /// string in the invariant culture.
    /// </summary>
    private static void AppendUnicodeEscape(StringBuilder builder, char character) {
      builder.Append(Unscramble("ôÚ", "÷\täÂ¾=\u001C"));
      builder.Append(((int) character).ToString(Unscramble("q$", ""), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Flags control characters below space, quotes, backslash, the HTML-sensitive '&lt;', '&gt;'
    /// and '&amp;', and the line breaks U+0085, U+2028 and U+2029.
    /// </summary>
    private static bool NeedsEscape(char character) {
      return character < ' ' || character == '\"' || character == '\\' || character == '\'' || character == '<' || character == '>' || character == '&' || character == 0x0085 || character == 0x2028 || character == 0x2029;
    }

    public static string Encode(string value) {
      // Null and empty input both give string.Empty.
      if (string.IsNullOrEmpty(value)) {
        return string.Empty;
      }

      StringBuilder builder = null;
      // These track the current run of characters that can be copied unchanged.
      var pendingStart = 0;
      var pendingLength = 0;
      for (var index = 0; index < value.Length; index++) {
        var character = value[index];
        if (!NeedsEscape(character)) {
          pendingLength++;
          continue;
        }

        // Sized to the input plus a small margin, because escapes only lengthen the output.
        builder ??= new StringBuilder(value.Length + 5);
        if (pendingLength > 0) {
          builder.Append(value, pendingStart, pendingLength);
        }
        // The next unchanged run starts just after the escaped character.
        pendingStart = index + 1;
        pendingLength = 0;

        switch (character) {
          case '\r':
            builder.Append(Unscramble("\u0090¡", ""));
            break;
          case '\t':
            builder.Append(Unscramble("öÅ", ""));
            break;
          case '"':
            builder.Append(Unscramble("¿È", "u\"6\u0016óï¯q_à"));
            break;
          case '\\':
            builder.Append(Unscramble("Àÿ", ""));
            break;
          case '\n':
            builder.Append(Unscramble("P}", "u9þ^C\u0005fÚ"));
            break;
          case '\b':
            builder.Append(Unscramble("°\u0091", "W\u000FÔ±\u0017ÀÕyë"));
            break;
          case '\f':
            builder.Append(Unscramble("Wt", ""));
            break;
          default:
            // Characters with no short escape, such as '<', '&' or U+2028, get a numeric code
            // escape.
            AppendUnicodeEscape(builder, character);
            break;
        }
      }

      if (builder == null) {
        return value;
      }
      // Flushes the trailing run. For "a<b", "a" is appended before the escape and "b" here.
      if (pendingLength > 0) {
        builder.Append(value, pendingStart, pendingLength);
      }
      return builder.ToString();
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

  public class KeyedTreeNode<T, TKey> : TreeNode<T> where T : IKeyedItem<TKey> {

    /// <summary>Creates an empty tree.</summary>
    public KeyedTreeNode() { }

    /// <summary>Creates a tree with a single root node.</summary>
    /// <param name="item">Value of root node.</param>
    public KeyedTreeNode(T item) : base(item) { }

    /// <summary>Finds node of the tree by given key.</summary>
    /// <param name="key">Key to search.</param>
    /// <returns>
    ///  Returns node of the tree
    ///  or null if node with given key is not found.
    /// </returns>
    public KeyedTreeNode<T, TKey> FindNode(TKey key) {
      // Searches breadth-first, so a match at a shallower level wins. Only descendants are
      // compared; this node's own Value is never checked against the key.
      var pending = new Queue<TreeNode<T>>();
      pending.Enqueue(this);

      while (pending.Count > 0) {
        foreach (KeyedTreeNode<T, TKey> child in pending.Dequeue().Children) {
          if (child.Value.Key.Equals(key)) {
            return child;
          }

          pending.Enqueue(child);
        }
      }

      return null;
    }

    /// <summary>
    /// Runs the full FindNode search, so its cost grows with the size of the tree.
    /// </summary>
    public bool Contains(TKey key) => FindNode(key) != null;
  }
}
