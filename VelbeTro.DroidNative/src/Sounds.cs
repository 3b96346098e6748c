namespace VelbeTro.DroidNative
{
	/// <summary>
	/// The Android (.m4a) names of the sounds in the shared part's Globals.Sounds, which picks them
	/// through the Forms platform.
	/// </summary>
	public static class Sounds
	{
		public static readonly string DonkeyFaithBeStrong = "donkey2.m4a";
		public static readonly string DonkeyOpenScroll = "donkey4.m4a";
		public static readonly string ShofarSound = "shofarSound.m4a";
		public static readonly string OpenScrollSound = "adventureScroll.m4a";
		public static readonly string DiscoveryArkSound = "discoveryArkSound.m4a";
		public static readonly string StoryCoverPageSound = "adventureCoverMusic.m4a";
		public static readonly string HeartSound = "heartSound.m4a";
		public static readonly string DonkeyChooseAdventure = "donkey1.m4a";
		public static readonly string HomePageMusic = "adventureMapsMusic.m4a";
		public static readonly string AdventureTentMusic = "adventureTentMusic.m4a";
		public static readonly string QuizQuestionSound = "enterSound.m4a";
	}
}
