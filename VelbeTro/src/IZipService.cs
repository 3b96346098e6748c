/*
 * Declares a single method that extracts a zip file into a destination path.
 */
namespace VelbeTro
{
	public interface IZipService
	{
		void ExtractTo (string zipFile, string destinationPath);
	}
}
