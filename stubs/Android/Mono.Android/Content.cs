// Stand-in for Mono.Android's Android.Content: contexts, intents, shared preferences kept in the device's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public virtual Resources Resources
        {
            get { return Resources.Instance; }
        }

        public virtual AssetManager Assets
        {
            get { return AssetManager.Instance; }
        }

        public virtual Context ApplicationContext
        {
            get { return Host.App; }
        }

        public string GetString(int resId)
        {
            return this.Resources.GetString(resId);
        }

        public string GetString(int resId, params object[] formatArgs)
        {
            return this.Resources.GetString(resId, formatArgs);
        }

        public virtual void StartActivity(Intent intent)
        {
            // An intent with no component type is only recorded as text, unlike Android, which
            // resolves it to a matching activity or throws ActivityNotFoundException.
            if (intent.Component == null)
            {
                lock (Host.ExternalIntents)
                    Host.ExternalIntents.Add(intent.ToString());
                return;
            }
            Host.Post(() => Host.Launch(intent));
        }

        public virtual ComponentName StartService(Intent service)
        {
            // Creates a new service object on every call, unlike Android, which reuses a running
            // service; the returned ComponentName is empty.
            var instance = (Service)Activator.CreateInstance(service.Component, true);
            instance.Start(service);
            return new ComponentName();
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Every other service name gives null in this stub, whereas Android returns the
            // matching system service.
            return name == NotificationService ? NotificationManager.Instance : null;
        }
    }

    public class ContextWrapper : Context
    {
        public Context BaseContext
        {
            // Returns the wrapper itself, unlike Android, which returns the wrapped base context.
            get { return this; }
        }
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        private string action;
        private Android.Net.Uri data;
        private string className;

        public Intent(Context packageContext, Type type)
        {
            this.Component = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.action = action;
            this.data = uri;
        }

        internal Type Component { get; private set; }

        internal ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.Flags |= flags;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            // Only kept for ToString: the component stays null, so StartActivity records the
            // intent instead of launching it, unlike Android, where this makes the intent
            // explicit.
            this.className = packageName + "/" + className;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            this.extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            this.extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            this.extras[name] = value;
            return this;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            object value;
            return this.extras.TryGetValue(name, out value) && value is bool ? (bool)value : defaultValue;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object value;
            return this.extras.TryGetValue(name, out value) && value is int ? (int)value : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            object value;
            return this.extras.TryGetValue(name, out value) ? value as string : null;
        }

        public override string ToString()
        {
            return this.action + " " + this.data + (this.className != null ? " (" + this.className + ")" : "");
        }
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            this.Which = which;
        }

        public int Which { get; private set; }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    /// <summary>Shared preferences in a JSON file of the device's data folder.</summary>
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly object gate = new object();
        private readonly string path;
        private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

        public SharedPreferences(string name)
        {
            this.path = Path.Combine(Host.DataFolder, "shared_prefs", name + ".json");
        }

        private Dictionary<string, string> Read()
        {
            return File.Exists(this.path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(this.path)) : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            string value;
            lock (gate)
                return this.Read().TryGetValue(key, out value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new SharedPreferences(Path.GetFileNameWithoutExtension(this.path));
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            this.changes[key] = value;
            return this;
        }

        public ISharedPreferencesEditor Remove(string key)
        {
            this.changes[key] = null;
            return this;
        }

        public bool Commit()
        {
            lock (gate)
            {
                var values = this.Read();
                foreach (var change in this.changes)
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(this.path));
                File.WriteAllText(this.path, JsonSerializer.Serialize(values));
            }
            // Always true here; a failed write throws from File.WriteAllText instead of Commit
            // returning false as on Android.
            return true;
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return new SharedPreferences("default");
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }
}

namespace Android.Content.Res
{
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    public class Configuration : Java.Lang.Object
    {
    }

    /// <summary>The app's strings (Resources/values/Strings.xml) with Android's formats.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        private Dictionary<string, string> strings;

        public string GetText(int id)
        {
            if (this.strings == null)
                this.strings = XDocument.Load(Path.Combine(Host.AppFolder, "Resources", "values", "Strings.xml")).Root
                    .Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => Unescape(e.Value));
            var name = Host.ResourceName(id);
            string text;
            if (name == null || !name.StartsWith("string/") || !this.strings.TryGetValue(name.Substring(7), out text))
                throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return text;
        }

        public string GetString(int id)
        {
            return this.GetText(id);
        }

        public string GetString(int id, params object[] formatArgs)
        {
            return Java.Lang.String.Format(Java.Util.Locale.Default, this.GetText(id), formatArgs);
        }

        private static string Unescape(string text)
        {
            // Only these three escapes are handled, unlike Android, which also handles others such
            // as tab and unicode escapes and collapses runs of whitespace.
            return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>The app's assets folder; a missing asset throws Java.IO.IOException.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName)
        {
            var path = Path.Combine(Host.AppFolder, "Assets", fileName);
            if (!File.Exists(path))
                throw new Java.IO.IOException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var folder = Path.Combine(Host.AppFolder, "Assets", path);
            // Only files are listed, unlike Android, whose list also names subfolders.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }
    }
}
