// Stands in for the phone's zip extraction, audio player, app store and device display.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using VelbeTro;
using Xamarin.Forms;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;

namespace FormsHost
{
	/// <summary>Extracts a zip file into a folder.</summary>
	public class PhoneZipService : IZipService
	{
		public void ExtractTo(string zipFile, string destinationPath)
		{
			ZipFile.ExtractToDirectory(zipFile, destinationPath, true);
		}
	}

	/// <summary>
	/// An audio player without audio: prints what it is asked to play (and from where), and a
	/// file ends Length after it starts or resumes playing, on the main-thread clock (PlayAsync's task completes, SoundFileFinished is raised).
	/// </summary>
	public class PhoneSound : ISoundService
	{
		/// <summary>
		/// Every file ends after this fixed time in this stub, whatever it holds, whereas a real
		/// player ends when the file's audio runs out.
		/// </summary>
		public static readonly TimeSpan Length = TimeSpan.FromSeconds(2);

		readonly TextWriter log;
		DateTime startedAt;
		double position;
		int run;
		TaskCompletionSource<bool> playing;

		public PhoneSound(TextWriter log)
		{
			this.log = log;
			Volume = 1;
		}

		public event EventHandler SoundFileFinished;

		public bool IsPlaying { get; private set; }

		public double Volume { get; set; }

		public double CurrentTime => IsPlaying ? position + (DateTime.UtcNow - startedAt).TotalSeconds : position;

		public string CurrentFile { get; private set; }

		public void Play()
		{
			if (CurrentFile == null)
				return;
			log.WriteLine("sound: play " + CurrentFile + (position > 0 ? " from " + position.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) : ""));
			var thisRun = ++run;
			IsPlaying = true;
			startedAt = DateTime.UtcNow;
			Device.StartTimer(Length, () =>
			{
				if (thisRun == run)
					End(true);
				return false;
			});
		}

		public void Pause()
		{
			if (!IsPlaying)
				return;
			log.WriteLine("sound: pause " + CurrentFile);
			position = CurrentTime;
			IsPlaying = false;
			run++;
		}

		public void Stop()
		{
			if (IsPlaying)
				log.WriteLine("sound: stop " + CurrentFile);
			End(false);
		}

		void End(bool finished)
		{
			run++;
			IsPlaying = false;
			position = 0;
			var done = playing;
			playing = null;
			if (finished)
				SoundFileFinished?.Invoke(this, EventArgs.Empty);
			done?.TrySetResult(finished);
		}

		public Task SetMediaAsync(string filename)
		{
			End(false);
			CurrentFile = filename;
			return Task.CompletedTask;
		}

		public Task PlayAsync(string filename, string extension)
		{
			SetMediaAsync(filename);
			playing = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			var task = playing.Task;
			Play();
			return task;
		}

		public Task PlayAsync(string filename)
		{
			return PlayAsync(filename, null);
		}

		public Task GoToAsync(double position)
		{
			this.position = position;
			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// An app store with the catalogue it is given. Every purchase is unpaid (PurchaseFailed) unless
	/// the caller's own MarkPaid has marked that product paid.
	/// </summary>
	public class PhoneStore : IPurchaseManager
	{
		readonly List<Product> catalogue;
		readonly HashSet<string> paid = new HashSet<string>();
		readonly TextWriter log;

		public PhoneStore(IEnumerable<Product> catalogue, TextWriter log)
		{
			this.catalogue = catalogue.ToList();
			this.log = log;
		}

		public bool CanMakePayments => true;
		public string[] ProductIds { get; set; }
		public List<Product> Products { get; set; }
		public bool InAppProductsReceived { get; set; }
		public Action<Product> PurchaseSucceeded { get; set; }
		public Action<Product> PurchaseFailed { get; set; }
		public Action<List<Product>> ReceivedValidProducts { get; set; }
		public Action<string[]> ReceivedInvalidProducts { get; set; }
		public Action<string> ProcessingError { get; set; }

		/// <summary>Marks a product paid; only a test's own call does this.</summary>
		public void MarkPaid(string id)
		{
			paid.Add(id);
		}

		public void Initialise()
		{
			var ids = ProductIds ?? catalogue.Select(p => p.Id).ToArray();
			Products = catalogue.Where(p => ids.Contains(p.Id)).ToList();
			InAppProductsReceived = true;
			var invalid = ids.Where(id => Products.All(p => p.Id != id)).ToArray();
			if (invalid.Length > 0)
				ReceivedInvalidProducts?.Invoke(invalid);
			ReceivedValidProducts?.Invoke(Products);
		}

		public void BuyProduct(string id)
		{
			BuyProduct(id, 1);
		}

		public void BuyProduct(Product product)
		{
			BuyProduct(product.Id, 1);
		}

		public void BuyProduct(Product product, int quantity)
		{
			BuyProduct(product.Id, quantity);
		}

		public void BuyProduct(string id, int quantity)
		{
			log.WriteLine("store: buy " + id);
			var product = catalogue.FirstOrDefault(p => p.Id == id) ?? new Product { Id = id };
			Report(product, paid.Contains(id));
		}

		public void RestorePurchases()
		{
			log.WriteLine("store: restore");
			foreach (var product in catalogue.Where(p => paid.Contains(p.Id)))
				Report(product, true);
		}

		void Report(Product product, bool isPaid)
		{
			if (!isPaid)
			{
				log.WriteLine("store: unpaid " + product.Id);
				PurchaseFailed?.Invoke(product);
				return;
			}
			product.HasPurchased = true;
			product.PurchaseDate = DateTime.UtcNow;
			PurchaseSucceeded?.Invoke(product);
		}
	}

	/// <summary>A tablet's display.</summary>
	public class PhoneDevice : IDevice, IDisplay
	{
		public IDisplay Display => this;

		/// <summary>
		/// The width is fixed at 1024 in this stub, whereas a real device's display reports its own
		/// screen width.
		/// </summary>
		public int Width => 1024;
	}
}
