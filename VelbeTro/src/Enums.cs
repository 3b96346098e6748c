/*
 * Enumerations for page load direction, page kinds, story groups and text scroll widths. Their
 * underlying values start at zero and follow declaration order.
 */
namespace VelbeTro
{
	public enum PageLoadingFromDirection{
		Forward,
		Back,
	}

	public enum PageType
	{
		Cover,
		Story,
		Scroll,
		Final,
		Quiz,
		Heart
	}

	public enum StoryGroupItem
	{
		Babylon,
		BibleHeroes,
		NoahsArk,
		Jerusalem,
		TheChurch,
		Egypt,
		Rome
	}

	public enum TextScrollWidth
	{
		Regular,
		Wide
	}
}
