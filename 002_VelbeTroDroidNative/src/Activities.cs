using Android.App;
using Android.Content.PM;

namespace VelbeTro.DroidNative
{
	// Activities the story pages start; their screens are still to be written.

	public class BaseStoriesPageActivity : BaseActivity
	{
		public static StoryGroupItem CurrentStoryGroup { get; set; }
	}

	[Activity(Label = "StoriesPagePhoneActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class StoriesPagePhoneActivity : BaseStoriesPageActivity
	{
	}

	[Activity(Label = "StoriesPageTabletActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class StoriesPageTabletActivity : BaseStoriesPageActivity
	{
	}

	[Activity(Label = "AdventureTentPageActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class AdventureTentPageActivity : BaseActivity
	{
	}

	[Activity(Label = "StoryQuizActivity", ScreenOrientation = ScreenOrientation.Landscape)]
	public class StoryQuizActivity : BaseActivity
	{
		public static Book SelectedBook { get; set; }
		public static Story SelectedStory { get; set; }
	}
}
