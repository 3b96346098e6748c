/*
 * Sets ShouldDispose on a label, and does nothing when the label is null.
 */
namespace VelbeTro.Controls
{
	public static class DILabelExtensions
	{
		public static void DisposeLabelIfNotNull(this DILabel item)
		{
			if (item != null) {
				item.ShouldDispose = true;
			}
		}
	}
}
