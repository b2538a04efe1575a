/*
 * Localizes the UI through one lazily created LocState shared by the whole process. Every string,
 * format, icon and image call goes to SharedInstance, which on first access loads the default
 * table and names the tree images after TreeNodeIcons. Localize and L rewrite control, menu item
 * and column texts in place through S, so only texts starting with "$" change.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VALRABEX.Common.Locale
{
    /// <summary>
    /// Static front of the shared string table; it loads Loc/Strings.txt beside this assembly on
    /// first use.
    /// </summary>
    public static class Loc
    {
        private static LocState sharedInstance;

        public static LocState SharedInstance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new LocState();
                    // ReInit names the images in enum order, so a TreeNodeIcons value cast to int
                    // is its image index; it also reloads the table the constructor loaded.
                    sharedInstance.ReInit(Enum.GetNames(typeof(TreeNodeIcons)));
                }
                return sharedInstance;
            }
        }

        public static void Init(string file)
        {
            // Load replaces only the table's strings; defined values such as InstallDir survive.
            // On first use this runs after the default table was already loaded.
            SharedInstance.Load(file);
        }

        public static string S(string key)
        {
            return SharedInstance.S(key);
        }

        public static string SF(string key, params object[] args)
        {
            return SharedInstance.SF(key, args);
        }

        public static Icon I(string name)
        {
            string path = SharedInstance.IP(name);
            // A missing icon file gives null rather than an exception; each call returns a new
            // Icon.
            return File.Exists(path) ? new Icon(path) : null;
        }

        public static ImageList TreeImages16
        {
            get { return SharedInstance.TreeImages16; }
        }

        public static void L(ToolStripItem item)
        {
            // Texts not starting with "$", including a null tooltip, come back unchanged from S.
            item.Text = S(item.Text);
            item.ToolTipText = S(item.ToolTipText);
        }

        /// <summary>
        /// Replaces "$key" texts of the control (and, when recursive, of its children, menus and
        /// list columns) with the table's text.
        /// </summary>
        public static void Localize(Control c, bool recursive)
        {
            c.Text = S(c.Text);
            // Tool strip items are not controls, so they are localized here rather than by the
            // recursion below.
            if (c is ToolStrip)
                foreach (ToolStripItem item in ((ToolStrip)c).Items) L(item);
            if (c is ListView)
                foreach (ColumnHeader h in ((ListView)c).Columns) h.Text = S(h.Text);
            if (recursive)
                foreach (Control child in c.Controls) Localize(child, true);
        }

        public static string Limit(string text, int maxLength, bool allowNewlines)
        {
            // For example, "Hello world" with maxLength 8 gives the first 5 characters plus "...",
            // which is "Hello...".
            return Util.LimitString(text, maxLength, allowNewlines);
        }
    }
}
