// Stands in for Xamarin.Forms.Platform.Android (what Forms.Init installs on a device): the UI thread
// with its message loop, Device.PlatformServices (runtime platform "Android", timers, named font
// sizes, hashing, streams, isolated storage), the animation ticker, Device.Info and the system
// resources provider.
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
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>The phone's one UI thread: a queue of work that the Phone pumps, and the
    /// SynchronizationContext that sends async continuations back to it.</summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; set; }
        public bool IsCurrent => Thread.CurrentThread == Thread;

        public void Enqueue(Action work)
        {
            if (!queue.IsAddingCompleted)
                try { queue.Add(work); } catch (InvalidOperationException) { }
        }

        public bool TryTake(out Action work, int millisecondsTimeout) => queue.TryTake(out work, millisecondsTimeout);
        public void Close() => queue.CompleteAdding();

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        readonly Phone phone;
        static readonly HttpClient http = new HttpClient();

        public PlatformServices(MainLoop loop, Phone phone) { this.loop = loop; this.phone = phone; }

        public bool IsInvokeRequired => !loop.IsCurrent;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub, whereas Android reports Dark when the device is in night
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Enqueue(() =>
            {
                if (phone.Stopped) return;
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else { timer.Dispose(); phone.Timers.TryRemove(timer, out var _); }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            phone.Timers[timer] = true;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new PhoneTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's sizes (sp) for the named sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Files go to a plain folder under the personal folder here, where Android hands out the
        /// app's own isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".isolated"));

        /// <summary>
        /// Only records a notice in this stub; on Android the URI is opened by starting an activity
        /// for it.
        /// </summary>
        public void OpenUriAction(Uri uri) => phone.Notice("opened " + uri);
        public void QuitApplication() => phone.Notice("the app asked to quit");

        // Nothing is laid out on a text screen, so native views measure as empty.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));
    }

    /// <summary>Animations finish at once: every tick of the 16 ms timer tells them to end.</summary>
    sealed class PhoneTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;
        public PhoneTicker(MainLoop loop) { this.loop = loop; }
        protected override void EnableTimer() => timer = new Timer(_ => loop.Enqueue(SendFinish), null, 0, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    /// <summary>A 1080x2340 phone at 3x.</summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(360, 780);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, so the Device.Styles entries such as TitleStyle and
        /// BodyStyle that Android's provider supplies are absent.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Isolated storage as a folder under the data folder.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        readonly string root;
        public FolderStore(string root) { this.root = root; Directory.CreateDirectory(root); }
        string P(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTimeUtc(P(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(P(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }

    /// <summary>Counts HttpClient requests in flight in this process (through the runtime's
    /// diagnostic events), so the Phone waits for answers before it calls the screen settled.</summary>
    static class HttpWatch
    {
        public static int InFlight;
        static int installed;

        public static void Install()
        {
            if (Interlocked.Exchange(ref installed, 1) == 0)
                System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
        }

        sealed class ListenerObserver : IObserver<System.Diagnostics.DiagnosticListener>
        {
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(System.Diagnostics.DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new EventObserver());
            }
        }

        sealed class EventObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
            }
        }
    }
}
