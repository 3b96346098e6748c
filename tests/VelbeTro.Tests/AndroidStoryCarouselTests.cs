using System.IO;
using System.Linq;
using Android.Content;
using Android.Phone;
using VelbeTro.DroidNative;
using Xunit;

namespace VelbeTro.Tests
{
	public class AndroidStoryCarouselTests
	{
		[Fact]
		public void CarouselBuildsTheBooksPagesAndTheSpearMovesRight()
		{
			var phone = new Phone(Directory.CreateTempSubdirectory().FullName);
			UserSettings.FileSystem = new AndroidFileSystem();
			UserSettings.SharedInstance = null;
			try
			{
				var groups = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.StoryGroups.xml").FromAttributedXml<StoryGroups>() as StoryGroups;
				StoryCarouselPageActivity.SelectedStory = groups.Single(g => g.Id == StoryGroupItem.Babylon).Stories.Single(s => s.Name == "SwallowedByAFish");
				StoryCarouselPageActivity.SelectedBook = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.Jonah.Book.xml").FromAttributedXml<Book>() as Book;

				var cover = phone.Start(new Intent(null, typeof(StoryCarouselPageActivity))) + phone.Send("wait 0.3") + phone.Send("screen");
				Assert.Contains("sound: play adventureCoverMusic.m4a", cover);
				Assert.Contains("SolvaNexNativeImage PageImage jonahcover", cover);
				Assert.DoesNotContain("LeftSpearButton", cover);
				Assert.Contains(UserSettings.SharedInstance.StoryStates, s => s.Name == "SwallowedByAFish");

				phone.Send("tap RightSpearButton");
				var first = phone.Send("screen");
				var page = StoryCarouselPageActivity.SelectedBook.BookPages[0];
				Assert.Contains("PageImage " + Path.GetFileNameWithoutExtension(page.ImageName).ToLower(), first);
				Assert.Contains("LeftSpearButton ic_spear_back", first);
				Assert.DoesNotContain("jonahcover", first);
			}
			finally
			{
				UserSettings.FileSystem = null;
				UserSettings.SharedInstance = null;
			}
		}
	}
}
