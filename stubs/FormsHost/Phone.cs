// Stands in for the phone that runs the Forms part: it sets up the platform, hands the app its
// services, acts for the missing renderers and shows the top page as text (the text screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VelbeTro;
using VelbeTro.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace FormsHost
{
	/// <summary>
	/// The phone: `new Phone(dataFolder, catalogue)` starts App on it; Run(commandLine) runs one
	/// command of the text screen and returns what the phone printed meanwhile.
	/// </summary>
	public class Phone
	{
		readonly StringWriter printed = new StringWriter();
		readonly TextWriter log;
		readonly Random random = new Random();
		BuyButton gateButton;
		string gateAnswer;

		public PhonePlatform Platform { get; } = new PhonePlatform();
		public PhoneNavigation Navigation { get; }
		public PhoneStorage Storage { get; }
		public PhoneStore Store { get; }
		public App App { get; }
		public bool HasQuit { get; private set; }

		public Phone(string dataFolder, IEnumerable<Product> catalogue = null, TextWriter echo = null)
		{
			log = TextWriter.Synchronized(echo == null ? (TextWriter)printed : new Echo(printed, echo));
			Device.PlatformServices = Platform;
			Device.SetIdiom(TargetIdiom.Tablet);
			DependencyService.Register<ISystemResourcesProvider, PhoneResources>();

			BasePage.FileSystem = UserSettings.FileSystem = Storage = new PhoneStorage(dataFolder);
			UserSettings.SharedInstance = null;
			BasePage.ZipService = new PhoneZipService();
			BasePage.SoundService = new PhoneSound(log);
			BasePage.BackgroundSoundService = new PhoneSound(log);
			BaseStoryPage.StorySoundService = new PhoneSound(log);
			BaseStoryPage.ArkSoundService = new PhoneSound(log);
			StoryScrollPage.DonkeyScrollSoundService = new PhoneSound(log);
			StoryQuizPage.QuizSoundService = new PhoneSound(log);
			AdventureScrollPage.OpenScrollSoundService = new PhoneSound(log);
			BasePage.PurchaseManager = Store = new PhoneStore(catalogue ?? new Product[0], log);
			Store.Initialise();
			Resolver.Register<IDevice>(new PhoneDevice());

			App = new App();
			App.NavigationProxy.Inner = Navigation = new PhoneNavigation(App) { Showing = page => Views() };
			Navigation.Start();
		}

		/// <summary>Runs one command line; returns what was printed while it ran.</summary>
		public string Run(string line)
		{
			var start = printed.GetStringBuilder().Length;
			var words = line.Trim().Split(new[] { ' ' }, 2);
			var arg = words.Length > 1 ? words[1].Trim() : "";
			var busy = BusyThreads();
			switch (words[0])
			{
				case "": break;
				case "screen": log.Write(Screen()); break;
				case "tap": Tap(arg); Settle(busy); break;
				case "swipe": Swipe(arg == "left" ? 1 : -1); Settle(busy); break;
				case "wait": Platform.Pump(TimeSpan.FromSeconds(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture))); break;
				case "answer": Answer(arg); Settle(busy); break;
				case "quit": HasQuit = true; break;
				default: log.WriteLine("unknown command: " + line); break;
			}
			return printed.ToString().Substring(start);
		}

		/// <summary>Lets the work a touch queued run, as the phone does right after a touch: 100 ms, and on
		/// while the thread pool has work queued or more threads at work than before the touch (at most 2s).</summary>
		void Settle(int busy)
		{
			Platform.Pump(TimeSpan.FromMilliseconds(100));
			for (var end = DateTime.UtcNow.AddSeconds(2); (ThreadPool.PendingWorkItemCount > 0 || BusyThreads() > busy) && DateTime.UtcNow < end; )
				Platform.Pump(TimeSpan.FromMilliseconds(25));
		}

		static int BusyThreads()
		{
			ThreadPool.GetMaxThreads(out int max, out _);
			ThreadPool.GetAvailableThreads(out int available, out _);
			return max - available;
		}

		/// <summary>The page on screen; a carousel shows its current page.</summary>
		public Page Page
		{
			get
			{
				var top = Navigation.Top;
				return top is CarouselPage carousel && carousel.CurrentPage != null ? carousel.CurrentPage : top;
			}
		}

		/// <summary>The visible views of the page on screen, in drawing order.</summary>
		public List<View> Views()
		{
			var views = new List<View>();
			Collect(Page, views);
			foreach (var button in views.OfType<BuyButton>().Where(b => b.ShowParentalGate == null))
			{
				var gated = button;
				gated.ShowParentalGate = () => AskGate(gated);
			}
			return views;
		}

		static void Collect(Element element, List<View> views)
		{
			if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
				return;
			if (element is StoryCarousel carousel)
			{
				views.Add(carousel);
				views.AddRange(carousel.Buttons ?? new List<BuyButton>());
				return;
			}
			var children = ((IElementController)element).LogicalChildren;
			if (element is View view && (children.Count == 0 || view is Image || view is Label || view is Button))
			{
				views.Add(view);
				return;
			}
			foreach (var child in children)
				Collect(child, views);
		}

		/// <summary>The text screen: the page type (after its carousel's), then `[n] Type name detail` per visible view.</summary>
		public string Screen()
		{
			var page = Page;
			var top = Navigation.Top == page ? "" : Navigation.Top.GetType().Name + " > ";
			var lines = new List<string> { "== " + top + page.GetType().Name + " ==" };
			var views = Views();
			for (var i = 0; i < views.Count; i++)
				lines.Add(String.Format("[{0}] {1} {2} {3}", i, views[i].GetType().Name, NameOf(page, views[i]), DetailOf(views[i])).TrimEnd());
			return String.Join(Environment.NewLine, lines) + Environment.NewLine;
		}

		/// <summary>The page's field that holds the view (or `Field[i]` for a list field).</summary>
		static string NameOf(Page page, View view)
		{
			for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
			{
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var value = field.GetValue(page);
					var name = field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
					if (value == view)
						return name;
					if (value is IList list && !(value is View) && list.Contains(view))
						return name + "[" + list.IndexOf(view) + "]";
				}
			}
			return "-";
		}

		static string DetailOf(View view)
		{
			string detail = null;
			if (view is BuyButton buyButton)
				detail = buyButton.ImageName;
			if (detail == null && view is Image image)
				detail = (image.Source as FileImageSource)?.File ?? (view as SolvaNexImage)?.ImageName;
			if (view is Label label)
				detail = label.Text ?? label.FormattedText?.ToString();
			if (view is Button button)
				detail = button.Text;
			if (view is ProgressBar bar)
				detail = bar.Progress.ToString("0.00");
			return (detail ?? "").Replace("\r", "").Replace("\n", " ");
		}

		/// <summary>Taps a view by its number, name, image or text, as its renderer would.</summary>
		void Tap(string what)
		{
			var page = Page;
			var views = Views();
			var view = views.FirstOrDefault(v => !v.InputTransparent && (what == views.IndexOf(v).ToString()
				|| String.Equals(NameOf(page, v), what, StringComparison.OrdinalIgnoreCase)
				|| String.Equals(DetailOf(v), what, StringComparison.OrdinalIgnoreCase)));
			if (view == null)
			{
				log.WriteLine("tap: nothing named " + what);
				return;
			}
			if (view is SolvaNexImage image)
				image.Tapped?.Invoke();
			else if (view is Button button)
				((IButtonController)button).SendClicked();
			// A tap on a view without its own handler reaches the nearest layout around it that has one.
			for (var target = view; target != null; target = target.Parent as View)
			{
				var taps = target.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				foreach (var tap in taps)
					tap.SendTapped(target);
				if (taps.Count > 0 || view is Button || (view as SolvaNexImage)?.Tapped != null)
					break;
			}
		}

		void Swipe(int step)
		{
			if (!(Navigation.Top is CarouselPage carousel))
				return;
			var index = carousel.Children.IndexOf(carousel.CurrentPage) + step;
			if (index >= 0 && index < carousel.Children.Count)
				carousel.CurrentPage = carousel.Children[index];
		}

		/// <summary>The parental gate a BuyButton's renderer shows: a grown-up question at the prompt.</summary>
		void AskGate(BuyButton button)
		{
			int a = random.Next(6, 10), b = random.Next(12, 20);
			gateButton = button;
			gateAnswer = (a * b).ToString();
			log.WriteLine(String.Format("gate: grown-ups only: what is {0} x {1}? (answer <text>)", a, b));
		}

		void Answer(string text)
		{
			var button = gateButton;
			gateButton = null;
			if (button == null)
			{
				log.WriteLine("gate: no question asked");
				return;
			}
			if (text != gateAnswer)
			{
				log.WriteLine("gate: wrong answer");
				return;
			}
			log.WriteLine("gate: right answer");
			button.BuyProduct?.Invoke();
		}

		/// <summary>Writes to the phone's record and echoes to the console.</summary>
		class Echo : TextWriter
		{
			readonly TextWriter first, second;

			public Echo(TextWriter first, TextWriter second)
			{
				this.first = first;
				this.second = second;
			}

			public override System.Text.Encoding Encoding => first.Encoding;

			public override void Write(char value)
			{
				first.Write(value);
				second.Write(value);
			}
		}
	}

	/// <summary>The system resources Application asks the platform for (none).</summary>
	public class PhoneResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			return new ResourceDictionary();
		}
	}
}
