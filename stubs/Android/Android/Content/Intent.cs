// Stands in for android.content.Intent and ComponentName.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly List<string> _categories = new List<string>();
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext.PackageName, type);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
                _categories.Add(category);
            return this;
        }

        /// <summary>
        /// Only int-array and string extras can be put here; Android's Intent has overloads for
        /// every primitive, arrays, bundles and parcelables.
        /// </summary>
        public Intent PutExtra(string name, int[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public int[] GetIntArrayExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as int[] : null;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        /// <summary>
        /// Same action, data, component and categories; extras are not compared (Android's
        /// filterEquals, which decides when a PendingIntent is reused).
        /// </summary>
        internal bool FilterEquals(Intent other)
        {
            // Type and package are not compared here, unlike Android's filterEquals, which also
            // checks them.
            return other != null && Action == other.Action && Equals(Data, other.Data) && Equals(Component, other.Component)
                   && _categories.OrderBy(c => c).SequenceEqual(other._categories.OrderBy(c => c));
        }

        internal void CopyExtrasFrom(Intent other)
        {
            _extras.Clear();
            foreach (var pair in other._extras)
                _extras[pair.Key] = pair.Value;
        }

        internal Intent CloneIntent()
        {
            var copy = new Intent { Action = Action, Data = Data, Component = Component, Flags = Flags };
            copy._categories.AddRange(_categories);
            copy.CopyExtrasFrom(this);
            return copy;
        }

        public override string ToString()
        {
            // Flags and categories are left out here, unlike Android's toString, which also lists
            // them.
            return "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Component != null ? " cmp=" + Component : "") + " }";
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, string cls) : this(pkg.PackageName, cls)
        {
        }

        internal ComponentName(string pkg, Type type) : this(pkg, Java.Lang.Class.FromType(type).Name)
        {
            ComponentType = type;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        /// <summary>
        /// The managed type behind the component, when the intent was made from one.
        /// </summary>
        internal Type ComponentType { get; }

        public override bool Equals(object obj)
        {
            return obj is ComponentName other && other.PackageName == PackageName && other.ClassName == ClassName;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(PackageName, ClassName);
        }

        public override string ToString()
        {
            return PackageName + "/" + ClassName;
        }
    }
}
