/*
 * Models a two-level sync exchange: a request lists users, each with the modules to query, and a
 * response mirrors it with per-user and per-module results. Request constructors create empty
 * nested collections, so a new request tree can be filled through the find-or-create helpers
 * without null checks. Response collections are plain public fields with no initializers, so they
 * stay null unless something assigns them. Error details at user and module level are kept as
 * untyped JSON objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FastSync
{
    public class RQ
    {
        public RQ()
        {
            users = new RQUserList();
        }

        public RQUserList users
        {
            get;
            set;
        }
    }

    public class RQUser
    {
        public RQUser()
        {
            modules = new RQModuleList();
        }

        public string user
        {
            get;
            set;
        }

        public RQModuleList modules
        {
            get;
            set;
        }
    }

    public class RQUserList : List<RQUser>
    {
        /// <summary>
        /// Scans the list in order and returns the first user whose name matches exactly (ordinal
        /// comparison); on a miss, appends a new user. Repeated calls with the same name, including
        /// null, therefore reuse one entry.
        /// </summary>
        public RQUser FindOrCreateUser(string username)
        {
            foreach(RQUser u in this)
            {
                if (u.user == username)
                    return u;
            }
            RQUser ret = new RQUser() { user = username };
            this.Add(ret);
            return ret;
        }
    }

    public class RQModule
    {
        public RQModule()
        {
            options = new RQOptionList();
        }

        public string name
        {
            get;
            set;
        }

        public string since
        {
            get;
            set;
        }

        public string filter
        {
            get;
            set;
        }

        public string order_by
        {
            get;
            set;
        }

        public RQOptionList options
        {
            get;
            set;
        }
    }

    public class RQModuleList : List<RQModule>
    {
        /// <summary>
        /// Works like the user lookup but per user, since each request user owns its own module
        /// list. The same module name under two users gives two separate modules.
        /// </summary>
        public RQModule FindOrCreateModule(string modname)
        {
            foreach (RQModule m in this)
            {
                if (m.name == modname)
                    return m;
            }
            RQModule ret = new RQModule() { name = modname };
            this.Add(ret);
            return ret;
        }
    }

    /// <summary>
    /// Holds extra option name/value pairs for one module. Assigning through the indexer overwrites
    /// an existing key, while Add with a duplicate key throws.
    /// </summary>
    public class RQOptionList : Dictionary<string, string>
    {
    }

    public class RS
    {
        public RSUserList users;

        /// <summary>
        /// Checks every user with a matching name, not just the first, and returns the first module
        /// with a matching name. Returns null when the user list is null, no user or module
        /// matches, or a matched user's module list is null.
        /// </summary>
        public RSModule GetResultForUserModule(string userName, string moduleName)
        {
            if (users != null)
            {
                foreach (RSUser u in users)
                {
                    if (u.user_name == userName)
                    {
                        if (u.modules != null)
                        {
                            foreach (RSModule m in u.modules)
                            {
                                if (m.module_name == moduleName)
                                    return m;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }

    public class RSUser
    {
        public string user_name
        {
            get;
            set;
        }

        public string user_id
        {
            get;
            set;
        }

        /// <summary>
        /// Null unless an error was recorded for this user.
        /// </summary>
        public JObject error;

        public RSModuleList modules;
    }

    public class RSUserList : List<RSUser>
    { }

    public class RSModule
    {
        public string module_name
        {
            get;
            set;
        }

        public string query_time
        {
            get;
            set;
        }

        public string updated_since_time
        {
            get;
            set;
        }

        public int result_count
        {
            get;
            set;
        }

        public JObject error;

        /// <summary>
        /// May be null, so callers must check it before enumerating.
        /// </summary>
        public RSEntryList entries;
    }

    public class RSModuleList : List<RSModule>
    { }

    public class RSEntry
    {
        public string id
        {
            get;
            set;
        }

        public string date_modified
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public int deleted
        {
            get;
            set;
        }
    }

    public class RSEntryList : List<RSEntry>
    { }
}
