// Stands in for the Java.Lang bindings of Xamarin.Android (java.lang.Object, Class, Throwable) as BridaVo.Droid uses them.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of every bound Java type; here a plain disposable .NET object.
    /// </summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// Wraps an existing Java object; there is no Java side here, so the handle is not kept.
        /// </summary>
        protected Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A Java class object; Name is the Java name a managed type is registered under
    /// (lower-case package from the namespace, then the type name).
    /// </summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Name = string.IsNullOrEmpty(type.Namespace) ? type.Name : type.Namespace.ToLowerInvariant() + "." + type.Name;
        }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }

        public string Name { get; }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        public virtual string LocalizedMessage => Message;
    }
}
