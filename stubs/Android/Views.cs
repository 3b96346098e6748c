// Stands in for Mono.Android's Android.Views: views with tags, clicks, visibility, backgrounds, layout
// parameters and the global-layout observer; view groups.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Center = 17,
		Start = 8388611
	}

	public enum OverScrollMode
	{
		Always = 0,
		IfContentScrolls = 1,
		Never = 2
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		public interface IOnGlobalLayoutListener
		{
			void OnGlobalLayout();
		}

		readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
		{
			listeners.Add(listener);
		}

		public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener listener)
		{
			listeners.Remove(listener);
		}

		/// <summary>Tells every listener that a layout pass ended; false when there was none.</summary>
		public bool DispatchOnGlobalLayout()
		{
			var current = listeners.ToList();
			foreach (var listener in current)
				listener.OnGlobalLayout();
			return current.Count > 0;
		}
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public Context Context { get; private set; }
		public Java.Lang.Object Tag { get; set; }
		public ViewStates Visibility { get; set; }
		public Drawable Background { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
		public ViewGroup Parent { get; internal set; }
		public int Width { get; internal set; }
		public int Height { get; internal set; }
		public float ScaleX { get; set; } = 1f;
		public float ScaleY { get; set; } = 1f;
		public OverScrollMode OverScrollMode { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }

		public event EventHandler Click;

		public bool PerformClick()
		{
			if (Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public void SetBackgroundResource(int resid)
		{
			Background = Context.Resources.GetDrawable(resid);
		}

		public void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
		}

		/// <summary>
		/// This stub keeps only the left and top padding and drops right and bottom, unlike
		/// Android, which stores all four.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
		}

		public void SetFadingEdgeLength(int length)
		{
		}

		/// <summary>
		/// Here Invalidate draws at once on a fresh Canvas, while Android only marks the view dirty
		/// and draws it on a later frame.
		/// </summary>
		public void Invalidate()
		{
			Draw(new Canvas());
		}

		public void BringToFront()
		{
			if (Parent != null)
				Parent.MoveToFront(this);
		}

		public virtual View FindViewWithTag(Java.Lang.Object tag)
		{
			return tag != null && tag.Equals(Tag) ? this : null;
		}

		public void Draw(Canvas canvas)
		{
			OnDraw(canvas);
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}
	}

	public abstract class ViewGroup : View
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}

		readonly List<View> children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		public IReadOnlyList<View> Children { get { return children; } }
		public int ChildCount { get { return children.Count; } }

		public View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		/// <summary>
		/// The base default here is MatchParent for both sides, while Android's ViewGroup defaults
		/// to WrapContent; FrameLayout matches Android by overriding this.
		/// </summary>
		protected virtual LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
		}

		public void AddView(View child)
		{
			AddView(child, child.LayoutParameters ?? GenerateDefaultLayoutParams());
		}

		public void AddView(View child, int width, int height)
		{
			var lp = GenerateDefaultLayoutParams();
			lp.Width = width;
			lp.Height = height;
			AddView(child, lp);
		}

		public virtual void AddView(View child, LayoutParams lp)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent.");
			child.LayoutParameters = lp;
			child.Parent = this;
			children.Add(child);
		}

		public void RemoveView(View view)
		{
			if (children.Remove(view))
				view.Parent = null;
		}

		public void RemoveAllViews()
		{
			foreach (var child in children)
				child.Parent = null;
			children.Clear();
		}

		internal void MoveToFront(View child)
		{
			if (children.Remove(child))
				children.Add(child);
		}

		public override View FindViewWithTag(Java.Lang.Object tag)
		{
			return base.FindViewWithTag(tag) ?? children.Select(c => c.FindViewWithTag(tag)).FirstOrDefault(v => v != null);
		}
	}
}
