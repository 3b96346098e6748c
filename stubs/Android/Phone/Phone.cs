// Stands in for an Android phone: it starts the app's MainLauncher activity on the Android stand-in and
// shows the top activity as text lines "[n] Type name detail", driven by commands (screen, tap, swipe,
// back, wait, answer, quit) from standard input or from a test. Options: --data DIR, --catalogue
// sku=price,... (the store's products), --start Name (an activity opened after the launcher).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using play.billing.v3;

namespace Android.Phone
{
	public class Phone
	{
		readonly StringWriter output = new StringWriter();
		List<View> shown = new List<View>();

		public Phone(string dataDir)
		{
			ActivityThread.Reset();
			ActivityThread.DataDir = Path.GetFullPath(dataDir);
			ActivityThread.Output = TextWriter.Synchronized(output);
		}

		public bool Quit { get; private set; }

		/// <summary>The activity marked [Activity(MainLauncher = true)] in the app beside the phone.</summary>
		public static Type FindLauncher()
		{
			foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				Assembly assembly;
				try { assembly = Assembly.LoadFrom(dll); }
				catch (BadImageFormatException) { continue; }
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException) { continue; }
				var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				if (launcher != null)
					return launcher;
			}
			throw new InvalidOperationException("No [Activity(MainLauncher = true)] found");
		}

		/// <summary>Starts an activity as the launcher does, and returns what was printed.</summary>
		public string Start(Intent intent)
		{
			ActivityThread.PackageName = intent.Component.Assembly.GetName().Name;
			return Run(() => ActivityThread.StartActivity(intent));
		}

		/// <summary>Runs one command line and returns what the phone printed.</summary>
		public string Send(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 2);
			var argument = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "":
					return "";
				case "screen":
					return Run(() => output.Write(Screen()));
				case "tap":
					return Run(() => Tap(argument));
				case "swipe":
					return Run(() => Swipe(argument));
				case "back":
					return Run(Back);
				case "wait":
					return Run(() => Wait(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)));
				case "answer":
					return Run(() => Answer(argument));
				case "quit":
					Quit = true;
					return "";
				default:
					return "unknown command: " + parts[0] + "\n";
			}
		}

		string Run(Action command)
		{
			try
			{
				var busy = BusyThreads();
				command();
				Settle(busy);
			}
			catch (Exception e)
			{
				ActivityThread.Output.WriteLine("crash: " + (e.InnerException ?? e));
			}
			var text = output.ToString();
			output.GetStringBuilder().Clear();
			return text;
		}

		/// <summary>Runs queued work until the UI queue and the thread pool have been quiet a while (at most 2s):
		/// nothing queued, and no more pool threads at work than before the command (a download it started).</summary>
		static void Settle(int busy)
		{
			var end = DateTime.UtcNow.AddSeconds(2);
			for (int quiet = 0; quiet < 4 && DateTime.UtcNow < end; )
			{
				quiet = ActivityThread.RunPending() || ThreadPool.PendingWorkItemCount > 0 || BusyThreads() > busy ? 0 : quiet + 1;
				Thread.Sleep(25);
			}
		}

		static int BusyThreads()
		{
			ThreadPool.GetMaxThreads(out int max, out _);
			ThreadPool.GetAvailableThreads(out int available, out _);
			return max - available;
		}

		static void Wait(double seconds)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < end)
			{
				ActivityThread.RunPending();
				Thread.Sleep(50);
			}
		}

		void Tap(string target)
		{
			if (AlertDialog.Showing != null)
			{
				ActivityThread.Output.WriteLine("a prompt is open: answer it or go back");
				return;
			}
			Screen();
			int number;
			var view = int.TryParse(target, out number) && number >= 1 && number <= shown.Count ? shown[number - 1]
				: shown.FirstOrDefault(v => NameOf(v) == target)
				?? shown.FirstOrDefault(v => Detail(v) == target)
				?? shown.FirstOrDefault(v => Detail(v).IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
			if (view == null)
				ActivityThread.Output.WriteLine("nothing to tap: " + target);
			else if (!view.PerformClick())
				ActivityThread.Output.WriteLine("no action: " + target);
		}

		void Swipe(string direction)
		{
			Screen();
			var pager = shown.OfType<ViewPager>().LastOrDefault();
			if (pager == null || (direction != "left" && direction != "right"))
				ActivityThread.Output.WriteLine("nothing to swipe");
			else
				pager.Swipe(direction == "left");
		}

		static void Back()
		{
			if (AlertDialog.Showing != null)
				AlertDialog.Showing.Dismiss();
			else if (ActivityThread.Top != null)
				ActivityThread.Top.OnBackPressed();
		}

		static void Answer(string text)
		{
			var dialog = AlertDialog.Showing;
			if (dialog == null)
			{
				ActivityThread.Output.WriteLine("no prompt");
				return;
			}
			var field = dialog.View as TextView;
			if (field != null)
				field.Text = text;
			dialog.Press(true);
		}

		/// <summary>The top activity (and an open prompt) as numbered lines.</summary>
		public string Screen()
		{
			shown = new List<View>();
			var top = ActivityThread.Top;
			if (top == null)
				return "(no activity)\n";
			var text = new StringWriter();
			text.WriteLine("Activity: " + top.GetType().Name);
			if (top.ContentView != null)
				Walk(top.ContentView, text);
			var dialog = AlertDialog.Showing;
			if (dialog != null)
				text.WriteLine("Prompt: {0}: {1} [{2}] [{3}]", dialog.Title, dialog.Message, dialog.PositiveText, dialog.NegativeText);
			return text.ToString();
		}

		void Walk(View view, StringWriter text)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			var name = NameOf(view);
			var detail = Detail(view);
			if (name != "" || detail != "" || view is ViewPager)
			{
				shown.Add(view);
				text.WriteLine(string.Format("[{0}] {1} {2} {3}", shown.Count, view.GetType().Name, name == "" ? "-" : name, detail).TrimEnd());
			}
			var pager = view as ViewPager;
			if (pager != null)
			{
				var page = pager.CurrentPage as View;
				if (page != null)
					Walk(page, text);
				return;
			}
			var group = view as ViewGroup;
			if (group != null)
				foreach (var child in group.Children.ToList())
					Walk(child, text);
		}

		/// <summary>The field of the top activity or of an enclosing view that holds the view.</summary>
		static string NameOf(View view)
		{
			var holders = new List<object>();
			for (var parent = view.Parent; parent != null; parent = parent.Parent)
				holders.Add(parent);
			holders.Add(ActivityThread.Top);
			foreach (var holder in holders)
				for (var type = holder.GetType(); type != null && type != typeof(object); type = type.BaseType)
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (ReferenceEquals(field.GetValue(holder), view))
							return field.Name;
			return "";
		}

		static string Detail(View view)
		{
			var image = view as ImageView;
			if (image != null)
			{
				var bitmap = image.Drawable as BitmapDrawable;
				return bitmap != null && bitmap.Bitmap != null ? bitmap.Bitmap.Source : "";
			}
			var label = view as TextView;
			return label != null && label.Text != null ? label.Text.Replace("\n", "\\n") : "";
		}

		public static void Main(string[] args)
		{
			var dataIndex = Array.IndexOf(args, "--data");
			var dataDir = dataIndex >= 0 && dataIndex + 1 < args.Length ? args[dataIndex + 1] : Path.Combine(Path.GetTempPath(), "velbetro-android");
			var phone = new Phone(dataDir);
			// --catalogue sku=price,sku=price: the products the store lists, with their prices.
			var catalogueIndex = Array.IndexOf(args, "--catalogue");
			if (catalogueIndex >= 0 && catalogueIndex + 1 < args.Length)
				foreach (var item in args[catalogueIndex + 1].Split(','))
					Store.Catalogue.Add(new SkuDetail { Sku = item.Split('=')[0], Price = item.Split('=')[1], Description = "" });
			var launcher = FindLauncher();
			Console.Write(phone.Start(new Intent(null, launcher)));
			// --start Name: opens that activity of the app once the launcher has run.
			var startIndex = Array.IndexOf(args, "--start");
			if (startIndex >= 0 && startIndex + 1 < args.Length)
				Console.Write(phone.Start(new Intent(null, launcher.Assembly.GetTypes().Single(t => t.Name == args[startIndex + 1]))));
			string line;
			while (!phone.Quit && (line = Console.ReadLine()) != null)
				Console.Write(phone.Send(line));
		}
	}
}
