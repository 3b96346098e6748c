/*
 * A view that holds a list of image buttons and two bindable flags, NavRight and NavLeft. Both
 * flags default to false and are read and written through the bindable property store.
 * NotifyMapSelected runs the Tapped action of the button at the given index.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using VelbeTro.Controls;

namespace VelbeTro
{
    public class NavCarousel : View
    {
        public static readonly BindableProperty NavRightProperty  = BindableProperty.Create<NavCarousel,bool>(p => p.NavRight, false);

        public static readonly BindableProperty NavLeftProperty  = BindableProperty.Create<NavCarousel,bool>(p => p.NavLeft, false);


        public List<SolvaNexImage> Buttons { get; set; }

    
        public NavCarousel ()
        {

        }
        
        public void NotifyMapSelected (int selectedIndex)
        {

            // An index outside the list is caught and ignored, and a button with no Tapped action
            // is skipped, so a bad selection does nothing.
            try
            {
                if (this.Buttons[selectedIndex].Tapped != null)
                {
                    this.Buttons[selectedIndex].Tapped();
                }
            }
            catch (ArgumentOutOfRangeException)
            {

                
            }
            


        }

        public bool NavRight {
            get { return (bool)GetValue (NavRightProperty); }
            set { SetValue (NavRightProperty, value); }
        }

        public bool NavLeft {
            get { return (bool)GetValue (NavLeftProperty); }
            set { SetValue (NavLeftProperty, value); }
        }
    }
}
