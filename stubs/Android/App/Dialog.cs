// Stand-in for the Android platform: Android.App.Dialog (content view, title, show/dismiss/cancel recorded as what the screen shows).
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal bool Cancelable = true;
        internal string Title;
        internal View ContentView;

        public Dialog(Context context) : this(context, 0) { }
        /// <summary>
        /// The theme resource id is ignored in this stub, unlike Android, where it picks the
        /// dialog's theme.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Window = new Android.Views.Window(context);
        }

        public Context Context { get; }
        public Android.Views.Window Window { get; }
        public bool IsShowing { get; private set; }
        public bool CanceledOnTouchOutside { get; private set; } = true;

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null));
        public virtual void SetContentView(View view) => ContentView = view;
        public void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;
        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        internal virtual View Content => ContentView;
        internal virtual string ShownText => Title ?? "";

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            AppHost.DialogShown(this, ShownText);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            AppHost.DialogClosed(this);
        }

        /// <summary>
        /// Cancel only dismisses here, while Android's Dialog.cancel also notifies the cancel
        /// listener before dismissing.
        /// </summary>
        public void Cancel() => Dismiss();

        public virtual void OnBackPressed()
        {
            if (Cancelable) Cancel();
        }
    }
}
