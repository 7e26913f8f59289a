// Stand-in for the Android launcher: creates the activity marked MainLauncher and runs its
// OnCreate on the main thread, which then serves the screen.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public static class Launcher
    {
        public static void Main()
        {
            // The app's own files folder, which Android makes at install.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            var type = typeof(Launcher).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Screen.Run(() => ((Activity)Activator.CreateInstance(type)).Create(null));
        }
    }
}
