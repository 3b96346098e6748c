using System;
using Xamarin.Forms;
using XLabs.Platform.Device;
using VelbeTro.Controls;
using VelbeTro.Globals;
using XLabs.Platform.Services.Media;
using XLabs.Ioc;
using VelbeTro.Abstraction;

namespace VelbeTro {
    /// <summary>
    /// Base page.
    /// </summary>
    public class BasePage : ContentPage, IDisposable
    {
        #region Fields

        protected IDevice NativeDevice;
        /// <summary>
        /// Captured once in the constructor; derived pages branch on this value instead of reading
        /// Device.OS again.
        /// </summary>
        protected TargetPlatform TargetPlatform;
        /// <summary>
        /// Public so derived pages can test it before running their own cleanup.
        /// </summary>
        public bool _disposed;

        /// <summary>
        /// Static, so one tracker is shared by every page.
        /// </summary>
        public static IGoogleAnalyticsTracker GoogleAnalyticsTracker;

        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets the previous page.
        /// </summary>
        /// <value>The previous page.</value>
        public IDisposable PreviousPage { get; set; }

        /// <summary>
        /// Gets or sets the sound service.
        /// </summary>
        /// <value>The sound service.</value>
        public static ISoundService SoundService { get; set; }

        /// <summary>
        /// Gets or sets the background sound service.
        /// </summary>
        /// <value>The background sound service.</value>
        public static ISoundService BackgroundSoundService { get; set; }

        /// <summary>
        /// Gets or sets the zip service.
        /// </summary>
        /// <value>The zip service.</value>
        public static IZipService ZipService { get; set; }

        /// <summary>
        /// Gets or sets the file system.
        /// </summary>
        /// <value>The file system.</value>
        public static IFileSystem FileSystem { get; set; }

        /// <summary>
        /// Gets or sets the purchase manager.
        /// </summary>
        /// <value>The purchase manager.</value>
        public static IPurchaseManager PurchaseManager { get; set; }

        /// <summary>
        /// Gets the should app exit.
        /// </summary>
        /// <value>The should app exit.</value>
        public static readonly BindableProperty ShouldAppExitProperty = BindableProperty.Create<BasePage, bool>(p => p.ShouldAppExit, defaultValue: false);
        /// <summary>
        /// Bindable wrapper over ShouldAppExitProperty; it reads false until a value is set.
        /// </summary>
        public bool ShouldAppExit
        {
            get { return (bool)GetValue(ShouldAppExitProperty); }
            set { SetValue(ShouldAppExitProperty, value); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VelbeTro.BasePage"/> class.
        /// </summary>
        public BasePage()
        {
            //Getting platform specific device instance
            NativeDevice = Resolver.Resolve<IDevice>();

            // All pages will have a black background color
            BackgroundColor = Color.Black;

            // Read once here and kept for the life of the page.
            TargetPlatform = Device.OS;
            //Hide Navigation Bar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Off Android pages are shown modally and never shown again, so a page disposes itself
            // once it disappears. On Android the back key shows a covered page again, so it is kept.
            if (TargetPlatform != TargetPlatform.Android)
                Dispose();
        }

        #region "IDisposable"

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose of managed and unmanaged resources in the appropriate method.
            Dispose(true);

            // Do not change this code. Put cleanup code in Dispose(bool disposing).
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="VelbeTro.BasePage"/> is reclaimed by garbage collection.
        /// </summary>
        ~BasePage()
        {
            // Passing false tells overrides to leave managed objects alone and only clear
            // references.
            Dispose(false);
        }

        /// <summary>
        /// If disposing equals true, dispose of all managed and unmanaged resources.  Derived classes should override this method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls, such as from OnDisappearing and then the finalizer, return here; the
            // flag is set before any further work.
            if (_disposed)
                return;

            // Indicate that the instance has been disposed.
            _disposed = true;

            GC.Collect();
        }

        #endregion
    }
}
