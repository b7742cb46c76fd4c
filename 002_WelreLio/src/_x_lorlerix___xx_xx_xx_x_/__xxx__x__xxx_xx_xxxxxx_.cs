/*
 * Work queue that runs a handler on items with at most a fixed number of concurrent workers.
 * Enqueue starts a new Task.Run worker if the queue is not paused and a slot is free. Otherwise
 * the item waits in the pending queue. Each worker keeps pulling pending items after finishing
 * one, and releases its slot only when the queue is empty or paused. The idle callback runs when
 * the last worker exits. Pause and resume nest through a counter, and all shared state is guarded
 * by one lock object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    /// <summary>
    /// 任务队列（支持自动异常日志和线程安全）
    /// </summary>
    public class __xxx__x__xxx_xx_xxxxxx_<T>
    {
        private static readonly WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x.ILogger Logger = WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x.______xx_x__x__lorlerix_xxx._lorlerix_x_lorlerix_xx_x__xx(Decode("", "û0h\u0080Zv7n\u0005*ü\u001DB&¡´"));
        /// <summary>
        /// Upper bound on workers. Each worker runs one item at a time, so this is also the limit
        /// on concurrent handler calls.
        /// </summary>
        private readonly int _maxConcurrency;
        private readonly Action<T> _handler;
        /// <summary>
        /// Number of live worker loops, raised when one is started and lowered when one exits. It
        /// is guarded by the lock object.
        /// </summary>
        private int _runningCount;
        /// <summary>
        /// Nesting counter: two pauses need two resumes before work starts again.
        /// </summary>
        private int _pauseCount;
        private readonly object _syncRoot = new object();
        private readonly Queue<T> _pending = new Queue<T>();
        /// <summary>
        /// Called outside the lock whenever the running count drops to zero. The two-argument
        /// constructor installs a no-op.
        /// </summary>
        private readonly Action _onIdle;

        public __xxx__x__xxx_xx_xxxxxx_(int maxConcurrency, Action<T> handler)
        {
            _maxConcurrency = maxConcurrency;
            _handler = handler;
            _onIdle = () => { };
        }

        public __xxx__x__xxx_xx_xxxxxx_(int maxConcurrency, Action<T> handler, Action onIdle)
        {
            _maxConcurrency = maxConcurrency;
            _handler = handler;
            _onIdle = onIdle;
        }
        public bool ____xxxxxxx_x____xx_xx__
        {
            get { return _pauseCount > 0; } // 是否暂停
        }

        /// <summary>
        /// 暂停任务处理
        /// </summary>
        public void _xxxxxx_x__x_x___x_()
        {
            lock (_syncRoot)
            {
                _pauseCount++; // 增加暂停计数
            }
        }

        /// <summary>
        /// 恢复任务处理
        /// </summary>
        public void _x__xx__x_xxx_x_xx____()
        {
            lock (_syncRoot)
            {
                // Resuming without a matching pause pushes the counter below zero. Enqueue and the
                // worker loop test for exactly zero, so those paths stay held until more pauses
                // bring it back.
                _pauseCount--;
                if (_pauseCount <= 0)
                {
                    // 启动任务处理队列中剩余的项
                    while (_pending.Count > 0 && _runningCount < _maxConcurrency)
                    {
                        // Each pending item starts its own worker until the concurrency limit is
                        // reached. The rest are picked up by those workers as they finish.
                        var next = _pending.Dequeue();
                        _runningCount++;
                        // Workers are started inside the lock, but only after the running count
                        // has been raised, so a concurrent enqueue cannot exceed the limit.
                        WelreLio.Common.ConcurrencyHelpers.EnableExceptionLogging(Task.Run(() => ProcessLoop(next)));
                    }
                }
            }
        }

        /// <summary>
        /// 入队任务（线程安全，如果并发未满且无暂停，立即处理）
        /// </summary>
        public void __lorlerix____xx_xx____xxx(T item)
        {
            lock (_syncRoot)
            {
                // Example with a limit of 2: enqueueing a, b and c starts workers for a and b, and
                // c waits here. When a finishes, its worker takes c instead of exiting.
                if (_pauseCount == 0 && _runningCount < _maxConcurrency)
                {
                    _runningCount++;
                    WelreLio.Common.ConcurrencyHelpers.EnableExceptionLogging(Task.Run(() => ProcessLoop(item)));
                    return;
                }
                _pending.Enqueue(item);
            }
        }

        /// <summary>
        /// 判断是否包含指定对象
        /// </summary>
        public bool __x___xx_x_x__xxx__lorlerix(T item)
        {
            lock (_syncRoot)
            {
                // Only items still waiting are checked. An item that a worker is currently
                // handling is not found.
                return _pending.Contains(item);
            }
        }

        /// <summary>
        /// 清空队列中未处理的任务
        /// </summary>
        public void __xx__xxxxxx_xxx_x_x__xx()
        {
            lock (_syncRoot)
            {
                // Only waiting items are dropped. Running handlers finish their current item and
                // then find the queue empty.
                _pending.Clear();
            }
        }

        /// <summary>
        /// 等待队列清空（定期输出日志）
        /// </summary>
        /// <param name="tag">日志标识</param>
        /// <param name="intervalMs">检查间隔（毫秒）</param>
        public void _lorlerix_x_x_xx_x___x___x(string tag = "", int intervalMs = 5000)
        {
            // Polls the pending count under the lock and sleeps between checks. It returns as soon
            // as nothing is waiting, even while handlers are still running.
            var done = false;
            while (!done)
            {
                int pendingCount;
                lock (_syncRoot)
                {
                    pendingCount = _pending.Count;
                }

                if (pendingCount == 0)
                {
                    done = true;
                    continue;
                }

                if (!string.IsNullOrEmpty(tag))
                {
                    Logger.___x_x_x___xx_x_xxx___x_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Decode("", "Z\u0089´Ø<\u009EoÇ") + tag + Decode("", "\u008BµÍ¤í") + $"{pendingCount}"));
                }
                // This blocks the calling thread, so it should not be called from a handler of
                // this queue.
                Thread.Sleep(intervalMs);
            }
            Logger.___x_x_x___xx_x_xxx___x_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Decode("ZJBV\u001A\u0005->#8\u0011\u000E\u001B\u0017ç§ËãùÑÓÅÐÖ¨ªô½\u008D\u009BÐÚÓ&", "Bè)É%*Í") + tag + Decode("\u008B", "")));
        }

        /// <summary>
        /// 任务执行核心逻辑（异常捕获 + 队列消费）
        /// </summary>
        private void ProcessLoop(T item)
        {
            bool hasNext;
            do
            {
                try
                {
                    // A handler exception is logged with the item type, message and stack trace
                    // and then swallowed, so one failing item never stops the worker.
                    _handler(item);
                }
                catch (Exception ex)
                {
                    Logger._xx_x_xx____xxxxxx_x_xx_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Decode("àÑ·§óµ\u0087È\u009B\u008F\u008D`,h*\\\u0008[^O!<r8\u000EG\u000B\r\u001FæúåñðÈ\u0097\u0094Àó´Ú¬ì\u0098", "\u0016\t8`Ú"), new object[] { typeof(T), ex.Message, ex.StackTrace }));
                }

                hasNext = false;
                var becameIdle = false;
                lock (_syncRoot)
                {
                    // A worker picks the next item only when not paused. While paused it exits and
                    // gives up its slot, and resume starts fresh workers later.
                    if (_pauseCount == 0 && _pending.Count > 0)
                    {
                        item = _pending.Dequeue();
                        hasNext = true;
                    }
                    else
                    {
                        // This decrement is the only place a slot is freed, and it happens in the
                        // same lock as the empty-queue check. An enqueue therefore either sees a
                        // free slot or its item is taken by a worker.
                        _runningCount--;
                        if (_runningCount == 0)
                        {
                            becameIdle = true;
                        }
                    }
                }

                // The idle flag is set inside the lock but the callback runs after leaving it, so
                // the callback may call back into the queue without blocking on the lock.
                if (becameIdle)
                {
                    _onIdle();
                }
            } while (hasNext);
        }
        /// <summary>
        /// Same character transform as in the cache: XOR with (sum of the first four seed
        /// characters + 7 * index) % 255.
        /// </summary>
        private static string Decode(string data, string seed)
        {
            char key = (char)(seed[0] + seed[1] + seed[2] + seed[3]);
            char[] chars = data.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((key + (i * 7)) % 255));
            }
            return new string(chars);
        }
    }
}
