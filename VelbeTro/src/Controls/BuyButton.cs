using System;
using Xamarin.Forms;
using VelbeTro.Globals;

namespace VelbeTro.Controls
{
/// <summary>
/// Its own ShouldDisposeImage hides the base one through a separate property, so setting it on a
/// BuyButton variable differs from setting it on a SolvaNexImage reference.
/// </summary>
public class BuyButton : SolvaNexImage
{
	public static readonly BindableProperty ShouldDisposeImageProperty = BindableProperty.Create<SolvaNexImage, bool>(p => p.ShouldDisposeImage, false);

	public BuyButton ()
	{
	}

	public Story Story { get; set;}
	/// <summary>
	/// Hides the base ShowParentalGate; BuyThisAppPage calls it through a BuyButton-typed field.
	/// </summary>
	public Action ShowParentalGate { get; set;}
	public Action BuyProduct{ get; set;}

	public new string ImageName { get; set; }

	public new bool ShouldDisposeImage
		{
			get { return (bool)GetValue(ShouldDisposeImageProperty); }
			set { SetValue(ShouldDisposeImageProperty, value); }
		}
	}
}
