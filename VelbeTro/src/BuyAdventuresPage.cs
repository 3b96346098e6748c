/*
 * Builds and runs the in-app purchase screen for story adventures. The constructor loads the story
 * catalogue from an embedded XML resource and picks out single stories by group id and name.
 * BuildUI then lays every control onto one proportional AbsoluteLayout, and WireupEvents attaches
 * the tap handlers. Tapping a checkbox moves a story in or out of SelectedStories through
 * SelectAdventure, and the single buy button later purchases whatever that list holds. Purchases
 * and restores go through the shared BasePage.PurchaseManager, with a parental gate in front of
 * the buy buttons, and Dispose releases the images and labels BuildUI created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using VelbeTro.Controls;
using VelbeTro.Globals;


namespace VelbeTro
{
    public class BuyAdventuresPage : BasePage
    {
        SolvaNexImage BackgroundImage;
        DILabel AllAdventuresHeaderLabel;
        DILabel AllAdventuresDescriptionLabel;
        DILabel SingleAdventureHeaderLabel;
        DILabel SingleAdventureDescriptionLabel;
        DILabel Story1Label;
        DILabel Story2Label;
        DILabel Story3Label;
        DILabel Story4Label;
        DILabel Story5Label;
        DILabel Story6Label;
        SolvaNexImage Story1Checkbox;
        SolvaNexImage Story2Checkbox;
        SolvaNexImage Story3Checkbox;
        SolvaNexImage Story4Checkbox;
        SolvaNexImage Story5Checkbox;
        SolvaNexImage Story6Checkbox;
        Grid StoriesLayout;
        SolvaNexImage BackButton;
        BuyButton BuyAllButton;
        BuyButton BuySingleButton;
        BuyButton RestorePurchasesButton;
        GlowView BuyAllGlow;
        GlowView BuySingleGlow;
        GlowView RestorePurchasesGlow;
        protected AbsoluteLayout MainLayout { get; set; }

        /// <summary>
        /// Static, so one catalogue is shared by every instance of this page; each constructor call
        /// reloads it from the resource and overwrites the previous one.
        /// </summary>
        static StoryGroups StoryGroups;

        /// <summary>
        /// Story records are looked up once in the constructor. BuildUI and the tap handlers read
        /// them, so they must be assigned before BuildUI runs.
        /// </summary>
        Story swallowedByAFishStory;
        Story facingTheGiantStory;
        Story escapeFromEgyptStory;
        Story birthOfTheKingStory;
        Story theGreatFloodStory;
        Story shipwreckedStory;
        Story pathToFreedomStory;
        Story thrownToTheLionsStory;

        public StoryGroupItem CurrentStoryGroup { get; set; }

        /// <summary>
        /// Stories the user has ticked but not yet bought. SelectAdventure returns early for
        /// purchased stories, so they never enter this list. The buy-single callback reads it when
        /// that callback runs, not when the button is tapped.
        /// </summary>
        List<Story> SelectedStories = new List<Story>();


        public BuyAdventuresPage()
        {
            MainLayout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.Fill,
            };

            // The resource name must match the embedded XML's manifest name. The as-cast yields
            // null if deserialisation returns another type, and the lookups below would then
            // throw.
            StoryGroups = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.StoryGroups.xml").FromAttributedXml<StoryGroups>() as StoryGroups;

            // Each lookup chains FirstOrDefault straight into .Stories, so a group id absent from
            // the XML throws NullReferenceException here. A missing story name only leaves the
            // field null until BuildUI reads its DisplayText.
            swallowedByAFishStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Babylon).Stories.FirstOrDefault(s => s.Name.Equals("SwallowedByAFish"));
            facingTheGiantStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.BibleHeroes).Stories.FirstOrDefault(s => s.Name.Equals("FacingTheGiant"));
            theGreatFloodStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.NoahsArk).Stories.FirstOrDefault(s => s.Name.Equals("TheGreatFlood"));
            escapeFromEgyptStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Egypt).Stories.FirstOrDefault(s => s.Name.Equals("EscapeFromEgypt"));
            birthOfTheKingStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Jerusalem).Stories.FirstOrDefault(s => s.Name.Equals("BirthOfTheKing"));
            shipwreckedStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Rome).Stories.FirstOrDefault(s => s.Name.Equals("Shipwrecked"));

            pathToFreedomStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Egypt).Stories.FirstOrDefault(s => s.Name.Equals("EscapeFromEgypt"));
            thrownToTheLionsStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Babylon).Stories.FirstOrDefault(s => s.Name.Equals("ThrownToTheLions"));

            // BuildUI reads DisplayText and purchase state from the story fields, so it has to run
            // after every lookup above.
            BuildUI();

            if (PreviousPage != null)
            {
                PreviousPage.Dispose();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Creates every control in z-order, since later children draw over earlier ones: the
        /// background goes first, and each glow is added just before the button it sits behind. All
        /// bounds use AbsoluteLayoutFlags.All, so every number is a proportion of MainLayout. Where
        /// a phone override exists it is set after the default, and the later call wins.
        /// </summary>
        void BuildUI()
        {
            BackgroundImage = new SolvaNexImage()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("skyBackground.png"),
                Aspect = Aspect.Fill
            };

            AbsoluteLayout.SetLayoutFlags(BackgroundImage, AbsoluteLayoutFlags.All);
            // With proportional flags, Rectangle(0, 0, 1, 1) stretches the background over the
            // whole layout.
            AbsoluteLayout.SetLayoutBounds(BackgroundImage, new Rectangle(0, 0, 1, 1));

            MainLayout.Children.Add(BackgroundImage);
       
            //All Adventures
            Product allAdventuresProduct = 
                BasePage.PurchaseManager.Products.FirstOrDefault(p => p.Id.Equals(InAppPurchases.StoryAllAdventures));
            
            // Fallback text, used when PurchaseManager.Products holds no product with the
            // all-adventures id.
            string productPrice = "$4.99";
            if (allAdventuresProduct != null)
            {
                productPrice = allAdventuresProduct.FormattedPrice;
            }
            
            AllAdventuresHeaderLabel = new DILabel()
            {
                Text = "* All Adventures = {0}".FormatWith(productPrice),
                Font = Fonts.BuyAdventuresHeader,
                TextColor = Colors.White
            };
            
            AbsoluteLayout.SetLayoutFlags(AllAdventuresHeaderLabel, AbsoluteLayoutFlags.All);
            // A proportional x places the child at (layoutWidth − childWidth) × x. On a 1000-wide
            // layout this 800-wide label starts at (1000 − 800) × 0.2 = 40.
            AbsoluteLayout.SetLayoutBounds(AllAdventuresHeaderLabel, new Rectangle(0.2, 0.1, 0.8, 0.1));
            if (Device.Idiom == TargetIdiom.Phone)
            {
                AbsoluteLayout.SetLayoutBounds(AllAdventuresHeaderLabel, new Rectangle(0.2, 0.05, 0.8, 0.1));
            }
            
            MainLayout.Children.Add(AllAdventuresHeaderLabel);          
            
            AllAdventuresDescriptionLabel = new DILabel()
            {
                Text = "Get all five Adventures. Plus a sixth Mystery Adventure included for FREE! Remember to read all five Adventures first to unlock the Mystery Adventure.",
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.Orange
            };
                        
            AbsoluteLayout.SetLayoutFlags(AllAdventuresDescriptionLabel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(AllAdventuresDescriptionLabel, new Rectangle(0.2, 0.23, 0.82, 0.18));
            if (Device.Idiom == TargetIdiom.Phone)
            {
                AbsoluteLayout.SetLayoutBounds(AllAdventuresDescriptionLabel, new Rectangle(0.2, 0.18, 0.82, 0.18));
            }
            
            MainLayout.Children.Add(AllAdventuresDescriptionLabel);
            
            //Single Adventures

            Product singleAdventureProduct =
                BasePage.PurchaseManager.Products.FirstOrDefault(p => p.Id.Equals(facingTheGiantStory.PurchaseProductId));
            
            // The single-adventure price is taken from facingTheGiantStory's product id, so one
            // story's price stands for every single adventure. productPrice still holds the
            // all-adventures value, so both branches must assign it.
            if (singleAdventureProduct != null)
            {
                productPrice = singleAdventureProduct.FormattedPrice;
            }
            else
            {
                productPrice = "$0.99";
            }

            SingleAdventureHeaderLabel = new DILabel()
            {
                Text = "* Single Adventures = {0}".FormatWith(productPrice),
                Font = Fonts.BuyAdventuresHeader,
                TextColor = Colors.White
            };
            
            // Unlike the all-adventures labels, the single-adventure labels and the buy-single
            // controls keep the same bounds on phones.
            AbsoluteLayout.SetLayoutFlags(SingleAdventureHeaderLabel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(SingleAdventureHeaderLabel, new Rectangle(0.2, 0.4, 0.8, 0.1));
            
            MainLayout.Children.Add(SingleAdventureHeaderLabel);          
            
            SingleAdventureDescriptionLabel = new DILabel()
            {
                Text = "Select the Adventures you want. Buy all the Adventures and get the Mystery Adventure for FREE!",
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.Orange
            };
            
            AbsoluteLayout.SetLayoutFlags(SingleAdventureDescriptionLabel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(SingleAdventureDescriptionLabel, new Rectangle(0.2, 0.57, 0.82, 0.18));
            
            MainLayout.Children.Add(SingleAdventureDescriptionLabel);

            //Buy All Button
             BuyAllGlow = new GlowView()
            {
            };

            AbsoluteLayout.SetLayoutFlags(BuyAllGlow, AbsoluteLayoutFlags.All);
            // A glow is 0.175 wide and its button is 0.13 wide, so on a 1000×1000 layout the glow
            // spans x (1000 − 175) × 1.015 ≈ 837 to 1012 and the button spans (1000 − 130) × 0.99
            // ≈ 861 to 991. Both centres land near 925. Vertically the glow centre is about 70 +
            // 87.5 ≈ 158 and the button centre is 87 + 65 = 152, so the glow frames the button.
            AbsoluteLayout.SetLayoutBounds(BuyAllGlow, new Rectangle(1.015, 0.085, 0.175, 0.175));
            if (Device.Idiom == TargetIdiom.Phone)
            {
                AbsoluteLayout.SetLayoutBounds(BuyAllGlow, new Rectangle(1.015, 0.035, 0.175, 0.175));
            }

            MainLayout.Children.Add(BuyAllGlow);


            // BuyButton is the tappable image that later holds the BuyProduct callback and shows
            // the parental gate from WireupEvents.
            BuyAllButton = new BuyButton()
            {
                Source = ImageSource.FromFile("buttonBuyNowPurple.png"),
                Aspect = Aspect.AspectFit
            };

            AbsoluteLayout.SetLayoutFlags(BuyAllButton, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(BuyAllButton, new Rectangle(0.99, 0.1, 0.13, 0.13));
            if (Device.Idiom == TargetIdiom.Phone)
            {
                AbsoluteLayout.SetLayoutBounds(BuyAllButton, new Rectangle(0.99, 0.055, 0.13, 0.13));
            }

            MainLayout.Children.Add(BuyAllButton);

            //Buy Single Button
             BuySingleGlow = new GlowView()
            {
            };

            AbsoluteLayout.SetLayoutFlags(BuySingleGlow, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(BuySingleGlow, new Rectangle(1.015, 0.395, 0.175, 0.175));

            MainLayout.Children.Add(BuySingleGlow);

            BuySingleButton = new BuyButton()
            {
                Source = ImageSource.FromFile("buttonBuyNowGreen.png"),
                Aspect = Aspect.AspectFit
            };
            
            AbsoluteLayout.SetLayoutFlags(BuySingleButton, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(BuySingleButton, new Rectangle(0.99, 0.40, 0.13, 0.13));
            
            MainLayout.Children.Add(BuySingleButton);

             RestorePurchasesGlow = new GlowView()
            {
            };

            AbsoluteLayout.SetLayoutFlags(RestorePurchasesGlow, AbsoluteLayoutFlags.All);
            // On tablets the restore glow and button sit at the bottom right, with y near 1. On
            // phones both move up to y about 0.22, just under the buy-all button.
            AbsoluteLayout.SetLayoutBounds(RestorePurchasesGlow, new Rectangle(1.015, 1.005, 0.175, 0.175));
            if (Device.Idiom == TargetIdiom.Phone)
            {
                AbsoluteLayout.SetLayoutBounds(RestorePurchasesGlow, new Rectangle(1.015, 0.215, 0.175, 0.175));
            }

            MainLayout.Children.Add(RestorePurchasesGlow);


            RestorePurchasesButton = new BuyButton()
            {
                Source = ImageSource.FromFile("buttonRestorePurchases.png"),
                Aspect = Aspect.AspectFit
            };

            AbsoluteLayout.SetLayoutFlags(RestorePurchasesButton, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(RestorePurchasesButton, new Rectangle(0.99, 0.98, 0.13, 0.13));
            if (Device.Idiom == TargetIdiom.Phone)
            {
                AbsoluteLayout.SetLayoutBounds(RestorePurchasesButton, new Rectangle(0.99, 0.225, 0.13, 0.13));
            }

            MainLayout.Children.Add(RestorePurchasesButton);
            
            //Stories
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // The phone grid has three equal rows and columns weighted 4:2:4:2, which gives
                // label, checkbox, label, checkbox. On a 600-wide grid, the three 5-unit gaps
                // leave 585, or 48.75 per star unit, so labels get 195 and checkboxes get 97.5.
                StoriesLayout = new Grid()
               {
                    Padding = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
               
                    RowDefinitions =
                {
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                },
                    
                    ColumnDefinitions = 
                {
                        new ColumnDefinition() {Width = new GridLength(4, GridUnitType.Star)},
                        new ColumnDefinition() {Width = new GridLength(2, GridUnitType.Star)},
                        new ColumnDefinition() {Width = new GridLength(4, GridUnitType.Star)},
                        new ColumnDefinition() {Width = new GridLength(2, GridUnitType.Star)}
                },
                    
                    RowSpacing = 5,
                    ColumnSpacing = 5
                };
            }
            else
            {
                // The tablet grid declares five equal rows, but children fill only rows 0 to 2.
                // Each story row therefore gets about a fifth of the grid height, and rows 3 and 4
                // stay empty at the bottom.
                StoriesLayout = new Grid()
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
               
                    RowDefinitions =
                {
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                },
                    
                    ColumnDefinitions = 
                    {
                        new ColumnDefinition() {Width = new GridLength(4, GridUnitType.Star)},
                        new ColumnDefinition() {Width = new GridLength(2, GridUnitType.Star)},
                        new ColumnDefinition() {Width = new GridLength(4, GridUnitType.Star)},
                        new ColumnDefinition() {Width = new GridLength(2, GridUnitType.Star)}
                    },
                    
                    RowSpacing = 5,
                    ColumnSpacing = 5
                };
            }

            // "\\n" is the two-character sequence backslash-n, not a newline. Removing it keeps
            // the name on one line. The leading spaces are part of the displayed text.
            Story1Label = new DILabel() 
            { 
                Text = " " + swallowedByAFishStory.DisplayText.Replace("\\n", ""),
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.White 
            };
            StoriesLayout.Children.Add(Story1Label, 0, 0);

            // Always shown checked, and WireupEvents gives it no tap handler, so this checkbox is
            // display-only.
            Story1Checkbox = new SolvaNexImage()
            {
                Source = ImageSource.FromFile("checkboxSelected.png"),
                Aspect = Aspect.AspectFit
            };
            StoriesLayout.Children.Add(Story1Checkbox, 1, 0);
            
            Story2Label = new DILabel() 
            { 
                Text = facingTheGiantStory.DisplayText.Replace("\\n", ""), 
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.White 
            };
            StoriesLayout.Children.Add(Story2Label, 2, 0);
            
            // Shows the checked image for an already purchased story. Otherwise it starts
            // unchecked, and taps toggle it through SelectAdventure.
            Story2Checkbox = new SolvaNexImage()
            {
                Source = Utils.HasPurchasedStory(facingTheGiantStory) ? ImageSource.FromFile("checkboxSelected.png") : ImageSource.FromFile("checkbox.png"),
                Aspect = Aspect.AspectFit
            };
            StoriesLayout.Children.Add(Story2Checkbox, 3, 0);
            
            Story3Label = new DILabel() 
            { 
                Text = "  " + theGreatFloodStory.DisplayText.Replace("\\n", ""), 
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.White 
            };
            StoriesLayout.Children.Add(Story3Label, 0, 1);
            
            Story3Checkbox = new SolvaNexImage()
            {
                Source = Utils.HasPurchasedStory(theGreatFloodStory) ? ImageSource.FromFile("checkboxSelected.png") : ImageSource.FromFile("checkbox.png"),
                Aspect = Aspect.AspectFit
            };
            StoriesLayout.Children.Add(Story3Checkbox, 1, 1);
            
            Story4Label = new DILabel() 
            { 
                Text = escapeFromEgyptStory.DisplayText.Replace("\\n", ""), 
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.White 
            };
            StoriesLayout.Children.Add(Story4Label, 2, 1);
            
            Story4Checkbox = new SolvaNexImage()
            {
                Source = Utils.HasPurchasedStory(escapeFromEgyptStory) ? ImageSource.FromFile("checkboxSelected.png") : ImageSource.FromFile("checkbox.png"),
                Aspect = Aspect.AspectFit
            };
            StoriesLayout.Children.Add(Story4Checkbox, 3, 1);
            
            Story5Label = new DILabel() 
            { 
                Text = "  " + birthOfTheKingStory.DisplayText.Replace("\\n", ""), 
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.White 
            };
            StoriesLayout.Children.Add(Story5Label, 0, 2);
            
            Story5Checkbox = new SolvaNexImage()
            {
                Source = Utils.HasPurchasedStory(birthOfTheKingStory) ? ImageSource.FromFile("checkboxSelected.png") : ImageSource.FromFile("checkbox.png"),
                Aspect = Aspect.AspectFit
            };
            StoriesLayout.Children.Add(Story5Checkbox, 1, 2);

            // Unlocks once the points reach the requirement, so a count exactly equal to it also
            // unlocks. Until then the label shows a placeholder instead of the story name.
            bool unlockMysteryAdventure = 
                UserSettings.SharedInstance.OilLampPoints >= Common.MysteryAdventurePointsRequired;
            Story6Label = new DILabel() 
            { 
                Text = unlockMysteryAdventure ? shipwreckedStory.DisplayText.Replace("\\n", "") : "Mystery Adventure?", 
                Font = Fonts.BuyAdventuresDetail,
                TextColor = Colors.White 
            };
            StoriesLayout.Children.Add(Story6Label, 2, 2);
            
            // Like Story1Checkbox, it gets no tap handler. Its image reflects only the unlock
            // state, not a selection.
            Story6Checkbox = new SolvaNexImage()
            {
                Source = unlockMysteryAdventure ? ImageSource.FromFile("checkboxSelected.png") : ImageSource.FromFile("checkbox.png"),
                Aspect = Aspect.AspectFit
            };
            StoriesLayout.Children.Add(Story6Checkbox, 3, 2);

            AbsoluteLayout.SetLayoutFlags(StoriesLayout, AbsoluteLayoutFlags.All);
            // The grid is centred horizontally at 98% width and is 35% tall. On a 1000-tall layout
            // it starts at (1000 − 350) × 0.9 = 585 and ends at 935.
            AbsoluteLayout.SetLayoutBounds(StoriesLayout, new Rectangle(0.5, 0.9, 0.98, 0.35));
            
            MainLayout.Children.Add(StoriesLayout);

            BackButton = new SolvaNexImage()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("spearLeft.png"),
                Aspect = Aspect.AspectFit
            };

            AbsoluteLayout.SetLayoutFlags(BackButton, AbsoluteLayoutFlags.All);
            // A y above 1 pushes the button past the bottom edge. At 1000 tall it spans (1000 −
            // 150) × 1.03 ≈ 875.5 to 1025.5, so about 25 units are clipped from view.
            AbsoluteLayout.SetLayoutBounds(BackButton, new Rectangle(0.01, 1.03, 0.15, 0.15));

            MainLayout.Children.Add (BackButton);

            // Content is assigned only after every child is in MainLayout.
            Content = MainLayout;

            // Must follow the control creation above, since every handler is attached to a field
            // that BuildUI just assigned.
            WireupEvents();

        }

        /// <summary>
        /// Handlers are set with = rather than +=, so each control holds one Tapped action. Calling
        /// this again replaces the handlers instead of stacking them.
        /// </summary>
        void WireupEvents()
        {
            BackButton.Tapped = () =>
            {
                // Passes CurrentStoryGroup unchanged, so it holds whatever the caller set,
                // including null if nothing was set.
                LoadStoriesPage(CurrentStoryGroup);
            };


            // Returns early for an owned story, before SelectAdventure repeats the same
            // HasPurchasedStory test.
            Story2Checkbox.Tapped = () =>
            {
                if (Utils.HasPurchasedStory(facingTheGiantStory))
                {
                    return;
                }

                SelectAdventure(Story2Checkbox, facingTheGiantStory);

            };

            Story3Checkbox.Tapped = () =>
            {

                if (Utils.HasPurchasedStory(theGreatFloodStory))
                {
                    return;
                }

                SelectAdventure(Story3Checkbox, theGreatFloodStory);
            };

            Story4Checkbox.Tapped = () =>
            {
                // This handler has no early check, but SelectAdventure performs the same
                // HasPurchasedStory test, so an owned story is still ignored.
                SelectAdventure(Story4Checkbox, escapeFromEgyptStory);
            };

            Story5Checkbox.Tapped = () =>
            {

                if (Utils.HasPurchasedStory(birthOfTheKingStory))
                {
                    return;
                }

                SelectAdventure(Story5Checkbox, birthOfTheKingStory);
            };

            BuyAllButton.Tapped = () =>
            {
                // The callback is stored before the gate is shown, so the gate sees the current
                // action. The purchase happens only when BuyButton invokes BuyProduct, and each
                // tap reassigns the same callback.
                BuyAllButton.BuyProduct = () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                    BasePage.PurchaseManager.BuyProduct(InAppPurchases.StoryAllAdventures);
                    });
                };

                Device.BeginInvokeOnMainThread(() =>
                {
                BuyAllButton.ShowParentalGate();
                });
            };

            BuySingleButton.Tapped = () =>
            {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The loop reads SelectedStories when the callback runs, so ticks made after the
                // tap still count. An empty list makes no purchase calls. Each ticked story
                // becomes its own BuyProduct call, in the order it was added.
                BuySingleButton.BuyProduct = () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                    foreach (Story selectedStory in SelectedStories)
                    {
                    BasePage.PurchaseManager.BuyProduct(selectedStory.PurchaseProductId);
                    }
                    });
                };
                
                BuySingleButton.ShowParentalGate();
                });
            };

            RestorePurchasesButton.Tapped = () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                // Restore goes straight to PurchaseManager with no parental gate, unlike the two
                // buy buttons.
                BasePage.PurchaseManager.RestorePurchases();
                });
            };
        }

        /// <summary>
        /// Toggles a story in or out of the pending single-purchase list and swaps the tapped
        /// checkbox image to match. Stories already owned return at once, so they are never added
        /// and their checked image is never cleared. Membership is matched by Name rather than by
        /// reference, so a tap that passes another Story object with the same Name still counts as
        /// the same entry. The sender must be a SolvaNexImage or the cast throws.
        /// </summary>
        void SelectAdventure(object sender, Story story)
        {
            if (Utils.HasPurchasedStory(story))
            {
                return;
            }

            SolvaNexImage imageSender = (SolvaNexImage)sender;

            Story foundStory = SelectedStories.FirstOrDefault(s => s.Name.Equals(story.Name));

            if (foundStory == null)
            {
                SelectedStories.Add(story);

                imageSender.Source = ImageSource.FromFile("checkboxSelected.png");
            }
            else
            {
                // The list's own instance is removed, so untick works even when story is a
                // different object that shares the Name.
                SelectedStories.Remove(foundStory);
                imageSender.Source = ImageSource.FromFile("checkbox.png");
            }
        }

        /// <summary>
        /// Picks the phone or tablet stories page by idiom and sets its PreviousPage to this page
        /// before pushing it. PushModalAsync is not awaited, so control returns before the new page
        /// is shown.
        /// </summary>
        void LoadStoriesPage(StoryGroupItem storyGroup)
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                StoriesPagePhone storiesPage = new StoriesPagePhone (storyGroup) { PreviousPage = this };

                Navigation.PushModalAsync (storiesPage);
            }
            else
            {
                StoriesPageTablet storiesPage = new StoriesPageTablet (storyGroup) { PreviousPage = this };
                
                Navigation.PushModalAsync (storiesPage);
            
            }
        }

        /// <summary>
        /// Control cleanup runs only when disposing is true, while the fields are nulled on both
        /// paths. The _disposed check stops repeat work, but base.Dispose is called every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {

                    // ShouldDisposeImage is set on every image control before any
                    // DisposeImageIfNotNull call below, so each dispose call sees its flag already
                    // on.
                    BackgroundImage.ShouldDisposeImage = true;
                    
                    Story1Checkbox.ShouldDisposeImage = true;
                    Story2Checkbox.ShouldDisposeImage = true;
                    Story3Checkbox.ShouldDisposeImage = true;
                    Story4Checkbox.ShouldDisposeImage = true;
                    Story5Checkbox.ShouldDisposeImage = true;
                    Story6Checkbox.ShouldDisposeImage = true;
                    
                    BackButton.ShouldDisposeImage = true;
                    
                    BuyAllButton.ShouldDisposeImage = true;
                    BuySingleButton.ShouldDisposeImage = true;

                    BuyAllGlow.ShouldDisposeImage = true;
                    BuySingleGlow.ShouldDisposeImage = true;
                    RestorePurchasesGlow.ShouldDisposeImage = true;
                    RestorePurchasesButton.ShouldDisposeImage = true;

                    BackgroundImage.DisposeImageIfNotNull();
                    
                    Story1Checkbox.DisposeImageIfNotNull();
                    Story2Checkbox.DisposeImageIfNotNull();
                    Story3Checkbox.DisposeImageIfNotNull();
                    Story4Checkbox.DisposeImageIfNotNull();
                    Story5Checkbox.DisposeImageIfNotNull();
                    Story6Checkbox.DisposeImageIfNotNull();
                    
                    BackButton.DisposeImageIfNotNull();
                    
                    BuyAllButton.DisposeImageIfNotNull();
                    BuySingleButton.DisposeImageIfNotNull();

                    BuyAllGlow.DisposeImageIfNotNull();
                    BuySingleGlow.DisposeImageIfNotNull();
                    RestorePurchasesGlow.DisposeImageIfNotNull();

                    RestorePurchasesButton.DisposeImageIfNotNull();

                    // Labels are released with their own helper after all image-based controls.
                    AllAdventuresHeaderLabel.DisposeLabelIfNotNull();
                    AllAdventuresDescriptionLabel.DisposeLabelIfNotNull();
                    SingleAdventureHeaderLabel.DisposeLabelIfNotNull();
                    SingleAdventureDescriptionLabel.DisposeLabelIfNotNull();
                    
                    Story1Label.DisposeLabelIfNotNull();
                    Story2Label.DisposeLabelIfNotNull();
                    Story3Label.DisposeLabelIfNotNull();
                    Story4Label.DisposeLabelIfNotNull();
                    Story5Label.DisposeLabelIfNotNull();
                    Story6Label.DisposeLabelIfNotNull();
                }

                // After this point every control field is null, so anything that touches these
                // controls, such as the tap actions from WireupEvents, depends on them no longer
                // running.
                BackgroundImage = null;
                Story1Checkbox = null;
                Story2Checkbox = null;
                Story3Checkbox = null;
                Story4Checkbox = null;
                Story5Checkbox = null;
                Story6Checkbox = null;
                BackButton = null;
                BuyAllButton = null;
                BuySingleButton = null;

                BuyAllGlow = null;
                BuySingleGlow = null;
                RestorePurchasesGlow = null;

                RestorePurchasesButton = null;

                AllAdventuresHeaderLabel = null;
                AllAdventuresDescriptionLabel = null;
                SingleAdventureHeaderLabel = null;
                SingleAdventureDescriptionLabel = null;

                Story1Label = null;
                Story2Label = null;
                Story3Label = null;
                Story4Label = null;
                Story5Label = null;
                Story6Label = null;

                // Only the grid reference is dropped here. Its children were handled above, and
                // MainLayout stays as Content.
                StoriesLayout = null;

            }

            // Base cleanup runs last, after this page's own controls are released.
            base.Dispose(disposing);

        }
    }

}
