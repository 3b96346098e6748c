/*
 * Declares file operations behind one interface: existence checks, deletion, copying, directory
 * creation, and text, byte or stream reads and writes. Every read, write and append member takes
 * an isEncrypted flag that defaults to false, so callers that omit it pass false. It also exposes
 * two base path strings and a path-resolving method.
 */
using System.IO;

namespace VelbeTro.Abstraction
{
	public interface IFileSystem
	{
		bool IsAzure { get; }

		string TempFilesPath { get; }

		string StoriesPath { get; }

		void DirectoryCreate(string dirPath);

		bool FileExists(string filePath);

		void FileDelete(string filePath);

		string FileReadText(string filePath, bool isEncrypted = false);

		byte[] FileReadBytes(string filePath, bool isEncrypted = false);

		void FileReadStream(string filePath, Stream target, bool isEncrypted = false);

		void FileWriteText(string filePath, string contents, bool isEncrypted = false);

		void FileWriteBytes(string filePath, byte[] contents, bool isEncrypted = false);

		void FileWriteStream(string filePath, Stream contents, bool isEncrypted = false);

		void AppendFileBytes(string filePath, byte[] contents, bool isEncrypted = false);

		void FileCopy(string fromFilePath, string toFilePath);

		string GetRealPath(string filePath);
	}
}
