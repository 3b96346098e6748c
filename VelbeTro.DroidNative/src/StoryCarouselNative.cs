/*
 * Builds a horizontal pager of tappable images, one per BuyButton, with the centred image drawn
 * larger than its neighbours. The adapter creates each MyImageView at the small scale and tags it
 * with its position. While the user swipes, the page-change listener finds the current and next
 * views by that tag and interpolates their scales. After the first layout, a negative page margin
 * makes the neighbouring pages overlap the centred one. ReloadData swaps in the current button
 * list on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Graphics;

using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelbeTro.DroidNative
{
	public class StoryCarouselNative : ViewPager
	{
		bool _disposed;

		public List<BuyButton> Buttons;
		private StoryCarouselAdapter adapter;

		/// <summary>
		/// DIFF_SCALE is 0.8 - 0.55 = 0.25, the range the scroll listener moves across as one page
		/// slides into the centre.
		/// </summary>
		public static float BIG_SCALE = 0.8f;
		public static float SMALL_SCALE = 0.55f;
		public static float DIFF_SCALE = BIG_SCALE - SMALL_SCALE;


		/// <summary>
		/// Wraps a C# delegate as a Java layout listener so the pager can run code once its size is
		/// known.
		/// </summary>
		private class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			private readonly Action on_global_layout;

			public GlobalLayoutListener(Action onGlobalLayout)
			{
				on_global_layout = onGlobalLayout;
			}

			#region IOnGlobalLayoutListener implementation
			public void OnGlobalLayout()
			{
				on_global_layout();
			}
			#endregion
		}


		public StoryCarouselNative (Context context, List<BuyButton> buttons) : base (context)
		{			
			this.Buttons = buttons;

			Initialize ();
		}



		/// <summary>
		/// Scales the two visible pages in step with the swipe. For example, at positionOffset 0.4
		/// the current image shrinks to 0.8 - 0.25 * 0.4 = 0.7 and the next one grows to 0.55 +
		/// 0.25 * 0.4 = 0.65.
		/// </summary>
		public class ViewPagerPageScrollListener : SimpleOnPageChangeListener
		{
			private ViewPager viewPager;

			public ViewPagerPageScrollListener(ViewPager pager)
			{
				viewPager = pager;
			}
			public override void OnPageScrolled (int position, float positionOffset, int positionOffsetPixels)
			{
				if (positionOffset >= 0f && positionOffset <= 1f)
				{
					// These lookups rely on InstantiateItem tagging each image with its adapter
					// position; a page that has not been built yet gives null and is skipped.
					MyImageView current = (MyImageView)viewPager.FindViewWithTag(position);
					MyImageView next = (MyImageView)viewPager.FindViewWithTag(position + 1);

					if (current != null)
					{
						current.SetScaleBoth (BIG_SCALE - DIFF_SCALE * positionOffset);
					}

					if (next != null)
					{
						next.SetScaleBoth (SMALL_SCALE + DIFF_SCALE * positionOffset);
					}

					if (current != null)
					{
						// The negative page margin makes pages overlap, so the current image is
						// raised to draw above its neighbours.
						current.BringToFront ();
					}
				}		
			}



			public override void OnPageScrollStateChanged (int state)
			{
			}

			public override void OnPageSelected (int position)
			{


			}
		}


		private void Initialize()
		{				
			SetOnPageChangeListener(new ViewPagerPageScrollListener(this));
			adapter = new StoryCarouselAdapter (this.Context, this.Buttons);
			this.Adapter = adapter;
			this.SetFadingEdgeLength (0);
			// Keeping every page alive lets the tag lookups find any item. This needs a non-null
			// button list.
			this.OffscreenPageLimit = Buttons.Count;

			GlobalLayoutListener gll = null;

			// gll is declared first so the lambda can refer to it and unregister itself, which
			// means the margin is set only once. The width is read here because it is still 0 when
			// the constructor runs. For example, a width of 800 gives a margin of -(5 * 800 / 8) =
			// -500.
			gll = new GlobalLayoutListener (() =>
				{
					this.PageMargin = -1 * (5 * this.Width / 8);
					this.ViewTreeObserver.RemoveGlobalOnLayoutListener(gll);
				});

			this.ViewTreeObserver.AddOnGlobalLayoutListener(gll);

			this.OverScrollMode = OverScrollMode.Never;
		}



		/// <summary>
		/// The pager's Context must be an Activity, because the cast is used to get onto the UI
		/// thread. The item is set to 1, and then, after 100 ms, set back to 0. Task.Delay
		/// continues off the UI thread, so the second change is posted back through RunOnUiThread.
		/// </summary>
		public void ReloadData()
		{

			((Activity)this.Context).RunOnUiThread(() =>
				{

					if (adapter != null)
					{
						adapter.SetButtons(this.Buttons);
					}
					else
					{
						adapter = new StoryCarouselAdapter(this.Context, this.Buttons);
					}
					this.Adapter = adapter;
							
					int delay = 100;

					this.CurrentItem = 1;



					Task.Delay(delay).ContinueWith(t =>
						{
							((Activity)this.Context).RunOnUiThread(() =>
								{
									this.CurrentItem = 0;
								});
						});
				});
		}

		#region CarouselAdapter
		/// <summary>
		/// Creates one MyImageView per BuyButton. The view itself is the page key, which is why
		/// IsViewFromObject compares by reference.
		/// </summary>
		private class StoryCarouselAdapter : PagerAdapter
		{
			Context Context;
			List<BuyButton> BuyButtons;

			public StoryCarouselAdapter(Context context, List<BuyButton> Buttons)
			{
				Context = context;

				BuyButtons = Buttons;
			}

			public void SetButtons(List<BuyButton> Buttons)
			{
				BuyButtons = Buttons;
			}

			public int getResId(string variableName, Java.Lang.Class c)
			{

				try
				{
					Java.Lang.Reflect.Field idField = c.GetDeclaredField(variableName);
					return idField.GetInt(idField);
				}
				catch (Exception e)
				{
					System.Console.WriteLine(e.Message);
					return 0;
				}
			}


			public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
			{
				var buyButton = BuyButtons[position];

				var imageView = new MyImageView(Context);
				imageView.SetScaleType(ImageView.ScaleType.FitCenter);  

				imageView.SetScaleBoth (StoryCarouselNative.SMALL_SCALE); 

				imageView.Tag = position;
		

				// The image name is turned into a drawable name by removing everything from the
				// first dot and lowercasing it, so "Post.Right.PNG" becomes "post". If no drawable
				// has that name, ImageName is opened as a content URI instead.
				var imageName = "postRight.png";
				if (!string.IsNullOrEmpty(buyButton.ImageName))
				{
					imageName = buyButton.ImageName;
				}

				int dotIndex = imageName.IndexOf('.');
				string imageIdName = dotIndex != -1 ? imageName.Substring(0, dotIndex) : imageName;

				imageIdName = imageIdName.ToLower();

				var resID = Context.Resources.GetIdentifier(imageIdName, "drawable", Context.PackageName);
				if (resID != 0)
				{
					imageView.SetImageResource(resID);
				}
				else
				{
					BitmapFactory.Options options = new BitmapFactory.Options();
					using (var stream = Context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(buyButton.ImageName)))
						imageView.SetImageBitmap(BitmapFactory.DecodeStream(stream, null, options));
				}
					

				// The glow is added only for available stories. Its background is cast to
				// AnimationDrawable, so the glow resource has to be an animation.
				if (buyButton.Story != null && buyButton.Story.Available)
				{
					if (imageView.Background == null) imageView.SetBackgroundResource(Resource.Drawable.glow);

					var glowAnimation = (AnimationDrawable)imageView.Background;
					if (glowAnimation != null && !glowAnimation.IsRunning)
					{
						glowAnimation.Start();
					}
				}


				imageView.Click += (object sender, EventArgs e) => {
	
					// The index comes from the tapped view's tag, not from a captured variable,
					// and indexes the list the adapter holds when the tap happens.
					var index = (Java.Lang.Integer)((View)sender).Tag;

					if (BuyButtons[index.IntValue()] != null && BuyButtons[index.IntValue()].Tapped != null)
						BuyButtons[index.IntValue()].Tapped();
		
				};

				container.AddView(imageView);

				return imageView;
			}

			public override int Count
			{
				get
				{
					if (BuyButtons == null)
					{
						return 0;
					}
					return BuyButtons.Count;
				}
			}

			public override bool IsViewFromObject(View view, Java.Lang.Object @object)
			{
				return view == @object;
			}

			public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
			{

				container.RemoveView((View)@object);
			}
		}
		#endregion

	}
}
