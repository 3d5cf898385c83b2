// Stand-in: android.views and android.widget: views with ids, texts, images, clicks and touch,
// built from the app's layout XML by LayoutInflater, and the menus of its menu XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Headsethook = 79,
        MediaPlayPause = 85,
        MediaStop = 86,
        MediaNext = 87,
        MediaPrevious = 88,
        MediaPlay = 126,
        MediaPause = 127,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        /// <summary>
        /// Views built without an android:id get 0 here, whereas Android's View.NO_ID is -1, so
        /// FindViewById(0) can return the first unnamed view in the tree.
        /// </summary>
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public Drawable Background { get; private set; }
        public Color BackgroundColor { get; private set; }
        public ViewGroup Parent { get; internal set; }

        /// <summary>Who RegisterForContextMenu made the owner of this view's context menu.</summary>
        internal IContextMenuOwner ContextMenuOwner { get; set; }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        private IOnClickListener clickListener;

        public void SetOnClickListener(IOnClickListener listener)
        {
            clickListener = listener;
        }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        public bool Post(Java.Lang.IRunnable action)
        {
            StandIn.Os.Loop.Post(action.Run);
            return true;
        }

        /// <summary>
        /// The body is empty: Android recomputes the view's drawable state here, but this stub
        /// changes nothing.
        /// </summary>
        public void RefreshDrawableState()
        {
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return Descendants().FirstOrDefault(view => view.Id == id);
        }

        internal virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        /// <summary>
        /// As Xamarin's listener, a touch handler consumes the touch unless it clears Handled.
        /// </summary>
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler Click;

        internal bool Clickable { get { return Click != null || clickListener != null || Touch != null; } }

        /// <summary>A finger down and up on the view, as the device's tap gives it.</summary>
        public void Tap()
        {
            bool handled = false;
            if (Touch != null)
            {
                handled = true;
                foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                {
                    var args = new TouchEventArgs(true, new MotionEvent(action));
                    Touch(this, args);
                    handled &= args.Handled;
                }
            }
            if (!handled)
            {
                PerformClick();
            }
        }

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            clickListener?.OnClick(this);
            return Click != null || clickListener != null;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public IReadOnlyList<View> Children { get { return children; } }

        /// <summary>
        /// There is no check for an existing parent, unlike Android, which throws
        /// IllegalStateException when the child already has one.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            children.Add(child);
        }

        /// <summary>
        /// Removed children keep their Parent here, whereas Android clears the parent of each
        /// removed child.
        /// </summary>
        public void RemoveAllViews()
        {
            children.Clear();
        }

        internal override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (View child in children.ToList())
            {
                foreach (View view in child.Descendants())
                {
                    yield return view;
                }
            }
        }
    }

    internal interface IContextMenuOwner
    {
        void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo);
        bool OnContextItemSelected(IMenuItem item);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        IContextMenuContextMenuInfo MenuInfo { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
    }

    public interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
    }

    public interface IContextMenuContextMenuInfo
    {
    }

    /// <summary>An open menu: popup, context or inflated; the device shows its items.</summary>
    public class Menu : Java.Lang.Object, IContextMenu
    {
        internal readonly List<MenuItem> items = new List<MenuItem>();
        internal string header;
        internal IContextMenuContextMenuInfo info;

        public IMenuItem Add(string title)
        {
            var item = new MenuItem(0, title, info);
            items.Add(item);
            return item;
        }

        public IContextMenu SetHeaderTitle(string title)
        {
            header = title;
            return this;
        }

        internal class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int id, string title, IContextMenuContextMenuInfo info)
            {
                ItemId = id;
                TitleFormatted = title;
                MenuInfo = info;
            }

            public int ItemId { get; }
            public string TitleFormatted { get; }
            public IContextMenuContextMenuInfo MenuInfo { get; }
        }
    }

    /// <summary>Reads the app's Resources/menu XML.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            var target = (Menu)menu;
            foreach (XElement item in LayoutInflater.Load("menu", StandIn.Os.App.ResourceName("Menu", menuRes)).Elements("item"))
            {
                target.items.Add(new Menu.MenuItem(LayoutInflater.IdOf((string)item.Attribute(LayoutInflater.Android + "id")),
                    LayoutInflater.TextOf((string)item.Attribute(LayoutInflater.Android + "title")), null));
            }
        }
    }

    /// <summary>
    /// Makes a view for each element of the app's Resources/layout XML by its tag, with the id of
    /// its android:id from the app's Resource.Id. A missing layout or view type throws, as on a
    /// phone.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

        private readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        internal static XElement Load(string folder, string name)
        {
            string file = Path.Combine(StandIn.Os.App.Folder, "Resources", folder, name + ".xml");
            if (!File.Exists(file))
            {
                throw new InflateException("no resource " + folder + "/" + name);
            }
            return XDocument.Load(file).Root;
        }

        /// <summary>
        /// This returns the inflated view even when attachToRoot adds it to root, whereas Android
        /// returns root in that case; root is otherwise ignored here, and no layout parameters are
        /// taken from it.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot = false)
        {
            View view = resource == global::Android.Resource.Layout.SimpleListItem1
                ? new Widget.TextView(context) { Id = global::Android.Resource.Id.Text1 }
                : Build(Load("layout", StandIn.Os.App.ResourceName("Layout", resource)));
            if (attachToRoot && root != null)
            {
                root.AddView(view);
            }
            return view;
        }

        private View Build(XElement element)
        {
            string tag = element.Name.LocalName;
            string typeName = tag.Contains(".")
                ? string.Join(".", tag.Split('.').Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)))
                : "Android.Widget." + tag;
            Type type = typeof(View).Assembly.GetType(typeName) ?? typeof(View).Assembly.GetType("Android.Views." + tag);
            if (type == null)
            {
                throw new InflateException("Binary XML file: Error inflating class " + tag);
            }
            var view = (View)Activator.CreateInstance(type, context);
            view.Id = IdOf((string)element.Attribute(Android + "id"));
            switch ((string)element.Attribute(Android + "visibility"))
            {
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "gone": view.Visibility = ViewStates.Gone; break;
            }
            if (view is Widget.TextView text)
            {
                text.Text = TextOf((string)element.Attribute(Android + "text")) ?? "";
                text.Hint = TextOf((string)element.Attribute(Android + "hint"));
            }
            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child));
            }
            return view;
        }

        internal static int IdOf(string reference)
        {
            if (reference == null)
            {
                return 0;
            }
            if (reference == "@android:id/list")
            {
                return global::Android.Resource.Id.List;
            }
            return StandIn.Os.App.ResourceId("Id", reference.Substring(reference.IndexOf('/') + 1));
        }

        internal static string TextOf(string value)
        {
            if (value != null && value.StartsWith("@string/"))
            {
                return StandIn.Os.App.String(value.Substring("@string/".Length));
            }
            return value;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public string Hint { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    /// <summary>A click toggles Checked before the click handlers run, as on Android.</summary>
    public class ToggleButton : Button
    {
        public ToggleButton(Context context) : base(context) { }

        public bool Checked { get; set; }
        public bool Selected { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Bitmap Bitmap { get; private set; }

        public void SetImageBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }

        private int progress;

        /// <summary>
        /// Lowering Max does not clamp an existing Progress here, unlike Android's setMax.
        /// </summary>
        public int Max { get; set; } = 100;
        public int SecondaryProgress { get; set; }

        public int Progress
        {
            get { return progress; }
            set { SetProgress(value, false); }
        }

        /// <summary>A drag by the user reports FromUser.</summary>
        public void SetProgress(int value, bool fromUser)
        {
            // The second argument is Android's animate flag, but here it is passed on as FromUser.
            // The event is also raised when the value does not change, whereas Android calls its
            // listener only on a change.
            progress = Math.Max(0, Math.Min(value, Max));
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress, fromUser));
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress, bool fromUser)
            {
                Progress = progress;
                FromUser = fromUser;
            }

            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public virtual int GetItemViewType(int position) { return 0; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// The body is empty: Android tells attached views to refresh, but here ListView.Rows calls
        /// GetView for every row each time instead.
        /// </summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    /// <summary>Shows each item's text in the given layout's text view.</summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly Context context;
        private readonly int resource;
        private readonly List<T> objects;

        public ArrayAdapter(Context context, int resource, IList<T> objects)
        {
            this.context = context;
            this.resource = resource;
            this.objects = new List<T>(objects);
        }

        public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, (IList<T>)objects)
        {
        }

        public override int Count { get { return objects.Count; } }
        public override Java.Lang.Object GetItem(int position) { return objects[position].ToString(); }
        public override long GetItemId(int position) { return position; }

        public void Clear() { objects.Clear(); }
        public void AddAll(ICollection<T> collection) { objects.AddRange(collection); }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? new LayoutInflater(context).Inflate(resource, parent, false);
            // If the layout's root is not a TextView, it is searched for the Text1 id, whereas
            // Android's ArrayAdapter, given only a resource, throws IllegalStateException in that
            // case.
            var text = view as TextView ?? view.FindViewById<TextView>(global::Android.Resource.Id.Text1);
            text.Text = objects[position].ToString();
            return view;
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    /// <summary>Its rows are the adapter's views, made afresh each time the screen is drawn.</summary>
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        public int Selection { get; private set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal Action<View, int> ListItemClick;

        public void SetSelection(int position)
        {
            // This only records the position, whereas Android also scrolls the list to it.
            Selection = position;
        }

        public IEnumerable<View> Rows()
        {
            for (int i = 0; Adapter != null && i < Adapter.Count; i++)
            {
                yield return Adapter.GetView(i, null, this);
            }
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
            ListItemClick?.Invoke(view, position);
            return true;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        private string text;

        /// <summary>
        /// Context and duration are ignored, and Show adds a text line to the device's messages
        /// instead of showing a timed popup.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void Show()
        {
            StandIn.Os.Messages.Add("Toast: " + text);
        }
    }
}

namespace Android.Graphics
{
    /// <summary>
    /// This holds only a name for printing, with none of the ARGB components of Android's Color.
    /// </summary>
    public struct Color
    {
        private readonly string name;

        private Color(string name)
        {
            this.name = name;
        }

        public static Color LightBlue { get { return new Color("light blue"); } }
        public static Color LightGray { get { return new Color("light gray"); } }

        public override string ToString()
        {
            return name;
        }
    }
}
