// Stands in for Mono.Android's Android.OS, Android.Net, Android.Util and Android.Media as far as the app
// calls them (bundles, file descriptors, uris, display metrics, the media player).
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void PutInt(string key, int value) { values[key] = value; }
		public void PutString(string key, string value) { values[key] = value; }

		public int GetInt(string key, int defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public string GetString(string key)
		{
			object value;
			return values.TryGetValue(key, out value) ? value as string : null;
		}
	}

	public enum ParcelFileMode
	{
		ReadOnly = 0x10000000
	}

	public class ParcelFileDescriptor : Java.Lang.Object
	{
		readonly string path;

		ParcelFileDescriptor(string path)
		{
			this.path = path;
		}

		public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
		{
			if (!File.Exists(file.AbsolutePath))
				throw new FileNotFoundException(file.AbsolutePath);
			return new ParcelFileDescriptor(file.AbsolutePath);
		}

		internal Stream Open()
		{
			return File.OpenRead(path);
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		/// <summary>
		/// Scheme and Authority are set only when "://" appears, so "mailto:x" gets no scheme and
		/// the Path "mailto:x", unlike Android's Uri. Any query and fragment stay in Path.
		/// </summary>
		Uri(string text)
		{
			this.text = text;
			var scheme = text.IndexOf("://", StringComparison.Ordinal);
			if (scheme < 0)
			{
				Path = text;
				return;
			}
			Scheme = text.Substring(0, scheme);
			var rest = text.Substring(scheme + 3);
			var slash = rest.IndexOf('/');
			Authority = slash < 0 ? rest : rest.Substring(0, slash);
			Path = slash < 0 ? "" : rest.Substring(slash);
		}

		public string Scheme { get; private set; }
		public string Authority { get; private set; }
		public string Path { get; private set; }

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public override string ToString()
		{
			return text;
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
	}

	public static class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			// Dip and Sp both scale by Density alone, while Android also scales Sp by the user's
			// font scale.
			return unit == ComplexUnitType.Px ? value : value * metrics.Density;
		}
	}
}

namespace Android.Media
{
	/// <summary>A player that tells the screen what it plays; time runs while it plays.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		string source;
		int position;
		DateTime? startedAt;

		public bool IsPlaying { get { return startedAt != null; } }

		public int CurrentPosition
		{
			get { return startedAt == null ? position : position + (int)(DateTime.UtcNow - startedAt.Value).TotalMilliseconds; }
		}

		public void SetDataSource(string path)
		{
			source = path;
		}

		public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
		{
			source = fd.Name;
		}

		public void Prepare()
		{
			if (source == null)
				throw new InvalidOperationException("MediaPlayer: no data source");
		}

		public void Start()
		{
			if (startedAt != null)
				return;
			startedAt = DateTime.UtcNow;
			ActivityThread.Output.WriteLine("sound: play {0}", source);
		}

		public void Pause()
		{
			position = CurrentPosition;
			startedAt = null;
		}

		public void Stop()
		{
			startedAt = null;
			position = 0;
		}

		public void Reset()
		{
			Stop();
			source = null;
		}

		public void Release()
		{
			Reset();
		}

		public void SeekTo(int msec)
		{
			position = msec;
			if (startedAt != null)
				startedAt = DateTime.UtcNow;
		}

		public void SetVolume(float left, float right)
		{
		}
	}
}
