/*
 * Pairs an Exchange user with a Sugar user, holds that user's sync items, and acts as a
 * settings-tree node. Init builds AllSyncSettings by merging cloned shared items with the user's
 * own items, then hands each item this owner and initializes it. HistoryStorageId chooses a
 * storage name unique among the other users in ExchangeSugarSyncSettings. The tree shows a folder
 * tree first, then items whose folder could not be resolved; OnItemUpdated drops that cache.
 */
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Sync.SettingsTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace VALRABEX.Sync.Settings
{
	public class UserSyncSettings : TreeItemImpl {
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public UserSyncSettings() {
			SyncItemSettings = new SyncItemSettingsList();
			UseCommonSettings = true;
		}

		public void Init() {
			AllSyncSettings = GetAllSyncSettings();

			foreach (var s in AllSyncSettings) {
				s.UserSyncSettings = this;
				s.Init();
			}
		}


		[XmlAttribute, LDisplayName("$attrExchangeUserId")]
		public virtual string ExchangeUserId { get; set; }

		[XmlAttribute, LDisplayName("$attrSugarUserId")]
		public virtual string SugarUserId { get; set; }

		string historyStorageId;

		[XmlAttribute, LDisplayName("$attrHistoryStorageId"), ReadOnly(true)]
		public virtual string HistoryStorageId {
			get {
				// When no id is stored, a Sugar user id containing a path separator is used as-is
				// if its sqlite file exists under Db. Otherwise the file-name-safe id is returned
				// when unique, or passed through the setter, which stores a unique alternative.
				if (string.IsNullOrEmpty(historyStorageId)) {

					if (ExchangeSugarSyncSettings != null) {
						if ((SugarUserId ?? "").Contains('\\') || (SugarUserId ?? "").Contains('/')) {
							if (File.Exists(ExchangeSugarSyncSettings.ResolveDataItemPath("Db\\" + SugarUserId + ".sqlite")))
								return SugarUserId ?? "";
						}
					}


					var initial = Util.MakeValidFileName(SugarUserId ?? "");
					if (ExchangeSugarSyncSettings == null || IsUniqueStorageId(initial)) {
						return initial;
					} else {
						HistoryStorageId = initial;
					}
				}
				return historyStorageId;
			}
			set {
				if (ExchangeSugarSyncSettings == null) {
					historyStorageId = value;
				} else {
					if (IsUniqueStorageId(value)) {
						historyStorageId = value;
					} else {
						historyStorageId = MakeUniqueStorageId();
					}
				}
				// An id equal to the Sugar user id is not kept.
				if (SugarUserId == historyStorageId) {
					historyStorageId = null;
				}
			}
		}

		[XmlAttribute, LDisplayName("$attrUseCommon"), LDescription("$attrUseCommonDescription"), Browsable(false)]
		public virtual bool UseCommonSettings {
			get;set;
		}

		[XmlElement("Settings"), Browsable(false)]
		public SyncItemSettingsList SyncItemSettings { get; set; }


		[XmlIgnore, Browsable(false)]
		public SyncItemSettingsList AllSyncSettings { get; set; }

		[XmlIgnore]
		[LDisplayName("$attrLicenseDaysToExpire"), ReadOnly(true)]
		public virtual string DaysToExpire {
			get {
				// Empty when not attached to global settings; assignments are ignored.
				if (ExchangeSugarSyncSettings != null) {
					if (!CrmBackendFactory.Factory.CheckLRights(this)) {
						return Loc.S("$errorLicenseExpired");
					} else {
						return "" + CrmBackendFactory.Factory.GetLRightsDays(this);
					}
				}
				return "";
			}

			set {
			}
		}


		[XmlAttribute, Browsable(false)]
		public string TimeZoneCode { get; set; }

		[XmlIgnore]
		[LDisplayName("$attrGsTimeZone"), LDescription("$attrGsTimeZoneDescription")]
		[TypeConverter(typeof(TimeZoneConverter))]
		public virtual string TimeZone {
			get {
				return GetTimeZone().DisplayName;
			}
			set {
				// Cleared first, so picking the global code leaves it empty and GetTimeZone uses
				// the global zone. Matches are made by display name or id, the last one winning,
				// and no match also leaves it empty.
				TimeZoneCode = "";
				if (ExchangeSugarSyncSettings != null && value == ExchangeSugarSyncSettings.TimeZoneCode) {
					return;
				}
				foreach (var z in TimeZoneInfo.GetSystemTimeZones()) {
					if (z.DisplayName == value || z.Id == value) {
						TimeZoneCode = z.Id;
					}
				}
			}
		}

		public TimeZoneInfo GetTimeZone() {
			if (string.IsNullOrEmpty(TimeZoneCode))
				return ExchangeSugarSyncSettings.GetTimeZone();
			else {
				return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneCode);
			}
		}


		public override string GetNodeCell(TreeNodeCells cell)
        {
            if (cell == TreeNodeCells.First)
            {
                return ExchangeUserId;
            }
            else
            {
                return SugarUserId;
            }
        }

		SettingsTreeUserFolder folderTree;
		IEnumerable<SyncItemSetting> unresolvedItems;

		/// <summary>
		/// Built once per cache: resolved folders are cleared, the folder tree is counted, and
		/// items still without ResolvedFolder become extra children. For example, 5 items with 2
		/// unresolved give 3. Init must have filled AllSyncSettings first.
		/// </summary>
		public override int GetChildrenCount() {
			if (folderTree == null) {
				folderTree = new SettingsTreeUserFolder(this);
				foreach (var r in AllSyncSettings) {
					r.ResolvedFolder = null;
				}
				folderTree.GetChildrenCount();
				unresolvedItems = AllSyncSettings.Where(r => r.ResolvedFolder == null).ToList();
			}

			// Child 0 is the folder tree; the rest are the items in AllSyncSettings not placed in
			// it.
			return 1 + unresolvedItems.Count();
		}

		/// <summary>
		/// Relies on GetChildrenCount having built the folder tree and the unresolved list.
		/// </summary>
		public override TreeItemImpl GetChildAt(int index) {
			if (index==0)
				return folderTree;
			return unresolvedItems.ElementAt(index-1);
		}

		public override int GetIconIndex() {
			if (!CrmBackendFactory.Factory.CheckLRights(this)) {
				return 2;
			}
			return 1;
		}

		[XmlIgnore, Browsable(false)]
		public object activeMailServerConnection;

		/// <summary>
		/// Does not recurse; clearing folderTree makes the next GetChildrenCount rebuild it.
		/// </summary>
		public override void OnItemUpdated() {
			activeMailServerConnection = null;
			folderTree = null;
		}

		public override bool CanRemove => true;

		public override void RemoveTreeItem() {
			ExchangeSugarSyncSettings.UserSyncSettings.Remove(this);
		}

		public string GetScope() {
			string scope;
			scope = ExchangeUserId + ":" + SugarUserId;
			return scope;
		}

		/// <summary>
		/// Searches only the user's own items, not the merged list.
		/// </summary>
		public SyncItemSetting FindByFollowScope(string followPath) {

			SyncItemSetting r = null;

			foreach (var c in SyncItemSettings) {
				r = c.FindByFollowScope(followPath);
				if (r != null)
					break;
			}

			return r;
		}

		[XmlIgnore]
		[Browsable(false)]
		public ExchangeSugarSyncSettings ExchangeSugarSyncSettings { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public object ActiveConnection {
			get {
				return CrmBackendFactory.Factory.InitExchangeConnector(this);
			}
		}

		public void AddSyncItem(SyncItemSetting item) {
			SyncItemSettings.Add(item);
			// Rebuilds AllSyncSettings, including fresh clones of the shared items.
			Init();
		}

		public SyncItemSetting FindSyncItemSetting(string followScope) {
			return AllSyncSettings.FindByFollowScope(followScope);
		}

		public SyncItemSetting FindSyncItemSettingOld(string scope) {
			return AllSyncSettings.FindByScope(scope);
		}


		/// <summary>
		/// Shared items are cloned, so setting IsCommon and CommonSyncSettings leaves the shared
		/// originals unchanged. A user item whose follow scope matches a shared one takes its place
		/// at the same index; other user items are appended.
		/// </summary>
		public SyncItemSettingsList GetAllSyncSettings() {
			var r = new SyncItemSettingsList();

			if (UseCommonSettings) {
				foreach (var c in ExchangeSugarSyncSettings.CommonSettings) {
					var s = c.SyncItemSettings.Clone();
					foreach (var n in s) {
						n.IsCommon = true;
						n.CommonSyncSettings = c;
					}

					r.AddRange(s);
				}
			}

			foreach (var n in SyncItemSettings) {
				var ex = r.FindByFollowScope(n.GetFollowScope());
				if (ex != null) {
					log.Debug("Overriding common setting with custom at: " + n.GetFollowScope());
					var i = r.IndexOf(ex);
					r.RemoveAt(i);

					r.Insert(i, n);
				} else {
					r.Add(n);
				}
			}

			return r;
		}

		/// <summary>
		/// The suggested file name comes from CommonSettingsId, or 'MySyncScenario' when that is
		/// empty. Overwriting an existing file needs a Yes.
		/// </summary>
		public void MakeMySettingsCommon() {
			var cid = ExchangeSugarSyncSettings.CommonSettingsId;
			if (string.IsNullOrEmpty(cid)) {
				cid = "MySyncScenario";
			}

			SaveFileDialog sfd = new SaveFileDialog();
			sfd.InitialDirectory = GlobalOptions.SharedInstance.TemplatesRoot;
			sfd.Filter = $"{Loc.S("$fileTypeCommonSyncSettings")} | *.xml";
			sfd.DefaultExt = "xml";
			sfd.FileName = cid + ".xml";
			if (sfd.ShowDialog() == DialogResult.OK) {
				var sa = true;
				if(File.Exists(sfd.FileName)) {
					if(MessageBox.Show(Loc.S("$confirmCommonSyncSettingsOverwrite"), Loc.S("$confirmCommonSyncSettingsOverwriteCaption"), MessageBoxButtons.YesNo) != DialogResult.Yes) {
						sa = false;
					}
				}

				if (sa) {
					// Saves the merged view, shared items included, to a new shared file; the
					// user's own overrides are then cleared and everything reloaded. When the
					// file cannot be written, the user's items stay as they are.
					var a = AllSyncSettings.Clone();
					var c = new CommonSyncSettings();
					c.SyncItemSettings.AddRange(a);
					try {
						c.Save(sfd.FileName);
					} catch (Exception ex) {
						MessageBox.Show(ex.Message, Loc.S("$appname"));
						return;
					}
					// The saved file's name without extension becomes a new shared-settings id
					// before reloading.
					ExchangeSugarSyncSettings.AddCommonSettingId(Path.GetFileNameWithoutExtension(sfd.FileName));

					SyncItemSettings.Clear();
					ExchangeSugarSyncSettings.Init();
				}
			}
		}


		/// <summary>
		/// Equal when both belong to equal global settings and have the same Sugar and Exchange
		/// user ids.
		/// </summary>
		public override bool Equals(object obj) {
			if (this==obj)
				return true;

			var other = obj as UserSyncSettings;
			if (other != null) 
				if (other.ExchangeSugarSyncSettings.Equals(ExchangeSugarSyncSettings) &&
					other.SugarUserId == SugarUserId
					&& other.ExchangeUserId == ExchangeUserId) {

					return true;
				} else {
					return false;
				}

			return false;
		}

		/// <summary>
		/// Compares against the raw stored history id and the Sugar user id of every other user in
		/// the same settings.
		/// </summary>
		public bool IsUniqueStorageId(string possibleValue) {
			foreach (var uss in ExchangeSugarSyncSettings.UserSyncSettings) {
				if (uss != this) {
					if(possibleValue == uss.historyStorageId) {
						return false;
					}
					if (possibleValue == uss.SugarUserId) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Tries the safe Sugar user id, then 'exchange_sugar', then that name with '_0' to
		/// '_4999', then a new GUID. For example, with 'su' taken, 'ex_su' is tried, then
		/// 'ex_su_0'.
		/// </summary>
		public string MakeUniqueStorageId() {
			var initial = Util.MakeValidFileName(SugarUserId);
			if (IsUniqueStorageId(initial)) {
				return initial;
			} else {
				initial = Util.MakeValidFileName(ExchangeUserId + "_" + SugarUserId);
				if (IsUniqueStorageId(initial)) {
					return initial;
				} else {
					for(int i = 0; i<5000; i++) {
						var cand = Util.MakeValidFileName(initial + "_" + i);
						if (IsUniqueStorageId(cand)) {
							return cand;
						}
					}

					return "" + Guid.NewGuid();
				}
			}
		}
	}
}
