using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// The animated glow drawn behind a button or the ark.
	/// </summary>
	public class GlowNativeView : ImageView
	{
		public GlowNativeView(Context context) : base(context)
		{
			SetBackgroundResource(Resource.Drawable.glow);
			var glowAnimation = Background as AnimationDrawable;
			if (glowAnimation != null)
			{
				glowAnimation.Start();
			}
		}
	}

	public static class GlowNativeViewExtensions
	{
		/// <summary>
		/// Stops the glow and drops its frames; callers may call it on null.
		/// </summary>
		public static void RecycleGlowViewIfNotNull(this GlowNativeView view)
		{
			if (view == null)
			{
				return;
			}
			var glowAnimation = view.Background as AnimationDrawable;
			if (glowAnimation != null)
			{
				glowAnimation.Stop();
			}
			view.Background = null;
		}
	}
}
