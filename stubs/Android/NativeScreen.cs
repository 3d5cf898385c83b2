// Stand-in: how the OS draws a native activity's views, dialogs and menus on the device's screen
// and hands them the device's input.
using System.Collections.Generic;
using System.Linq;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public class NativeScreen : IScreen
    {
        private readonly Android.App.Activity activity;

        public NativeScreen(Android.App.Activity activity)
        {
            this.activity = activity;
        }

        #region Screen
        public void Print(List<string> lines)
        {
            if (activity.ContentView != null)
            {
                PrintView(activity.ContentView, lines, "");
            }
            foreach (Overlay overlay in Os.Overlays)
            {
                if (overlay.Menu != null)
                {
                    lines.Add("Menu" + (overlay.Menu.header == null ? "" : " \"" + overlay.Menu.header + "\"") + ": "
                        + string.Join(" | ", overlay.Menu.items.Select(item => item.TitleFormatted)));
                }
                else if (overlay.View != null)
                {
                    lines.Add("Dialog:");
                    PrintView(overlay.View, lines, "  ");
                }
                else
                {
                    lines.Add("Dialog \"" + overlay.Title + "\": [" + string.Join(" | ", overlay.Buttons.Select(b => b.text)) + "]");
                }
            }
        }

        private static string IdName(View view)
        {
            if (view.Id == 0)
            {
                return null;
            }
            if (view.Id == Android.Resource.Id.List)
            {
                return "list";
            }
            try
            {
                return Os.App.ResourceName("Id", view.Id);
            }
            catch (Android.Content.Res.Resources.NotFoundException)
            {
                return null;
            }
        }

        private static string Named(View view, string type)
        {
            string id = IdName(view);
            return type + (id == null ? "" : " " + id);
        }

        private static void PrintView(View view, List<string> lines, string indent)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            switch (view)
            {
                case TabLayout tabs:
                    var pager = tabs.Pager;
                    if (pager?.Adapter != null)
                    {
                        lines.Add(indent + "Tabs: " + string.Join(" | ", Enumerable.Range(0, pager.Adapter.Count)
                            .Select(i => i == pager.CurrentItem ? "[" + Title(pager, i) + "]" : Title(pager, i))));
                    }
                    return;
                case ViewPager viewPager:
                    if (viewPager.CurrentPage != null)
                    {
                        PrintView(viewPager.CurrentPage, lines, indent);
                    }
                    return;
                case ListView list:
                    lines.Add(indent + Named(list, "ListView"));
                    foreach (View row in list.Rows())
                    {
                        lines.Add(indent + "  - " + string.Join(" | ", Leaves(row).Select(leaf => leaf.StartsWith("TextView") ? leaf.Substring(leaf.IndexOf('"')).Trim('"') : leaf)));
                    }
                    return;
                case ViewGroup group:
                    foreach (View child in group.Children)
                    {
                        PrintView(child, lines, indent);
                    }
                    return;
            }
            string line = Describe(view);
            if (line != null)
            {
                lines.Add(indent + line);
            }
        }

        private static string Title(ViewPager pager, int position)
        {
            return pager.Adapter.GetPageTitleFormatted(position)?.ToString();
        }

        private static IEnumerable<string> Leaves(View row)
        {
            var lines = new List<string>();
            PrintView(row, lines, "");
            return lines;
        }

        private static string Describe(View view)
        {
            switch (view)
            {
                case ToggleButton toggle:
                    return Named(toggle, "ToggleButton") + (toggle.Checked ? " on" : " off");
                case EditText edit:
                    return Named(edit, "EditText") + " \"" + edit.Text + "\"" + (edit.Hint == null ? "" : " (" + edit.Hint + ")");
                case Button button:
                    return Named(button, "Button") + " \"" + button.Text + "\"";
                case TextView text:
                    return string.IsNullOrEmpty(text.Text) && IdName(text) == null ? null : Named(text, "TextView") + " \"" + text.Text + "\"";
                case ImageButton image:
                    return Named(image, "ImageButton");
                case ImageView image:
                    return Named(image, "ImageView") + (image.Bitmap == null ? "" : " " + System.IO.Path.GetFileName(image.Bitmap.Path));
                case SeekBar seek:
                    return Named(seek, "SeekBar") + " " + seek.Progress + "/" + seek.Max;
            }
            return null;
        }
        #endregion

        #region Input
        public bool Input(string command, string target, string text)
        {
            Overlay top = Os.Overlays.LastOrDefault();
            if (top != null)
            {
                return InOverlay(top, command, target, text);
            }
            if (command == "tap" && Tab(target))
            {
                return true;
            }
            return activity.ContentView != null && InViews(activity.ContentView, command, target, text);
        }

        private bool InOverlay(Overlay overlay, string command, string target, string text)
        {
            if (command == "tap")
            {
                var button = overlay.Buttons.FirstOrDefault(b => b.text == target);
                if (button.action != null)
                {
                    // The overlay closes before the button's action runs; Android's alert dialog
                    // calls the listener first and dismisses after.
                    overlay.Close();
                    button.action();
                    return true;
                }
                var item = overlay.Menu?.items.FirstOrDefault(i => i.TitleFormatted == target);
                if (item != null)
                {
                    overlay.Close();
                    overlay.ItemSelected?.Invoke(item);
                    return true;
                }
            }
            return overlay.View != null && InViews(overlay.View, command, target, text);
        }

        private bool Tab(string target)
        {
            foreach (TabLayout tabs in Visible(activity.ContentView).Select(v => v.view).OfType<TabLayout>())
            {
                var pager = tabs.Pager;
                for (int i = 0; pager?.Adapter != null && i < pager.Adapter.Count; i++)
                {
                    if (Title(pager, i) == target)
                    {
                        pager.SetCurrentItem(i, true);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>A target that names a row or view whole is taken whole; only one that doesn't is ROW/X.</summary>
        private static bool InViews(View root, string command, string target, string text)
        {
            return InViews(root, command, new[] { target }, text)
                || (target.Contains("/") && InViews(root, command, target.Split(new[] { '/' }, 2), text));
        }

        private static bool InViews(View root, string command, string[] parts, string text)
        {
            foreach (var (view, list, position) in Visible(root))
            {
                if (list != null && Visible(view).Any(v => IsNamed(v.view, parts[0])))
                {
                    // A row: the row itself, or the view named after the slash inside it.
                    if (parts.Length == 2)
                    {
                        var inner = Visible(view).Select(v => v.view).FirstOrDefault(v => IsNamed(v, parts[1]));
                        return inner != null && Act(command, inner, null, 0, text);
                    }
                    return Act(command, view, list, position, text);
                }
                if (list == null && parts.Length == 1 && IsNamed(view, parts[0]))
                {
                    return Act(command, view, null, 0, text);
                }
            }
            return false;
        }

        private static bool Act(string command, View view, ListView list, int position, string text)
        {
            switch (command)
            {
                case "tap":
                    if (list != null)
                    {
                        // The id passed is the position, not the adapter's item id that Android
                        // passes on a click.
                        return list.PerformItemClick(view, position, position);
                    }
                    if (!view.Clickable)
                    {
                        return false;
                    }
                    view.Tap();
                    return true;
                case "hold":
                    IContextMenuOwner owner = list?.ContextMenuOwner;
                    if (owner == null)
                    {
                        return false;
                    }
                    var menu = new Menu { info = new AdapterView.AdapterContextMenuInfo(position) };
                    owner.OnCreateContextMenu(menu, list, menu.info);
                    Os.Overlays.Add(new Overlay { Menu = menu, ItemSelected = item => owner.OnContextItemSelected(item) });
                    return true;
                case "type":
                    if (view is EditText edit)
                    {
                        edit.Text = text;
                        return true;
                    }
                    return false;
                case "seek":
                    if (view is SeekBar seek && int.TryParse(text, out int progress))
                    {
                        seek.SetProgress(progress, true);
                        return true;
                    }
                    return false;
            }
            return false;
        }

        /// <summary>The views on screen, each list row with its list and position.</summary>
        private static IEnumerable<(View view, ListView list, int position)> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return (view, null, 0);
            switch (view)
            {
                case ViewPager pager:
                    foreach (var inner in Visible(pager.CurrentPage))
                    {
                        yield return inner;
                    }
                    break;
                case ListView list:
                    int position = 0;
                    foreach (View row in list.Rows())
                    {
                        yield return (row, list, position++);
                    }
                    break;
                case ViewGroup group:
                    foreach (View child in group.Children)
                    {
                        foreach (var inner in Visible(child))
                        {
                            yield return inner;
                        }
                    }
                    break;
            }
        }

        private static bool IsNamed(View view, string target)
        {
            if (IdName(view) == target)
            {
                return true;
            }
            return view is TextView text && text.Text?.Trim() == target.Trim();
        }
        #endregion
    }
}
