/*
 * Keeps per-key action counts in a JSON file that several processes may share, guarded by a
 * machine-wide named mutex derived from the file path. Keys are scope, direction, '#' and action
 * name. RegisterAction and SetActionCount take the mutex, re-read the file into the in-memory
 * dictionary, change one key and write the whole dictionary back. GetActionCount sums matching
 * keys from memory only. Read must be called after construction, since the constructor only
 * creates the mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VALRABEX.Sync.Settings;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace VALRABEX.Sync.Journal {
    public class JournalSummary {
        protected string path;
        protected Mutex mutex;
        /// <summary>
        /// In-memory counts; Read merges the file into this dictionary and Write dumps all of it.
        /// </summary>
        protected Dictionary<string, int> entries = new Dictionary<string, int>();

        public JournalSummary(string path) {
            this.path = path;
            CreateMutex();
        }

        public void Close() {
            if (mutex != null) {
                mutex.Close();
            }
        }

        public void Read() {
            // Waits without a timeout. Callers that already hold the mutex re-enter it, since a
            // Mutex can be acquired again by its owning thread.
            mutex.WaitOne();
            try {
                if (File.Exists(path)) {
                    JsonSerializer serializer = new JsonSerializer();
                    StreamReader sr = new StreamReader(path);
                    JsonReader reader = new JsonTextReader(sr);
                    JObject jo = serializer.Deserialize(reader) as JObject;
                    foreach (JProperty jprop in jo.Properties()) {
                        int val = Int32.Parse(jo.Property(jprop.Name).Value.ToString());
                        // A key read from the file replaces the in-memory value; keys not in the
                        // file are kept.
                        entries[jprop.Name] = val;
                    }
                    sr.Close();
                }
            } catch (Exception) { }
            mutex.ReleaseMutex();
        }

        public void Write() {
            // Gives up after one second, and then nothing is written.
            bool locked = mutex.WaitOne(1000);
            if (!locked) {
                return;
            }
            try {
                JsonSerializer serializer = new JsonSerializer();
                // Overwrites the whole file with the in-memory dictionary; callers re-read the file
                // under the lock first so counts written by another process are kept.
                StreamWriter sw = new StreamWriter(path);
                JsonWriter writer = new JsonTextWriter(sw);
                writer.Formatting = Formatting.Indented;
                serializer.Serialize(writer, entries);
                sw.Close();
            } catch (Exception) { }
            mutex.ReleaseMutex();
        }


        public void RegisterAction(
            string scope,
            JournalActions action, 
            ExchangeSyncDirection direction
        ) {
            string key = MakeKey(
                scope,
                action,
                direction.ToString()
            );

            // If the lock is not obtained within one second, the count still changes in memory,
            // and Write tries the lock again on its own.
            bool locked = mutex.WaitOne(1000);
            if (locked) {
                Read();
            }

            if (!entries.ContainsKey(key)) {
                entries[key] = 0;
            }

            entries[key]++;
            Write();
            if (locked) {
                mutex.ReleaseMutex();
            }
        }
        public int GetActionCount(string scope, JournalActions action, ExchangeSyncDirection direction, bool recursive) {
            return GetActionCount(scope, action, direction.ToString(), recursive);
        }

        public void SetActionCount(string scopeWithDirection, JournalActions action, int count) {
            string key = MakeKey(
                    scopeWithDirection,
                    action,
                    ""
                );
            bool locked = mutex.WaitOne(1000);
            if (locked) {
                Read();
            }
            entries[key] = count;
            Write();
            if (locked) {
                mutex.ReleaseMutex();
            }
        }

        public int GetActionCount(string scope, JournalActions action, string direction, bool recursive) {
            string key = MakeKey(
                scope,
                action,
                direction
            );
            // -1 means no key matched, which tells the caller to count from the journal instead;
            // matching keys that sum to 0 return 0.
            int cnt = -1;
            foreach (string key2 in entries.Keys) {
                if (CompareScopes(key, key2, recursive)) {
                    if (cnt == -1) {
                        cnt = 0;
                    }
                    cnt += entries[key2];
                }
            }
            return cnt;
        }

        private string MakeKey(string scope, JournalActions action, string direction) {
            // E.g. scope "a:b", direction "E2S" and action Sync give "a:bE2S#Sync".
            return scope + direction + '#' + action;
        }

        private void CreateMutex() {
            bool isNew;
            // Lowercasing the path and turning backslashes into slashes lets two spellings of one
            // path share the mutex. The Global\ prefix makes the name visible across sessions.
            mutex = new Mutex(false, @"Global\JournalSummaryMutex_" + path.ToLower().Replace('\\', '/'), out isNew);
            if (isNew) {
                // Only the creator sets the ACL: all users get full control so processes under
                // other accounts can open the mutex. Mono has no mutex ACLs and refuses them.
                try {
                    MutexAccessRule starMutexRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                    MutexSecurity starMutexSecurity = new MutexSecurity();
                    starMutexSecurity.AddAccessRule(starMutexRule);
                    mutex.SetAccessControl(starMutexSecurity);
                } catch (PlatformNotSupportedException) { }
            }
        }

        private bool CompareScopes(string inTree, string inJournal, bool recursive) {
            bool ret = false;
            inTree = inTree.Substring(2);
            if (recursive) {
                // Keys end in '#' + action, which must match; before it they compare as the
                // journal's scope and direction do.
                string action = inTree.Substring(inTree.LastIndexOf('#'));
                if (inJournal.EndsWith(action) && JournalFile.ContainsScope(inTree.Substring(0, inTree.Length - action.Length), inJournal.Substring(0, inJournal.Length - action.Length))) {
                    ret = true;
                }
            } else {
                if (inJournal.EndsWith(inTree)) {
                    ret = true;
                }
            }
            return ret;
        }
    }
}
