// Stand-in for the Android platform: the launcher's UI half (find views by id name, touches, menus, dialog buttons and the screen text).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;

namespace Android.App
{
    public static partial class AppHost
    {
        static readonly ConditionalWeakTable<Activity, Tuple<MenuBuilder, object[]>> optionMenus = new ConditionalWeakTable<Activity, Tuple<MenuBuilder, object[]>>();
        static MenuBuilder contextMenu;

        internal static void ResetUi()
        {
            optionMenus.Clear();
            contextMenu = null;
        }

        internal static bool UiBack()
        {
            if (contextMenu != null)
            {
                contextMenu = null;
                return true;
            }
            var d = OpenDialogs.LastOrDefault();
            d?.OnBackPressed();
            return d != null;
        }

        public static View FindView(string idName, int? row = null) => Run(() => Locate(idName, row).View);

        public static void Tap(string idName, int? row = null) => Act(() =>
        {
            var (v, list) = Locate(idName, row);
            // A disabled or hidden target throws here, while Android just ignores a touch on a
            // disabled view.
            Usable(v, idName);
            if (v is TabLayout tl && row != null)
            {
                if (row >= tl.TabCount) throw new ArgumentException(idName + " has no tab " + row);
                tl.Select(row.Value);
            }
            else if (v is AdapterView av && row != null)
            {
                if (!av.GetChildAt(row.Value).PerformClick()) av.PerformItemClick(row.Value);
            }
            else if (!v.PerformClick() && !(v is Button) && list != null) list.PerformItemClick(row.Value);
        });

        public static void Type(string idName, string text) => Act(() =>
        {
            var v = Locate(idName, null).View as TextView ?? throw new ArgumentException(idName + " is not a text field");
            Usable(v, idName);
            v.RequestFocus();
            // The text arrives in one assignment with no key events, so key listeners never run.
            // Clearing the error afterwards matches Android, which resets it when key events
            // change the text.
            v.Text = text;
            v.Error = null;
        });

        public static void Check(string idName, int? row = null) => Act(() =>
        {
            var v = Locate(idName, row).View as CompoundButton ?? throw new ArgumentException(idName + " is not a check box or switch");
            Usable(v, idName);
            v.PerformClick();
        });

        public static void LongPress(string idName, int row) => Act(() =>
        {
            var list = Locate(idName, null).View as AdapterView ?? throw new ArgumentException(idName + " is not a list");
            var rowView = list.GetChildAt(row) ?? throw new ArgumentException(idName + " has no row " + row);
            var owner = list.ContextMenuOwner ?? throw new InvalidOperationException(idName + " has no context menu");
            var info = new AdapterView.AdapterContextMenuInfo(rowView, row, list.Adapter.GetItemId(row));
            var menu = new MenuBuilder(list.Context) { View = list, Info = info };
            owner.OnCreateContextMenu(menu, list, info);
            if (menu.Size() > 0) contextMenu = menu;
        });

        public static void Menu(string idOrTitle) => Act(() =>
        {
            int id = IdOf(idOrTitle);
            Func<MenuItemImpl, bool> match = i => i.IsVisible && (id != 0 && i.ItemId == id || i.Title == idOrTitle);
            if (contextMenu != null)
            {
                var cm = contextMenu;
                var pick = cm.All().FirstOrDefault(i => i.IsVisible && i.Title == idOrTitle) ?? throw new ArgumentException("The context menu has no item \"" + idOrTitle + "\"");
                contextMenu = null;
                cm.View.ContextMenuOwner.OnContextItemSelected(pick);
                return;
            }
            if (OpenDialogs.Count > 0) throw new InvalidOperationException("A dialog is open");
            var activity = TopActivity ?? throw new InvalidOperationException("No activity");
            var item = ShownOptionsMenu(activity).All().FirstOrDefault(match);
            if (item != null)
            {
                if (!item.IsEnabled) throw new InvalidOperationException(idOrTitle + " is disabled");
                SelectOption(activity, item);
                return;
            }
            foreach (var nav in Tree(activity.ContentView).OfType<NavigationView>())
            {
                item = ((MenuBuilder)nav.Menu).All().FirstOrDefault(match);
                if (item == null) continue;
                if (!item.IsEnabled) throw new InvalidOperationException(idOrTitle + " is disabled");
                nav.Select(item);
                return;
            }
            throw new ArgumentException("No menu item " + idOrTitle);
        }, true);

        public static void Button(string which) => Act(() =>
        {
            var d = OpenDialogs.LastOrDefault() as AlertDialog ?? throw new InvalidOperationException("No alert dialog is open");
            d.Press(which.ToLowerInvariant() switch
            {
                "positive" => (int)DialogButtonType.Positive,
                "negative" => (int)DialogButtonType.Negative,
                "neutral" => (int)DialogButtonType.Neutral,
                _ => throw new ArgumentException("Button must be positive, negative or neutral")
            });
        });

        public static void Pick(int n) => Act(() => (OpenDialogs.LastOrDefault() as AlertDialog ?? throw new InvalidOperationException("No alert dialog is open")).Pick(n));

        public static string Screen() => Run(() =>
        {
            var sb = new StringBuilder();
            var d = OpenDialogs.LastOrDefault();
            if (d is AlertDialog ad)
            {
                sb.Append("dialog \"").Append(d.Title).Append("\"\n");
                if (!string.IsNullOrEmpty(ad.Message)) sb.Append("  message \"").Append(ad.Message).Append("\"\n");
                for (int i = 0; ad.Items != null && i < ad.Items.Length; i++)
                    sb.Append("  [").Append(i).Append("] ").Append(ad.Choice == ChoiceMode.Multiple ? (ad.CheckedItems[i] ? "[x] " : "[ ] ") : ad.Choice == ChoiceMode.Single ? (ad.CheckedItem == i ? "(o) " : "( ) ") : "").Append(ad.Items[i]).Append('\n');
                Describe(d.Content, sb, 1);
                foreach (var b in ad.Buttons.Reverse())
                    sb.Append("  button ").Append(b.Key == (int)DialogButtonType.Positive ? "positive" : b.Key == (int)DialogButtonType.Negative ? "negative" : "neutral").Append(" \"").Append(b.Value.Text).Append("\"\n");
            }
            else if (d != null)
            {
                sb.Append("dialog ").Append(d.GetType().Name).Append(" \"").Append(d.Title).Append("\"\n");
                Describe(d.Content, sb, 1);
            }
            else if (TopActivity is Activity a)
            {
                sb.Append("activity ").Append(a.GetType().Name).Append(" \"").Append(a.Title).Append("\"\n");
                var menu = ShownOptionsMenu(a);
                if (menu.HasVisibleItems) sb.Append("menu:\n");
                DescribeMenu(menu, sb, 1);
                Describe(a.ContentView, sb, 0);
            }
            if (contextMenu != null)
            {
                sb.Append("context menu \"").Append(contextMenu.HeaderTitle).Append("\":\n");
                DescribeMenu(contextMenu, sb, 1);
            }
            return sb.ToString();
        });

        static void Act(Action action, bool keepContextMenu = false)
        {
            Run(() =>
            {
                if (!keepContextMenu) contextMenu = null;
                action();
            });
            WaitIdle();
        }

        static void Usable(View v, string idName)
        {
            if (!v.Enabled) throw new InvalidOperationException(idName + " is disabled");
            for (var p = v; p != null; p = p.Parent as View)
                if (p.Visibility != ViewStates.Visible) throw new InvalidOperationException(idName + " is not visible");
        }

        static (View View, AdapterView List) Locate(string idName, int? row)
        {
            int id = IdOf(idName);
            if (id == 0) throw new ArgumentException("Unknown id " + idName);
            var d = OpenDialogs.LastOrDefault();
            if (d == null && TopActivity == null) throw new InvalidOperationException("No activity");
            var roots = (d != null ? new[] { d.Content } : ShownOptionsMenu(TopActivity).All().Select(i => i.ActionView).Prepend(TopActivity.ContentView)).Where(r => r != null).ToList();
            var views = roots.SelectMany(Tree).ToList();
            string where = d != null ? " in the dialog" : " on the screen";
            if (row != null)
            {
                var self = views.FirstOrDefault(v => v.Id == id && (v is AdapterView || v is TabLayout));
                if (self is AdapterView sl && sl.GetChildAt(row.Value) == null) throw new ArgumentException(idName + " has no row " + row);
                if (self != null) return (self, null);
                foreach (var list in views.OfType<AdapterView>())
                    if (list.GetChildAt(row.Value)?.FindViewById(id) is View v) return (v, list);
                throw new ArgumentException("No view " + idName + " in row " + row + where);
            }
            var found = views.FirstOrDefault(v => v.Id == id);
            if (found == null && roots.Any(r => r.FindViewById(id) != null)) throw new InvalidOperationException(idName + " is not visible");
            return (found ?? throw new ArgumentException("No view " + idName + where), null);
        }

        static IEnumerable<View> Tree(View v)
        {
            if (v == null || v.Visibility == ViewStates.Gone) return Enumerable.Empty<View>();
            IEnumerable<View> children = v switch
            {
                AdapterView => Enumerable.Empty<View>(),
                ViewPager2 vp => new[] { vp.CurrentPageView },
                DrawerLayout dl => dl.Children.Where(c => dl.IsOpen(c) || c is NavigationView),
                ViewGroup g => g.Children,
                _ => Enumerable.Empty<View>()
            };
            return children.ToList().SelectMany(Tree).Prepend(v);
        }

        static MenuBuilder ShownOptionsMenu(Activity activity)
        {
            var fa = activity as FragmentActivity;
            var fragments = fa?.SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && f.IsResumed).ToList() ?? new List<AndroidX.Fragment.App.Fragment>();
            var providers = fa?.MenuProviders.Where(p => Active(p.Owner)).Select(p => p.Provider).ToList() ?? new List<IMenuProvider>();
            var key = fragments.Cast<object>().Concat(providers).ToArray();
            if (!optionMenus.TryGetValue(activity, out var om) || !om.Item2.SequenceEqual(key))
            {
                var menu = new MenuBuilder(activity);
                var inflater = activity.MenuInflater;
                activity.OnCreateOptionsMenu(menu);
                fragments.ForEach(f => f.OnCreateOptionsMenu(menu, inflater));
                providers.ForEach(p => p.OnCreateMenu(menu, inflater));
                optionMenus.AddOrUpdate(activity, om = Tuple.Create(menu, key));
            }
            activity.OnPrepareOptionsMenu(om.Item1);
            fragments.ForEach(f => f.OnPrepareOptionsMenu(om.Item1));
            providers.ForEach(p => p.OnPrepareMenu(om.Item1));
            return om.Item1;
        }

        static bool Active(AndroidX.Lifecycle.ILifecycleOwner owner) => owner is AndroidX.Fragment.App.Fragment f ? f.IsResumed : !(owner is Activity a) || a == TopActivity;

        static void SelectOption(Activity activity, IMenuItem item)
        {
            if (activity.OnOptionsItemSelected(item) || !(activity is FragmentActivity fa)) return;
            if (fa.SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && f.IsResumed).ToList().Any(f => f.OnOptionsItemSelected(item))) return;
            fa.MenuProviders.Where(p => Active(p.Owner)).Select(p => p.Provider).ToList().Any(p => p.OnMenuItemSelected(item));
        }

        static void DescribeMenu(MenuBuilder menu, StringBuilder sb, int depth)
        {
            foreach (var i in menu.Items.Where(i => i.IsVisible))
            {
                sb.Append(' ', depth * 2).Append(i.ItemId != 0 ? NameOfId(i.ItemId) : "-").Append(" \"").Append(i.Title).Append('"');
                sb.Append(i.IsCheckable ? (i.IsChecked ? " [x]" : " [ ]") : "").Append(i.IsEnabled ? "" : " (disabled)").Append('\n');
                Describe(i.ActionView, sb, depth + 1);
                if (i.Sub != null) DescribeMenu(i.Sub, sb, depth + 1);
            }
        }

        static void Describe(View v, StringBuilder sb, int depth)
        {
            if (v == null || v.Visibility == ViewStates.Gone) return;
            if (v.Id > 0 || v is TextView t0 && t0.Text.Length > 0 || v is AdapterView)
                sb.Append(' ', depth++ * 2).Append(v.Id > 0 ? NameOfId(v.Id) : "-").Append(' ').Append(v.GetType().Name).Append(State(v)).Append('\n');
            switch (v)
            {
                case AdapterView av:
                    for (int r = 0; r < av.ChildCount; r++)
                        sb.Append(' ', depth * 2).Append('[').Append(r).Append(']').Append(RowText(av.GetChildAt(r))).Append('\n');
                    break;
                case TabLayout tl:
                    for (int i = 0; i < tl.TabCount; i++)
                    {
                        var tab = tl.GetTabAt(i);
                        string text = tab.Text ?? Tree(tab.CustomView).OfType<TextView>().FirstOrDefault()?.Text;
                        sb.Append(' ', depth * 2).Append('[').Append(i).Append("] ").Append(text).Append(tl.Selected == i ? " (selected)" : "").Append('\n');
                    }
                    break;
                case ViewPager2 vp:
                    Describe(vp.CurrentPageView, sb, depth);
                    break;
                case DrawerLayout dl:
                    foreach (var c in dl.Children.Where(dl.IsOpen))
                    {
                        Describe(c, sb, depth);
                        if (c is NavigationView nv) DescribeMenu((MenuBuilder)nv.Menu, sb, depth + 1);
                    }
                    break;
                case ViewGroup g:
                    foreach (var c in g.Children) Describe(c, sb, depth);
                    break;
            }
        }

        static string State(View v)
        {
            var sb = new StringBuilder();
            if (v is TextView t)
            {
                sb.Append(" \"").Append(t.Text).Append('"');
                if (t.Text.Length == 0 && !string.IsNullOrEmpty(t.Hint)) sb.Append(" hint \"").Append(t.Hint).Append('"');
                if (!string.IsNullOrEmpty(t.Error)) sb.Append(" error \"").Append(t.Error).Append('"');
            }
            if (v is CompoundButton cb) sb.Append(cb.Checked ? " [x]" : " [ ]");
            if (v is AdapterView av) sb.Append(" (").Append(av.ChildCount).Append(" rows)");
            if (v is DrawerLayout dl && dl.HasDrawer) sb.Append(dl.IsDrawerOpen(GravityCompat.Start) ? " (drawer open)" : " (drawer closed)");
            if (v.Visibility == ViewStates.Invisible) sb.Append(" (invisible)");
            if (!v.Enabled) sb.Append(" (disabled)");
            return sb.ToString();
        }

        static string RowText(View row)
        {
            var sb = new StringBuilder();
            foreach (var v in Tree(row).OfType<TextView>().Where(t => t.Id > 0 || t.Text.Length > 0))
            {
                sb.Append(' ').Append(v.Id > 0 ? NameOfId(v.Id) + "=" : "");
                if (v is CompoundButton cb) sb.Append(cb.Checked ? "[x]" : "[ ]");
                if (!(v is CompoundButton) || v.Text.Length > 0) sb.Append('"').Append(v.Text).Append('"');
            }
            return sb.ToString();
        }
    }
}
