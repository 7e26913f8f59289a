// Stand-in for the Android platform (Mono.Android): the Android.App, Android.Content and
// Android.OS types the head uses, and the namespaces it imports. No device or SDK is here.
using System;

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// This does nothing, so no service is started, unlike Android.
        /// </summary>
        public void StartService(Intent service)
        {
        }
    }

    public class Intent
    {
        public Intent()
        {
        }

        public Intent(string action)
        {
        }

        /// <summary>
        /// The extra is dropped, so nothing put here can be read back from the intent.
        /// </summary>
        public Intent PutExtra(string name, object value)
        {
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This is the host's OS version number, not an Android build's incremental string.
            /// </summary>
            public static readonly string Incremental = Environment.OSVersion.Version.ToString();
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public class Activity : Context
    {
        public string Title { get; set; }
        public ScreenOrientation RequestedOrientation { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void Create(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    public class Service : Context
    {
    }

    public class PendingIntent
    {
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, int flags)
        {
            return new PendingIntent();
        }
    }
}

namespace Android.Gms.Common { }
namespace Android.Gms.Gcm.Iid { }
namespace Android.Support.V4.Content { }
namespace Android.Support.V4.App { }
namespace Android.Support.V7.App { }
