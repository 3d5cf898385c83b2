// Stand-in: the support library's fragments, view pager, tabs, popup menu and snackbar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = global::Android.Views.View;

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager
        {
            get { return fragmentManager ?? (fragmentManager = new FragmentManager(this)); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            fragmentManager?.ResumeAll();
        }

        public override void OnConfigurationChanged(Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            foreach (Fragment fragment in SupportFragmentManager.Fragments)
            {
                fragment.OnConfigurationChanged(newConfig);
            }
        }
    }

    /// <summary>Adds fragments to the activity and takes them through their lifecycle.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;

        internal FragmentManager(FragmentActivity activity)
        {
            this.activity = activity;
        }

        internal List<Fragment> Fragments { get; } = new List<Fragment>();

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return Fragments.FirstOrDefault(f => f.Tag == tag);
        }

        /// <summary>OnCreate, then the view as Attach makes it.</summary>
        internal void Add(Fragment fragment, string tag, ViewGroup container)
        {
            fragment.Tag = tag;
            fragment.Activity = activity;
            fragment.FragmentManager = this;
            Fragments.Add(fragment);
            fragment.OnCreate(fragment.Arguments);
            Attach(fragment, container);
        }

        /// <summary>OnCreateView, OnActivityCreated, and OnResume once the activity is resumed.</summary>
        internal void Attach(Fragment fragment, ViewGroup container)
        {
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            fragment.ViewCreated();
            fragment.OnActivityCreated(null);
            if (activity.resumed)
            {
                fragment.Resume();
            }
        }

        /// <summary>The fragment loses its view and stays in the manager, to be attached again.</summary>
        internal void Detach(Fragment fragment)
        {
            fragment.OnDestroyView();
            fragment.View = null;
            fragment.Paused();
        }

        /// <summary>
        /// This only drops the fragment from the list, with no OnDestroyView call and no removal of
        /// its view, unlike the support library, which takes a removed fragment down through its
        /// destroy callbacks.
        /// </summary>
        internal void Remove(Fragment fragment)
        {
            Fragments.Remove(fragment);
        }

        internal void ResumeAll()
        {
            foreach (Fragment fragment in Fragments.ToList())
            {
                fragment.Resume();
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> actions = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            actions.Add(() => (fragment as DialogFragment)?.Dismiss());
            actions.Add(() => manager.Remove(fragment));
            return this;
        }

        /// <summary>
        /// The name is ignored and nothing goes on a back stack, so the back key will not undo this
        /// transaction, unlike the support library, where a committed transaction added this way is
        /// popped by back.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            return this;
        }

        internal FragmentTransaction Add(Fragment fragment, string tag)
        {
            actions.Add(() => manager.Add(fragment, tag, null));
            return this;
        }

        /// <summary>As on Android, a commit runs on the main thread afterwards.</summary>
        public int Commit()
        {
            StandIn.Os.Loop.Post(() => actions.ForEach(action => action()));
            // This always returns 0, unlike the support library, which returns the back stack
            // entry's id after AddToBackStack and a negative number otherwise.
            return 0;
        }
    }

    public class Fragment : Java.Lang.Object, IContextMenuOwner
    {
        private bool resumed;

        public FragmentActivity Activity { get; internal set; }
        public FragmentManager FragmentManager { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnDestroyView() { }
        public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) { return false; }

        public void RegisterForContextMenu(View view)
        {
            view.ContextMenuOwner = this;
        }

        internal virtual void ViewCreated() { }

        internal void Resume()
        {
            if (!resumed)
            {
                resumed = true;
                OnResume();
            }
        }

        internal void Paused()
        {
            resumed = false;
        }
    }

    /// <summary>
    /// Its ListView is the view @android:id/list of its layout; an adapter set before the view
    /// exists is put on it once it does.
    /// </summary>
    public class ListFragment : Fragment
    {
        private IListAdapter adapter;
        private int selection;

        public ListView ListView { get; private set; }

        public IListAdapter ListAdapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                if (ListView != null)
                {
                    ListView.Adapter = value;
                }
            }
        }

        public void SetSelection(int position)
        {
            selection = position;
            ListView?.SetSelection(position);
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }

        internal override void ViewCreated()
        {
            ListView = View?.FindViewById<ListView>(global::Android.Resource.Id.List);
            if (ListView == null)
            {
                throw new Java.Lang.RuntimeException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
            }
            ListView.Adapter = adapter;
            ListView.SetSelection(selection);
            // The row's position is passed as the id, unlike ListFragment on Android, which passes
            // the id the adapter gives for that row.
            ListView.ListItemClick = (view, position) => OnListItemClick(ListView, view, position, position);
        }
    }

    /// <summary>Shown as a dialog over the activity; back or Dismiss closes it.</summary>
    public class DialogFragment : Fragment, IDialogInterface
    {
        private StandIn.Overlay overlay;

        /// <summary>
        /// This returns nothing, unlike the support library's Show, which returns the committed
        /// transaction's id.
        /// </summary>
        public void Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(this, tag);
            transaction.Commit();
        }

        internal override void ViewCreated()
        {
            overlay = new StandIn.Overlay { View = View, Closed = Closed };
            StandIn.Os.Overlays.Add(overlay);
        }

        public void Dismiss()
        {
            overlay?.Close();
        }

        private void Closed()
        {
            FragmentManager.Remove(this);
            OnDismiss(this);
        }

        public virtual void OnDismiss(IDialogInterface dialog) { }
    }

    public abstract class FragmentPagerAdapter : V4.View.PagerAdapter
    {
        private readonly FragmentManager manager;
        private readonly Dictionary<int, Fragment> made = new Dictionary<int, Fragment>();

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        public abstract Fragment GetItem(int position);

        /// <summary>A page's fragment is made once; a page made again attaches it again.</summary>
        internal override View Page(int position, ViewGroup container)
        {
            if (!made.TryGetValue(position, out Fragment fragment))
            {
                fragment = GetItem(position);
                made[position] = fragment;
                manager.Add(fragment, "android:switcher:" + container.Id + ":" + position, container);
            }
            else if (fragment.View == null)
            {
                manager.Attach(fragment, container);
            }
            return fragment.View;
        }

        internal override Java.Lang.Object PageItem(int position)
        {
            return made[position];
        }

        internal override void DestroyPage(int position)
        {
            manager.Detach(made[position]);
        }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal ViewPager pager;

        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public virtual int GetItemPosition(Java.Lang.Object objectValue)
        {
            return PositionUnchanged;
        }

        /// <summary>The pager makes again each page whose item is now at PositionNone.</summary>
        public void NotifyDataSetChanged()
        {
            pager?.DataSetChanged();
        }

        internal abstract global::Android.Views.View Page(int position, ViewGroup container);
        internal abstract Java.Lang.Object PageItem(int position);
        internal abstract void DestroyPage(int position);
    }

    /// <summary>
    /// Makes the pages within OffscreenPageLimit of the current one, in the first layout after
    /// the activity resumes; only the current page shows.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private readonly Dictionary<int, global::Android.Views.View> pages = new Dictionary<int, global::Android.Views.View>();

        public ViewPager(Context context) : base(context) { }

        public int OffscreenPageLimit { get; set; } = 1;
        public int CurrentItem { get; private set; }

        public PagerAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                // A null adapter throws here, unlike ViewPager, which accepts null to clear its
                // pages.
                adapter.pager = this;
                ((global::Android.App.Activity)Context).WhenResumed(Populate);
            }
        }

        internal void DataSetChanged()
        {
            foreach (int position in pages.Keys.ToList())
            {
                if (adapter.GetItemPosition(adapter.PageItem(position)) == PagerAdapter.PositionNone)
                {
                    adapter.DestroyPage(position);
                    pages.Remove(position);
                }
            }
            RemoveAllViews();
            foreach (var page in pages.Values)
            {
                AddView(page);
            }
            ((global::Android.App.Activity)Context).WhenResumed(Populate);
        }

        /// <summary>
        /// The item is not clamped and smoothScroll is ignored, unlike ViewPager, which keeps the
        /// item within the adapter's range and can animate the move.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            CurrentItem = item;
            ((global::Android.App.Activity)Context).WhenResumed(Populate);
        }

        public global::Android.Views.View CurrentPage
        {
            get { return pages.TryGetValue(CurrentItem, out var page) ? page : null; }
        }

        private void Populate()
        {
            if (adapter == null)
            {
                return;
            }
            for (int i = Math.Max(0, CurrentItem - OffscreenPageLimit); i <= Math.Min(adapter.Count - 1, CurrentItem + OffscreenPageLimit); i++)
            {
                if (!pages.ContainsKey(i))
                {
                    var page = adapter.Page(i, this);
                    pages[i] = page;
                    AddView(page);
                }
            }
        }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>One tab a page of its view pager, titled by the adapter.</summary>
    public class TabLayout : HorizontalScrollView
    {
        public TabLayout(Context context) : base(context) { }

        public V4.View.ViewPager Pager { get; private set; }

        /// <summary>
        /// This only keeps the pager and makes no tabs, unlike TabLayout, which builds one tab per
        /// page from the adapter's titles and keeps the selected tab and the current page in step.
        /// </summary>
        public void SetupWithViewPager(V4.View.ViewPager viewPager)
        {
            Pager = viewPager;
        }
    }

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;

        private string text;

        /// <summary>
        /// The view and duration are ignored, unlike Snackbar, which attaches itself to a parent
        /// found from the view and shows for the given length.
        /// </summary>
        public static Snackbar Make(global::Android.Views.View view, string text, int duration)
        {
            return new Snackbar { text = text };
        }

        public Snackbar SetText(string text)
        {
            this.text = text;
            return this;
        }

        public void Show()
        {
            StandIn.Os.Messages.Add("Snackbar: " + text);
        }
    }
}

namespace Android.Widget
{
    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class PopupMenu : Java.Lang.Object
    {
        private readonly StandIn.Overlay overlay = new StandIn.Overlay { Menu = new Menu() };
        private IOnMenuItemClickListener listener;

        /// <summary>
        /// The context and anchor are ignored, unlike PopupMenu, which shows itself anchored to
        /// that view.
        /// </summary>
        public PopupMenu(Context context, global::Android.Views.View anchor)
        {
            overlay.ItemSelected = item => listener?.OnMenuItemClick(item);
        }

        public IMenu Menu { get { return overlay.Menu; } }
        public MenuInflater MenuInflater { get; } = new MenuInflater();

        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
        {
            this.listener = listener;
        }

        public void Show()
        {
            StandIn.Os.Overlays.Add(overlay);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : V4.App.FragmentActivity
    {
    }
}
