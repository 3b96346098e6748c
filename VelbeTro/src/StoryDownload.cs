/*
 * Plain record of one story's download: its part count, the last part finished, pause, extraction
 * and cleanup flags, and start and end times. These records are held in
 * UserSettings.StoryDownloads.
 */
namespace VelbeTro
{
    using System;

    using Xamarin.Forms;

    #region Story Downloads

    public class StoryDownload
    {
        public string Name { get; set; }

        public bool DownloadComplete { get; set; }

        public bool ExtractionComplete { get; set; }

        public bool TempDownloadDeleted { get; set; }

        public int DownloadParts { get; set; }

        public int LastCompletedDownloadPart { get; set; }

        public bool DownloadPaused { get; set; }

        public DateTime DownloadStarted { get; set; }

        public DateTime DownloadCompleted { get; set; }
    }

    #endregion
}
