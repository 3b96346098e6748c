/*
 * Builds the Xamarin.Forms credits page in its constructor on a full-page AbsoluteLayout, placing
 * every child by proportional bounds. The constructor then wires two taps: buy pushes
 * BuyThisAppPage modally, and back pushes a new AdventureTentPage modally instead of popping. Both
 * pass this page as PreviousPage.
 */
using Xamarin.Forms;
using VelbeTro.Controls;
using VelbeTro.Globals;

namespace VelbeTro
{
	/// <summary>
	/// Credits, opened from the adventure tent; leads on to the page that buys the app.
	/// </summary>
	public class Credits : BasePage
	{
		protected AbsoluteLayout MainLayout;
		private SolvaNexImage BackgroundImage;
		private Label CreditsLabel;
		private SolvaNexImage BuyThisAppButton;
		private SolvaNexImage BackButton;

		public Credits()
		{
			MainLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Fill };

			BackgroundImage = new SolvaNexImage
			{
				Source = ImageSource.FromFile("credits.jpg"),
				Aspect = Aspect.Fill
			};
			// AbsoluteLayoutFlags.All makes x, y, width and height proportional. A proportional x
			// or y is a fraction of the space left after the size, so 0 aligns to the start edge
			// and 1 to the end edge.
			AbsoluteLayout.SetLayoutFlags(BackgroundImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(BackgroundImage, new Rectangle(0, 0, 1, 1));
			MainLayout.Children.Add(BackgroundImage);

			CreditsLabel = new Label
			{
				TextColor = Colors.White,
				XAlign = TextAlignment.Center,
				Font = Fonts.PrimaryFontRegular,
				Text = "VelbeTro\nBible adventures for children"
			};
			AbsoluteLayout.SetLayoutFlags(CreditsLabel, AbsoluteLayoutFlags.All);
			// The label is centred horizontally at 80% width, and its top sits at 0.3 × (1 − 0.4)
			// = 18% of the height.
			AbsoluteLayout.SetLayoutBounds(CreditsLabel, new Rectangle(0.5, 0.3, 0.8, 0.4));
			MainLayout.Children.Add(CreditsLabel);

			BuyThisAppButton = new SolvaNexImage
			{
				Source = ImageSource.FromFile("buyThisApp.png"),
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutFlags(BuyThisAppButton, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(BuyThisAppButton, new Rectangle(0.5, 0.85, 0.3, 0.15));
			MainLayout.Children.Add(BuyThisAppButton);

			BackButton = new SolvaNexImage
			{
				Source = ImageSource.FromFile("backButton.png"),
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutFlags(BackButton, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(BackButton, new Rectangle(0.01, 0.99, 0.15, 0.15));
			// Near the bottom-left corner, the top is 0.99 × (1 − 0.15) ≈ 84% and the left is 0.01
			// × 0.85 ≈ 0.85%.
			MainLayout.Children.Add(BackButton);

			Content = MainLayout;

			BuyThisAppButton.Tapped = () => Navigation.PushModalAsync(new BuyThisAppPage { PreviousPage = this });
			// Back creates a new tent page on the modal stack instead of returning to an earlier
			// one.
			BackButton.Tapped = () => Navigation.PushModalAsync(new AdventureTentPage { PreviousPage = this });
		}
	}
}
