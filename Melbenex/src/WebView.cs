/*
 * Wraps a renderer view in an absolute layout, optionally inside a scroll view, and creates a
 * Driver, DriverInternal and JSI bound to this instance. The platform side calls Init with a
 * renderer and an adapter type, then calls Rendered once drawing is ready. Rendered marks the view
 * as rendered, subscribes to log, battery and accelerometer events, and runs OnRenderer;
 * Unrendered removes those subscriptions. When preventXamarin is set, construction and Init stop
 * after the helper objects are made and the renderer is stored, so no Xamarin layout or adapter is
 * built.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbenex
{
    /// <summary>
    /// Platform operations on sizes, scroll position and visibility, with PointF carrying either
    /// width and height or x and y. Init builds the implementation by reflection.
    /// </summary>
    public interface IAdapter
    {
        System.Drawing.PointF GetClientAreaSize();

        System.Drawing.PointF GetScrollViewScrollPosition();

        void SetScrollViewScrollPosition(System.Drawing.PointF position);

        System.Drawing.PointF GetWebViewSize();

        void SetWebViewSize(System.Drawing.PointF size);

        void SetWebViewSizeToClientArea();

        bool GetWebViewVisibility();

        void SetWebViewVisibility(bool visible);

        bool GetLoadingViewVisibility();

        void SetLoadingViewVisibility(bool visible);
    }

    /// <summary>
    /// The four loading and error settings below are only stored by this class, never read by it.
    /// </summary>
    public class WebView : ContentView, IWebView
    {
        private IRenderer _renderer;
        private IAdapter _adapter;

        private Driver _driver;
        private DriverInternal _driverInternal;
        private JSI _jsi;

        /// <summary>
        /// Set only by Rendered; the OnRenderer setter checks it to decide whether to run the
        /// callback immediately.
        /// </summary>
        private bool _isRendered = false;

        private System.Action _onRenderer;
        private bool _outerScroll = false;
        private bool _hideWhileLoading = false;
        private string _loadingViewName;
        private bool _useLoadingView = false;
        private bool _reloadErrorOnFail = false;

        /// <summary>
        /// Null until a scroll view is created, either by Constructor when OuterScroll is already
        /// true or by the OuterScroll setter.
        /// </summary>
        public CustomScrollView scrollView;
        public AbsoluteLayout absoluteView;

        public IRenderer Renderer
        {
            get
            {
                return _renderer;
            }
        }

        public IAdapter Adapter
        {
            get
            {
                return _adapter;
            }
        }

        public Driver Driver
        {
            get
            {
                return _driver;
            }
        }

        public DriverInternal Internal
        {
            get
            {
                return _driverInternal;
            }
        }

        public JSI JSI
        {
            get
            {
                return _jsi;
            }
        }

        public bool IsRendered
        {
            get
            {
                return _isRendered;
            }
        }

        /// <summary>
        /// Either order works: a callback set before rendering is run by Rendered, and setting one
        /// after rendering runs it at once. Every later set after rendering runs the new value
        /// again.
        /// </summary>
        public System.Action OnRenderer
        {
            get
            {
                return _onRenderer;
            }

            set
            {
                _onRenderer = value;

                if (IsRendered)
                {
                    _onRenderer?.Invoke();
                }
            }
        }

        /// <summary>
        /// Setting it back to false after the scroll view exists changes only the field, not the
        /// layout.
        /// </summary>
        public bool OuterScroll
        {
            get
            {
                return _outerScroll;
            }

            set
            {
                _outerScroll = value;

                // Set after the constructor (from XAML or an initializer): the layout moves into
                // the scroll view that the constructor would have made
                if (value && scrollView == null && absoluteView != null)
                {
                    scrollView = new CustomScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, StyleId = "Melbenex_WebView_ScrollView" };
                    Content = scrollView;
                    scrollView.Content = absoluteView;
                }
            }
        }

        public bool HideWhileLoading
        {
            get
            {
                return _hideWhileLoading;
            }

            set
            {
                _hideWhileLoading = value;
            }
        }

        public string LoadingViewName
        {
            get
            {
                return _loadingViewName;
            }

            set
            {
                _loadingViewName = value;
            }
        }

        public bool UseLoadingView
        {
            get
            {
                return _useLoadingView;
            }

            set
            {
                _useLoadingView = value;
            }
        }

        public bool ReloadErrorOnFail
        {
            get
            {
                return _reloadErrorOnFail;
            }

            set
            {
                _reloadErrorOnFail = value;
            }
        }

        public WebView()
        {
            Constructor();
        }

        bool preventXamarin;
        public Renderer rendererView;

        public WebView(bool preventXamarin)
        {
            this.preventXamarin = preventXamarin;

            Constructor();
        }

        /// <summary>
        /// OuterScroll is read here, during construction; a value set afterwards adds the scroll
        /// view in its setter.
        /// </summary>
        public void Constructor()
        {
            _driver = new Driver(this);
            _driverInternal = new DriverInternal(this);
            _jsi = new JSI(this);

            if (preventXamarin)
            {
                return;
            }

            // The scroll view is made here but attached further down, once the absolute layout
            // exists to become its content.
            if (OuterScroll)
            {
                scrollView = new CustomScrollView();
                scrollView.HorizontalOptions = LayoutOptions.FillAndExpand;
                scrollView.VerticalOptions = LayoutOptions.FillAndExpand;
                scrollView.StyleId = "Melbenex_WebView_ScrollView";
            }

            absoluteView = new AbsoluteLayout();

            rendererView = new Melbenex.Renderer(this);
            absoluteView.HorizontalOptions = LayoutOptions.FillAndExpand;
            absoluteView.VerticalOptions = LayoutOptions.FillAndExpand;

            // Bounds (0, 0, 1, 1) with all flags proportional make the renderer fill the whole
            // layout.
            AbsoluteLayout.SetLayoutBounds(rendererView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(rendererView, AbsoluteLayoutFlags.All);

            if (OuterScroll)
            {
                Content = scrollView;
                scrollView.Content = absoluteView;
            }
            else
            {
                Content = absoluteView;
            }

            absoluteView.Children.Add(rendererView);
        }

        /// <summary>
        /// Unsubscribes from the static events that Rendered() subscribed to, which keep this
        /// object reachable; called when the web view is discarded.
        /// </summary>
        public void Unrendered()
        {
            A.Helper.OnLog -= Internal.Log;

            Battery.BatteryInfoChanged -= BatteryInfoChange;
            Accelerometer.ReadingChanged -= AccelerometerChange;
            Accelerometer.ShakeDetected -= AccelerometerShake;
        }

        public void Init(IRenderer renderer, System.Type adapterType)
        {
            _renderer = renderer;

            // The renderer is stored even when preventXamarin is set; only the adapter is skipped,
            // so Adapter stays null.
            if (preventXamarin)
            {
                return;
            }

            // The adapter type needs a public constructor that takes this WebView, or Activator
            // throws; the cast fails if the type does not implement IAdapter.
            _adapter = (IAdapter)System.Activator.CreateInstance(adapterType, this);
        }

        public void Rendered()
        {
            _isRendered = true;

            // Handlers are added, not replaced: each call to Rendered adds another copy, and each
            // Unrendered removes one.
            A.Helper.OnLog += Internal.Log;

            Battery.BatteryInfoChanged += BatteryInfoChange;
            Accelerometer.ReadingChanged += AccelerometerChange;
            Accelerometer.ShakeDetected += AccelerometerShake;

            OnRenderer?.Invoke();
        }

        /// <summary>
        /// Captured when the object is created, so BatteryInfoChange can react only to changes of
        /// power source.
        /// </summary>
        private string battery_source = Battery.PowerSource.ToString();

        public void BatteryInfoChange(object sender, BatteryInfoChangedEventArgs e)
        {
            // A change in charge level alone is ignored. For example, dropping from 50% to 40% on
            // battery reports nothing, while unplugging from AC does.
            if (battery_source != e.PowerSource.ToString())
            {
                battery_source = e.PowerSource.ToString();

                // ChargeLevel is a 0-to-1 fraction, scaled and truncated, so 0.456 gives 45. The
                // charging flag comes from Battery.State rather than from e.
                Internal.BatteryChange(Battery.State == BatteryState.Charging, (int)(e.ChargeLevel * 100), e.PowerSource.ToString());
            }
        }

        public void AccelerometerChange(object sender, AccelerometerChangedEventArgs e)
        {
            var data = e.Reading;

            // Every reading is passed on as raw x, y and z, with no filtering in this method.
            Internal.AccelerometerChange(data.Acceleration.X, data.Acceleration.Y, data.Acceleration.Z);
        }

        public void AccelerometerShake(object sender, System.EventArgs e)
        {
            Internal.AccelerometerShake();
        }
    }
}
