// Stands in for Android.Runtime of Xamarin.Android (JniHandleOwnership, GeneratedEnumAttribute, ResourceIdManager).
using System;

namespace Android.Runtime
{
    /// <summary>
    /// How a managed peer takes over the Java handle it is constructed with.
    /// </summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    /// <summary>
    /// Marks a parameter whose integer values the binding turned into an enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// Called from the static constructors of the generated Resource classes. On a device it
    /// rewrites library resource ids to the application's final ids; here the application's
    /// Resource class is the only one and its ids are final, so there is nothing to rewrite.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
