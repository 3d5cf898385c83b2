using System.Collections.Generic;
using Android.Support.V4.App;

namespace com.renvetro.simplemusicplayer
{
    /// <summary>
    /// The view pager's pages: one fragment a tab, in the order they are added, with the titles
    /// the tabs show.
    /// </summary>
    public class Adapter : FragmentPagerAdapter
    {
        public List<Fragment> fragments = new List<Fragment>();
        private List<string> titles = new List<string>();

        public Adapter(FragmentManager fm) : base(fm)
        {
        }

        public void AddFragment(Fragment fragment, string title)
        {
            fragments.Add(fragment);
            titles.Add(title);
        }

        public override int Count
        {
            get { return fragments.Count; }
        }

        public override Fragment GetItem(int position)
        {
            return fragments[position];
        }

        /// <summary>
        /// Every page is made again on NotifyDataSetChanged, so the pages show the data as it is
        /// now.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            return PositionNone;
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(titles[position]);
        }
    }
}
