// Stands in for the phone's start of the Forms part: runs App on the console phone (see Phone).
using System;
using System.IO;
using System.Linq;
using VelbeTro;

namespace FormsHost
{
	public static class Program
	{
		/// <summary>
		/// `--data DIR` is the app's storage folder; `--catalogue id=price,...` the store's products
		/// (none by default); commands come on standard input.
		/// </summary>
		public static void Main(string[] args)
		{
			var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".velbetro");
			var at = Array.IndexOf(args, "--data");
			if (at >= 0 && at + 1 < args.Length)
				data = args[at + 1];

			Product[] catalogue = null;
			at = Array.IndexOf(args, "--catalogue");
			if (at >= 0 && at + 1 < args.Length)
				catalogue = args[at + 1].Split(',').Select(item => item.Split('='))
					.Select(pair => new Product { Id = pair[0], FormattedPrice = pair[1] }).ToArray();

			var phone = new Phone(data, catalogue, Console.Out);
			phone.Run("screen");
			string line;
			while (!phone.HasQuit && (line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				phone.Run(line);
			}
		}
	}
}
