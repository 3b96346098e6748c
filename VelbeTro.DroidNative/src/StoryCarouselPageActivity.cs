/*
 * Shows a selected book as swipeable landscape pages. The page list is built as a cover, then the
 * book's own pages, then a closing heart page. The adapter builds a view for each page according
 * to its type and tags it with its position. On each selection, the listener tells the current
 * page it is active and its two neighbours that they are inactive. The static SelectedBook,
 * SelectedStory and CurrentStoryGroup must be set before the activity starts, because OnCreate and
 * the adapter read them. Pages can also turn the pager through IPageNavigation, with bounds
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;

using Android.Support.V4.View;

namespace VelbeTro.DroidNative
{
    [Activity(Label = "StoryCarouselPageActivity", ScreenOrientation = ScreenOrientation.Landscape)]
    public class StoryCarouselPageActivity : BaseActivity, IPageNavigation
    {
        /// <summary>
        /// Index 0 is the cover and the last index is the heart page. The adapter count and
        /// OnPageRight's bound both depend on this list.
        /// </summary>
        private List<BookPage> BookPages;
        public static Book SelectedBook { get; set; }
        public static Story SelectedStory { get; set; }
        public int DisplayPage { get; set; }
        public static StoryGroupItem CurrentStoryGroup { get; set; }

        private ViewPager _viewPager;



        private StoryPageAdapter adapter;


        public AndroidSoundService StorySoundService { get; set; }
        public AndroidSoundService ArkSoundService { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Each sound service is created only when none has already been assigned.
            if (StorySoundService == null)
                StorySoundService = new AndroidSoundService(this);

            if (ArkSoundService == null)
                ArkSoundService = new AndroidSoundService(this);

            BookPages = new List<BookPage>();

            var coverPage = new BookPage() { Type = PageType.Cover};
            BookPages.Add(coverPage);

            BookPages.AddRange(SelectedBook.BookPages);

            // The heart page's Id is the list length before it is added. For example, a cover plus
            // 10 book pages gives an Id of 11.
            var heartpage = new BookPage() { Type = PageType.Heart, Id = BookPages.Count};
            BookPages.Add(heartpage);

            int currentIndex = 0;


            // The starting page can come from the "CurrentPage" intent extra, and defaults to 0,
            // the cover.
            if (this.Intent.Extras!=null)
                currentIndex = this.Intent.Extras.GetInt("CurrentPage", 0);

            DisplayPage = currentIndex;
            _viewPager = new ViewPager(this);
            adapter = new StoryPageAdapter(this, BookPages, this);
            _viewPager.Adapter = adapter;
            _viewPager.SetFadingEdgeLength(0);
            // Only one page on each side is kept, which matches the position ± 1 lookups in
            // OnPageSelected. Pages further away go through DestroyItem, which recycles them.
            _viewPager.OffscreenPageLimit = 1;
            _viewPager.OverScrollMode = OverScrollMode.Never;
            _viewPager.SetOnPageChangeListener(new ViewPagerPageScrollListener(_viewPager));
            // Jumps straight to the starting page without animating through the pages before it.
            _viewPager.SetCurrentItem(currentIndex, false);
            SetContentView(_viewPager);

        }

        /// <summary>
        /// Releases the sound services and the page list, recycles every page still attached, and
        /// clears the static audio file name. A child that fails to cast or recycle is logged and
        /// skipped, so the remaining pages are still recycled.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            StorySoundService = null;
            ArkSoundService = null;

            if (BookPages != null)
            {
                BookPages.Clear();
                BookPages = null;
            }

            if (_viewPager != null)
            {

                for (int i = 0; i < _viewPager.ChildCount; i++)
                {
                    try
                    {
                        var page = (BaseStoryPageView)_viewPager.GetChildAt(i);
                        page.RecycleView();
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e.Message);
                    }
                }

                _viewPager.RemoveAllViews();
            }

            StoryTextPageView.CurrentAudioFile = "";

        }

        public class ViewPagerPageScrollListener : ViewPager.SimpleOnPageChangeListener
        {
            private ViewPager viewPager;

            public ViewPagerPageScrollListener(ViewPager pager)
            {
                viewPager = pager;
            }

            public override void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public override void OnPageScrollStateChanged(int state)
            {
            }

            /// <summary>
            /// Records the selected index on the hosting activity. Pages are found by their
            /// position tags, and any neighbour outside the pager's range gives null and is
            /// skipped.
            /// </summary>
            public override void OnPageSelected(int position)
            {
                ((StoryCarouselPageActivity)viewPager.Context).DisplayPage = position;
                var previousPage = (BaseStoryPageView)viewPager.FindViewWithTag(position - 1);
                var currentPage = (BaseStoryPageView)viewPager.FindViewWithTag(position);
                var nextPage = (BaseStoryPageView)viewPager.FindViewWithTag(position + 1);

                if (previousPage != null)
                {
                    previousPage.OnBecameInActive();
                }

                if (currentPage != null)
                {
                    currentPage.OnBecameActive();
                }

                if (nextPage != null)
                {
                    nextPage.OnBecameInActive();
                }
            }
        }

        #region StoryViewPagerAdapter
        /// <summary>
        /// Every view it creates is a BaseStoryPageView, which DestroyItem relies on when it casts
        /// and recycles the view.
        /// </summary>
        private class StoryPageAdapter : PagerAdapter
        {
            Context Context;
            List<BookPage> StoryPages;
            IPageNavigation mListener;
            public StoryPageAdapter(Context context, List<BookPage> pages, IPageNavigation listener)
            {
                Context = context;
                StoryPages = pages;
                mListener = listener;
            }

            public void SetPages(List<BookPage> pages)
            {
                StoryPages = pages;
            }

            /// <summary>
            /// Pages are built by type: Cover, Scroll and Heart have their own views, and any
            /// other type becomes a text page.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var bookPage = StoryPages[position];
                if(bookPage.Type == PageType.Cover)
                {
                    var coverPage = new StoryCoverPageView(Context, SelectedBook, bookPage, SelectedStory, mListener);
                   
                    //For creating the gem-story activity
                    coverPage.CurrentStoryGroup = CurrentStoryGroup;
                    coverPage.BuildUI();
                    container.AddView(coverPage);
                    // The position tag is what OnPageSelected uses to find this page again.
                    coverPage.Tag = position;
                    return coverPage;
                }
                else if (bookPage.Type == PageType.Scroll)
                {
                    var scrollPage = new StoryScrollPageView(Context, SelectedBook, bookPage, SelectedStory, mListener);
                    scrollPage.BuildUI();
                    scrollPage.Tag = position;
                    container.AddView(scrollPage);
                    return scrollPage;
                }
                else if (bookPage.Type == PageType.Heart)
                {
                    var heartPage = new StoryHeartPageView(Context, SelectedBook, bookPage, SelectedStory, mListener);
                    heartPage.BuildUI();
                    heartPage.Tag = position;
                    container.AddView(heartPage);
                    return heartPage;
                }
                else
                {
                    var textPage = new StoryTextPageView(Context, SelectedBook, bookPage, SelectedStory, mListener);
                    textPage.BuildUI();
                    container.AddView(textPage);
                    textPage.Tag = position;
                    return textPage;
                }
            }


            public override int Count
            {
                get
                {
                    if (StoryPages == null)
                    {
                        return 0;
                    }
                    return StoryPages.Count;
                }
            }

            public override bool IsViewFromObject(View view, Java.Lang.Object @object)
            {
                return view == @object;
            }

            /// <summary>
            /// The page is recycled before it is removed from the container.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            {
                var storyPage = (BaseStoryPageView)@object;
                storyPage.RecycleView();

                container.RemoveView((View)@object);
            }


        }
        #endregion

        #region IPageNavigation implementation
        /// <summary>
        /// Moves back one page with animation, and does nothing on the cover. For example, from
        /// item 0 the target would be -1, so nothing happens.
        /// </summary>
        public void OnPageLeft()
        {
            if (this._viewPager != null)
            {
                int previousPage = _viewPager.CurrentItem - 1;
                if (previousPage >= 0)
                {
                    _viewPager.SetCurrentItem(previousPage, true);
                }
            }
           
        }

        public void OnPageRight()
        {
            if (this._viewPager != null)
            {
                int nextPage = _viewPager.CurrentItem + 1;
                // BookPages.Count is also the adapter count, so the heart page is the last page
                // that can be reached.
                if (nextPage < BookPages.Count)
                {
                    _viewPager.SetCurrentItem(nextPage, true);
                }
            }
        }
        #endregion
    }
}
