// Helper shared by the device stand-ins below (Xam.Plugin.Media, Plugin.AudioRecorder): the app's data folder,
// where the placeholder photos and videos and the recorded WAV files are written.
using System;
using System.IO;

namespace Plugin
{
    internal static class DataFolder
    {
        // The app's local data folder (XDG_DATA_HOME on Linux), with an optional sub-folder; created when missing.
        public static string Get(string subFolder = null)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            if (!string.IsNullOrEmpty(subFolder))
            {
                folder = Path.Combine(folder, subFolder);
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        // A path in the folder for this name that no file uses yet: name.ext, then name_1.ext, name_2.ext, ...
        public static string UniquePath(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName);
            var stem = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, stem + "_" + i + extension);
            }
            return path;
        }
    }
}
