namespace VelbeTro.DroidNative
{
	/// <summary>
	/// Moves the story carousel one page; the spear buttons of a page call it.
	/// </summary>
	public interface IPageNavigation
	{
		void OnPageLeft();

		void OnPageRight();
	}
}
