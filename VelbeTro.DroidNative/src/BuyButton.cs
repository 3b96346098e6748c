using System;
using Android.App;
using Android.Content;
using Android.Widget;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// A button that buys a story (or all of them) once a grown-up has passed the parental gate.
	/// </summary>
	public class BuyButton : SolvaNexNativeImage
	{
		static readonly Random random = new Random();

		public BuyButton(Context context) : base(context)
		{
		}

		public Story Story { get; set; }

		public string ImageName { get; set; }

		/// <summary>
		/// Runs only when the parental gate is answered right; set it before ShowParentalGate.
		/// </summary>
		public Action BuyProduct { get; set; }

		/// <summary>
		/// Asks a sum a child is unlikely to know; only the right answer calls BuyProduct.
		/// </summary>
		public void ShowParentalGate()
		{
			int first = random.Next(6, 10);
			int second = random.Next(6, 10);
			var answer = new EditText(Context);
			new AlertDialog.Builder(Context)
				.SetTitle("Ask a grown-up")
				.SetMessage(string.Format("What is {0} x {1}?", first, second))
				.SetView(answer)
				.SetPositiveButton("OK", (sender, e) => {
					if (answer.Text != null && answer.Text.Trim() == (first * second).ToString() && BuyProduct != null)
					{
						BuyProduct();
					}
				})
				.SetNegativeButton("Cancel", (sender, e) => { })
				.Show();
		}
	}
}
