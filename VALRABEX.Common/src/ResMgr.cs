/*
 * Finds and opens resources, and holds small helpers for process launch, file download, UI culture
 * setup, version lookup and the current-user Run registry key. The static roots,
 * ForceLocalResources, RemoteResourceUrl and GetUsedWebRequest are shared state that callers set
 * before use. OpenResourceStream tries, in order, the remote server, a file under the chosen root,
 * the embedded resource under its full dotted name, then under its bare file name. SetCulture
 * picks the UI culture, then LoadLocaleStrings loads the matching strings file.
 */
using System;
using System.IO;
using System.Net;
using VALRABEX.Common.Model;
using stdole;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Globalization;
using System.Threading;
using VALRABEX.Common.License;
using System.Xml;

namespace VALRABEX.Common {
  /// <summary>
  /// Supplies the WebRequest for a URI; both OpenResourceStream and DownloadFile go through it.
  /// </summary>
  public delegate WebRequest GetUsedWebRequestDelegate(Uri uri);

  public class ResMgr {
    private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static string LocalResourceRoot = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    public static string LocalResourceOverrideRoot = "";
    public static bool ForceLocalResources = false;
    public static string RemoteResourceUrl = "";

    public static GetUsedWebRequestDelegate GetUsedWebRequest;

    public static string GetResourceFullPath(string subPath) {

      // Rooted paths are returned untouched.
      if (Path.IsPathRooted(subPath)) return subPath;

      string file = Path.Combine(LocalResourceRoot, subPath);

      // The override root wins only when the file exists there; otherwise the path under
      // LocalResourceRoot is returned without an existence check.
      if (!String.IsNullOrEmpty(LocalResourceOverrideRoot)) {
        string file2 = Path.Combine(LocalResourceOverrideRoot, subPath);
        if (File.Exists(file2)) {
          file = file2;
        }
      }

      return file;
    }

    public static Stream OpenResourceStream(ToolContext tc, string subPath) {
      string path = LocalResourceRoot;
      // Same rule as GetResourceFullPath, but the chosen root is used only for the local-file
      // step, not for the remote or embedded lookups.
      if (!String.IsNullOrEmpty(LocalResourceOverrideRoot) && File.Exists(Path.Combine(LocalResourceOverrideRoot, subPath))) {
        path = LocalResourceOverrideRoot;
      }
      return OpenResourceStream(tc, path, subPath);
    }

    public static void CopyStream(Stream input, Stream output) {
      // Reads until Read returns 0; neither stream is closed or rewound here, so the caller owns
      // both.
      byte[] buffer = new byte[16 * 1024]; // Fairly arbitrary size
      int bytesRead;

      while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
        output.Write(buffer, 0, bytesRead);
      }
    }

    public static Stream OpenResourceStream(ToolContext tc, string path, string subPath) {

      if (!ForceLocalResources) {
        try {
          // The server is tried only when the license manager reports the connection feature
          // present and ForceLocalResources is false.
          if (!GMLicenseManager.SharedInstance.IsFeatureMissing(tc, VALRABEX.Common.License.ProductFeature.PFConnection)) {
            // Trailing spaces and slashes are trimmed so exactly one slash joins the parts, and
            // backslashes in subPath become URL slashes.
            string url = (RemoteResourceUrl.TrimEnd(new char[] { ' ', '/' }) + "/" + Locale.ml.ml_string("ResourceStreamMagicFolder", "LorroRia") + "/" + subPath.Replace('\\', '/'));

            log.Debug("Trying to read " + url + " from server...");

            Stream stream = GetUsedWebRequest(new Uri(url)).GetResponse().GetResponseStream();

            // XML answers are buffered and parsed once, so a success response whose body is not
            // XML throws, is caught below, and falls through to the local sources.
            if (subPath.ToLower().EndsWith(".xml")) {

              /*

               * Server might return 200 but javascript error page, this dirty code tries to
               * read from server until it gets 
               * nice 200 with *.xml file inside
               * 
               */

              MemoryStream ms = new MemoryStream();

              try {
                CopyStream(stream, ms);
              }
              finally {
                // Closes the network stream even when the copy fails.
                stream.Close();
              }

              // Rewinds for the parse, and again afterwards so the caller reads from the start.
              ms.Seek(0, SeekOrigin.Begin);

              new XmlDocument().Load(ms);

              ms.Seek(0, SeekOrigin.Begin);

              return ms;
            }
            else {
              return stream;
            }
          }
        }
        catch (Exception) {
          // Any failure, including an unset GetUsedWebRequest delegate, is logged and the local
          // sources are tried.
          log.Error("Cannot read from stream, reading from other sources");
        }
      }

      string file = Path.Combine(path, subPath);

      if (File.Exists(file)) {
        return File.OpenRead(file);
      }

      String resource = subPath.Replace("\\", ".");
      var assembly = System.Reflection.Assembly.GetExecutingAssembly();
      // The name is the namespace of tc.ResourceWrapper plus the subPath with backslashes as dots,
      // e.g. "Img\\a.bmp" becomes "Ns.Img.a.bmp".
      Stream s = assembly.GetManifestResourceStream(tc.ResourceWrapper.Namespace + "." + resource);
      if (s != null) {
        return s;
      }
      else {
        // Retries with only the file name, e.g. "Ns.a.bmp"; without a backslash this repeats the
        // first name, and the result may be null.
        resource = subPath.Substring(subPath.LastIndexOf("\\") + 1);
        return assembly.GetManifestResourceStream(tc.ResourceWrapper.Namespace + "." + resource);
      }
    }

    /// <summary>
    /// Loads a localized resource from the stream.
    /// Looks for language-specific versions in satellite assemblies.
    /// <param name="myAssembly">The assembly that the resource is located in</param>
    /// <param name="resource">The name of the resource, without the language suffix, but with relative path</param>
    /// </summary>
    public static Stream GetLocalizedResource(Assembly myAssembly, string resource) {
      // defaults to the one stored in the assembly that we use
      Stream ret = myAssembly.GetManifestResourceStream(resource);
      // Only FileNotFoundException leads to the parent-culture retry; other exceptions propagate.
      try {
        // now look for a localized version in the satellite assemblies
        myAssembly = myAssembly.GetSatelliteAssembly(Thread.CurrentThread.CurrentUICulture);
        Stream localized = myAssembly.GetManifestResourceStream(resource);
        if (localized != null) {
          ret = localized;
        }
      }
      catch (FileNotFoundException) {
        // try again if the exact culture couldn't be found.  Go by the parent
        try {
          // myAssembly is still the original assembly here, because the failed call above never
          // assigned it.
          myAssembly = myAssembly.GetSatelliteAssembly(Thread.CurrentThread.CurrentUICulture.Parent);
          Stream localized = myAssembly.GetManifestResourceStream(resource);
          if (localized != null) {
            ret = localized;
          }
        }
        catch { }
      }
      return ret;
    }

    /// <summary>
    /// Return a IPictureDisp with the program icon. (Used on dialog boxes to replace the worthless stickman icon)
    /// </summary>
    private static IPictureDisp tempImage = null;

    /// <summary>
    /// tempImage is shared, so on failure the previously loaded image, or null, is returned.
    /// </summary>
    private static IPictureDisp getImage(string resource) {
      try {
        log.Debug("Loading image resource:" + resource);
        tempImage = ConvertImage.ImageToIPicture(new System.Drawing.Bitmap(ResMgr.GetLocalizedResource(System.Reflection.Assembly.GetExecutingAssembly(), resource)));
      }
      catch (Exception e) {
        log.Error("Failed to load the button picture", e);
      }
      return tempImage;
    }

    public static IPictureDisp getImage() {
      return ResMgr.getImage("VALRABEX.Common.LorroRia.bmp");
    }

    public static void RunProcess(string target) {
      try {
        Process.Start(target);
      }
      catch (Win32Exception w) {
        // Only a Win32Exception with this particular error code is shown; other Win32 errors are
        // silently ignored.
        if (w.ErrorCode == -2147467259) {
          MessageBox.Show(w.Message);
        }
      }
      catch (Exception e) {
        MessageBox.Show(e.Message);
      }
    }

    /// <summary>
    /// FileMode.Create overwrites an existing file; errors propagate to the caller.
    /// </summary>
    public static void DownloadFile(string fileURL, string fileName) {

      Stream stream = GetUsedWebRequest(new Uri(fileURL)).GetResponse().GetResponseStream();
      FileStream fileStream = new FileStream(fileName, FileMode.Create);
      BinaryWriter binFileWriter = new BinaryWriter(fileStream);

      byte[] bytBuffer = new byte[64 * 1024]; //64Kb.
      int intBytesRead = 0;

      while ((intBytesRead = stream.Read(bytBuffer, 0, 64 * 1024)) > 0) {
        binFileWriter.Write(bytBuffer, 0, intBytesRead);
      }

      binFileWriter.Close();
      fileStream.Close();
      stream.Close();
    }

    public static string ResolvePath(string path) {
      UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
      // Path and Fragment are joined before unescaping, so a '#' in the folder, which the URI
      // parser treats as a fragment start, is kept.
      return Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path + uri.Fragment)), path);
    }

    public static CultureInfo SetCulture() {
      // A non-empty current-user "culture" value forces the UI culture; an invalid name makes
      // CreateSpecificCulture throw out of this method.
      RegistryKey test = Registry.CurrentUser.OpenSubKey("Software\\LorroRia\\SugarOutlook");
      if (test != null) {
        string culture = test.GetValue("culture", "").ToString();
        log.Debug("Force culture to: " + culture);
        if (culture.Length > 0) {
          CultureInfo info = CultureInfo.CreateSpecificCulture(culture);
          if (info != null) {
            Thread.CurrentThread.CurrentUICulture = info;
            log.Debug("Setting current culture: " + info);
            return LoadLocaleStrings();
          }
        }
      }
      // Without a forced value the UI culture follows the thread's CurrentCulture.
      Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
      return LoadLocaleStrings();
    }

    private static CultureInfo LoadLocaleStrings() {
      // For "de-DE" this gives "de", so Loc\de\Strings.txt beside the assembly is tried first,
      // then Loc\Strings.txt, which is passed on even if absent.
      string culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
      string locfile = ResMgr.ResolvePath("Loc\\" + culture + "\\Strings.txt");
      log.Debug("Checking localized resources for culture: " + culture + " at: " + locfile);
      if (!File.Exists(locfile)) {
        locfile = ResMgr.ResolvePath("Loc\\Strings.txt");
        log.Debug("Checking localized resources for culture: " + culture + " at: " + locfile);
      }
      Locale.Loc.Init(locfile);
      // Returns CurrentCulture, not the UI culture that was just set.
      return Thread.CurrentThread.CurrentCulture;
    }

    public static string GetAssemblyVersion() {
      return GetAssemblyVersion(typeof(ResMgr));
    }

    public static string GetAssemblyVersion(Type tp) {
      Assembly a = System.Reflection.Assembly.GetAssembly(tp);
      // The file version attribute is preferred; the assembly name version is the fallback.
      object[] att = a.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
      if (att.Length > 0)
        return ((AssemblyFileVersionAttribute)(att[0])).Version;
      else
        return a.GetName().Version.ToString();
    }

    public static bool IsLoadAtStartup(
      string appKey,
      string appPath) {
      try {
        string runKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        // Only the presence of a value named appKey is checked; appPath is not compared, and any
        // error, such as a missing key, yields false.
        if (Registry.CurrentUser.OpenSubKey(runKeyPath).GetValue(appKey) != null) {
          return true;
        }
      }
      catch (Exception) {
      }

      return false;
    }

    public static void SetLoadAtStartup(string appKey, string appPath, bool enable) {
      try {
        string runKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        RegistryKey runKey = Registry.CurrentUser.OpenSubKey(runKeyPath, true);

        if (enable) {
          runKey.SetValue(appKey, appPath);
        }
        else {
          // DeleteValue throws when the value is absent; that and any other failure only prints a
          // stack trace.
          runKey.DeleteValue(appKey);
        }
      } catch (Exception e) {
        Console.WriteLine(e.StackTrace);
      }
    }
  }
}
