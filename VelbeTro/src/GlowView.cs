/*
 * Extends the Forms Image with a bindable ShouldDisposeImage flag, false by default and kept in
 * the bindable property store; the extension method sets the flag on a view and does nothing for
 * null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeTro
{
    public class GlowView : Image
    {
        public static readonly BindableProperty ShouldDisposeImageProperty  = BindableProperty.Create<GlowView,bool>(p => p.ShouldDisposeImage, false);

                public GlowView ()
                {


                }


                public bool ShouldDisposeImage {
                        get { return (bool)GetValue (ShouldDisposeImageProperty); }
                        set { SetValue (ShouldDisposeImageProperty, value); }
                }
    }

    public static class GlowViewExtensions
    {
         public static void DisposeImageIfNotNull (this GlowView item)
         {
             if (item != null)
             {
                 item.ShouldDisposeImage = true;
             }
         }

    }
}
