/*
 * Holds one process-wide settings object for downloads, story progress, points and purchases,
 * persisted as JSON through a static file system. SharedInstance lazily loads the object from the
 * settings file when that file exists, and otherwise builds a fresh one with empty lists. Save
 * serializes that same instance back, and ReloadSettingsFromStore replaces it from disk.
 * FileSystem must be assigned before the first SharedInstance read, Save, Read or reload, because
 * each of them uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VelbeTro.Abstraction;
using Newtonsoft.Json;

namespace VelbeTro
{
    public class UserSettings
    {
        #region Private Members

        /// <summary>
        /// Null means not yet loaded or created, and the next read of SharedInstance fills it.
        /// </summary>
        private static UserSettings _sharedInstance;

        #endregion

        #region Abstracted File System - XAML doesn't quite support abstracted properties yet
        public static IFileSystem FileSystem { get; set; }
        #endregion

        #region Story Downloading

        [DataMember]
        public List<StoryDownload> StoryDownloads { get; set; }

        #endregion

        #region Story Progress

        public int OilLampPoints { get; set; }

        // need to store whether stories were read or quizzes completed here
        public List<StoryState> StoryStates { get; set; }

        #endregion

        #region In-App Purchases

        public List<Product> PurchasedProducts { get; set; }

        #endregion

        #region Constructors

        public UserSettings() { }

        public static UserSettings SharedInstance
        {
            get
            {
                if (_sharedInstance == null)
                {
                    // If the file exists but deserializes to null, control falls through and a new
                    // default instance is made.
                    if (IsSaved())
                    {
                        _sharedInstance = Read();
                        if (_sharedInstance != null)
                        {
                            // A loaded file may lack the purchases list, so an empty one is
                            // supplied; StoryDownloads and StoryStates stay as the file left them.
                            if (_sharedInstance.PurchasedProducts == null)
                            {
                                _sharedInstance.PurchasedProducts = new List<Product>();
                            }
                            return _sharedInstance;
                        }
                    }

                    // Instance has not been saved yet.  Create the first time.
                    _sharedInstance = new UserSettings();
                    _sharedInstance.OilLampPoints = 0;
                    _sharedInstance.StoryDownloads = new List<StoryDownload>();
                    _sharedInstance.StoryStates = new List<StoryState>();
                    _sharedInstance.PurchasedProducts = new List<Product>();
                }

                return _sharedInstance;
            }
            // Assigning replaces the instance without writing it, and Save must be called to
            // persist it.
            set => _sharedInstance = value;
        }
        #endregion

        #region FilePath
        public static string FilePath => "UserSettings.settings";
        #endregion

        #region Static Methods

        /// <summary>
        /// Saves the UserSetings object to the user's file system
        /// </summary>
        /// <returns>false when the file could not be written</returns>
        public static bool Save()
        {
            try
            {
                // Serializes the backing field rather than the SharedInstance getter, so this step
                // does no loading or default creation.
                string json = JsonConvert.SerializeObject(_sharedInstance);
                FileSystem.FileWriteText(FilePath, json, false);
            }
            catch (Exception)
            {
                // Every exception, including one caused by an unset FileSystem, is reported only
                // as a false result.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the UserSettings from the user's file system and 
        /// returns a UserSettings object
        /// </summary>
        /// <returns></returns>
        public static UserSettings Read()
        {
            if (!IsSaved())
            {
                return null;
            }

            string fileContents = FileSystem.FileReadText(FilePath, false);
            // The as cast yields the deserialized UserSettings, or null when the file holds JSON
            // null.
            return JsonConvert.DeserializeObject(fileContents, typeof(UserSettings)) as UserSettings;
        }

        public static void ReloadSettingsFromStore()
        {
            if (IsSaved())
            {
                // When no file exists, the current instance is left unchanged.
                _sharedInstance = Read();
            }
        }

        public static bool IsSaved()
        {
            return FileSystem.FileExists(FilePath);
        }
        #endregion
    }
}
