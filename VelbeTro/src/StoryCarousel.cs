/*
 * A view that holds a list of buy buttons and a bindable ReloadData flag, which defaults to false
 * and is read and written through the bindable property store.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using VelbeTro.Controls;


namespace VelbeTro
{
    public class StoryCarousel : View
    {
                public static readonly BindableProperty ReloadDataProperty  = BindableProperty.Create<StoryCarousel,bool>(p => p.ReloadData, false);

                public List<BuyButton> Buttons { get; set; }

		public StoryCarousel ()
		{


		}


		public bool ReloadData {
			get { return (bool)GetValue (ReloadDataProperty); }
			set { SetValue (ReloadDataProperty, value); }
		}
    }
}
