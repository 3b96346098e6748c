using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VelbeTro.Controls;
using VelbeTro.Globals;

namespace VelbeTro
{
	/// <summary>
	/// Small helpers shared by the pages.
	/// </summary>
	public static class Utils
	{
		public static void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		/// <summary>
		/// Releases the image of a control that may already be gone.
		/// </summary>
		public static void Clear(SolvaNexImage image)
		{
			if (image == null)
				return;

			image.ShouldDisposeImage = true;
			image.Source = null;
		}

		/// <summary>
		/// First segment of a path: "stories/book1/part2" gives "stories".
		/// </summary>
		public static string GetRootFolder(string path)
		{
			return path.Split('/', '\\')[0];
		}

		public static string ReadAllTextFromEmbeddedResource(string resourceName)
		{
			using (var stream = typeof(Utils).GetTypeInfo().Assembly.GetManifestResourceStream(resourceName))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// A story is owned through its own product or through the all-adventures product.
		/// </summary>
		public static bool HasPurchasedStory(Story story)
		{
			return UserSettings.SharedInstance.PurchasedProducts.Any(p =>
				p.Id == story.PurchaseProductId || p.Id == InAppPurchases.StoryAllAdventures);
		}
	}
}
