/*
 * Keeps sync bookkeeping in one SQLite file: which item on one side is paired with which item on
 * the other (synch_ids), the last run time per description, pull watermarks, monitored folders,
 * per-item properties and created items. A constructor fixes the file path through DbFileName,
 * then Init opens the single shared connection, creates any missing tables and vacuums the file.
 * Every other method runs parameterized commands on that connection, so Init must have run first,
 * and nothing works after Finish closes it. The tables as created have no keys, so "replace"
 * writes delete matching rows and then insert. Most writes do nothing while SynchAdapter.DemoMode
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using log4net;
using System.Reflection;
using System.Globalization;
using System.IO;
using VALRABEX.Common;
using VALRABEX.Common.Sync;
using VALRABEX.Sync.Settings;
using System.Data;

namespace VALRABEX.Sync.Processor
{
	/// <summary>
	/// The purpose of the class is to remember the history of synch operations - who to whom is linked.
	/// </summary>
	public class SQLiteHistoryAdapter
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


		/// <summary>
		/// Holds the resolved database path; it stays null until the setter runs or the getter
		/// fills in its fallback.
		/// </summary>
		String _dbFileName = null;

		/// <summary>
		/// On first read with no path set, falls back to the full resource path of
		/// "Synchronizer.db" and caches it, so later reads return the same value.
		/// </summary>
		public String DbFileName {
			get { if (String.IsNullOrEmpty(_dbFileName))	
					{
						_dbFileName = ResMgr.GetResourceFullPath("Synchronizer.db");
					}
					return _dbFileName; 
				}
			// A rooted path is stored unchanged and its directory is not created here; Init
			// creates it when the file is new. A relative path such as "Db\x.sqlite" is resolved
			// against the data path from GlobalOptions.SharedInstance, and its directory is
			// created at once.
			set { 
					if (System.IO.Path.IsPathRooted(value))
					{
						_dbFileName = value;
					}
					else
					{
						String appDataDir = GlobalOptions.SharedInstance.ResolveDataPath(value);
						_dbFileName = appDataDir;
						String dirName = System.IO.Path.GetDirectoryName(_dbFileName);
						if (!System.IO.Directory.Exists(dirName))
						{
							log.Debug("Creating DB directory for file: " + _dbFileName);
							System.IO.Directory.CreateDirectory(dirName);
						}
					}
				}
		}
			
		/// <summary>
		/// The one connection shared by all queries; it is null until Init runs and closed by
		/// Finish.
		/// </summary>
		SQLiteConnection conn = null;

	    /// <summary>
	    /// Uses the DbFileName fallback path, because no path is set before Init reads it.
	    /// </summary>
	    public SQLiteHistoryAdapter()
	    {
	        Init();
	    }


	    /// <summary>
	    /// The path must be assigned before Init, because Init reads DbFileName to decide which
	    /// file to open or create.
	    /// </summary>
	    public SQLiteHistoryAdapter(string pth)
	    {
	        DbFileName = pth;
	        Init();
	    }

		/// <summary>
		/// Looks the name up in sqlite_master; the result is true when at least one row comes back,
		/// so an index with the same name does not count.
		/// </summary>
		private Boolean TableExists(String tableName)
		{
			const string query = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name;";

			SQLiteCommand command = conn.CreateCommand();
			command = conn.CreateCommand();
			command.CommandText = query;
			command.Parameters.AddWithValue("@name", tableName);

			SQLiteDataReader reader = command.ExecuteReader();
			Boolean ret = reader.Read();
			reader.Close();
			return ret;
		}

		/// <summary>
		/// Quotes the name as an SQL identifier by doubling any embedded double quotes and wrapping
		/// the result in double quotes, so a name like a"b becomes "a""b". A null name becomes an
		/// empty quoted identifier.
		/// </summary>
		private void DropTable(String tableName)
		{
			const string query = "drop table TABLE_NAME;";
			const string table_name = "TABLE_NAME";
			String dropTable = query.Replace(table_name, "\"" + (tableName ?? "").Replace("\"", "\"\"") + "\"");

			SQLiteCommand command = conn.CreateCommand();
			command = conn.CreateCommand();
			command.CommandText = dropTable;
			var rowsUpdated = command.ExecuteNonQuery();
		}

		/// <summary>
		/// VACUUM rebuilds the database file to reclaim the space left by deleted rows; Init runs
		/// it on every open.
		/// </summary>
		private void Compact()
		{
			const string query = "VACUUM;";
			SQLiteCommand command = conn.CreateCommand();
			command = conn.CreateCommand();
			command.CommandText = query;
			var rowsUpdated = command.ExecuteNonQuery();
		}

		/// <summary>
		/// Closes the shared connection; any later call on this instance fails until Init opens a
		/// new one.
		/// </summary>
		public void Finish()
		{
			conn.Close();
		}

		/// <summary>
		/// Whether the file is new has to be decided before Open, because opening creates the file;
		/// the flag drives both the directory creation and the New= option.
		/// </summary>
		public void Init()
		{
			Boolean newdb = !File.Exists(DbFileName);
			if (newdb)
			{
				String dirName = System.IO.Path.GetDirectoryName(DbFileName);
				if (!System.IO.Directory.Exists(dirName))
				{
					System.IO.Directory.CreateDirectory(dirName);
				}
			}

			conn = new SQLiteConnection();
			// Synchronous=FULL makes SQLite wait for each write to reach the disk before
			// continuing, and temp_store=MEMORY keeps temporary tables in memory.
			String connStr = "Data Source=" + DbFileName + ";New=" + (newdb ? "True" : "False") + ";Compress=False;Synchronous=FULL;UTF8Encoding=True;Version=3;temp_store=MEMORY";
			conn.ConnectionString = connStr; 
			log.Debug("Connected to DB:" + conn.ConnectionString);

			conn.Open();

			// Each table is created only when absent, so reopening an existing file keeps its
			// data; the columns of an existing table are not checked.
			if (!TableExists("synch_ids"))
			// create tables
			{
				SQLiteCommand command = conn.CreateCommand();
				command.CommandText =
					"create table synch_ids (left_id text, left_type text, left_modtime datetime, scope text, right_id text, right_type text, right_modtime datetime)";
				command.ExecuteNonQuery();
			}

			if (!TableExists("synch_history"))
			{
				SQLiteCommand command = conn.CreateCommand();
				command.CommandText =
					"create table synch_history (last_update_time datetime, synch_description text)";
				command.ExecuteNonQuery();
			}

			if (!TableExists("synch_pull"))
			{
				SQLiteCommand command = conn.CreateCommand();
				command.CommandText =
					"create table synch_pull (pull_id text, user_id text, watermark text, last_pull datetime)";
				command.ExecuteNonQuery();
			}

			if (!TableExists("synch_pull_folders"))
			{
				SQLiteCommand command = conn.CreateCommand();
				command.CommandText =
					"create table synch_pull_folders (pull_id text, user_id text, folder_id text, sync_id text, item_id text)";
				command.ExecuteNonQuery();
			}

			if (!TableExists("item_props"))
			{
				SQLiteCommand command = conn.CreateCommand();
				command.CommandText =
					"create table item_props (item_id text, propname text, propvalue text)";
				command.ExecuteNonQuery();
			}

			if (!TableExists("synch_created_items"))
			{
				SQLiteCommand command = conn.CreateCommand();
				command.CommandText =
					"create table synch_created_items (item_id text, item_type text, create_time datetime, scope text, dir text, comment text)";
				command.ExecuteNonQuery();
			}


	        // Runs after the tables exist, so a freshly created database is vacuumed too.
	        Compact();
		}

        public void SetPullWatermark(String pull_id, String user_id, String watermark, DateTime last_pull)
        {
			if (SynchAdapter.DemoMode)
			{
				return;
			}

			// Deleting first leaves one watermark row per pull_id and user_id pair, as long as
			// rows are written only through this method.
			DeletePull(pull_id, user_id);

            SQLiteCommand command = conn.CreateCommand();
            command = conn.CreateCommand();
            command.CommandText = @"insert into synch_pull(pull_id, user_id, watermark, last_pull) values (@pull_id, @user_id, @watermark, @last_pull);";
            command.Parameters.AddWithValue("@pull_id", pull_id);
            command.Parameters.AddWithValue("@user_id", user_id);
            command.Parameters.AddWithValue("@watermark", watermark);
            command.Parameters.AddWithValue("@last_pull", last_pull);
            var rowsUpdated = command.ExecuteNonQuery();
        }


        /// <summary>
        /// Returns the first matching watermark, or null when there is none. last_update is always
        /// set to DateTime.MinValue; the last_pull column is not read.
        /// </summary>
        public String GetPullWatermark(String pull_id, String user_id, out DateTime last_update)
        {
            last_update = DateTime.MinValue;
            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = @"select watermark from synch_pull " +
									@"where pull_id=@pull_id and user_id=@user_id";
            command.Parameters.AddWithValue("@pull_id", pull_id);
            command.Parameters.AddWithValue("@user_id", user_id);
            SQLiteDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                Object retValObject = reader.GetValue(0);
                reader.Close();
                // Appending "" turns the value into a string; a NULL column arrives as DBNull,
                // whose string form is empty, so the result is "" and not null.
                return retValObject + "";
            }
            reader.Close();
			if (GlobalOptions.VerboseEvents)
			{
				log.Debug("Watermark not found for:" + pull_id);
			}
			return null;
        }

        public void DeletePull(String pull_id, String user_id )
        {
			if (SynchAdapter.DemoMode)
			{
				return;
			}


            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = @"delete from synch_pull where pull_id=@pull_id and user_id=@user_id";
            command.Parameters.AddWithValue("@pull_id", pull_id);
            command.Parameters.AddWithValue("@user_id", user_id);
            var rowsUpdated = command.ExecuteNonQuery();
        }


        /// <summary>
        /// Replaces any row with the same user, folder and sync id; pull_id is not part of that
        /// match, so re-registering moves the monitor to the new pull_id.
        /// </summary>
        public void RegisterFolderMonitor(String pull_id, String user_id, String folder_id, String sync_id, String item_id)
        {
            DeleteFolderMonitor(user_id, folder_id, sync_id);

            SQLiteCommand command = conn.CreateCommand();
            command = conn.CreateCommand();
            command.CommandText = @"insert into synch_pull_folders(pull_id, user_id, folder_id, sync_id, item_id) values (@pull_id, @user_id, @folder_id, @sync_id, @item_id);";
            command.Parameters.AddWithValue("@pull_id", pull_id);
            command.Parameters.AddWithValue("@user_id", user_id);
            command.Parameters.AddWithValue("@folder_id", folder_id);
            command.Parameters.AddWithValue("@sync_id", sync_id);
            command.Parameters.AddWithValue("@item_id", item_id);
            var rowsUpdated = command.ExecuteNonQuery();
        }
        /// <summary>
        /// Holds one synch_pull_folders row found by FindFolderMonitor.
        /// </summary>
        public class  FoundFolderMonitor
        {
            public String pull_id;
            public String folder_id;
            public String sync_id;
            public String item_id;
        }

        public class FoundFolderMoinitorList : List<FoundFolderMonitor>
        {

        }

        /// <summary>
        /// Returns every monitor for the user and folder, possibly an empty list. folder_id is
        /// copied from the argument rather than read back from the row.
        /// </summary>
        public FoundFolderMoinitorList FindFolderMonitor(String user_id, String folder_id)
        {
            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = @"select pull_id, sync_id, item_id from synch_pull_folders where user_id=@user_id and folder_id=@folder_id";
            command.Parameters.AddWithValue("@user_id", user_id);
            command.Parameters.AddWithValue("@folder_id", folder_id);

            FoundFolderMoinitorList ret = new FoundFolderMoinitorList();
            SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // item_id is read through GetValue plus "" so a NULL becomes an empty string,
                // while pull_id and sync_id are read with GetString.
                ret.Add(new FoundFolderMonitor() { pull_id = reader.GetString(0), sync_id = reader.GetString(1), item_id = reader.GetValue(2)+"", folder_id = folder_id });
            }
            reader.Close();
            return ret;
        }

        /// <summary>
        /// Only rows with a non-empty item_id count. A folder registered under several sync ids
        /// appears once for each of them.
        /// </summary>
        public List<String> GetSubscriptionFolderIds(String user_id)
        {
			String ret;
			List<String> folderIds = new List<String>();

			SQLiteCommand command = conn.CreateCommand();
			command.CommandText = @"select folder_id from synch_pull_folders where user_id=@user_id and item_id is not null and item_id<>''";
			command.Parameters.AddWithValue("@user_id", user_id);

			SQLiteDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				ret = reader.GetString(0);
				folderIds.Add(ret);
			}
			reader.Close();
			return folderIds;
        }

        public void DeleteFolderMonitor(String user_id, String folder_id, String sync_id)
        {
            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = @"delete from synch_pull_folders where user_id=@user_id and folder_id=@folder_id and sync_id=@sync_id";
            command.Parameters.AddWithValue("@user_id", user_id);
            command.Parameters.AddWithValue("@folder_id", folder_id);
            command.Parameters.AddWithValue("@sync_id", sync_id);
            var rowsUpdated = command.ExecuteNonQuery();
        }

		/// <summary>
		/// Tries the provider's own date conversion first. If that throws, it reads the raw text
		/// and parses the pattern "yyyy-MM-dd HH.mm.ss", with dots between the time parts. If both
		/// fail, it logs the text and returns DateTime.MinValue, so a bad stored value never throws
		/// to the caller.
		/// </summary>
		public DateTime GetDateTime(SQLiteDataReader reader, int ind)
		{
			try
			{
				return reader.GetDateTime(ind);
			}
			catch (Exception ex)
			{
				String dateStringValue = "";
				try
				{
					dateStringValue = reader.GetString(ind);
					return DateTime.ParseExact(dateStringValue, "yyyy-MM-dd HH.mm.ss", System.Globalization.CultureInfo.CurrentCulture);
				}
				catch (Exception ex2)
				{
					// If GetString itself threw, dateStringValue is still "", so the log shows an
					// empty value.
					log.Error("Unrecognized SQLite date time format:" + dateStringValue);
					return DateTime.MinValue;
				}
			}
		}

		/// <summary>
		/// Deletes the synch pair from the DB
		/// </summary>
		/// <param name="id">id of the one our 2 items in item pair</param>
		public void DeleteId(String id)
		{
			if (SynchAdapter.DemoMode)
			{
				return;
			}

			// id is a vague identifier that might either lef_id or right_id
			SQLiteCommand command = conn.CreateCommand();
			// Removes every pair that holds the id on either side, whatever its type or scope.
			command.CommandText = @"delete from synch_ids where left_id=@left_id or right_id=@right_id";
            command.Parameters.AddWithValue("@left_id", id);
			command.Parameters.AddWithValue("@right_id", id);

			int nRowsDeleted = command.ExecuteNonQuery();
			if (nRowsDeleted > 0 && GlobalOptions.VerboseDebug)
			{
				log.Debug("Deleting previous pair:" + nRowsDeleted);
			}
		}

		/// <summary>
		/// Deletes the synch pair from the DB
		/// </summary>
		/// <param name="id">id of the one our 2 items in item pair</param>
		public void DeleteId(String id, String leftType, String scope)
		{
			if (SynchAdapter.DemoMode)
			{
				return;
			}


			// id is a vague identifier that might either lef_id or right_id
			SQLiteCommand command = conn.CreateCommand();
			// The same @type value is compared with left_type or right_type, depending on which
			// side holds the id. leftType therefore means the id's own type, not the left column.
			command.CommandText = @"delete from synch_ids where (left_id=@id and left_type=@type and scope=@scope) or (right_id=@id and right_type=@type and scope=@scope)";
			command.Parameters.AddWithValue("@id", id);
			command.Parameters.AddWithValue("@type", leftType);
			command.Parameters.AddWithValue("@scope", scope);
			
			int nRowsDeleted = command.ExecuteNonQuery();
			if (nRowsDeleted > 0 && GlobalOptions.VerboseDebug)
			{
				log.Debug("Deleting previous pair:" + nRowsDeleted);
			}
		}


        #region Item props functions
        /// <summary>
        /// Deleting the old row before inserting keeps at most one value per item and property
        /// name.
        /// </summary>
        public void SetProperty(String item_id, String propname, String propvalue)
        {
			if (SynchAdapter.DemoMode)
			{
				return;
			}



			int nRowsUpdated;

			//  first remove the previous pair of records if any
			SQLiteCommand command = conn.CreateCommand();
            command.CommandText = @"delete from item_props where item_id=@item_id and propname=@propname";
            command.Parameters.AddWithValue("@item_id", item_id);
            command.Parameters.AddWithValue("@propname", propname);
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Query:" + command.CommandText);
			}
			nRowsUpdated = command.ExecuteNonQuery();
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Result:" + nRowsUpdated);
			}

			command = conn.CreateCommand();
			command.CommandText = @"insert into item_props (item_id, propname, propvalue) values (@item_id, @propname, @propvalue);";

			command.Parameters.AddWithValue("@item_id", item_id);
			command.Parameters.AddWithValue("@propname", propname);
			command.Parameters.AddWithValue("@propvalue", propvalue);

			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Query:" + command.CommandText);
			}
			nRowsUpdated = command.ExecuteNonQuery();
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Result:" + nRowsUpdated);
			}
        }

        /// <summary>
        /// Returns the first matching value; a missing property gives "", so callers cannot tell an
        /// absent property from an empty one.
        /// </summary>
        public String GetProperty(String item_id, String propname)
        {
            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = @"select propvalue from item_props where item_id=@item_id and propname=@propname";
            command.Parameters.AddWithValue("@item_id", item_id);
            command.Parameters.AddWithValue("@propname", propname);
            String ret = null;

            SQLiteDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                ret = reader.GetString(0);
            }
            reader.Close();

            if (ret == null)
			{
				ret = "";
			}
            return ret;
            
        }
        /// <summary>
        /// Reverse lookup: returns the ids of all items whose property has exactly this value, or
        /// an empty list.
        /// </summary>
        public List<String> GetPropertiesByValue(String propname, String propvalue)
        {
            List<String> acc = new List<String>();

            SQLiteCommand command = conn.CreateCommand();
            command.CommandText = @"select item_id from item_props where propname=@propname and propvalue=@propvalue";
            command.Parameters.AddWithValue("@propvalue", propvalue);
            command.Parameters.AddWithValue("@propname", propname);

            SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                String item_id = reader.GetString(0);
                acc.Add(item_id);

            }
            reader.Close();

            return acc;

        }

        #endregion

        #region Common types
		/// <summary>
		/// Registers the pair of items for the DB
		/// </summary>
		/// <param name="leftId">id of the left item</param>
		/// <param name="rightId">id of the right item</param>
		public void RegisterPair(
			String leftId, String leftType, DateTime leftModtime,
			String scope,
			String rightId, String rightType, DateTime rightModtime
		)
		{
			// DemoMode is checked before the empty-id guard, so nothing is logged in demo mode.
			if (SynchAdapter.DemoMode)
			{
				return;
			}



			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("RegisterPair:" + leftId + ":" + rightId);
			}
			// Both ids are needed, because a row with only one side could not be used to find a
			// partner later.
			if (String.IsNullOrEmpty(leftId) || String.IsNullOrEmpty(rightId))
			{
				log.Debug("RegisterPair: empty id: " + leftId + ":" + rightId);
				return;
			}

			// first remove the previous pair of records if any
			DeleteId(leftId, leftType, scope);
			// Each existing pair in this scope that holds either item with its type is removed. If
			// (A,B) exists, RegisterPair(A,C) removes it through the first call; an existing (D,C)
			// is removed by this one. Each item then has just the new partner in the scope.
			DeleteId(rightId, rightType, scope);

			SQLiteCommand command = conn.CreateCommand();
			command = conn.CreateCommand();
			command.CommandText = @"insert into synch_ids(left_id, left_type, left_modtime, scope, right_id, right_type, right_modtime) " +
								@"values (@leftId, @leftType, @leftModtime, @scope,  @rightId, @rightType, @rightModtime);";

			command.Parameters.AddWithValue("@leftId", leftId);
			command.Parameters.AddWithValue("@leftType", leftType);
			command.Parameters.AddWithValue("@leftModtime", leftModtime);
			command.Parameters.AddWithValue("@scope", scope);

			command.Parameters.AddWithValue("@rightId", rightId);
			command.Parameters.AddWithValue("@rightType", rightType);
			command.Parameters.AddWithValue("@rightModtime", rightModtime);

			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Query:" + command.CommandText);
			}
			int nRowsUpdated = command.ExecuteNonQuery();
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Result:" + nRowsUpdated);
			}
		}

		/// <summary>
		/// Detects the pair of items
		/// </summary>
		/// <param name="id">id of one item of the pair</param>
		/// <returns>id of the pair</returns>
		public string FindPairTyped(
			String id,
			String leftType,
			String scope,
			String rightType,
			ref DateTime myModtime, ref DateTime pairModtime)
		{
			// Matches the id on either side, with leftType on the id's side and rightType on the
			// partner's side, both within the scope. Only the first matching row is used.
			SQLiteCommand command = conn.CreateCommand();
			command.CommandText = @"select left_id, left_modtime, right_id, right_modtime from synch_ids " +
				@"where (left_id=@id and left_type=@type1 and right_type=@type2 and scope=@scope) or (right_id=@id and right_type=@type1 and left_type=@type2 and scope=@scope)";
			command.Parameters.AddWithValue("@id", id);
			command.Parameters.AddWithValue("@type1", leftType);
			command.Parameters.AddWithValue("@type2", rightType);
			command.Parameters.AddWithValue("@scope", scope);

			SQLiteDataReader reader = command.ExecuteReader();

			while (reader.Read())
			{
				String left_id = reader.GetString(0);
				DateTime left_modtime = GetDateTime(reader, 1);

				String right_id = reader.GetString(2);
				DateTime right_modtime = GetDateTime(reader, 3);

				// The side the id was found on sets the direction. With ("aaa",Mod1) paired to
				// ("abc",Mod2), looking up "abc" takes the else branch and returns "aaa", and
				// myModtime becomes right_modtime.
				if (id.Equals(left_id))
				{
					reader.Close();
					myModtime = left_modtime;
					pairModtime = right_modtime;
					return right_id;
				}
				else
				{
					reader.Close();
					myModtime = right_modtime;
					pairModtime = left_modtime;
					return left_id;
				}
			}
			reader.Close();
			// The ref modtimes are left unchanged when no pair is found.
			return null;
		}


		/// <summary>
		/// Holds one partner item found by FindPairsForTypeAndId.
		/// </summary>
		public class FoundTypedItem
		{
			public String item_type;
			public String item_id;
		}

		/// <summary>
		/// Collects partners across all scopes and partner types, with no DemoMode check because it
		/// only reads.
		/// </summary>
		public List<FoundTypedItem> FindPairsForTypeAndId(String id, String leftType)
		{
			List<FoundTypedItem> ret = new List<FoundTypedItem>();

			SQLiteCommand command = conn.CreateCommand();
			command.CommandText = @"select left_id, left_type, right_id, right_type from synch_ids " +
				@"where (left_id=@id and left_type=@type1) or (right_id=@id and right_type=@type1)";
			command.Parameters.AddWithValue("@id", id);
			command.Parameters.AddWithValue("@type1", leftType);

			SQLiteDataReader reader = command.ExecuteReader();

			while (reader.Read())
			{
				String left_id = reader.GetString(0);
				String left_type = reader.GetString(1);

				String right_id = reader.GetString(2);
				String right_type = reader.GetString(3);

				// The side is chosen by comparing with right_id; a row whose two ids are both
				// equal to id falls in the first branch and yields the left item.
				if (id.Equals(right_id))
				{
					FoundTypedItem fti = new FoundTypedItem() { item_id = left_id, item_type = left_type };
					ret.Add(fti);
				}
				else
				{
					FoundTypedItem fti = new FoundTypedItem() { item_id = right_id, item_type = right_type };
					ret.Add(fti);
				}
			}
			reader.Close();
			return ret;
		}

		/// <summary>
		/// Adds item to a list of created items. This is to prevent cases, when new item is created in one server 
		/// and it's not propagated back because server has down time during the main sync, and because of large
		/// time discrepancy the item won't be sync'd by the minisync process.
		/// </summary>
		public void RegisterCreatedItem(
			String item_id, String item_type, DateTime create_time, String scope, ExchangeSyncDirection dir, String comment)
		{
			if (SynchAdapter.DemoMode)
			{
				return;
			}


			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("RegisterCreatedItem:" + item_id + ":" + item_type);
			}
			// Unlike RegisterPair there is no delete first, so registering the same item again
			// adds another row.
			if (String.IsNullOrEmpty(item_id))
			{
				log.Debug("RegisterCreatedItem: empty id: " + item_id);
				return;
			}


			SQLiteCommand command = conn.CreateCommand();
			command = conn.CreateCommand();
			command.CommandText = @"insert into synch_created_items(item_id, item_type, create_time, scope, dir, comment) " +
								@"values (@item_id, @item_type, @create_time, @scope, @dir, @comment);";

			command.Parameters.AddWithValue("@item_id", item_id);
			command.Parameters.AddWithValue("@item_type", item_type);
			command.Parameters.AddWithValue("@create_time", create_time);
			command.Parameters.AddWithValue("@scope", scope);
			command.Parameters.AddWithValue("@dir", dir);
			command.Parameters.AddWithValue("@comment", comment);

			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Query:" + command.CommandText);
			}
			int nRowsUpdated = command.ExecuteNonQuery();
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Result:" + nRowsUpdated);
			}
		}

		/// <summary>
		/// Tests if the item is in the created list
		/// </summary>
		/// <param name="id">item id</param>
		/// <returns>direction the item was created in, or null</returns>
		public string FindCreatedItem(
			String id,
			String item_type )
		{
			// Returns the direction stored in the first matching row, or null when the item was
			// never registered.
			SQLiteCommand command = conn.CreateCommand();
			command.CommandText = @"select dir from synch_created_items " +
				@"where (item_id=@item_id and item_type=@item_type)";
			command.Parameters.AddWithValue("@item_id", id);
			command.Parameters.AddWithValue("@item_type", item_type);
			

			SQLiteDataReader reader = command.ExecuteReader();

			if (reader.Read())
			{
				String dir = reader.GetString(0);
				reader.Close();
				return dir;
			}
			reader.Close();
			return null;
		}

        /// <summary>
        /// Updates the modification time of the specified item
        /// </summary>
		/// <returns>Number of records affected</returns>
		public int UpdateModTimeByTypeAndId(String id, String modType, DateTime newModTime)
		{
			// Returns 0 in demo mode without touching the table.
			if (SynchAdapter.DemoMode)
			{
				return 0;
			}


			int nRowsUpdated1, nRowsUpdated2;

			SQLiteCommand command = conn.CreateCommand();
			command = conn.CreateCommand();
			// Two updates are needed because the id can sit on either side of a pair. The total
			// counts both sides: an item on the left of two pairs and the right of one gives 2 + 1
			// = 3.
			command.CommandText = @"update synch_ids set left_modtime=@leftModtime where left_id=@leftId and left_type=@leftType";
			command.Parameters.AddWithValue("@leftModtime", newModTime);
			command.Parameters.AddWithValue("@leftId", id);
			command.Parameters.AddWithValue("@leftType", modType);
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Query1:" + command.CommandText);
			}
			nRowsUpdated1 = command.ExecuteNonQuery();
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Result1:" + nRowsUpdated1);
			}

			command = conn.CreateCommand();
			command.CommandText = @"update synch_ids set right_modtime=@rightModtime where right_id=@rightId and right_type=@rightType";
			command.Parameters.AddWithValue("@rightModtime", newModTime);
			command.Parameters.AddWithValue("@rightId", id);
			command.Parameters.AddWithValue("@rightType", modType);
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Query2:" + command.CommandText);
			}
			nRowsUpdated2 = command.ExecuteNonQuery();
			if (GlobalOptions.VerboseDebug)
			{
				log.Debug("Result2:" + nRowsUpdated2);
			}

			return nRowsUpdated1 + nRowsUpdated2;
		}

        /// <summary>
        /// Gets the time of the most recent sync process
        /// </summary>
        /// <returns>date time of the most recent synch</returns>
        public DateTime GetLastUpdate(String description, DateTime defaultValue)
        {
            SQLiteCommand command = conn.CreateCommand();
            // Sorting newest first means the first row read is the latest time, even if several
            // rows share the description.
            command.CommandText = @"select last_update_time from synch_history where synch_description=@description order by last_update_time desc";

            command.Parameters.AddWithValue("@description", description);

            SQLiteDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
				DateTime moment = GetDateTime(reader, 0);
                reader.Close();
                // A stored time read as unspecified kind is treated as local by ToUniversalTime;
                // the default value is returned without conversion.
                return moment.ToUniversalTime();
            }
            reader.Close();
			log.Debug("Last update not found for:" + description + " moment:" + defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Records the description of the most recent sync process
        /// </summary>
        /// <param name="moment">last update moment</param>
        public void SetLastUpdate(DateTime moment, string description)
        {
			if (SynchAdapter.DemoMode)
			{
				return;
			}


            SQLiteCommand command = conn.CreateCommand();
            command.CommandText =
                @"delete from synch_history where synch_description=@synch_description";
            command.Parameters.AddWithValue("@synch_description", description);
            var rowsUpdated = command.ExecuteNonQuery();


            command = conn.CreateCommand();
            command.CommandText =
                @"insert into synch_history(last_update_time, synch_description) values (@moment, @description);";
            command.Parameters.AddWithValue("@moment", moment);
            command.Parameters.AddWithValue("@description", description);
            rowsUpdated = command.ExecuteNonQuery();

        }
		#endregion

        /// <summary>
        /// Performs a bit of testting
        /// </summary>
		public void Test1()
		{
			// Reads the first column of every history row through GetDateTime and discards the
			// values, so the only effect is that a bad stored date gets logged.
			SQLiteCommand command = conn.CreateCommand();
			command.CommandText = @"select * from synch_history";

			SQLiteDataReader reader = command.ExecuteReader();

			while (reader.Read())
			{
				DateTime d1 = GetDateTime(reader, 0);
			}

		}
		/// <summary>
		/// Runs a small round trip against the default database file, and its writes stay in that
		/// file. It records a last update, links "aaa" and "abc", looks the pair up from both
		/// sides, deletes it by the found id and closes the connection.
		/// </summary>
		public static void Test()
		{
			SQLiteHistoryAdapter dd = new SQLiteHistoryAdapter();
			DateTime moment = DateTime.Now;

			dd.SetLastUpdate(moment, "blah");
			dd.GetLastUpdate("blah", DateTime.MinValue);


			dd.Test1();

			dd.RegisterPair("aaa", "Mod1", DateTime.Now, "PublicMod1ToMod2", "abc", "Mod2", DateTime.MinValue);

			DateTime lastModTime = default(DateTime), pairModTime = default(DateTime);
			string jj = dd.FindPairTyped("aaa", "Mod1", "PublicMod1ToMod2", "Mod2", ref lastModTime, ref pairModTime);
			string nack = dd.FindPairTyped("abc",  "Mod2", "PublicMod1ToMod2", "Mod1", ref lastModTime, ref pairModTime);

			dd.DeleteId(jj);

			dd.Finish();
		}
	}
}
