using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace VALRABEX.Common.Locale
{
    /// <summary>
    /// One loaded string table (Loc/Strings.txt: "name=value" lines, '#' comments, "\n" for a
    /// line break) plus the values defined at run time, such as ServiceId and EndpointPort, and
    /// InstallDir, the folder of this assembly.
    /// </summary>
    public class LocState
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private string tableFile;

        private string[] treeImageNames = new string[0];
        private ImageList treeImages16;

        /// <summary>
        /// The 16x16 tree images named at ReInit, in that order; a missing file gives a blank image.
        /// </summary>
        public ImageList TreeImages16
        {
            get
            {
                if (treeImages16 == null)
                {
                    treeImages16 = new ImageList();
                    treeImages16.ImageSize = new Size(16, 16);
                    foreach (string name in treeImageNames)
                    {
                        string path = IP(name + ".png");
                        treeImages16.Images.Add(name, File.Exists(path) ? Image.FromFile(path) : new Bitmap(16, 16));
                    }
                }
                return treeImages16;
            }
        }

        public LocState() : this(ResMgr.ResolvePath(Path.Combine("Loc", "Strings.txt")))
        {
        }

        public LocState(string file)
        {
            DefineValue("InstallDir", ResMgr.ResolvePath("").TrimEnd(Path.DirectorySeparatorChar));
            Load(file);
        }

        public void Load(string file)
        {
            tableFile = file;
            strings.Clear();
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                int i = line.IndexOf('=');
                if (line.StartsWith("#") || i <= 0) continue;
                strings[line.Substring(0, i).Trim()] = line.Substring(i + 1).Replace("\\n", Environment.NewLine);
            }
        }

        /// <summary>
        /// "$name" gives the table's text for name, with "$other" names in it filled in from the
        /// defined values (such as $ServiceId), else from the table; a name the table lacks is
        /// returned as asked. Other text passes unchanged.
        /// </summary>
        public string S(string key)
        {
            if (key == null || !key.StartsWith("$")) return key;
            string name = key.Substring(1);
            string text;
            if (values.TryGetValue(name, out text)) return text;
            if (!strings.TryGetValue(name, out text)) return key;
            return Regex.Replace(text, @"\$([A-Za-z_][A-Za-z0-9_]*)", m =>
                values.ContainsKey(m.Groups[1].Value) ? values[m.Groups[1].Value]
                : strings.ContainsKey(m.Groups[1].Value) ? strings[m.Groups[1].Value] : m.Value);
        }

        public string SF(string key, params object[] args)
        {
            return String.Format(S(key), args);
        }

        /// <summary>
        /// Path of an image in the Icons folder beside the table's folder.
        /// </summary>
        public string IP(string name)
        {
            return Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(tableFile)), "Icons"), name);
        }

        public void DefineValue(string name, string value)
        {
            values[name] = value ?? "";
        }

        /// <summary>
        /// Reloads the table and names the tree images.
        /// </summary>
        public void ReInit(string[] treeImageNames)
        {
            Load(tableFile);
            this.treeImageNames = treeImageNames;
            treeImages16 = null;
        }
    }
}
