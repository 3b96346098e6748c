/*
 * Shows a book as a swipeable carousel: a cover page, then the book's own pages, then a heart
 * page, with CreateDefault turning each BookPage into a child page. When the current page changes,
 * ActivateCurrentPage is queued on the main thread; it builds the UI of the current page and its
 * two neighbours and destroys the UI of all other pages, so only a small window of pages holds
 * built UI at once. The navigation methods step through Children by DisplayedPage, which
 * ActivateCurrentPage sets from the current page's Id. Disposal tears down the children's UI and
 * clears the page list, after which the page-change paths return early.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace VelbeTro
{
	public class StoryCarouselPage : StoryCarouselPageControl, IDisposable
	{
		/// <summary>
		/// Set only at the end of Dispose; the page-change handlers and ActivateCurrentPage check
		/// it and do nothing once it is true.
		/// </summary>
		bool _disposed = false;
		protected IDevice NativeDevice;
        /// <summary>
        /// Also serves as ItemsSource, so a page's index in this list and in Children must equal
        /// its BookPage.Id.
        /// </summary>
        List<BookPage> BookPages;

        public StoryCarouselPage(Book selectedBook, Story selectedStory, StoryGroupItem currentStoryGroup = StoryGroupItem.Babylon)
		{
			this.SelectedStory = selectedStory;
			this.SelectedBook = selectedBook;
		    this.CurrentStoryGroup = currentStoryGroup;
			NativeDevice = Resolver.Resolve<IDevice>();

            BookPages = new List<BookPage>();
            var coverPage = new BookPage {Type = PageType.Cover};
            BookPages.Add(coverPage);
		    // The book's own pages keep their stored Ids, which must run 1, 2, 3… so that they
		    // match their positions after the cover at index 0.
		    BookPages.AddRange(SelectedBook.BookPages);
            // Count is read before the add, so the heart page's Id is its own index; a book with 5
            // pages gives cover 0, pages 1 to 5, heart 6.
            var heartPage = new BookPage { Type = PageType.Heart, Id = BookPages.Count };
            BookPages.Add(heartPage);

            ItemsSource = BookPages;
            
			// Uses the new current page's Id as an index into both the page list and Children to
			// keep SelectedItem and CurrentPage on the same entry.
			CurrentPageChanged += (sender, e) => {
				  if (_disposed) {
				  	return;
				  }
				 
				int id = ((BaseStoryPage)CurrentPage).BookPage.Id;
                SelectedItem = ((List<BookPage>) ItemsSource)[id];
				CurrentPage = Children.ElementAt (id);
			};
		}

        public StoryCarouselPage(Book selectedBook, Story selectedStory, StoryGroupItem currentStoryGroup, int selectedPage)
		{
			this.SelectedStory = selectedStory;
			this.SelectedBook = selectedBook;
		    this.CurrentStoryGroup = currentStoryGroup;
            NativeDevice = Resolver.Resolve<IDevice>();

            BookPages = new List<BookPage>();
            var coverPage = new BookPage { Type = PageType.Cover };
            BookPages.Add(coverPage);
            BookPages.AddRange(SelectedBook.BookPages);
            var heartPage = new BookPage { Type = PageType.Heart, Id = BookPages.Count };
            BookPages.Add(heartPage);

            ItemsSource = BookPages;

            // selectedPage must be a valid index, from 0 to the heart page's index.
            SelectedItem = ((List<BookPage>)ItemsSource)[selectedPage];
            // The handler below is attached only after this initial selection, so setting the
            // starting page does not run it.
            CurrentPage = Children.ElementAt(selectedPage);
            
			CurrentPageChanged += (sender, e) => {
				  if (_disposed) {
				  	return;
				  }
				 
				int id = ((BaseStoryPage)CurrentPage).BookPage.Id;
                SelectedItem = ((List<BookPage>)ItemsSource)[id];
				CurrentPage = Children.ElementAt (id);
			};
		}
        
		/// <summary>
		/// Picks the page class from the BookPage's Type. Cover, heart and quiz pages build their
		/// UI at once; story, scroll and any other type build theirs only for Id 1 or 2, the pages
		/// next to the cover that is shown first.
		/// </summary>
		protected override ContentPage CreateDefault(object item)
		{
			BookPage page = item as BookPage;

			switch (page.Type) {
				case PageType.Cover:
					var cp = new StoryCoverPage (SelectedBook, page, SelectedStory){CurrentStoryGroup = CurrentStoryGroup};
					cp.BuildUI ();
					return cp;

				case PageType.Story:
					var tsp = new StoryTextPage (SelectedBook, page, SelectedStory);
					// Only pages with Id up to 2 are built here. The rest are built once ActivateCurrentPage brings
					// them next to the current page.
					if (page.Id <= 2) {
						tsp.BuildUI ();
					}
					return tsp;

				case PageType.Scroll:
					var ssp = new StoryScrollPage (SelectedBook, page, SelectedStory);
					if (page.Id <= 2) {
						ssp.BuildUI ();
					}
					return ssp;

				case PageType.Heart:
					var shp = new StoryHeartPage (SelectedBook, page, SelectedStory);
				    shp.BuildUI();
					return shp;

			    case PageType.Quiz:
			        // The quiz page gets a reference back to this carousel.
			        var sqp = new StoryQuizPage(SelectedBook, page, SelectedStory) { StoryCarouselPage = this };
			        sqp.BuildUI();
			        return sqp;

                // An unlisted Type is shown as a text page and built lazily, as story pages are.
                default:
					var tp = new StoryTextPage (SelectedBook, page, SelectedStory);
					if (page.Id <= 2) {
						tp.BuildUI ();
					}
					return tp;

			}
		}

		protected override void OnCurrentPageChanged ()
		{
			if (_disposed) {
				return;
			}

			// base.OnCurrentPageChanged runs inside ActivateCurrentPage, after the neighbouring pages are built or
			// destroyed.
			Device.BeginInvokeOnMainThread (() => {
				ActivateCurrentPage();
			});

            // The delayed call is started without being awaited, so a second collection runs about
            // 200 ms later, after this method has returned.
            GC.Collect();
            DelayedGCAsync(200);
		}

	    static async Task DelayedGCAsync(int milli)
	    {
            await Task.Delay(milli);
            GC.Collect();
	    }

		public void NavigateToNextPage()
		{
			Device.BeginInvokeOnMainThread (delegate {
                var nextPage = Children.ElementAt(DisplayedPage + 1) as BaseStoryPage;

			    // Moving onto index 4 is marked Forward and flagged as a nav-button load; every
			    // other forward move is marked Back with no flag.
			    if (DisplayedPage + 1 == 4)
			    {
                    nextPage.LoadDirection = PageLoadingFromDirection.Forward;
                    nextPage.LoadedWithNavButton = true;

			        CurrentPage = nextPage;
			    }
			    else
			    {
                    nextPage.LoadDirection = PageLoadingFromDirection.Back;
                    CurrentPage = nextPage;
			    }
			});
		}

		public void NavigateToPreviousPage()
		{
			Device.BeginInvokeOnMainThread (delegate {
				// Set a different LoadDirection if we're navigating using the previous button
                var page = Children.ElementAt(DisplayedPage - 1) as BaseStoryPage;
                page.LoadDirection = PageLoadingFromDirection.Back;
                page.LoadedWithNavButton = true;

			    // Going back onto Id 3 also flags the page being left, index 4, with Back and the
			    // nav-button flag.
			    if (page.BookPage.Id == 3) // 4th story page
                {
                    var hackPage = Children.ElementAt(DisplayedPage) as BaseStoryPage;
                    hackPage.LoadDirection = PageLoadingFromDirection.Back;
                    hackPage.LoadedWithNavButton = true;
			    }

			    CurrentPage = page;
			});
		}
        
		protected override void SetupContent (ContentPage content, int index)
		{
			base.SetupContent (content, index);
		}

		protected override void OnPagesChanged (NotifyCollectionChangedEventArgs e)
		{
			base.OnPagesChanged (e);
		}

	    protected override void OnAppearing()
	    {
	        base.OnAppearing();

	        // Shown again on Android (back key): the page torn down when it disappeared is built and
	        // made active again, with its neighbours.
	        if (Device.OS == TargetPlatform.Android && ((BasePage)CurrentPage)._disposed)
	            Device.BeginInvokeOnMainThread(ActivateCurrentPage);

	        Device.BeginInvokeOnMainThread(delegate
	        {
	            // Cleanup the previous page, we can't do it in OnDisappearing because then when we resume or page backwards, 
	            // there's flashing as the previous page disappears
                PreviousPage.Dispose();
	        });
	    }

        protected override void OnDisappearing()
		{
			base.OnDisappearing();
		    // Disposing is final: every handler returns early and ItemsSource is null. Off Android a
		    // covered carousel is never shown again; on Android the back key shows it again.
		    if (Device.OS != TargetPlatform.Android)
		        Dispose(true);
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~StoryCarouselPage()
		{
			Dispose(false);
		}

		/// <summary>
		/// Returns at once on a second call, so the explicit path and the finalizer never tear down
		/// twice.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed) {
				return;
			}

			if (disposing) {
				// An exception from any child, such as one that is not a BaseStoryPage, ends the
				// loop and is swallowed, leaving the remaining children's UI in place.
				try {
					foreach (var page in Children) {
						var storyPage = page as BaseStoryPage;
						storyPage.DestroyUI ();
					}
				} catch (Exception) {
				}

				ShouldDisposeImage = true;

				StyleId = "test";
			}
			
			// Clean up managed object references, which will free up memory; the finalizer leaves
			// the bindable ItemsSource and its page list alone.
			if (disposing) {
				var bookPages = ItemsSource as List<BookPage>;
				if (bookPages != null) {
					bookPages.Clear ();
				}
				ItemsSource = null;
			}
			// These references are cleared on both the explicit and the finalizer path.
			SelectedBook = null;
			SelectedStory = null;
			BookPages = null;
			SelectedBook = null;
			_disposed = true;
		}
        
        /// <summary>
        /// Keeps the window from Id - 1 to Id + 1 built; with current Id 5, pages 4, 5 and 6 are
        /// built, every other page's UI is destroyed, and page 4 is told it became inactive.
        /// </summary>
        void ActivateCurrentPage() {
            if (_disposed) {
                return;
            }

            try {
                var page = (BaseStoryPage)CurrentPage;
                DisplayedPage = page.BookPage.Id;
                int currentId = page.BookPage.Id;
                int lastPage = page.BookPage.Id + 1;
                
                // Cleanup pages on either end
                int firstPage = page.BookPage.Id - 1;
                  
                foreach (var child in Children) {
                    var storyPage = child as BaseStoryPage;
                    // Each child is given this carousel as its parent on every activation,
                    // including pages built since the last one.
                    storyPage.ParentCarouselPage = this;
                    if (storyPage.BookPage.Id == firstPage){
                        storyPage.OnBecameInactive();
                    }
                    if (storyPage.BookPage.Id < firstPage || storyPage.BookPage.Id > lastPage) {
                        storyPage.DestroyUI (); 
                    } else {
                        if (!storyPage.HasBuiltUI) {
                            storyPage.BuildUI ();
                        }
                    }
                }

                // The 200 ms pause before activating the page is skipped on Android.
                if (Device.OS != TargetPlatform.Android) { // Jams on Android
                    Utils.Sleep(200);
                }
               
                page.OnBecameActive (); 
                CurrentPage = page;
                SelectedItem = ((List<BookPage>) ItemsSource) [currentId];

                // Index 4 gets an extra layout pass, matching the special handling of that index
                // in the navigation methods.
                if (currentId == 4) {
                    page.HackLayout ();
                }

                ForceLayout ();
                // This is the only place base.OnCurrentPageChanged runs, so listeners hear of the
                // change only after the window is rebuilt; any exception above skips it silently.
                base.OnCurrentPageChanged ();

            } catch (Exception) {
            }
        }

        void DisposePreviousPage()
        {
            PreviousPage.Dispose();
        }
	}
}
