using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorbeZa.Droid.SaveAndLoad_Droid))]

namespace TorbeZa.Droid
{
    /// <summary>
    /// Text files in the app's Personal folder; loading a missing file throws.
    /// </summary>
    public class SaveAndLoad_Droid : ISaveAndLoad
    {
        public void SaveText(string filename, string text)
        {
            File.WriteAllText(FilePath(filename), text);
        }

        public string LoadText(string filename)
        {
            return File.ReadAllText(FilePath(filename));
        }

        static string FilePath(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
        }
    }
}
