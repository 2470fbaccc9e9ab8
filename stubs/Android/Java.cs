// Stand-in for Java.Lang, Java.IO and Android.Runtime: objects get a handle the way Java peers
// do, so a [Register]ed callback can be reached through its connector as the Java side would.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        static readonly Dictionary<IntPtr, Object> peers = new Dictionary<IntPtr, Object>();
        static long lastHandle;

        public Object()
        {
            Handle = (IntPtr)Interlocked.Increment(ref lastHandle);
            lock (peers)
                peers[Handle] = this;
        }

        public IntPtr Handle { get; }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, Android.Runtime.JniHandleOwnership transfer) where T : class
            => GetObject<T>(handle, transfer);

        public static T GetObject<T>(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) where T : class
        {
            lock (peers)
                return peers.TryGetValue(handle, out var peer) ? peer as T : null;
        }

        public void Dispose()
        {
            lock (peers)
                peers.Remove(Handle);
        }
    }

    public class Class : Object
    {
        public Type Type { get; private set; }

        public static Class FromType(Type type) => new Class { Type = type };
    }

    public static class JavaSystem
    {
        public static string Getenv(string name) => System.Environment.GetEnvironmentVariable(name);

        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = path;

        public string AbsolutePath { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// The delegate is returned unwrapped, while Xamarin.Android wraps it to marshal
        /// exceptions.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    /// <summary> What the Java side does for a callback: finds the [Register]ed method and calls its connector </summary>
    public static class Jni
    {
        public static void Call(Java.Lang.Object target, string javaName, params Java.Lang.Object[] arguments)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
                foreach (var method in type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    foreach (RegisterAttribute register in method.GetCustomAttributes(typeof(RegisterAttribute), false))
                        if (register.Name == javaName)
                        {
                            var connector = type.GetMethod(register.Connector, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                            var handles = new List<object> { IntPtr.Zero, target.Handle };
                            foreach (var argument in arguments)
                                handles.Add(argument.Handle);
                            ((Delegate)connector.Invoke(null, null)).DynamicInvoke(handles.ToArray());
                            return;
                        }
            throw new MissingMethodException(target.GetType().FullName + " registers no " + javaName);
        }
    }
}

namespace Android.Runtime
{
    public static class JavaObjectExtensions
    {
        /// <summary>
        /// This is a plain CLR cast, which throws InvalidCastException where Xamarin.Android could
        /// wrap the object as a Java interface it implements.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) => (T)(object)instance;
    }
}
