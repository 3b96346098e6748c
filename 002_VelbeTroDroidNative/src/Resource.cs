namespace VelbeTro.DroidNative
{
	/// <summary>
	/// Ids of the app's resources (the build tools generate this class from Resources/): the
	/// drawables the code names, and the embedded story's art, which is looked up by name.
	/// </summary>
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int activities_frame = 0x7f020000;
			public const int AndriodBuyStoriesBackgroundSquare = 0x7f020001;
			public const int AndroidBuyButtonGrayUp = 0x7f020002;
			public const int AndroidBuyButtonUp = 0x7f020003;
			public const int AndroidLibraryBackButton = 0x7f020004;
			public const int android_story_checkbox_normal = 0x7f020005;
			public const int android_story_checkbox_selected = 0x7f020006;
			public const int button_bg = 0x7f020007;
			public const int discovery_ark = 0x7f020008;
			public const int discovery_ark_textbox = 0x7f020009;
			public const int easel = 0x7f02000a;
			public const int gen_page_float3x2 = 0x7f02000b;
			public const int glow = 0x7f02000c;
			public const int heart200x205 = 0x7f02000d;
			public const int ic_HomeButton_page = 0x7f02000e;
			public const int ic_advTent_Button = 0x7f02000f;
			public const int ic_donkeyText = 0x7f020010;
			public const int ic_scroll = 0x7f020011;
			public const int ic_spear_back = 0x7f020012;
			public const int ic_spear_forward = 0x7f020013;
			public const int ic_speech_bubble = 0x7f020014;
			public const int right_spear = 0x7f020015;
			public const int scroll_close = 0x7f020016;
			public const int scroll_title = 0x7f020017;
			public const int speech_cartoon_12 = 0x7f020018;
			public const int tablet_bg_animated = 0x7f020019;
			public const int voice_mute = 0x7f02001a;
			public const int voice_on = 0x7f02001b;
			public const int quizbg = 0x7f02001c;
			public const int scrollpagebackground = 0x7f02001d;
			public const int postright = 0x7f02001e;
			public const int jonahcover = 0x7f02001f;
			public const int jonahgem = 0x7f020020;
			public const int jonah1 = 0x7f020021;
			public const int jonah2 = 0x7f020022;
			public const int jonah3 = 0x7f020023;
			public const int jonahscroll = 0x7f020024;
			public const int jonahfish = 0x7f020025;
			public const int nineveh = 0x7f020026;
			public const int skybackground = 0x7f020027;
			public const int woodbg = 0x7f020028;
			public const int swallowedbyafishscroll = 0x7f020029;
			public const int throwntothelionsscroll = 0x7f02002a;
			public const int savedbyadonkeyscroll = 0x7f02002b;
			public const int facingthegiantscroll = 0x7f02002c;
			public const int thegreatfloodscroll = 0x7f02002d;
			public const int birthofthekingscroll = 0x7f02002e;
			public const int escapefromegyptscroll = 0x7f02002f;
			public const int pathtofreedomscroll = 0x7f020030;
			public const int shipwreckedscroll = 0x7f020031;
			public const int postrightcomingsoon = 0x7f020032;
			public const int mysteryscroll = 0x7f020033;
			public const int shipwreckedmystery = 0x7f020034;
			public const int judah = 0x7f020035;
			public const int zebulun = 0x7f020036;
			public const int dan = 0x7f020037;
			public const int reuben = 0x7f020038;
		}
	}
}
