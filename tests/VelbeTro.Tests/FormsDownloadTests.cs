/*
 * Publishes a three-part story zip to blob storage and drives the console phone's stories page to
 * download it, recording every Text change of the page's progress label. PublishBook builds the
 * zip in memory and splits it, Start opens a phone and hooks the label, and TapLions taps the
 * story, answers any gate and polls until the label reports Done! or a Failed! text. The tests
 * then compare the recorded label texts, the saved StoryDownload and the page that opens, for a
 * first download, resumes, a missing part and a nonzero gem.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using FormsHost;
using VelbeTro.Globals;
using Xamarin.Forms;
using Xunit;

namespace VelbeTro.Tests
{
	/// <summary>
	/// The download job on the console phone against Azurite: ThrownToTheLions (Babylon, 3 parts)
	/// is published as stories/ThrownToTheLions.zip.001..003 and tapped on the stories page.
	/// </summary>
	public class FormsDownloadTests
	{
		/// <summary>
		/// Part numbers are padded to three digits, e.g. part 1 becomes
		/// stories/ThrownToTheLions.zip.001.
		/// </summary>
		const string Part = "stories/ThrownToTheLions.zip.{0:000}";
		readonly AzureBlobFileSystem blobs = new AzureBlobFileSystem(Azure.StorageAccountName, Azure.StorageAccessKey);
		/// <summary>
		/// parts keeps the published bytes so a test can place one on the phone itself; texts
		/// collects every progress label text in order.
		/// </summary>
		readonly List<byte[]> parts = new List<byte[]>();
		readonly List<string> texts = new List<string>();
		Phone phone;

		public FormsDownloadTests()
		{
			// Every test starts with a book whose Gem is 0, and a test can republish with another
			// value.
			PublishBook(0);
		}

		/// <summary>Publishes the story's zip (a Book.xml with the given gem and its cover) in 3 parts.</summary>
		void PublishBook(int gem)
		{
			parts.Clear();
			var zip = new MemoryStream();
			// leaveOpen is true so the MemoryStream can still be read after disposing the archive,
			// which writes the zip's central directory.
			using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			{
				using (var book = new StreamWriter(archive.CreateEntry("Book.xml").Open()))
					book.Write("<Book Title=\"Thrown to the Lions\" CoverImage=\"lionsCover.jpg\" Gem=\"" + gem + "\"><BookPages /></Book>");
				// The cover entry is written with no bytes.
				archive.CreateEntry("lionsCover.jpg").Open().Dispose();
			}
			var bytes = zip.ToArray();
			// Each part is a third of the zip plus one byte, so three parts cover all of it; e.g.
			// 301 bytes give a size of 101 and parts of 101, 101 and 99 bytes.
			var size = bytes.Length / 3 + 1;
			for (var i = 0; i < 3; i++)
			{
				parts.Add(bytes.Skip(i * size).Take(size).ToArray());
				Publish(i + 1, parts[i]);
			}
		}

		/// <summary>Starts the phone on the data folder and goes to the Babylon stories.</summary>
		void Start(string data = null)
		{
			phone = new Phone(data ?? Directory.CreateTempSubdirectory().FullName);
			// The phone waits on its start page before the Babylon image is tapped.
			phone.Run("wait 4");
			phone.Run("tap BabelEnterImage");
			// The label is fetched again inside the handler, so texts records its value after each
			// change.
			Label().PropertyChanged += (s, e) => { if (e.PropertyName == "Text") texts.Add(Label().Text); };
		}

		void Publish(int part, byte[] bytes)
		{
			blobs.FileWriteBytes(String.Format(Part, part), bytes, false);
		}

		Label Label()
		{
			// DownloadProgressLabel is a non-public instance field, so it is read by reflection
			// from the top page of the navigation stack.
			return (Label)typeof(BaseStoriesPage).GetField("DownloadProgressLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(phone.Navigation.Top);
		}

		/// <summary>Answers the gate question in the printed text.</summary>
		static string Answer(string printed)
		{
			// The gate text here is lower case, e.g. "what is 6 x 4" gives "answer 24".
			var gate = Regex.Match(printed, @"what is (\d+) x (\d+)");
			return "answer " + int.Parse(gate.Groups[1].Value) * int.Parse(gate.Groups[2].Value);
		}

		/// <summary>Taps the story (answering the gate when asked) and waits until the download ends.</summary>
		string TapLions()
		{
			var printed = phone.Run("tap BuyButtons[1]");
			// The gate shows only when the story is not yet recorded, so its question is answered
			// only when printed.
			if (printed.Contains("gate:"))
				printed += phone.Run(Answer(printed));
			// Polls at most 100 waits of 0.1 s for a final text; the wait and screen after it
			// capture the page opened once the download ends.
			for (var i = 0; i < 100 && !texts.Any(t => t == "Done!" || t.EndsWith("Failed!")); i++)
				phone.Run("wait 0.1");
			return printed + phone.Run("wait 0.5") + phone.Run("screen");
		}

		StoryDownload Saved => UserSettings.SharedInstance.StoryDownloads.Single(s => s.Name == "ThrownToTheLions");

		[Fact]
		public void GatedDownloadClimbsToDoneOpensTheCoverThenOpensFromDiskWithoutTheGate()
		{
			Start();
			var printed = TapLions();
			Assert.Contains("gate: right answer", printed);
			Assert.Equal(new[] { "Downloading... 33.33%", "Downloading... 66.67%", "Downloading... 100.00%", "Extracting...", "Done!" }, texts);
			Assert.Contains("== StoryCarouselPage > StoryCoverPage ==", printed);
			Assert.EndsWith("stories/ThrownToTheLions/lionsCover.jpg", printed.Split('\n').First(l => l.Contains("PageImage")).Trim());

			phone.Run("tap BackButton");
			printed = phone.Run("tap BuyButtons[1]") + phone.Run("screen");
			Assert.DoesNotContain("gate:", printed);
			Assert.Contains("== StoryCarouselPage > StoryCoverPage ==", printed);
		}

		[Fact]
		public void ResumeAfterASavedPartFetchesOnlyTheRest()
		{
			Start();
			// Records part 1 as done and puts its bytes in the temp zip, as an interrupted
			// download would leave them.
			UserSettings.SharedInstance.StoryDownloads.Add(new StoryDownload { Name = "ThrownToTheLions", DownloadParts = 3, LastCompletedDownloadPart = 1 });
			phone.Storage.FileWriteBytes(phone.Storage.TempFilesPath + "/ThrownToTheLions.zip", parts[0]);
			// Part 1 on the server is overwritten with three bytes, so the cover can only open if
			// the saved copy of part 1 is used.
			Publish(1, new byte[] { 1, 2, 3 });
			TapResumesAt("Downloading... 66.67%");
		}

		/// <summary>A tap on the recorded story skips the gate, fetches from the part after the saved one and opens the cover.</summary>
		void TapResumesAt(string firstPercent)
		{
			texts.Clear();
			var printed = TapLions();
			Assert.DoesNotContain("gate:", printed);
			// The first percentage shows which part came first: 66.67% means part 2 of 3 and
			// 33.33% means part 1.
			Assert.Equal(firstPercent, texts.First(t => t.Contains("%")));
			Assert.Contains("== StoryCarouselPage > StoryCoverPage ==", printed);
		}

		[Fact]
		public void WithTheServerStoppedReceivingFailedShowsTheOverlayHidesAndALaterTapResumes()
		{
			var data = Directory.CreateTempSubdirectory().FullName;
			// The phone runs in its own process on the data folder, so its settings stay on disk
			// for the in-process phone started afterwards.
			var start = new ProcessStartInfo("dotnet", typeof(Phone).Assembly.Location + " --data " + data) { RedirectStandardInput = true, RedirectStandardOutput = true };
			// Storage points at port 1 on the local host, where the test expects no server to
			// answer.
			start.Environment["VELBETRO_STORAGE_LOCATION"] = "http://127.0.0.1:1/velbetro/";
			using (var host = Process.Start(start))
			{
				// Runs commands on the phone's console; the echo of an empty line ends their output.
				Func<string[], string> run = commands =>
				{
					host.StandardInput.WriteLine(String.Join("\n", commands) + "\n");
					var text = new StringWriter();
					// The prompt line "> " marks the end of the output for the commands sent.
					for (var line = host.StandardOutput.ReadLine(); line != "> "; line = host.StandardOutput.ReadLine())
						text.WriteLine(line);
					return text.ToString();
				};
				// The inner call runs up to the gate, and its printed question is answered in a
				// second call.
				run(new[] { Answer(run(new[] { "wait 4", "tap BabelEnterImage", "tap BuyButtons[1]" })) });
				var screen = "";
				// Polls at most 120 times, half a second each, for the failure text.
				for (var i = 0; i < 120 && !screen.Contains("Receiving Failed!"); i++)
					screen = run(new[] { "wait 0.5", "screen" });
				Assert.Contains("Label DownloadProgressLabel Receiving Failed!", screen);
				// Two seconds after the failure the overlay must be gone.
				Assert.DoesNotContain("DownloadOverlayBox", run(new[] { "wait 2", "screen" }));
				host.StandardInput.WriteLine("quit");
			}

			// A new phone on the same data folder must skip the gate and start at part 1 with
			// 33.33%.
			Start(data);
			TapResumesAt("Downloading... 33.33%");
		}

		[Fact]
		public void AMissingPartEndsTheDownloadAsCompleteAndExtractingFails()
		{
			Start();
			// With part 3 deleted the label never reaches 100%, yet the saved record counts the
			// download complete and the extraction not.
			blobs.FileDelete(String.Format(Part, 3));
			TapLions();
			Assert.Equal(new[] { "Downloading... 33.33%", "Downloading... 66.67%", "Extracting...", "Extracting Failed!" }, texts);
			Assert.True(Saved.DownloadComplete);
			Assert.False(Saved.ExtractionComplete);
		}

		[Fact]
		public void ABookWithAGemOutsideTheFiveNamedStoriesOpensTheGemstonePage()
		{
			// Gem 1 replaces the constructor's 0 before the phone starts.
			PublishBook(1);
			Start();
			Assert.Contains("== StoryGemstoneAdventurePage ==", TapLions());
		}
	}
}
