using System;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace VelbeTro.DroidNative
{
	public static class NativeUtils
	{
		/// <summary>
		/// The font file the pages use when they name no other.
		/// </summary>
		public static readonly string BaseFontFamily = "CharisSILR.ttf";

		/// <summary>
		/// A phone is a screen narrower than 600dp on its short side.
		/// </summary>
		public static bool IsPhone(this Context context)
		{
			var metrics = context.Resources.DisplayMetrics;
			return Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density < 600;
		}

		/// <summary>
		/// Fonts ship as assets under Fonts/, e.g. Fonts/CharisSILR.ttf.
		/// </summary>
		public static Typeface GetTypeface(this Context context, string fontFileName)
		{
			return Typeface.CreateFromAsset(context.Assets, "Fonts/" + fontFileName);
		}

		public static int ConvertDpToPixels(this Context context, float dp)
		{
			return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics);
		}
	}
}
