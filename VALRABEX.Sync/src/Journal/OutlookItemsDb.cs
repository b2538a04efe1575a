/*
 * Stores name and value properties per email id in a local SQLite database under the data path's
 * Office365/Db folder. Each public call opens its own connection through GetConn, runs
 * parameterized commands and closes it, so no connection outlives a call. GetConn creates the
 * folder and, when the database file does not yet exist, the outlook_items table.
 */
using System;
using System.Linq;
using System.Text;
using VALRABEX.Sync.Settings;
using System.IO;
using System.Data.SQLite;
using System.Reflection;

namespace VALRABEX.Sync.Journal {
    public class OutlookItemsDb {
        private static log4net.ILog log
            = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private GlobalOptions go = null;
        /// <summary>
        /// Constructor needs GlobalOptions - work relative to it
        /// </summary>
        /// <param name="go"></param>
        public OutlookItemsDb(GlobalOptions go) {
            this.go = go;
        }

        /// <summary>
        /// Outlook Items DB DataAccess point method
        /// </summary>
        /// <returns></returns>
        private SQLiteConnection GetConn() {
            string basePath = "OutlookItems.db";
            string dirPath = this.go.ResolveDataPath("Office365/Db");
            basePath = Path.Combine(dirPath, basePath);
            // File.Exists is false for a directory, so CreateDirectory runs on every call; it does
            // nothing when the directory already exists.
            if (!File.Exists(dirPath)) {
                Directory.CreateDirectory(dirPath);
            }
            // Must be checked before opening, because opening an SQLite database creates the file;
            // the table is created only in that case.
            bool initDb = !File.Exists(basePath);
            SQLiteConnection conn = new SQLiteConnection();
            conn.ConnectionString =
                "Data Source=" + basePath
                + ";New=" + initDb.ToString()
                + ";Compress=False;Synchronous=On;UTF8Encoding=True;Version=3";
            conn.Open();
            if (initDb) {
                SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand();
                cmd.CommandText =
                    "create table outlook_items (" +
                    "email_id text, propname text, propvalue text)";
                cmd.ExecuteNonQuery();
            }
            return conn;
        }

        /// <summary>
        /// Set a property to email
        /// </summary>
        /// <param name="eid"></param>
        /// <param name="name"></param>
        /// <param name="val"></param>
        public void SetProperty(string eid, string name, string val) {
            SQLiteConnection conn = GetConn();

            // Delete existing
            SQLiteCommand delCommand = (SQLiteCommand)conn.CreateCommand();
            // Deleting before inserting keeps one row per email id and property name, as long as
            // rows are written through this method.
            delCommand.CommandText =
                "delete from outlook_items where email_id=@eid and propname=@name";
            delCommand.Parameters.AddWithValue("@eid", eid);
            delCommand.Parameters.AddWithValue("@name", name);
            delCommand.ExecuteNonQuery();

            // Insert new record
            SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand();
            cmd.CommandText =
                "insert into outlook_items"
                + " (email_id, propname, propvalue)"
                + " values (@eid, @name, @val);";
            cmd.Parameters.AddWithValue("@eid", eid);
            cmd.Parameters.AddWithValue("@name", name);
            cmd.Parameters.AddWithValue("@val", val);
            cmd.ExecuteNonQuery();

            conn.Close();
        }

        /// <summary>
        /// Get a property from email
        /// </summary>
        /// <param name="eid"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetProperty(string eid, string name) {
            SQLiteConnection conn = GetConn();
            string ret = null;
            SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand();
            cmd.CommandText =
                "select propvalue from outlook_items"
                + " where email_id=@eid and propname=@name";
            cmd.Parameters.AddWithValue("@eid", eid);
            cmd.Parameters.AddWithValue("@name", name);
            SQLiteDataReader r = cmd.ExecuteReader();
            try {
                // Only the first matching row is read.
                if (r.Read()) {
                    ret = r.GetString(0);
                }
            } catch (Exception ex) {
                log.Debug(ex);
            }
            r.Close();
            conn.Close();
            // A missing property and an empty value both return "". Read errors are logged at
            // debug level and also give "".
            if (ret == null) {
                ret = "";
            }
            return ret;
        }
    }
}
