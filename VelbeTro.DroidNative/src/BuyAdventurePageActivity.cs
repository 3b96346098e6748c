/*
 * Shows a landscape store screen where the user can buy every adventure at once or pick single
 * ones to buy. OnCreate loads the story catalogue from an embedded XML resource, picks out the
 * stories the page shows, sets up the purchase manager and then builds the views, and BuildUI ends
 * by attaching the tap handlers. Tapping a story checkbox toggles that story in SelectedStories.
 * Each buy button stores its purchase in its BuyProduct callback and then shows a parental gate.
 * Store results come back through OnActivityResult, which turns the result code into a number for
 * AndroidPurchaseManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Net;
using VelbeTro.Globals;
using Android.Graphics.Drawables;
using System.Text.RegularExpressions;


namespace VelbeTro.DroidNative
{
    /// <summary>
    /// Locked to landscape. Every view is placed with four fractional values through AddChildren,
    /// so the layout scales with the screen rather than using fixed pixel sizes.
    /// </summary>
    [Activity(Label = "BuyAdventurePageActivity", ScreenOrientation = ScreenOrientation.Landscape)]
    public class BuyAdventurePageActivity : BaseActivity
    {
        /// <summary>
        /// Full-screen background, stretched with FitXy so it fills the area whatever its aspect
        /// ratio.
        /// </summary>
        SolvaNexNativeImage BackgroundImage;
        DINativeLabel AllAdventuresHeaderLabel;
        DINativeLabel AllAdventureDescriptionLabel;
        DINativeLabel SingleAdventureHeaderLabel;
        DINativeLabel SingleAdventureDescriptionLabel;
        /// <summary>
        /// The two buy buttons each sit on top of a GlowNativeView that is added just before them,
        /// so the glow is drawn behind the button.
        /// </summary>
        BuyButton BuyAllButton;
        BuyButton BuySingleButton;
        GlowNativeView BuyAllGlow;
        GlowNativeView BuySingleGlow;

        /// <summary>
        /// Six-column grid holding the six story rows: two stories per row, each made of a label
        /// and a checkbox.
        /// </summary>
        GridLayout StoriesLayout;
        DINativeLabel Story1Label;
        DINativeLabel Story2Label;
        DINativeLabel Story3Label;
        DINativeLabel Story4Label;
        DINativeLabel Story5Label;
        DINativeLabel Story6Label;

        /// <summary>
        /// Checkbox images. The selected image marks a story that is already bought or chosen for
        /// purchase, and the normal image marks one that is not.
        /// </summary>
        SolvaNexNativeImage Story1Checkbox;
        SolvaNexNativeImage Story2Checkbox;
        SolvaNexNativeImage Story3Checkbox;
        SolvaNexNativeImage Story4Checkbox;
        SolvaNexNativeImage Story5Checkbox;
        SolvaNexNativeImage Story6Checkbox;

        SolvaNexNativeImage BackButton;
        /// <summary>
        /// Stories the user has ticked for a single purchase. SelectAdventure adds and removes
        /// entries, and the single buy button reads it when its purchase runs.
        /// </summary>
        List<Story> SelectedStories = new List<Story>();

        /// <summary>
        /// Story objects looked up by name in OnCreate. They are null if the catalogue has no story
        /// with that name, and BuildUI then throws when it reads DisplayText.
        /// </summary>
        Story swallowedByAFishStory;
        Story facingTheGiantStory;
        Story escapeFromEgyptStory;
        Story birthOfTheKingStory;
        Story theGreatFloodStory;
        Story shipwreckedStory;
        Story pathToFreedomStory;
        Story thrownToTheLionsStory;

        /// <summary>
        /// Parsed catalogue of story groups. It is static, so every instance of this page shares
        /// it, and each OnCreate parses it again.
        /// </summary>
        static StoryGroups StoryGroups;

        public static StoryGroupItem CurrentStoryGroup { get; set; } // Story Group the user is viewing.

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The XML is read from the assembly's embedded resources, so the catalogue is fixed at
            // build time and needs no file or network access.
            StoryGroups = Utils.ReadAllTextFromEmbeddedResource("VelbeTro.Stories.StoryGroups.xml").FromAttributedXml<StoryGroups>() as StoryGroups;
            // Each lookup finds the group by Id and then the story by exact, case-sensitive Name
            // within that group.
            swallowedByAFishStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Babylon).Stories.FirstOrDefault(s => s.Name.Equals("SwallowedByAFish"));
            facingTheGiantStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.BibleHeroes).Stories.FirstOrDefault(s => s.Name.Equals("FacingTheGiant"));
            theGreatFloodStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.NoahsArk).Stories.FirstOrDefault(s => s.Name.Equals("TheGreatFlood"));
            escapeFromEgyptStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Egypt).Stories.FirstOrDefault(s => s.Name.Equals("EscapeFromEgypt"));
            birthOfTheKingStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Jerusalem).Stories.FirstOrDefault(s => s.Name.Equals("BirthOfTheKing"));
            shipwreckedStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Rome).Stories.FirstOrDefault(s => s.Name.Equals("Shipwrecked"));
            pathToFreedomStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Egypt).Stories.FirstOrDefault(s => s.Name.Equals("EscapeFromEgypt"));
            thrownToTheLionsStory = StoryGroups.FirstOrDefault(g => g.Id == StoryGroupItem.Babylon).Stories.FirstOrDefault(s => s.Name.Equals("ThrownToTheLions"));
            // Must run before BuildUI, because BuildUI reads BaseActivity.PurchaseManager.Products
            // to show the store prices.
            SetupPurchaseManager();
            BuildUI();
        }

        /// <summary>
        /// Creates every view in drawing order, since later AddChildren calls sit on top of earlier
        /// ones. It finishes by calling WireupEvents, so the handlers are attached only after all
        /// the views they touch exist.
        /// </summary>
        void BuildUI()
        {
            BackgroundImage = new SolvaNexNativeImage(this);
            BackgroundImage.SetScaleType(ImageView.ScaleType.FitXy);
            AndroidUtils.SetImage(this, Resource.Drawable.AndriodBuyStoriesBackgroundSquare, BackgroundImage);
            AddChildren(BackgroundImage);

            // Looks up the store product to show its localized price. If no product has a matching
            // Id, for example when the product list is empty, the hard-coded fallback is shown
            // instead, giving "* All Adventures = $4.99".
            var storyAllAdventuresProduct = BaseActivity.PurchaseManager.Products.FirstOrDefault(p => p.Id.Equals(InAppPurchases.StoryAllAdventures));
            var storyAllAdventuresPrice = "$4.99";
            if (storyAllAdventuresProduct != null)
                storyAllAdventuresPrice = storyAllAdventuresProduct.FormattedPrice;
            
            AllAdventuresHeaderLabel = new DINativeLabel(this) { Text = "* All Adventures = {0}".FormatWith(storyAllAdventuresPrice) };
            // Each label first gets its tablet text size and is then shrunk on phones, for example
            // from 48sp to 24sp for this header.
            AllAdventuresHeaderLabel.SetTextSize(ComplexUnitType.Sp, 48);
            AllAdventuresHeaderLabel.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            if (this.IsPhone())
                AllAdventuresHeaderLabel.SetTextSize(ComplexUnitType.Sp, 24);
            AllAdventuresHeaderLabel.SetTextColor(Color.White);
            // On phones the header is placed higher (0.05 instead of 0.08), which matches the
            // raised glow and buy button on phones.
            if (this.IsPhone())
                AddChildren(AllAdventuresHeaderLabel, 0.05f, 0.05f, 0.7f, 0.1f);
            else
                AddChildren(AllAdventuresHeaderLabel, 0.05f, 0.08f, 0.7f, 0.1f);

            AllAdventureDescriptionLabel = new DINativeLabel(this)
            {
                Text = "Get all five Adventures. Plus a sixth Mystery Adventure included for FREE! Remember to read all five Adventures first to unlock the Mystery Adventure."
            };
            AllAdventureDescriptionLabel.SetTextSize(ComplexUnitType.Sp, 30);
            AllAdventureDescriptionLabel.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            if (this.IsPhone())
                AllAdventureDescriptionLabel.SetTextSize(ComplexUnitType.Sp, 14);
            AllAdventureDescriptionLabel.SetTextColor(Color.Orange);
            if (this.IsPhone())
                AddChildren(AllAdventureDescriptionLabel, 0.05f, 0.18f, 0.72f, 0.175f);
            else
                AddChildren(AllAdventureDescriptionLabel, 0.05f, 0.19f, 0.72f, 0.175f);

            // The single-adventure price shown is the price of the FacingTheGiant product, so all
            // single adventures are shown at that one price, with $0.99 as the fallback.
            var facingTheGiantProduct = BaseActivity.PurchaseManager.Products.FirstOrDefault(p => p.Id.Equals(facingTheGiantStory.PurchaseProductId));
            var facingTheGiantPrice = "$0.99";
            if (facingTheGiantProduct != null)
                facingTheGiantPrice = facingTheGiantProduct.FormattedPrice;

            SingleAdventureHeaderLabel = new DINativeLabel(this) { Text = "* Single Adventure = {0}".FormatWith(facingTheGiantPrice) };
            SingleAdventureHeaderLabel.SetTextColor(Color.White);
            SingleAdventureHeaderLabel.SetTextSize(ComplexUnitType.Sp, 48);
            SingleAdventureHeaderLabel.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            if (this.IsPhone())
                SingleAdventureHeaderLabel.SetTextSize(ComplexUnitType.Sp, 24);
            AddChildren(SingleAdventureHeaderLabel, 0.05f, 0.38f, 0.72f, 0.1f);

            SingleAdventureDescriptionLabel = new DINativeLabel(this)
            {
                Text = "Select the Adventures you want. Buy all the Adventures and get the Mystery Adventure for FREE!"
            };
            SingleAdventureDescriptionLabel.SetTextSize(ComplexUnitType.Sp, 30);
            SingleAdventureDescriptionLabel.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            if (this.IsPhone())
                SingleAdventureDescriptionLabel.SetTextSize(ComplexUnitType.Sp, 14);
            SingleAdventureDescriptionLabel.SetTextColor(Color.Orange);
            if (this.IsPhone())
                AddChildren(SingleAdventureDescriptionLabel, 0.05f, 0.50f, 0.72f, 0.175f);
            else
                AddChildren(SingleAdventureDescriptionLabel, 0.05f, 0.50f, 0.72f, 0.175f);

            // The glow is slightly larger than the button (0.13 by 0.175 against 0.10 by 0.13) and
            // offset up and left, so it frames the button that is drawn over it.
            BuyAllGlow = new GlowNativeView(this);
            if (this.IsPhone())
                AddChildren(BuyAllGlow, 0.844f, 0.035f, 0.13f, 0.175f);
            else
                AddChildren(BuyAllGlow, 0.844f, 0.085f, 0.13f, 0.175f);

            BuyAllButton = new BuyButton(this);
            BuyAllButton.SetImageResource(Resource.Drawable.AndroidBuyButtonUp);
            if (this.IsPhone())
                AddChildren(BuyAllButton, 0.86f, 0.055f, 0.10f, 0.13f);
            else
                AddChildren(BuyAllButton, 0.86f, 0.10f, 0.10f, 0.13f);

            BuySingleGlow = new GlowNativeView(this);
            if (this.IsPhone())
                AddChildren(BuySingleGlow, 0.844f, 0.41f, 0.13f, 0.175f);
            else
                AddChildren(BuySingleGlow, 0.844f, 0.41f, 0.13f, 0.175f);

            BuySingleButton = new BuyButton(this);
            // The single buy button uses the gray image, while the all-adventures button uses the
            // normal image.
            BuySingleButton.SetImageResource(Resource.Drawable.AndroidBuyButtonGrayUp);
            if (this.IsPhone())
                AddChildren(BuySingleButton, 0.86f, 0.43f, 0.10f, 0.13f);
            else
                AddChildren(BuySingleButton, 0.86f, 0.43f, 0.10f, 0.13f);

            // Stories Selection
            StoriesLayout = new GridLayout(this);
            // Six columns let each row hold two label-and-checkbox pairs. The label spans two
            // columns and the checkbox one, so in total 3 columns per story make 6.
            StoriesLayout.ColumnCount = 6;
            StoriesLayout.RowCount = 3;

            GridLayout.Spec row1 = GridLayout.InvokeSpec(0);
            GridLayout.Spec row2 = GridLayout.InvokeSpec(1);
            GridLayout.Spec row3 = GridLayout.InvokeSpec(2);
            // InvokeSpec(start, size): the first label covers columns 0–1 and its checkbox column 2,
            // the second label columns 3–4 and its checkbox column 5. GridLayout.LayoutParams takes
            // the row spec first and the column spec second.
            GridLayout.Spec firstLabelColumns = GridLayout.InvokeSpec(0, 2);
            GridLayout.Spec firstCheckboxColumn = GridLayout.InvokeSpec(2);
            GridLayout.Spec secondLabelColumns = GridLayout.InvokeSpec(3, 2);
            GridLayout.Spec secondCheckboxColumn = GridLayout.InvokeSpec(5);

            // "\\n" in C# is the two characters backslash and n, so this strips written-out
            // newline escapes from the catalogue text, not real line breaks.
            Story1Label = new DINativeLabel(this) { Text = swallowedByAFishStory.DisplayText.Replace("\\n", "") };
            Story1Label.SetTextColor(Color.White);
            Story1Label.SetTextSize(ComplexUnitType.Sp, 30);
            if (this.IsPhone())
                Story1Label.SetTextSize(ComplexUnitType.Sp, 14);
            GridLayout.LayoutParams story1LabelParams = new GridLayout.LayoutParams(row1, firstLabelColumns);
            StoriesLayout.AddView(Story1Label, story1LabelParams);
            Story1Checkbox = new SolvaNexNativeImage(this);
            // The first story's checkbox is always given the selected image, and WireupEvents
            // gives it no tap handler, so it cannot be toggled.
            Story1Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_selected);
            GridLayout.LayoutParams story1CheckboxParams = new GridLayout.LayoutParams(row1, firstCheckboxColumn);
            StoriesLayout.AddView(Story1Checkbox, story1CheckboxParams);

            Story2Label = new DINativeLabel(this) { Text = facingTheGiantStory.DisplayText.Replace("\\n", "") };
            Story2Label.SetTextColor(Color.White);
            Story2Label.SetTextSize(ComplexUnitType.Sp, 30);
            if (this.IsPhone())
                Story2Label.SetTextSize(ComplexUnitType.Sp, 14);
            GridLayout.LayoutParams story2LabelParams = new GridLayout.LayoutParams(row1, secondLabelColumns);
            StoriesLayout.AddView(Story2Label, story2LabelParams);
            Story2Checkbox = new SolvaNexNativeImage(this);
            // Stories that are already bought start with the selected image. Their tap handlers
            // and SelectAdventure return early for them, so they stay selected.
            if (Utils.HasPurchasedStory(facingTheGiantStory))
                Story2Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_selected);
            else
                Story2Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_normal);
            GridLayout.LayoutParams story2CheckboxParams = new GridLayout.LayoutParams(row1, secondCheckboxColumn);
            StoriesLayout.AddView(Story2Checkbox, story2CheckboxParams);

            Story3Label = new DINativeLabel(this) { Text = theGreatFloodStory.DisplayText.Replace("\\n", "") };
            Story3Label.SetTextColor(Color.White);
            Story3Label.SetTextSize(ComplexUnitType.Sp, 30);
            if (this.IsPhone())
                Story3Label.SetTextSize(ComplexUnitType.Sp, 14);
            GridLayout.LayoutParams story3LabelParams = new GridLayout.LayoutParams(row2, firstLabelColumns);
            StoriesLayout.AddView(Story3Label, story3LabelParams);
            Story3Checkbox = new SolvaNexNativeImage(this);
            if (Utils.HasPurchasedStory(theGreatFloodStory))
                Story3Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_selected);
            else
                Story3Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_normal);
            GridLayout.LayoutParams story3CheckboxParams = new GridLayout.LayoutParams(row2, firstCheckboxColumn);
            StoriesLayout.AddView(Story3Checkbox, story3CheckboxParams);

            Story4Label = new DINativeLabel(this) { Text = escapeFromEgyptStory.DisplayText.Replace("\\n", "") };
            Story4Label.SetTextColor(Color.White);
            Story4Label.SetTextSize(ComplexUnitType.Sp, 30);
            if (this.IsPhone())
                Story4Label.SetTextSize(ComplexUnitType.Sp, 14);
            GridLayout.LayoutParams story4LabelParams = new GridLayout.LayoutParams(row2, secondLabelColumns);
            StoriesLayout.AddView(Story4Label, story4LabelParams);
            Story4Checkbox = new SolvaNexNativeImage(this);
            if (Utils.HasPurchasedStory(escapeFromEgyptStory))
                Story4Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_selected);
            else
                Story4Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_normal);
            GridLayout.LayoutParams story4CheckboxParams = new GridLayout.LayoutParams(row2, secondCheckboxColumn);
            StoriesLayout.AddView(Story4Checkbox, story4CheckboxParams);

            Story5Label = new DINativeLabel(this) { Text = birthOfTheKingStory.DisplayText.Replace("\\n", "") };
            Story5Label.SetTextSize(ComplexUnitType.Sp, 30);
            Story5Label.SetTextColor(Color.White);
            if (this.IsPhone())
                Story5Label.SetTextSize(ComplexUnitType.Sp, 14);
            GridLayout.LayoutParams story5LabelParams = new GridLayout.LayoutParams(row3, firstLabelColumns);
            StoriesLayout.AddView(Story5Label, story5LabelParams);
            Story5Checkbox = new SolvaNexNativeImage(this);
            if (Utils.HasPurchasedStory(birthOfTheKingStory))
                Story5Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_selected);
            else
                Story5Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_normal);
            GridLayout.LayoutParams story5CheckboxParams = new GridLayout.LayoutParams(row3, firstCheckboxColumn);
            StoriesLayout.AddView(Story5Checkbox, story5CheckboxParams);

            // The mystery story is unlocked by points, not by purchase. Once OilLampPoints reaches
            // Common.MysteryAdventurePointsRequired, its real title and the selected image are
            // shown. Below that, the label shows the placeholder text and the checkbox shows the
            // normal image. No tap handler is attached to this checkbox.
            var mysteryAdventureRequirementsMet = UserSettings.SharedInstance.OilLampPoints >= Common.MysteryAdventurePointsRequired;
            var story6Text = mysteryAdventureRequirementsMet ? shipwreckedStory.DisplayText.Replace("\\n", "") : "Mystery Adventure";
            Story6Label = new DINativeLabel(this) { Text = story6Text};
            Story6Label.SetTextSize(ComplexUnitType.Sp, 30);
            Story6Label.SetTextColor(Color.White);
            if (this.IsPhone())
                Story6Label.SetTextSize(ComplexUnitType.Sp, 14);
            GridLayout.LayoutParams story6LabelParams = new GridLayout.LayoutParams(row3, secondLabelColumns);
            StoriesLayout.AddView(Story6Label, story6LabelParams);
            Story6Checkbox = new SolvaNexNativeImage(this);
            if (!mysteryAdventureRequirementsMet)
                Story6Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_normal);
            else
                Story6Checkbox.SetImageResource(Resource.Drawable.android_story_checkbox_selected);
            GridLayout.LayoutParams story6CheckboxParams = new GridLayout.LayoutParams(row3, secondCheckboxColumn);
            StoriesLayout.AddView(Story6Checkbox, story6CheckboxParams);


            // The typeface is applied to all six labels after they are created.
            // NativeUtils.GetTypeface is called once for each label.
            Story1Label.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            Story2Label.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            Story3Label.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            Story4Label.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            Story5Label.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);
            Story6Label.SetTypeface(NativeUtils.GetTypeface(this, "KristenITC.ttf"), TypefaceStyle.Normal);

            // The variable is declared and set to null before the lambda is created, so the lambda
            // can capture it and later remove the listener that wraps it.
            GlobalLayoutListener gll = null;
            gll = new GlobalLayoutListener(() =>
            {
                // Column widths can only be known after the grid has been measured, so they are
                // set in the first global-layout pass. For example, a 1200px grid gives viewWidth
                // 200, so each label is 400 and each checkbox 200, and a row is 400+200+400+200 =
                // 1200. The cast truncates: with 1000px, 1000/6 = 166.67 becomes 166, so a row
                // fills only 996px.
                int viewWidth = (int)(StoriesLayout.Width / 6.0f);

                GridLayout.LayoutParams layoutParams = (GridLayout.LayoutParams)Story1Label.LayoutParameters;
                layoutParams.Width = viewWidth * 2;
                Story1Label.LayoutParameters = layoutParams;
                layoutParams = (GridLayout.LayoutParams)Story1Checkbox.LayoutParameters;
                layoutParams.Width = viewWidth;
                Story1Checkbox.LayoutParameters = layoutParams;

                layoutParams = (GridLayout.LayoutParams)Story2Label.LayoutParameters;
                layoutParams.Width = viewWidth * 2;
                Story2Label.LayoutParameters = layoutParams;
                layoutParams = (GridLayout.LayoutParams)Story2Checkbox.LayoutParameters;
                layoutParams.Width = viewWidth;
                Story2Checkbox.LayoutParameters = layoutParams;

                layoutParams = (GridLayout.LayoutParams)Story3Label.LayoutParameters;
                layoutParams.Width = viewWidth * 2;
                Story3Label.LayoutParameters = layoutParams;
                layoutParams = (GridLayout.LayoutParams)Story3Checkbox.LayoutParameters;
                layoutParams.Width = viewWidth;
                Story3Checkbox.LayoutParameters = layoutParams;

                layoutParams = (GridLayout.LayoutParams)Story4Label.LayoutParameters;
                layoutParams.Width = viewWidth * 2;
                Story4Label.LayoutParameters = layoutParams;
                layoutParams = (GridLayout.LayoutParams)Story4Checkbox.LayoutParameters;
                layoutParams.Width = viewWidth;
                Story4Checkbox.LayoutParameters = layoutParams;

                layoutParams = (GridLayout.LayoutParams)Story5Label.LayoutParameters;
                layoutParams.Width = viewWidth * 2;
                Story5Label.LayoutParameters = layoutParams;
                layoutParams = (GridLayout.LayoutParams)Story5Checkbox.LayoutParameters;
                layoutParams.Width = viewWidth;
                Story5Checkbox.LayoutParameters = layoutParams;

                layoutParams = (GridLayout.LayoutParams)Story6Label.LayoutParameters;
                layoutParams.Width = viewWidth * 2;
                Story6Label.LayoutParameters = layoutParams;
                layoutParams = (GridLayout.LayoutParams)Story6Checkbox.LayoutParameters;
                layoutParams.Width = viewWidth;
                Story6Checkbox.LayoutParameters = layoutParams;

                // Setting LayoutParameters asks for another layout pass, and that pass would call
                // this listener again. Removing the listener here makes the resize run only once.
                StoriesLayout.ViewTreeObserver.RemoveGlobalOnLayoutListener(gll);
            });

            StoriesLayout.ViewTreeObserver.AddOnGlobalLayoutListener(gll);
            // The listener is registered before the grid is added to the page, so it is in place
            // for the grid's first layout.
            AddChildren(StoriesLayout, 0.05f, 0.63f, 0.85f, 0.25f);

            BackButton = new SolvaNexNativeImage(this);
            BackButton.SetImageResource(Resource.Drawable.AndroidLibraryBackButton);
            AddChildren(BackButton, 0.01f, 0.88f, 0.15f, 0.15f);

            WireupEvents();
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            // The cast assumes the shared purchase manager is the Android one. If it is another
            // type, purchaseManager is null and the next call throws.
            AndroidPurchaseManager purchaseManager = BaseActivity.PurchaseManager as AndroidPurchaseManager;

            // Maps the Android result code to the number AndroidPurchaseManager expects: Canceled
            // becomes 1, FirstUser becomes 0, and any other code, including Ok, becomes -1.
            int response = -1;
            if (resultCode == Android.App.Result.Canceled)
                response = 1;
            else if (resultCode == Android.App.Result.FirstUser)
                response = 0;
            else
                response = -1;

            // The purchase manager returns true when it handled the result. Only results it does
            // not handle are passed to the base activity.
            if (!purchaseManager.OnActivityResult(requestCode, response, data))
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        void WireupEvents()
        {
            // Goes back to the stories list. CurrentStoryGroup is static, so it holds whatever
            // group was set before this page opened.
            BackButton.Tapped = new Action(() =>
            {
                LoadStoriesPage(CurrentStoryGroup);
            });

            Story2Checkbox.Tapped = new Action(() =>
            {
                // An already bought story ignores taps, so its checkbox keeps the selected image
                // and it is never added to SelectedStories.
                if (Utils.HasPurchasedStory(facingTheGiantStory))
                    return;
                SelectAdventure(Story2Checkbox, facingTheGiantStory);
            });

            Story3Checkbox.Tapped = new Action(() =>
            {
                if (Utils.HasPurchasedStory(theGreatFloodStory))
                    return;
                SelectAdventure(Story3Checkbox, theGreatFloodStory);
            });

            Story4Checkbox.Tapped = new Action(() =>
            {
                if (Utils.HasPurchasedStory(escapeFromEgyptStory))
                    return;
                SelectAdventure(Story4Checkbox, escapeFromEgyptStory);
            });

            Story5Checkbox.Tapped = new Action(() =>
            {
                if (Utils.HasPurchasedStory(birthOfTheKingStory))
                    return;
                SelectAdventure(Story5Checkbox, birthOfTheKingStory);
            });

            // The purchase is not made on tap. It is stored in BuyAllButton.BuyProduct, and the
            // only direct step is ShowParentalGate. The callback is set again on every tap,
            // replacing the previous one.
            BuyAllButton.Tapped = new Action(() =>
            {
                BuyAllButton.BuyProduct = () => RunOnUiThread(() =>
                {
                    BaseActivity.PurchaseManager.BuyProduct(InAppPurchases.StoryAllAdventures);
                });

                RunOnUiThread(() =>
                {
                    BuyAllButton.ShowParentalGate();
                });
            });

            // The callback reads SelectedStories only when it runs, not when the button is tapped,
            // so stories ticked or unticked before it runs are included. With an empty selection
            // it makes no purchase calls.
            BuySingleButton.Tapped = new Action(() =>
            {
                RunOnUiThread(() =>
                {
                    BuySingleButton.BuyProduct = () =>
                    {
                        RunOnUiThread(() =>
                        {
                            // One BuyProduct call for each selected story, in the order they were
                            // ticked. SelectedStories is not cleared here.
                            foreach (var story in SelectedStories)
                                BaseActivity.PurchaseManager.BuyProduct(story.PurchaseProductId);
                        });
                    };
                    BuySingleButton.ShowParentalGate();
                });
            });
        }

        /// <summary>
        /// Toggles a story in or out of SelectedStories and updates the checkbox image to match.
        /// Stories are matched by Name, so the same story is never added twice. A second tap
        /// removes the existing entry. sender must be a SolvaNexNativeImage, otherwise the image
        /// update throws.
        /// </summary>
        void SelectAdventure(object sender, Story story)
        {
            // Repeats the check made in the tap handlers, so a bought story is never added to the
            // list whichever path calls this method.
            if (Utils.HasPurchasedStory(story))
                return;

            var image = sender as SolvaNexNativeImage;
            // Matching by Name rather than by reference means a separately loaded Story object
            // with the same name still counts as the same selection.
            var currentStory = SelectedStories.FirstOrDefault(s => s.Name.Equals(story.Name));
            if (currentStory == null)
            {
                SelectedStories.Add(story);
                image.SetImageResource(Resource.Drawable.android_story_checkbox_selected);
            }
            else
            {
                SelectedStories.Remove(currentStory);
                image.SetImageResource(Resource.Drawable.android_story_checkbox_normal);
            }
        }

        /// <summary>
        /// Chooses the phone or tablet stories page, then finishes this activity so it is removed
        /// from the back stack and pressing back does not return to the store. The storyGroup
        /// argument is not read.
        /// </summary>
        void LoadStoriesPage(StoryGroupItem storyGroup)
        {
            if (this.IsPhone())
            {
                this.StartActivity(new Intent(this, typeof(StoriesPagePhoneActivity)));
                this.Finish();
            }
            else
            {
                this.StartActivity(new Intent(this, typeof(StoriesPageTabletActivity)));
                this.Finish();
            }
        }

        /// <summary>
        /// Releases the images of the image views, buttons and glows after the base teardown. The
        /// IfNotNull helpers take care of views whose image or glow was never set.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            BackgroundImage.RecycleImageIfNotNull();
            Story1Checkbox.RecycleImageIfNotNull();
            Story2Checkbox.RecycleImageIfNotNull();
            Story3Checkbox.RecycleImageIfNotNull();
            Story4Checkbox.RecycleImageIfNotNull();
            Story5Checkbox.RecycleImageIfNotNull();
            Story6Checkbox.RecycleImageIfNotNull();
            BackButton.RecycleImageIfNotNull();
            BuyAllButton.RecycleImageIfNotNull();
            BuySingleButton.RecycleImageIfNotNull();
            BuyAllGlow.RecycleGlowViewIfNotNull();
            BuySingleGlow.RecycleGlowViewIfNotNull();
        }

        /// <summary>
        /// Wraps a C# Action as the Java global-layout listener interface. It inherits
        /// Java.Lang.Object so Android can hold and call it, and the same instance is passed to
        /// both add and remove.
        /// </summary>
        class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private Action on_global_layout;

            public GlobalLayoutListener(Action onGlobalLayout)
            {
                on_global_layout = onGlobalLayout;
            }

            public void OnGlobalLayout()
            {
                // Runs the stored action each time a global layout happens while the listener is
                // registered. The grid's action removes the listener itself after its first run.
                on_global_layout();
            }
        }
    }
}
