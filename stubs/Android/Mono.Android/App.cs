// Stand-in for Mono.Android's Android.App: the application, activities with their lifecycle,
// services, alert dialogs and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public bool ExcludeFromRecents { get; set; }

        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context
        {
            get { return Host.App; }
        }

        public override Context ApplicationContext
        {
            get { return this; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            Host.LifecycleCallbacks.Add(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal bool Hidden { get; private set; }

        public void Hide()
        {
            this.Hidden = true;
        }
    }

    public class Activity : ContextWrapper
    {
        internal const int Created = 1, Resumed = 2, Paused = 3, Stopped = 4, Destroyed = 5;

        private readonly ActionBar actionBar = new ActionBar();
        private readonly FragmentManager fragmentManager = new FragmentManager();

        internal int State { get; private set; }

        internal bool NoHistory { get; private set; }

        internal Android.Widget.FrameLayout Window { get; private set; }

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public ActionBar ActionBar
        {
            get { return this.actionBar; }
        }

        public FragmentManager FragmentManager
        {
            get { return this.fragmentManager; }
        }

        internal void Attach(Intent intent)
        {
            this.Intent = intent;
            this.Window = new Android.Widget.FrameLayout(this);
            var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(ActivityAttribute));
            this.NoHistory = attribute != null && attribute.NoHistory;
        }

        /// <summary>Moves the activity to a state through Android's callbacks; as on Android, each base callback raises the application's lifecycle callback.</summary>
        internal void Perform(int state)
        {
            if (state == Created)
            {
                this.State = Created;
                // Always passes a null bundle, unlike Android, which passes the saved state when
                // an activity is recreated.
                this.OnCreate(null);
                return;
            }
            if (state == Resumed)
            {
                if (this.State == Resumed)
                    return;
                if (this.State == Stopped)
                    this.OnRestart();
                if (this.State == Created || this.State == Stopped)
                    this.OnStart();
                this.State = Resumed;
                this.OnResume();
                return;
            }
            if (this.State == Resumed)
            {
                this.State = Paused;
                this.OnPause();
            }
            if (state >= Stopped && this.State == Paused)
            {
                this.State = Stopped;
                this.OnStop();
            }
            if (state == Destroyed)
            {
                this.State = Destroyed;
                lock (Host.Dialogs)
                    Host.Dialogs.RemoveAll(d => d.Owner == this);
                this.OnDestroy();
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Host.Raise(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            Host.Raise(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            Host.Raise(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Host.Raise(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            Host.Raise(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            Host.Raise(c => c.OnActivityDestroyed(this));
        }

        public virtual void OnBackPressed()
        {
            this.Finish();
        }

        public virtual void Finish()
        {
            this.IsFinishing = true;
            Host.Post(() => Host.Finish(this));
        }

        public virtual void SetContentView(int layoutResID)
        {
            this.Window.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, this.Window);
        }

        public View FindViewById(int id)
        {
            return this.Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)this.FindViewById(id);
        }

        public void RunOnUiThread(Action action)
        {
            if (Host.IsUiThread)
                action();
            else
                Host.Post(action);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        public Fragment FindFragmentById(int id)
        {
            return this.Fragments.LastOrDefault(f => f.Id == id);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal int Id { get; set; }

        public Activity Activity { get; private set; }

        public View View { get; private set; }

        /// <summary>Attaches the fragment to its activity and creates its view, as a layout's &lt;fragment&gt; tag does.</summary>
        internal View Perform(Activity activity, ViewGroup container)
        {
            this.Activity = activity;
            activity.FragmentManager.Fragments.Add(this);
            this.OnCreate(null);
            this.View = this.OnCreateView(LayoutInflater.From(activity), container, null);
            return this.View;
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }
    }

    public class Service : ContextWrapper
    {
        /// <summary>
        /// A plain Service gets no callbacks in this stub, unlike Android, which calls its OnCreate
        /// and OnStartCommand.
        /// </summary>
        internal virtual void Start(Intent intent)
        {
        }
    }

    public abstract class IntentService : Service
    {
        /// <summary>
        /// The name is ignored here, whereas Android uses it to name the worker thread.
        /// </summary>
        public IntentService(string name)
        {
        }

        /// <summary>Handles the intent on a worker thread, as Android does.</summary>
        internal override void Start(Intent intent)
        {
            Host.PostToWorker(() => this.OnHandleIntent(intent));
        }

        protected abstract void OnHandleIntent(Intent intent);
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal Activity Owner;
        internal string Title;
        internal string Message;
        internal readonly Dictionary<string, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new Dictionary<string, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        /// <summary>Taps a button ("positive", "negative", "neutral"): the dialog closes and the button's handler runs.</summary>
        internal void Click(string which)
        {
            lock (Host.Dialogs)
                Host.Dialogs.Remove(this);
            var button = this.Buttons[which];
            if (button.Value != null)
                button.Value(this, new DialogClickEventArgs(which == "positive" ? -1 : which == "negative" ? -2 : -3));
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                this.dialog.Owner = (Activity)context;
            }

            public Builder SetTitle(string title)
            {
                this.dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                this.dialog.Buttons["positive"] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                this.dialog.Buttons["negative"] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                this.dialog.Buttons["neutral"] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            /// <summary>
            /// Only records the dialog in the host's list; unlike Android, nothing is drawn, and
            /// the title, message and button texts are only stored.
            /// </summary>
            public AlertDialog Show()
            {
                lock (Host.Dialogs)
                    Host.Dialogs.Add(this.dialog);
                return this.dialog;
            }
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Context Context;
        internal Intent Intent;

        /// <summary>
        /// The request code and flags are ignored here, unlike Android, where they decide whether
        /// an existing pending intent is reused and OneShot lets it be sent only once. Here the
        /// intent can be sent any number of times.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Context = context, Intent = intent };
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title;
        internal string Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetSmallIcon(int icon)
            {
                Host.ResourceName(icon);
                return this;
            }

            /// <summary>
            /// The colour is ignored in this stub, unlike Android, which tints the notification
            /// with it.
            /// </summary>
            public Builder SetColor(int argb)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                this.notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                this.notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                this.notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Ignored here, whereas on Android the defaults make the notification play a sound,
            /// vibrate or flash the lights.
            /// </summary>
            public Builder SetDefaults(NotificationDefaults defaults)
            {
                return this;
            }

            public Notification Build()
            {
                return this.notification;
            }
        }
    }

    /// <summary>The status bar: notifications by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public void Notify(int id, Notification notification)
        {
            lock (Host.Notifications)
                Host.Notifications[id] = notification;
        }

        public void Cancel(int id)
        {
            lock (Host.Notifications)
                Host.Notifications.Remove(id);
        }

        /// <summary>Taps a notification: its content intent is sent, and an auto-cancel one leaves the status bar.</summary>
        internal static void Tap(int id)
        {
            Notification notification;
            lock (Host.Notifications)
                if (!Host.Notifications.TryGetValue(id, out notification))
                    throw new ArgumentException("no notification " + id);
            if (notification.AutoCancel)
                Instance.Cancel(id);
            if (notification.ContentIntent != null)
                notification.ContentIntent.Context.StartActivity(notification.ContentIntent.Intent);
        }
    }
}
