using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// Image with a tap action, like the shared part's SolvaNexImage; IsResourceDrawable tells whether
	/// its bitmap is a shared resource (kept) or one decoded for this view (recycled with it).
	/// </summary>
	public class SolvaNexNativeImage : ImageView
	{
		public SolvaNexNativeImage(Context context) : base(context)
		{
			Click += (sender, e) => {
				if (Tapped != null)
				{
					Tapped();
				}
			};
		}

		public Action Tapped { get; set; }

		public bool IsResourceDrawable { get; set; }
	}

	public static class SolvaNexNativeImageExtensions
	{
		/// <summary>
		/// Clears the image and recycles a bitmap decoded for it; callers may call it on null.
		/// </summary>
		public static void RecycleImageIfNotNull(this SolvaNexNativeImage image)
		{
			if (image == null)
			{
				return;
			}
			var drawable = image.Drawable as BitmapDrawable;
			image.SetImageBitmap(null);
			if (!image.IsResourceDrawable && drawable != null && drawable.Bitmap != null)
			{
				drawable.Bitmap.Recycle();
			}
		}
	}
}
