/*
 * Times code sections with stopwatches kept per category, per category-and-section key, and
 * overall; Start and Stop run all three together, and Report logs each category's share of the
 * total and each section's share of its category and of the total. Because these three methods
 * carry Conditional("DEBUG"), calls to them are left out of builds where DEBUG is not defined at
 * the call site. Reset, also run by the constructor, replaces every timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WelreLio._x__x_xx___x___xxx__xxx_
{
	public class Profiler
	{
		Dictionary<string, Stopwatch> _categoryTimers;
		Dictionary<string, Stopwatch> _sectionTimers;
		Stopwatch _totalTimer;

		public Profiler ()
		{
			Reset();
		}

		public void Reset()
		{
			_categoryTimers = new Dictionary<string,Stopwatch>();
			_sectionTimers = new Dictionary<string,Stopwatch>();
			_totalTimer = new Stopwatch();
		}


		static string Decrypt(string text, string key)
		{
			char keySum = (char)(
				key[0] +
				key[1] +
				key[2] +
				key[3]
			);
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
				chars[i] = (char)(chars[i] ^ (
					(keySum + i * 7) % 255
				));
			return new string(chars);
		}

		[Conditional("DEBUG")]
		public void Start(string category, string section)
		{
			// Timers are created on first use; starting a Stopwatch that is already running has no
			// effect, so overlapping sections do not count the same time twice on the total.
			if (!_categoryTimers.ContainsKey(category))
			{
				_categoryTimers[category] = new Stopwatch();
			}
			string sectionKey = category + Decrypt("_", "Üàê¼Ápû\u0017G") + section;
			if (!_sectionTimers.ContainsKey(sectionKey))
			{
				_sectionTimers[sectionKey] = new Stopwatch();
			}
			_categoryTimers[category].Start();
			_sectionTimers[sectionKey].Start();
			_totalTimer.Start();
		}

		[Conditional("DEBUG")]
		public void Stop(string category, string section)
		{
			// Stopping an unknown category or section logs a warning and leaves all timers
			// untouched.
			if (!_categoryTimers.ContainsKey(category))
			{
				Log.Warn(WelreLio.Sys.Logging.LogMessage.Create
				(Decrypt("\u0094\u008A\u008D©¿Ô\u00A0KeekoIY@^0\u0014jw0\nL\u0018\u001Fø¨éùï\u0084ÈÓÍ¥\u00A0¡§¥ÙÊÖ\u00830z)", ""), category), 54);
				return;
			}
			string sectionKey = category + Decrypt("q", "ÚT%ö\u00AD(Íó") + section;
			if (!_sectionTimers.ContainsKey(sectionKey))
			{
				Log.Warn(WelreLio.Sys.Logging.LogMessage.Create
				(Decrypt("", "z\u0082\t®\u009E"), category), 59);
				return;
			}
			_categoryTimers[category].Stop();
			_sectionTimers[sectionKey].Stop();
			_totalTimer.Stop();
		}

		[Conditional("DEBUG")]
		public void Report()
		{
			foreach (string category in _categoryTimers.Keys)
			{
				// Percentages are truncated to int: 2 s spent in a category out of 8 s total gives
				// 25.
				int categoryPercent = (int)((100 * _categoryTimers[category].Elapsed.TotalSeconds) / _totalTimer.Elapsed.TotalSeconds);
				Log.Info(WelreLio.Sys.Logging.LogMessage.Create
				(Decrypt("", ""), category, categoryPercent), 70);
				foreach (string sectionKey in _sectionTimers.Keys)
				{
					if (sectionKey.StartsWith(category))
					{
						int sectionPercentOfCategory = (int)((100 * _sectionTimers[sectionKey].Elapsed.TotalSeconds) / _categoryTimers[category].Elapsed.TotalSeconds);
						int sectionPercentOfTotal = (int)((100 * _sectionTimers[sectionKey].Elapsed.TotalSeconds) / _totalTimer.Elapsed.TotalSeconds);
						// The section name shown is the key with the category and its separator
						// removed.
						Log.Info(WelreLio.Sys.Logging.LogMessage.Create
						(Decrypt("\u0098\u009Fæ¶ä÷ÏÚÃ\u008AÞ<-4;\u0002R\u0001\u001B\n8iszAHOV\u0006¶§¦ä\u0085\u0087ÁÓ\u009C·¥¥¹³", ""), sectionKey.Replace(category + Decrypt(";", "(àÑ&Ç¹\u0014Æ"), ""),
						sectionPercentOfCategory, sectionPercentOfTotal), 76);
					}
				}
			}
		}

		/// <summary>
		/// A logger shared by all instances and obtained once by name from LoggerFactory.
		/// </summary>
		static readonly WelreLio.Sys.Logging.ILogger Log =
		WelreLio.Sys.Logging.LoggerFactory.GetLogger(Decrypt("aT&\u0008#96\u0008C'\u0002ñ§ØøêÖÜÜÎµ\u00AD½", " ã\u000C%\ró@x\u00ADMY"));
	}
}
