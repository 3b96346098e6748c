/*
 * Cover page of a story. It shows a full-screen cover image and a back button that returns to the
 * stories list for CurrentStoryGroup, plus the base buttons without the left spear. When it
 * becomes active, it makes sure UserSettings has a StoryState for the story and starts the cover
 * sound on the background service. The hosting activity must be a StoryCarouselPageActivity,
 * because BuildUI casts to it to decide whether to start the sound at once.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.App;
using Android.Graphics.Drawables;
using System.Linq;
using Android.OS;
using System.Timers;
using System.IO;

namespace VelbeTro.DroidNative
{
	public class StoryCoverPageView : BaseStoryPageView
	{
        SolvaNexNativeImage PageImage;
        SolvaNexNativeImage BackButton;

        public StoryGroupItem CurrentStoryGroup{get;set;}

        public StoryCoverPageView(Context context, Book book, BookPage bookPage, Story selectedStory, IPageNavigation listener):base(context, book, bookPage, selectedStory, listener)
		{
            // Set before BuildUI so the base skips the left spear. The back button takes the same
            // place on screen.
            HideLeftSpearButton = true;
		}
			
		public override void BuildUI()
		{
			var bookImage = this.SelectedBook.CoverImage;

            PageImage = new SolvaNexNativeImage(this.mContext);
            PageImage.SetScaleType(ImageView.ScaleType.FitXy);

            // Downloaded stories read their cover from the story's folder under StoriesPath,
            // resolved to a real path. Embedded stories pass the bare file name, which SetImage
            // looks up as a drawable.
            if (!SelectedStory.IsEmbedded)
            {
				bookImage = FileSystem.GetRealPath(Path.Combine(FileSystem.StoriesPath, SelectedStory.Name, SelectedBook.CoverImage));
                AndroidUtils.SetImage(mContext, bookImage, PageImage);
            }
            else
            {
                AndroidUtils.SetImage(mContext, bookImage, PageImage);
            }
            
            AddChildren(PageImage);

			BackButton = new SolvaNexNativeImage(this.mContext);
			BackButton.SetImageResource(Resource.Drawable.ic_spear_back);
			this.AddChildren(BackButton, 0.01f, 0.88f, 0.15f, 0.15f);
			BackButton.Tapped = () => {
				Intent intent;
				if (NativeUtils.IsPhone (this.mContext)) 
				{
					intent = new Intent (this.mContext, typeof(StoriesPagePhoneActivity));
					BaseStoriesPageActivity.CurrentStoryGroup = this.CurrentStoryGroup;
					this.act.StartActivity(intent);
					this.act.Finish ();
				} 
				else 
				{
					intent = new Intent (this.mContext, typeof(StoriesPageTabletActivity));
					BaseStoriesPageActivity.CurrentStoryGroup = this.CurrentStoryGroup;
					this.act.StartActivity(intent);
					this.act.Finish ();
				}
			};

			
            // The base buttons are added after the cover and back button, so they draw on top of
            // them.
            base.BuildUI();

			// Only the page on screen starts its sound; a cover made as a neighbour waits for
			// OnPageSelected.
			if (((StoryCarouselPageActivity)act).DisplayPage == 0)
				this.OnBecameActive();
		}

        public override void OnBecameActive()
        {
            base.OnBecameActive();
            // Looks up the state by story name. A missing state is created and saved at once, so
            // the story has one from its first display.
            StoryState state = UserSettings.SharedInstance.StoryStates.FirstOrDefault(s => s.Name.Equals(SelectedStory.Name));
			if (state == null)
			{
				state = new StoryState
				{
					Name = SelectedStory.Name
				};
				UserSettings.SharedInstance.StoryStates.Add(state);
				UserSettings.Save();
			}
			// Stopping first makes each activation restart the cover sound rather than overlap it.
			// PlayAsync runs only after SetMediaAsync completes.
			this.BackgroundSoundService.Stop();
			this.BackgroundSoundService.SetMediaAsync(Sounds.StoryCoverPageSound, true).ContinueWith(t => 
				{
					this.BackgroundSoundService.PlayAsync(Sounds.StoryCoverPageSound);
				});
        }

        public override void OnBecameInActive()
        {
            base.OnBecameInActive();
        }

		public override void RecycleView()
		{
            // Releases this page's two images before the base releases the shared buttons and
            // removes the views.
            this.PageImage.RecycleImageIfNotNull();
			this.BackButton.RecycleImageIfNotNull();

			base.RecycleView();

		}
	}
}
