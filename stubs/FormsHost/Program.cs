// Stands in for the phone's start of the Forms part: runs App on the console phone (see Phone).
using System;
using System.IO;

namespace FormsHost
{
	public static class Program
	{
		/// <summary>`--data DIR` is the app's storage folder; commands come on standard input.</summary>
		public static void Main(string[] args)
		{
			var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".velbetro");
			var at = Array.IndexOf(args, "--data");
			if (at >= 0 && at + 1 < args.Length)
				data = args[at + 1];

			var phone = new Phone(data, null, Console.Out);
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
