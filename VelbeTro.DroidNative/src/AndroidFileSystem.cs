/*
 * Implements IFileSystem over the app's private files directory. Every path passes through
 * GetRealPath, which joins it to FilesDir. Read methods call System.IO directly on that path.
 * Every write, append and copy destination goes through CreateFolderOf first, so missing parent
 * folders are created before the file is written.
 */
using System.IO;
using Android.App;
using VelbeTro.Abstraction;

namespace VelbeTro.DroidNative
{
	/// <summary>
	/// The app's private files folder; paths given to it are relative to that folder.
	/// </summary>
	public class AndroidFileSystem : IFileSystem
	{
		public bool IsAzure { get { return false; } }

		/// <summary>
		/// These return relative folder names, which callers pass back in so GetRealPath can
		/// resolve them.
		/// </summary>
		public string TempFilesPath { get { return "Temp"; } }

		public string StoriesPath { get { return "Stories"; } }

		public string GetRealPath(string filePath)
		{
			// For example, Stories/a.json becomes the files directory followed by /Stories/a.json.
			// If filePath is already rooted, Path.Combine returns it unchanged.
			return Path.Combine(Application.Context.FilesDir.AbsolutePath, filePath);
		}

		public void DirectoryCreate(string dirPath)
		{
			Directory.CreateDirectory(GetRealPath(dirPath));
		}

		public bool FileExists(string filePath)
		{
			return File.Exists(GetRealPath(filePath));
		}

		public void FileDelete(string filePath)
		{
			// File.Delete does not throw when the file is missing, but a missing parent directory
			// does make it throw.
			File.Delete(GetRealPath(filePath));
		}

		public string FileReadText(string filePath, bool isEncrypted = false)
		{
			return File.ReadAllText(GetRealPath(filePath));
		}

		public byte[] FileReadBytes(string filePath, bool isEncrypted = false)
		{
			return File.ReadAllBytes(GetRealPath(filePath));
		}

		public void FileReadStream(string filePath, Stream target, bool isEncrypted = false)
		{
			using (var source = File.OpenRead(GetRealPath(filePath)))
			{
				source.CopyTo(target);
			}
		}

		public void FileWriteText(string filePath, string contents, bool isEncrypted = false)
		{
			File.WriteAllText(CreateFolderOf(filePath), contents);
		}

		public void FileWriteBytes(string filePath, byte[] contents, bool isEncrypted = false)
		{
			File.WriteAllBytes(CreateFolderOf(filePath), contents);
		}

		public void FileWriteStream(string filePath, Stream contents, bool isEncrypted = false)
		{
			// File.Create truncates an existing file. CopyTo reads contents from its current
			// position to its end.
			using (var target = File.Create(CreateFolderOf(filePath)))
			{
				contents.CopyTo(target);
			}
		}

		public void AppendFileBytes(string filePath, byte[] contents, bool isEncrypted = false)
		{
			// FileMode.Append creates the file when it is missing, and otherwise writes after the
			// existing bytes.
			using (var target = new FileStream(CreateFolderOf(filePath), FileMode.Append))
			{
				target.Write(contents, 0, contents.Length);
			}
		}

		public void FileCopy(string fromFilePath, string toFilePath)
		{
			// The destination is overwritten and its folder is created first; the source must
			// already exist.
			File.Copy(GetRealPath(fromFilePath), CreateFolderOf(toFilePath), true);
		}

		/// <summary>
		/// Returns the full path after making sure its parent directory exists. CreateDirectory
		/// does nothing when the directory already exists.
		/// </summary>
		string CreateFolderOf(string filePath)
		{
			var path = GetRealPath(filePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}
	}
}
