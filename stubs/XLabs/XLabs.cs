// Stand-in for the XLabs platform library (not served by any registry): only the members the
// VelbeTro pages call. A phone (stubs/FormsHost, tests) registers what Resolver hands out.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace XLabs.Ioc
{
	/// <summary>A plain type-to-instance registry.</summary>
	public static class Resolver
	{
		static readonly Dictionary<Type, object> registered = new Dictionary<Type, object>();

		/// <summary>Registers the instance that Resolve&lt;T&gt; returns.</summary>
		public static void Register<T>(T instance) where T : class
		{
			registered[typeof(T)] = instance;
		}

		public static T Resolve<T>() where T : class
		{
			object instance;
			return registered.TryGetValue(typeof(T), out instance) ? (T)instance : null;
		}
	}
}

namespace XLabs.Platform.Device
{
	public interface IDisplay
	{
		int Width { get; }
	}

	public interface IDevice
	{
		IDisplay Display { get; }
	}
}

namespace XLabs.Platform.Services.Media
{
	/// <summary>A player of one sound file at a time.</summary>
	public interface ISoundService
	{
		event EventHandler SoundFileFinished;
		bool IsPlaying { get; }
		double Volume { get; set; }
		double CurrentTime { get; }
		string CurrentFile { get; }
		void Play();
		void Pause();
		void Stop();
		Task SetMediaAsync(string filename);
		Task PlayAsync(string filename, string extension);
		Task PlayAsync(string filename);
		Task GoToAsync(double position);
	}
}
