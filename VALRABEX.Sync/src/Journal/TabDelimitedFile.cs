/*
 * Reads and writes a tab-separated journal file that several processes can share, serialising
 * access through a machine-wide named mutex derived from the file path. A writer calls AttachWrite
 * and then appends rows from strings, string arrays or dictionaries; a reader calls AttachRead and
 * then ReadNew or Listen, which hand each row to a callback as a dictionary keyed by column name.
 * The first line read becomes the column header unless columns were already set. Field values are
 * escaped on write and unescaped on read, with tabs and line breaks flattened to spaces.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Specialized;
using System.Reflection;

namespace VALRABEX.Sync.Journal
{
  public class TabDelimitedFile
  {
    private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected bool stopListen;
    protected int sleepListen;
    protected string fileName;
    protected StreamReader sr;
    protected StreamWriter sw;
    protected Mutex mutex;

    /// <summary>
    /// Column names that row fields are matched to by position; set by AppendColumns, by the first
    /// line read, or by ResetColumns.
    /// </summary>
    protected string[] columns;
    /// <summary>
    /// Fields of the most recently read line.
    /// </summary>
    protected string[] fields;

    public TabDelimitedFile(string fileName)
    {
      Reset();
      this.fileName = fileName;
    }

    public virtual void Reset()
    {
      stopListen = false;
      sleepListen = 100;
      fileName = null;
      sr = null;
      sw = null;
      mutex = null;
      columns = null;
      fields = null;
    }

    public TabDelimitedFile(string fileName, int waitInterval)
    {
      this.fileName = fileName;
      this.sleepListen = waitInterval;
    }

    protected void CreateMutex()
    {
      bool b;
      // The path is lowercased and backslashes become slashes, so differently cased spellings
      // share one mutex and the name holds no extra namespace separator; for example C:\Data\J.txt
      // gives Global\TabDelimitedFileMutex_c:/data/j.txt.
      mutex = new Mutex(false, "Global\\TabDelimitedFileMutex_" + this.fileName.ToLower().Replace('\\','/'), out b);
      // Only the process that created the mutex sets its access rules.
      if (b)
      {
        // This rule allows any user (via Terminal Sessions or a Service Account)
        // access to the global Mutex. Mono has no mutex ACLs and refuses them.
        try
        {
          MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
          MutexSecurity security = new MutexSecurity();
          security.AddAccessRule(rule);
          mutex.SetAccessControl(security);
        }
        catch (PlatformNotSupportedException) { }
      }
    }

    protected void CloseMutex()
    {
      if (mutex != null)
      {
        mutex.Close();
        mutex = null;
      }
    }

    public void AcquireMutex()
    {
      mutex.WaitOne();
    }

    public void ReleaseMutex()
    {
      mutex.ReleaseMutex();
    }

    public bool AttachRead()
    {
      // A non-null mutex means this instance is already attached, so a second attach is refused.
      if (mutex != null)
        return false;
      CreateMutex();
      AcquireMutex();
      bool r = false;
      try
      {
        // An empty file is created so a reader can attach before any writer has written.
        if (!File.Exists(fileName))
        {
          using (StreamWriter fs = File.CreateText(fileName))
          {
              log.DebugFormat("Creating new Journal: {0}", fileName);
          }
        }
        // FileShare.ReadWrite lets writers keep appending while this reader has the file open.
        FileStream fs2 = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        sr = new StreamReader(fs2);
        r = true;
      }
      catch (Exception e)
      {
        log.Error(e.Message);
      }
      ReleaseMutex();
      // On success the mutex stays open for later ReadLine calls; on failure it is closed so
      // attaching can be tried again.
      if (!r)
        CloseMutex();
      return r;
    }

    public bool AttachWrite()
    {
      if (mutex != null)
        return false;
      CreateMutex();
      AcquireMutex();
      bool r = false;
      try
      {
        // Append mode creates the file if it is missing; FileShare.Read lets readers open it at
        // the same time.
        FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Read);
        sw = new StreamWriter(fs);
        r = true;
      }
      catch (IOException e)
      {
        log.Error(e.Message);
      }
      finally
      {
        ReleaseMutex();
      }
      return r;
    }

    public virtual void AppendLine(string msg)
    {
      if (string.IsNullOrEmpty(msg))
        return;
      AcquireMutex();
      sw.WriteLine(msg);
      // Flushing inside the lock means readers polling for new data see only complete lines.
      sw.Flush();
      ReleaseMutex();
    }

    public void AppendLine(string[] values)
    {
      if (values == null)
        return;

      // Values are joined with tabs after escaping; ["a", "b\tc"] becomes "a\tb c". An empty array
      // leaves msg null, which AppendLine ignores.
      string msg = null;
      foreach (string s in values)
      {
        string e = TabEscape(s);
        if (msg == null)
          msg = e;
        else
          msg = msg + "\t" + e;
      }          
      AppendLine(msg);
    }

    public void AppendLine(StringDictionary sd)
    {
      if (sd == null)
        return;

      string msg = null;
      // Needs columns to be set first; a key absent from the dictionary yields null, which is
      // written as an empty field.
      foreach (string s in columns)
      {
        string e = TabEscape(sd[s]);
        if (msg == null)
          msg = e;
        else
          msg = msg + "\t" + e;
      }
      AppendLine(msg);
    }

    public void AppendColumns(string[] values)
    {
      if (values == null)
        return;
      columns = values;
      AppendLine(values);
    }

    /// <summary>
    /// Blocks the calling thread, polling every sleepListen milliseconds (100 by default) for new
    /// lines until StopListen is called from another thread.
    /// </summary>
    public void Listen(ReadCallback callback)
    {
      if ((sr == null) && (!AttachRead()))
        return;
      stopListen = false;
      while (!stopListen)
      {
        while ((sr.EndOfStream) && (!stopListen))
        {
          Thread.Sleep(sleepListen);
        }
        if (stopListen)
          break;
        ReadLine(callback);
      }
    }


    /// <summary>
    /// Drains whatever lines are already available without waiting; does nothing when no reader is
    /// attached.
    /// </summary>
    public void ReadNew(ReadCallback callback)
    {
      if (sr == null)
        return;
      while (!sr.EndOfStream)
      {
        ReadLine(callback);
      }
    }

    public void ResetColumns()
    {
      columns = fields;
    }

    public void ReadLine(ReadCallback callback)
    {
      AcquireMutex();
      string msg = sr.ReadLine();
      ReleaseMutex();
      // The header line is also passed to the callback, with each column mapped to its own name.
      if (columns == null)
      {
        columns = ParseLine(msg);
        fields = columns;
      }
      else
      {
        fields = ParseLine(msg);
      }
      StringDictionary sd = new StringDictionary();
      // Short rows are padded with empty strings and extra fields are dropped; with columns A, B,
      // C the line "1\t2" gives A=1, B=2, C="". Duplicate column names make Add throw.
      for (int q = 0; q < columns.Length; q++)
      {
        if (q < fields.Length) {
          sd.Add(columns[q], fields[q]);
        } else {
          sd.Add(columns[q], "");
        }
      }
      callback.Invoke(sd);
    }

    public string[] ParseLine(string msg)
    {
      string[] values = msg.Split('\t');
      for (int q = 0; q < values.Length; q++)
      {
        string s = values[q];
        values[q] = TabUnescape(s);
      }
      return values;
    }

    public void StopListen()
    {
      AcquireMutex();
      stopListen = true;
      ReleaseMutex();
    }

    public string TabEscape(string value)
    {
      if (string.IsNullOrEmpty(value))
        return "";
      // A quote becomes three quotes, so a"b is written as a"""b; TabUnescape reverses only this
      // step, because tabs and line breaks become spaces and cannot be restored.
      return value.Replace("\"", "\"\"\"").Replace("\t", " ").Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
    }

    public string TabUnescape(string value)
    {
      if (string.IsNullOrEmpty(value))
        return "";
      return value.Replace("\"\"\"", "\"");
    }

    public void Close()
    {
      if (sw != null)
        sw.Close();
      if (sr != null)
        sr.Close();
      CloseMutex();
      // Clearing the state lets AttachRead or AttachWrite run again on this instance.
      Reset();
    }

  }
}
