/*
 * OpenFile accepts only StoryImage paths. On the first request for a name it extracts the matching
 * entry from the archive into a cache folder under the files directory, and it then returns a
 * read-only descriptor to that cached copy. Other paths and names with no entry throw
 * FileNotFoundException.
 */
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using ICSharpCode.SharpZipLib.Zip;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// Serves content://VelbeTro.DroidNative.ZipFileContentProvider/StoryImage/&lt;file&gt; from the
	/// story archive (the expansion file main.1.VelbeTro.DroidNative.obb in the app's files folder):
	/// the entry is unpacked to the cache once and opened from there.
	/// </summary>
	[ContentProvider(new[] { "VelbeTro.DroidNative.ZipFileContentProvider" })]
	public class ZipFileContentProvider : ContentProvider
	{
		const string StoryImagePath = "/StoryImage/";

		public override ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode)
		{
			if (!uri.Path.StartsWith(StoryImagePath))
			{
				throw new Java.IO.FileNotFoundException(uri.ToString());
			}
			// For example, /StoryImage/ark/page1.png gives ark/page1.png.
			var file = uri.Path.Substring(StoryImagePath.Length);
			var filesDir = Context.FilesDir.AbsolutePath;
			var cached = Path.Combine(filesDir, "cache", "StoryImage", file);
			// Once the cached file exists, later requests for the same name never open the
			// archive.
			if (!File.Exists(cached))
			{
				using (var archive = new ZipFile(Path.Combine(filesDir, "main.1." + Context.PackageName + ".obb")))
				{
					// An entry matches on its exact name or as the final segment of a longer path.
					// For example, page1.png matches images/page1.png, and the first match in
					// archive order wins.
					var entry = archive.Cast<ZipEntry>().FirstOrDefault(e => e.IsFile && (e.Name == file || e.Name.EndsWith("/" + file)));
					if (entry == null)
					{
						throw new Java.IO.FileNotFoundException(uri.ToString());
					}
					Directory.CreateDirectory(Path.GetDirectoryName(cached));
					using (var source = archive.GetInputStream(entry))
					using (var target = File.Create(cached))
					{
						source.CopyTo(target);
					}
				}
			}
			// The mode argument is not consulted, so the descriptor is always read-only.
			return ParcelFileDescriptor.Open(new Java.IO.File(cached), ParcelFileMode.ReadOnly);
		}
	}
}
