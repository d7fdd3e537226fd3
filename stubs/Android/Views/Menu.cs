// Stand-in for the Android platform: menus (IMenu, IMenuItem, sub- and context menus) and MenuInflater reading Resources/menu/*.xml.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Android.Content;

namespace Android.Views
{
    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int titleRes);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        bool HasVisibleItems { get; }
        void Clear();
    }

    public interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    public interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
    }

    public interface IContextMenuContextMenuInfo { }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        Java.Lang.ICharSequence TitleCondensedFormatted { get; }
        bool IsChecked { get; }
        bool IsCheckable { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetChecked(bool value);
        IMenuItem SetCheckable(bool value);
        IMenuItem SetVisible(bool value);
        IMenuItem SetEnabled(bool value);
    }

    internal class MenuBuilder : Java.Lang.Object, IMenu, ISubMenu, IContextMenu
    {
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();
        internal readonly Context Context;
        internal string HeaderTitle;
        internal View View;
        internal IContextMenuContextMenuInfo Info;

        public MenuBuilder(Context context, IMenuItem item = null)
        {
            Context = context;
            Item = item;
        }

        public IMenuItem Item { get; }
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int titleRes) => Add(0, 0, 0, titleRes);
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Context.GetString(titleRes));

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(this, groupId, itemId, order, title);
            Items.Insert(Items.FindLastIndex(i => i.Order <= order) + 1, item);
            return item;
        }

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (MenuItemImpl)Add(groupId, itemId, order, title);
            return item.Sub = new MenuBuilder(Context, item);
        }

        public IContextMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }

        internal IEnumerable<MenuItemImpl> All() => Items.SelectMany(i => i.Sub == null ? new[] { i } : i.Sub.All().Prepend(i));
        public IMenuItem FindItem(int id) => All().FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public bool HasVisibleItems => Items.Any(i => i.IsVisible);
        public void Clear() => Items.Clear();
    }

    internal class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        readonly MenuBuilder menu;
        internal MenuBuilder Sub;
        internal bool Exclusive;

        public MenuItemImpl(MenuBuilder menu, int groupId, int itemId, int order, string title)
        {
            this.menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            Title = title ?? "";
        }

        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public string Title { get; private set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public Java.Lang.ICharSequence TitleCondensedFormatted => new Java.Lang.String(Title);
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool HasSubMenu => Sub != null;
        public ISubMenu SubMenu => Sub;
        public View ActionView { get; internal set; }

        public IMenuItem SetTitle(string value) { Title = value; return this; }
        public IMenuItem SetCheckable(bool value) { IsCheckable = value; return this; }
        public IMenuItem SetVisible(bool value) { IsVisible = value; return this; }
        public IMenuItem SetEnabled(bool value) { IsEnabled = value; return this; }

        public IMenuItem SetChecked(bool value)
        {
            if (value && Exclusive)
                foreach (var i in menu.Items.Where(i => i.GroupId == GroupId)) i.IsChecked = false;
            IsChecked = value;
            return this;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        public MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu) => Fill(ResXml.Load("menu", menuRes), menu, 0, new Dictionary<string, string>());

        void Fill(XmlElement e, IMenu menu, int groupId, Dictionary<string, string> group)
        {
            foreach (var c in e.ChildNodes.OfType<XmlElement>())
            {
                // Only id, title, orderInCategory, checkable, checked, visible, enabled and
                // actionLayout are read here, so icon, titleCondensed and showAsAction have no
                // effect and the condensed title always equals the title, whereas the Android
                // MenuInflater applies those attributes.
                var a = ResXml.Attrs(c);
                int id = a.TryGetValue("id", out var sid) ? ResXml.Ref(sid) : 0;
                if (c.Name == "group") Fill(c, menu, id, a);
                if (c.Name != "item") continue;
                string title = ResXml.Text(a.GetValueOrDefault("title", ""));
                // A missing orderInCategory gives 0 here, while Android falls back to the
                // enclosing group's orderInCategory.
                int order = int.Parse(a.GetValueOrDefault("orderInCategory", "0"));
                var sub = c.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.Name == "menu");
                var item = (MenuItemImpl)(sub == null ? menu.Add(groupId, id, order, title) : menu.AddSubMenu(groupId, id, order, title).Item);
                if (sub != null) Fill(sub, item.Sub, 0, new Dictionary<string, string>());
                string behavior = group.GetValueOrDefault("checkableBehavior", "none");
                // The group's checkableBehavior decides checkability and exclusivity even when the
                // item sets checkable itself, unlike Android, where an item's own checkable
                // attribute overrides the group, so such an item there is not exclusive.
                item.Exclusive = behavior == "single";
                item.SetCheckable(behavior != "none" || a.GetValueOrDefault("checkable") == "true");
                item.SetVisible(a.GetValueOrDefault("visible", group.GetValueOrDefault("visible")) != "false");
                item.SetEnabled(a.GetValueOrDefault("enabled", group.GetValueOrDefault("enabled")) != "false");
                item.SetChecked(a.GetValueOrDefault("checked") == "true");
                if (a.TryGetValue("actionLayout", out var al)) item.ActionView = LayoutInflater.From(context).Inflate(ResXml.Ref(al), null);
            }
        }
    }
}
