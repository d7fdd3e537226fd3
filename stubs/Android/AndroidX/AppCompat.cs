// Stand-in for the Android platform: AndroidX.AppCompat dialogs (AppCompatDialog, AlertDialog and its Builder) and widgets.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        internal string Message;
        internal View CustomView;
        internal string[] Items;
        internal bool[] CheckedItems;
        internal int CheckedItem = -1;
        internal ChoiceMode Choice;
        EventHandler<DialogClickEventArgs> itemHandler;
        EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public ListView ListView { get; private set; }
        public void SetMessage(string message) => Message = message;
        public void SetView(View view) => CustomView = view;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => Buttons[whichButton] = (text, handler);

        public override void SetContentView(View view)
        {
            if (CustomView == null) base.SetContentView(view);
        }

        internal override View Content => CustomView ?? ContentView;
        internal override string ShownText => string.IsNullOrEmpty(Title) ? Message ?? "" : string.IsNullOrEmpty(Message) ? Title : Title + ": " + Message;

        void SetList(string[] items, ChoiceMode mode, bool[] checkedItems, int checkedItem, EventHandler<DialogClickEventArgs> h, EventHandler<DialogMultiChoiceClickEventArgs> mh)
        {
            Items = items;
            Choice = mode;
            CheckedItems = checkedItems ?? new bool[items.Length];
            CheckedItem = checkedItem;
            itemHandler = h;
            multiHandler = mh;
            ListView = new ListView(Context) { ChoiceMode = mode, Adapter = new TextAdapter(items) };
        }

        internal void Press(int whichButton)
        {
            if (!Buttons.TryGetValue(whichButton, out var b)) throw new InvalidOperationException("The dialog has no such button");
            b.Handler?.Invoke(this, new DialogClickEventArgs(whichButton));
            Dismiss();
        }

        internal void Pick(int which)
        {
            if (Items == null || which < 0 || which >= Items.Length) throw new ArgumentException("The dialog has no list item " + which);
            if (Choice == ChoiceMode.Multiple)
            {
                CheckedItems[which] = !CheckedItems[which];
                multiHandler?.Invoke(this, new DialogMultiChoiceClickEventArgs(which, CheckedItems[which]));
                return;
            }
            CheckedItem = which;
            itemHandler?.Invoke(this, new DialogClickEventArgs(which));
            if (Choice == ChoiceMode.None) Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly int theme;
            readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

            public Builder(Context context) : this(context, 0) { }
            public Builder(Context context, int themeResId) { this.context = context; theme = themeResId; }

            Builder Step(Action<AlertDialog> step)
            {
                steps.Add(step);
                return this;
            }

            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
            public Builder SetMessage(string message) => Step(d => d.SetMessage(message));
            public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));
            public Builder SetView(View view) => Step(d => d.SetView(view));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Positive, text, handler));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Negative, text, handler));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Neutral, text, handler));
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetList(items, ChoiceMode.None, null, -1, handler, null));
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetList(items, ChoiceMode.Single, null, checkedItem, handler, null));
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler) => Step(d => d.SetList(items, ChoiceMode.Multiple, checkedItems, -1, null, handler));

            public AlertDialog Create()
            {
                var d = new AlertDialog(context, theme);
                steps.ForEach(s => s(d));
                return d;
            }

            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public string Title { get; set; }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    internal class ResourcesPlaceholder { }
}
