// Stands in for the phone's app storage (the platform IFileSystem): plain files in one folder on disk.
using System.IO;
using VelbeTro.Abstraction;

namespace FormsHost
{
	/// <summary>The app's files under one root folder; relative paths are taken from the root.</summary>
	public class PhoneStorage : IFileSystem
	{
		readonly string root;

		public PhoneStorage(string root)
		{
			this.root = Path.GetFullPath(root);
			Directory.CreateDirectory(TempFilesPath);
			Directory.CreateDirectory(StoriesPath);
		}

		public bool IsAzure => false;

		public string TempFilesPath => Path.Combine(root, "tmp");

		public string StoriesPath => Path.Combine(root, "stories");

		public string GetRealPath(string filePath)
		{
			return Path.Combine(root, filePath);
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
			using (var file = File.OpenRead(GetRealPath(filePath)))
				file.CopyTo(target);
		}

		public void FileWriteText(string filePath, string contents, bool isEncrypted = false)
		{
			File.WriteAllText(GetRealPath(filePath), contents);
		}

		public void FileWriteBytes(string filePath, byte[] contents, bool isEncrypted = false)
		{
			File.WriteAllBytes(GetRealPath(filePath), contents);
		}

		public void FileWriteStream(string filePath, Stream contents, bool isEncrypted = false)
		{
			using (var file = File.Create(GetRealPath(filePath)))
				contents.CopyTo(file);
		}

		public void AppendFileBytes(string filePath, byte[] contents, bool isEncrypted = false)
		{
			using (var file = new FileStream(GetRealPath(filePath), FileMode.Append))
				file.Write(contents, 0, contents.Length);
		}

		public void FileCopy(string fromFilePath, string toFilePath)
		{
			File.Copy(GetRealPath(fromFilePath), GetRealPath(toFilePath), true);
		}
	}
}
