using System.IO;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Session storage of a run: a JSON file (e.g. "session.json" in the data directory).
    /// </summary>
    public class UtilStorage
    {
        private UtilStorage(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// Opens the storage at path, creating its folder and an empty JSON object when missing;
        /// an existing file is kept as it is.
        /// </summary>
        public static UtilStorage CreateStorage(string path)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            if (!File.Exists(path))
                File.WriteAllText(path, "{}");
            return new UtilStorage(path);
        }
    }
}
