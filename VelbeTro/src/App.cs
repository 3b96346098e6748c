/*
 * Xamarin.Forms application that starts on the Splash page.
 */
using Xamarin.Forms;

namespace VelbeTro
{
	public class App : Application
	{
		public App()
		{
			MainPage = new Splash();
		}
	}
}
