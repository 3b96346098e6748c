/*
 * Shows one story page's scroll in landscape: each section's title and text in a scrolling column
 * on the left, the scroll's book images in a pager on the right, over an enlarged background, with
 * a close button back to the story carousel. The page and story come through static fields that
 * must be set before the activity starts, because BuildUI reads them during OnCreate. On resume
 * the other players stop and the scroll's own sound loads and plays. On destroy that sound stops
 * and the images and pager are released.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Util;
using System.Diagnostics;
using Android.Widget;
using Android.Graphics;
using VelbeTro;
using Android.Support.V4.View;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;

namespace VelbeTro.DroidNative
{
	[Activity (Label = "AdventureScrollPageActivity", ScreenOrientation=Android.Content.PM.ScreenOrientation.Landscape)]			
	public class AdventureScrollPageActivity : BaseActivity
	{
		SolvaNexNativeImage ItemBgImage;
		LinearLayout ItemsLayout;
		ScrollView ItemsTextScrollView;
		LinearLayout ItemsTextLayout;
		LinearLayout ItemsImageLayout;
		SolvaNexNativeImage ItemsTextHeaderImage;
		SolvaNexNativeImage CloseButton;
		AdventureScrollViewPager PageViewer;
		public static BookPage AdventurePage;
		public static Story SelectedStory;
		public static Book SelectedBook;
		public static StoryGroupItem CurrentStoryGroup;

		AndroidSoundService OpenScrollSoundService;
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			OpenScrollSoundService = new AndroidSoundService (this);
			// Runs after base.OnCreate, whose content frame and screen sizes AddChildren needs.
			BuildUI();
		}
		

		private void BuildUI()
		{
			ItemsLayout = new LinearLayout (this) {
				Orientation = Orientation.Horizontal
			};
				
			ItemsTextScrollView = new ScrollView(this);
			ItemsTextScrollView.SetPadding(this.ConvertDpToPixels(20), this.ConvertDpToPixels(40), this.ConvertDpToPixels(20), this.ConvertDpToPixels(40));
			// A width of 0 lets the weights split the row: with 1000px free, the text gets 450px
			// and the images 550px.
			var parms = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.FillParent, .45f);
			ItemsLayout.AddView(ItemsTextScrollView, parms);

			ItemsTextLayout = new LinearLayout (this) {
				Orientation = Orientation.Vertical
			};
			ItemsTextLayout.SetGravity (GravityFlags.CenterHorizontal);
			ItemsTextLayout.SetPadding(this.ConvertDpToPixels(0), this.ConvertDpToPixels(0), this.ConvertDpToPixels(0), this.ConvertDpToPixels(20));

			ItemsTextHeaderImage = new SolvaNexNativeImage (this);
			ItemsTextHeaderImage.SetImageResource (Resource.Drawable.scroll_title);
			// These params are reused for the header and every label: full width, height fitted to
			// the content.
			parms = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

			ItemsTextLayout.AddView (ItemsTextHeaderImage, parms);

			foreach (var section in AdventurePage.Scroll.Sections) {
				var titleLabel = new DINativeLabel (this) {
					Text = section.Title,
					Gravity = GravityFlags.Center
				};
				titleLabel.SetTextColor (Color.Black);
				titleLabel.SetTextSize (ComplexUnitType.Sp, 45);
				titleLabel.SetTypeface (this.GetTypeface ("CharisSILB.ttf"), TypefaceStyle.Bold);
				// Phone sizes replace the tablet ones: titles drop from 45sp to 20sp.
				if (this.IsPhone()) {
					titleLabel.SetTextSize (ComplexUnitType.Sp, 20);
				}
				ItemsTextLayout.AddView (titleLabel, parms);

				var summaryLabel = new DINativeLabel (this) {
					Text = section.Text,
					Gravity = GravityFlags.Start
				};
				summaryLabel.SetTextColor (Color.Black);
				summaryLabel.SetTextSize (ComplexUnitType.Sp, 25);

				if (this.IsPhone()) {
					summaryLabel.SetTextSize (ComplexUnitType.Sp, 17);
				}
				summaryLabel.SetTypeface (this.GetTypeface ("CharisSILR.ttf"), TypefaceStyle.Normal);

				ItemsTextLayout.AddView (summaryLabel, parms);
			}

			ItemsTextScrollView.AddView (ItemsTextLayout);

			ItemsImageLayout = new LinearLayout (this) {
				Orientation = Orientation.Vertical
			};

			parms = new LinearLayout.LayoutParams (0, LinearLayout.LayoutParams.FillParent, .55f);
			// These margins are raw pixels, not dp; the bottom one is then replaced by 80dp.
			parms.SetMargins (30, 30, 30, 30);
			parms.BottomMargin = this.ConvertDpToPixels (80);
			ItemsLayout.AddView (ItemsImageLayout, parms);

			PageViewer = new AdventureScrollViewPager(this, SelectedStory, FileSystem, AdventurePage.Scroll.BookImages);
			// A height of 0 with weight 1 makes the pager fill the vertical image column.
			parms = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.FillParent, 0, 1);
			ItemsImageLayout.AddView (PageViewer, parms);

			parms = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);			
			parms.Gravity = GravityFlags.Right;
			parms.BottomMargin = this.ConvertDpToPixels(0);
			parms.RightMargin = this.ConvertDpToPixels(0);

			ItemBgImage = new SolvaNexNativeImage (this);
			AndroidUtils.SetImage (this, Resource.Drawable.gen_page_float3x2, ItemBgImage);
			ItemBgImage.SetScaleType (ImageView.ScaleType.FitXy);
			ItemBgImage.ScaleX = 1.15f;
			ItemBgImage.ScaleY = 1.15f;
			// Children draw in the order added, so the background goes first and the close button
			// last, on top.
			AddChildren (ItemBgImage);
			AddChildren (ItemsLayout);

			CloseButton = new SolvaNexNativeImage (this);
			CloseButton.ScaleX = 1.3f;
			CloseButton.ScaleY = 1.3f;
			CloseButton.Tapped = () => {
				var intent = new Intent(this, typeof(StoryCarouselPageActivity));
				// Passes this page's id as the CurrentPage extra; Finish keeps this scroll off the
				// back stack.
				intent.PutExtra("CurrentPage", AdventurePage.Id);
				this.StartActivity(intent);
				this.Finish();
			};
			CloseButton.SetImageResource(Resource.Drawable.scroll_close);
			// Fractions of the screen: on 1920x1080 the button is 115x64px at (1785, 993), before
			// the 1.3 scale.
			AddChildren(CloseButton, .93f, .92f, .06f, .06f);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			SoundService.Stop ();
			BackgroundSoundService.Stop ();
			// SetMediaAsync sets CurrentFile, so PlayAsync then seeks to 0 rather than loading the
			// file again.
			OpenScrollSoundService.SetMediaAsync (Sounds.OpenScrollSound, true).ContinueWith (t => {
				OpenScrollSoundService.PlayAsync(Sounds.OpenScrollSound, null);
			});
		}

		protected override void OnDestroy ()
		{
			// The scroll player is stopped here because it is separate from the base players.
			OpenScrollSoundService.Stop ();
			ItemsTextHeaderImage.RecycleImageIfNotNull ();
			ItemBgImage.RecycleImageIfNotNull ();
			CloseButton.RecycleImageIfNotNull ();
			// Only the pager is null-checked; it is disposed before base.OnDestroy.
			if(PageViewer != null)
			{
				PageViewer.Dispose();
			}
			base.OnDestroy();
		}
	}
}
