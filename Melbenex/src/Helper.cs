using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melbenex
{
    /// <summary> Funções de apoio comuns; as plataformas acrescentam as suas como extensões </summary>
    public class Helper
    {
        /// <summary> Every entry of A.Log: origin ("Native" or "JS"), level, source, text, data </summary>
        public event Action<string, LogLevel, string, string, object[]> OnLog;

        internal void Log(string origin, LogLevel level, string source, string text, object[] data)
            => OnLog?.Invoke(origin, level, source, text, data);

        /// <summary> The text as a JavaScript string literal, in double quotes </summary>
        public string EscapeDoubleQuote(string text, bool quotes)
            => JsonConvert.SerializeObject(text);

        public void RunOnMainThread(Action action)
            => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);

        /// <summary> A thread, not yet started, that waits for the work </summary>
        public Thread RunOnThread(Func<Task> work, bool start)
        {
            var thread = new Thread(() => work().GetAwaiter().GetResult());
            thread.IsBackground = true;
            return thread;
        }

        /// <summary> Runs in the background; an exception is logged, not thrown </summary>
        public Task RunOnSafeThread(Action action)
        {
            return Task.Run(() =>
            {
                try { action(); }
                catch (Exception e)
                {
                    A.Log(LogLevel.ERROR, "Helper.RunOnSafeThread", e.GetType().Name + ": " + (e.InnerException ?? e).Message + " " + e.StackTrace);
                }
            });
        }

        /// <summary> Waits for the task, run off the calling thread, and returns its result </summary>
        public dynamic RunOnAwaitedTask<T>(Func<Task<T>> work)
            => Task.Run(work).GetAwaiter().GetResult();

        public string ResizeImageToBase64(string file, int quality, int widthOrMax, int height)
        {
            using (var image = Image.Load(file, out IImageFormat format))
                return "data:" + (quality == -1 ? format : JpegFormat.Instance).DefaultMimeType + ";base64," + Convert.ToBase64String(Resize(image, format, quality, widthOrMax, height));
        }

        public byte[] ResizeImageToBytes(string file, int quality, int widthOrMax, int height)
        {
            using (var image = Image.Load(file, out IImageFormat format))
                return Resize(image, format, quality, widthOrMax, height);
        }

        /// <summary>
        /// Without a height, widthOrMax bounds the longer side and keeps the ratio. A quality other
        /// than -1 encodes JPEG at that quality; -1 keeps the size or the format.
        /// </summary>
        private byte[] Resize(Image image, IImageFormat format, int quality, int widthOrMax, int height)
        {
            if (widthOrMax > 0)
            {
                var size = height > 0 ? new Size(widthOrMax, height) :
                    image.Width >= image.Height ? new Size(widthOrMax, 0) : new Size(0, widthOrMax);
                image.Mutate(x => x.Resize(size));
            }

            using (var stream = new MemoryStream())
            {
                if (quality == -1)
                    image.Save(stream, format);
                else
                    image.Save(stream, new JpegEncoder { Quality = quality });
                return stream.ToArray();
            }
        }

        public static long DateTimeToEpoch(DateTime dateTime)
            => new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();

        public int GetTimestamp()
            => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary> The page that holds the element, or null </summary>
        public Xamarin.Forms.Page GetPageFromView(Xamarin.Forms.Element element)
        {
            while (element != null && !(element is Xamarin.Forms.Page))
                element = element.Parent;
            return (Xamarin.Forms.Page)element;
        }
    }
}
