/*
 * Implements the IFileSystem contract over Azure blob storage: the first folder of each path picks
 * one of two blob containers, and the rest of the path is the blob name. The constructor builds
 * the client, which is held in a static field so each new instance replaces it, and creates both
 * containers if they are absent. Every file operation then resolves its blob through GetBlob.
 * Reads return a whole blob, either as a byte array assembled from ranged downloads or written
 * into a caller's stream, and writes upload a whole blob. Several members, including the text
 * reads and writes, throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using VelbeTro.Abstraction;

namespace VelbeTro
{
    public class AzureBlobFileSystem : IFileSystem
    {
        /// <summary>
        /// Keyed by root folder name, and the same strings are the container names, so GetBlob can
        /// index this map by the first segment of a path.
        /// </summary>
        private readonly Dictionary<string, CloudBlobContainer> _blobContainers;
        private static CloudBlobClient BlobClient;
        private CloudStorageAccount StorageAccount { get; set; }
        public AzureBlobFileSystem(string accountName, string accessKey)
        {
            var credentials = new StorageCredentials(accountName, accessKey);
            var location = Environment.GetEnvironmentVariable("VELBETRO_STORAGE_LOCATION");
            // Without VELBETRO_STORAGE_LOCATION the account uses the default endpoints over HTTPS.
            // With it, the variable's URI becomes the blob endpoint, and the queue, table and file
            // endpoints are left null.
            BlobClient = (location == null ? new CloudStorageAccount(credentials, true) : new CloudStorageAccount(credentials, new Uri(location), null, null, null)).CreateCloudBlobClient();

            _blobContainers = new Dictionary<string, CloudBlobContainer>()
                                  {
                                      {StoriesPath, BlobClient.GetContainerReference(StoriesPath)},
                                      {AndroidStoriesPath, BlobClient.GetContainerReference(AndroidStoriesPath)}
                                  };

            // Each CreateIfNotExists is a call to the service, so constructing this class needs
            // network access and valid credentials before any file operation can run.
            foreach (string containerKey in _blobContainers.Keys)
            {
                _blobContainers[containerKey].CreateIfNotExists();
            }
        }
        public bool IsAzure { get { return true; } }

        public string StoriesPath { get { return "stories"; } }
        public string AndroidStoriesPath { get { return "storiesandroid"; } }

        // Directories do not exist in cloud storage - no need to create them
        public void DirectoryCreate(string dirPath)
        {
        }

        public void DirectoryDelete(string dirPath)
        {
            throw new NotImplementedException();
        }

        public void DirectoryZip(string dirPath, string zipFilePath)
        {
             throw new NotImplementedException();
        }

        /// <summary>
        /// Strips the leading root folder to form the blob name, for example "stories/book1/part2"
        /// gives container "stories" and blob "book1/part2". An empty remainder makes Substring throw.
        /// </summary>
        private CloudBlockBlob GetBlob(string filePath)
        {
            // The root folder must be "stories" or "storiesandroid"; any other value makes the
            // dictionary indexer below throw KeyNotFoundException.
            string rootFolder = Utils.GetRootFolder(filePath);
            string blobName = filePath.Substring(rootFolder.Length);
            // Only one leading slash is removed, so a remainder of "/a/b" becomes the blob name
            // "a/b".
            if (blobName.Substring(0, 1).Equals("/"))
            {
                blobName = blobName.Substring(1, blobName.Length - 1);
            }
            return _blobContainers[rootFolder].GetBlockBlobReference(blobName);
        }

        public bool FileExists(string filePath)
        {
            // Exists makes a request to the service, and a path with an unknown root throws
            // instead of returning false.
            return GetBlob(filePath).Exists();
        }

        public void FileDelete(string filePath)
        {
            // DeleteIfExists makes deleting a missing blob a no-op rather than an error.
            GetBlob(filePath).DeleteIfExists();
        }

        public byte[] FileReadBytes(string filePath, bool isEncrypted)
        {
            try
            {
                BlobRequestOptions options = new BlobRequestOptions();
                options.ServerTimeout = new TimeSpan(0, 25, 0);
                options.MaximumExecutionTime = TimeSpan.FromMinutes(25);
                options.RetryPolicy = new Microsoft.WindowsAzure.Storage.RetryPolicies.ExponentialRetry(TimeSpan.FromSeconds(3), 3);

                CloudBlockBlob blob = GetBlob(filePath);
                // FetchAttributes loads the blob's properties from the service; without it
                // Properties.Length would not hold the real size, and the buffer below would be
                // sized wrongly.
                blob.FetchAttributes();

                // prevent error: "Requests for blobs greater than 64MB must be made in at least two calls"
                long blobRangeSize = 10240;

                Int64 blobRemainingLength = blob.Properties.Length;
                Int64 currentPosition = 0;

                //Create array to hold the complete blob
                Byte[] returnBytes = new byte[blob.Properties.Length];

                //Download blob in chunks
                do
                {
                    // Each pass reads at most 10240 bytes, so a 25000-byte blob comes in three
                    // ranges of 10240, 10240 and 4520 bytes at offsets 0, 10240 and 20480. The
                    // do-while runs its body at least once, even for a zero-length blob.
                    var rangeLength = Math.Min(blobRangeSize, blobRemainingLength);
                    byte[] blobContents = new byte[rangeLength];
                    using (MemoryStream ms = new MemoryStream())
                    {
                        blob.DownloadRangeToStream(ms, currentPosition, rangeLength);
                        // The download leaves the stream positioned at its end, so it is rewound
                        // before Read copies the range out.
                        ms.Position = 0;
                        ms.Read(blobContents, 0, blobContents.Length);
                        for (int i = 0; i < rangeLength; i++) // copy the range into the full byte array
                        {
                            returnBytes[currentPosition + i] = blobContents[i];
                        }
                    }
                    // Both counters move by the same amount, which keeps currentPosition plus
                    // blobRemainingLength equal to the blob length.
                    currentPosition += rangeLength;
                    blobRemainingLength -= rangeLength;
                }
                while (blobRemainingLength > 0);
                return returnBytes;
            }
            catch (Exception ex)
            {
                // add the filePath to the exception data
                ex.Data.Add("filePath", filePath);
                // A bare throw rethrows the original exception with its stack trace, now carrying
                // the path in Data.
                throw;
            }
        }

        public void FileReadStream(string filePath, Stream target, bool isEncrypted)
        {
            try
            {
                var options = new BlobRequestOptions { ServerTimeout = new TimeSpan(0, 25, 0) };
                // Writes the whole blob into target at target's current position; this method
                // neither rewinds nor disposes target.
                GetBlob(filePath).DownloadToStream(target, null, options);
            }
            catch (Exception ex)
            {
                // add the filePath to the exception data
                ex.Data.Add("filePath", filePath);
                throw;
            }
        }

        public void FileWriteBytes(string filePath, byte[] contents, bool isEncrypted)
        {
            CloudBlockBlob blob = GetBlob(filePath);
            // The MemoryStream starts at position zero, so the whole array is uploaded, and it is
            // disposed once the upload returns.
            using (var stream = new MemoryStream(contents))
                blob.UploadFromStream(stream, null, new BlobRequestOptions { ServerTimeout = TimeSpan.FromMinutes(3)});
        }

        public void FileWriteStream(string filePath, Stream contents, bool isEncrypted)
        {
            // The caller keeps ownership of contents, which is not disposed here.
            GetBlob(filePath).UploadFromStream(contents);
        }

        public void FileCopy(string fromFilePath, string toFilePath)
        {
            CloudBlockBlob sourceBlob = GetBlob(fromFilePath);
            // StartCopy only begins a server-side copy, so the destination may still be pending
            // when this returns.
            GetBlob(toFilePath).StartCopy(sourceBlob, null, null);
        }

        public string FileReadText(string filePath, bool isEncrypted)
        {
            throw new NotImplementedException();
        }

        public void FileWriteText(string filePath, string contents, bool isEncrypted)
        {
            throw new NotImplementedException();
        }

        public void AppendFileBytes(string filePath, byte[] contents, bool isEncrypted)
        {
            throw new NotImplementedException();
        }

        public string GetRealPath(string filePath)
        {
            throw new NotImplementedException();
        }

        public string TempFilesPath
        {
            get { throw new NotImplementedException(); }
        }
    }
}
