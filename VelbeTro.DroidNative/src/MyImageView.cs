/*
 * Draws an ImageView's image scaled by one factor on both axes around the view's centre. The
 * canvas is scaled before the base drawing runs. SetScaleBoth stores a new factor and invalidates,
 * so the story carousel's scroll listener can resize images as pages slide.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace VelbeTro.DroidNative
{
	public class MyImageView : ImageView
	{
		//hardcoding...             
		private float scale = 0.8f;

		public MyImageView(Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{ }

		public MyImageView(Context context)
			: base(context)
		{ }

		public void SetScaleBoth(float scale)
		{
			this.scale = scale;
			this.Invalidate();
		}

		protected override void OnDraw(Canvas canvas)
		{

			var width = this.Width;
			var height = this.Height;

			//Calculating pivot... 
			canvas.Scale(scale, scale, width / 2, height / 2);
			base.OnDraw(canvas);
		}               
	}
}
