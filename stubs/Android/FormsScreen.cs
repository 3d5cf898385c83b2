// Stand-in: how the Forms platform shows the pages on the device's screen and takes its input.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Platform.Android
{
    class FormsScreen : StandIn.IScreen
    {
        private readonly Application application;
        private readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers =
            new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private readonly Dictionary<Element, string> names = new Dictionary<Element, string>();
        private static readonly PropertyInfo platformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private Page shownPage;
        private AlertArguments alert;
        private Cell heldCell;

        public FormsScreen(Application application)
        {
            this.application = application;
            // Alerts are only recorded here: Print shows them, and a tap on the accept or cancel
            // text or a Back press answers them, where Android pops up an AlertDialog.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alert = args);
        }

        /// <summary>The page on top: the deepest current page of the navigation.</summary>
        private Page TopPage
        {
            get
            {
                Page page = application.MainPage;
                if (page?.Navigation.ModalStack.Count > 0)
                {
                    page = page.Navigation.ModalStack.Last();
                }
                while (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                return page;
            }
        }

        /// <summary>
        /// A newly shown page appears, the one it hides disappears, and its elements get their
        /// renderers.
        /// </summary>
        private void Refresh()
        {
            Page top = TopPage;
            if (top != shownPage)
            {
                Page old = shownPage;
                shownPage = top;
                // Pages appear and disappear only when Print or Input notices a new top page.
                old?.SendDisappearing();
                top?.SendAppearing();
                // The x:Name labels are rebuilt from the new page's generated fields as Attach
                // walks it.
                names.Clear();
            }
            if (top != null)
            {
                Attach(top);
            }
        }

        private void Attach(Element element)
        {
            foreach (FieldInfo field in element.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.GetCustomAttribute<GeneratedCodeAttribute>() != null))
            {
                if (field.GetValue(element) is Element named)
                {
                    names[named] = field.Name;
                }
            }
            if (element is VisualElement visual && !renderers.TryGetValue(visual, out _))
            {
                // Forms holds back alerts, scrolls and layout until the platform takes the element.
                platformEnabled.SetValue(visual, true);
                // Only elements with a registered renderer get one; Android's platform gives the
                // rest a default renderer.
                Type type = Registrar.Registered.GetHandlerTypeForObject(visual);
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type);
                    renderers.Add(visual, renderer);
                    renderer.SetElement(visual);
                }
            }
            foreach (Element child in Children(element))
            {
                Attach(child);
            }
        }

        private static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView list)
            {
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < items.Count; i++)
                {
                    Cell cell = items[i];
                    if (cell is ViewCell viewCell)
                    {
                        yield return viewCell.View;
                    }
                }
                yield break;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
            }
        }

        #region Screen
        public void Print(List<string> lines)
        {
            Refresh();
            Page page = TopPage;
            if (page == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(page.Title) && NavigationPage.GetHasNavigationBar(page))
            {
                lines.Add("== " + page.Title + " ==");
            }
            if (page.ToolbarItems.Count > 0)
            {
                lines.Add("Toolbar: " + string.Join(" | ", page.ToolbarItems.Select(item => item.Text + " [" + (item.IconImageSource as FileImageSource)?.File + "]")));
            }
            PrintTree(page, lines, "");
            if (heldCell != null)
            {
                lines.Add("Menu: " + string.Join(" | ", heldCell.ContextActions.Select(item => item.Text)));
            }
            if (alert != null)
            {
                lines.Add("Dialog \"" + alert.Title + "\": " + alert.Message + " [" + string.Join(" | ", new[] { alert.Cancel, alert.Accept }.Where(b => b != null)) + "]");
            }
        }

        private void PrintTree(Element element, List<string> lines, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string line = Describe(element);
            if (line != null)
            {
                lines.Add(indent + line);
            }
            if (element is ListView list)
            {
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < items.Count; i++)
                {
                    bool selected = items[i].BindingContext != null && items[i].BindingContext == list.SelectedItem;
                    lines.Add(indent + (selected ? "  * " : "  - ") + string.Join(" | ", RowParts(items[i])));
                }
                return;
            }
            foreach (Element child in Children(element))
            {
                PrintTree(child, lines, indent);
            }
        }

        private string Name(Element element)
        {
            return names.TryGetValue(element, out string name) ? name + " " : "";
        }

        private string Describe(Element element)
        {
            if (element is VisualElement visual && renderers.TryGetValue(visual, out IVisualElementRenderer renderer)
                && renderer.NativeView is global::Android.Gms.Ads.AdView ad)
            {
                return "AdView " + ad.AdSize?.Name + " (blank ad placeholder)";
            }
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : Name(label) + "Label \"" + label.Text + "\"";
                case Button button:
                    string source = ImageOf(button);
                    return source != null ? Name(button) + "ImageButton " + source : Name(button) + "Button \"" + button.Text + "\"";
                case Image image:
                    return Name(image) + "Image " + (image.Source as FileImageSource)?.File;
                case Switch toggle:
                    return Name(toggle) + "Switch " + (toggle.IsToggled ? "on" : "off");
                case Entry entry:
                    return Name(entry) + "Entry \"" + entry.Text + "\" (" + entry.Placeholder + ")";
                case SearchBar search:
                    return Name(search) + "SearchBar \"" + search.Text + "\"";
                case Slider slider:
                    return Name(slider) + "Slider " + (int)slider.Value + "/" + (int)slider.Maximum;
                case ListView list:
                    return Name(list) + "ListView" + (list.IsRefreshing ? " (refreshing)" : "");
            }
            return null;
        }

        private static string ImageOf(Element element)
        {
            var property = element.GetType().GetProperty("Source");
            return (property?.GetValue(element) as FileImageSource)?.File;
        }

        private IEnumerable<string> RowParts(Cell cell)
        {
            if (cell is TextCell text)
            {
                yield return text.Text;
            }
            if (cell is ViewCell viewCell)
            {
                // A row drawn in one of the app's styles, such as an error style, shows its name.
                string style = application.Resources.FirstOrDefault(pair => pair.Value == (object)viewCell.View.Style).Key;
                if (style != null)
                {
                    yield return "(" + style + ")";
                }
                var lines = new List<string>();
                PrintTree(viewCell.View, lines, "");
                foreach (string line in lines)
                {
                    yield return line;
                }
            }
        }
        #endregion

        #region Input
        public bool Back()
        {
            if (alert != null || heldCell != null)
            {
                alert?.SetResult(false);
                alert = null;
                heldCell = null;
                return true;
            }
            // With no dialog or menu open, Back goes to MainPage, whose answer decides whether the
            // activity goes on to close.
            return application.MainPage.SendBackButtonPressed();
        }

        public bool Input(string command, string target, string text)
        {
            Refresh();
            bool done = command == "tap" ? TapDialog(target) : false;
            if (!done)
            {
                done = Find(TopPage, target, out Element element, out Cell cell) && Act(command, element, cell, text);
            }
            return done;
        }

        private bool TapDialog(string target)
        {
            if (alert != null && (target == alert.Accept || target == alert.Cancel))
            {
                alert.SetResult(target == alert.Accept);
                alert = null;
                return true;
            }
            if (heldCell != null)
            {
                MenuItem action = heldCell.ContextActions.FirstOrDefault(item => item.Text == target);
                heldCell = null;
                if (action != null)
                {
                    ((IMenuItemController)action).Activate();
                    return true;
                }
            }
            ToolbarItem tool = TopPage?.ToolbarItems.FirstOrDefault(item => item.Text == target || Matches((item.IconImageSource as FileImageSource)?.File, target));
            if (tool != null)
            {
                ((IMenuItemController)tool).Activate();
                return true;
            }
            return false;
        }

        private bool Act(string command, Element element, Cell cell, string text)
        {
            switch (command)
            {
                case "hold":
                    if (cell == null || cell.ContextActions.Count == 0)
                    {
                        return false;
                    }
                    // A long press only records the cell; its context actions show as a Menu line
                    // in Print, are chosen by tapping their text, and Back closes them.
                    heldCell = cell;
                    return true;
                case "type":
                    if (element is InputView input)
                    {
                        input.Text = text;
                        return true;
                    }
                    if (element is SearchBar search)
                    {
                        search.Text = text;
                        return true;
                    }
                    return false;
                case "seek":
                    if (element is Slider slider && double.TryParse(text, out double value))
                    {
                        slider.Value = value;
                        return true;
                    }
                    return false;
                case "tap":
                    return Tap(element, cell);
            }
            return false;
        }

        private bool Tap(Element element, Cell cell)
        {
            if (element is VisualElement visual && renderers.TryGetValue(visual, out IVisualElementRenderer renderer)
                && !(renderer.NativeView is global::Android.Gms.Ads.AdView))
            {
                // A tap on a rendered view goes to its native view; ad views are skipped, so their
                // tap falls through to the checks below.
                renderer.NativeView.Tap();
                return true;
            }
            switch (element)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return true;
                case Switch toggle:
                    // Switches flip directly, with no native control involved.
                    toggle.IsToggled = !toggle.IsToggled;
                    return true;
            }
            for (Element e = element; e != null && e != cell; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return true;
                }
            }
            if (cell != null && cell.Parent is ListView list)
            {
                int index = ((ITemplatedItemsView<Cell>)list).TemplatedItems.IndexOf(cell);
                // The row tap reaches the ListView as its own row-tapped notification with the
                // row's index.
                list.NotifyRowTapped(index, cell);
                return true;
            }
            return false;
        }

        /// <summary>
        /// "A/B" names B inside the row or view named A, unless a row or view is named "A/B" whole;
        /// a name is an x:Name, a text, an image file (with or without its extension) or a row's text.
        /// </summary>
        private bool Find(Element root, string target, out Element found, out Cell cell)
        {
            return Find(root, new[] { target }, out found, out cell)
                || (target.Contains("/") && Find(root, target.Split(new[] { '/' }, 2), out found, out cell));
        }

        private bool Find(Element root, string[] parts, out Element found, out Cell cell)
        {
            found = null;
            cell = null;
            foreach (var (element, inCell) in Visible(root, null))
            {
                if (parts.Length == 2)
                {
                    if (IsNamed(element, parts[0]) || (inCell != null && RowParts(inCell).Any(p => p.Contains("\"" + parts[0] + "\"") || p == parts[0])))
                    {
                        if (Find(inCell != null && inCell is ViewCell vc ? vc.View : element, parts[1], out found, out Cell inner))
                        {
                            cell = inCell;
                            return true;
                        }
                    }
                    continue;
                }
                if (IsNamed(element, parts[0]))
                {
                    found = element;
                    cell = inCell;
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<(Element element, Cell cell)> Visible(Element element, Cell cell)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return (element, cell);
            if (element is ListView list)
            {
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < items.Count; i++)
                {
                    Cell row = items[i];
                    if (row is TextCell text)
                    {
                        yield return (row, row);
                    }
                    else if (row is ViewCell viewCell)
                    {
                        foreach (var inner in Visible(viewCell.View, row))
                        {
                            yield return inner;
                        }
                    }
                }
                yield break;
            }
            foreach (Element child in Children(element))
            {
                foreach (var inner in Visible(child, cell))
                {
                    yield return inner;
                }
            }
        }

        private bool IsNamed(Element element, string target)
        {
            if (names.TryGetValue(element, out string name) && name == target)
            {
                return true;
            }
            switch (element)
            {
                case TextCell text:
                    return text.Text == target;
                case Label label:
                    return label.Text == target;
                case Button button:
                    return button.Text == target || Matches(ImageOf(button), target);
                case Image image:
                    return Matches((image.Source as FileImageSource)?.File, target);
            }
            // Any element also matches its type name, such as "Entry", which picks the first
            // visible one in depth-first order.
            return element.GetType().Name == target;
        }

        private static bool Matches(string file, string target)
        {
            return file != null && (file == target || System.IO.Path.GetFileNameWithoutExtension(file) == target);
        }
        #endregion
    }
}
