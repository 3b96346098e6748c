using System.Threading.Tasks;
using Android.Content;
using Android.Media;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// One sound at a time over a MediaPlayer: packaged assets or files on disk. Times are in
	/// seconds.
	/// </summary>
	public class AndroidSoundService
	{
		readonly Context context;
		MediaPlayer player;
		double volume = 1;

		public AndroidSoundService(Context context)
		{
			this.context = context;
		}

		public string CurrentFile { get; private set; }

		public bool IsPlaying { get { return player != null && player.IsPlaying; } }

		public double CurrentTime { get { return player == null ? 0 : player.CurrentPosition / 1000.0; } }

		public double Volume
		{
			get { return volume; }
			set
			{
				volume = value;
				if (player != null)
				{
					player.SetVolume((float)value, (float)value);
				}
			}
		}

		/// <summary>
		/// Loads the file (an asset when isAsset, else a path) in place of the current one.
		/// </summary>
		public Task SetMediaAsync(string filename, bool isAsset)
		{
			return Task.Run(() => {
				lock (this)
				{
					if (player != null)
					{
						player.Release();
					}
					player = new MediaPlayer();
					if (isAsset)
					{
						var fd = context.Assets.OpenFd(filename);
						player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
					}
					else
					{
						player.SetDataSource(filename);
					}
					player.Prepare();
					player.SetVolume((float)volume, (float)volume);
					CurrentFile = filename;
				}
			});
		}

		/// <summary>
		/// Plays the file from its start, loading it as an asset first if it is not the current one.
		/// </summary>
		public async Task PlayAsync(string filename, string extension = null)
		{
			if (CurrentFile != filename)
			{
				await SetMediaAsync(filename, true);
			}
			else
			{
				await GoToAsync(0);
			}
			Play();
		}

		public void Play()
		{
			lock (this)
			{
				if (player != null)
				{
					player.Start();
				}
			}
		}

		public void Pause()
		{
			lock (this)
			{
				if (player != null)
				{
					player.Pause();
				}
			}
		}

		public void Stop()
		{
			lock (this)
			{
				if (player != null)
				{
					player.Stop();
					player.Prepare();
				}
			}
		}

		public Task GoToAsync(double position)
		{
			return Task.Run(() => {
				lock (this)
				{
					if (player != null)
					{
						player.SeekTo((int)(position * 1000));
					}
				}
			});
		}
	}
}
