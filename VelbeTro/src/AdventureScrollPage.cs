/*
 * Builds a full-screen page for an adventure page's scroll: a column of section titles and texts
 * beside the scroll's book images, over a stretched background, with a close button in the corner.
 * The constructor stores the book, page, story and story group, then calls BuildUI once to build
 * the whole tree and assign Content. On Android the images go to a ScrollPageViewer on the right
 * 55% of the width. On other platforms each image is framed and placed after the text column
 * inside one horizontal ScrollView. Each label and story image created is recorded so Dispose can
 * flag it.
 */
using System.Collections.Generic;
using System.Linq;
using VelbeTro.Globals;
using VelbeTro.Abstraction;
using Xamarin.Forms;
using XLabs.Platform.Services.Media;
using VelbeTro.Controls;

namespace VelbeTro
{
	public class AdventureScrollPage : BasePage
	{
		private SolvaNexImage ItemBgImage;
		private ScrollView ItemsScrollView;
		private StackLayout ItemsLayout;
		private ScrollView ItemsTextScrollView;
		private StackLayout ItemsTextLayout;
		private SolvaNexImage ItemsTextHeaderImage;
		private SolvaNexImage CloseButton;
		private ScrollPageViewer PageViewer;
		protected AbsoluteLayout MainLayout { get; set;}

		/// <summary>
		/// These lists hold the controls Dispose must flag. On Android no story images are created
		/// here, so ScrollImages stays empty, and ItemsTextHeaderImage is never added because
		/// Dispose handles it on its own.
		/// </summary>
		private List<SolvaNexImage> ScrollImages = new List<SolvaNexImage> ();
		private List<DILabel> ScrollLabels = new List<DILabel> ();

		private BookPage AdventurePage;
		private Story SelectedStory;
		private Book SelectedBook;
		private StoryGroupItem CurrentStoryGroup;

		/// <summary>
		/// The fields must be set before BuildUI runs, because it reads AdventurePage.Scroll and
		/// SelectedStory. MainLayout must exist first because BuildUI adds every child to it.
		/// </summary>
		public AdventureScrollPage ( Book book, BookPage page, Story selectedStory, StoryGroupItem storyGroup)
		{
			MainLayout = new AbsoluteLayout ();
			MainLayout.VerticalOptions = LayoutOptions.Fill;

			SelectedBook = book;
			SelectedStory = selectedStory;
			AdventurePage = page;
			CurrentStoryGroup = storyGroup;
			BuildUI ();
		}

		private void BuildUI()
		{
			// ItemsScrollView is created only off Android and stays null there; none of the
			// Android branches below touch it.
			if (TargetPlatform != TargetPlatform.Android)
			{
				ItemsScrollView = new ScrollView {
					Orientation = ScrollOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill
				};
			}

			ItemsLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};

			// Gives the width request of the text column: 500 on tablets and desktops, 200 on
			// phones.
			var width = 500;
			if (Device.Idiom == TargetIdiom.Phone)
			{
				width = 200;
			}
			ItemsTextScrollView = new ScrollView {
				Orientation = ScrollOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = width,
				Padding = new Thickness(30, 50, 30, 50)
			};

			// The text column is the first child of ItemsLayout, so outside Android it sits left
			// of the image frames added later in the same horizontal stack.
			ItemsLayout.Children.Add (ItemsTextScrollView);

			ItemsTextLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (0, 0, 0, 20),
				Spacing = 15
			};

			ItemsTextHeaderImage = new SolvaNexImage {
				Source = ImageSource.FromFile ("adventureScrollText.png"),
				Aspect = Aspect.AspectFit
			};

			ItemsTextLayout.Children.Add (ItemsTextHeaderImage);

			// Each section adds its title and then its text, so the column alternates title and
			// body in section order. With no sections, only the header image remains.
			foreach (var section in AdventurePage.Scroll.Sections)
			{
				var title = new DILabel{
					Text = section.Title,
					Font = Fonts.PrimaryLabelHeader,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start,
					XAlign = TextAlignment.Center,
					TextColor = Color.Black,
				};

				ItemsTextLayout.Children.Add (title);
				ScrollLabels.Add (title);

				var text = new DILabel{
					Text = section.Text,
					Font = Fonts.StoryText,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start,
					TextColor = Color.Black,
				};

				ItemsTextLayout.Children.Add (text);
				ScrollLabels.Add (text);

			}

			if (TargetPlatform == TargetPlatform.Android)
			{
				// On Android the viewer gets the scroll's BookImages and the file system, and no
				// image controls are built in this method.
				PageViewer = new ScrollPageViewer {
					ScrollImages = AdventurePage.Scroll.BookImages,
					SelectedStory = SelectedStory,
					SelectedBook = SelectedBook,
					CurrentStoryGroup = CurrentStoryGroup,
					FileSystem = FileSystem,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				ItemsTextScrollView.Content = ItemsTextLayout;
			}
			else
			{
				foreach (var image in AdventurePage.Scroll.BookImages)
				{
					var imageLayout = new StackLayout {
						Orientation = StackOrientation.Vertical,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Padding = new Thickness (10, 10, 10, 30),
						BackgroundColor = Color.White
					};

					// Embedded stories use image.File as given. Otherwise the path is built as
					// StoriesPath/StoryName/File and passed through FileSystem.GetRealPath.
					var imageUri = image.File;
					if (!SelectedStory.IsEmbedded)
					{
						imageUri = FileSystem.GetRealPath(System.IO.Path.Combine(FileSystem.StoriesPath, SelectedStory.Name, image.File));
					}
					// The image height is half the display width minus 175 (75 + 40 + 60). For
					// example, a width of 2048 gives 1024 − 175 = 849.
					var storyImageSize = (NativeDevice.Display.Width / 2) - 75 - 40 - 60;

					var scrollImage = new SolvaNexImage {
						Source = ImageSource.FromFile (imageUri),
						Aspect = Aspect.AspectFit,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						HeightRequest = storyImageSize
					};


					imageLayout.Children.Add (scrollImage);
					ScrollImages.Add (scrollImage);

					var titleLabel = new DILabel {
						Text = image.Title,
						Font = Fonts.StoryText,
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.End,
						XAlign = TextAlignment.Center,
						YAlign = TextAlignment.Center
					};

					imageLayout.Children.Add (titleLabel);
					ScrollLabels.Add (titleLabel);

					var frame = new Frame () {
						Padding = new Thickness (7.5, 30, 7.5, 45),
						BackgroundColor = Color.Transparent,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						OutlineColor = Color.Transparent,
						HasShadow = false,
						Content = imageLayout
					};

					ItemsLayout.Children.Add (frame);
				}

				ItemsTextScrollView.Content = ItemsTextLayout;
				ItemsScrollView.Content = ItemsLayout;
			}

			#region Background Image

			// With AbsoluteLayoutFlags.All and bounds (0,0,1,1) the background fills MainLayout,
			// and Scale 1.15 enlarges it past the edges. It is added first so every later child
			// draws over it.
			ItemBgImage = new SolvaNexImage {
				Source = ImageSource.FromFile ("scrollBg.png"),
				Aspect = Aspect.Fill,
				Scale = 1.15
			};

			AbsoluteLayout.SetLayoutFlags (ItemBgImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (ItemBgImage, new Rectangle (0, 0, 1, 1));

			MainLayout.Children.Add (ItemBgImage);
			#endregion

			#region Story Layout
			if (TargetPlatform == TargetPlatform.Android)
			{
				// Proportional bounds place the text column at the left edge, 45% wide and full
				// height. The viewer takes 55% of the width and 92% of the height, and its x of 1
				// right-aligns it to the layout.
				AbsoluteLayout.SetLayoutFlags (ItemsLayout, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ItemsLayout, new Rectangle (0, 0, 0.45, 1));
				MainLayout.Children.Add (ItemsLayout);

				AbsoluteLayout.SetLayoutFlags (PageViewer, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (PageViewer, new Rectangle (1, 0, 0.55, 0.92));
				MainLayout.Children.Add (PageViewer);
			}
			else
			{
				AbsoluteLayout.SetLayoutFlags (ItemsScrollView, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (ItemsScrollView, new Rectangle (0, 0, 1, 1));
				MainLayout.Children.Add (ItemsScrollView);
			}
			#endregion

			#region Close Button
			CloseButton = new SolvaNexImage {
				Source = ImageSource.FromFile ("closeButton.png"),
				Aspect = Aspect.AspectFit,
				Scale = 1.15
			};

			AbsoluteLayout.SetLayoutFlags (CloseButton, AbsoluteLayoutFlags.All);
			// Gives a box 5% by 5% of the page, placed near the bottom-right corner. It is added
			// after the content so it stays on top.
			AbsoluteLayout.SetLayoutBounds (CloseButton, new Rectangle (0.98, 0.98, 0.05, 0.05));

			MainLayout.Children.Add (CloseButton);

			// A tap opens a StoryCarouselPage for the same book, story and group at this page's
			// Id. Android pushes it onto the navigation stack, and other platforms present it
			// modally.
			CloseButton.Tapped = () => Device.BeginInvokeOnMainThread (() => {
				var adventureStoryPage = new StoryCarouselPage (SelectedBook, SelectedStory, CurrentStoryGroup, AdventurePage.Id) 
				{
					PreviousPage = this, CurrentStoryGroup = CurrentStoryGroup
				};

				if (TargetPlatform == TargetPlatform.Android)
				{
					Navigation.PushAsync (adventureStoryPage);
				}
				else
				{
					Navigation.PushModalAsync (adventureStoryPage);
				}
			});
			#endregion

			Content = MainLayout;

			// Resetting the flag here lets Dispose run its cleanup for this build.
			_disposed = false;
		}

		#region Sound
		public static ISoundService OpenScrollSoundService { get; set;}
		#endregion

		#region Events
		/// <summary>
		/// Stops both sound services whenever the page shows; the page starts no sound of its own.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			SoundService.Stop ();
			BackgroundSoundService.Stop ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
		}
		#endregion

		/// <summary>
		/// The cleanup runs once while _disposed is false. With disposing true, each recorded label
		/// and image is flagged, its slot nulled and both lists replaced by empty ones, then the
		/// header, background and close images are flagged and dropped. The layout references are
		/// cleared in either case, and base.Dispose is always called.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (!_disposed) {

				if (disposing) {
					for(int i = 0; i < ScrollLabels.Count; i++)
					{
						var label = ScrollLabels[i];
						label.ShouldDispose = true;
						label.DisposeLabelIfNotNull();
						ScrollLabels[i] = null;
					}

					for(int i = 0; i < ScrollImages.Count; i++)
					{
						var image = ScrollImages[i];
						image.ShouldDisposeImage = true;
						image.DisposeImageIfNotNull();
						ScrollImages[i] = null;
					}

					ScrollLabels = new List<DILabel>();
					ScrollImages = new List<SolvaNexImage>();

					ItemsTextHeaderImage.DisposeImageIfNotNull();
					ItemsTextHeaderImage = null;

					ItemBgImage.DisposeImageIfNotNull();
					ItemBgImage = null;

					CloseButton.DisposeImageIfNotNull();
					CloseButton = null;
				}

				ItemsScrollView = null;
				ItemsLayout = null;
				ItemsTextScrollView = null;
				ItemsTextLayout = null;

				_disposed = true;
			}

			base.Dispose (disposing);
		}

	}

	/// <summary>
	/// A bare View holding what the Android scroll viewer needs; this file only assigns these
	/// members.
	/// </summary>
	public class ScrollPageViewer : View
	{
		public Story SelectedStory;
		public Book SelectedBook;
		public StoryGroupItem CurrentStoryGroup;
		public IFileSystem FileSystem;

		public BookImages ScrollImages { get; set; }
	}
}
