/*
 * Builds one text page of a story: a full-page background picture, a scroll image with the page
 * text laid over it, an optional ark icon that opens a message overlay, and a button that toggles
 * narration. BuildUI creates the views once, and AddPageText splits the page text into heading,
 * verse, body and ending labels. When the page becomes active, ConfigureAudio loads or reuses the
 * narration file on the activity's shared StorySoundService and seeks to where this page's audio
 * begins. VoiceButtonTapped pauses and resumes narration, and ArkImageTapped pauses it to play the
 * ark sound and show the overlay.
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
	/// <summary>
	/// Each instance is one page, but all pages drive the same two sound services owned by the
	/// hosting StoryCarouselPageActivity, so whichever page is active decides what plays.
	/// </summary>
	public class StoryTextPageView: BaseStoryPageView
	{
		SolvaNexNativeImage ScrollImage;
		SolvaNexNativeImage PageImage;

		/// <summary>
		/// Part, verse and end labels are set only when the page text holds the matching markers;
		/// otherwise they stay null and AddPageText skips them.
		/// </summary>
		DINativeLabel PageTextLabel;
		DINativeLabel PagePartLabel;
		DINativeLabel PageVerseLabel;
		DINativeLabel PageEndLabel;

		SolvaNexNativeImage VoiceButton;
		/// <summary>
		/// Ark views exist only on pages named by an ark's ShowOnPage, so on other pages they stay
		/// null.
		/// </summary>
		SolvaNexNativeImage ArkImage;
		GlowNativeView ArkGlow;
		FrameLayout ArkTextLayout;
		SolvaNexNativeImage ArkTextImage;
		DINativeLabel ArkTextLabel;
		ScrollView TextScrollView;
		LinearLayout TextLayout;
		/// <summary>
		/// Static, so it is shared by every page: it holds the narration path, without extension,
		/// that was last loaded. Pages that share a file can then seek within it instead of
		/// reloading it.
		/// </summary>
		public static string CurrentAudioFile;
		/// <summary>
		/// Playback position passed to GoToAsync. ConfigureAudio resets it to the page's
		/// AudioBegins, and a pause stores the service's position here so the next resume continues
		/// from that point.
		/// </summary>
		double CurrentTime;

		public StoryTextPageView (Context context, Book book, BookPage bookPage, Story selectedStory, IPageNavigation listener) 
			: base (context, book, bookPage, selectedStory, listener, false)
		{
		}

		public override void BuildUI()
		{
			// Guarded so a page that is shown again does not add a second set of child views.
			if (!HasBuiltUI) {
				PageImage = new SolvaNexNativeImage (mContext);
				PageImage.SetScaleType (ImageView.ScaleType.FitXy);

				var bgImage = SelectedBookPage.ImageName;
				// Stories that are not embedded live under FileSystem.StoriesPath in a folder
				// named after the story, so the image name is turned into a full path first.
				if (!SelectedStory.IsEmbedded) {
					bgImage = FileSystem.GetRealPath (Path.Combine (FileSystem.StoriesPath, SelectedStory.Name, SelectedBookPage.ImageName));
					AndroidUtils.SetImage (mContext, bgImage, PageImage, false);
				} else {
					AndroidUtils.SetImage (mContext, bgImage, PageImage, false);
				}

				AddChildren (PageImage);

				ScrollImage = new SolvaNexNativeImage (mContext);
				ScrollImage.SetImageResource (Resource.Drawable.gen_page_float3x2);
				ScrollImage.SetScaleType (ImageView.ScaleType.FitXy);

				// Wide pages get a scroll image 65% of the page wide instead of 50%. The text
				// scroll view below is 5% narrower and starts slightly lower, so the text sits
				// inside the scroll picture.
				if (SelectedBookPage.TextScrollWidth == TextScrollWidth.Wide) {
					AddChildren (ScrollImage, .01f, .01f, .65f, .88f);
				} else {
					AddChildren (ScrollImage, .01f, .01f, .50f, .88f);
				}

				TextScrollView = new ScrollView (mContext);
				if (SelectedBookPage.TextScrollWidth == TextScrollWidth.Wide) {
					AddChildren (TextScrollView, .01f, .03f, .6f, .85f);
				} else {
					AddChildren (TextScrollView, .01f, .03f, .45f, .85f);
				}
				TextScrollView.SetPadding (0, mContext.ConvertDpToPixels (15), 0, mContext.ConvertDpToPixels (15));

				TextLayout = new LinearLayout (mContext) {
					Orientation = Orientation.Vertical
				};

				TextLayout.SetGravity (GravityFlags.CenterHorizontal);
				TextLayout.SetPadding (mContext.ConvertDpToPixels(25), 0, mContext.ConvertDpToPixels(25),0);

				AddPageText (SelectedBookPage.Text, TextLayout);

				TextScrollView.AddView (TextLayout);

				// The first ark whose ShowOnPage matches this page number is used; any later
				// matches are ignored.
				var arkPage = SelectedBook.Arks.FirstOrDefault(a=>a.ShowOnPage == SelectedBookPage.PageNumber);
				if (arkPage != null) {
					ArkGlow = new GlowNativeView (mContext);
					AddChildren (ArkGlow, .78f, .008f, .25f, .25f);

					ArkImage = new SolvaNexNativeImage (mContext);
					ArkImage.SetScaleType (ImageView.ScaleType.FitXy);
					ArkImage.SetImageResource (Resource.Drawable.discovery_ark);
					ArkImage.Tapped = ArkImageTapped;
					AddChildren (ArkImage, .81f, .025f, .18f, .16f);
					// A full-page overlay with a translucent black background that stays invisible
					// until the ark is tapped. Tapping anywhere on it hides it and resumes the
					// story narration if it was playing before.
					ArkTextLayout = new FrameLayout (mContext) { Visibility = ViewStates.Invisible };
					ArkTextLayout.SetBackgroundColor (Color.ParseColor ("#55000000"));
					ArkTextLayout.Click += delegate {
						ArkTextLayout.Visibility = ViewStates.Invisible;
						if (IsPlaying) {
							((StoryCarouselPageActivity)mContext).StorySoundService.Play ();
						}
					};
					AddChildren (ArkTextLayout);

					ArkTextImage = new SolvaNexNativeImage (mContext);
					ArkTextImage.SetScaleType (ImageView.ScaleType.FitXy);
					AndroidUtils.SetImage (mContext, Resource.Drawable.discovery_ark_textbox, ArkTextImage);

					ArkTextLabel = new DINativeLabel (mContext) {
						Text = arkPage.Message
					};
					ArkTextLabel.Gravity = GravityFlags.Start;
					ArkTextLabel.SetTextColor (Color.Black);
					if (mContext.IsPhone ()) {
						ArkTextLabel.SetTextSize (ComplexUnitType.Sp, 16);
					} else {
						ArkTextLabel.SetTextSize (ComplexUnitType.Sp, 24);
					}
					ArkTextLabel.SetTypeface (mContext.GetTypeface ("CharisSILR.ttf"), TypefaceStyle.Normal);

					// Declared before it is assigned so that the lambda can refer to the listener
					// and unregister itself.
					GlobalLayoutListener gll = null;

					if (mContext.IsPhone ()) {
						// Width and Height are still 0 before the first layout pass, so the text
						// box is sized inside a global layout callback. For a 1000x600 overlay,
						// the text box image is 600x408 at (200,96) and the text scroll area is
						// 520x258 at (240,210). The callback then removes itself, so the children
						// are added only once.
						gll = new GlobalLayoutListener (() => {
							var layoutParams = new FrameLayout.LayoutParams ((int)(.6 * ArkTextLayout.Width), (int)(.68 * ArkTextLayout.Height));
							layoutParams.LeftMargin = (int)(.2 * ArkTextLayout.Width);
							layoutParams.TopMargin = (int)(.16 * ArkTextLayout.Height);
							ArkTextLayout.AddView (ArkTextImage, layoutParams);

							layoutParams = new FrameLayout.LayoutParams ((int)(.52 * ArkTextLayout.Width), (int)(.43 * ArkTextLayout.Height));
							layoutParams.LeftMargin = (int)(.24 * ArkTextLayout.Width);
							layoutParams.TopMargin = (int)(.35 * ArkTextLayout.Height);

							var scrollView = new ScrollView (mContext);
							ArkTextLayout.AddView (scrollView, layoutParams);
						
							layoutParams = new FrameLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							layoutParams.LeftMargin = 0;
							layoutParams.TopMargin = 0;

							scrollView.AddView (ArkTextLabel, layoutParams);

							ArkTextLayout.ViewTreeObserver.RemoveGlobalOnLayoutListener (gll);
						});
					} else {
						// This tablet branch uses the same fractions as the phone branch; only the
						// label text sizes set above differ between them.
						gll = new GlobalLayoutListener (() => {
							var layoutParams = new FrameLayout.LayoutParams ((int)(.6 * ArkTextLayout.Width), (int)(.68 * ArkTextLayout.Height));
							layoutParams.LeftMargin = (int)(.2 * ArkTextLayout.Width);
							layoutParams.TopMargin = (int)(.16 * ArkTextLayout.Height);
							ArkTextLayout.AddView (ArkTextImage, layoutParams);

							layoutParams = new FrameLayout.LayoutParams ((int)(.52 * ArkTextLayout.Width), (int)(.43 * ArkTextLayout.Height));
							layoutParams.LeftMargin = (int)(.24 * ArkTextLayout.Width);
							layoutParams.TopMargin = (int)(.35 * ArkTextLayout.Height);

							var scrollView = new ScrollView (mContext);
							ArkTextLayout.AddView (scrollView, layoutParams);

							layoutParams = new FrameLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							layoutParams.LeftMargin = 0;
							layoutParams.TopMargin = 0;

							scrollView.AddView (ArkTextLabel, layoutParams);

							ArkTextLayout.ViewTreeObserver.RemoveGlobalOnLayoutListener (gll);
						});
					}

					ArkTextLayout.ViewTreeObserver.AddOnGlobalLayoutListener (gll);
				}

				VoiceButton = new SolvaNexNativeImage (mContext);
				// The icon shows the action a tap will take: voice_mute while narration plays and
				// voice_on while it is paused.
				if (IsPlaying) {
					VoiceButton.SetImageResource (Resource.Drawable.voice_mute);
				} else {
					VoiceButton.SetImageResource (Resource.Drawable.voice_on);
				}
				VoiceButton.Tapped = VoiceButtonTapped;
				if (mContext.IsPhone ()) {
					AddChildren (VoiceButton, .55f, .81f, .18f, .18f);
				} else {
					AddChildren (VoiceButton, .45f, .89f, .10f, .10f);
				}
				base.BuildUI();
			}
		}

		/// <summary>
		/// Builds the labels in reading order: part heading, verse, body and THE END. They are
		/// added to the TextLayout field, so BuildUI must create TextLayout before calling this.
		/// </summary>
		void AddPageText(string text, LinearLayout layout)
		{
			var partOne = "PART ONE";
			var partTwo = "PART TWO";
			var partThree = "PART THREE";
			var theEnd = "THE END";

			// One heading label is created for any of the three part markers. Its text is replaced
			// below by the marker that is actually found, checked in the order one, two, three.
			if (text.Contains (partOne) || text.Contains (partTwo) || text.Contains (partThree)) {
				PagePartLabel = new DINativeLabel (mContext) {
					Text = partOne
				};
				PagePartLabel.Gravity = GravityFlags.CenterHorizontal;
				PagePartLabel.SetTextColor (Color.Black);
				if (mContext.IsPhone ()) {
					PagePartLabel.SetTextSize (ComplexUnitType.Sp, 17);
				} else {
					PagePartLabel.SetTextSize (ComplexUnitType.Sp, 25);
				}
				PagePartLabel.SetTypeface (mContext.GetTypeface ("CharisSILB.ttf"), TypefaceStyle.Bold);
			}
			if (text.Contains (partOne)) {
				PagePartLabel.Text = partOne;
				// Trace for "PART ONE\n(Ps 1)\nBody": removing the marker line leaves "(Ps
				// 1)\nBody". The verse becomes "(Ps 1)", the text through the first ")". Removing
				// it leaves "\nBody", whose leading newline is stripped further down.
				text = text.Replace (partOne + "\n", "");
				var verse = text.Substring (0, text.IndexOf (")") + 1);

				PageVerseLabel = new DINativeLabel (mContext) {
					Text = verse
				};
				PageVerseLabel.Gravity = GravityFlags.CenterHorizontal;
				PageVerseLabel.SetTextColor (Color.Black);
				if (mContext.IsPhone ()) {
					PageVerseLabel.SetTextSize (ComplexUnitType.Sp, 17);
				} else {
					PageVerseLabel.SetTextSize (ComplexUnitType.Sp, 25);
				}
				PageVerseLabel.SetTypeface (mContext.GetTypeface ("CharisSILI.ttf"), TypefaceStyle.Italic);

				// Replace removes every occurrence of the verse string, not only the first one.
				text = text.Replace (verse, "");

			} else if (text.Contains (partTwo)) {
				PagePartLabel.Text = partTwo;
				// Unlike PART ONE, the marker is removed without its newline, so the leftover
				// leading "\n" is stripped further down.
				text = text.Replace (partTwo, "");
			} else if (text.Contains (partThree)) {
				PagePartLabel.Text = partThree;
				text = text.Replace (partThree, "");
			}
			if (text.Contains (theEnd)) {
				PageEndLabel = new DINativeLabel (mContext) {
					Text = theEnd
				};
				PageEndLabel.SetTextColor (Color.Black);
				PageEndLabel.Gravity = GravityFlags.CenterHorizontal;
				if (mContext.IsPhone ()) {
					PageEndLabel.SetTextSize (ComplexUnitType.Sp, 17);
				} else {
					PageEndLabel.SetTextSize (ComplexUnitType.Sp, 22);
				}

				PageEndLabel.SetTypeface (mContext.GetTypeface ("CharisSILB.ttf"), TypefaceStyle.Bold);
				text = text.Replace (theEnd, "");
			}

			if (PagePartLabel != null) {
				TextLayout.AddView (PagePartLabel);
			}
			if (PageVerseLabel != null) {
				TextLayout.AddView (PageVerseLabel);
			}

			// At most one leading "\n\n" or "\n" is removed; any further blank lines are kept.
			if (text.StartsWith ("\n\n")) {
				text = text.Substring (2, text.Length - 2);
			} else if (text.StartsWith ("\n")) {
				text = text.Substring (1, text.Length - 1);
			}


			PageTextLabel = new DINativeLabel (mContext) {
				Text = text
			};
			PageTextLabel.SetTextColor (Color.Black);

			// Adds 1 pixel to each line and multiplies the line height by 0.7, so body lines are
			// set closer together than the default.
			PageTextLabel.SetLineSpacing (1, 0.7f);
			PageTextLabel.SetTypeface (mContext.GetTypeface ("CharisSILR.ttf"), TypefaceStyle.Normal);
			if (mContext.IsPhone ()) {
				PageTextLabel.SetTextSize (ComplexUnitType.Sp, 17);
			} else {
				PageTextLabel.SetTextSize (ComplexUnitType.Sp, 25);
			}
			PageTextLabel.Gravity = GravityFlags.Start;
			TextLayout.AddView (PageTextLabel);

			if (PageEndLabel != null) {
				TextLayout.AddView (PageEndLabel);
			}

		}

		/// <summary>
		/// When resuming, it awaits the seek to the saved CurrentTime before Play. When pausing, it
		/// reads the position before Pause, so the next resume continues from the same point.
		/// </summary>
		async void VoiceButtonTapped ()
		{
			if (!IsPlaying) {
				await ((StoryCarouselPageActivity)mContext).StorySoundService.GoToAsync (CurrentTime);
				((StoryCarouselPageActivity)mContext).StorySoundService.Play ();
				VoiceButton.SetImageResource (Resource.Drawable.voice_mute);
				IsPlaying = true;
			} else {
				CurrentTime = ((StoryCarouselPageActivity)mContext).StorySoundService.CurrentTime;
				Console.WriteLine ("CurrentTime: {0}", CurrentTime);
				((StoryCarouselPageActivity)mContext).StorySoundService.Pause ();
				Console.WriteLine ("Paused");
				VoiceButton.SetImageResource(Resource.Drawable.voice_on);
				IsPlaying = false;
			}
		}

		/// <summary>
		/// Pauses the story narration before the ark sound starts. If the ark service has no file
		/// loaded yet, the sound is loaded first and played in a continuation; otherwise PlayAsync
		/// is used. IsPlaying is left unchanged, so closing the overlay can resume narration.
		/// </summary>
		private void ArkImageTapped ()
		{
			Console.WriteLine ("Ark Tapped");
			((StoryCarouselPageActivity)mContext).StorySoundService.Pause ();
			Console.WriteLine ("Paused");

			if (((StoryCarouselPageActivity)mContext).ArkSoundService.CurrentFile == null) {
				((StoryCarouselPageActivity)mContext).ArkSoundService.SetMediaAsync (Sounds.DiscoveryArkSound, true).ContinueWith (t => {
					((StoryCarouselPageActivity)mContext).ArkSoundService.Play ();
				});
			} else {
				((StoryCarouselPageActivity)mContext).ArkSoundService.PlayAsync (Sounds.DiscoveryArkSound, null);
			}

			ArkTextLayout.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Each time the page becomes active, narration is set up again and starts from this page's
		/// AudioBegins, not from a position saved on an earlier visit.
		/// </summary>
		public override void OnBecameActive()
		{
			base.OnBecameActive();

			ConfigureAudio();
		}

		protected async void ConfigureAudio ()
		{
			// The setup runs through act.RunOnUiThread because it also changes the VoiceButton
			// image. Any exception is only written to the console, which leaves the audio as it
			// was.
			act.RunOnUiThread (() => {
				try{
					CurrentTime = SelectedBookPage.AudioBegins;
					var fileExtension = ".m4a";
					var filename = SelectedBookPage.AudioFileName;
					if (!SelectedStory.IsEmbedded) {
						filename = FileSystem.GetRealPath (Path.Combine (FileSystem.StoriesPath, SelectedStory.Name, SelectedBookPage.AudioFileName));
					}

					// The comparison uses the same path form that is stored in CurrentAudioFile,
					// without the ".m4a" extension. When two pages in a row share a file, the
					// second one skips SetMediaAsync and only seeks to its own AudioBegins.
					if (string.IsNullOrEmpty (CurrentAudioFile) || !(string.Equals (CurrentAudioFile, filename))) {
						var soundFile = SelectedBookPage.AudioFileName;
						if (!SelectedStory.IsEmbedded) {
							soundFile = FileSystem.GetRealPath (Path.Combine (FileSystem.StoriesPath, SelectedStory.Name, SelectedBookPage.AudioFileName));
						}
						CurrentAudioFile = soundFile;
						((StoryCarouselPageActivity)mContext).StorySoundService.SetMediaAsync (soundFile + fileExtension, SelectedStory.IsEmbedded).ContinueWith (t1 => {
							((StoryCarouselPageActivity)mContext).StorySoundService.GoToAsync (CurrentTime).ContinueWith (t => {
								if (IsPlaying) {
									((StoryCarouselPageActivity)mContext).StorySoundService.Play ();
								}
							});
						});
					} else {
						((StoryCarouselPageActivity)mContext).StorySoundService.GoToAsync (CurrentTime).ContinueWith (t => {
							if (IsPlaying) {
								((StoryCarouselPageActivity)mContext).StorySoundService.Play ();
							}
						});
					}
					if (IsPlaying) {
						VoiceButton.SetImageResource (Resource.Drawable.voice_mute);
					} else {
						VoiceButton.SetImageResource (Resource.Drawable.voice_on);
					}
				}catch(Exception ex){
					Console.WriteLine(ex.Message);
				}
			});
		}

		public override void RecycleView ()
		{
			// Frees the images before the base class recycles the view. ArkImage, ArkTextImage and
			// ArkGlow are null on pages without an ark.
			PageImage.RecycleImageIfNotNull ();
			ScrollImage.RecycleImageIfNotNull ();
			VoiceButton.RecycleImageIfNotNull ();
			ArkImage.RecycleImageIfNotNull ();
			ArkTextImage.RecycleImageIfNotNull ();
			ArkGlow.RecycleGlowViewIfNotNull ();

			base.RecycleView ();
		}

        /// <summary>
        /// Subclasses Java.Lang.Object so that Android can call this C# callback as a
        /// ViewTreeObserver listener.
        /// </summary>
        private class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            public GlobalLayoutListener(Action onGlobalLayout)
            {
                on_global_layout = onGlobalLayout;
            }

            public void OnGlobalLayout()
            {
                on_global_layout();
            }

            Action on_global_layout;
        }
	}
}
