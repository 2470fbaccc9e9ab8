/*
 * Routes calls from page JavaScript to native module methods. The constructor finds module classes
 * by reflection, instantiates each with the web view and groups the instances by their type name
 * without its first three characters. String Invoke splits "Module_method", decodes the JSON
 * argument array, dispatches through the object-based Invoke and returns the result serialized as
 * JSON. Dispatch tries each public method of that name in module order and calls the first one
 * whose parameters Arguments can fill, converting JSON values as needed. Failures in the string
 * entry point are logged and answered with null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Melbenex
{
    /// <summary> Representação da interface JSON para o sistema nativo </summary>
    public partial class JSI
    {

        /// <summary>
        /// Read by modules such as JSIBase to label log sources and to skip dialogs when the bridge
        /// runs for a service.
        /// </summary>
        public bool IsService = false;
        #region -===-===- Init -===-===-

        /// <summary>
        /// Appended after the reflected types, so these modules come last in each name's list and
        /// modules of the same name found in other assemblies are tried first.
        /// </summary>
        private static readonly Type[] BaseModulesTypes = new Type[] { typeof(JSIBase), typeof(JSIEnviorement), typeof(JSIVar), typeof(JSIIni), typeof(JSICrypt), typeof(JSIMedia), typeof(JSIHTTP), typeof(JSIDisk), typeof(JSIUser), typeof(JSIPlatform), typeof(JSIView), typeof(JSIAdmob), typeof(JSISQLi) };

        readonly IWebView webView;
        /// <summary>
        /// Keyed by type name without its first three characters, so JSIBase is stored under "Base"
        /// and called as "Base_method"; a list because several types can share a name.
        /// </summary>
        readonly Dictionary<string, List<JSIModule>> Modules = new Dictionary<string, List<JSIModule>>();

        /// <summary> Representação da interface JSON para o sistema nativo </summary>
        public JSI(IWebView webView)
        {
            this.webView = webView;

            foreach (System.Type type in EnumerateTypesOfJSIModule<JSIModule>())
            {
                // Only types whose names start with "JSI" are enumerated, so dropping three
                // characters leaves the module name.
                var name = type.Name.Substring(3);
                // On Windows a View or Admob module is kept only when its full type name,
                // lowercased, contains ".win."; on other platforms every one is kept.
                if ((name == "View" || name == "Admob") && (A.Platform == "Win" ? !type.FullName.ToLower().Contains(".win.") : false))
                    continue;

                if (!Modules.ContainsKey(name))
                    Modules.Add(name, new List<JSIModule>());

                // A type listed twice, as a base type can be, gets a second instance placed after
                // the first, whose methods are tried first.
                Modules[name].Add((JSIModule)Activator.CreateInstance(type, webView));
            }

        }

        #endregion

        #region -===-===- TaskWork -===-===-

        public String Invoke(String methodPath, String argumentsJSONEncoded)
        {
            // The "?" method path with an empty argument string is answered with a fixed string
            // before any parsing or module lookup.
            if (methodPath == "?" && argumentsJSONEncoded == "")
                return "vd";

            int splitPosition;
            string moduleName = null, methodName = null;
            object[] arguments = null;

            #region Split Methodpath and check if it's valid
            try
            {
                // Splits at the first underscore, so "Crypt_SHA256_hash" calls method
                // "SHA256_hash" of module "Crypt". Without an underscore IndexOf gives -1,
                // Substring throws, and the call is logged and answered with null.
                splitPosition = methodPath.IndexOf('_');
                moduleName = methodPath.Substring(0, splitPosition);
                methodName = methodPath.Substring(splitPosition + 1);
            }
            catch (Exception e)
            {
                A.Log(LogLevel.ERROR, "JSI", "Malformed methodPath. " + (e.InnerException != null ? e.InnerException.Message : e.Message), new[] { methodPath, argumentsJSONEncoded });
                return null;
            }
            #endregion

            #region Deserialize arguments
            try
            {
                // An empty string means no arguments; otherwise the text must be a JSON array.
                // Json.NET yields integers as long, fractions as double, and nested objects or
                // arrays as JToken, which Arguments later converts.
                arguments = argumentsJSONEncoded == "" ? null : JsonConvert.DeserializeObject<object[]>(argumentsJSONEncoded);
            } catch (Exception e)
            {
                A.Log(LogLevel.ERROR, "JSI", "Malformed arguments JSON. " + (e.InnerException != null ? e.InnerException.Message : e.Message), new[] { moduleName, methodName, argumentsJSONEncoded });
                return null;
            }
            #endregion

            #region Invoke native
            try
            {
                // A method returning void gives null, which is serialized as "null".
                return JsonConvert.SerializeObject(Invoke(moduleName, methodName, arguments, true));
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the target method arrive wrapped by reflection, so the
                // inner message is the one logged.
                A.Log(LogLevel.ERROR, "JSI", ex.GetType().Name + ": " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message) + " " + ex.StackTrace, (arguments == null ? new[] { moduleName, methodName } : new object[] { moduleName, methodName, arguments }));
            }
            #endregion

            // Reached only when the native call threw; the page gets null, the same as for
            // malformed input.
            return null;
        }

        /// <summary>
        /// Calls the first module of that name (platform before base) with a public method of that
        /// name whose parameters take the arguments; missing trailing ones take their defaults.
        /// Arguments decoded from the page's JSON are converted to the parameter types.
        /// </summary>
        public dynamic Invoke(string moduleName, string methodName, object[] arguments = null, bool fromJSON = false)
        {
            // An unknown module throws, which the string entry point logs and turns into null.
            if (!Modules.ContainsKey(moduleName))
                throw new MissingMethodException("No module named " + moduleName);

            var tried = new List<MethodInfo>();
            // Modules are tried in list order and, inside each, the public methods with that
            // exact, case-sensitive name; the first whose parameters accept the arguments is
            // called and later candidates are ignored.
            foreach (JSIModule module in Modules[moduleName])
                foreach (MethodInfo method in module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (method.Name != methodName)
                        continue;

                    tried.Add(method);
                    // Null arguments count as an empty list, so a method whose parameters all have
                    // defaults still fits.
                    var values = Arguments(method.GetParameters(), arguments ?? new object[0], fromJSON);
                    if (values != null)
                        return method.Invoke(method.IsStatic ? null : module, values);
                }

            // No method fits: the error lists the signatures of those of that name.
            var signatures = tried.Select(method => method.DeclaringType.FullName + "." + methodName + "(" + ParametersInfoAsLine(method.GetParameters()) + ")");
            // Thrown when nothing fits; the message lists each tried signature, or "none" when no
            // method had that name.
            throw new MissingMethodException("No " + moduleName + "_" + methodName + " takes these arguments. Signatures: " + (tried.Count == 0 ? "none" : string.Join("; ", signatures)));
        }

        /// <summary> The values for the parameters, or null when the arguments don't fit them </summary>
        private object[] Arguments(ParameterInfo[] parameters, object[] arguments, bool fromJSON)
        {
            // More arguments than parameters never fit; fewer can, when every missing trailing
            // parameter has a default.
            if (arguments.Length > parameters.Length)
                return null;

            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // An argument is taken as is when it already has the parameter type, for example a
                // string for a string parameter or a long for an object parameter; any other
                // conversion is allowed only for calls decoded from JSON.
                var type = parameters[i].ParameterType;
                if (i >= arguments.Length)
                {
                    if (!parameters[i].HasDefaultValue)
                        return null;
                    values[i] = parameters[i].DefaultValue;
                }
                else if (arguments[i] == null)
                {
                    // Null fits a reference or Nullable<T> parameter, leaving its value null, but
                    // not a plain value type such as int.
                    if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                        return null;
                }
                else if (type.IsInstanceOfType(arguments[i]))
                    values[i] = arguments[i];
                else if (!fromJSON)
                    return null;
                else if (type == typeof(JavascriptCallback) && arguments[i] is string script)
                    values[i] = new JavascriptCallback(webView, script);
                else if (arguments[i] is JToken || (arguments[i] is long || arguments[i] is double) && type.IsPrimitive && type != typeof(bool) && type != typeof(char))
                    try
                    {
                        // A string becomes a JavascriptCallback for a callback parameter. JTokens
                        // convert through Json.NET, and long or double through Convert.ChangeType
                        // to numeric primitives other than bool and char: long 5 becomes int 5,
                        // double 2.5 becomes int 2, and long 3000000000 overflows int.
                        values[i] = arguments[i] is JToken token ? token.ToObject(type) : Convert.ChangeType(arguments[i], type);
                    }
                    catch
                    {
                        // A failed conversion means this method doesn't fit, so Invoke moves on to
                        // the next candidate instead of failing.
                        return null;
                    }
                else
                    return null;
            }

            // Full array, defaults and nulls included, ready for MethodInfo.Invoke.
            return values;
        }

        #endregion

        #region -===-===- Methods -===-===-

        private List<System.Type> EnumerateTypesOfJSIModule<T>()
        {
            List<System.Type> types = new List<System.Type>();
            // Pass 1 takes platform assemblies outside the listed prefixes, pass 2 the other
            // assemblies outside those prefixes, and pass 3 the "Melbenex." ones. The pass order
            // sets the order of modules in each list.
            for (byte i = 1; i <= 3; i++)
            {
                // Only assemblies already loaded into the current domain are scanned.
                foreach (Assembly targetAssembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Passes 1 and 2 skip the framework, Xamarin and Melbenex assemblies by name
                    // prefix.
                    if ((i == 1 || i == 2) && (
                        targetAssembly.FullName.StartsWith("Melbenex,") ||
                        targetAssembly.FullName.StartsWith("Melbenex.") ||
                        targetAssembly.FullName.StartsWith("mscorlib,") ||
                        targetAssembly.FullName.StartsWith("Windows,") ||
                        targetAssembly.FullName.StartsWith("System,") ||
                        targetAssembly.FullName.StartsWith("System.") ||
                        targetAssembly.FullName.StartsWith("Xamarin.Forms.") ||
                        targetAssembly.FullName.StartsWith("Xamarin.Essentials,") ||
                        targetAssembly.FullName.StartsWith("netstandard,") ||
                        false)) continue;

                    // Pass 1 keeps only assemblies whose name contains a platform marker such as
                    // ".Droid" or ".iOS".
                    if (i == 1 && (
                        !targetAssembly.FullName.Contains(".Win") &&
                        !targetAssembly.FullName.Contains(".Droid") &&
                        !targetAssembly.FullName.Contains(".Android") &&
                        !targetAssembly.FullName.Contains(".iOS") &&
                        !targetAssembly.FullName.Contains(".UWP") &&
                        true)) continue;

                    // Pass 2 takes the rest, leaving out platform assemblies and any ".HotReload"
                    // one.
                    if (i == 2 && (
                        targetAssembly.FullName.Contains(".Win") ||
                        targetAssembly.FullName.Contains(".Droid") ||
                        targetAssembly.FullName.Contains(".HotReload") ||
                        targetAssembly.FullName.Contains(".Android") ||
                        targetAssembly.FullName.Contains(".iOS") ||
                        targetAssembly.FullName.Contains(".UWP") ||
                        false)) continue;

                    if (i == 3 && (
                        !targetAssembly.FullName.StartsWith("Melbenex.") ||
                        false)) continue;

                    // A type qualifies when it is a class deriving from T, directly or not, and
                    // its name starts with "JSI"; its namespace doesn't matter.
                    foreach (System.Type type in targetAssembly.GetTypes())
                        if (type.IsClass && type.IsSubclassOf(typeof(T)) && type.Name.StartsWith("JSI"))
                            types.Add(type);
                }
            }

            // Base types can also be found in pass 3 if they live in a "Melbenex." assembly, so
            // duplicates are possible.
            types.AddRange(BaseModulesTypes);

            return types;
        }

        /// <summary> Converte ParameterInfo[] para string de argumentos com tipo e nome </summary>
        private string ParametersInfoAsLine(ParameterInfo[] parametersInfo)
        {
            // Builds "Type name" pairs with a quoted default where one exists: log(int level,
            // string source, string text, object[] data = null) reads "Int32 level, String source,
            // String text, Object[] data = "null"". Each pair starts with ", ", and the first two
            // characters are cut at the end.
            string line = "";
            foreach (var parameterInfo in parametersInfo)
                line += ", " + parameterInfo.ParameterType.Name + " " + parameterInfo.Name + (parameterInfo.HasDefaultValue ? " = \"" + (parameterInfo.DefaultValue == null ? "null" : parameterInfo.DefaultValue.ToString()) + "\"" : "");
            return (line == "") ? "" : line.Substring(2);
        }

        #endregion

    }
}
