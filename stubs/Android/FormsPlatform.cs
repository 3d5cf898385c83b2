// Stand-in: Xamarin.Forms' Android platform. Forms itself is the real package; this part sets up
// its platform services, shows Application.MainPage on the device's screen, creates the renderers
// that ExportRenderer registered for each element shown, and takes the device's input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AContext = Android.Content.Context;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static AContext Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(AContext activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new StandInPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, StandInSystemResources>();
            DependencyService.Register<IDeserializer, StandInDeserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    class StandInPlatformServices : IPlatformServices
    {
        /// <summary>
        /// Always false in this stub, so callers never marshal to the main thread; Android's
        /// platform services compare the current looper with the main looper.
        /// </summary>
        public bool IsInvokeRequired { get { return false; } }
        public string RuntimePlatform { get { return Device.Android; } }
        public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }

        public void BeginInvokeOnMainThread(Action action)
        {
            StandIn.Os.Loop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new StandInTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            // string.GetHashCode gives a 32-bit value that .NET need not keep the same between
            // runs, unlike the digest Android's platform services compute.
            return input.GetHashCode().ToString("x8");
        }

        public string GetMD5Hash(string input)
        {
            // Returns the same short hash, not an MD5 digest as Android's platform services give.
            return GetHash(input);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Gives 14 for every NamedSize and element type, where Android gives different sizes
            // for Micro, Small, Large and the rest.
            return 14;
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Native views are never measured here; every view reports 0 by 0.
            return new SizeRequest(new Size(0, 0));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("The stand-in device has no network.");
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
        }

        public void QuitApplication()
        {
        }

        /// <summary>Repeats on the device's clock while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long delay = (long)interval.TotalMilliseconds;
            Action tick = null;
            tick = () =>
            {
                if (callback())
                {
                    StandIn.Os.Loop.Post(tick, delay);
                }
            };
            StandIn.Os.Loop.Post(tick, delay);
        }
    }

    /// <summary>Animations are off on the stand-in device, so they end at once.</summary>
    class StandInTicker : Ticker
    {
        public override bool SystemEnabled { get { return false; } }

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    class StandInSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Empty, so the Device.Styles keys that Android supplies find nothing here.
            return new ResourceDictionary();
        }
    }

    /// <summary>Application.Properties, kept as JSON in the app's private folder.</summary>
    class StandInDeserializer : IDeserializer
    {
        private static string FilePath { get { return Path.Combine(StandIn.Os.App.DataFolder, "PropertyStore.json"); } }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)))
                {
                    properties[pair.Key] = pair.Value;
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            // Only string values keep their value; any other value is stored as null, where Forms
            // on Android saves any serializable value.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value as string)));
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
        AView NativeView { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AView, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        public virtual AView NativeView { get { return this; } }

        public void SetElement(VisualElement element)
        {
            TElement old = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        public TNativeView Control { get; private set; }

        public override AView NativeView { get { return (AView)Control ?? this; } }

        protected void SetNativeControl(TNativeView control)
        {
            // Only stores the control: unlike Android's renderer, it is not added as a child view.
            Control = control;
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, AView>
    {
    }

    /// <summary>A native button whose click reaches the Forms Button.</summary>
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                var button = new global::Android.Widget.Button(Context);
                // Only the click is wired; the Button's text, colours and font are never copied to
                // the native button in this stub.
                button.Click += (sender, args) => ((IButtonController)Element).SendClicked();
                SetNativeControl(button);
            }
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new global::Android.Widget.ImageView(Context));
            }
        }
    }

    /// <summary>Loads a FileImageSource from the app's Resources/drawable.</summary>
    public sealed class FileImageSourceHandler
    {
        public Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, AContext context, CancellationToken cancelationToken = default(CancellationToken))
        {
            string file = (imagesource as FileImageSource)?.File;
            global::Android.Graphics.Bitmap bitmap = null;
            if (file != null)
            {
                string drawable = Path.Combine(StandIn.Os.App.Folder, "Resources", "drawable", file);
                // Reads the app's Resources/drawable folder by path, adding .png when the name has
                // no extension, where Android looks up the drawable resource by name.
                bitmap = global::Android.Graphics.BitmapFactory.DecodeFile(Path.HasExtension(file) ? drawable : drawable + ".png");
            }
            return Task.FromResult(bitmap);
        }
    }

    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        private Application application;
        private FormsScreen screen;

        public override StandIn.IScreen Screen { get { return screen; } }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
            screen = new FormsScreen(application);
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            if (screen.Back())
            {
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnResume()
        {
            base.OnResume();
            application?.SendResume();
        }

        /// <summary>As on Android, Forms saves Application.Properties when the app sleeps.</summary>
        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }
    }
}
