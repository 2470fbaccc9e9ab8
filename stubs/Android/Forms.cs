// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init gives Forms the device (the main looper
// as its main thread) and registers the exported renderers and dependencies; the activity renders
// the application's page (a renderer for each element whose type has one, also for elements
// added later), lays it out to the screen, shows its alerts as Android dialogs and hands back,
// pause and resume to the app.
using Android.Content;
using Android.OS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : global::Android.App.Activity { }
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
        public static void Init(Context activity, Bundle bundle)
        {
            var services = new Platform.Android.PlatformServices();
            Device.PlatformServices = services;
            Device.Info = services;
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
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

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
    }

    public class ScrollViewRenderer : global::Android.Views.ViewGroup, IVisualElementRenderer
    {
        public ScrollViewRenderer(Context context) : base(context) { }

        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        readonly HashSet<Element> rendered = new HashSet<Element>();
        Application application;
        bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
            var page = application.MainPage;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (sender, alert) => ShowAlert(alert));
            page.DescendantAdded += (sender, e) => Render(e.Element);
            foreach (var element in page.Descendants())
                Render(element);
            Render(page);
            page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            page.SendAppearing();
            application.SendStart();
        }

        void Render(Element element)
        {
            if (!(element is VisualElement visual) || !rendered.Add(element))
                return;
            isPlatformEnabled.SetValue(visual, true);
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                return;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, this);
            renderer.SetElement(visual);
        }

        void ShowAlert(AlertArguments alert)
        {
            var builder = new global::Android.App.AlertDialog.Builder(this).SetTitle(alert.Title).SetMessage(alert.Message);
            if (alert.Accept != null)
                builder.SetPositiveButton(alert.Accept, (sender, e) => alert.SetResult(true));
            if (alert.Cancel != null)
                builder.SetNegativeButton(alert.Cancel, (sender, e) => alert.SetResult(false));
            builder.Create().Show();
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
                application?.SendResume();
            paused = false;
        }
    }

    /// <summary> Forms' view of the device: the main looper is its main thread </summary>
    class PlatformServices : DeviceInfo, IPlatformServices, ISystemResourcesProvider
    {
        class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => global::Android.Host.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// Screen size and scale are fixed here, unlike Xamarin.Forms, which reads them from the
        /// device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411, 731);
        public override double ScalingFactor => 2.625;

        public bool IsInvokeRequired => !global::Android.Host.OnMainThread;
        /// <summary>
        /// Always Light here, whereas Xamarin.Forms follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => global::Android.Host.Post(action);
        public Ticker CreateTicker() => new LooperTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).ToLower();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Large ? 22 : size == NamedSize.Small ? 14 : 18;
        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws here, whereas Xamarin.Forms returns the application's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Only prints the link instead of opening it in a browser as Xamarin.Forms does.
        /// </summary>
        public void OpenUriAction(Uri uri) => global::Android.Host.Print("browser", uri.ToString());
        public void QuitApplication() => global::Android.Host.Print("activity", "quit");
        /// <summary>
        /// Always 0×0 here, while Xamarin.Forms measures the element's native view against the
        /// constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => global::Android.Host.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }
}
