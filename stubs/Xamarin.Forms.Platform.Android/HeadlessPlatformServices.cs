// Stand-in for Xamarin.Forms' Android platform services (no device here): main thread inline, real timers and clock.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            // This runs the action at once on the calling thread, whereas Android posts it to the
            // main looper and returns before it runs, so code after a BeginInvokeOnMainThread call
            // here already sees the action's effects.
            action();
        }

        public Ticker CreateTicker()
        {
            return new HeadlessTicker();
        }

        // Xamarin.Forms lists the types of every assembly given here (VisualTypeConverter). Microsoft.Graph 4.x is
        // served without the Graph.Core it was built against, so listing its types throws once the backup or
        // OneDrive code has loaded it: such an assembly is left out, as it holds nothing for Xamarin.Forms.
        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(TypesLoad).ToArray();
        }

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Assembly, bool> Loadable =
            new System.Collections.Concurrent.ConcurrentDictionary<Assembly, bool>();

        private static bool TypesLoad(Assembly assembly)
        {
            return Loadable.GetOrAdd(assembly, a =>
            {
                try
                {
                    return a.IsDynamic || a.GetExportedTypes() != null;
                }
                catch (TypeLoadException)
                {
                    return false;
                }
            });
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        // Android's sizes in dp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                case NamedSize.Body:
                    return 16;
                case NamedSize.Header:
                    return 96;
                default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // The cancellationToken is not passed on, so cancelling does not stop the download.
            return Http.GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No caller in this app uses Xamarin.Forms' isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            throw new NotSupportedException("No caller in this app uses Device.OpenUri; Xamarin.Essentials.Browser records opened links.");
        }

        // A real timer: the callback runs on a timer thread every interval until it returns false.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }, null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            global::Android.AndroidStandIn.Finish();
        }

        // Views have no native control here: text is measured at about half its font size per character.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            switch (view)
            {
                case Label label:
                    text = label.Text ?? label.FormattedText?.ToString();
                    break;
                case Button button:
                    text = button.Text;
                    break;
                case Entry entry:
                    text = entry.Text ?? entry.Placeholder;
                    break;
                case Editor editor:
                    text = editor.Text ?? editor.Placeholder;
                    break;
                default:
                    return new SizeRequest(Size.Zero);
            }
            text = text ?? string.Empty;
            var fontSize = (view as IFontElement)?.FontSize > 0 ? ((IFontElement)view).FontSize : 14;
            // For a 20-character label at font size 14 and a width of 100: each character takes
            // 7.7, 12 fit on a line, so there are 2 lines, giving 100 wide by 33.6 high; views of
            // other kinds measure as zero.
            var charWidth = fontSize * 0.55;
            var perLine = Math.Max(1, (int)(widthConstraint / charWidth));
            var lines = Math.Max(1, (int)Math.Ceiling(text.Length / (double)perLine));
            var size = new Size(Math.Min(text.Length * charWidth, widthConstraint), lines * fontSize * 1.2);
            return new SizeRequest(size, size);
        }
    }

    // Drives animations with the real clock, about 60 frames a second, one frame at a time.
    internal class HeadlessTicker : Ticker
    {
        private readonly object _gate = new object();
        private Timer _timer;

        public override int Insert(Func<long, bool> timeout)
        {
            lock (_gate)
            {
                return base.Insert(timeout);
            }
        }

        public override void Remove(int handle)
        {
            lock (_gate)
            {
                base.Remove(handle);
            }
        }

        public override void Remove(int handle, IDispatcher dispatcher)
        {
            lock (_gate)
            {
                base.Remove(handle, dispatcher);
            }
        }

        protected override void EnableTimer()
        {
            _timer = new Timer(Tick);
            _timer.Change(16, Timeout.Infinite);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Tick(object timer)
        {
            lock (_gate)
            {
                if (_timer != timer)
                {
                    return;
                }
                SendSignals();
                _timer?.Change(16, Timeout.Infinite);
            }
        }
    }

    // A portrait phone: 1080 x 1980 pixels at density 2.625.
    internal class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1980);

        /// <summary>
        /// With a factor of 2.625 this gives about 411.4 by 754.3 units, and the size never
        /// changes, since the orientation stays Portrait.
        /// </summary>
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1980 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    internal class HeadlessResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // An empty dictionary, so Device.Styles keys such as BodyStyle find no style here,
            // unlike on Android, where the platform fills them.
            return new ResourceDictionary();
        }
    }
}
