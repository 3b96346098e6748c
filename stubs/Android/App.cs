// Stands in for Mono.Android's Android.App: activities with their lifecycle, the application context,
// alert dialogs, and the device's runtime (UI-thread queue, activity stack, layout pass).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1
	}

	public class Application : Context
	{
		/// <summary>The application's context, set when the first activity starts.</summary>
		public static Context Context { get; set; }
	}

	public class Activity : Context
	{
		public Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		internal bool Stopped;

		/// <summary>The view set by SetContentView.</summary>
		public View ContentView { get; private set; }

		/// <summary>
		/// Falls back to this activity, and Launch sets Application.Context to the first activity
		/// started; on Android the application context is the app's Application object and never an
		/// activity.
		/// </summary>
		public override Context ApplicationContext { get { return Application.Context ?? this; } }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public void SetContentView(View view)
		{
			ContentView = view;
		}

		public void RunOnUiThread(Action action)
		{
			ActivityThread.RunOnUiThread(action);
		}

		public void Finish()
		{
			IsFinishing = true;
			ActivityThread.Post(() => ActivityThread.Remove(this));
		}

		/// <summary>Delivers a result to the activity, as the system does when a started screen returns.</summary>
		public void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		internal void PerformCreate(Bundle bundle) { OnCreate(bundle); }
		internal void PerformStart() { OnStart(); }
		internal void PerformRestart() { OnRestart(); }
		internal void PerformResume() { OnResume(); }
		internal void PerformPause() { OnPause(); }
		internal void PerformStop() { Stopped = true; OnStop(); }
		internal void PerformDestroy() { OnDestroy(); }
	}

	/// <summary>
	/// The device side of the stand-in: one UI thread whose queued work runs in RunPending, the stack of
	/// activities with their lifecycle calls, the layout pass, the screen size and the app's data folder.
	/// </summary>
	public static class ActivityThread
	{
		static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		static int uiThreadId = Thread.CurrentThread.ManagedThreadId;

		public static readonly List<Activity> Stack = new List<Activity>();
		public static TextWriter Output = Console.Out;
		public static string DataDir = Path.Combine(Path.GetTempPath(), "android-data");
		public static string PackageName = "";
		/// <summary>
		/// Fixed screen size and density, where a real device reports its own display.
		/// </summary>
		public static int ScreenWidth = 1280, ScreenHeight = 800;
		public static float Density = 1f;

		public static Activity Top { get { return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; } }

		/// <summary>Makes the calling thread the UI thread and forgets every activity and queued work.</summary>
		public static void Reset()
		{
			uiThreadId = Thread.CurrentThread.ManagedThreadId;
			Action a;
			while (queue.TryDequeue(out a)) { }
			Stack.Clear();
			Application.Context = null;
		}

		public static void Post(Action action)
		{
			queue.Enqueue(action);
		}

		public static void RunOnUiThread(Action action)
		{
			if (Thread.CurrentThread.ManagedThreadId == uiThreadId)
				action();
			else
				Post(action);
		}

		/// <summary>
		/// Runs the queued work (and what it queues in turn), then lays out the top activity; false when
		/// there was no work.
		/// </summary>
		public static bool RunPending()
		{
			Action action;
			bool ran = false;
			while (queue.TryDequeue(out action))
			{
				action();
				ran = true;
			}
			var top = Top;
			if (top != null && top.ContentView != null)
			{
				for (int pass = 0; pass < 3; pass++)
				{
					Layout(top.ContentView, ScreenWidth, ScreenHeight);
					if (!FireGlobalLayout(top.ContentView))
						break;
				}
			}
			while (queue.TryDequeue(out action))
			{
				action();
				ran = true;
			}
			return ran;
		}

		public static void StartActivity(Intent intent)
		{
			Post(() => Launch(intent));
		}

		static void Launch(Intent intent)
		{
			var previous = Top;
			if (previous != null)
				previous.PerformPause();
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			if (Application.Context == null)
				Application.Context = activity;
			Stack.Add(activity);
			activity.PerformCreate(null);
			activity.PerformStart();
			activity.PerformResume();
			if (previous != null)
			{
				previous.PerformStop();
				if (previous.IsFinishing)
					Destroy(previous);
			}
		}

		internal static void Remove(Activity activity)
		{
			if (!Stack.Contains(activity))
				return;
			if (activity == Top)
			{
				activity.PerformPause();
				Stack.Remove(activity);
				var next = Top;
				if (next != null)
				{
					next.Stopped = false;
					next.PerformRestart();
					next.PerformStart();
					next.PerformResume();
				}
				activity.PerformStop();
				activity.PerformDestroy();
			}
			else
			{
				if (!activity.Stopped)
					activity.PerformStop();
				Destroy(activity);
			}
		}

		static void Destroy(Activity activity)
		{
			Stack.Remove(activity);
			activity.PerformDestroy();
		}

		/// <summary>Gives the view and its children sizes from their LayoutParams.</summary>
		public static void Layout(View view, int width, int height)
		{
			view.Width = width;
			view.Height = height;
			var group = view as ViewGroup;
			if (group == null)
				return;
			foreach (var child in group.Children.ToList())
			{
				var lp = child.LayoutParameters;
				var mlp = lp as ViewGroup.MarginLayoutParams;
				int left = mlp == null ? 0 : mlp.LeftMargin + mlp.RightMargin;
				int top = mlp == null ? 0 : mlp.TopMargin + mlp.BottomMargin;
				Layout(child, Size(lp == null ? -1 : lp.Width, width - left, lp), Size(lp == null ? -1 : lp.Height, height - top, lp));
			}
		}

		/// <summary>
		/// A wanted size above zero is kept, and zero is kept unless the LinearLayout weight is
		/// set. Otherwise, match_parent (-1) and wrap_content (-2) both take all the space left
		/// after margins, while Android measures wrap_content from the content and shares weighted
		/// space among siblings.
		/// </summary>
		static int Size(int wanted, int available, ViewGroup.LayoutParams lp)
		{
			var weighted = lp as LinearLayout.LayoutParams;
			if (wanted > 0 || (wanted == 0 && (weighted == null || weighted.Weight == 0)))
				return wanted;
			return Math.Max(available, 0);
		}

		static bool FireGlobalLayout(View view)
		{
			var fired = view.ViewTreeObserver.DispatchOnGlobalLayout();
			var group = view as ViewGroup;
			if (group != null)
				foreach (var child in group.Children.ToList())
					fired |= FireGlobalLayout(child);
			return fired;
		}
	}

	public interface IDialogInterface
	{
		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; private set; }
	}

	public class AlertDialog : IDialogInterface
	{
		/// <summary>The dialog now on screen, if any.</summary>
		public static AlertDialog Showing { get; private set; }

		public string Title { get; private set; }
		public string Message { get; private set; }
		public View View { get; private set; }
		EventHandler<DialogClickEventArgs> positive, negative;
		string positiveText, negativeText;

		public string PositiveText { get { return positiveText; } }
		public string NegativeText { get { return negativeText; } }

		public void Dismiss()
		{
			if (Showing == this)
				Showing = null;
		}

		/// <summary>Presses the positive (true) or negative (false) button.</summary>
		public void Press(bool positiveButton)
		{
			Dismiss();
			var handler = positiveButton ? positive : negative;
			if (handler != null)
				handler(this, new DialogClickEventArgs(positiveButton ? -1 : -2));
		}

		public class Builder
		{
			readonly AlertDialog dialog = new AlertDialog();

			/// <summary>
			/// The context is ignored here, while Android uses it for the dialog's theme.
			/// </summary>
			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetView(View view) { dialog.View = view; return this; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.positiveText = text;
				dialog.positive = handler;
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.negativeText = text;
				dialog.negative = handler;
				return this;
			}

			/// <summary>
			/// Only records the dialog as Showing, so a second Show replaces the first, whose
			/// Dismiss then does nothing; on Android both dialogs stay on screen.
			/// </summary>
			public AlertDialog Show()
			{
				Showing = dialog;
				return dialog;
			}
		}
	}
}
