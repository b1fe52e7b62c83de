// Stand-in for the Android host (Mono.Android): the device's state the app runs in. One UI thread with
// a SynchronizationContext (a looper), the activity back stack in Android's order, the open dialogs,
// the status bar, the recorded external intents and the device's data folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    internal static class Host
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static int pending;
        private static int operations;
        private static Thread uiThread;

        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        public static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();
        public static readonly List<string> ExternalIntents = new List<string>();
        public static readonly List<string> Crashes = new List<string>();
        public static readonly List<Application.IActivityLifecycleCallbacks> LifecycleCallbacks = new List<Application.IActivityLifecycleCallbacks>();

        public static Application App;
        public static Assembly AppAssembly;
        public static string AppFolder;
        public static string DataFolder;
        public static string Hud;

        public static bool IsUiThread
        {
            get { return Thread.CurrentThread == uiThread; }
        }

        public static Activity Top
        {
            get { lock (Stack) return Stack.LastOrDefault(); }
        }

        public static void Start(Assembly appAssembly, string appFolder, string dataFolder)
        {
            AppAssembly = appAssembly;
            AppFolder = appFolder;
            DataFolder = dataFolder;
            // SpecialFolder.Personal is the documents folder of HOME
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            Stack.Clear();
            Dialogs.Clear();
            Notifications.Clear();
            ExternalIntents.Clear();
            Crashes.Clear();
            LifecycleCallbacks.Clear();
            Hud = null;
            if (uiThread != null)
                return;
            uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            uiThread.Start();
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in queue.GetConsumingEnumerable())
                Execute(action);
        }

        private static void Execute(Action action)
        {
            try
            {
                // An exception from an action is recorded in Crashes and logged, and then the
                // thread carries on. On Android an uncaught exception ends the app's process.
                action();
            }
            catch (Exception e)
            {
                lock (Crashes)
                    Crashes.Add(e.GetType().Name + ": " + e.Message);
                Console.Error.WriteLine("E/AndroidRuntime: " + e);
            }
            finally
            {
                Interlocked.Decrement(ref pending);
            }
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public static void PostToWorker(Action action)
        {
            Interlocked.Increment(ref pending);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                SynchronizationContext.SetSynchronizationContext(new WorkerContext());
                Execute(action);
            });
        }

        /// <summary>Waits until the UI thread and the workers have nothing left to do.</summary>
        public static void WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            int quiet = 0;
            while (quiet < 3 && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
                quiet = Volatile.Read(ref pending) == 0 && Volatile.Read(ref operations) == 0 ? quiet + 1 : 0;
            }
        }

        public static void Raise(Action<Application.IActivityLifecycleCallbacks> callback)
        {
            foreach (var handler in LifecycleCallbacks.ToList())
                callback(handler);
        }

        private class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Host.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref operations);
            }
        }

        private class WorkerContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                PostToWorker(() => d(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref operations);
            }
        }

        // ---- the activity back stack, in Android's order ----

        public static void Launch(Intent intent)
        {
            // The whole launch lifecycle runs synchronously inside this call, whereas Android's
            // startActivity returns before the new activity is created.
            var top = Top;
            var type = intent.Component;
            Activity existing = null;
            lock (Stack)
                if ((intent.Flags & ActivityFlags.ClearTop) != 0)
                    existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (top != null && top.State == Activity.Resumed)
                top.Perform(Activity.Paused);
            if (existing != null)
            {
                foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList())
                    Remove(above);
                if ((intent.Flags & ActivityFlags.SingleTop) != 0)
                {
                    existing.Perform(Activity.Resumed);
                    return;
                }
                Remove(existing);
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Attach(intent);
            lock (Stack)
                Stack.Add(activity);
            activity.Perform(Activity.Created);
            if (activity.IsFinishing)
                Remove(activity);
            else
                activity.Perform(Activity.Resumed);
            if (top != null && top != activity && Stack.Contains(top))
            {
                if (top.IsFinishing || top.NoHistory)
                    Remove(top);
                else
                    top.Perform(Activity.Stopped);
            }
            if (Top != null && Top != activity && Top.State != Activity.Resumed)
                Top.Perform(Activity.Resumed);
        }

        public static void Finish(Activity activity)
        {
            // A finish called from inside onCreate is left to Launch, which sees IsFinishing and
            // destroys the activity without resuming it, as Android also skips onResume then.
            // Unlike Android, which only schedules the finish, everything else here happens at
            // once.
            if (!Stack.Contains(activity) || activity.State == Activity.Created)
                return;
            bool wasTop = activity == Top;
            if (activity.State == Activity.Resumed)
                activity.Perform(Activity.Paused);
            lock (Stack)
                Stack.Remove(activity);
            if (wasTop && Top != null)
                Top.Perform(Activity.Resumed);
            activity.Perform(Activity.Destroyed);
        }

        private static void Remove(Activity activity)
        {
            lock (Stack)
                Stack.Remove(activity);
            activity.Perform(Activity.Destroyed);
        }

        public static void Home()
        {
            var top = Top;
            if (top != null)
                top.Perform(Activity.Stopped);
        }

        public static void Resume()
        {
            var top = Top;
            if (top != null)
                top.Perform(Activity.Resumed);
        }

        // ---- the app's resources ----

        private static Dictionary<int, string> names;
        private static Dictionary<string, int> ids;

        /// <summary>Reads the ids of the app's Resource class once, both ways ("id/txtUser").</summary>
        private static void ReadResources()
        {
            if (names != null)
                return;
            var byName = new Dictionary<string, int>();
            var resource = AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in resource.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (field.FieldType == typeof(int))
                        byName[kind.Name.ToLowerInvariant() + "/" + field.Name] = (int)field.GetValue(null);
            ids = byName;
            names = byName.ToDictionary(pair => pair.Value, pair => pair.Key);
        }

        /// <summary>The name of a resource id of the app's Resource class ("id/txtUser").</summary>
        public static string ResourceName(int id)
        {
            ReadResources();
            string name;
            return names.TryGetValue(id, out name) ? name : null;
        }

        public static int ResourceId(string kind, string name)
        {
            ReadResources();
            int id;
            if (!ids.TryGetValue(kind + "/" + name, out id))
                throw new InvalidOperationException("no resource " + kind + "/" + name);
            return id;
        }

        public static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }

        public static IEnumerable<Type> AppTypes(Type baseType)
        {
            return AppAssembly.GetTypes().Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract);
        }
    }
}
