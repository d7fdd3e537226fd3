/*
 * Lets the user browse folders starting at the external storage root and hands the chosen folder's
 * path back to the calling activity. OnCreate binds the list to an adapter over lstDir and loads
 * the root folder. Item clicks and back navigation both go through LoadDirectories, which sets
 * currentDir and refills lstDir. The menu's select action returns currentDir's path under
 * "GetPath" with Result.Ok and then finishes. Only subfolders are listed, each with its count of
 * direct subfolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using Android.App;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Content.Res;
using AndroidX.AppCompat.Widget;

using Android.OS;
using Java.IO;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using WELTEVIA.APP.ViewHolder.ExplorerHolders;
using WELTEVIA.APP.Classes;

namespace WELTEVIA.APP.Activity
{
    [Android.App.Activity(Label = "ExplorerActivity", Theme = "@style/AppTheme")]
    public class ExplorerActivity : AppCompatActivity
    {
        private Java.IO.File currentDir;
        private ExplorerAdapter objAdapter;
        private List<ExplorerItem> lstDir = new List<ExplorerItem>();
        private ListView lstViewFileExplorer;
        private TextView tvCurrentPathExporer;
        /// <summary>
        /// Only the Tiramisu-and-later callback is kept in a field, so that OnDestroy can
        /// unregister it.
        /// </summary>
        private BackInvokeCallback callBack13;
        protected override void OnDestroy()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                callBack13?.UnRegister();
            }
            base.OnDestroy();
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.explorer_layout);
                lstViewFileExplorer = (ListView)FindViewById(Resource.Id.lstViewFileExplorer);
                tvCurrentPathExporer = FindViewById<TextView>(Resource.Id.tvCurrentPathExporer);
                objAdapter = new ExplorerAdapter(this, lstDir);
                // At this point lstDir is still empty; the real sort happens at the end of each
                // LoadDirectories call.
                lstDir.Sort(new ExplorerItemSort());
                lstViewFileExplorer.Adapter = objAdapter;
                AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.my_toolbar);
                SetSupportActionBar(toolbar);

                // Starting folder, and also the path returned if the user selects without moving.
                currentDir = Android.OS.Environment.ExternalStorageDirectory;
                LoadDirectories(currentDir);

                lstViewFileExplorer.ItemClick += LstViewFileExplorer_ItemClick;


                if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    // Passing the activity as lifecycle owner lets the dispatcher drop this
                    // callback when the activity is destroyed.
                    this.OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(this));
                }
                else
                {
                    callBack13 = new BackInvokeCallback(this);
                }

            }
            catch (Exception ex)
            {
                // A setup failure is only logged, so the activity stays open in whatever state it
                // reached.
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.explorer_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                if (item.ItemId == Resource.Id.action_select_dir)
                {
                    this.DirectiorySelected();
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
            return base.OnOptionsItemSelected(item);
        }
        private void LstViewFileExplorer_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                ExplorerItem item = objAdapter[e.Position];

                // Only entries with a folder image navigate. LoadDirectories tags every entry it
                // builds with "directory_icon".
                if (item.Image == "directory_icon" || item.Image == "directory_up")
                {
                    LoadDirectories(new Java.IO.File(item.Path));

                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        private void DirectiorySelected()
        {

            Intent intent = new Intent();
            // Java's File.ToString gives the path string, so the caller reads a plain path from
            // the "GetPath" extra.
            intent.PutExtra("GetPath", currentDir.ToString());
            SetResult(Result.Ok, intent);
            Finish();
        }
        public override void Finish()
        {
            // Finish is reached from both selection and back navigation, so the handler is
            // detached on each exit path.
            lstViewFileExplorer.ItemClick -= LstViewFileExplorer_ItemClick;
            base.Finish();

        }
        /// <summary>
        /// Each call moves up one folder until the current folder's name is "storage", then it
        /// closes the activity. For example, /storage/emulated/0 goes to /storage/emulated, then to
        /// /storage, and the next call finishes.
        /// </summary>
        public void OnBackPressed1()
        {
            try
            {
                if (currentDir.Name == "storage")
                {

                    Finish();
                }
                else
                {
                    LoadDirectories(new Java.IO.File(currentDir.Parent));

                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void LoadDirectories(Java.IO.File f)
        {
            // Throws for an unreadable or missing folder before the current folder, title or list
            // changes, so the screen and the selection keep the previous folder when this fails.
            string[] dirs = Directory.GetDirectories(f.AbsolutePath);
            currentDir = f;

            this.SupportActionBar.Title = "Current Dir: " + f.Name.ToString();
            tvCurrentPathExporer.Text = f.AbsolutePath.ToString();

            // The adapter is notified right after clearing, so the old entries leave the screen
            // before the refill starts.
            lstDir.Clear();
            objAdapter.NotifyDataSetChanged();

            try
            {
                foreach (string dir in dirs)
                {
                    try
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);
                        // Only direct subfolders are counted, not files. A folder containing three
                        // subfolders shows "3 items".
                        DirectoryInfo[] subDirs = dirInfo.GetDirectories("*.*", System.IO.SearchOption.TopDirectoryOnly);

                        int count = 0;
                        if ((subDirs != null))
                        {
                            count = subDirs.Length;
                        }
                        else
                        {
                            count = 0;
                        }

                        string strCount = Convert.ToString(count);
                        if (count == 1)
                        {
                            strCount = strCount + " item";
                        }
                        else
                        {
                            strCount = strCount + " items";
                        }

                        // The date column gets only the short time of the last write, with no date
                        // part.
                        lstDir.Add(new ExplorerItem(dirInfo.Name, strCount, dirInfo.LastWriteTime.ToShortTimeString(), dirInfo.FullName, "directory_icon", 0));


                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
            // The list is sorted once after all entries are added, then the adapter is told to
            // redraw.
            lstDir.Sort(new ExplorerItemSort());
            objAdapter.NotifyDataSetChanged();
        }
    }
}
