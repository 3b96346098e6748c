// Puts a story on the blob server so the app can download it: packs the story folder (its Book.xml
// and files) into <Name>.zip, cuts it into parts and uploads them as stories/<Name>.zip.001, .002, ...
// Usage: dotnet run --project examples/PublishStory -- <story folder> [part size in bytes]
using System;
using System.IO;
using System.IO.Compression;
using VelbeTro;
using VelbeTro.Globals;

var folder = Path.GetFullPath(args[0]).TrimEnd('/');
var partSize = args.Length > 1 ? int.Parse(args[1]) : 100 * 1024;
var name = Path.GetFileName(folder);

var zip = new MemoryStream();
using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
	foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
		archive.CreateEntryFromFile(file, Path.GetRelativePath(folder, file));
var bytes = zip.ToArray();

var blobs = new AzureBlobFileSystem(Azure.StorageAccountName, Azure.StorageAccessKey);
var parts = (bytes.Length + partSize - 1) / partSize;
for (var part = 1; part <= parts; part++)
{
	var offset = (part - 1) * partSize;
	var blobName = String.Format("{0}.{1:000}", "stories/" + name + ".zip", part);
	blobs.FileWriteBytes(blobName, bytes.AsSpan(offset, Math.Min(partSize, bytes.Length - offset)).ToArray(), false);
	Console.WriteLine("uploaded " + blobName);
}
Console.WriteLine(name + ": " + bytes.Length + " bytes in " + parts + " parts");
