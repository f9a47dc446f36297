// Stands in for the phone and the Xamarin.Forms renderer: what Forms.Init does on Android
// (platform services of an Android phone, system resources, app properties storage), here on a console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Makes the calling thread the phone's main (UI) thread and sets up Xamarin.Forms on it.</summary>
        public static void Init()
        {
            if (IsInitialized)
                return;
            var loop = MainLoop.Install();
            Device.PlatformServices = new ConsolePlatformServices(loop);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new ConsoleDeviceInfo();
            Device.SetFlags(new List<string>());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new ConsoleSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PhoneStorage());
            HttpWatch.Start(loop);
            IsInitialized = true;
        }
    }

    sealed class ConsolePlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public ConsolePlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub, unlike Android, which reports the phone's current light or
        /// dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);
        /// <summary>
        /// Throws here, unlike Android, which gives a ticker that drives animations.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("no animations on the console device");
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input ?? ""))).ToLowerInvariant();

        // Android's sizes (sp) for the named font sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            => size == NamedSize.Micro ? 10 : size == NamedSize.Medium ? 17 : size == NamedSize.Large ? 22 : size == NamedSize.Body ? 16
             : size == NamedSize.Caption ? 12 : size == NamedSize.Header ? 96 : size == NamedSize.Title ? 24 : size == NamedSize.Subtitle ? 16 : 14;

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => new MemoryStream(await new System.Net.Http.HttpClient().GetByteArrayAsync(uri, cancellationToken).ConfigureAwait(false));

        /// <summary>
        /// Throws here, unlike Android, which gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the console device");

        public void OpenUriAction(Uri uri) => Phone.Say("opened " + uri);

        public void QuitApplication() => Phone.Say("the app asked to quit");

        /// <summary>
        /// A fixed 100x40 for any view and constraints, unlike Android, which measures the native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 40));
    }

    sealed class ConsoleDeviceInfo : DeviceInfo
    {
        // A 1080x1920 phone at 2.625x, as a common Android phone.
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411, 731);
        public override double ScalingFactor => 2.625;
    }

    sealed class ConsoleSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>Application.Properties as the phone keeps them: saved on sleep, read on the next launch (in memory).</summary>
    sealed class PhoneStorage : IDeserializer
    {
        Dictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            // Kept only in memory here, unlike Android, which writes the properties to a file in
            // the app's storage.
            saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }
}
