/*
 * Shows a book's images as swipeable pages, each page an image above its title caption. The
 * constructor stores the story and file system in static fields that the nested adapter reads,
 * then builds the adapter over the same BookImages list. For each page the adapter loads the image
 * from one of three places. Stories that are not embedded load from the story's folder on the file
 * system. Embedded ones load from a matching drawable resource, or else from a content provider
 * URI. Image bitmaps are recycled when a page is destroyed, and Dispose does the same for pages
 * still attached.
 */
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Debug = System.Diagnostics.Debug;
using Android.Net;
using VelbeTro;

namespace VelbeTro.DroidNative {
	public class AdventureScrollViewPager : ViewPager {
		/// <summary>
		/// Static, so building a second pager replaces the story and file system seen by every
		/// adapter.
		/// </summary>
		public static Story SelectedStory;
		public static AndroidFileSystem FileSystem;

		public BookImages ScrollImages;

        public AdventureScrollViewPager (Context context, Story story, AndroidFileSystem fs, BookImages images) : base (context)
        {
            SelectedStory = story;
            FileSystem = fs;
            ScrollImages = images;
            Initialize();
        }

		private void Initialize()
		{
			var adapter = new ScrollPagerAdapter(this.Context, ScrollImages);
			this.Adapter = adapter;
			this.SetFadingEdgeLength(0);
			// Keeps two pages on each side of the current one instantiated, so up to five pages
			// hold bitmaps at once.
			this.OffscreenPageLimit = 2;
            OverScrollMode = OverScrollMode.Never;
		}

		public void Dispose()
		{
			for(var i = 0; i < ChildCount; i++)
			{
				// Each child is assumed to be a layout built by InstantiateItem, whose first child
				// is the image view.
				var parent = (LinearLayout)GetChildAt(i);
				if(parent.GetChildAt(0) is SolvaNexNativeImage)
				{
					((SolvaNexNativeImage)parent.GetChildAt(0)).RecycleImageIfNotNull();
				}
			}
			// Views are removed only after their bitmaps are recycled, while they can still be
			// reached through the child list.
			this.RemoveAllViews();
			base.Dispose();
		}

		private class ScrollPagerAdapter : PagerAdapter
		{

			private Context Context;
			private BookImages Pages;

			public ScrollPagerAdapter(Context context, BookImages pages) 
			{
				Context = context;
				// No local copy so that they are never out of sync
				Pages = pages;
			}

			public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
			{
                var linearLayout = new LinearLayout(Context);
                linearLayout.Orientation = Android.Widget.Orientation.Vertical;
                linearLayout.SetGravity(GravityFlags.Center);
                linearLayout.SetPadding(NativeUtils.ConvertDpToPixels(Context, 10f), NativeUtils.ConvertDpToPixels(Context, 10f), 
                    NativeUtils.ConvertDpToPixels(Context, 10f), NativeUtils.ConvertDpToPixels(Context, 0f));
                linearLayout.SetBackgroundColor(Android.Graphics.Color.White);



                var imageView = new SolvaNexNativeImage(Context);
			imageView.SetScaleType(ImageView.ScaleType.FitXy);
                var imageParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 
                    LinearLayout.LayoutParams.MatchParent, 1);
			imageView.LayoutParameters = imageParams;
			var img = Pages[position];
			var file = img.File;
			// Story images are found under StoriesPath, then the story's name, then the image's
			// file name.
			if(!SelectedStory.IsEmbedded)
			{
				file = FileSystem.GetRealPath(Path.Combine(FileSystem.StoriesPath, SelectedStory.Name, img.File));
				AndroidUtils.SetImage(Context, file, imageView, false);
				imageView.IsResourceDrawable = false;
			}
			else
			{
				// The name is cut at its first dot and lowercased to match a drawable resource
				// name, e.g. "Page1.jpg" becomes "page1". A name with no dot makes IndexOf return
				// -1 and Substring throw.
				var fileWithoutExtension = file.Substring(0, file.IndexOf('.'));
				fileWithoutExtension = fileWithoutExtension.ToLower();
				var resId = Context.Resources.GetIdentifier(fileWithoutExtension, "drawable", Context.PackageName);

				// GetIdentifier returns 0 when no drawable has that name, which sends the load to
				// the content provider.
				if(resId != 0)
				{
					AndroidUtils.SetImage(Context, resId, imageView);
				}
				else
				{
					var uri = Android.Net.Uri.Parse("content://" + typeof(ZipFileContentProvider).FullName + "/StoryImage/" + file);
					try
					{
						var options = new BitmapFactory.Options();
						// A sample size of 2 decodes at half width and height, e.g. 2048x1536
						// becomes 1024x768, a quarter of the pixels.
						options.InSampleSize = 2;
						options.InScaled = true;

						using (var stream = Context.ApplicationContext.ContentResolver.OpenInputStream(uri))
							imageView.SetImageBitmap(BitmapFactory.DecodeStream(stream, null, options));
						imageView.IsResourceDrawable = false;
					}
					catch(Java.Lang.Exception ex)
					{
						// On failure the image stays empty, but the page is still added with its
						// caption.
						ex.PrintStackTrace();
					}
				}
			}
			linearLayout.AddView(imageView);

			var textView = new TextView(Context);
			textView.SetBackgroundColor(Android.Graphics.Color.White);
			textView.SetTextColor(Android.Graphics.Color.Black);
			textView.Gravity = GravityFlags.Center;
			textView.Text = img.Title;
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 17);
            textView.SetTypeface(NativeUtils.GetTypeface(Context, "CharisSILR.ttf"), TypefaceStyle.Normal);
            textView.SetPadding(NativeUtils.ConvertDpToPixels(Context, 0f), NativeUtils.ConvertDpToPixels(Context, 10f), NativeUtils.ConvertDpToPixels(Context, 0f), NativeUtils.ConvertDpToPixels(Context, 10f));
            // Phones use 13sp instead of the 17sp set above.
            if (NativeUtils.IsPhone(Context))
            {
                textView.SetTextSize(ComplexUnitType.Sp, 13);
            }
			linearLayout.AddView(textView);

			container.AddView(linearLayout);
			return linearLayout;
		}

		public override int Count
		{
			get
			{
				if(Pages == null) { return 0; }
				return Pages.Count;
			}
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			// InstantiateItem returns the layout itself as the page key, so identity comparison is
			// enough.
			return view == @object;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			var linear = (LinearLayout)@object;
			// Recycles the bitmap before the view leaves the container, matching what Dispose does
			// for pages that remain.
			if(linear.GetChildAt(0) is SolvaNexNativeImage)
			{
				((SolvaNexNativeImage)linear.GetChildAt(0)).RecycleImageIfNotNull();
			}
			container.RemoveView((View)@object);
		}

		private class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			private Action on_global_layout;

			public GlobalLayoutListener(Action onGlobalLayout)
			{
				on_global_layout = onGlobalLayout;
			}

			public void OnGlobalLayout()
			{
				on_global_layout();
			}
		}
	}
}
}
