/*
 * Creates, finds and changes Xamarin.Forms views on the page that hosts the web view, addressing
 * them by name. Views made by create are kept in a registry keyed by lowercased name. GetView
 * looks there first and then among the page's named layouts, and it returns null while the web
 * view is not inside a direct ContentPage subclass. Most changes are handed to
 * A.Helper.RunOnMainThread and take effect after the call returns, while Visibility_get and the
 * Size methods read and write on the calling thread. Views created with clearOnNavigate are also
 * listed, so ClearOnNavigateViews can detach them in one pass.
 */
using Melbenex;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Melbenex
{
    public class JSIView : JSIModule
    {
        /// <summary>
        /// Filled by GrantPage and read by GetParent; once set, it is never looked up again.
        /// </summary>
        public ContentPage Page = null;
        public JSIView(IWebView webView) : base(webView) { 

        }

        /// <summary>
        /// Runs only when the web view's direct base type is ContentView. It walks up Parent until
        /// it reaches an element whose direct base type is ContentPage. A page that is a plain
        /// ContentPage, or a deeper subclass, does not match and leaves Page null.
        /// </summary>
        void GrantPage() {
            if (Page != null) return;

            if (webView.GetType().BaseType == typeof(ContentView)) {
                Element curr = (View)webView;
                while (curr.GetType().BaseType != typeof(ContentPage)) {
                    if (curr.Parent == null) break;
                    curr = curr.Parent;
                };

                Page = curr.GetType().BaseType == typeof(ContentPage) ? (ContentPage)curr : null;
            }
        }

        /// <summary>
        /// The reserved name Melbenex_WebView_AbsoluteView returns the web view's absoluteView. Any
        /// other name is searched on Page, which create fills through GrantPage; while Page is
        /// null, such a lookup throws.
        /// </summary>
        public Layout<View> GetParent(string viewName) {
            if (viewName == null) return null;

            if (viewName == "Melbenex_WebView_AbsoluteView") return ((WebView)webView).absoluteView;
            
            return Page.FindByName<Layout<View>>(viewName);
        }

        IDictionary<string, View> views = new Dictionary<string, View>();
        List<View> views_clearOnNavigate = new List<View>();
        /// <summary>
        /// Returns false only when the name already resolves through GetView. The creation itself
        /// runs later in the handed-off action, so true is also returned when the type is unknown
        /// or the parent cannot be found, and in those cases nothing is made.
        /// </summary>
        public bool create(string type, string name = null, string parentName = null, bool clearOnNavigate = false)
        {
            GrantPage();
            if (name != null && GetView(name) != null) return false;

            A.Helper.RunOnMainThread(() =>
            {
                View view = null;

                // Unknown types leave view null, and nothing is created.
                switch (type.ToLower())
                {
                    case "scrollview":
                        view = new ScrollView();
                        break;
                    case "stacklayout":
                        view = new StackLayout();
                        break;
                    case "absolutelayout":
                        view = new AbsoluteLayout();
                        break;
                    case "flexlayout":
                        view = new FlexLayout();
                        break;
                    case "label":
                        view = new Label();
                        break;
                }

                if (view == null) return;

                // Without parentName, the view is registered but attached nowhere.
                if (parentName != null)
                {
                    Layout<View> parent = GetParent(parentName);
                    if (parent == null) {
                        return;
                    }
                    parent.Children.Add(view);
                }

                if (name != null)
                {
                    view.StyleId = name;
                    views[name.ToLower()] = view;
                }

                // Only attached views are listed, and clearOnNavigate is ignored when no parent
                // was given.
                if (clearOnNavigate && parentName != null) views_clearOnNavigate.Add(view);
            });

            return true;
        }

        public void remove(string name) {
            A.Helper.RunOnMainThread(() =>
            {
                View view = GetView(name);

                if (view == null) return;

                if (view.StyleId != null && views.ContainsKey(view.StyleId.ToLower())) views.Remove(view.StyleId.ToLower());
                if (views_clearOnNavigate.Contains(view)) views_clearOnNavigate.Remove(view);
                
                if (view.Parent != null) (view.Parent as Layout<View>)?.Children.Remove(view);
            });
        }

        /// <summary>
        /// A width or height of zero becomes the parent's full width or height. A negative value is
        /// measured back from the parent's far edge. For example, with parent width 400, x 20 and w
        /// -10, w becomes 400 - 10 - 20 = 370, which leaves the view 10 units short of the right
        /// edge. Without a parent, both values pass through unchanged.
        /// </summary>
        public void setAbsoluteLayoutBounds(string name, double x, double y, double w, double h)
        {
            A.Helper.RunOnMainThread(() =>
            {
                View view = GetView(name);

                if (view == null) return;

                if (view.Parent != null)
                {
                    w = w != 0 ? w : ((View)view.Parent).Width;
                    h = h != 0 ? h : ((View)view.Parent).Height;
                }

                w = w > 0 || view.Parent == null ? w : ((View)view.Parent).Width + w - x;
                h = h > 0 || view.Parent == null ? h : ((View)view.Parent).Height + h - y;

                AbsoluteLayout.SetLayoutBounds(view, new Rectangle(x, y, w, h));
            });
        }

        /// <summary>
        /// Flag names are matched case-insensitively on the calling thread and combined with OR;
        /// unknown names and "none" add nothing.
        /// </summary>
        public void setAbsoluteLayoutFlags(string name, List<string> flags) {
            AbsoluteLayoutFlags layoutFlags = AbsoluteLayoutFlags.None;
            foreach (string flag in flags) {
                switch (flag.ToLower()) {
                    case "all":
                        layoutFlags |= AbsoluteLayoutFlags.All;
                        break;
                    case "heightproportional":
                        layoutFlags |= AbsoluteLayoutFlags.HeightProportional;
                        break;
                    case "none":
                        layoutFlags |= AbsoluteLayoutFlags.None;
                        break;
                    case "positionproportional":
                        layoutFlags |= AbsoluteLayoutFlags.PositionProportional;
                        break;
                    case "sizeproportional":
                        layoutFlags |= AbsoluteLayoutFlags.SizeProportional;
                        break;
                    case "widthproportional":
                        layoutFlags |= AbsoluteLayoutFlags.WidthProportional;
                        break;
                    case "xproportional":
                        layoutFlags |= AbsoluteLayoutFlags.XProportional;
                        break;
                    case "yproportional":
                        layoutFlags |= AbsoluteLayoutFlags.YProportional;
                        break;
                }
            }

            A.Helper.RunOnMainThread(() =>
            {
                View view = GetView(name);

                if (view == null) return;

                AbsoluteLayout.SetLayoutFlags(view, layoutFlags);
            });
        }

        public void Visibility_set(string name, bool visible)
        {
            A.Helper.RunOnMainThread(() =>
            {
                View view = GetView(name);

                if (view == null) return;

                view.IsVisible = visible;
            });
        }

        /// <summary>
        /// Reads on the calling thread; an unknown name gives false, the same result as a hidden
        /// view.
        /// </summary>
        public bool Visibility_get(string name)
        {
            View view = GetView(name);

            if (view == null) return false;

            return view.IsVisible;
        }

        /// <summary>
        /// A size of -1 only reads. Width reports the last layout, so a newly set WidthRequest
        /// shows up in the return value only after the next layout pass. An unknown name returns 0.
        /// Size_height works the same way for height.
        /// </summary>
        public double Size_width(string name, double size = -1)
        {
            View view = GetView(name);

            if (view == null) return 0;

            if (size != -1) view.WidthRequest = size;

            return view.Width;
        }
        public double Size_height(string name, double size = -1)
        {
            View view = GetView(name);

            if (view == null) return 0;

            if (size != -1) view.HeightRequest = size;

            return view.Height;
        }

        public void Background_color(string name, string colorHex)
        {
            A.Helper.RunOnMainThread(() =>
            {
                View view = GetView(name);
                if (view == null) return;
                view.BackgroundColor = Xamarin.Forms.Color.FromHex(colorHex);
            });
        }

        public void Background_opacity(string name, double opacity)
        {
            A.Helper.RunOnMainThread(() =>
            {
                View view = GetView(name);
                if (view == null) return;
                view.Opacity = opacity;
            });
        }

        public void Label_text(string name, string text, string colorHex = null)
        {
            A.Helper.RunOnMainThread(() =>
            {
                // A named view that is not a Label is left as it is.
                Label label = GetView(name) as Label;

                if (label == null) return;

                label.Text = text;

                // A null colorHex keeps the current text color.
                if (colorHex != null) label.TextColor = Xamarin.Forms.Color.FromHex(colorHex);
            });
        }

        /// <summary>
        /// Removes each listed view from the registry and from its parent layout, then empties the
        /// list, so a second call does nothing.
        /// </summary>
        public void ClearOnNavigateViews()
        {
            A.Helper.RunOnMainThread(() =>
            {
                foreach (View view in views_clearOnNavigate)
                {
                    if (view.StyleId != null && views.ContainsKey(view.StyleId.ToLower())) views.Remove(view.StyleId.ToLower());
                    if (view.Parent != null) (view.Parent as Layout<View>)?.Children.Remove(view);
                }


                views_clearOnNavigate.Clear();
            });
        }

        /// <summary>
        /// The registry lookup is lowercased, but the page search uses the name as given and finds
        /// only Layout&lt;View&gt; elements, so a named Label defined on the page itself is not
        /// found. Without a page, nothing is returned, even for registered views.
        /// </summary>
        public View GetView(string name, bool canBeNull=false)
        {
            Page page = GetPage();
            if (page == null) return null;

            if (views.ContainsKey(name.ToLower()) && views[name.ToLower()] != null) return views[name.ToLower()];

            if (page.FindByName<Layout<View>>(name) != null) return page.FindByName<Layout<View>>(name);

            return null;
        }

        /// <summary>
        /// Repeats GrantPage's parent walk on every call, without the ContentView check and without
        /// caching.
        /// </summary>
        public Page GetPage()
        {
            if (webView == null) return null;
            Element curr = (View)webView;
            while (curr.GetType().BaseType != typeof(ContentPage))
            {
                if (curr.Parent == null) break;
                curr = curr.Parent;
            };

            Page page = curr.GetType().BaseType == typeof(ContentPage) ? (ContentPage)curr : null;

            return page;
        }
    }
}
