#region Using Statements
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using VelbeTro.Controls;
#endregion

namespace VelbeTro
{
	/// <summary>
	/// Splash.
	/// </summary>
	public partial class Splash : BasePage
	{
		#region Enums
		/// <summary>
		/// Platform.
		/// </summary>
		public enum Platform
		{
			/// <summary>
			/// The i os.
			/// </summary>
			iOS,

			/// <summary>
			/// The android.
			/// </summary>
			Android,

			/// <summary>
			/// The windows phone.
			/// </summary>
			WindowsPhone
		}
		#endregion

		#region Global variable declarations
		/// <summary>
		/// The disposed.
		/// </summary>
		private bool _disposed;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the current platform.
		/// </summary>
		/// <value>The current platform.</value>
		public Platform CurrentPlatform
		{
			get;
			set;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="VelbeTro.Splash"/> class.
		/// </summary>
		public Splash()
		{
			InitializeComponent();

			this.Focused += (object sender, FocusEventArgs e) => 
			{

			};

			this.Appearing += (object sender, EventArgs e) => 
			{

			};
		}
		#endregion

		#region Override methods
		/// <summary>
		/// Raises the size allocated event.
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}

		/// <summary>
		/// Layouts the children.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			base.LayoutChildren(x, y, width, height);
		}

		/// <summary>
		/// Raises the child added event.
		/// </summary>
		/// <param name="child">Child.</param>
		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
		}

		/// <summary>
		/// Raises the binding context changed event.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// Raises the appearing event.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (TargetPlatform == TargetPlatform.Android)
			{
				// On Android the 3000 ms wait runs as a task, so OnAppearing returns at once and
				// the splash can be drawn during the wait.
				Task.Delay(3000).ContinueWith((Task t) =>
				{
					// The continuation runs on a pool thread, so the page is built and pushed back
					// on the main thread.
					Device.BeginInvokeOnMainThread(() =>
						{
							// The home page keeps a reference to this splash page through
							// PreviousPage.
							var homePage = new HomePage()
							{
								PreviousPage = this
							};
							Navigation.PushModalAsync(homePage);
						});
				});
			}
			else
			{
				// On the other platforms the wait happens inside OnAppearing, and the home page is
				// pushed only after it returns.
				Utils.Sleep(3000);
				var homePage = new HomePage(true)
				{
					PreviousPage = this
				};
				Navigation.PushModalAsync(homePage);
			}
		}

		/// <summary>
		/// Dispose the specified disposing.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> disposing.</param>
		protected override void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls release the image only once; base.Dispose
			// still runs on every call.
			if (!_disposed)
			{
				if (disposing)
				{
					// The image is released only on an explicit dispose, but the reference is
					// cleared in either case.
					SplashImage.DisposeImageIfNotNull();
				}

				SplashImage = null;
				_disposed = true;
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
