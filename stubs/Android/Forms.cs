// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init hands Xamarin.Forms the platform
// services of this machine; the screen (Screen.cs) stands in for the renderers.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool IsInitialized;

        /// <summary>
        /// The activity and bundle are ignored here, while the real Init also keeps the activity as
        /// the context for renderers and resources.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // This gives an empty dictionary, so the Device.Styles entries that Android fills from
            // its theme are absent here.
            return new ResourceDictionary();
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired { get { return !Screen.IsMainThread; } }
        /// <summary>
        /// This is always Light, where Android reports the device's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
        public string RuntimePlatform { get { return Device.Android; } }

        public void BeginInvokeOnMainThread(Action action)
        {
            Screen.Post(action);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // These are fixed sizes that ignore targetElementType and useOldSizes, which Android's
            // own services use in choosing a size.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public void OpenUriAction(Uri uri)
        {
            // The address is only recorded and printed with the next screen; no browser or other
            // app is started.
            Screen.Open(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".cache"));
        }

        public void QuitApplication()
        {
            Environment.Exit(0);
        }

        // The text screen draws no pixels: nothing here animates, sizes or loads images.
        public Ticker CreateTicker() { throw new NotSupportedException(); }
        public void StartTimer(TimeSpan interval, Func<bool> callback) { throw new NotSupportedException(); }
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { throw new NotSupportedException(); }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The application's file store, in a folder of the data folder.
    /// </summary>
    class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root)
        {
            this.root = root;
        }

        string Full(string path)
        {
            return Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(root);
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

namespace XLabs.Forms
{
    /// <summary>
    /// Stand-in for XLabs' Forms activity: loading the application shows it on the screen.
    /// </summary>
    public class XFormsApplicationDroid : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Screen.Load(application);
        }
    }
}
