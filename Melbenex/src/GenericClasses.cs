/*
 * Wraps a JavaScript function or call expression sent from the page so native code can run it
 * later in that page's web view. The constructor decides whether the script is a function literal
 * and, if so, reads its parameter names. Invoke turns native arguments into JavaScript literals
 * and evaluates either "new <function>(args);" or the call expression with the arguments appended.
 * JSIModule holds the web view that every bridge module is built with, and JSI constructs each
 * module through its single-argument constructor.
 */
using Newtonsoft.Json;
using System;
using System.Linq;


namespace Melbenex
{
    /// <summary> Representação da base para os módulos da classe JSI </summary>
    public abstract class JSIModule
    {
        /// <summary>
        /// Set once per module instance; JSI passes the same web view to every module it creates.
        /// </summary>
        public readonly IWebView webView;
        /// <summary>
        /// JSI creates modules with Activator.CreateInstance(type, webView), so every subclass
        /// needs a public constructor taking just this argument.
        /// </summary>
        public JSIModule(IWebView webView)
        {
            this.webView = webView;
        }
    }

    /// <summary>
    /// Classe para controle de conexão entre funções javascript e nativas<br />
    /// Esta classe deve sempre ser iniciada pelas funções desta aplicação<br />
    /// Garante a criação de uma função javascript que refere corretamente a instancia atual
    /// </summary>    
    public class JavascriptCallback
    {
        
        private readonly IWebView webView;
        private readonly string script;
        /// <summary>
        /// Parameter names of a function literal, with spaces removed; stays null when the script
        /// isn't a function literal or is null.
        /// </summary>
        public readonly string[] ArgumentsInfo;
        /// <summary>
        /// Starts true and is cleared by any failed shape check in the constructor; a null script
        /// leaves it true.
        /// </summary>
        public bool IsFunction = true;


        /// <summary>
        /// Classe para controle de conexão entre funções javascript e nativas<br />
        /// Esta classe deve sempre ser iniciada pelas funções desta aplicação<br />
        /// Garante a criação de uma função javascript que refere corretamente a instancia atual
        /// </summary>
        public JavascriptCallback(IWebView webView, string script)
        {
            this.webView = webView;
            // A null script makes a callback that Invoke silently skips; ArgumentsInfo also stays
            // null in that case.
            if (script == null)
                return;

            //sobre script
            if (IsFunction && script.Length < 11)                        IsFunction = false;
            // Function literal test: at least 11 characters, a final '}', and a start of "function
            // (" or "function(". So "function(a){ }" passes, while an arrow function or a bare
            // name such as "done" is treated as a call expression.
            if (IsFunction && script[script.Length - 1] != '}')          IsFunction = false;
            if (IsFunction && !script.StartsWith("function ("))
                if (IsFunction && !script.StartsWith("function("))       IsFunction = false;
            this.script = script;

            //sobre arguments
            if (IsFunction)
            {
                // Parameter names come from the text between the first '(' and the first ')':
                // "function (a, b) { ... }" gives "a, b", then "a,b", then ["a", "b"];
                // "function(){}" gives an empty array.
                string tempString = script.Substring(0, script.IndexOf(')'));
                    tempString = tempString.Substring(tempString.IndexOf('(') + 1);
                    tempString = tempString.Replace(" ", "");
                ArgumentsInfo = tempString.Length == 0 ? new string[0] : tempString.Split(',');
            }
        }


        /// <summary>
        /// Returns the script exactly as received, or null for a null script.
        /// </summary>
        public new string ToString()
        {
            return script;
        }

        public void Invoke(object[] argumentsInvoke)
        {
            if (script == null) return; //deve ignorar o callback


            // origem
            if (IsFunction && ArgumentsInfo.Length > (argumentsInvoke == null ? 0 : argumentsInvoke.Length))
                try {
                    // Supplying fewer native arguments than the function declares is only logged
                    // as a warning; the call still goes ahead and the missing parameters are
                    // undefined in JavaScript.
                    throw new ArgumentException("JavascriptCallback(" + string.Join(", ", ArgumentsInfo) + ")  expect " + ArgumentsInfo.Length + " argument and native invoke only fill " + (argumentsInvoke == null ? 0 : argumentsInvoke.Length));
                } catch (Exception e)
                {
                    A.Log(LogLevel.WARNING, "JSI.JavascriptCallback", e.GetType().Name + ": " + (e.InnerException != null ? e.InnerException.Message : e.Message) + " " + e.StackTrace);
                }


            // funções javascript que usam JSON.parse
            string args = "";
            if (argumentsInvoke != null)
                foreach (var argumentObject in argumentsInvoke)
                {
                    args += (args.Length == 0 ? "" : ", ");
                    if (argumentObject == null)
                        args += "null";
                    else
                    {
                        // Types are matched exactly: null gives null, int its decimal digits, bool
                        // true or false, another JavascriptCallback its raw script, and anything
                        // else JSON.parse over its serialized JSON, so a long or double takes the
                        // JSON.parse path.
                        var type = argumentObject.GetType();
                        if (type == typeof(string))
                            args += A.Helper.EscapeDoubleQuote((string)argumentObject, true);
                        else if (type == typeof(int))
                            args += (int)argumentObject;
                        else if (type == typeof(bool))
                            args += (bool)argumentObject ? "true" : "false";
                        else if (type == typeof(JavascriptCallback))
                            args += ((JavascriptCallback)argumentObject).script;
                        else
                            args += "JSON.parse(" + A.Helper.EscapeDoubleQuote(JsonConvert.SerializeObject(argumentObject), true) + ")";
                    }
                }


            //varíavel de função javascript
            if (IsFunction)
                webView.Renderer.EvaluateJavaScript("new " + script + "(" + args + ");");
            else //hipoteticamente é uma função normal nativa
            {
                // A non-function script is turned into a call: one trailing ';' and one trailing
                // ')' are removed, '(' is added when none follows the name, and ', ' when earlier
                // arguments remain. With Invoke(5), "done" becomes "done(5);" and "done(1)"
                // becomes "done(1, 5);".
                var funcName = script;
                if (funcName.EndsWith(";")) funcName = funcName.Substring(0, funcName.Length - 1);
                    funcName = funcName.Trim();
                if (funcName.EndsWith(")")) funcName = funcName.Substring(0, funcName.Length - 1);
                    funcName = funcName.Trim();
                if (!(funcName.IndexOf('(') > 0)) funcName += "(";
                if (!funcName.EndsWith("(")) funcName += ", ";

                webView.Renderer.EvaluateJavaScript(funcName + args + ");");
            }

        }

        /// <summary>
        /// The fixed-arity overloads only pack their arguments into an array for Invoke(object[]);
        /// Invoke() passes null, which produces an empty argument list.
        /// </summary>
        public void Invoke()
            => Invoke(null);

        public void Invoke(object argument1)
            => Invoke(new object[] { argument1 });

        public void Invoke(object argument1, object argument2)
            => Invoke(new object[] { argument1, argument2 });

        public void Invoke(object argument1, object argument2, object argument3)
            => Invoke(new object[] { argument1, argument2, argument3 });

        public void Invoke(object argument1, object argument2, object argument3, object argument4)
            => Invoke(new object[] { argument1, argument2, argument3, argument4 });

        public void Invoke(object argument1, object argument2, object argument3, object argument4, object argument5)
            => Invoke(new object[] { argument1, argument2, argument3, argument4, argument5 });

        public void Invoke(object argument1, object argument2, object argument3, object argument4, object argument5, object argument6)
            => Invoke(new object[] { argument1, argument2, argument3, argument4, argument5, argument6 });

        public void Invoke(object argument1, object argument2, object argument3, object argument4, object argument5, object argument6, object argument7)
            => Invoke(new object[] { argument1, argument2, argument3, argument4, argument5, argument6, argument7 });

        public void Invoke(object argument1, object argument2, object argument3, object argument4, object argument5, object argument6, object argument7, object argument8)
            => Invoke(new object[] { argument1, argument2, argument3, argument4, argument5, argument6, argument7, argument8 });

        public void Invoke(object argument1, object argument2, object argument3, object argument4, object argument5, object argument6, object argument7, object argument8, object argument9)
            => Invoke(new object[] { argument1, argument2, argument3, argument4, argument5, argument6, argument7, argument8, argument9 });

        public void Invoke(object argument1, object argument2, object argument3, object argument4, object argument5, object argument6, object argument7, object argument8, object argument9, object argument10)
            => Invoke(new object[] { argument1, argument2, argument3, argument4, argument5, argument6, argument7, argument8, argument9, argument10 });

    }

}
