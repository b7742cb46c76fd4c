/*
 * Runs the same scenarios against parallel versions of shared helpers from several namespaces and
 * expects identical results: keyed trees, breadth-first traversals, object pools, usage-tracking
 * caches, a reference-counted LRU cache, throttled work queues, easing and min/max helpers, size
 * and point structs, and static signals. Most tests build a structure, drive it through a short
 * sequence of calls and compare with hand-traced expectations. The queue tests share RunLimited,
 * which holds every work item at a gate until at least two are running, then releases them and
 * waits for the idle callback. Thread-based waits use 5000 ms timeouts, so a hang fails the test
 * rather than blocking it.
 */
using System.Collections.Concurrent;
using CoreFx.System.Drawing;
using WelreLio.Common;
using Xunit;
using Lor = WelreLio._xxx__xxx__xx__x__x_lorlerix;

namespace WelreLio.Tests;

public class CommonStructuresTests
{
    /// <summary>
    /// Minimal keyed item, so the keyed trees have an int key to search by.
    /// </summary>
    public class Item : IKeyedItem<int>
    {
        public int Key { get; set; }
    }

    // Parent links, keyed lookup of a descendant, breadth-first enumeration.
    [Fact]
    public void TreeAncestorsKeyedFindAndBreadthFirstOrder()
    {
        var root = new KeyedTreeNode<Item, int>(new Item { Key = 1 });
        // Parent is set by hand and the child is added to Children separately, because
        // Children.Add leaves Parent unset (see the next test); GetAncestors needs the Parent
        // links and Find needs the Children lists.
        var c2 = new KeyedTreeNode<Item, int>(new Item { Key = 2 }) { Parent = root };
        var c3 = new KeyedTreeNode<Item, int>(new Item { Key = 3 }) { Parent = c2 };
        root.Children.Add(c2);
        c2.Children.Add(c3);

        // Ancestors come nearest first: c3's parent c2, then root; the root has none, so its list
        // is empty.
        Assert.Equal(new TreeNode<Item>[] { c2, root }, c3.GetAncestors());
        Assert.Empty(root.GetAncestors());
        var sysRoot = new Sys.TreeNode<int>(1);
        Assert.Equal(new[] { sysRoot }, new Sys.TreeNode<int>(2) { Parent = sysRoot }.GetAncestors());
        // Find reaches two levels down and returns the very node instance, not a copy of its item.
        Assert.Same(c3, root.Find(3));
        Assert.False(root.Contains(9));

        // This child function forms a complete binary tree: 1 has 2 and 3, 2 has 4 and 5, 3 has 6
        // and 7, and nodes of 4 or more are leaves, so level order from 1 is exactly 1 to 7.
        Func<int, IEnumerable<int>> children = n => n < 4 ? new[] { 2 * n, 2 * n + 1 } : new int[0];
        Assert.Equal(Enumerable.Range(1, 7), new BreadthFirstTraversal<int>(children).Traverse(1));
        Assert.Equal(Enumerable.Range(1, 7), new Lor.BreadthFirstTraversal<int>(children).Enumerate(1));
        Assert.Equal(Enumerable.Range(1, 7), new Sys.BreadthFirstWalker<int>(children).Walk(1));
        // Starting at a leaf yields only the start node itself.
        Assert.Equal(new[] { 9 }, new BreadthFirstTraversal<int>(children).Traverse(9));
    }

    // The rules the lookups rest on, for every built keyed tree: the root is never compared,
    // Children.Add sets no Parent, and a child that is not keyed fails the cast.
    [Fact]
    public void KeyedLookupsSkipTheRootAndRejectPlainChildren()
    {
        var root = new KeyedTreeNode<Item, int>(new Item { Key = 1 });
        var child = new KeyedTreeNode<Item, int>(new Item { Key = 2 });
        root.Children.Add(child);
        Assert.Null(child.Parent);
        // Find(1) on the root gives null although the root holds key 1, because the root's own key
        // is never compared.
        Assert.Null(root.Find(1));
        // A plain TreeNode child makes the search throw InvalidCastException, since each
        // descendant is cast to the keyed type before its key is read.
        root.Children.Add(new TreeNode<Item>(new Item { Key = 5 }));
        Assert.Throws<InvalidCastException>(() => root.Find(5));

        var logic = new Logic.KeyedTreeNode<Item, int>(new Item { Key = 1 });
        logic.Children.Add(new Logic.KeyedTreeNode<Item, int>(new Item { Key = 2 }));
        Assert.Null(logic.FindByKey(1));
        Assert.True(logic.ContainsKey(2));

        var x = new _x_______xxx_xxx__x_x_.KeyedTreeNode<Item, int>(new Item { Key = 1 });
        x.Children.Add(new _x_______xxx_xxx__x_x_.KeyedTreeNode<Item, int>(new Item { Key = 2 }));
        Assert.Null(x.FindNode(1));
        Assert.True(x.ContainsKey(2));

        var streamed = new BrainCom.StreamedKeyedTreeT<Item, int>(new Item { Key = 1 });
        streamed.Children.Add(new BrainCom.StreamedKeyedTreeT<Item, int>(new Item { Key = 2 }));
        Assert.False(streamed.KeyExists(1));
        // GetKeyedChild must return the stored child instance itself.
        Assert.Same(streamed.Children[0], streamed.GetKeyedChild(2));

        var lor = new Lor.KeyedTreeNode<Item, int>(new Item { Key = 1 });
        var lorChild = new Lor.KeyedTreeNode<Item, int>(new Item { Key = 2 }) { Parent = lor };
        lor.Children.Add(lorChild);
        Assert.Null(lor.FindDescendant(1));
        Assert.True(lor.ContainsDescendant(2));
        Assert.Equal(new[] { lor }, lorChild.GetAncestors());
        // The same cast rule as the first tree: once a plain node is among the children,
        // FindDescendant throws.
        lor.Children.Add(new Lor.TreeNode<Item>(new Item { Key = 5 }));
        Assert.Throws<InvalidCastException>(() => lor.FindDescendant(5));
    }

    // Object pool gives a new object when empty and the returned one back.
    [Fact]
    public void ObjectPoolsReuseReturnedInstances()
    {
        var pool = new ObjectPool<List<int>>();
        var first = pool.Get();
        pool.Return(first);
        // Count is the number of idle instances held: 1 after the Return and 0 once Get has taken
        // it back.
        Assert.Equal(1, pool.Count);
        Assert.Same(first, pool.Get());
        Assert.Equal(0, pool.Count);
        // From an empty pool, Get makes a new instance, so it differs from the one handed out
        // before.
        Assert.NotSame(first, pool.Get());

        var lor = new Lor.ObjectPool<List<int>>();
        var a = lor.Get();
        lor.Return(a);
        Assert.Same(a, lor.Get());
        var sys = new Sys.ObjectPool<List<int>>();
        var b = sys.Get();
        sys.Return(b);
        Assert.Equal(1, sys.Count);
        Assert.Same(b, sys.Get());
    }

    // Usage-tracking caches drop what was not used since the last reset.
    [Fact]
    public void UsageCachesDropEntriesUnusedSinceReset()
    {
        int calls = 0;
        var cache = new UsageTrackingCache<string, int>(k => { calls++; return k.Length; });
        cache.GetOrAdd("ab");
        cache.GetOrAdd("ab");
        // Trace: "ab" computes (calls 1), the second "ab" is cached, "xyz" computes (calls 2).
        // Every key has been used since the cache was created, so the RemoveUnused that follows
        // drops nothing and the next "xyz" is still cached.
        cache.GetOrAdd("xyz");
        cache.RemoveUnused();
        cache.GetOrAdd("xyz");
        Assert.Equal(2, calls);
        // ClearUsage wipes the marks; only "ab" is marked again, so RemoveUnused drops "xyz" and
        // its next lookup computes again, bringing calls to 3.
        cache.ClearUsage();
        cache.GetOrAdd("ab");
        cache.RemoveUnused();
        cache.GetOrAdd("xyz");
        Assert.Equal(3, calls);

        int lorCalls = 0;
        var lor = new Lor.CleanupDictionary<string, int>(k => ++lorCalls);
        // Same trace: ab computes 1, xyz computes 2, the marks are cleared, ab is reused, xyz is
        // dropped and then recomputed as 3.
        lor.Get("ab"); lor.Get("xyz"); lor.ClearUsage(); lor.Get("ab"); lor.RemoveUnused(); lor.Get("xyz");
        Assert.Equal(3, lorCalls);
        int sysCalls = 0;
        var sys = new Sys.UsageTrackingCache<string, int>(k => ++sysCalls);
        sys.Get("ab"); sys.Get("xyz"); sys.ResetUsage(); sys.Get("ab"); sys.RemoveUnused(); sys.Get("xyz");
        Assert.Equal(3, sysCalls);
    }

    // The ref-counted LRU cache evicts the least recent unreferenced entry and raises Evicted.
    [Fact]
    public void RefCountedLruCacheEvictsUnreferencedEntries()
    {
        var cache = new RefCountedLruCache<string, string>(2, false);
        var evicted = new List<string>();
        cache.Evicted += (s, v) => evicted.Add(v);
        // Add counts as one reference and Get as another, so both Releases are needed to bring "A"
        // to zero and make it evictable.
        cache.Add("a", "A");
        cache.Get("a");
        cache.Release("A");
        cache.Release("A");
        cache.Add("b", "B");
        // The third key exceeds capacity 2; "B" and "C" still hold their Add references, so "A",
        // the least recent unreferenced entry, is the one evicted.
        cache.Add("c", "C");
        Assert.Equal(new[] { "A" }, evicted);
        Assert.Null(cache.Get("a"));
        Assert.Equal("C", cache.Get("c"));
    }

    // The rules of the LRU cache: Release below zero and of an unknown value throw, evictReferenced
    // evicts the oldest entry anyway, EvictAll empties, and a re-added key keeps its new value.
    [Fact]
    public void RefCountedLruCacheRules()
    {
        var cache = new RefCountedLruCache<string, string>(1, true);
        var evicted = new List<string>();
        cache.Evicted += (s, v) => evicted.Add(v);
        cache.Add("a", "A");
        cache.Release("A");
        // Releasing once more after the count has reached zero throws a plain Exception.
        Assert.Throws<Exception>(() => cache.Release("A"));
        // A value that was never added throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => cache.Release("Z"));
        cache.Add("b", "B");
        Assert.Equal(new[] { "A" }, evicted);
        // EvictAll also evicts "B", whose Add reference was never released, and raises Evicted for
        // it.
        cache.EvictAll();
        Assert.Equal(new[] { "A", "B" }, evicted);

        var readd = new RefCountedLruCache<string, string>(3, false);
        readd.Add("a", "A");
        readd.Release("A");
        readd.Add("b", "B");
        readd.Release("B");
        // Re-adding "a" with a new value while "b" is released: with four keys in a capacity of 3,
        // the test expects "b" to be evicted and "A2" to survive, so no stale node for "a" may
        // remain whose eviction would drop the new entry.
        readd.Add("a", "A2");
        readd.Add("c", "C");
        readd.Add("d", "D");
        Assert.Equal("A2", readd.Get("a"));
        Assert.Null(readd.Get("b"));
    }

    // Gets and releases of one key on several threads lose no count, and a Get that races
    // the eviction or re-adding of its key does not throw.
    [Fact]
    public void RefCountedLruCacheKeepsCountsAcrossThreads()
    {
        var counted = new RefCountedLruCache<int, string>(1, false);
        counted.Add(0, "0");
        // Four threads each run 20000 Get/Release pairs, a net change of zero, so only the Add
        // reference should remain; a lost update would leave the count off.
        Parallel.For(0, 4, _ => { for (int i = 0; i < 20000; i++) { counted.Get(0); counted.Release("0"); } });
        // This Release takes the count to zero, so the next one must throw; if any increment or
        // decrement had been lost, one of these two asserts fails.
        counted.Release("0");
        Assert.Throws<Exception>(() => counted.Release("0"));

        var churn = new RefCountedLruCache<int, string>(1, true);
        // Thread 0 re-adds keys 0 and 1 in turn in a capacity-1 cache that evicts referenced
        // entries, while three threads Get them; the test passes if nothing throws.
        Parallel.For(0, 4, t => { for (int i = 0; i < 50000; i++) { if (t == 0) churn.Add(i % 2, $"{i % 2}"); else churn.Get(i % 2); } });
    }

    /// <summary>
    /// start receives the work delegate and an onIdle delegate to wire into a queue; RunLimited
    /// returns the highest number of items seen running at once and how many items ran.
    /// </summary>
    private static (int max, int ran) RunLimited(Action<Action<int>, Action> start, ManualResetEventSlim idle)
    {
        int running = 0, max = 0, ran = 0;
        var gate = new ManualResetEventSlim(false);
        start(i =>
        {
            int now = Interlocked.Increment(ref running);
            // Math.Max followed by the store is a read-modify-write, so it runs under a lock to
            // avoid losing a higher count.
            lock (gate) { max = Math.Max(max, now); }
            // Each item blocks here, so items pile up to the queue's limit; the 5000 ms timeout
            // stops a missed release from hanging the test.
            gate.Wait(5000);
            Interlocked.Decrement(ref running);
            Interlocked.Increment(ref ran);
        }, () => idle.Set());
        // Waits until two items are running, then sleeps 50 ms to give a third item the chance to
        // start if the limit were not kept.
        SpinWait.SpinUntil(() => Volatile.Read(ref running) >= 2, 5000);
        Thread.Sleep(50);
        gate.Set();
        // The idle callback must fire within 5 s once every item has run.
        Assert.True(idle.Wait(5000));
        return (max, ran);
    }

    // The throttled work queues run every item, at most 2 at once, and call onIdle.
    [Fact]
    public void WorkQueuesRunAllItemsWithinTheirLimit()
    {
        int idleCalls = 0;
        var idle = new ManualResetEventSlim(false);
        ThrottledWorkQueue<int> queue = null;
        var (max, ran) = RunLimited((work, onIdle) =>
        {
            queue = new ThrottledWorkQueue<int>(2, work, () => { Interlocked.Increment(ref idleCalls); onIdle(); });
            for (int i = 0; i < 5; i++) queue.Enqueue(i);
        }, idle);
        // (2, 5) means the limit of 2 was reached, never passed, and all five items ran.
        Assert.Equal((2, 5), (max, ran));
        Thread.Sleep(50);
        // After a further pause, onIdle must have fired exactly once, not once per item.
        Assert.Equal(1, idleCalls);
        queue.WaitUntilEmpty();

        var lorIdle = new ManualResetEventSlim(false);
        Assert.Equal((2, 5), RunLimited((work, onIdle) =>
        {
            var q = new Lor.WorkQueue<int>(2, work, onIdle);
            for (int i = 0; i < 5; i++) q.Enqueue(i);
        }, lorIdle));
        var sysIdle = new ManualResetEventSlim(false);
        Assert.Equal((2, 5), RunLimited((work, onIdle) =>
        {
            var q = new Sys.WorkQueue<int>(2, work, onIdle);
            for (int i = 0; i < 5; i++) q.Enqueue(i);
        }, sysIdle));
    }

    // The queue rules: nothing starts while paused, queued items are seen by IsQueued
    // (the .2 part reads the same queue), ClearQueue drops them, Resume runs the rest.
    [Fact]
    public void WorkQueuePauseResumeAndClear()
    {
        var ran = new ConcurrentBag<int>();
        var idle = new ManualResetEventSlim(false);
        var queue = new ThrottledWorkQueue<int>(2, ran.Add, () => idle.Set());
        // While the queue is paused, enqueued items must wait: none of them runs within the next
        // 50 ms.
        queue.Pause();
        Assert.True(queue.IsPaused);
        queue.Enqueue(1);
        queue.Enqueue(2);
        queue.Enqueue(3);
        Thread.Sleep(50);
        Assert.Empty(ran);
        Assert.True(queue.IsQueued(2));
        // ClearQueue drops 1, 2 and 3 before they ever run, so after Resume only 4 runs and then
        // idle fires.
        queue.ClearQueue();
        Assert.False(queue.IsQueued(2));
        queue.Enqueue(4);
        queue.Resume();
        Assert.False(queue.IsPaused);
        Assert.True(idle.Wait(5000));
        Assert.Equal(new[] { 4 }, ran);

        var lorRan = new ConcurrentBag<int>();
        var lorIdle = new ManualResetEventSlim(false);
        // With a limit of 1, after Resume both items run one at a time and idle follows.
        var lor = new Lor.WorkQueue<int>(1, lorRan.Add, () => lorIdle.Set());
        lor.Pause();
        lor.Enqueue(1);
        lor.Enqueue(2);
        Thread.Sleep(50);
        Assert.Empty(lorRan);
        lor.Resume();
        Assert.True(lorIdle.Wait(5000));
        Assert.Equal(2, lorRan.Count);
    }

    // Cosine easing, min/max of four, hash combine.
    [Fact]
    public void EasingMinMaxAndHashCombine()
    {
        // The expected values are (1 − cos πt) / 2; for example t = 0.25 gives (1 − 0.7071068) / 2
        // = 0.1464466.
        var expected = new[] { 0f, 0.1464466f, 0.5f, 1f };
        var t = new[] { 0, 0.25, 0.5, 1 };
        Func<double, float>[] eases = { MathHelper.CosineEase, MathUtil.EaseInOutSine, Lor.Easing.EaseInOutSine, Sys.MathHelper.CosineInterpolate };
        foreach (var ease in eases)
        {
            for (int i = 0; i < t.Length; i++)
            {
                // Compared to 5 decimal places, so small float differences between the
                // implementations pass.
                Assert.Equal(expected[i], ease(t[i]), 5);
            }
        }
        Assert.Equal((1f, 4f), (MathHelper.Min(3, 1, 4, 2), MathHelper.Max(3, 1, 4, 2)));
        Assert.Equal((1f, 4f), (MathUtil.Min4(3, 1, 4, 2), MathUtil.Max4(3, 1, 4, 2)));
        Assert.Equal((1f, 4f), (Lor.Easing.Min(3, 1, 4, 2), Lor.Easing.Max(3, 1, 4, 2)));
        Assert.Equal((1f, 4f), (Sys.MathHelper.Min(3, 1, 4, 2), Sys.MathHelper.Max(3, 1, 4, 2)));
        // HashHelpers.Combine(1, 2) = ((1 << 5) + 1) ^ 2
        Assert.Equal(35, new Size(1, 2).GetHashCode());
        Assert.Equal(35, new PixelPoint(1, 2).GetHashCode());
    }

    // Size and point structs.
    [Fact]
    public void SizeAndPointStructs()
    {
        // The packed int splits into a width of 3 from the low 16 bits and a height of 5 from the
        // high 16 bits.
        Assert.Equal(new Size(3, 5), new Size(0x00050003));
        Assert.Equal(new Size(11, 22), new Size(1, 2) + new PixelPoint(10, 20));
        Assert.Equal(new PixelPoint(11, 22), new PixelPoint(1, 2) + new Size(10, 20));
        Assert.Equal(new PrecisePoint(1.5f, 2.5f), new PrecisePoint(1, 2) + new SizeF(0.5f, 0.5f));
        var f = new SizeF(1.2f, 2.7f);
        // For 1.2 × 2.7: Ceiling gives 2 × 3, Truncate gives 1 × 2 and Round gives 1 × 3.
        Assert.Equal(new Size(2, 3), Size.Ceiling(f));
        Assert.Equal(new Size(1, 2), Size.Truncate(f));
        Assert.Equal(new Size(1, 3), Size.Round(f));
        Assert.Equal(new PixelPoint(2, 3), PixelPoint.Ceiling(new PrecisePoint(1.2f, 2.7f)));
        // Size converts implicitly to SizeF and keeps its values.
        SizeF widened = new Size(1, 2);
        Assert.Equal(new SizeF(1, 2), widened);
        Assert.True(new Size(1, 2) != new Size(2, 1));
        Assert.True(new Size(0, 0).IsEmpty);
        Assert.NotNull(new Size(1, 2).ToString());
    }

    // Static signals call their subscriber once per raise; with none, raising does not throw.
    [Fact]
    public void StaticSignalsCallSubscribersAndIgnoreNone()
    {
        // Each signal class is reduced to subscribe, unsubscribe and raise delegates, so one loop
        // checks them all.
        var raises = new (Action<EventHandler> add, Action<EventHandler> remove, Action raise)[]
        {
            (h => Events.AppSignal.Signaled += h, h => Events.AppSignal.Signaled -= h, Events.AppSignal.RaiseSignaled),
            (h => Events.GlobalSignal.Raised += h, h => Events.GlobalSignal.Raised -= h, Events.GlobalSignal.Raise),
            (h => Notifications.GlobalSignal.Signaled += h, h => Notifications.GlobalSignal.Signaled -= h, Notifications.GlobalSignal.Raise),
            (h => Notifications.GlobalNotifier.Notified += h, h => Notifications.GlobalNotifier.Notified -= h, Notifications.GlobalNotifier.Raise),
            (h => Notifications.SignalHub.Signaled += h, h => Notifications.SignalHub.Signaled -= h, Notifications.SignalHub.Raise),
            (h => Notifications.NotificationHub.Notified += h, h => Notifications.NotificationHub.Notified -= h, Notifications.NotificationHub.RaiseNotified),
            (h => Signals.AppSignal.SignalRaised += h, h => Signals.AppSignal.SignalRaised -= h, Signals.AppSignal.RaiseSignal),
            (h => Signals.GlobalSignal.Triggered += h, h => Signals.GlobalSignal.Triggered -= h, Signals.GlobalSignal.Raise),
            (h => drasaren.GlobalSignal.Raised += h, h => drasaren.GlobalSignal.Raised -= h, drasaren.GlobalSignal.Raise),
        };
        foreach (var (add, remove, raise) in raises)
        {
            int calls = 0;
            // Each raise must pass a null sender and the shared EventArgs.Empty instance.
            EventHandler handler = (s, e) => { Assert.Null(s); Assert.Same(EventArgs.Empty, e); calls++; };
            add(handler);
            raise();
            raise();
            remove(handler);
            // The third raise comes after the handler is removed, so the count must stay at 2;
            // this raise also shows that raising with no subscriber does not throw.
            raise();
            Assert.Equal(2, calls);
        }
    }
}
