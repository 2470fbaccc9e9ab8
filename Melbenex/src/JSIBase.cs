using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;


namespace Melbenex
{

    /// <summary> Funções base do sistema </summary>
    public class JSIBase : JSIModule
    {
        /// <summary>
        /// Static, so ids from every JSIBase instance share one table; it is safe to read and change
        /// from the worker threads.
        /// </summary>
        public static IDictionary<int, System.Threading.Thread> threads = new System.Collections.Concurrent.ConcurrentDictionary<int, System.Threading.Thread>();
        private System.Random random;
        /// <summary> Shared by every instance, like the table its ids go into </summary>
        private static int threadId;


        public JSIBase(IWebView webView) : base(webView) { }


        /// <summary> Exibe avisos no console do aplicativo </summary>
        public void log(int level, string source, string text, object[] data = null)
        {
            // In a service the source gets a "Service" prefix. A null or empty source yields just
            // "Service", otherwise "Service: source".
            A.Log("JS", level, (webView.JSI.IsService ? "Service" + (source != null && source != "" ? ": " : "") : "") + source, text, data);
        }


        /// <summary> Função de teste. Retorna argument[0] </summary>
        /// <returns> Retorna o valor enviado no primeiro argumento </returns>
        public object test(object argument = null, JavascriptCallback callback = null)
        {
            A.Log(LogLevel.INFO, "JSI.Test", "Test funcion, returning Argument[0]", new[] { argument });

            // The script gets the argument back both through the callback and as the return value.
            callback?.Invoke(argument);

            return argument;
        }


        /// <summary> Fecha o aplicativo </summary>
        public void exit()
        {
        }
        

        /// <summary> Mostra ou esconde a visualização de serviço do dispositivo </summary>
        /// <param name="visivility"> True/False </param>
        public void serviceVisibility(bool visivility)
        {
        }
        

        /// <summary> Mostra ou esconde o carregamento de página </summary>
        /// <param name="visivility"> True/False </param>
        public void loading(bool visivility)
        {
            webView.Adapter.SetLoadingViewVisibility(visivility);
        }


        /// <summary> Exibe o erro de conexão </summary>
        public void connectionError(bool allowContinue = false)
        {
            if (webView.JSI.IsService)
                return;
            // The dialog needs the UI thread. The call returns at once and the alert result is
            // handled later.
            A.Helper.RunOnMainThread(async () =>
            {
                if (webView.UseLoadingView)
                    webView.Adapter.SetLoadingViewVisibility(true);

                // True means "Retry" was chosen. On "Exit", the exception is thrown inside the
                // main-thread delegate, not to the script that called.
                if (await ((Xamarin.Forms.Page)webView.Renderer.Page).DisplayAlert("Connection Error", "Please, retry in a few minutes.", "Retry", "Exit"))
                    webView.Driver.Reload();
                else if (!allowContinue && !A.IsDebug)
                    throw new System.Exception("Please, retry in a few minutes.");
            });
        }

        
        /// <summary> Invoca a variável javascript armazenada </summary>
        /// <param name="callback"> Variável de função javascript </param>
        /// <param name="arguments"> Argumentos que serão enviados a callback </param>
        public void invoke(JavascriptCallback callback, object[] arguments = null)
            => callback?.Invoke(arguments);


        /// <summary> Navigate to another screen </summary>
        public void link(string url)
        {
            webView.Driver.Navigate(url);
        }


        /// <summary> Open Url in native browser </summary>
        public void openInNavigator(string url)
            => Xamarin.Essentials.Launcher.TryOpenAsync(url);


        /// <summary> Faz um delay do processamento </summary>
        public void sleep(int milliseconds)
        {
            // Busy-waits in 50 ms steps on wall-clock time, so it blocks the calling thread and
            // can overshoot by up to one step. A value of zero or less still sleeps once.
            var startTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            long elapsed = startTime;
            while (elapsed - startTime <= milliseconds)
            {
                System.Threading.Thread.Sleep(50);
                elapsed = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }
        }


        /// <summary>
        /// Verifica em qual plataforma este aplicativo está rodando no momento.<br />
        /// <br />
        /// Legenda de representação de <i><a href="https://pt.wikipedia.org/wiki/Disjun%C3%A7%C3%A3o">Disjunção</a></i> na sequência de caracteres:<br />
        /// * u = UWP<br />
        /// * a,d = Android<br />
        /// * i = iOS<br />
        /// * m = macOS<br />
        /// * l = linux ( inclui Tizen, GTK, e qualquer outro linux )<br />
        /// * w = Win<br />
        /// </summary>
        public bool isPlatform(string allowed)
        {
            // Tizen and GTK both map to "l". Any platform name not listed returns false whatever
            // is allowed. A null allowed throws on the first Contains.
            switch (A.Platform)
            {
                case "Android":
                    return allowed.Contains("a") || allowed.Contains("d");

                case "iOS":
                    return allowed.Contains("i");

                case "UWP":
                    return allowed.Contains("u");

                case "Win":
                    return allowed.Contains("w");

                case "Tizen":
                    return allowed.Contains("l");

                case "GTK":
                    return allowed.Contains("l");

                case "macOS":
                    return allowed.Contains("m");

                default:
                    return false;
            }
        }


        /// <summary>
        /// Chama um função depois de um tempo<br />
        /// O retorno equivale ao threadId para a função JSIBase.clearTimeout
        /// </summary>
        public int setTimeout(int milliseconds, JavascriptCallback callback, object[] arguments = null)
        {
            // Long delays are split into equal ticks of at most a second: 2500 ms gives 3 ticks of
            // 833 ms.
            var waitTimes = (milliseconds < 1000) ? 1 : (int)Math.Ceiling(milliseconds / 1000.0);
            milliseconds = (milliseconds < 1000) ? milliseconds : milliseconds / waitTimes;

            // The id must be registered before Start, or the worker could find it missing and skip
            // the callback.
            var threadId = GetNewThreadId();
            var thread = A.Helper.RunOnThread(async () =>
            {
                for (int i = 0; i < waitTimes; i++)
                    await Task.Delay(milliseconds);

                lock (threads)
                {
                    // A missing id means cancelTimeout or ClearAllThreads removed it while
                    // waiting, so the callback is dropped.
                    if (!threads.ContainsKey(threadId))
                        return;
                }

                // Runs after the callback, even one that throws, so the id stays live during the call.
                try { callback?.Invoke(arguments); }
                finally { UnregisterThread(threadId); }
            }, false);

            RegisterThread(threadId, thread);
            thread.Start();

            return threadId;
        }


        /// <summary> Cancela timeout setado com JSIBase.setTimeout </summary>
        public void cancelTimeout(int threadId)
        {
            UnregisterThread(threadId);
        }


        /// <summary>
        /// Chama um função repetidamente, aguardando um tempo entre cada chamada<br />
        /// O retorno equivale ao threadId para a função JSIBase.clearInterval
        /// </summary>
        public int setInterval(int milliseconds, JavascriptCallback callback, object[] arguments = null)
        {
            // Same tick split as setTimeout: 1500 ms becomes two ticks of 750 ms per cycle.
            var waitTimes = (milliseconds < 1000) ? 1 : (int)Math.Ceiling(milliseconds / 1000.0);
            milliseconds = (milliseconds < 1000) ? milliseconds : milliseconds / waitTimes;

            var threadId = GetNewThreadId();
            var thread = A.Helper.RunOnThread(async () =>
            {
                // The locked check after the wait is what stops a callback that arrives after
                // cancellation.
                while (threads.ContainsKey(threadId))
                {
                    for (int i = 0; i < waitTimes; i++)
                        await Task.Delay(milliseconds);

                    lock (threads)
                    {
                        if (!threads.ContainsKey(threadId))
                            break;
                    }

                    callback?.Invoke(arguments);
                }
            }, false);

            RegisterThread(threadId, thread);
            thread.Start();

            return threadId;
        }


        /// <summary> Cancela interval setado com JSIBase.setInterval </summary>
        public void cancelInterval(int threadId)
        {
            UnregisterThread(threadId);
        }


        public void loadScript(string script)
        {
            webView.Renderer.EvaluateJavaScript(script);
        }


        /// <summary> Retorna valor aleatório entre o mínimo e máximo enviados </summary>
        public int rand(int min, int max)
        {
            // Created lazily and seeded with only the current millisecond (0–999), so few distinct
            // sequences are possible.
            if (random == null)
                random = new Random(DateTime.Now.Millisecond);

            // Next has an exclusive upper bound, so the +1 makes max inclusive: rand(1, 6) returns
            // 1 to 6. When max is int.MaxValue the sum overflows.
            return random.Next(min, max + 1);
        }


        /// <summary>
        /// Retorna true/false aleatório baseado em 1 para true<br />
        /// Ex. coin(2) irá retornar true em 1/2 do tempo ( 50% das vezes )<br />
        /// Ex. coin(4) irá retornar true em 1/4 do tempo ( 25% das vezes )
        /// </summary>
        public bool coin(int options, int over = 100)
        {
            // The bounds are decided without drawing. Otherwise options/over is the chance of
            // true: coin(25) with over 100 gives true 25% of the time.
            if (options <= 0) return false;
            if (options >= over) return true;

            return (options >= rand(1, over));
        }


        private int GetNewThreadId()
        {
            return System.Threading.Interlocked.Increment(ref threadId);
        }


        private void RegisterThread(int threadId, System.Threading.Thread thread)
        {
            // A duplicate id throws ArgumentException.
            threads.Add(threadId, thread);
        }


        private void UnregisterThread(int id)
        {
            lock (threads)
            {
                if (threads.ContainsKey(id))
                    threads.Remove(id);
            }
        }


        /// <summary>
        /// Removes ids only. Running workers see the missing id at their next check and stop
        /// without calling back.
        /// </summary>
        public void ClearAllThreads()
        {
            lock (threads)
            {
                foreach (var threadId in threads.Keys.ToList())
                    threads.Remove(threadId);
            }
        }

    }
}
