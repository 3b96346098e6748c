/*
 * A content page that shows only the image passed to its constructor.
 */
using Xamarin.Forms;
using XLabs.Platform.Services.Media;


namespace VelbeTro
{
        public class MapPage : ContentPage
        {
                public MapPage (Controls.SolvaNexImage image)
                {
                        Content = image;
                }
        }
}
