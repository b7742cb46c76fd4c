/*
 * Runs items through a process delegate on at most maxWorkers tasks at once and parks any surplus
 * in a pending queue guarded by syncRoot. Enqueue and Resume start worker tasks, and each task is
 * passed to EnableExceptionLogging. A worker keeps pulling pending items after each one, and frees
 * its slot only when nothing is pending or the queue is paused. The worker that brings
 * activeWorkers to zero calls onIdle. Pause and Resume nest through a counter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using _xxxxx___x_xx__xx__x__ = WelreLio.Common.ConcurrencyHelpers;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// A task scheduler with a fixed amount of threads for processing many requests without creating an enormous
    /// amount of tasks, which generally causes the thread pool to over-saturate and degrade performance.
    /// </summary>
    public class WorkQueue<T>
    {
        /// <summary>
        /// A no-op onIdle lets Work call it without a null check.
        /// </summary>
        public WorkQueue(int maxWorkers, Action<T> process)
        {
            this.maxWorkers = maxWorkers;
            this.process = process;
            this.onIdle = delegate
            {
            };
        }

        /// <summary>
        /// onIdle runs on whichever worker thread becomes the last one active.
        /// </summary>
        public WorkQueue(int maxWorkers, Action<T> process, Action onIdle)
        {
            this.maxWorkers = maxWorkers;
            this.process = process;
            this.onIdle = onIdle;
        }

        /// <summary>
        /// pauseCount is read without taking syncRoot.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return this.pauseCount > 0;
            }
        }

        public void Pause()
        {
            lock (this.syncRoot)
            {
                this.pauseCount++;
            }
        }

        /// <summary>
        /// Each Resume must match an earlier Pause. Workers are restarted only when the count
        /// returns to zero.
        /// </summary>
        public void Resume()
        {
            lock (this.syncRoot)
            {
                this.pauseCount--;
                bool stillPaused = this.pauseCount > 0;
                if (!stillPaused)
                {
                    // Fills only the free slots. With maxWorkers 2, one worker active and five
                    // items pending, one task starts and four items wait for the running workers
                    // to drain.
                    while (this.pending.Count > 0 && this.activeWorkers < this.maxWorkers)
                    {
                        T item = this.pending.Dequeue();
                        this.activeWorkers++;
                        // item is declared inside the loop, so each task captures its own item.
                        _xxxxx___x_xx__xx__x__.EnableExceptionLogging(Task.Run(delegate ()
                        {
                            this.Work(item);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// An item runs at once only when the queue is unpaused and a slot is free. Otherwise it
        /// waits in pending until an active worker's loop or Resume picks it up.
        /// </summary>
        public void Enqueue(T item)
        {
            lock (this.syncRoot)
            {
                if (this.pauseCount == 0 && this.activeWorkers < this.maxWorkers)
                {
                    this.activeWorkers++;
                    _xxxxx___x_xx__xx__x__.EnableExceptionLogging(Task.Run(delegate ()
                    {
                        this.Work(item);
                    }));
                }
                else
                {
                    this.pending.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Discards waiting items only; items already being processed keep running.
        /// </summary>
        public void Clear()
        {
            lock (this.syncRoot)
            {
                this.pending.Clear();
            }
        }

        /// <summary>
        /// Polls the pending count until it reaches zero. It does not wait for running items to
        /// finish. With an empty name it spins without sleeping. With a name it prints progress and
        /// sleeps five seconds between checks.
        /// </summary>
        public void WaitUntilEmpty(string name = "")
        {
            bool queueEmpty = false;
            while (!queueEmpty)
            {
                int count;
                lock (this.syncRoot)
                {
                    count = this.pending.Count;
                }
                if (count == 0)
                {
                    queueEmpty = true;
                }
                else
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        Console.WriteLine(WorkQueue<T>.Decode("", "") + name + WorkQueue<T>.Decode("¦\u00A0¹»\u0081\u0089ßÑ\u009E±\u00AD\u00A0±\u0092ÈÒÖ", "¹  \u008C") + string.Format("{0}", count));
                        Thread.Sleep(5000);
                    }
                }
            }
            Console.WriteLine(WorkQueue<T>.Decode("®\u009E\u0096e'JpmVOD]V(*t\u001E\u0014\u000C\u0002\u000E\níåýý\u0081ÎÀÄ\u009Déæò", "") + name + WorkQueue<T>.Decode("Ú", "â\u009Eä\u008E8AÛ"));
        }

        /// <summary>
        /// A failing item is caught and logged with its type, message and stack trace, so the
        /// worker moves on to the next item.
        /// </summary>
        private void Work(T item)
        {
            bool hasNextItem;
            do
            {
                try
                {
                    this.process(item);
                }
                catch (Exception ex)
                {
                    WorkQueue<T>.Logger.Error(WelreLio.Sys.Logging.LogMessage.Create(WorkQueue<T>.Decode("ªj~x:NN\u000FBD4.r\"P\u001AN\u0001\u0014ñïæ¸þÈ\u008DÑÃ¡¬\u00A0£·\u008A\u0082ÉÚy8m\u001De\u0017Q", "\u00AD\nSò½ÌúÎz "), new object[]
                    {
                    typeof(T),
                    ex.Message,
                    ex.StackTrace
                    }), 121);
                }
                hasNextItem = false;
                bool becameIdle = false;
                lock (this.syncRoot)
                {
                    // A paused worker gives up its slot and leaves pending items for Resume to
                    // restart.
                    if (this.pauseCount == 0 && this.pending.Count > 0)
                    {
                        item = this.pending.Dequeue();
                        hasNextItem = true;
                    }
                    else
                    {
                        this.activeWorkers--;
                        if (this.activeWorkers == 0)
                        {
                            becameIdle = true;
                        }
                    }
                }
                // onIdle runs after the lock is released, so a slow handler does not block Enqueue
                // or other workers. An Enqueue on another thread can start a new worker before
                // onIdle runs.
                if (becameIdle)
                {
                    this.onIdle();
                }
            } while (hasNextItem);
        }

        private static string Decode(string text, string key)
        {
            char c = (char)((int)key[0] + (int)key[1] + (int)key[2] + (int)key[3]);
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)(array[i] ^ (int)(c + (char)(i * 7)) % 255);
            }
            return new string(array);
        }

        private readonly int maxWorkers;

        private readonly Action<T> process;

        private readonly Action onIdle;

        private int activeWorkers;

        private int pauseCount;

        private readonly object syncRoot = new object();

        private readonly Queue<T> pending = new Queue<T>();

        /// <summary>
        /// Each closed WorkQueue type gets its own static Logger, created once from a name produced
        /// by Decode.
        /// </summary>
        private static readonly WelreLio.Sys.Logging.ILogger Logger = WelreLio.Sys.Logging.LoggerFactory.GetLogger(WorkQueue<T>.Decode("m(\"\u000C'=\n\u0004_+\u0006õ£ÙîÎÝÙãÖ·©²¾\u0084\u008C¸\u0099\u008FniaJNGC", ""));
    }
}
