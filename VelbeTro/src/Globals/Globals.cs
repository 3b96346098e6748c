/*
 * Holds app-wide constants and per-platform choices: font specs, sound file names, blob storage
 * settings, relative data paths, product id strings and point values. Device.OnPlatform takes its
 * iOS, Android and Windows Phone arguments in that order. Readonly fields fix that choice once,
 * when their class is first initialized. Font getters re-evaluate on every read and also check
 * Device.Idiom to shrink sizes on phones. Nothing here holds mutable state.
 */
using System;
using Xamarin.Forms;

namespace VelbeTro.Globals
{
	/// <summary>
	/// Custom family names are passed only on iOS; Android and Windows Phone get the system font at
	/// the same size.
	/// </summary>
	public static class Fonts
	{
		/// <summary>
		/// Family name given to Font.OfSize on iOS; the bold and italic variants below are separate
		/// face names, not attributes.
		/// </summary>
		public static readonly string PrimaryFontName = "Charis SIL";

		public static readonly string PrimaryFontNameBold = "CharisSIL-Bold";

		public static readonly string PrimaryFontNameItalic = "CharisSIL-Italic";

		public static readonly string SecondaryFontName = "Kristen ITC";

		public static readonly string PrimaryFontNameAndroid = "Fonts/CharisSILR.ttf";

		/// <summary>
		/// Fixed at type initialization: Charis SIL 15 on iOS and system 15 elsewhere. Unlike the
		/// getters below, it has no phone-size branch, and the same holds for the Regular and Large
		/// fields.
		/// </summary>
		public static readonly Font PrimaryFontSmall = Device.OnPlatform(Font.OfSize(PrimaryFontName, 15), Font.SystemFontOfSize(15), Font.SystemFontOfSize(15));
		public static readonly double PrimaryFontSmallAndroid = 15;

		public static readonly Font PrimaryFontRegular = Device.OnPlatform(Font.OfSize(PrimaryFontName, 30), Font.SystemFontOfSize(30), Font.SystemFontOfSize(30));
		public static readonly double PrimaryFontRegularAndroid = 30;
		
		public static readonly Font PrimaryFontLarge = Device.OnPlatform(Font.OfSize(PrimaryFontName, 54), Font.SystemFontOfSize(54), Font.SystemFontOfSize(54));
		public static readonly double PrimaryFontLargeAndroid = 54;

		/// <summary>
		/// Built fresh on each read: 45 by default, then replaced by 20 when Device.Idiom is Phone.
		/// For example, an iPhone gets Charis SIL 20 and an Android tablet gets the system font at
		/// 45.
		/// </summary>
		public static Font PrimaryLabelHeader
		{
			get{
				Font primaryLabelHeader = Device.OnPlatform(Font.OfSize(PrimaryFontName, 45), Font.SystemFontOfSize(45), Font.SystemFontOfSize(45));
				if (Device.Idiom == TargetIdiom.Phone) {
					primaryLabelHeader = Device.OnPlatform (Font.OfSize (PrimaryFontName, 20), Font.SystemFontOfSize (20), Font.SystemFontOfSize (20));
				}
				return primaryLabelHeader;
			}
		}
		
		/// <summary>
		/// Tablet and desktop size 22, phone size 17; the phone branch runs after the default, so
		/// it overrides it.
		/// </summary>
		public static Font StoryText
		{
			get{
				Font size = Device.OnPlatform( Font.OfSize(PrimaryFontName, 22), Font.SystemFontOfSize(22), Font.SystemFontOfSize(22) );
				if (Device.Idiom == TargetIdiom.Phone) {
					size = Device.OnPlatform (Font.OfSize (PrimaryFontName, 17), Font.SystemFontOfSize (17), Font.SystemFontOfSize (17));
				}
				return size;
			}
		}	
		

		/// <summary>
		/// iOS selects the bold face by name, while Android and Windows Phone ask for
		/// FontAttributes.Bold on the system font; sizes are 22 and 17 as in StoryText.
		/// </summary>
		public static Font StoryTextBold
		{
			get{
				Font size = Device.OnPlatform( Font.OfSize(PrimaryFontNameBold, 22), Font.SystemFontOfSize(22, FontAttributes.Bold), Font.SystemFontOfSize(22, FontAttributes.Bold) );
				if (Device.Idiom == TargetIdiom.Phone) {
					size = Device.OnPlatform (Font.OfSize (PrimaryFontNameBold, 17), Font.SystemFontOfSize (17, FontAttributes.Bold), Font.SystemFontOfSize (17, FontAttributes.Bold));
				}
				return size;
			}
		}

		/// <summary>
		/// Off phones the sizes differ by platform: the iOS italic face is at 20 and the system
		/// italic is at 22. On phones all three platforms use 15.
		/// </summary>
		public static Font StoryTextItalic
		{
			get{
				Font size = Device.OnPlatform( Font.OfSize(PrimaryFontNameItalic, 20), Font.SystemFontOfSize(22, FontAttributes.Italic), Font.SystemFontOfSize(22, FontAttributes.Italic) );
				if (Device.Idiom == TargetIdiom.Phone) {
					size = Device.OnPlatform (Font.OfSize (PrimaryFontNameItalic, 15), Font.SystemFontOfSize (15, FontAttributes.Italic), Font.SystemFontOfSize (15, FontAttributes.Italic));
				}
				return size;
			}
		}

		/// <summary>
		/// Secondary family on iOS, with the same 45 and 20 sizes as PrimaryLabelHeader.
		/// </summary>
		public static Font QuizTitleFont
		{
			get{
				Font quizTitleFont = Device.OnPlatform(Font.OfSize(SecondaryFontName, 45), Font.SystemFontOfSize(45), Font.SystemFontOfSize(45));
				if (Device.Idiom == TargetIdiom.Phone) {
					quizTitleFont = Device.OnPlatform (Font.OfSize (SecondaryFontName, 20), Font.SystemFontOfSize (20), Font.SystemFontOfSize (20));
				}
				return quizTitleFont;
			}
		}

		/// <summary>
		/// Drops from 26 on larger idioms to 11 on phones, less than half, the largest proportional
		/// cut in this class.
		/// </summary>
		public static Font QuizTextFont
		{
			get{
				Font quizTextFont = Device.OnPlatform (Font.OfSize (PrimaryFontName, 26), Font.SystemFontOfSize (26), Font.SystemFontOfSize (26));
				if (Device.Idiom == TargetIdiom.Phone) {
					quizTextFont = Device.OnPlatform (Font.OfSize (PrimaryFontName, 11), Font.SystemFontOfSize (11), Font.SystemFontOfSize (11));
				}
				return quizTextFont;
			}
		}

		/// <summary>
		/// Same 45 and 20 sizes as QuizTitleFont, but in the primary family.
		/// </summary>
		public static Font QuizQuestionFont
		{
			get{
				Font quizQuestionFont = Device.OnPlatform(Font.OfSize(PrimaryFontName, 45), Font.SystemFontOfSize(45), Font.SystemFontOfSize(45));
				if (Device.Idiom == TargetIdiom.Phone) {
					quizQuestionFont = Device.OnPlatform (Font.OfSize (PrimaryFontName, 20), Font.SystemFontOfSize (20), Font.SystemFontOfSize (20));
				}
				return quizQuestionFont;
			}
		}

		/// <summary>
		/// Secondary family at 20 off phones and 11 on phones.
		/// </summary>
		public static Font SpeechBubble
		{
			get{
				Font speechBubbleFont = Device.OnPlatform(Font.OfSize(SecondaryFontName, 20), Font.SystemFontOfSize(20), Font.SystemFontOfSize(20));
				if (Device.Idiom == TargetIdiom.Phone) {
					speechBubbleFont = Device.OnPlatform (Font.OfSize (SecondaryFontName, 11), Font.SystemFontOfSize (11), Font.SystemFontOfSize (11));
				}
				return speechBubbleFont;
			}
		}

		/// <summary>
		/// Both branches yield size 20, so the idiom check doesn't change the result; it differs
		/// from SpeechBubble only on phones, 20 versus 11.
		/// </summary>
		public static Font SpeechBubblePhone
		{
			get{
				Font speechBubbleFont = Device.OnPlatform(Font.OfSize(SecondaryFontName, 20), Font.SystemFontOfSize(20), Font.SystemFontOfSize(20));
				if (Device.Idiom == TargetIdiom.Phone) {
					speechBubbleFont = Device.OnPlatform (Font.OfSize (SecondaryFontName, 20), Font.SystemFontOfSize (20), Font.SystemFontOfSize (20));
				}
				return speechBubbleFont;
			}
		}

		/// <summary>
		/// Secondary family at 45 off phones and 17 on phones.
		/// </summary>
		public static Font OilLampPoints
		{
			get{
				Font oilLampPointsFont = Device.OnPlatform(Font.OfSize(SecondaryFontName, 45), Font.SystemFontOfSize(45), Font.SystemFontOfSize(45));
				if (Device.Idiom == TargetIdiom.Phone) {
					oilLampPointsFont = Device.OnPlatform (Font.OfSize (SecondaryFontName, 17), Font.SystemFontOfSize (17), Font.SystemFontOfSize (17));
				}
				return oilLampPointsFont;
			}
		}

		/// <summary>
		/// Secondary family at 20 off phones, halved to 10 on phones.
		/// </summary>
		public static Font MysteryAdventureUnlocked
		{
			get{
				Font mysteryAdventureUnlockedFont = Device.OnPlatform(Font.OfSize(SecondaryFontName, 20), Font.SystemFontOfSize(20), Font.SystemFontOfSize(20));
				if (Device.Idiom == TargetIdiom.Phone) {
					mysteryAdventureUnlockedFont = Device.OnPlatform (Font.OfSize (SecondaryFontName, 10), Font.SystemFontOfSize (10), Font.SystemFontOfSize (10));
				}
				return mysteryAdventureUnlockedFont;
			}
		}

		/// <summary>
		/// Secondary family at 56 off phones and 24 on phones, the largest size in this class.
		/// </summary>
		public static Font BuyAdventuresHeader
		{
			get{
				Font buyAdventuresHeader = Device.OnPlatform(Font.OfSize(SecondaryFontName, 56), Font.SystemFontOfSize(56), Font.SystemFontOfSize(56));
				if (Device.Idiom == TargetIdiom.Phone) {
					buyAdventuresHeader = Device.OnPlatform (Font.OfSize (SecondaryFontName, 24), Font.SystemFontOfSize (24), Font.SystemFontOfSize (24));
				}
				return buyAdventuresHeader;
			}
		}

		/// <summary>
		/// Secondary family at 30 off phones and 14 on phones.
		/// </summary>
		public static Font BuyAdventuresDetail
		{
			get{
				Font buyAdventuresDetail = Device.OnPlatform(Font.OfSize(SecondaryFontName, 30), Font.SystemFontOfSize(30), Font.SystemFontOfSize(30));
				if (Device.Idiom == TargetIdiom.Phone) {
					buyAdventuresDetail = Device.OnPlatform (Font.OfSize (SecondaryFontName, 14), Font.SystemFontOfSize (14), Font.SystemFontOfSize (14));
				}
				return buyAdventuresDetail;
			}
		}
	}

	/// <summary>
	/// Each field resolves once to a .caf name on iOS, an .m4a name with the same base on Android,
	/// and a fixed marker string on Windows Phone. The values are bare file names with no directory
	/// part.
	/// </summary>
	public static class Sounds
	{
		public static readonly string DonkeyChooseAdventure = Device.OnPlatform("donkey1.caf", "donkey1.m4a", "<wp8notimplemented>");
		public static readonly string DonkeyFaithBeStrong = Device.OnPlatform("donkey2.caf", "donkey2.m4a", "<wp8notimplemented>");
		public static readonly string DonkeyHisWordLightPath = Device.OnPlatform("donkey3.caf", "donkey3.m4a", "<wp8notimplemented>");
		public static readonly string DonkeyOpenScroll = Device.OnPlatform("donkey4.caf", "donkey4.m4a", "<wp8notimplemented>");

		public static readonly string ShofarSound = Device.OnPlatform("shofarSound.caf", "shofarSound.m4a", "<wp8notimplemented>");
		public static readonly string OpenScrollSound = Device.OnPlatform("adventureScroll.caf", "adventureScroll.m4a", "<wp8notimplemented>");
		public static readonly string DiscoveryArkSound = Device.OnPlatform("discoveryArkSound.caf", "discoveryArkSound.m4a", "<wp8notimplemented>");
		public static readonly string StoryCoverPageSound = Device.OnPlatform("adventureCoverMusic.caf", "adventureCoverMusic.m4a", "<wp8notimplemented>");
		public static readonly string HomePageMusic = Device.OnPlatform("adventureMapsMusic.caf", "adventureMapsMusic.m4a", "<wp8notimplemented>");
		/// <summary>
		/// Resolves to the same file names as HomePageMusic.
		/// </summary>
		public static readonly string MapsPageMusic = Device.OnPlatform("adventureMapsMusic.caf", "adventureMapsMusic.m4a", "<wp8notimplemented>");
		public static readonly string AdventureTentMusic = Device.OnPlatform("adventureTentMusic.caf", "adventureTentMusic.m4a", "<wp8notimplemented>");
		public static readonly string HeartSound = Device.OnPlatform("heartSound.caf", "heartSound.m4a", "<wp8notimplemented>");
		public static readonly string QuizQuestionSound = Device.OnPlatform("enterSound.caf", "enterSound.m4a", "<wp8notimplemented>");
		public static readonly string QuizCongratsSound = Device.OnPlatform("quizCongratsSound.caf", "quizCongratsSound.m4a", "<wp8notimplemented>");
	}

	/// <summary>
	/// Blob storage settings; the account name matches the host prefix in StorageLocation.
	/// </summary>
	public static class Azure
	{
		public static readonly string StorageConnectionString = "DefaultEndpointsProtocol=http;AccountName=velbetro;AccountKey=<storage-account-key>";
		public static readonly string StorageLocation = "http://velbetro.blob.core.windows.net/";
		public static readonly string StorageAccountName = "velbetro";
		/// <summary>
		/// Read from the environment variable when this class initializes, with the literal after
		/// ?? used if the variable is unset. Later changes to the variable have no effect, because
		/// the field is readonly and set once.
		/// </summary>
		public static readonly string StorageAccessKey = Environment.GetEnvironmentVariable("VELBETRO_STORAGE_KEY") ?? "<storage-account-key>";
		/// <summary>
		/// Blob container names must be lowercase, which both of these are.
		/// </summary>
		public static readonly string StorageStoriesContainer = "stories";
		public static readonly string StorageStoriesAndroidContainer = "storiesandroid";
	}

	/// <summary>
	/// Relative paths with forward slashes; downloads and data are sibling folders under the same
	/// stories directory.
	/// </summary>
	public static class AppSettings
	{
		public static readonly string TempDownloadLocation = "stories/downloads";
		public static readonly string DataLocation = "stories/data";
	}

	#region App Menu

	/// <summary>
	/// Product id strings in reverse-domain form: one per story, plus one for all adventures
	/// together.
	/// </summary>
	public static class InAppPurchases
	{
		public static readonly string StoryFacingTheGiant 		   = "com.briletix.story.facingthegiant";
		public static readonly string StoryTheGreatFlood 		   = "com.briletix.story.thegreatflood";
		public static readonly string StoryEscapeFromEgypt         = "com.briletix.story.escapefromegypt";
		public static readonly string StoryBirthOfTheKing 		   = "com.briletix.story.birthoftheking";
		public static readonly string StoryShipwrecked     		   = "com.briletix.story.shipwrecked";
		public static readonly string StoryAllAdventures           = "com.briletix.story.buyalladventures";
	}

	/// <summary>
	/// Two more product id strings under the same story prefix.
	/// </summary>
	public static class InAppDonate
	{
		public static readonly string buyApp = "com.briletix.story.buyapp";
		public static readonly string buyThisApp = "com.briletix.story.buythisapp";
	}

	#endregion

	#region Extra

	/// <summary>
	/// Shared tracking and point constants.
	/// </summary>
	public static class Common
	{
		public static readonly string TrackingId = "<analytics-tracking-id>";
		/// <summary>
		/// Points for one story; MysteryAdventurePointsRequired, at 5000, is five times this value.
		/// </summary>
		public static readonly int OneStoryAdventurePoints = 1000;
		public static readonly int MysteryAdventurePointsRequired = 5000;
	}

	#endregion
}
