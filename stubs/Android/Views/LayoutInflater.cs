// Stand-in for the Android platform: LayoutInflater building view objects from the app's Resources/layout/*.xml by element name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static Dictionary<string, Type> viewTypes;
        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Build(ResXml.Load("layout", resource));
            // With attachToRoot false the root is ignored here, whereas Android still uses it to
            // create the view's layout parameters.
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Build(XmlElement e)
        {
            var v = (View)Activator.CreateInstance(TypeOf(e.Name), context);
            Apply(v, ResXml.Attrs(e));
            if (v is ViewGroup g)
                foreach (var c in e.ChildNodes.OfType<XmlElement>().Where(c => char.IsUpper(c.Name[0]) || c.Name.Contains('.'))) g.AddView(Build(c));
            return v;
        }

        static Type TypeOf(string name)
        {
            if (viewTypes == null)
            {
                var map = new Dictionary<string, Type>();
                foreach (var t in typeof(View).Assembly.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && typeof(View).IsAssignableFrom(t)).OrderBy(t => t.Namespace != "Android.Widget"))
                    map.TryAdd(t.Name, t);
                map["Button"] = typeof(AndroidX.AppCompat.Widget.AppCompatButton);
                viewTypes = map;
            }
            // Only the short class name is matched, so a tag in any package resolves to the same
            // type; Android loads the exact named class.
            string key = name.Substring(name.LastIndexOf('.') + 1);
            if (viewTypes.TryGetValue(key, out var type) || viewTypes.TryGetValue(key.Replace("Material", "").Replace("AppCompat", ""), out type)) return type;
            throw new InflateException("Binary XML file: Error inflating class " + name);
        }

        /// <summary>
        /// Attributes outside these cases are ignored, where Android applies every attribute the
        /// view supports.
        /// </summary>
        void Apply(View v, Dictionary<string, string> a)
        {
            float density = context.Resources.DisplayMetrics.Density;
            foreach (var (key, s) in a)
            {
                switch (key)
                {
                    case "id": v.Id = ResXml.Ref(s); break;
                    case "visibility": v.Visibility = s == "gone" ? ViewStates.Gone : s == "invisible" ? ViewStates.Invisible : ViewStates.Visible; break;
                    case "enabled": v.Enabled = s == "true"; break;
                    case "layout_width": v.LayoutParameters.Width = ResXml.Size(s, density); break;
                    case "layout_height": v.LayoutParameters.Height = ResXml.Size(s, density); break;
                    case "layout_gravity": v.LayoutGravity = s; break;
                    case "background": v.Background = s.StartsWith("@drawable/") ? ResXml.Ref(s) : ResXml.Color(s); break;
                }
                if (v is TextView t)
                    switch (key)
                    {
                        case "text": t.Text = ResXml.Text(s); break;
                        case "hint": t.Hint = ResXml.Text(s); break;
                        case "textSize": t.TextSize = ResXml.Size(s, 1); break;
                        case "textColor": if (ResXml.Color(s) is Color c) t.SetTextColor(c); break;
                        case "checked": if (v is CompoundButton cb) cb.Checked = s == "true"; break;
                    }
                else if (key == "orientation" && v is LinearLayout ll) ll.Orientation = s == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                else if ((key == "src" || key == "srcCompat") && v is ImageView iv) iv.SetImageResource(ResXml.Ref(s));
                else if (key == "title" && v is AndroidX.AppCompat.Widget.Toolbar tb) tb.Title = ResXml.Text(s);
                else if (key == "menu" && v is Google.Android.Material.Navigation.NavigationView nv) new MenuInflater(context).Inflate(ResXml.Ref(s), nv.Menu);
            }
        }
    }

    internal static class ResXml
    {
        public static XmlElement Load(string folder, int id)
        {
            string name = AppHost.ResName(id) ?? throw new InflateException("Resource ID #0x" + id.ToString("x"));
            var doc = new XmlDocument();
            doc.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml"));
            return doc.DocumentElement;
        }

        public static Dictionary<string, string> Attrs(XmlElement e) =>
            e.Attributes.Cast<XmlAttribute>().Where(a => a.Prefix != "xmlns" && a.Name != "xmlns" && a.Prefix != "tools").ToDictionary(a => a.LocalName, a => a.Value);

        public static int Ref(string s)
        {
            int slash = s.IndexOf('/');
            string kind = s.Substring(1, slash - 1).TrimStart('+'), name = s.Substring(slash + 1);
            return kind == "id" ? AppHost.IdOf(name) : AppHost.ResId(char.ToUpperInvariant(kind[0]) + kind.Substring(1), name);
        }

        public static string Text(string s) => s.StartsWith("@string/") ? AppHost.ValueText("String", s.Substring(8)) : s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");

        public static Color? Color(string s)
        {
            if (s.StartsWith("@color/")) return Color(AppHost.ValueText("Color", s.Substring(7)));
            if (s.StartsWith("@android:color/")) s = s.Substring(15);
            if (s == "transparent") return Android.Graphics.Color.Transparent;
            if (s.StartsWith("#") && s.Length < 6) s = "#" + string.Concat(s.Skip(1).Select(c => new string(c, 2)));
            try { return Android.Graphics.Color.ParseColor(s); }
            catch (ArgumentException) { return null; }
        }

        public static int Size(string s, float density)
        {
            if (s == "match_parent" || s == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            // Dimension and theme references fall back to wrap_content here instead of being
            // resolved as Android does.
            if (s == "wrap_content" || s.StartsWith("@") || s.StartsWith("?")) return ViewGroup.LayoutParams.WrapContent;
            float f = float.Parse(new string(s.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray()), CultureInfo.InvariantCulture);
            return (int)(s.EndsWith("px") ? f : f * density + 0.5f);
        }
    }
}
