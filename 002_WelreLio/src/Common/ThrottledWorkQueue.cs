/*
 * Runs queued items on the thread pool with at most maxConcurrency workers at once. Enqueue starts
 * a worker when a slot is free and the queue is not paused; otherwise it parks the item in
 * pendingItems. After each item, a worker takes the next pending one under syncRoot instead of
 * exiting, so runningCount drops only when the queue is empty or paused. Pause and Resume nest
 * through a counter, and onIdle runs when the last worker exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelreLio.Sys.Logging;
using TaskHelper = WelreLio.Common.ConcurrencyHelpers;

namespace WelreLio.Common
{
    public partial class ThrottledWorkQueue<TItem>
{
    private readonly int maxConcurrency;

    private readonly Action<TItem> processItem;

    private readonly Action onIdle;

    private readonly object syncRoot = new object();

    /// <summary>
    /// Number of live workers. A worker keeps its slot while it moves from one item to the next.
    /// </summary>
    private int runningCount;

    private int pauseCount;

    private readonly Queue<TItem> pendingItems = new Queue<TItem>();

    private static readonly ILogger Logger = LoggerFactory.GetLogger(Decrypt("", ""));

    public bool IsPaused
    {
        get
        {
            return pauseCount > 0;
        }
    }

    public ThrottledWorkQueue(int maxConcurrency, Action<TItem> processItem)
    {
        this.maxConcurrency = maxConcurrency;
        this.processItem = processItem;
        onIdle = delegate
        {
        };
    }

    public ThrottledWorkQueue(int maxConcurrency, Action<TItem> processItem, Action onIdle)
    {
        this.maxConcurrency = maxConcurrency;
        this.processItem = processItem;
        this.onIdle = onIdle;
    }

    public void Pause()
    {
        // Running workers finish their current item, then exit instead of taking pending ones.
        lock (syncRoot)
        {
            pauseCount++;
        }
    }

    public void Resume()
    {
        lock (syncRoot)
        {
            pauseCount--;
            if (pauseCount <= 0)
            {
                // Starts one worker per pending item until the limit is reached; those workers
                // then take the remaining items.
                while (pendingItems.Count > 0 && runningCount < maxConcurrency)
                {
                    TItem nextItem = pendingItems.Dequeue();
                    runningCount++;
                    TaskHelper.EnableExceptionLogging(Task.Run(delegate
                    {
                        ProcessItems(nextItem);
                    }));
                }
            }
        }
    }

    public void Enqueue(TItem item)
    {
        lock (syncRoot)
        {
            // Example with maxConcurrency 2: enqueuing A, B and C starts workers for A and B. C
            // waits until one of them finishes and dequeues it.
            if (pauseCount == 0 && runningCount < maxConcurrency)
            {
                runningCount++;
                TaskHelper.EnableExceptionLogging(Task.Run(delegate
                {
                    ProcessItems(item);
                }));
            }
            else
            {
                pendingItems.Enqueue(item);
            }
        }
    }

    public void Clear()
    {
        lock (syncRoot)
        {
            // Drops only items that have not started; running workers finish their current item.
            pendingItems.Clear();
        }
    }

    /// <summary>
    /// Polls until pendingItems is empty and does not wait for items still being processed. When a
    /// name is given, it prints the name and the pending count and sleeps five seconds between
    /// checks.
    /// </summary>
    public void WaitUntilEmpty(string name = "")
    {
        bool isEmpty = false;
        while (!isEmpty)
        {
            int pendingCount;
            lock (syncRoot)
            {
                pendingCount = pendingItems.Count;
            }
            if (pendingCount == 0)
            {
                isEmpty = true;
            }
            else if (!string.IsNullOrEmpty(name))
            {
                Console.WriteLine(Decrypt("\u0080¿\u008C\u0098µ\u0095p^\u007FeuqCuS/!<>}IFR", "ÆRTjx") + name + Decrypt("", "") + string.Format("{0}", pendingCount));
                Thread.Sleep(5000);
            }
        }
        Console.WriteLine(Decrypt("äÈÀÐ\u009C\u0087¯\u00A0\u00ADº\u0093\u0088\u009D\u0095d*TnzTT@S+'7w8\n\u001ESW¬¨", "1$0\u001B") + name + Decrypt("Ã", "ýZQD\u0095w¿¸\u008D"));
    }

    private void ProcessItems(TItem item)
    {
        bool hasNextItem;
        do
        {
            try
            {
                processItem(item);
            }
            catch (Exception ex)
            {
                // Logs the item type, message and stack trace, then swallows the exception so the
                // worker goes on to the next item.
                Logger.Error(LogMessage.Create(Decrypt("XyoO\u000B]_`37%9C\u0011A\u0005_òåæþÕ\u0089ÑÙ\u009E\u00A0´°¿\u0091\u009C\u0086\u0099\u0093?,h+\\\"T\u0004@", "\u0003ld;2ÚPxÌ"), new object[] { typeof(TItem), ex.Message, ex.StackTrace }), 121);
            }
            hasNextItem = false;
            bool becameIdle = false;
            lock (syncRoot)
            {
                if (pauseCount == 0 && pendingItems.Count > 0)
                {
                    item = pendingItems.Dequeue();
                    hasNextItem = true;
                }
                else
                {
                    runningCount--;
                    if (runningCount == 0)
                    {
                        becameIdle = true;
                    }
                }
            }
            // Called outside the lock, so the callback never runs while syncRoot is held.
            if (becameIdle)
            {
                onIdle();
            }
        }
        while (hasNextItem);
    }

    /// <summary>
    /// XORs character i with (seed + 7i) % 255, where seed is the sum of the key's first four
    /// characters. The modulo binds before the XOR, and applying the method twice restores the
    /// input.
    /// </summary>
    private static string Decrypt(string text, string key)
    {
        char c = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] array = text.ToCharArray();
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = (char)(array[i] ^ (c + i * 7) % 255);
        }
        return new string(array);
    }
}
}
