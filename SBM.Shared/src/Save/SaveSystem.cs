/*
 * Holds the game's story save data as static state backed by one save file in the persistent data
 * folder. Initialize runs once, started by whichever comes first: the first SaveSystem's Awake or
 * the first read of Story. It opens the file and wraps it in story data. It backs up and re-saves
 * a file that holds data but no version. It also moves an old settings file into the Settings
 * system and deletes it. Save writes the shared file, so Initialize must have run before it is
 * called.
 */
using Torviza.SaveFile;
using Torviza.Settings;
using System.IO;
using UnityEngine;

namespace SBM.Shared.Save
{
    public class SaveSystem : MonoBehaviour
    {
        /// <summary>
        /// Null until Initialize runs; shared by every instance.
        /// </summary>
        private static SaveFile file;
        private static StorySaveData story;

        /// <summary>
        /// Set at the start of Initialize before any work, so if a later step throws, Initialize is
        /// not retried.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// Initializing on first read lets code reach the save data before any SaveSystem object
        /// has woken up.
        /// </summary>
        public static StorySaveData Story
        {
            get
            {
                if (!initialized)
                    Initialize();

                return story;
            }
        }

        private void Awake()
        {
            // Check if this object is a duplicate
            SaveSystem[] saveSystems = FindObjectsOfType<SaveSystem>();
            // When more than one SaveSystem is found, this component removes itself; Destroy(this)
            // removes the component only, not its GameObject.
            if (saveSystems.Length > 1)
            {
                Destroy(this);
                return;
            }

            Initialize();
        }

        static void Initialize()
        {
            if (initialized)
                return;

            initialized = true;

            // Create Save File
            file = new SaveFile(Application.persistentDataPath, "SBM_SaveData.sav");

            // Create Story Save Data
            story = new StorySaveData(file);

            // Check if the application version is old
            if (file.DataCount > 0 && file.GetVersion() == null)
            {
                // A file that holds data but reports no version was written by the older save
                // system, so it is copied aside before it is re-saved with a version.
                Debug.Log("SaveData: SaveFile from application version <= 0.8.26 detected! " +
                    "Created backup for old save file system...");

                // Create backup
                var srcFile = Path.Combine(Application.persistentDataPath, "SBM_SaveData.sav");
                // The UTC file-time suffix gives each backup a new name, because File.Copy without
                // overwrite throws if the destination already exists.
                var destFile = Path.Combine(Application.persistentDataPath,
                    $"SBM_SaveData_UPGRADE_BACKUP_V0_8_26___{System.DateTime.UtcNow.ToFileTime()}");
                File.Copy(srcFile, destFile);
                Debug.Log("SaveData: Backup created.");

                // Re-save file so that the version is added to the save file
                file.Save();
            }

            // The old settings file is deleted once conversion finishes, so this migration runs
            // only once; if a read throws first, the file stays and conversion is tried again on
            // the next start.
            if (SaveFile.Exists(Application.persistentDataPath, "SBM_Settings.set"))
            {
                Debug.Log("SaveData: Old settings file found. Beginning conversion to new Settings system...");
                var settingsFile = new SaveFile(Application.persistentDataPath, "SBM_Settings.set");

                // Convert the settings
                // Screen size
                if (settingsFile.ContainsKey("Settings.ScreenWidth") &&
                    settingsFile.ContainsKey("Settings.ScreenHeight") &&
                    settingsFile.ContainsKey("Settings.RefreshRate"))
                {
                    // The resolution is moved only when all three keys are present, so partial
                    // data is skipped; every other setting below is copied on its own whenever its
                    // key exists.
                    var resolution = new Resolution
                    {
                        width = settingsFile.ReadValue<int>("Settings.ScreenWidth"),
                        height = settingsFile.ReadValue<int>("Settings.ScreenHeight"),
                        refreshRate = settingsFile.ReadValue<int>("Settings.RefreshRate")
                    };
                    Torviza.Settings.Settings.Graphics.Resolution.Set(resolution);
                }
                // Fullscreen
                if (settingsFile.ContainsKey("Settings.Fullscreen"))
                {
                    Torviza.Settings.Settings.Graphics.Fullscreen.Set(settingsFile.ReadValue<bool>("Settings.Fullscreen"));
                }
                // Antialiasing
                if (settingsFile.ContainsKey("Settings.Antialiasing"))
                {
                    Torviza.Settings.Settings.Graphics.Antialiasing.Set(settingsFile.ReadValue<int>("Settings.Antialiasing"));
                }
                // Ambient Occlusion
                if (settingsFile.ContainsKey("Settings.AmbientOcclusion"))
                {
                    Torviza.Settings.Settings.Graphics.AmbientOcclusion.Set(settingsFile.ReadValue<bool>("Settings.AmbientOcclusion"));
                }
                // VSync
                if (settingsFile.ContainsKey("Settings.VSync"))
                {
                    Torviza.Settings.Settings.Graphics.VSync.Set(settingsFile.ReadValue<int>("Settings.VSync"));
                }
                // FrameLimit
                if (settingsFile.ContainsKey("Settings.FrameLimit"))
                {
                    Torviza.Settings.Settings.Graphics.FrameLimit.Set(settingsFile.ReadValue<int>("Settings.FrameLimit"));
                }
                // Shadow quality
                if (settingsFile.ContainsKey("Settings.ShadowQuality"))
                {
                    Torviza.Settings.Settings.Graphics.ShadowQuality.Set(settingsFile.ReadValue<ShadowQualitySetting>("Settings.ShadowQuality"));
                }
                // Shadow resolution
                if (settingsFile.ContainsKey("Settings.ShadowResolution"))
                {
                    Torviza.Settings.Settings.Graphics.ShadowResolution.Set(settingsFile.ReadValue<ShadowResolution>("Settings.ShadowResolution"));
                }
                // Volume Music
                if (settingsFile.ContainsKey("Settings.VolumeMusic"))
                {
                    Torviza.Settings.Settings.Audio.MusicVolume.Set(settingsFile.ReadValue<int>("Settings.VolumeMusic"));
                }
                // Volume Sound
                if (settingsFile.ContainsKey("Settings.VolumeSound"))
                {
                    Torviza.Settings.Settings.Audio.SoundVolume.Set(settingsFile.ReadValue<int>("Settings.VolumeSound"));
                }
                // Controller Vibration
                if (settingsFile.ContainsKey("Settings.ControllerVibrationP1"))
                {
                    // Old per-player keys P1 to P4 map to controller indices 0 to 3.
                    Torviza.Settings.Settings.Controllers[0].Vibration.Set(settingsFile.ReadValue<bool>("Settings.ControllerVibrationP1"));
                }
                if (settingsFile.ContainsKey("Settings.ControllerVibrationP2"))
                {
                    Torviza.Settings.Settings.Controllers[1].Vibration.Set(settingsFile.ReadValue<bool>("Settings.ControllerVibrationP2"));
                }
                if (settingsFile.ContainsKey("Settings.ControllerVibrationP3"))
                {
                    Torviza.Settings.Settings.Controllers[2].Vibration.Set(settingsFile.ReadValue<bool>("Settings.ControllerVibrationP3"));
                }
                if (settingsFile.ContainsKey("Settings.ControllerVibrationP4"))
                {
                    Torviza.Settings.Settings.Controllers[3].Vibration.Set(settingsFile.ReadValue<bool>("Settings.ControllerVibrationP4"));
                }
                File.Delete(Path.Combine(Application.persistentDataPath, "SBM_Settings.set"));
                Debug.Log("SaveData: Conversion complete.");
            }
        }

        /// <summary>
        /// Throws if called before Initialize has created the file.
        /// </summary>
        public static void Save()
        {
            file.Save();
        }
    }
}
