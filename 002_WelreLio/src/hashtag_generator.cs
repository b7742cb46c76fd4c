using System;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using WelreLio.Sys.Logging;
using TaskExtensions = WelreLio.Common.ConcurrencyHelpers;

namespace WelreLio {
    namespace Sys {
#if REPEAT_NOT_BUILT // repeat of WelreLio.Sys.WordCounter; the copy in Sys/WordCounter.cs is built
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
                
                private enum State {
                    BetweenWords,
                    InWord,
                    InPunctuation,
                    InSymbol,
                    InNumber
                }
                
                private State _state;
                
                private int _wordCount;
                private static CharKind Classify(char c)
                {
                    if (c == '\'' || c == 8217)
                    {
                        return CharKind.Apostrophe;
                    }
                    
                    if (c == '.')
                    {
                        return CharKind.Period;
                    }
                    
                    if (c == ',')
                    {
                        return CharKind.Comma;
                    }
                    
                    if (Char.IsLetter(c))
                    {
                        return CharKind.Letter;
                    }
                    
                    if (Char.IsWhiteSpace(c))
                    {
                        return CharKind.Whitespace;
                    }
                    
                    if (Char.IsNumber(c))
                    {
                        return CharKind.Digit;
                    }
                    
                    return CharKind.Other;
                }
                
                
                private static readonly Regex MarkupPattern = new Regex(Unscramble("lytZR", ""));
                private WordCounter()
                {
                    
                }
                
                public static int CountWords(string html)
                {
                    string text = MarkupPattern.Replace(html, "");
                    WordCounter counter = new WordCounter();
                    WebUtility.HtmlDecode(text, counter);
                    return counter._wordCount;
                }
                
                public override void Write(char value)
                {
                    CharKind kind = Classify(value);
                    switch (_state)
                    {
                        case State.BetweenWords:
                        switch (kind)
                        {
                            case CharKind.Letter:
                            _state = State.InWord;
                            _wordCount++;
                            return;
                            case CharKind.Digit:
                            _state = State.InNumber;
                            _wordCount++;
                            return;
                            default:
                            return;
                        }
                        
                        case State.InWord:
                        switch (kind)
                        {
                            case CharKind.Apostrophe:
                            case CharKind.Letter:
                            return;
                            case CharKind.Digit:
                            _state = State.InNumber;
                            return;
                            default:
                            _state = State.BetweenWords;
                            return;
                        }
                        
                        case State.InNumber:
                        switch (kind)
                        {
                            case CharKind.Digit:
                            case CharKind.Period:
                            case CharKind.Comma:
                            return;
                            case CharKind.Letter:
                            _state = State.InWord;
                            return;
                            default:
                            _state = State.BetweenWords;
                            return;
                        }
                    }
                    
                }
                
                
                private static string Unscramble(string data, string key)
                {
                    char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                    char[] chars = data.ToCharArray();
                    for (int i = 0; i < chars.Length; i++)
                    {
                        chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
                    }
                    
                    return new string(chars);
                }
                
            }
#endif
            
            internal sealed class StringEscaper {
                private static void AppendUnicodeEscape(StringBuilder builder, char c)
                {
                    builder.Append(Unscramble("AQ", "US^L"));
                    builder.Append(((int)c).ToString(Unscramble("\rH", "øà\u0084\u0017nh±½"), CultureInfo.InvariantCulture));
                }
                
                
                private static bool NeedsEscaping(char c)
                {
                    return c < ' ' || c == '\"' || c == '\\' || c == '\'' || c == '<' || c == '>' || c == '&' || c == 133 || c == 8232 || c == 8233;
                }
                
                
                private static string Unscramble(string data, string key)
                {
                    char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                    char[] chars = data.ToCharArray();
                    for (int i = 0; i < chars.Length; i++)
                    {
                        chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
                    }
                    
                    return new string(chars);
                }
                
                
                public static string Escape(string value)
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        return String.Empty;
                    }
                    
                    StringBuilder builder = null;
                    int start = 0;
                    int length = 0;
                    for (int i = 0; i < value.Length; i++)
                    {
                        char c = value[i];
                        if (NeedsEscaping(c))
                        {
                            if (builder == null)
                            {
                                builder = new StringBuilder(value.Length + 5);
                            }
                            
                            if (length > 0)
                            {
                                builder.Append(value, start, length);
                            }
                            
                            start = i + 1;
                            length = 0;
                            switch (c)
                            {
                                case '\r':
                                builder.Append(Unscramble("'ð", "\u0004\u0092jz"));
                                continue;
                                case '\t':
                                builder.Append(Unscramble("/\u000E", "àï"));
                                continue;
                                case '\"':
                                builder.Append(Unscramble("Ò·", "÷=5$o/ÀÆ\u00ADæ_Ó\u0002"));
                                continue;
                                case '\\':
                                builder.Append(Unscramble("º±", "\u0091É\u009A"));
                                continue;
                                case '\n':
                                builder.Append(Unscramble("¿\u0084", "¨Ë"));
                                continue;
                                case '\b':
                                builder.Append(Unscramble("\u000C5", "¸Ø"));
                                continue;
                                case '\f':
                                builder.Append(Unscramble("Lq", "¸Ø"));
                                continue;
                                default:
                                AppendUnicodeEscape(builder, c);
                                continue;
                            }
                            
                        }
                         else
                        {
                            length++;
                        }
                        
                    }
                    
                    if (builder == null)
                    {
                        return value;
                    }
                    
                    if (length > 0)
                    {
                        builder.Append(value, start, length);
                    }
                    
                    return builder.ToString();
                }
                
            }
            
#if REPEAT_NOT_BUILT // repeat of WelreLio.Sys.KeyedTreeNode; the copy in Sys/___xxxxx__x_x__xxx___x.cs is built
            public class KeyedTreeNode<T, TKey> : TreeNode<T> where T : IKeyedItem<TKey> {
                public KeyedTreeNode()
                {
                    
                }
                
                public KeyedTreeNode(T value) : base(value)
                {
                    
                }
                
                public KeyedTreeNode<T, TKey> Find(TKey key)
                {
                    Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
                    queue.Enqueue(this);
                    while (queue.Count > 0)
                    {
                        TreeNode<T> node = queue.Dequeue();
                        foreach (KeyedTreeNode<T, TKey> child in node.Children)
                        {
                            if (child.Value.Key.Equals(key))
                            {
                                return child;
                            }
                            
                            queue.Enqueue(child);
                        }
                        
                    }
                    
                    return null;
                }
                
                
                public bool Contains(TKey key)
                {
                    return Find(key) != null;
                }
                
            }
#endif
            
            public static class MathHelper {
                public const float Pi = 3.14159265358979f;
                public static float CosineInterpolate(double t)
                {
                    return(float) (-System.Math.Cos(t * 3.14159265358979) * 0.5f + 0.5f);
                }
                
                
                public static float Min(float a, float b, float c, float d)
                {
                    return System.Math.Min(a, System.Math.Min(b, System.Math.Min(c, d)));
                }
                
                
                public static float Max(float a, float b, float c, float d)
                {
                    return System.Math.Max(a, System.Math.Max(b, System.Math.Max(c, d)));
                }
                
            }
            
            public class WorkQueue<TItem> {
                private readonly int _maxConcurrency;
                private readonly Action<TItem> _action;
                private readonly Action _onIdle;
                private int _runningCount;
                private int _pauseCount;
                private readonly object _sync = new object();
                private readonly Queue<TItem> _pending = new Queue<TItem>();
                private static readonly ILogger Logger = LoggerFactory.GetLogger(Unscramble("`GTR", "\u0003"));
                public WorkQueue(int maxConcurrency, Action<TItem> action)
                {
                    _maxConcurrency = maxConcurrency;
                    _action = action;
                    _onIdle = delegate {};
                }
                
                
                public WorkQueue(int maxConcurrency, Action<TItem> action, Action onIdle)
                {
                    _maxConcurrency = maxConcurrency;
                    _action = action;
                    _onIdle = onIdle;
                }
                
                
                public bool IsPaused
                {
                    get
                    {
                        return _pauseCount > 0;
                    }
                    
                }
                
                public void Pause()
                {
                    lock (_sync)
                    {
                        _pauseCount++;
                    }
                    
                }
                
                public void Resume()
                {
                    lock (_sync)
                    {
                        _pauseCount--;
                        if (_pauseCount <= 0)
                        {
                            while (_pending.Count > 0 && _runningCount < _maxConcurrency)
                            {
                                TItem next = _pending.Dequeue();
                                _runningCount++;
                                TaskExtensions.EnableExceptionLogging(Task.Run(()=>{
                                ProcessItem(next);
}));
                            }
                            
                        }
                        
                    }
                    
                }
                
                
                public void Enqueue(TItem item)
                {
                    lock (_sync)
                    {
                        if (_pauseCount == 0 && _runningCount < _maxConcurrency)
                        {
                            _runningCount++;
                            TaskExtensions.EnableExceptionLogging(Task.Run(()=>{
                            ProcessItem(item);
}));
                        }
                        else
                        {
                            _pending.Enqueue(item);
                        }
                        
                    }
                    
                }
                
                
                private static string Unscramble(string data, string key)
                {
                    char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                    char[] chars = data.ToCharArray();
                    for (int i = 0; i < chars.Length; i++)
                    {
                        chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
                    }
                    
                    return new string(chars);
                }
                
                
                public void Clear()
                {
                    lock (_sync)
                    {
                        _pending.Clear();
                    }
                    
                }
                
                
                public void WaitForCompletion(string name = "")
                {
                    bool done = false;
                    while (!done)
                    {
                        int pendingCount;
                        lock (_sync)
                        {
                            pendingCount = _pending.Count;
                        }
                        
                        if (pendingCount == 0)
                        {
                            done = true;
                        }
                        else
                        if (!string.IsNullOrEmpty(name))
                        {
                            Console.WriteLine(Unscramble("k\"#%\u001E0\u0014:\u001B\téÝÿÑ÷ËÅÀÒáåâö", "") + name + Unscramble("F@Y[¡©ÿñ¾ÑÍÀÑ²èòö", "TÈ) \u0018") + string.Format("{0}", pendingCount));
                            Thread.Sleep(5000);
                        }
                        
                    }
                    
                    Console.WriteLine(Unscramble("i[U'i\u00142/\u0010\t\u0006\u001Fèæè¶ØÒÎÀÀ´¯§»»Ã\u008C\u009E\u008A *#5", "àÍ·\u0093") + name + Unscramble("l", "l"));
                }
                
                
                private void ProcessItem(TItem item)
                {
                    bool hasNext;
                    do
                    {
                        bool becameIdle;
                        try
                        {
                            _action(item);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(LogMessage.Create(Unscramble("ïÐ´¦ô´\u0084É\u0084\u008E\u008Ec-o+_\tD_L ;s;\u000FH\n\u000E\u001EáûæðÏÉ\u0094\u0095Çò·Û£í\u009B", ""), new object[]{typeof(TItem), ex.Message, ex.StackTrace}), 121);
                        }
                        
                        hasNext = false;
                        becameIdle = false;
                        lock (_sync)
                        {
                            if (_pauseCount == 0 && _pending.Count > 0)
                            {
                                item = _pending.Dequeue();
                                hasNext = true;
                            }
                            else
                            {
                                _runningCount--;
                                if (_runningCount == 0)
                                {
                                    becameIdle = true;
                                }
                            }
                            
                        }
                        
                        if (becameIdle)
                        {
                            _onIdle();
                        }
                        
                    }
                    while (hasNext);
                }
                
            }
            
            public sealed class ObjectPool<T> where T : new() {
                public T Get()
                {
                    T item;
                    if (_items.TryTake(out item))
                    {
                        return item;
                    }
                    
                    return new T();
                }
                
                
                public void Return(T item)
                {
                    _items.Add(item);
                }
                
                
                public int Count
                {
                    get
                    {
                        return _items.Count;
                    }
                    
                }
                
                private readonly ConcurrentBag<T> _items = new ConcurrentBag<T>();
            }
            
            public class UsageTrackingCache<TKey, TValue> {
                private Func<TKey, TValue> _factory;
                public UsageTrackingCache(Func<TKey, TValue> factory)
                {
                    _factory = factory;
                }
                
                
                private Dictionary<TKey, TValue> _cache = new Dictionary<TKey, TValue>();
                private List<TKey> _usedKeys = new List<TKey>();
                public TValue Get(TKey key)
                {
                    TValue value;
                    if (!_cache.TryGetValue(key, out value))
                    {
                        value = _factory(key);
                        _cache[key] = value;
                    }
                    
                    _usedKeys.Add(key);
                    return value;
                }
                
                
                public void ResetUsage()
                {
                    _usedKeys.Clear();
                }
                
                
                public void RemoveUnused()
                {
                    foreach (TKey key in _cache.Keys.ToArray())
                    {
                        if (!_usedKeys.Contains(key))
                        {
                            _cache.Remove(key);
                        }
                        
                    }
                    
                }
                
            }
            
            public class BreadthFirstWalker<T> {
                private readonly Func<T, IEnumerable<T>> _getChildren;
                public BreadthFirstWalker(Func<T, IEnumerable<T>> getChildren)
                {
                    _getChildren = getChildren;
                }
                
                public IEnumerable<T> Walk(T root)
                {
                    yield return root;
                    Queue<T> queue = new Queue<T>();
                    queue.Enqueue(root);
                    while (queue.Count > 0)
                    {
                        T current = queue.Dequeue();
                        foreach (T child in _getChildren(current))
                        {
                            yield return child;
                            queue.Enqueue(child);
                        }
                        
                    }
                    
                }
                
            }
            
            public class TreeNode<T> {
                public T Value { get; set; }
                public List<TreeNode<T>> Children { get; set; }
                public TreeNode<T> Parent { get; set; }
                public TreeNode()
                {
                    Children = new List<TreeNode<T>>();
                }
                
                public TreeNode(T value)
                {
                    Value = value;
                    Children = new List<TreeNode<T>>();
                }
                
                public List<TreeNode<T>> GetAncestors()
                {
                    List<TreeNode<T>> ancestors = new List<TreeNode<T>>();
                    Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
                    queue.Enqueue(this);
                    while (queue.Count > 0)
                    {
                        TreeNode<T> node = queue.Dequeue();
                        if (node.Parent != null)
                        {
                            ancestors.Add(node.Parent);
                            queue.Enqueue(node.Parent);
                        }
                        
                    }
                    
                    return ancestors;
                }
                
            }
            
        public class UmbraPreserveAttribute : System.Attribute {}
    }
}
