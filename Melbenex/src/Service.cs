using Xamarin.Forms;

namespace Melbenex
{
    /// <summary> O serviço do aplicativo, declarado nos recursos do App.xaml como "MelbenexService" </summary>
    public class Service
    {
        public string Name { get; set; }

        public string Uri { get; set; }

        private static string uri;

        /// <summary> The Uri of the application's service, kept once read; null when there is none </summary>
        public static string GetUri()
        {
            if (uri == null && Application.Current.Resources.TryGetValue("MelbenexService", out object service))
                uri = ((Service)service).Uri;
            return uri;
        }
    }
}
