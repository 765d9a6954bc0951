// Stand-in for the phone's platform: Xamarin.Forms' platform services on a single-threaded main
// loop, the system resources and the app's ILanguages. No renderer; PhoneSession shows the pages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DebtCollectionApp.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The main loop: everything posted to it runs on the thread that runs it.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        public Thread Thread { get; set; }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public bool TryRunOne(TimeSpan wait)
        {
            if (!_queue.TryTake(out var action, wait)) return false;
            action();
            return true;
        }

        public bool IsEmpty => _queue.Count == 0;
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop _loop;
        readonly List<Timer> _timers = new List<Timer>();

        public PlatformServices(MainLoop loop) => _loop = loop;

        public bool IsInvokeRequired => Thread.CurrentThread != _loop.Thread;
        /// <summary>
        /// Always Light here, whatever the device is set to; a real platform reports the system's
        /// theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(state => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(state => _loop.Post(s =>
            {
                if (!_timers.Contains(timer) || callback()) return;
                timer.Dispose();
                _timers.Remove(timer);
            }, null), null, interval, interval);
            _timers.Add(timer);
        }

        public Ticker CreateTicker() => new LoopTicker(_loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every view measures 100 by 40 here, unlike a real platform, which measures the native
        /// control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this phone");
        /// <summary>
        /// Does nothing here; on a real phone the URI is handed to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }

        class LoopTicker : Ticker
        {
            readonly MainLoop _loop;
            Timer _timer;

            public LoopTicker(MainLoop loop) => _loop = loop;

            protected override void EnableTimer() =>
                _timer = new Timer(state => _loop.Post(s => SendSignals(16), null), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, so the system style keys of Device.Styles find nothing, unlike a real
        /// platform, which supplies those styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The platform side of the app's language switch: it turns the whole screen's direction.
    /// </summary>
    class Languages : ILanguages
    {
        public static Action<string> Show;

        public void SetUI_RTL() => Show("[flow RightToLeft]");
        public void SetUI_LTR() => Show("[flow LeftToRight]");
    }
}
