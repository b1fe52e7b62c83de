// Stand-in for the phone: loads the app, creates its [Application] and starts its [Activity(MainLauncher = true)]
// as Android does, then takes one command a line and prints what it caused, or the whole screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SlidingMenuSharp;

namespace Device
{
    public class Phone
    {
        private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

        /// <summary>Installs the app on a phone whose storage is the folder, and starts it.</summary>
        public Phone(string dataFolder)
        {
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            var app = Assembly.Load("ValneTra.Droid");
            Host.Start(app, Path.GetDirectoryName(app.Location), dataFolder);
            this.Run(() =>
            {
                var type = Host.AppTypes(typeof(Application)).Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                Host.App = (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Host.App.OnCreate();
                var launcher = Host.AppTypes(typeof(Activity)).Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Host.App.StartActivity(new Intent(Host.App, launcher));
            });
        }

        public string Activity
        {
            get { return Host.Top?.GetType().Name; }
        }

        /// <summary>Runs one typed command until the app is idle; answers what it caused, or for "screen" the whole screen.</summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return string.Empty;
            if (words[0] == "screen")
                return this.Screen();
            var before = this.Summary();
            this.Command(words);
            return string.Join(Environment.NewLine, this.Summary().Except(before));
        }

        private void Command(string[] w)
        {
            switch (w[0])
            {
                case "type":
                    var textView = this.OnUi(() => this.Find<TextView>(w[1]));
                    this.Run(() => textView.Text = w.Length > 2 ? w[2] : string.Empty);
                    break;
                case "tap":
                    var view = this.OnUi(() => this.Find<View>(w[1]));
                    this.Run(() => view.PerformClick());
                    break;
                case "item":
                    var list = this.OnUi(() => w.Length > 2 ? this.Find<ListView>(w[1]) : Visible(Host.Top.Window).OfType<ListView>().Last());
                    int row = int.Parse(w[w.Length - 1]);
                    if (row < 0 || row >= list.Adapter.Count)
                        throw new ArgumentException("no row " + row);
                    this.Run(() => list.PerformItemClick(row));
                    break;
                case "select":
                    var spinner = this.OnUi(() => this.Find<Spinner>(w[1]));
                    int position = int.Parse(w[2]);
                    if (position < 0 || position >= spinner.Adapter.Count)
                        throw new ArgumentException("no item " + position);
                    this.Run(() => spinner.SetSelection(position));
                    break;
                case "dialog":
                    var dialog = this.OnUi(() => this.Dialog);
                    if (dialog == null || !dialog.Buttons.ContainsKey(w[1]))
                        throw new ArgumentException("no " + w[1] + " button");
                    this.Run(() => dialog.Click(w[1]));
                    break;
                case "back":
                    this.Run(() =>
                    {
                        // Back with a dialog open only drops the foreground screen's last dialog
                        // from the host's list, and it does so even if that dialog is not
                        // cancelable; on Android, back leaves a non-cancelable dialog open.
                        if (this.Dialog != null)
                            lock (Host.Dialogs)
                                Host.Dialogs.Remove(this.Dialog);
                        else
                            Host.Top.OnBackPressed();
                    });
                    break;
                case "menu":
                    this.Run(() => Menu(Host.Top).ShowContent(true));
                    break;
                case "map-tap":
                case "map-press":
                    var point = w[1].Split(' ').Concat(w.Skip(2)).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    var map = this.OnUi(() => this.Map);
                    this.Run(() => map.Tap(new LatLng(point[0], point[1]), w[0] == "map-press"));
                    break;
                case "pinch":
                    this.Pinch(float.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                case "marker":
                    var marker = this.OnUi(() => this.Map.Markers[int.Parse(w[1])]);
                    this.Run(() =>
                    {
                        this.Map.InfoWindowMarker = marker;
                        this.Map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(marker.Position, this.Map.Camera != null ? this.Map.Camera.Zoom : 10));
                    });
                    break;
                case "info-window":
                    var opened = this.OnUi(() => this.Map.InfoWindowMarker);
                    if (opened == null)
                        throw new ArgumentException("no info window open");
                    this.Run(() => this.Map.InfoWindowClickListener.OnInfoWindowClick(opened));
                    break;
                case "push":
                    var data = new Bundle();
                    data.PutString("id", w[1]);
                    data.PutString("type", w[2]);
                    this.Service<GcmListenerService>(s => s.OnMessageReceived("gcm", data));
                    break;
                case "notification":
                    this.Run(() => NotificationManager.Tap(int.Parse(w[1])));
                    break;
                case "token-refresh":
                    File.Delete(InstanceID.TokenFile);
                    this.Service<InstanceIDListenerService>(s => s.OnTokenRefresh());
                    break;
                case "home":
                    this.Run(Host.Home);
                    break;
                case "resume":
                    this.Run(Host.Resume);
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(w[1], CultureInfo.InvariantCulture)));
                    Host.WaitIdle(IdleTimeout);
                    break;
                default:
                    throw new ArgumentException("unknown command: " + w[0]);
            }
        }

        private void Run(Action action)
        {
            Host.Post(action);
            Host.WaitIdle(IdleTimeout);
        }

        /// <summary>Looks a thing up on the UI thread; what is not there is the caller's error, not the app's.</summary>
        private T OnUi<T>(Func<T> lookup)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Host.Post(() =>
                {
                    try
                    {
                        result = lookup();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new ArgumentException(error.Message, error);
            return result;
        }

        private void Service<T>(Action<T> call) where T : Service
        {
            // Each push or token refresh builds a fresh service instance, and its OnCreate is
            // never called before the callback runs; on Android, the service's onCreate runs
            // before it is handed any work.
            var service = (T)Activator.CreateInstance(Host.AppTypes(typeof(T)).Single(), true);
            Host.PostToWorker(() => call(service));
            Host.WaitIdle(IdleTimeout);
        }

        /// <summary>Two fingers on the map's touch surface, moved apart (or together) by the factor.</summary>
        private void Pinch(float factor)
        {
            var view = Host.Top.FragmentManager.Fragments.OfType<MapFragment>().Single().View;
            var target = (View)view.Parent ?? view;
            var events = new List<MotionEvent>();
            events.Add(new MotionEvent(MotionEventActions.Down, new[] { 400f, 800f }));
            events.Add(new MotionEvent(MotionEventActions.PointerDown, new[] { 400f, 800f }, new[] { 600f, 800f }));
            for (int step = 1; step <= 5; step++)
                events.Add(new MotionEvent(MotionEventActions.Move, new[] { 500 - 100 * (1 + (factor - 1) * step / 5), 800f }, new[] { 500 + 100 * (1 + (factor - 1) * step / 5), 800f }));
            events.Add(new MotionEvent(MotionEventActions.PointerUp, new[] { 500 - 100 * factor, 800f }, new[] { 500 + 100 * factor, 800f }));
            events.Add(new MotionEvent(MotionEventActions.Up, new[] { 500 - 100 * factor, 800f }));
            this.Run(() => events.ForEach(e => target.DispatchTouchEvent(e)));
        }

        private AlertDialog Dialog
        {
            get { lock (Host.Dialogs) return Host.Dialogs.LastOrDefault(d => d.Owner == Host.Top); }
        }

        private GoogleMap Map
        {
            get { return MapOf(Host.Top) ?? throw new ArgumentException("no map on this screen"); }
        }

        private static GoogleMap MapOf(Activity activity)
        {
            return activity?.FragmentManager.Fragments.OfType<MapFragment>().Select(f => f.Map).FirstOrDefault();
        }

        private static SlidingMenu Menu(Activity activity)
        {
            return activity.Window.Children.OfType<SlidingMenu>().FirstOrDefault();
        }

        private T Find<T>(string id) where T : View
        {
            var view = Visible(Host.Top.Window).FirstOrDefault(v => Name(v) == id);
            if (view == null)
                throw new ArgumentException("no visible view " + id);
            return (T)view;
        }

        private static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            var group = view as ViewGroup;
            if (group != null && !(view is AdapterView))
                foreach (var descendant in group.Children.ToList().SelectMany(Visible))
                    yield return descendant;
        }

        private static string Name(View view)
        {
            if (view.Id == LayoutInflater.ListId)
                return "android:list";
            var name = view.Id != 0 ? Host.ResourceName(view.Id) : null;
            return name != null ? name.Substring(3) : null;
        }

        /// <summary>The lines that a command's effect is told by: the foreground screen, its dialog, the HUD, the open menu, the status bar, the external intents, the crashes.</summary>
        private List<string> Summary()
        {
            var lines = new List<string>();
            Host.Post(() =>
            {
                var top = Host.Top;
                lines.Add("screen: " + (top != null ? top.GetType().Name : "home"));
                var dialog = this.Dialog;
                if (dialog != null)
                    lines.Add(Describe(dialog));
                if (Host.Hud != null)
                    lines.Add("hud: " + Host.Hud);
                var menu = top != null ? Menu(top) : null;
                if (menu != null && menu.OpenMenu != null)
                    lines.Add("menu: " + (menu.OpenMenu == menu.Children[0] ? "left" : "right"));
                var map = MapOf(top);
                if (map != null && map.InfoWindowMarker != null && map.InfoWindowAdapter != null)
                    lines.Add("info window: " + RowText(map.InfoWindowAdapter.GetInfoContents(map.InfoWindowMarker)).Replace(Environment.NewLine, "; "));
                lock (Host.Notifications)
                    lines.AddRange(Host.Notifications.Select(n => "notification " + n.Key + ": " + n.Value.Title + " - " + n.Value.Text));
                lock (Host.ExternalIntents)
                    lines.AddRange(Host.ExternalIntents.Select((i, n) => "intent " + (n + 1) + ": " + i));
                lock (Host.Crashes)
                    lines.AddRange(Host.Crashes.Select((c, n) => "crash " + (n + 1) + ": " + c));
            });
            Host.WaitIdle(IdleTimeout);
            return lines;
        }

        private static string Describe(AlertDialog dialog)
        {
            return "dialog: " + dialog.Title + " | " + dialog.Message + " | " + string.Join(" ", dialog.Buttons.Select(b => "[" + b.Key + ": " + b.Value.Key + "]"));
        }

        /// <summary>The whole screen: the foreground activity's visible views, its dialog, the HUD, the open menu, the map, the status bar and the external intents.</summary>
        private string Screen()
        {
            var text = new StringBuilder();
            this.Run(() =>
            {
                var top = Host.Top;
                if (top == null)
                {
                    text.AppendLine("home screen");
                    return;
                }
                text.AppendLine("activity: " + top.GetType().Name);
                foreach (var view in Visible(top.Window))
                    Describe(view, text);
                var map = MapOf(top);
                if (map != null)
                    Describe(map, text);
            });
            var summary = this.Summary();
            foreach (var line in summary.Skip(1))
                text.AppendLine(line);
            return text.ToString().TrimEnd();
        }

        private static void Describe(View view, StringBuilder text)
        {
            var name = Name(view);
            var textView = view as TextView;
            var spinner = view as Spinner;
            var list = view as ListView;
            if (name == null && (textView == null || string.IsNullOrEmpty(textView.Text)))
                return;
            text.Append("  " + (name ?? "-") + " " + view.GetType().Name);
            if (textView != null && textView.Text != null)
                text.Append(" \"" + textView.Text + "\"");
            if (textView != null && textView.Hint != null && string.IsNullOrEmpty(textView.Text))
                text.Append(" hint \"" + textView.Hint + "\"");
            if (view is CompoundButton)
                text.Append(((CompoundButton)view).Checked ? " [on]" : " [off]");
            if (spinner != null && spinner.Adapter != null)
                text.Append(" \"" + RowText(spinner.Rows[spinner.SelectedItemPosition]) + "\"");
            text.AppendLine();
            if (list != null)
                foreach (var row in list.Rows.Select((r, i) => "    " + i + ": " + RowText(r) + (r.Background != null ? " (" + r.Background.Substring(r.Background.IndexOf('/') + 1) + ")" : "")))
                    text.AppendLine(row);
        }

        private static string RowText(View row)
        {
            return string.Join(" | ", Visible(row).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        private static void Describe(GoogleMap map, StringBuilder text)
        {
            text.AppendLine("  map: " + (map.MapType == GoogleMap.MapTypeHybrid ? "hybrid" : "normal") + (map.Camera != null ? ", camera " + map.Camera.Target + " zoom " + map.Camera.Zoom : ""));
            for (int i = 0; i < map.Markers.Count; i++)
                text.AppendLine("    marker " + i + ": " + map.Markers[i].Title + " at " + map.Markers[i].Position + " - " + (map.Markers[i].Snippet ?? "").Replace(Environment.NewLine, "; "));
            foreach (var circle in map.Circles)
                text.AppendLine("    circle: " + circle.Center + " radius " + Math.Round(circle.Radius) + " m" + (circle.StrokeWidth > 1 ? " (selected)" : ""));
            foreach (var line in map.Polylines)
                text.AppendLine("    line: " + string.Join(" - ", line.Points));
        }
    }
}
