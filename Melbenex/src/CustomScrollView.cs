/*
 * A ScrollView subclass with no behaviour of its own; WebView uses it for outer scrolling.
 */
using Xamarin.Forms;

namespace Melbenex
{
    public class CustomScrollView : ScrollView
    {
        public CustomScrollView()
        {
        }
    }
}
