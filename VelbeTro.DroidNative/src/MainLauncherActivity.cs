using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// The app's start: hands the shared part its file system, connects the store, and opens the
	/// stories page for the device's idiom.
	/// </summary>
	[Activity(Label = "VelbeTro", MainLauncher = true, ScreenOrientation = ScreenOrientation.Landscape)]
	public class MainLauncherActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			UserSettings.FileSystem = FileSystem;
			SetupPurchaseManager();

			StartActivity(new Intent(this, this.IsPhone() ? typeof(StoriesPagePhoneActivity) : typeof(StoriesPageTabletActivity)));
			Finish();
		}
	}
}
