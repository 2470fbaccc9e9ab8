/*
 * Drives the JavaScript bridge through `JSI.Invoke` on the shared phone web view and checks the
 * JSON text that each module answers. `Call` serializes the argument array and passes the
 * module-and-method path, so each test is a series of request and reply pairs. Callbacks and
 * timers are checked by polling the host's printed output from `mark`, the output count taken when
 * the test class was constructed. `BridgeTests` also holds `JSIEnviorement`, a module that
 * `Bridge_rules` expects to answer `Enviorement_Time_zoneOffset` ahead of the shared module.
 */
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Melbenex.Tests
{
    /// <summary> A second module named Enviorement, found before the shared one </summary>
    public class JSIEnviorement : JSIModule
    {
        /// <summary>
        /// Only hands the web view to `JSIModule`; the module's methods are reached by path through
        /// `JSI.Invoke`.
        /// </summary>
        public JSIEnviorement(IWebView webView) : base(webView) { }

        /// <summary>
        /// The fixed 12345 is what `Bridge_rules` expects back from the path
        /// `Enviorement_Time_zoneOffset`.
        /// </summary>
        public int Time_zoneOffset() => 12345;
    }

    public class BridgeTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own `mark`, taken when
        /// it starts. `Printed(mark, ...)` then ignores lines printed by earlier tests.
        /// </summary>
        readonly JSI jsi = Phone.WebView.JSI;
        readonly int mark = Phone.Mark();

        /// <summary>
        /// Replies come back as JSON text, so strings arrive quoted (`"x"` as `"\"x\""`), and a
        /// failed call answers null.
        /// </summary>
        string Call(string path, object arguments) => jsi.Invoke(path, JsonConvert.SerializeObject(arguments));

        /// <summary>
        /// Every call makes a fresh uniquely named folder, so files from other tests or runs never
        /// collide. The folder is created but the file is not.
        /// </summary>
        static string TempPath(string name)
        {
            var folder = Path.Combine(Path.GetTempPath(), "melbenex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        [Fact]
        public void Base_callbacks_timers_and_chance()
        {
            // The string reply is echoed back as JSON. The second argument is run as a constructor
            // call with the first argument serialized into it.
            Assert.Equal("\"x\"", Call("Base_test", new object[] { "x", "function (v){ tested(v); }" }));
            Assert.True(Phone.Printed(mark, "[script] new function (v){ tested(v); }(\"x\");"));

            // The inner array is spread into the call's arguments, each written as JSON (`"a",
            // true`).
            Call("Base_invoke", new object[] { "function (a, b){ invoked(a, b); }", new object[] { "a", true } });
            Assert.True(Phone.Printed(mark, "[script] new function (a, b){ invoked(a, b); }(\"a\", true);"));

            Call("Base_setTimeout", new object[] { 50, "function (){ fired(); }" });
            var cancelled = Call("Base_setTimeout", new object[] { 300, "function (){ cancelled(); }" });
            // The reply to `setTimeout` is a bare integer id, which is passed to `cancelTimeout`.
            // The 600 ms wait outlasts the 300 ms delay, proving the cancelled callback never ran.
            Call("Base_cancelTimeout", new object[] { int.Parse(cancelled) });
            Assert.True(Phone.Printed(mark, "fired()"));
            Assert.False(Phone.Printed(mark, "cancelled()", 600));

            // Timers of two web views get ids of their own, and a delay is kept to its fraction of a second
            var ids = new[] { new WebView().JSI, new WebView().JSI }.Select(other => int.Parse(other.Invoke("Base_setTimeout", "[300, null]")));
            // `Select` is lazy, so both timers are created while `Distinct().Count()` enumerates.
            // Each uses a null callback.
            Assert.Equal(2, ids.Distinct().Count());
            Call("Base_setTimeout", new object[] { 1900, "function (){ late(); }" });
            // If the delay were cut to whole seconds (1900 to 1000 ms), it would fire inside this
            // 1500 ms wait. The next line's default 5000 ms wait covers the full 1900 ms.
            Assert.False(Phone.Printed(mark, "late()", 1500));
            Assert.True(Phone.Printed(mark, "late()"));

            for (int i = 0; i < 50; i++)
                Assert.InRange(int.Parse(Call("Base_rand", new object[] { 3, 5 })), 3, 5);
            // The expected replies for `coin(0)` and `coin(4, 4)` are fixed, not random.
            Assert.Equal("false", Call("Base_coin", new object[] { 0 }));
            Assert.Equal("true", Call("Base_coin", new object[] { 4, 4 }));
        }

        [Fact]
        public void Enviorement_answers_from_the_device_and_clock()
        {
            // The test battery is set to 0.3, and the bridge is expected to answer the level as
            // the whole number 30.
            Xamarin.Essentials.Battery.Set(0.3, Xamarin.Essentials.BatteryState.Discharging, Xamarin.Essentials.BatteryPowerSource.Battery);
            Assert.Equal("30", Call("Enviorement_Battery_level", new object[0]));
            var milliseconds = double.Parse(Call("Enviorement_Time_milistamp", new object[0]));
            // The milliseconds stamp divided by 1000 must lie within one second of the seconds
            // stamp, allowing for the moment between the two calls.
            Assert.InRange(milliseconds / 1000 - int.Parse(Call("Enviorement_Time_stamp", new object[0])), -1, 1);
        }

        [Fact]
        public void Var_keeps_values_by_lower_case_key()
        {
            Call("Var_set", new object[] { "Key", new { a = 1 } });
            // Setting `Key` and checking `KEY` show that lookups ignore case.
            Assert.Equal("true", Call("Var_isset", new object[] { "KEY" }));
            Assert.Equal("{\"a\":1}", Call("Var_get", new object[] { "key" }));
            Call("Var_unset", new object[] { "key" });
            // Once a key is unset, `get` answers JSON `null`.
            Assert.Equal("null", Call("Var_get", new object[] { "key" }));
        }

        [Fact]
        public void Ini_value_survives_a_new_web_view()
        {
            Call("Ini_set", new object[] { "Survivor", new[] { 1, 2 } });
            var other = new WebView().JSI;
            // A second, new web view reads the value, so `Ini` storage outlives one view. The
            // lower-case key still matches `Survivor`.
            Assert.Equal("[1,2]", other.Invoke("Ini_get", "[\"survivor\"]"));
            other.Invoke("Ini_unset", "[\"survivor\"]");
            // An unset done through the other view is seen by this one.
            Assert.Equal("false", Call("Ini_isset", new object[] { "survivor" }));
        }

        [Fact]
        public void Crypt_digests_and_A1()
        {
            // This is the standard SHA-256 test vector for "abc", answered as lower-case hex.
            Assert.Equal("\"ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad\"", Call("Crypt_SHA256_hash", new object[] { "abc" }));
            Assert.Equal("\"131.132\"", Call("Crypt_A1_encode", new object[] { "AB" }));
            // Encoding and then decoding text with a non-ASCII letter, a comma and a space must
            // give the same text back.
            Assert.Equal("\"Olá, A1\"", Call("Crypt_A1_decode", new object[] { JsonConvert.DeserializeObject<string>(Call("Crypt_A1_encode", new object[] { "Olá, A1" })) }));
        }

        [Fact]
        public void Media_image_to_base64_and_back_to_file()
        {
            var source = TempPath("source.png");
            // Draws a blank 40x20 PNG as the input image.
            using (var image = new Image<Rgba32>(40, 20))
                image.SaveAsPng(source);

            // The reply is a PNG data URI.
            var data = JsonConvert.DeserializeObject<string>(Call("Media_imageToBase64", new object[] { source, -1, 10 }));
            Assert.StartsWith("data:image/png;base64,", data);

            var copy = TempPath("copy.png");
            Assert.Equal("true", Call("Media_base64ToFile", new object[] { copy, data }));
            using (var image = Image.Load(copy))
                Assert.Equal((10, 5), (image.Width, image.Height));
        }

        [Fact]
        public void HTTP_verbs_upload_cookie_and_header()
        {
            // The echo server answers `method path X-Test Cookie body`, each part separated by a
            // single space.
            var url = Phone.Server;
            // The header and cookie set here go with every later request in this test, which is
            // why `h1` and `sent=a%20b` appear in each reply.
            Call("HTTP_Header_set", new object[] { "X-Test", "h1" });
            Call("HTTP_Cookie_setValue", new object[] { "http://127.0.0.1", "sent", "a b" });

            // A GET has an empty body, which leaves the trailing space.
            Assert.Equal("GET /g h1 sent=a%20b ", JsonConvert.DeserializeObject<string>(Call("HTTP_get", new object[] { url + "g" })));
            // An object is posted as form fields (`a=1`), while the array on the next line is
            // posted as JSON.
            Assert.Equal("POST /p h1 sent=a%20b a=1", JsonConvert.DeserializeObject<string>(Call("HTTP_post", new object[] { url + "p", new { a = "1" } })));
            Assert.Equal("POST /p h1 sent=a%20b [1,2]", JsonConvert.DeserializeObject<string>(Call("HTTP_post", new object[] { url + "p", new[] { 1, 2 } })));
            Assert.StartsWith("DELETE /d h1", JsonConvert.DeserializeObject<string>(Call("HTTP_delete", new object[] { url + "d" })));

            var file = TempPath("upload.txt");
            File.WriteAllText(file, "attached");
            // Uploads the written file under id `f` with form field `k`. The echoed body must hold
            // both the file text and the field.
            var upload = JsonConvert.DeserializeObject<string>(Call("HTTP_Post_upload", new object[] { url + "up", new { k = "v" }, new[] { new { source = file, id = "f", name = "upload.txt" } } }));
            Assert.Contains("attached", upload);
            Assert.Contains("name=k", upload);
            // A mime type that cannot be parsed makes the upload answer null instead of sending.
            Assert.Null(Call("HTTP_Post_upload", new object[] { url + "up", new { k = "v" }, new[] { new { source = file, mime = "not a mime" } } }));

            // A client that has sent requests can still change its decompression
            Call("HTTP_configure", new object[] { "AutomaticDecompression", false });
            // The setting is read back after requests have already been sent.
            Assert.Equal("false", Call("HTTP_configuration", new object[] { "AutomaticDecompression" }));

            // `/cookie` sets `served=yes` on path `/` and `deep=1` on path `/echo`.
            Call("HTTP_get", new object[] { url + "cookie" });
            Assert.Equal("\"yes\"", Call("HTTP_Cookie_get", new object[] { "http://127.0.0.1", "served" }));
            // Listing by the domain with a leading dot still finds the cookie set for the host.
            Assert.Contains("\"Name\":\"served\"", Call("HTTP_Cookies_get", new object[] { ".127.0.0.1" }));
            // Listing decodes the values it answers, not the cookies sent
            Assert.Contains("sent=a%20b", JsonConvert.DeserializeObject<string>(Call("HTTP_get", new object[] { url + "g" })));
            // Every cookie of that name is unset, whatever its path
            Call("HTTP_Cookie_set", new object[] { "http://127.0.0.1", "twin", "1", false, "/" });
            // The same name is set on two paths; unsetting from the `/echo` URL must remove both.
            Call("HTTP_Cookie_set", new object[] { "http://127.0.0.1", "twin", "2", false, "/echo" });
            Call("HTTP_Cookie_unset", new object[] { "http://127.0.0.1/echo", "twin" });
            Assert.DoesNotContain("twin", JsonConvert.DeserializeObject<string>(Call("HTTP_get", new object[] { url + "echo" })));
            // The server answers 404 for `/missing`, and the bridge answers `null`.
            Assert.Equal("null", Call("HTTP_get", new object[] { url + "missing" }));
            Call("HTTP_Cookies_clear", new object[0]);
            // After `clear`, the Cookie header is empty, leaving two spaces between `h1` and the
            // empty body. The `/echo` cookie `deep` is gone as well.
            Assert.Equal("GET /echo h1  ", JsonConvert.DeserializeObject<string>(Call("HTTP_get", new object[] { url + "echo" })));
            Assert.Equal("[]", Call("HTTP_Cookies_get", new object[0]));

            // When a callback is given, the reply text is passed to it and shows up in the printed
            // script.
            Call("HTTP_get", new object[] { url + "g", "function (reply){ got(reply); }" });
            Assert.True(Phone.Printed(mark, "}(\"GET /g h1"));
        }

        [Fact]
        public void Disk_directories_and_files()
        {
            var folder = TempPath("disk");
            var file = Path.Combine(folder, "a.txt");
            // `TempPath` created only the parent folder, so `disk` itself is new here.
            Assert.Equal("true", Call("Disk_Dir_create", new object[] { folder }));
            Assert.Equal("true", Call("Disk_File_write", new object[] { file, "written" }));
            Assert.Equal("\"written\"", Call("Disk_File_read", new object[] { file }));
            Assert.Equal("true", Call("Disk_File_copy", new object[] { file, file + ".copy" }));
            // The listing holds `a.txt` and its `.copy`.
            Assert.Equal(2, JsonConvert.DeserializeObject<List<string>>(Call("Disk_Dir_list", new object[] { folder })).Count);
            Assert.Equal("true", Call("Disk_File_delete", new object[] { file }));
            Assert.Equal("false", Call("Disk_File_exists", new object[] { file }));
            // The base name drops the extension and works on the path string alone, since the file
            // was deleted above.
            Assert.Equal("\"a\"", Call("Disk_Path_baseName", new object[] { file }));
        }

        [Fact]
        public void SQLi_executes_queries_commits_and_rolls_back()
        {
            Assert.Equal("true", Call("SQLi_open", new object[] { TempPath("db.sqlite") }));
            Call("SQLi_execute", new object[] { "CREATE TABLE t (a INTEGER, b TEXT)" });
            // An insert answers its affected row count.
            Assert.Equal("1", Call("SQLi_execute", new object[] { "INSERT INTO t VALUES (1, 'one')" }));
            Assert.Equal("true", Call("SQLi_commit", new object[0]));

            Call("SQLi_execute", new object[] { "INSERT INTO t VALUES (2, 'two')" });
            // `scalar` sees the uncommitted second row, so the count is 2 before the rollback.
            Assert.Equal("2", Call("SQLi_scalar", new object[] { "SELECT count(*) FROM t" }));
            Assert.Equal("true", Call("SQLi_rollback", new object[0]));
            Assert.Equal("[{\"a\":1,\"b\":\"one\"}]", Call("SQLi_query", new object[] { "SELECT a, b FROM t" }));
            // Two result columns are both named `a`: the later one (`a` = 1) overwrites `b`'s
            // "one", leaving a single key.
            Assert.Equal("[{\"a\":1}]", Call("SQLi_query", new object[] { "SELECT b AS a, a FROM t" }));
            // After the rollback, the test expects `commit` to answer false.
            Assert.Equal("false", Call("SQLi_commit", new object[0]));
            Call("SQLi_close", new object[0]);
        }

        [Fact]
        public void Bridge_rules()
        {
            var logs = new List<string>();
            // Records the level and text of each log entry, under a lock in case entries arrive
            // from another thread.
            Action<string, LogLevel, string, string, object[]> log = (origin, level, source, text, data) => { lock (logs) logs.Add(level + " " + text); };
            A.Helper.OnLog += log;
            try
            {
                // A bare `?` path answers a fixed text instead of calling a module.
                Assert.Equal("vd", jsi.Invoke("?", ""));
                // A path with no underscore cannot be split into module and method, so the call
                // answers null and logs an error.
                Assert.Null(jsi.Invoke("Nomodulepath", "[]"));
                Assert.Contains(logs, l => l.StartsWith("ERROR Malformed methodPath"));
                // Broken JSON arguments answer null and log an error instead of throwing.
                Assert.Null(jsi.Invoke("Base_test", "[1,"));
                Assert.Contains(logs, l => l.StartsWith("ERROR Malformed arguments JSON"));
                // Two arguments for a one-string method match no overload. The log names the
                // expected signature.
                Assert.Null(jsi.Invoke("Crypt_MD5_hash", "[1, 2]"));
                Assert.Contains(logs, l => l.Contains("MD5_hash(String data)"));

                // An empty argument string is accepted as no arguments.
                Assert.Equal("12345", jsi.Invoke("Enviorement_Time_zoneOffset", ""));
                // `JSIEnviorement` declares no `jsi`, yet the path is still expected to answer
                // `true`.
                Assert.Equal("true", jsi.Invoke("Enviorement_jsi", ""));
            }
            finally
            {
                // Unsubscribes in `finally` so the handler does not outlive the test, even when an
                // assertion fails.
                A.Helper.OnLog -= log;
            }
        }
    }
}
