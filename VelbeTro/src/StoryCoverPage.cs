/*
 * Shows a story's cover image full-screen with a back arrow that leads to the list of stories, and
 * prepares the story when the page becomes active. BuildUI adds the cover and the arrow to the
 * base page's MainLayout and is skipped once HasBuiltUI is set. DestroyUI runs on every
 * disappearance and clears those views. OnBecameActive makes sure a saved StoryState exists for
 * the story, which the quiz page later looks up by name, and starts the cover sound.
 */
using System;
using Xamarin.Forms;
using VelbeTro.Controls;
using XLabs.Platform.Services.Media;
using System.IO;
using XLabs.Platform.Device;

using System.Linq;



namespace VelbeTro
{
	public class StoryCoverPage : BaseStoryPage
	{
		SolvaNexImage PageImage;
		bool HasAppeared;
		SolvaNexImage BackButton;
		public StoryGroupItem CurrentStoryGroup { get; set; }
		public StoryCoverPage(Book book, BookPage bookPage, Story selectedStory) : base(book, bookPage, selectedStory, false)
		{
			HidesLeftSpearButton = true;

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			HasAppeared = true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			DestroyUI();
		}

		public override void BuildUI()
		{
			if (HasBuiltUI)
				return;


			// img starts as the bare cover image name. A story that is not embedded has its file
			// loaded from StoriesPath/StoryName/CoverImage. An embedded story passes the bare name
			// to the image control through StoryImageUri and ImageName instead.
			string img = SelectedBook.CoverImage;
			if (!SelectedStory.IsEmbedded)
			{
				img = FileSystem.GetRealPath (Path.Combine (FileSystem.StoriesPath, SelectedStory.Name, SelectedBook.CoverImage));
				PageImage = new SolvaNexImage
				{
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Source = ImageSource.FromFile(img),
					Aspect = Aspect.Fill
				};
			}
			else
			{
				PageImage = new SolvaNexImage
				{
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					Aspect = Aspect.Fill,
					StoryImageUri = img,
					ImageName = img
				};
			}
		
			AbsoluteLayout.SetLayoutFlags(PageImage, AbsoluteLayoutFlags.All);
			// With all-proportional flags, the bounds (0, 0, 1, 1) stretch the cover over the
			// whole layout.
			AbsoluteLayout.SetLayoutBounds(PageImage, new Rectangle(0d, 0d, 1d, 1d));
			MainLayout.Children.Add(PageImage);

			BackButton = new SolvaNexImage
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Source = ImageSource.FromFile ("spearLeft.png"),
				Aspect = Aspect.AspectFit
			};

			AbsoluteLayout.SetLayoutFlags(BackButton, AbsoluteLayoutFlags.All);
			// A proportional y of 1.03 places the 15%-sized arrow slightly below bottom alignment,
			// while x 0.01 keeps it near the left edge.
			AbsoluteLayout.SetLayoutBounds(BackButton, new Rectangle(0.01d, 1.03d, .15d, .15d));
			MainLayout.Children.Add(BackButton);

			// Phone or tablet decides between StoriesPagePhone and StoriesPageTablet. On Android,
			// if the previous page is already that stories page, it pops back to it rather than
			// stacking a duplicate; otherwise it pushes a new one. Other platforms always push it
			// modally. New pages get this page as PreviousPage and the current story group.
			BackButton.Tapped = () => { 
				if (Device.Idiom == TargetIdiom.Phone)
					if (TargetPlatform == TargetPlatform.Android)
						if (PreviousPage is StoriesPagePhone)
							Navigation.PopAsync ();
						else {
							var storiesPage = new StoriesPagePhone(CurrentStoryGroup)
							{ 
								PreviousPage = this,
								CurrentStoryGroup = this.CurrentStoryGroup,
							};
							Navigation.PushAsync(storiesPage);
						}
					else {
						var storiesPage = new StoriesPagePhone(CurrentStoryGroup)
						{ 
							PreviousPage = this,
							CurrentStoryGroup = this.CurrentStoryGroup,
						};
						Navigation.PushModalAsync(storiesPage);
					}
				else
					if (TargetPlatform == TargetPlatform.Android)
						if (PreviousPage is StoriesPageTablet)
							Navigation.PopAsync ();
						else {
							var storiesPage = new StoriesPageTablet(CurrentStoryGroup)
							{ 
								PreviousPage = this ,
								CurrentStoryGroup = this.CurrentStoryGroup,
							};
							Navigation.PushAsync(storiesPage);
					}
				else {
					var storiesPage = new StoriesPageTablet(CurrentStoryGroup)
					{ 
						PreviousPage = this,
							CurrentStoryGroup = this.CurrentStoryGroup,
					};
						Navigation.PushModalAsync(storiesPage);
					}
			};

			base.BuildUI();
		}
			
		public override void DestroyUI()
		{
			if (!HasBuiltUI)
				return;
			Utils.Clear(PageImage);
			PageImage = null;
			if (MainLayout != null)
				MainLayout.Children.Clear();
			base.DestroyUI();
		}

		public override void OnBecameActive()
		{
			base.OnBecameActive();

			// States are matched by story name. If none exists, one is created and saved at once,
			// so later pages find a record for this story.
			var state = UserSettings.SharedInstance.StoryStates.FirstOrDefault(s => s.Name.Equals(SelectedStory.Name));
			if (state == null)
			{
				state = new StoryState { Name = SelectedStory.Name };
				UserSettings.SharedInstance.StoryStates.Add(state);
				UserSettings.Save();
			}

			// The running background sound is stopped first. Playback is chained with ContinueWith
			// so that it starts only after SetMediaAsync has finished.
			BasePage.BackgroundSoundService.Stop();
			BasePage.BackgroundSoundService.SetMediaAsync(Globals.Sounds.StoryCoverPageSound).ContinueWith(t =>
			{

				BasePage.BackgroundSoundService.PlayAsync(Globals.Sounds.StoryCoverPageSound);
			});

		}

		public override void OnBecameInactive()
		{
			base.OnBecameInactive();
		}

		/// <summary>
		/// The _disposed guard makes the release run once. Image resources are freed only when
		/// disposing is true, but the fields are nulled in both cases before the base class
		/// disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					PageImage.DisposeImageIfNotNull();
					BackButton.DisposeImageIfNotNull();
				}
				PageImage = null;
				BackButton = null;
			}

			base.Dispose(disposing);
		}
	}
}
