using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelreLio.Sys.Logging;

namespace WelreLio.Common
{
	public partial class ThrottledWorkQueue<TItem>
	{
#if REPEAT_NOT_BUILT // repeat of members ThrottledWorkQueue.cs builds
		private readonly int maxConcurrency;

		private readonly Action<T> processItem;

		private readonly Action onIdle;
#endif

		private readonly object sync = new object();

		private readonly Queue<TItem> pending = new Queue<TItem>();

#if REPEAT_NOT_BUILT // repeat of members ThrottledWorkQueue.cs builds
		private int runningCount;

		private int pauseCount;

		private static readonly ILogger Logger = LogManager.GetLogger(Decode("{^X\u0006930\u000EI=\u000C\u000F\u00ADÇäôëÏùÜÉ§¨´²º²\u0083\u0081\u0091g{@xqI", ""));
#endif

#if REPEAT_NOT_BUILT // repeat of members ThrottledWorkQueue.cs builds
		public ThrottledWorkQueue(int maxConcurrency, Action<T> processItem)
		{
			this.maxConcurrency = maxConcurrency;
			this.processItem = processItem;
			onIdle = () => { };
		}

		public ThrottledWorkQueue(int maxConcurrency, Action<T> processItem, Action onIdle)
		{
			this.maxConcurrency = maxConcurrency;
			this.processItem = processItem;
			this.onIdle = onIdle;
		}

		public bool IsPaused => pauseCount > 0;

		public void Pause()
		{
			lock (sync)
			{
				pauseCount++;
			}
		}
#endif

		private static string Decode(string text, string key)
		{
			char seed = (char)(key[0] + key[1] + key[2] + key[3]);
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)(chars[i] ^ ((int)seed + i * 7) % 255);
			}
			return new string(chars);
		}

#if REPEAT_NOT_BUILT // repeat of members ThrottledWorkQueue.cs builds
		public void Resume()
		{
			lock (sync)
			{
				pauseCount--;
				if (pauseCount <= 0)
				{
					while (pending.Count > 0 && runningCount < maxConcurrency)
					{
						T item = pending.Dequeue();
						runningCount++;
						ConcurrencyHelpers.EnableExceptionLogging(Task.Run(delegate
						{
							Process(item);
						}));
					}
				}
			}
		}

		public void Enqueue(T item)
		{
			lock (sync)
			{
				if (pauseCount == 0 && runningCount < maxConcurrency)
				{
					runningCount++;
					ConcurrencyHelpers.EnableExceptionLogging(Task.Run(delegate
					{
						Process(item);
					}));
				}
				else
				{
					pending.Enqueue(item);
				}
			}
		}
#endif

		public bool IsQueued(TItem item)
		{
			lock (syncRoot)
			{
				return pendingItems.Contains(item);
			}
		}

		public void ClearQueue()
		{
			lock (syncRoot)
			{
				pendingItems.Clear();
			}
		}

		public void WaitUntilQueueEmpty(string name = "", int pollIntervalMs = 5000)
		{
			bool done = false;
			while (!done)
			{
				int count;
				lock (syncRoot)
				{
					count = pendingItems.Count;
				}
				if (count == 0)
				{
					done = true;
				}
				else if (!string.IsNullOrEmpty(name))
				{
					Logger.Info(LogMessage.Create(Decode("\u0083º\u008B\u009D¶\u0098\u008CQbfpvFv^P,?;zLEO", "U6&#÷ëÁ") + name + Decode(",>7\u0001\u000B\u000FY[d?3*\u000B\u0014NH\\", "¹\"êE\u009D") + $"{count}"));
					Thread.Sleep(pollIntervalMs);
				}
			}
			Logger.Info(LogMessage.Create(Decode("", "NÇ\u007FÏj") + name + Decode(",", "")));
		}

		private void Process(TItem item)
		{
			bool hasNext;
			do
			{
				try
				{
					processItem(item);
				}
				catch (Exception ex)
				{
					Logger.Error(LogMessage.Create(Decode("7\u0008\u001C\u001E\\ìì±ìæÖÈ\u0094Àò´ð£¶\u0097\u0089\u0084Úcg0rfFICN('!l}\u001FZ\u000Fsûµó", "Óï°ëßn\u0006¿\u0018}jÔÂ"), typeof(TItem), ex.Message, ex.StackTrace));
				}
				hasNext = false;
				bool becameIdle = false;
				lock (sync)
				{
					if (pauseCount == 0 && pending.Count > 0)
					{
						item = pending.Dequeue();
						hasNext = true;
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
				if (becameIdle)
				{
					onIdle();
				}
			}
			while (hasNext);
		}
	}
}
