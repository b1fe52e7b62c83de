// Stand-in for Mono.Android's Android.Views: views that keep their state, touch events, the layout
// inflater that builds views from the app's layout XML, and the pinch gesture detector.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            this.Context = context;
            // Android leaves LayoutParameters null until the view is added to a parent or given
            // some. Here every view starts as wrap_content in both directions.
            this.LayoutParameters = new ViewGroup.LayoutParams(-2, -2);
        }

        public Context Context { get; private set; }

        /// <summary>
        /// Ids default to 0 here, not to Android's NO_ID of -1, so FindViewById(0) returns the
        /// first view that was never given an id.
        /// </summary>
        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewGroup Parent { get; internal set; }

        internal string Background { get; private set; }

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public void SetBackgroundResource(int resid)
        {
            this.Background = Host.ResourceName(resid);
        }

        public void SetBackgroundColor(Color color)
        {
            this.Background = color.ToString();
        }

        public virtual View FindViewById(int id)
        {
            return this.Id == id ? this : null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)this.FindViewById(id);
        }

        public virtual bool PerformClick()
        {
            if (this.Click == null)
                return false;
            this.Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (this.Touch == null)
                return false;
            var args = new TouchEventArgs(e);
            this.Touch(this, args);
            return args.Handled;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e)
            {
                this.Event = e;
                this.Handled = true;
            }

            public MotionEvent Event { get; private set; }

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        internal IList<View> Children
        {
            get { return this.children; }
        }

        public void AddView(View child)
        {
            this.AddView(child, this.children.Count);
        }

        public void AddView(View child, int index)
        {
            // There is no check that the child already has a parent, where Android throws
            // IllegalStateException.
            this.children.Insert(index, child);
            child.Parent = this;
        }

        public void RemoveView(View view)
        {
            if (this.children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in this.children.ToList())
                this.RemoveView(child);
        }

        public int IndexOfChild(View child)
        {
            return this.children.IndexOf(child);
        }

        public override View FindViewById(int id)
        {
            return base.FindViewById(id) ?? this.children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // the topmost visible child gets the touch first
            return this.children.Where(c => c.Visibility == ViewStates.Visible).Reverse().Any(c => c.DispatchTouchEvent(e)) || base.DispatchTouchEvent(e);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        PointerDown = 5,
        PointerUp = 6
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float[][] pointers;

        internal MotionEvent(MotionEventActions action, params float[][] pointers)
        {
            this.Action = action;
            this.pointers = pointers;
        }

        public MotionEventActions Action { get; private set; }

        public int PointerCount
        {
            get { return this.pointers.Length; }
        }

        public float GetX(int pointerIndex)
        {
            return this.pointers[pointerIndex][0];
        }

        public float GetY(int pointerIndex)
        {
            return this.pointers[pointerIndex][1];
        }
    }

    /// <summary>Detects a two-finger pinch from the touch events and reports the change of the fingers' span.</summary>
    public class ScaleGestureDetector : Java.Lang.Object
    {
        private readonly IOnScaleGestureListener listener;
        private bool inProgress;
        private float previousSpan;
        private float currentSpan;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public float ScaleFactor
        {
            get { return this.previousSpan > 0 ? this.currentSpan / this.previousSpan : 1; }
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            // Only the first two pointers make up the span. Android measures the span over all
            // pointers around their focus, which gives the same value when there are exactly two.
            float span = e.PointerCount >= 2 ? (float)Math.Sqrt(Math.Pow(e.GetX(1) - e.GetX(0), 2) + Math.Pow(e.GetY(1) - e.GetY(0), 2)) : 0;
            if (e.Action == MotionEventActions.PointerDown && e.PointerCount == 2)
            {
                this.previousSpan = this.currentSpan = span;
                this.inProgress = this.listener.OnScaleBegin(this);
            }
            else if (e.Action == MotionEventActions.Move && this.inProgress && e.PointerCount >= 2)
            {
                this.currentSpan = span;
                if (this.listener.OnScale(this))
                    this.previousSpan = this.currentSpan;
            }
            else if ((e.Action == MotionEventActions.PointerUp || e.Action == MotionEventActions.Up) && this.inProgress)
            {
                this.inProgress = false;
                this.listener.OnScaleEnd(this);
            }
            return true;
        }

        public interface IOnScaleGestureListener
        {
            bool OnScaleBegin(ScaleGestureDetector detector);

            bool OnScale(ScaleGestureDetector detector);

            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScaleBegin(ScaleGestureDetector detector)
            {
                return true;
            }

            public virtual bool OnScale(ScaleGestureDetector detector)
            {
                return false;
            }

            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }
    }

    /// <summary>Builds views from the app's layout XML (Resources/layout), ids resolved through the app's Resource class.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal const int ListId = 0x0102000a;
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var name = Host.ResourceName(resource).Substring("layout/".Length);
            var path = Directory.GetFiles(System.IO.Path.Combine(Host.AppFolder, "Resources", "layout"), name + ".*").First();
            var view = this.Create(XDocument.Load(path).Root);
            if (root == null)
                return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element)
        {
            // Only the fragment, id, visibility and text are read from the XML, and attributes
            // such as layout_width are ignored. Include and merge tags are looked up as view
            // classes, unlike Android, which handles them specially.
            var attributes = new AttributeSet(element);
            var id = attributes.GetAttributeValue(AndroidNs, "id");
            View view;
            if (element.Name.LocalName == "fragment")
            {
                var type = FindClass(attributes.GetAttributeValue(AndroidNs, "name") ?? (string)element.Attribute("class"));
                var fragment = (Fragment)Activator.CreateInstance(type);
                fragment.Id = ResolveId(id);
                view = fragment.Perform((Activity)this.context, null) ?? new View(this.context);
            }
            else
            {
                var type = FindClass(element.Name.LocalName);
                var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                view = (View)(withAttributes != null ? withAttributes.Invoke(new object[] { this.context, attributes }) : Activator.CreateInstance(type, this.context));
            }
            if (id != null)
                view.Id = ResolveId(id);
            var visibility = attributes.GetAttributeValue(AndroidNs, "visibility");
            if (visibility != null)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            var text = view as TextView;
            if (text != null && attributes.GetAttributeValue(AndroidNs, "text") != null)
                text.Text = ResolveText(attributes.GetAttributeValue(AndroidNs, "text"));
            var group = view as ViewGroup;
            if (group != null)
                foreach (var child in element.Elements())
                    group.AddView(this.Create(child));
            return view;
        }

        private static int ResolveId(string id)
        {
            // Among framework ids only @android:id/list is known. Any other reference resolves by
            // the part after '/' in the app's Resource class.
            if (id == "@android:id/list")
                return ListId;
            return Host.ResourceId("id", id.Substring(id.IndexOf('/') + 1));
        }

        private static string ResolveText(string text)
        {
            return text.StartsWith("@string/") ? Resources.Instance.GetText(Host.ResourceId("string", text.Substring(8))) : text;
        }

        private static Type FindClass(string name)
        {
            if (!name.Contains('.'))
                return Host.FindType("Android.Widget." + name) ?? Host.FindType("Android.Views." + name);
            if (name.StartsWith("android.support.v7.widget."))
                return Host.FindType("Android.Support.V7.Widget." + name.Substring(26));
            if (name.StartsWith("com.google.android.gms.maps."))
                return Host.FindType("Android.Gms.Maps." + name.Substring(28));
            return Host.FindType(name);
        }

        private class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XElement element;

            public AttributeSet(XElement element)
            {
                this.element = element;
            }

            public string GetAttributeValue(string namespaceUri, string name)
            {
                return (string)this.element.Attribute(XName.Get(name, namespaceUri ?? string.Empty));
            }
        }
    }
}
