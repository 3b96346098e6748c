// Stands in for the Xamarin.Forms iOS platform services of a tablet: the main-thread queue (run by
// the phone's loop), timers and the animation ticker on it, and the few lookups Forms makes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
	/// <summary>Platform services over a main-thread queue that Pump runs.</summary>
	public class PhonePlatform : IPlatformServices
	{
		readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		readonly List<Tuple<DateTime, TimeSpan, Func<bool>>> timers = new List<Tuple<DateTime, TimeSpan, Func<bool>>>();
		readonly int mainThread = Environment.CurrentManagedThreadId;
		PhoneTicker ticker;

		public bool IsInvokeRequired => Environment.CurrentManagedThreadId != mainThread;

		public string RuntimePlatform => Device.iOS;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action)
		{
			queue.Enqueue(action);
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			BeginInvokeOnMainThread(() => timers.Add(Tuple.Create(DateTime.UtcNow + interval, interval, callback)));
		}

		public Ticker CreateTicker()
		{
			return ticker = new PhoneTicker();
		}

		/// <summary>Runs queued work, due timers and ticker frames on this (the main) thread for the given time.</summary>
		public void Pump(TimeSpan duration)
		{
			var end = DateTime.UtcNow + duration;
			do
			{
				Action action;
				while (queue.TryDequeue(out action))
					action();
				foreach (var timer in timers.ToArray())
				{
					if (timer.Item1 > DateTime.UtcNow)
						continue;
					timers.Remove(timer);
					if (timer.Item3())
						timers.Add(Tuple.Create(DateTime.UtcNow + timer.Item2, timer.Item2, timer.Item3));
				}
				if (ticker != null)
					ticker.Frame();
				if (DateTime.UtcNow < end)
					Thread.Sleep(15);
			}
			while (DateTime.UtcNow < end);
		}

		public Assembly[] GetAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		public string GetHash(string input)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
		}

		public string GetMD5Hash(string input)
		{
			return GetHash(input);
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 12;
				case NamedSize.Large: return 22;
				default: return 17;
			}
		}

		public Color GetNamedColor(string name)
		{
			return Color.Default;
		}

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			return Task.FromResult<Stream>(File.OpenRead(uri.LocalPath));
		}

		public IIsolatedStorageFile GetUserStoreForApplication()
		{
			throw new NotSupportedException();
		}

		public void OpenUriAction(Uri uri)
		{
			Console.WriteLine("open: " + uri);
		}

		public void QuitApplication()
		{
		}

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			return new SizeRequest(new Size(100, 40));
		}
	}

	/// <summary>Animation ticker whose frames come from the main-thread pump.</summary>
	public class PhoneTicker : Ticker
	{
		bool enabled;

		protected override void EnableTimer()
		{
			enabled = true;
		}

		protected override void DisableTimer()
		{
			enabled = false;
		}

		public void Frame()
		{
			if (enabled)
				SendSignals();
		}
	}
}
