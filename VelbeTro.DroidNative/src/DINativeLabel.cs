using Android.Content;
using Android.Widget;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// The native counterpart of the shared part's DILabel: a plain text view.
	/// </summary>
	public class DINativeLabel : TextView
	{
		public DINativeLabel(Context context) : base(context)
		{
		}
	}
}
