// Stand-in for the Android platform: adapters and adapter views (ListView asks its adapter for every row; GetChildAt(i) is row i).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }
    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal readonly List<AdapterView> Views = new List<AdapterView>();

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            // Rebuilds every attached view's rows at once, while Android only requests a new
            // layout and refreshes the rows on a later pass.
            foreach (var v in Views.ToList()) v.Populate();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => (object)this[position] is string s ? new Java.Lang.String(s) : this[position] as Java.Lang.Object;
    }

    internal class TextAdapter : BaseAdapter<string>
    {
        readonly string[] items;
        public TextAdapter(string[] items) { this.items = items; }
        public override int Count => items.Length;
        public override string this[int position] => items[position];
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(parent.Context) { Text = items[position] };
    }

    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        readonly List<View> rows = new List<View>();

        protected AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.Views.Remove(this);
                adapter = value;
                value?.Views.Add(this);
                rows.Clear();
                Populate();
            }
        }

        public int Count => adapter?.Count ?? 0;
        /// <summary>
        /// Always 0 because every row is realized, so child i is row i; on Android this follows
        /// scrolling and only the visible rows are children.
        /// </summary>
        public int FirstVisiblePosition => 0;
        public override int ChildCount => rows.Count;
        public override View GetChildAt(int index) => index >= 0 && index < rows.Count ? rows[index] : null;
        /// <summary>
        /// With no adapter set this throws NullReferenceException, whereas Android returns null.
        /// </summary>
        public Java.Lang.Object GetItemAtPosition(int position) => adapter.GetItem(position);
        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void Populate()
        {
            var old = rows.ToList();
            foreach (var r in old) r.Parent = null;
            rows.Clear();
            for (int i = 0; i < Count; i++)
            {
                var row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                (row.Parent as ViewGroup)?.RemoveView(row);
                row.Parent = this;
                rows.Add(row);
            }
        }

        internal override View Find(int id) => Id == id ? this : rows.Select(r => r.Find(id)).FirstOrDefault(v => v != null);

        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, rows[position], position, adapter.GetItemId(position)));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id) { TargetView = targetView; Position = position; Id = id; }
            public View TargetView { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context) { }

        public ChoiceMode ChoiceMode { get; set; }
        /// <summary>
        /// Never raised in this stub since nothing scrolls, and ChoiceMode is only stored with no
        /// checked items tracked, unlike Android's list views.
        /// </summary>
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }
}
