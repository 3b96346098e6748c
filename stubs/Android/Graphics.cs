// Stands in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: bitmaps decode from files
// on disk (drawables decode to blank bitmaps), colours, typefaces, drawables.
using System.Globalization;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(string source)
		{
			Source = source;
		}

		/// <summary>The file or resource the bitmap was decoded from.</summary>
		public string Source { get; private set; }
		public bool IsRecycled { get; private set; }

		public void Recycle()
		{
			IsRecycled = true;
		}
	}

	public class Rect : Java.Lang.Object
	{
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public int InSampleSize { get; set; }
			public bool InScaled { get; set; }
		}

		public static Bitmap DecodeResource(Resources res, int id)
		{
			return new Bitmap(res.GetResourceEntryName(id));
		}

		/// <summary>Null when the file is missing or empty, as a failed decode gives.</summary>
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			return File.Exists(pathName) && new FileInfo(pathName).Length > 0 ? new Bitmap(Path.GetFileName(pathName)) : null;
		}

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			using (stream)
			{
				var name = stream is FileStream ? Path.GetFileName(((FileStream)stream).Name) : "stream";
				return stream.ReadByte() < 0 ? null : new Bitmap(name);
			}
		}
	}

	public class Canvas : Java.Lang.Object
	{
		public float ScaleX { get; private set; } = 1f;
		public float ScaleY { get; private set; } = 1f;

		/// <summary>
		/// The pivot px, py is ignored and only the scale factors are multiplied in, while Android
		/// scales about the pivot.
		/// </summary>
		public void Scale(float sx, float sy, float px, float py)
		{
			ScaleX *= sx;
			ScaleY *= sy;
		}
	}

	public struct Color
	{
		public Color(int argb)
		{
			ToArgb = argb;
		}

		public int ToArgb { get; private set; }

		public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
		public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
		public static Color Orange { get { return new Color(unchecked((int)0xFFFFA500)); } }
		public static Color Transparent { get { return new Color(0); } }

		/// <summary>Parses #RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			// Only hex forms parse here, so a named colour such as "red", which Android accepts,
			// throws FormatException.
			var value = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
			if (colorString.Length == 7)
				value |= 0xFF000000;
			return new Color(unchecked((int)value));
		}
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public static Typeface CreateFromAsset(AssetManager mgr, string path)
		{
			return new Typeface(path);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; private set; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; private set; }
	}

	/// <summary>A frame animation (its frames are not drawn on the text screen).</summary>
	public class AnimationDrawable : Drawable
	{
		public string Name { get; set; }
		public bool IsRunning { get; private set; }

		public void Start()
		{
			IsRunning = true;
		}

		public void Stop()
		{
			IsRunning = false;
		}
	}
}
