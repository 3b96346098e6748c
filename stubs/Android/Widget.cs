// Stands in for Mono.Android's Android.Widget: image and text views, frame/linear/grid/scroll layouts.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class ImageView : View
	{
		public enum ScaleType
		{
			FitCenter,
			FitXy,
			CenterCrop
		}

		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ScaleType ImageScaleType { get; private set; }

		/// <summary>What the view shows: a bitmap drawable (blank for resources), or null.</summary>
		public Drawable Drawable { get; private set; }

		public void SetScaleType(ScaleType scaleType)
		{
			ImageScaleType = scaleType;
		}

		public void SetImageResource(int resId)
		{
			Drawable = Context.Resources.GetDrawable(resId);
		}

		public void SetImageBitmap(Bitmap bm)
		{
			Drawable = bm == null ? null : new BitmapDrawable(bm);
		}
	}

	public class TextView : View
	{
		public TextView(Context context) : base(context)
		{
		}

		public string Text { get; set; }
		public GravityFlags Gravity { get; set; }
		public Color TextColor { get; private set; }
		public float TextSize { get; private set; }
		public Typeface Typeface { get; private set; }
		public bool SingleLine { get; private set; }

		public void SetTextColor(Color color) { TextColor = color; }

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			TextSize = TypedValue.ApplyDimension(unit, size, Context.Resources.DisplayMetrics);
		}

		/// <summary>
		/// The style argument is dropped in this stub, while Android applies it to the typeface.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
		public void SetSingleLine(bool singleLine) { SingleLine = singleLine; }
		public void SetLineSpacing(float add, float mult) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class FrameLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public GravityFlags Gravity { get; set; }
		}

		public FrameLayout(Context context) : base(context)
		{
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float weight) : base(width, height)
			{
				Weight = weight;
			}

			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}

		public LinearLayout(Context context) : base(context)
		{
		}

		public Orientation Orientation { get; set; }
		public GravityFlags Gravity { get; private set; }

		public void SetGravity(GravityFlags gravity)
		{
			Gravity = gravity;
		}

		/// <summary>
		/// This stub always gives WrapContent for both sides, while Android gives a vertical
		/// LinearLayout MatchParent width.
		/// </summary>
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		}
	}

	public class GridLayout : ViewGroup
	{
		public class Spec : Java.Lang.Object
		{
			internal Spec(int start, int size)
			{
				Start = start;
				Size = size;
			}

			public int Start { get; private set; }
			public int Size { get; private set; }
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(Spec rowSpec, Spec columnSpec) : base(WrapContent, WrapContent)
			{
				RowSpec = rowSpec;
				ColumnSpec = columnSpec;
			}

			public Spec RowSpec { get; set; }
			public Spec ColumnSpec { get; set; }
		}

		public GridLayout(Context context) : base(context)
		{
		}

		public int ColumnCount { get; set; }
		public int RowCount { get; set; }

		public static Spec InvokeSpec(int start)
		{
			return new Spec(start, 1);
		}

		public static Spec InvokeSpec(int start, int size)
		{
			return new Spec(start, size);
		}
	}
}
