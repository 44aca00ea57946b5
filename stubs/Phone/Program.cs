// Stands in for the phone and the app's Android head project (MainActivity): sets the data folder
// and the server address, starts Forms on one UI thread, creates and starts the App, sends
// sleep/resume, and is the console where the user reads the text screen and types commands.
// Tests drive it the same way: Phone.Start(args), phone.Do("tap 3"), phone.Screen, phone.WaitFor(text).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using zenvevan.Core;
using zenvevan.Core.Interfaces;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using Microsoft.Azure.NotificationHubs;

namespace Phone
{
    public sealed partial class Phone : IDisposable
    {
        const int QuietMs = 150, HttpPatienceMs = 5000, SettleTimeoutMs = 30000, BackgroundPrintMs = 500;

        readonly MainLoop loop = new MainLoop();
        readonly TextWriter output;
        readonly object gate = new object();
        long workSeq, settledSeq;
        string settledText = "", lastOutput = "", lastPrinted, message;
        bool printDue, backgroundDue, background;
        DateTime lastPrint;
        List<Target> shown = new List<Target>();
        readonly List<string> notices = new List<string>(), newNotices = new List<string>();
        internal readonly ConcurrentDictionary<Timer, bool> Timers = new ConcurrentDictionary<Timer, bool>();

        public Application App { get; private set; }
        public bool Stopped { get; private set; }
        /// <summary>Everything the stand-ins showed (notifications, toasts, opened URLs) and app errors.</summary>
        public IReadOnlyList<string> Notices { get { lock (gate) return notices.ToList(); } }

        Phone(TextWriter output) { this.output = output; }

        public static int Main(string[] args)
        {
            using (var phone = Start(args, Console.Out))
            {
                Console.WriteLine(Help);
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    if (line.Trim().Length > 0)
                    {
                        if (Console.IsInputRedirected) Console.WriteLine("$ " + line);
                        phone.Do(line);
                    }
            }
            return 0;
        }

        /// <summary>Starts the phone: --data DIR (HOME, created), --api URL (the server), --action
        /// ACTION (the app is launched from a tapped notification: App(ACTION), e.g. "notification").
        /// With an output, every settled change of the screen is printed to it.</summary>
        public static Phone Start(params string[] args) => Start(args, null);

        public static Phone Start(string[] args, TextWriter output)
        {
            string api = null, data = null, action = null;
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--api" && i + 1 < args.Length) api = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--action" && i + 1 < args.Length) action = args[++i];
            if (data != null)
            {
                data = Path.GetFullPath(data);
                Directory.CreateDirectory(data);
                Environment.SetEnvironmentVariable("HOME", data);
            }
            // On Linux, .NET answers SpecialFolder.Personal ($HOME/Documents) only once it exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            var phone = new Phone(output);
            try { phone.Boot(api, action); }
            catch { phone.Stopped = true; phone.loop.Close(); throw; }
            return phone;
        }

        void Boot(string api, string action)
        {
            HttpWatch.Install();
            loop.Thread = new Thread(Pump) { IsBackground = true, Name = "main" };
            loop.Thread.Start();
            Settled(() =>
            {
                // What Forms.Init and the head project do before LoadApplication.
                Device.PlatformServices = new PlatformServices(loop, this);
                Ticker.SetDefault(null); // an earlier phone's ticker in this process ran on its own main loop
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
                DependencyService.RegisterSingleton<ILocalize>(new Localize());
                DependencyService.RegisterSingleton<IDownloader>(new Downloader());
                SubscribeDialogs();
                ListenToStandIns();
                if (api != null) SetApi(api);
                RegisterPush();
                App = new zenvevan.App(action);
                App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) DropModals(); };
                App.SendStart();
            }, true);
        }

        /// <summary>Points the app at the server (and the hub registrations it keeps).</summary>
        static void SetApi(string url)
        {
            url = url.TrimEnd('/');
            ApiConstants.urlBase = url + "/";
            ApiConstants.HostName = url;
            ApiConstants.NotificationHubs = "Endpoint=" + url + "/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=local";
        }

        /// <summary>As the Android head does at start: registers this phone with Notification Hubs,
        /// again when the hub no longer knows the stored registration, and keeps the id.</summary>
        static void RegisterPush()
        {
            try
            {
                var hub = NotificationHubClient.CreateClientFromConnectionString(ApiConstants.NotificationHubs, ApiConstants.NotificationHubName);
                var id = Settings.NotificationHubId;
                if (!string.IsNullOrEmpty(id) && Task.Run(() => hub.GetRegistrationAsync<RegistrationDescription>(id)).ContinueWith(t => t.Status == TaskStatus.RanToCompletion).Result)
                    return;
                Settings.NotificationHubId = Task.Run(() => hub.CreateRegistrationAsync(new RegistrationDescription())).Result.RegistrationId;
            }
            catch (Exception) { } // no server: the app signs in without push, as a phone without a network would
        }

        /// <summary>Runs a command (see Commands.cs), waits until the phone settles and returns the
        /// screen, with the notices and the command's message above it.</summary>
        public string Do(string command)
        {
            if (loop.IsCurrent) throw new InvalidOperationException("Do waits for the main thread: call it from another thread");
            if (command.Trim() == "quit") { Stop(); return ""; }
            return Settled(() => message = Execute(command), true);
        }

        /// <summary>The screen as it is now (its numbers are the ones commands use next).</summary>
        public string Screen => Invoke(() =>
        {
            var r = ScreenPrinter.Render(this);
            lock (gate) shown = r.Targets;
            return r.Text;
        });

        /// <summary>Waits until the settled screen contains text; returns the screen, or throws
        /// TimeoutException with the screen.</summary>
        public string WaitFor(string text, double seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (gate)
                while (!settledText.Contains(text))
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException("\"" + text + "\" did not appear. The screen:\n" + settledText);
                    Monitor.Wait(gate, left);
                }
            return Screen;
        }

        public T Invoke<T>(Func<T> f)
        {
            if (loop.IsCurrent) return f();
            T result = default;
            loop.Send(_ => result = f(), null);
            return result;
        }

        public void Invoke(Action a) => Invoke(() => { a(); return 0; });

        /// <summary>Something the phone shows the user outside the app's pages (thread-safe).</summary>
        internal void Notice(string text)
        {
            lock (gate) { notices.Add(text); newNotices.Add(text); }
            loop.Enqueue(() => { });
        }

        /// <summary>Runs work on the main thread, then waits until it has settled.</summary>
        string Settled(Action work, bool print)
        {
            long seq = 0;
            Exception failure = null;
            using (var ran = new ManualResetEventSlim())
            {
                loop.Enqueue(() =>
                {
                    seq = Interlocked.Read(ref workSeq);
                    try { work(); } catch (Exception e) { failure = e; }
                    finally { lock (gate) printDue |= print; ran.Set(); }
                });
                ran.Wait();
            }
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            var deadline = DateTime.UtcNow.AddMilliseconds(SettleTimeoutMs);
            lock (gate)
            {
                while (settledSeq < seq && DateTime.UtcNow < deadline)
                    Monitor.Wait(gate, 100);
                if (settledSeq >= seq) return lastOutput;
            }
            return "> (the phone is still busy)\n" + Screen;
        }

        void Pump()
        {
            SynchronizationContext.SetSynchronizationContext(loop);
            var clock = Stopwatch.StartNew();
            long lastWork = 0;
            bool dirty = false;
            while (!Stopped)
            {
                if (loop.TryTake(out var work, 10))
                {
                    Interlocked.Increment(ref workSeq);
                    try { work(); } catch (Exception e) { Crash(e); }
                    lastWork = clock.ElapsedMilliseconds;
                    dirty = true;
                    continue;
                }
                if (!dirty)
                {
                    if (backgroundDue && (DateTime.UtcNow - lastPrint).TotalMilliseconds >= BackgroundPrintMs)
                        Settle();
                    continue;
                }
                bool synced = false;
                try { synced = SyncPages(); } catch (Exception e) { Crash(e); }
                if (synced) { lastWork = clock.ElapsedMilliseconds; continue; }
                long quiet = clock.ElapsedMilliseconds - lastWork;
                if (quiet < QuietMs || (HttpWatch.InFlight > 0 && quiet < HttpPatienceMs)) continue;
                dirty = false;
                Settle();
            }
        }

        void Crash(Exception e)
        {
            Notice("app error: " + e.GetType().Name + ": " + e.Message);
            if (output != null) Console.Error.WriteLine(e);
        }

        /// <summary>The phone is idle: render; print a command's screen, or a changed screen.</summary>
        void Settle()
        {
            Rendered r;
            try { r = ScreenPrinter.Render(this); }
            catch (Exception e) { Crash(e); r = new Rendered { Text = "(the screen could not be drawn: " + e.Message + ")", Targets = new List<Target>() }; }
            lock (gate)
            {
                settledText = r.Text;
                bool changed = r.Text != lastPrinted || newNotices.Count > 0;
                if (printDue || (output != null && changed))
                {
                    if (printDue || (DateTime.UtcNow - lastPrint).TotalMilliseconds >= BackgroundPrintMs)
                    {
                        var text = string.Concat(newNotices.Select(n => "* " + n + "\n"))
                            + (message != null ? "> " + message + "\n" : "") + r.Text;
                        lastOutput = text;
                        lastPrinted = r.Text;
                        shown = r.Targets;
                        newNotices.Clear();
                        message = null;
                        printDue = backgroundDue = false;
                        lastPrint = DateTime.UtcNow;
                        output?.Write("------------------------------------------------------------\n" + text);
                    }
                    else backgroundDue = true;
                }
                settledSeq = Interlocked.Read(ref workSeq);
                Monitor.PulseAll(gate);
            }
        }

        public void Stop()
        {
            if (Stopped) return;
            try
            {
                Invoke(() =>
                {
                    if (!background) App?.SendSleep();
                    UnsubscribeDialogs();
                    stopListening?.Invoke();
                    ForgetApp();
                    foreach (var timer in Timers.Keys) timer.Dispose();
                    if (Application.Current == App) Application.Current = null;
                });
            }
            finally
            {
                Stopped = true;
                loop.Close();
                loop.Thread.Join(2000);
            }
        }

        public void Dispose() => Stop();
    }
}
