// Stand-in for the Android platform (a device, not rebuilt here): the members that the app's Android
// code calls, and Forms.Init, which gives Xamarin.Forms its platform services: a main thread (the
// Looper), timers, a ticker for animations, text sizes, links, alerts, and the exported renderers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.OS
{
    /// <summary>
    /// This stub holds nothing, whereas Android's Bundle carries saved key-value state, so OnCreate
    /// always gets an empty one.
    /// </summary>
    public class Bundle { }

    /// <summary>The app's main thread: it runs the work posted to it, one piece after another.</summary>
    public static class Looper
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static int operations, running;
        static DateTime lastWork = DateTime.UtcNow;
        public static readonly SynchronizationContext Context = new LooperContext();
        public static readonly Thread MainThread = new Thread(Loop) { IsBackground = true, Name = "main" };

        /// <summary>What the app's code threw on the main thread, which stops an Android app.</summary>
        public static readonly ConcurrentQueue<Exception> Crashes = new ConcurrentQueue<Exception>();

        static Looper() => MainThread.Start();

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref running, 1);
                try { action(); }
                catch (Exception e) { Crashes.Enqueue(e); Console.WriteLine("main thread: " + e); }
                lastWork = DateTime.UtcNow;
                Volatile.Write(ref running, 0);
            }
        }

        /// <summary>
        /// Android's Looper has no Post; on Android, work is queued through a Handler bound to the
        /// looper.
        /// </summary>
        public static void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Waits until no async operation (an async void handler, a WebClient download) is under
        /// way, but those that wait on an open alert, and the main thread has had no work for the
        /// quiet time.
        /// </summary>
        public static void WaitIdle(int quietMilliseconds = 100, int timeoutMilliseconds = 60000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < end && !(queue.Count == 0 && Volatile.Read(ref running) == 0 && Volatile.Read(ref operations) <= Xamarin.Forms.Forms.OpenAlerts.Count
                && (DateTime.UtcNow - lastWork).TotalMilliseconds >= quietMilliseconds))
                Thread.Sleep(10);
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread) d(state);
                else Looper.Post(() => d(state));
            }
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// These values are fixed at 1080 by 1920 pixels and density 2.625; Android reports the
        /// real device's values.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>The app ships no drawables, so no name is found (0), as on Android.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
    }
}

namespace Android.Content
{
    public class Context
    {
        public Resources Resources { get; } = new Resources();
        public string PackageName => "com.teltaren";
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>What Android calls when it starts the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
    }
}

namespace Android.Graphics
{
    public enum Format { Unknown = 0, Rgba8888 = 1 }

    public struct Color
    {
        public int Argb;
        public Color(int argb) { Argb = argb; }
        public static Color Black => new Color(unchecked((int)0xFF000000));
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Resource 0 names no drawable: nothing is decoded and the bounds stay 0.</summary>
        public static object DecodeResource(Resources res, int id, Options opts) => null;
    }
}

namespace Android.Views
{
    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }
}

namespace Android.Media
{
    public class MediaPlayer
    {
        /// <summary>
        /// This does nothing here; Android's MediaPlayer draws its video onto the given surface.
        /// </summary>
        public void SetDisplay(Android.Views.ISurfaceHolder holder) { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    /// <summary>Keeps its path and state; a path of an existing file is prepared on the main thread.</summary>
    public class VideoView : ISurfaceHolder
    {
        public enum VideoState { Idle, Prepared, Playing, Paused, Stopped }

        public string VideoPath { get; private set; }
        public VideoState State { get; private set; }
        public ISurfaceHolder Holder => this;
        public event EventHandler Prepared;

        public VideoView(Context context) { }

        /// <summary>
        /// This calls back once on the main thread with a fixed 1080 by 608 surface and never calls
        /// SurfaceDestroyed; Android calls back whenever the real surface is made, resized or
        /// destroyed.
        /// </summary>
        public void AddCallback(ISurfaceHolderCallback callback)
        {
            Looper.Post(() =>
            {
                callback.SurfaceCreated(this);
                callback.SurfaceChanged(this, Android.Graphics.Format.Rgba8888, 1080, 608);
            });
        }

        public void SetVideoPath(string path)
        {
            VideoPath = path;
            State = VideoState.Idle;
            var file = path.StartsWith("file://") ? path.Substring(7) : path;
            // A missing file raises no event here, whereas Android reports an error.
            if (File.Exists(file))
                Looper.Post(() =>
                {
                    if (State == VideoState.Idle) State = VideoState.Prepared;
                    Prepared?.Invoke(this, EventArgs.Empty);
                });
        }

        public void Start() { if (State != VideoState.Idle) State = VideoState.Playing; }
        public void Pause() { if (State == VideoState.Playing) State = VideoState.Paused; }
        public void StopPlayback() { State = VideoState.Stopped; }
        public void SetZOrderOnTop(bool onTop) { }
        public void SetBackgroundColor(Android.Graphics.Color color) { }
        public void SetMinimumWidth(int width) { }
        public void SetMinimumHeight(int height) { }
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        /// <summary>Links the app opened through Device.OpenUri, newest last.</summary>
        public static readonly List<Uri> OpenedUris = new List<Uri>();

        /// <summary>Alerts shown and not yet answered, oldest first.</summary>
        public static readonly List<AlertArguments> OpenAlerts = new List<AlertArguments>();

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // The idiom is always Phone here; Forms on Android picks it from the device's screen
            // size.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // Alerts are only recorded here, never shown or answered, whereas Forms on Android
            // shows a dialog. Unsubscribing first keeps a second Init from recording each alert
            // twice.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(OpenAlerts, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(OpenAlerts, Page.AlertSignalName, (page, alert) => OpenAlerts.Add(alert));
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            readonly Android.Util.DisplayMetrics metrics;
            public AndroidDeviceInfo(Android.Util.DisplayMetrics metrics) { this.metrics = metrics; }
            public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
            public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            public override double ScalingFactor => metrics.Density;
        }

        class LooperTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => Looper.Post(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public string RuntimePlatform => Device.Android;
            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainThread;
            /// <summary>
            /// This is always Light here, whatever the system setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.Post(action);
            public Ticker CreateTicker() => new LooperTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// This throws here; Forms on Android returns an isolated store in the app's storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void QuitApplication() => Environment.Exit(0);

            public void OpenUriAction(Uri uri)
            {
                // This only records and prints the link; Android opens it in another app through
                // an intent.
                OpenedUris.Add(uri);
                Console.WriteLine("Device.OpenUri: " + uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            /// <summary>Text takes half its font size a character and wraps at the width given.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                string text = null;
                double fontSize = 14, minHeight = 0, padding = 0;
                switch (view)
                {
                    case Label label:
                        text = label.FormattedText?.ToString() ?? label.Text;
                        fontSize = label.FontSize;
                        break;
                    case Button button:
                        text = button.Text;
                        fontSize = button.FontSize;
                        minHeight = 48;
                        padding = 32;
                        break;
                    case Entry entry:
                        text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                        fontSize = entry.FontSize;
                        minHeight = 45;
                        break;
                    case Picker _:
                        minHeight = 45;
                        break;
                    case ListView list:
                        // Sizes here are computed rather than measured by native views. A list is
                        // as tall as its item count times its row height, at least 44: ten items
                        // with RowHeight -1 give 440. Any view of another kind is 40 by 40.
                        int rows = (list.ItemsSource as System.Collections.IEnumerable)?.Cast<object>().Count() ?? 0;
                        return new SizeRequest(new Size(widthConstraint, rows * Math.Max(list.RowHeight, 44)));
                    default:
                        return new SizeRequest(new Size(40, 40));
                }
                double charWidth = fontSize * 0.5, width = 0;
                int lines = 0;
                foreach (var line in (text ?? "").Split('\n'))
                {
                    double lineWidth = line.Length * charWidth + padding;
                    int wraps = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 1 : Math.Max(1, (int)Math.Ceiling(lineWidth / widthConstraint));
                    lines += wraps;
                    width = Math.Max(width, Math.Min(lineWidth, double.IsInfinity(widthConstraint) ? lineWidth : widthConstraint));
                }
                return new SizeRequest(new Size(width, Math.Max(minHeight, lines * fontSize * 1.3)));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public TElement OldElement { get; }
        public TElement NewElement { get; }

        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }
    }

    /// <summary>Pairs a Forms view with its native control, as the platform does when it shows the view.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : IRegisterable where TView : View where TNativeView : class
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        protected Context Context => Forms.Context;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected void SetNativeControl(TNativeView control) { Control = control; }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public Application Application { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState) { }

        /// <summary>
        /// This only stores the application; Forms on Android also renders its MainPage on screen.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application = application;
        }
    }
}
