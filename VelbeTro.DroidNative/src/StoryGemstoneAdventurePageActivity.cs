/*
 * Shows a landscape scene with a frame, the book's gem image, a glowing button that plays a spoken
 * line with a speech bubble, and a spear button that opens the story. SelectedBook and
 * SelectedStory must be set before the activity starts, because BuildUI reads the gem name and
 * LoadStory passes both on to StoryCarouselPageActivity. A background sound is loaded and played
 * on every resume, and both sound services are stopped on stop, on a tap of the donkey button, and
 * before the story opens. OnDestroy recycles the images built in BuildUI.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.View;


namespace VelbeTro.DroidNative
{
    [Activity(Label = "StoryGemstoneAdventurePageActivity", ScreenOrientation = ScreenOrientation.Landscape)]
    public class StoryGemstoneAdventurePageActivity : BaseActivity
    {
        private SolvaNexNativeImage PageImage;
        private SolvaNexNativeImage GemImage;
        private SolvaNexNativeImage DonkeyButton;
        private SolvaNexNativeImage RightSpearButton;
        private FrameLayout SpeechBubbleLayout;
        private SolvaNexNativeImage SpeechBubbleImage;
        private DINativeLabel SpeechBubbleLabel;

        /// <summary>
        /// These are static and must be assigned by whatever starts this activity. SelectedBookPage
        /// is cleared in OnCreate.
        /// </summary>
        public static Book SelectedBook { get; set; }
        public static BookPage SelectedBookPage { get; set; }
        public static Story SelectedStory { get; set; }


        /// <summary>
        /// Wraps a C# delegate as a Java layout listener, so the speech bubble label can be sized
        /// once its parent has a size.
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

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SelectedBookPage = null;
            BuildUI();

        }


        protected override void OnResume()
        {
            base.OnResume();
            // Playback waits for the sound to finish loading, and this runs again on every resume.
            BackgroundSoundService.SetMediaAsync(Sounds.ShofarSound, true).ContinueWith(t =>
            {
                BackgroundSoundService.PlayAsync(Sounds.ShofarSound, null);
            });

        }

        private void BuildUI()
        {
            PageImage = new SolvaNexNativeImage(this);
            // The frame uses the values 0, 0, 1, 1 in AddChildren, and FitXy stretches it to those
            // bounds without keeping its aspect ratio.
            AndroidUtils.SetImage(this, Resource.Drawable.activities_frame, PageImage);
            PageImage.SetScaleType(ImageView.ScaleType.FitXy);
            AddChildren(PageImage, 0, 0, 1, 1);

            GemImage = new SolvaNexNativeImage(this);           
            GemImage.SetScaleType(ImageView.ScaleType.FitXy);

            var imageName = SelectedBook.GemImage;

            // The gem name is turned into a drawable name by keeping only the part before the
            // first dot and lowercasing it, so "Ruby.png" becomes "ruby". If no drawable has that
            // name, the name is opened as a content URI instead.
            int dotIndex = imageName.IndexOf('.');
            string imageIdName = "";
            if (dotIndex != -1)
            {
                imageIdName = imageName.Substring(0, imageName.IndexOf('.'));
            }
            else
            {
                imageIdName = imageName;
            }

            imageIdName = imageIdName.ToLower();
            var resID = this.Resources.GetIdentifier(imageIdName, "drawable", this.PackageName);
            if (resID == 0)
            {
                try
                {
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    // An InSampleSize of 2 decodes the bitmap at half its width and height. If the
                    // decode throws a Java exception, it is printed and the gem view stays empty.
                    options.InSampleSize = 2;
                    options.InScaled = true;

                    using (var stream = this.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(imageName)))
                        GemImage.SetImageBitmap(BitmapFactory.DecodeStream(stream, null, options));
                    // The flag records whether the image came from a bitmap or a drawable
                    // resource.
                    GemImage.IsResourceDrawable = false;
                }
                catch (Java.Lang.Exception e)
                {
                    e.PrintStackTrace();
                }
            }
            else
            {
                GemImage.SetImageResource(resID);
                GemImage.IsResourceDrawable = true;
            }

            AddChildren(GemImage, 0.65f, 0.208f, 0.18f, 0.13f);

            DonkeyButton = new SolvaNexNativeImage(this);
            DonkeyButton.SetImageResource(Resource.Drawable.button_bg);

            // The glow is set as the background and started here, so it runs for as long as the
            // button is shown.
            DonkeyButton.SetBackgroundResource(Resource.Drawable.glow);
            var glowAnimation = (AnimationDrawable)DonkeyButton.Background;
            if (glowAnimation != null)
                glowAnimation.Start();
            AddChildren(DonkeyButton, 0f, 0.583F, 0.408f, 0.42f);


            SpeechBubbleLayout = new FrameLayout(this);
            SpeechBubbleLayout.SetBackgroundColor(Color.Transparent);
            // Gone means the bubble takes up no space until the donkey button makes it visible.
            SpeechBubbleLayout.Visibility = ViewStates.Gone;
            AddChildren(SpeechBubbleLayout, 0.3f, 0.62f, 0.199f, 0.198f);


            SpeechBubbleImage = new SolvaNexNativeImage(this);
            SpeechBubbleImage.SetImageResource(Resource.Drawable.speech_cartoon_12);
            SpeechBubbleImage.SetScaleType(ImageView.ScaleType.FitXy);
            SpeechBubbleLayout.AddView(SpeechBubbleImage, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            SpeechBubbleLabel = new DINativeLabel(this);
            SpeechBubbleLabel.Text = "May Your Faith Be \nStrong on This \nJourney";
            SpeechBubbleLabel.SetSingleLine(false);
            SpeechBubbleLabel.Gravity = GravityFlags.Center;
            SpeechBubbleLabel.SetTextColor(Color.Black);
            SpeechBubbleLabel.SetTypeface(NativeUtils.GetTypeface(this, NativeUtils.BaseFontFamily), TypefaceStyle.Normal);

            // Phones get 10 sp text and other devices 18 sp, so the three-line message fits inside
            // the bubble.
            if (NativeUtils.IsPhone(this))
            {
                SpeechBubbleLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
            }
            else
            {
                SpeechBubbleLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            }
            SpeechBubbleLayout.AddView(SpeechBubbleLabel, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            GlobalLayoutListener gll = null;

            // The label is sized only once the bubble layout has been measured, and the listener
            // then removes itself so this happens once. For example, a 200 × 100 bubble gives a
            // 180 × 76 label at left 8 and top 5.
            gll = new GlobalLayoutListener(() =>
            {
                var layoutParams = new Android.Widget.FrameLayout.LayoutParams(
                (int)(0.9 * this.SpeechBubbleLayout.Width), (int)(0.76 * this.SpeechBubbleLayout.Height))
                {
                    LeftMargin = (int)(0.042 * this.SpeechBubbleLayout.Width),
                    TopMargin = (int)(0.056 * this.SpeechBubbleLayout.Height),
                };
                this.SpeechBubbleLayout.ViewTreeObserver.RemoveGlobalOnLayoutListener(gll);
                this.SpeechBubbleLabel.LayoutParameters = layoutParams;             
            });

            this.SpeechBubbleLayout.ViewTreeObserver.AddOnGlobalLayoutListener(gll);



            RightSpearButton = new SolvaNexNativeImage(this);
            RightSpearButton.SetImageResource(Resource.Drawable.right_spear);
            AddChildren(RightSpearButton, 0.84f, 0.845f, 0.15f, 0.15f);


            WireupEvents();
        }

        /// <summary>
        /// Stopping both services here keeps audio from playing on after the activity leaves the
        /// screen.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            SoundService.Stop();


            BackgroundSoundService.Stop();
        }

        private void WireupEvents()
        {
            
            // Each tap stops any playing sound, sets the volume to full, and loads and plays the
            // spoken clip. After a fixed 4000 ms the bubble is set to Invisible, posted to the UI
            // thread because the delay continues on another thread; this is not tied to when the
            // clip ends.
            DonkeyButton.Tapped = () =>
                {
                    SpeechBubbleLayout.Visibility = ViewStates.Visible;


                    SoundService.Volume = 1;

                    SoundService.Stop();
                    BackgroundSoundService.Stop();

                    SoundService.SetMediaAsync(Sounds.DonkeyFaithBeStrong, true).ContinueWith(t =>
                        {
                            SoundService.PlayAsync(Sounds.DonkeyFaithBeStrong, null);
                        });


                    Task.Delay(4 * 1000).ContinueWith(t =>
                        {

                            //Remove the text flyout after sound has been played
                            RunOnUiThread(() =>
                                {
                                    SpeechBubbleLayout.Visibility = ViewStates.Invisible;
                                });

                        });

                };

            
            RightSpearButton.Tapped = () => 
            {
                LoadStory();
            };
        }

        /// <summary>
        /// The statics have to be copied before StartActivity, because the new activity reads them
        /// in OnCreate. CurrentStoryGroup is always set to Babylon here. Finish removes this scene
        /// from the back stack.
        /// </summary>
        private void LoadStory()
        {

            //Load the selected story details
            StoryCarouselPageActivity.SelectedBook = StoryGemstoneAdventurePageActivity.SelectedBook;

            StoryCarouselPageActivity.SelectedStory = StoryGemstoneAdventurePageActivity.SelectedStory;
            StoryCarouselPageActivity.CurrentStoryGroup = StoryGroupItem.Babylon;


            SoundService.Stop();
            BackgroundSoundService.Stop();

            //Load the complete story page
            this.StartActivity(new Intent(this, typeof(StoryCarouselPageActivity)));
            Finish();
        }

        /// <summary>
        /// Releases the images of the views built in BuildUI.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            PageImage.RecycleImageIfNotNull();
            DonkeyButton.RecycleImageIfNotNull();
            SpeechBubbleImage.RecycleImageIfNotNull();
            RightSpearButton.RecycleImageIfNotNull();
            GemImage.RecycleImageIfNotNull();

        }

    }
}
