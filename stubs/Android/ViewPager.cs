// Stands in for the Android support library v4's ViewPager and PagerAdapter: pages are instantiated
// around the current item within the offscreen limit, the rest destroyed, and page changes reported.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);
		public abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object);
		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
	}

	public class ViewPager : ViewGroup
	{
		public interface IOnPageChangeListener
		{
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected(int position);
			void OnPageScrollStateChanged(int state);
		}

		public class SimpleOnPageChangeListener : Java.Lang.Object, IOnPageChangeListener
		{
			public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
			public virtual void OnPageSelected(int position) { }
			public virtual void OnPageScrollStateChanged(int state) { }
		}

		public const int ScrollStateIdle = 0;
		public const int ScrollStateDragging = 1;

		readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
		PagerAdapter adapter;
		IOnPageChangeListener listener;
		int currentItem;
		int offscreenPageLimit = 1;

		public ViewPager(Context context) : base(context)
		{
		}

		public int PageMargin { get; set; }

		public PagerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter != null)
					foreach (var item in items.OrderBy(i => i.Key).ToList())
						adapter.DestroyItem(this, item.Key, item.Value);
				items.Clear();
				adapter = value;
				currentItem = 0;
				Populate();
			}
		}

		public int OffscreenPageLimit
		{
			get { return offscreenPageLimit; }
			set
			{
				offscreenPageLimit = Math.Max(1, value);
				Populate();
			}
		}

		public int CurrentItem
		{
			get { return currentItem; }
			set { SetCurrentItem(value, true); }
		}

		/// <summary>The page object shown now, or null.</summary>
		public Java.Lang.Object CurrentPage
		{
			get
			{
				Java.Lang.Object page;
				return items.TryGetValue(currentItem, out page) ? page : null;
			}
		}

		public void SetOnPageChangeListener(IOnPageChangeListener pageChangeListener)
		{
			listener = pageChangeListener;
		}

		/// <summary>
		/// The smoothScroll argument is ignored here: the page changes at once and the three
		/// listener calls follow right away, whereas Android animates the move and reports scroll
		/// progress while it runs.
		/// </summary>
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (adapter == null || adapter.Count == 0)
				return;
			item = Math.Max(0, Math.Min(item, adapter.Count - 1));
			var changed = item != currentItem;
			currentItem = item;
			Populate();
			if (changed && listener != null)
			{
				listener.OnPageSelected(item);
				listener.OnPageScrolled(item, 0f, 0);
				listener.OnPageScrollStateChanged(ScrollStateIdle);
			}
		}

		/// <summary>A finger moving left shows the next page; moving right, the previous one.</summary>
		public void Swipe(bool left)
		{
			if (listener != null)
				listener.OnPageScrollStateChanged(ScrollStateDragging);
			SetCurrentItem(currentItem + (left ? 1 : -1), true);
		}

		/// <summary>
		/// Pages are kept only as objects in items, with no layout or drawing; unlike Android's
		/// ViewPager, this stub never calls IsViewFromObject.
		/// </summary>
		void Populate()
		{
			if (adapter == null)
				return;
			int first = Math.Max(0, currentItem - offscreenPageLimit);
			int last = Math.Min(adapter.Count - 1, currentItem + offscreenPageLimit);
			foreach (var item in items.Where(i => i.Key < first || i.Key > last).OrderBy(i => i.Key).ToList())
			{
				items.Remove(item.Key);
				adapter.DestroyItem(this, item.Key, item.Value);
			}
			var wanted = new[] { currentItem }.Concat(Enumerable.Range(first, last - first + 1));
			foreach (var position in wanted.Where(p => p >= 0 && p < adapter.Count).Distinct().ToList())
				if (!items.ContainsKey(position))
					items[position] = adapter.InstantiateItem(this, position);
		}
	}
}
