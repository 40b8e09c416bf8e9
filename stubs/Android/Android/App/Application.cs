// Stands in for android.app.Application: the one application object of the process, reachable as Application.Context.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public class Application : Context
    {
        private static Application _instance;

        /// <summary>
        /// The constructor Android calls on a managed application class; the object becomes the
        /// process's application context.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            _instance = this;
        }

        /// <summary>
        /// The application context: the latest Application constructed in this process.
        /// </summary>
        public static Context Context => _instance;

        internal static Application Instance => _instance;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }
}
