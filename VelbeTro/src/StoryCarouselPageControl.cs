/*
 * A carousel page that carries the selected book, story, group and displayed page number, a
 * disposable reference to the previous page, and a bindable ShouldDisposeImage flag that defaults
 * to false.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeTro
{
	public class StoryCarouselPageControl : CarouselPage
	{
	public static readonly BindableProperty ShouldDisposeImageProperty  = BindableProperty.Create<StoryCarouselPageControl,bool>(p => p.ShouldDisposeImage, false);

		public StoryCarouselPageControl ()
		{

			// Hides the navigation bar when this page is shown inside a NavigationPage.
			NavigationPage.SetHasNavigationBar (this, false);
		}


		public IDisposable PreviousPage { get; set; }

		public Book SelectedBook { get; set; }

		public Story SelectedStory { get; set; }

		public int DisplayedPage { get; set; }

		public StoryGroupItem CurrentStoryGroup { get; set; }

		public bool ShouldDisposeImage {
			get { return (bool)GetValue (ShouldDisposeImageProperty); }
			set { SetValue (ShouldDisposeImageProperty, value); }
		}
	}

    	public class StoryNavCarouselPage
	{
        	public StoryNavCarouselPage ()
		{
		}
    	}
}
