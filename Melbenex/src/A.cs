using Newtonsoft.Json;
using System;

namespace Melbenex
{
    public enum LogLevel
    {
        INFO = 0,
        WARNING = 1,
        ERROR = 2
    }

    /// <summary> Estado global do Melbenex: plataforma, aplicativo e registro de avisos </summary>
    public static class A
    {
        public static Helper Helper = new Helper();

        public static string Platform;

#if DEBUG
        public static bool IsDebug = true;
#else
        public static bool IsDebug = false;
#endif

        public static bool IsXamarinForms = true;

        /// <summary> The platform's application (the Android activity), null while none runs. </summary>
        public static dynamic App;

        public static float Version = 1.0f;

        public static WebView lastWebView;

        public static void Init(object app, string platform)
        {
            App = app;
            Platform = platform;
        }

        public static void Log(LogLevel level, string source, string text, params object[] data)
            => Log("Native", (int)level, source, text, data);

        /// <summary> Writes the entry out and hands it to every Helper.OnLog listener </summary>
        public static void Log(string origin, int level, string source, string text, object[] data)
        {
            Console.WriteLine("[" + origin + "] " + (LogLevel)level + " " + source + ": " + text + (data == null ? "" : " " + JsonConvert.SerializeObject(data)));

            Helper.Log(origin, (LogLevel)level, source, text, data);
        }
    }
}
