/*
 * Represents one sync item in a tree; each item owns child items, and Init pushes the owner, the
 * parent link and, for children sharing the ExchangeFolder, the resolved folder down the tree.
 * Enabled, SyncBeginTime and TriggerItems read an option first and fall back to a private field.
 * In shared (common) context, writes go to the global option store under a key made of a common
 * prefix, the dotted template-id chain and the option id; otherwise they go to the item's own
 * OptionValues. Templates found by TemplateId supply direction, scope id and default options
 * merged along Base chains.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Sync.Processor;
using Microsoft.Exchange.WebServices.Data;

namespace VALRABEX.Sync.Settings {
	public class SyncItemSetting : TreeItemImpl {
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public SyncItemSetting() {
			OptionValues = new SyncItemOptionValueList();
			ChildItems = new SyncItemSettingsList();
		}

		/// <summary>
		/// UserSyncSettings must be set before this runs. Children get their owner and parent
		/// before their own Init, so their GetOption and GetFullTemplateId can walk upward. A
		/// Folder option, when present, replaces FolderText for this item and matching children.
		/// </summary>
		public void Init() {
			foreach (var s in ChildItems) {
				s.UserSyncSettings = UserSyncSettings;
				s.ParentSyncItem = this;
				if(s.ExchangeFolder == ExchangeFolder) {
					s.ResolvedFolder = ResolvedFolder;
				}

				s.Init();
			}

			if(UserSyncSettings.ExchangeSugarSyncSettings != null) {
				var option = GetOption("Folder");
				if (option != null) {
					UpdateFolderPath(FolderText, option.Value);
				}
			}
		}

		/// <summary>
		/// Null for top-level items; set by the parent's Init.
		/// </summary>
		SyncItemSetting ParentSyncItem { get; set; }

		[XmlAttribute]
		[Browsable(false)] public string TemplateId { get; set; }

		/// <summary>
		/// Builds the dotted chain of template ids from the root down. For example, root 'A' with
		/// child 'B' gives 'A.B'.
		/// </summary>
		string GetFullTemplateId() {
			var r = TemplateId;
			if (ParentSyncItem != null) r = (ParentSyncItem.GetFullTemplateId() + "." + TemplateId);
			return r;
		}

		[XmlAttribute]
		[Browsable(false)] public string Name { get; set; }

		[XmlAttribute]
		[Browsable(false)] public string Comment { get; set; }

		[Browsable(false)]
		public ExchangeFolder ExchangeFolder { get; set; }


		bool _isCommon = false;

		[XmlIgnore]
		[Browsable(false)]
		public bool IsCommon {
			// A child always reports its root's flag; only a root's own field counts.
			get => ParentSyncItem != null ? ParentSyncItem.IsCommon : _isCommon; 
			set => _isCommon = value;
		}

		[XmlIgnore]
		[Browsable(false)]
		public CommonSyncSettings CommonSyncSettings { get; set; }


		bool _enabled = true;

		[LDisplayName("$attrEnabled")]
		[LDescription("$attrEnabledDescription")]
		public bool Enabled {
			get {
				var option = GetOption("Enabled");
				// A stored 'y' means enabled and any other stored value means disabled. With no
				// option, the field, defaulting to true, is used.
				return option != null ? option.Value == "y" : _enabled; 
			}
			set {
				
				// Outside shared context only the field changes, and the getter still prefers any
				// option it finds.
				if (IsCommon || IsInCommonFolder()) {
					SetOptionValue("Enabled", value ? "y" : "n");
				}

				_enabled = value;
			}
		}

		/// <summary>
		/// Replaces the oldPath prefix of FolderText with newPath. For example, 'Inbox\Sugar' with
		/// old 'Inbox' and new 'Mail' becomes 'Mail\Sugar'. It recurses into children only when
		/// this item's own path matched.
		/// </summary>
		public void UpdateFolderPath(string oldPath, string newPath) {
			var q = FolderText;
			if (q.StartsWith(oldPath)) {
				q = newPath + q.Substring(oldPath.Length);
				FolderText = q;

				foreach (var c in ChildItems) {
					c.UpdateFolderPath(oldPath, newPath);
				}
			}
		}

		[XmlIgnore]
		[LDisplayName("$attrFolder")]
		[LDescription("$attrFolderDescription")]
		public string FolderText {
			get => ExchangeFolder.Path.ToPath('\\');
			set {
				// Either separator is accepted: backslashes are turned into slashes before parsing
				// on '/'.
				ExchangeFolder.Path.FromPath(value.Replace('\\', '/'), '/');
				if (IsCommon || IsInCommonFolder()) {
					// Only a root records the Folder option; its Init then rewrites the children's
					// paths from it.
					if(ParentSyncItem == null) {
						SetOptionValue("Folder", ExchangeFolder.Path.ToPath('\\'));
					}
				}
			}
		}

		[LDisplayName("$attrSyncBeginTime")]
		[LDescription("$attrSyncBeginTimeDescription")]
		[Browsable(false), XmlIgnore]
		public DateTime SyncBeginTime {
			get {
				var option = GetOption("SyncBeginTime");
				// The stored string is parsed and converted to UTC, then relabelled Local without
				// shifting the clock value.
				return option != null ? DateTime.SpecifyKind(DTUtils.parseDateTime(option.Value).ToUniversalTime(), DateTimeKind.Local) : _syncBeginTime; 
			}
			set {
				if (IsCommon || IsInCommonFolder()) {
					SetOptionValue("SyncBeginTime", GlobalOptions.MakeIsoDateTime(value));
				}

				_syncBeginTime = value;
			}
		}


		/// <summary>
		/// Default used when no SyncBeginTime option exists: 1900-01-01, Local.
		/// </summary>
		DateTime _syncBeginTime = DateTime.SpecifyKind(new DateTime(1900, 1, 1), DateTimeKind.Local);

		[Browsable(false)]
		[LDisplayName("$attrTriggerItems")]
		[LDescription("$attrTriggerItemsDescription")]
		public string TriggerItems {
			set {
				if (IsCommon || IsInCommonFolder()) {
					SetOptionValue("TriggerItems", value);
				}

				_triggerItems = value;
			}

			get {
				var option = GetOption("TriggerItems");
				return option != null ? option.Value : _triggerItems; 
			}
		}

		string _triggerItems = "";

		[Browsable(false)]
		[LDisplayName("$attrTriggerId")]
		[LDescription("$attrTriggerIdDescription")]
		public string TriggerId {
			get {
				return GetFollowScope();
			}
		}

		[Browsable(false)]
		[XmlElement("ChildItems")]
		public SyncItemSettingsList ChildItems { get; set; }

		/// <summary>
		/// Init reruns over the whole subtree so the new child receives its links.
		/// </summary>
		public void AddSyncItem(SyncItemSetting sis) {
			ChildItems.Add(sis);
			Init();
		}

		/// <summary>
		/// Needs UserSyncSettings and its ExchangeSugarSyncSettings set. Returns null, with a debug
		/// log, when no template has this id.
		/// </summary>
		public ExchangeSyncTemplate GetTemplate() {
			var temp =
				UserSyncSettings.ExchangeSugarSyncSettings.ExchangeSyncTemplatesInfo.FindTemplate(TemplateId);
			if (temp == null) {
				log.Debug("Template not found: " + TemplateId);
			}

			return temp;
		}

		public ExchangeSyncDirection SyncDirection {
			get {
				var t1 = GetTemplate();
				return t1 != null ? t1.SyncDirection : ExchangeSyncDirection.Undefined;
			}
		}

		[Browsable(false), XmlIgnore]
		public UserSyncSettings UserSyncSettings { get; set; }

		[Browsable(false), XmlIgnore]
		public Folder ResolvedFolder { get; set; }

		public virtual void ResolveFolder() {
			CrmBackendFactory.Factory.ResolveExchangeFolder(this);
		}


		[Editor(typeof(SyncItemTaskOptionUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LDisplayName("$syncItemOptions")]
		[TypeConverter(typeof(SyncItemOptionValueListPropertyGridAdapterConverter))]
		public SyncItemOptionValueList OptionValues { get; set; }

		/// <summary>
		/// Scope plus '::' plus TemplateId; used as the per-user history key.
		/// </summary>
		public string MakeSynchFullName() {
			return GetScope() + "::" + TemplateId;
		}


		/// <summary>
		/// Items in a shared folder keep no per-user history. Others have the last-update time for
		/// their full name set to DateTime.MinValue.
		/// </summary>
		public void ResetLastModificationTime() {
			if(!IsInCommonFolder()) {
				var ha = PerUserHistoryAdapter.InitHistoryAdapter(this.UserSyncSettings);
				if (ha != null) {
					ha.SetLastUpdate(DateTime.MinValue, MakeSynchFullName());
					ha.Finish();
				}
			}
		}

		/// <summary>
		/// Items inside a shared folder use that folder's Id. Shared items inherited by a user walk
		/// up to the nearest item carrying CommonSyncSettings. Anything else gets an empty prefix.
		/// For example, Id 'Team' gives 'Team.'.
		/// </summary>
		public string GetCommonPrefixId() {
			var commonPrefix = string.Empty;
			if (IsInCommonFolder()) {
				commonPrefix = ((CommonSyncSettings)UserSyncSettings).Id + ".";
			} else if (IsCommon) {
				var x = this;
				while (x.CommonSyncSettings == null && x.ParentSyncItem != null) {
					x = x.ParentSyncItem;
				}

				if (x.CommonSyncSettings != null) {
					commonPrefix = x.CommonSyncSettings.Id + ".";
				}
			}

			return commonPrefix;
		}

		/// <summary>
		/// Lookup order is the prefixed global key, then the unprefixed global key, then the item's
		/// own OptionValues by bare id. For example, prefix 'Team.', chain 'A.B' and id 'Enabled'
		/// try 'Team.A.B.Enabled', then 'A.B.Enabled', then 'Enabled'. Without UserSyncSettings
		/// only local values are searched.
		/// </summary>
		public SyncItemOptionValue GetOption(string id) {
			if (UserSyncSettings != null) {
				SyncItemOptionValue ret = null;				

				var commonPrefix = GetCommonPrefixId();

				if (!string.IsNullOrEmpty(commonPrefix)) {
					ret = UserSyncSettings.ExchangeSugarSyncSettings.OptionValues
						.GetOptionValueById(commonPrefix + GetFullTemplateId() + "." + id, false);
				}

				if (ret == null) {
					ret = UserSyncSettings.ExchangeSugarSyncSettings.OptionValues
						.GetOptionValueById(GetFullTemplateId() + "." + id, false);
				}

				if (ret != null)
					return ret;
			}

			foreach (var v in OptionValues) {
				if (v.Id == id)
					return v;
			}

			return null;
		}

		public void SetOptionValue(string id, string value) {
			// Shared context creates the global key if it is missing. With an empty prefix, this
			// key equals the unprefixed one GetOption tries second.
			if (IsInCommonFolder() || IsCommon) {
				var commonPrefix = GetCommonPrefixId();

				var ret = UserSyncSettings.ExchangeSugarSyncSettings.OptionValues
					.GetOptionValueById(commonPrefix + GetFullTemplateId() + "." + id, true);

				ret.Value = value;
			} else {
				var ov = OptionValues.GetOptionValueById(id, true);
				ov.Value = value;
			}
		}

		/// <summary>
		/// Starts with the template's own options, then walks the Base chain adding only ids not
		/// yet present, so nearer templates win. The walk stops with a debug log at a base that
		/// cannot be found.
		/// </summary>
		public ExchangeSyncTemplateOptionsList GetResolvedOptionsList() {
			var t1 = GetTemplate();
			var ol = new ExchangeSyncTemplateOptionsList();

			if (t1 == null) {
				return ol;
			}

			ol.AddRange(t1.Options);

			while (!string.IsNullOrEmpty(t1.Base)) {
				var bi = t1.Base;
				t1 = UserSyncSettings.ExchangeSugarSyncSettings.ExchangeSyncTemplatesInfo.FindTemplate(bi);
				if (t1 == null) {
					log.Debug("WARNING: Base template not found: " + bi);
					break;
				}

				foreach (var o in t1.Options) {
					if (!ol.HasOption(o.Id)) {
						ol.Add(o);
					}
				}
			}
			return ol;
		}


		/// <summary>
		/// get resolved option set
		/// </summary>
		public SyncItemOptionValueList GetResolvedOptionValues() {
			var ret = new SyncItemOptionValueList();
			foreach (var op in GetResolvedOptionsList()) {
				var id = op.Id;
				var v = op.DefaultValue;
				var c = "";
				// A value found by GetOption overrides the template default and also supplies the
				// comment.
				var ov = GetOption(id);
				if (ov != null) {
					v = ov.Value;
					c = ov.Comment;
				}

				ret.Add(new SyncItemOptionValue {Id = id, Value = v, Comment = c});
			}
			return ret;
		}


		public override string ToString() => Name + " " + Comment + " " + SyncDirection;


		/// <summary>
		/// A root gives '&lt;exchangeUser&gt;:&lt;sugarUser&gt;:&lt;folder&gt;:/&lt;id&gt;', and a
		/// child appends '/&lt;id&gt;' to its parent's scope. The template's scope id replaces
		/// TemplateId when set. For example, 'u1:s1:Inbox:/C' with child 'u1:s1:Inbox:/C/D'.
		/// </summary>
		public string GetScope() {
			string scope;

			// if we have no parent, then we are the item inside user folder, use user, mailbox, follow link for scope
			if (ParentSyncItem == null)
				scope = UserSyncSettings.GetScope() + ":" +
						ExchangeFolder.Path.ToPath('\\') + ":";
			else
				scope = ParentSyncItem.GetScope();

			var id = TemplateId;
			// if we use base, then use it for scope
			var t = GetTemplate();
			if (t != null && !string.IsNullOrEmpty(t.ScopeId))
				id = t.GetScopeId();
			return scope + "/" + id;
		}


		/// <summary>
		/// Unlike GetScope, this holds no user ids, so the same item matches across users. For
		/// example, root 'Inbox:C' and child 'Inbox:C/D'.
		/// </summary>
		public string GetFollowScope() {
			// if we have no parent, then we are the item inside user folder, use user, mailbox, follow link for scope

			if (ParentSyncItem == null)
				return ExchangeFolder.Path.ToPath('\\') + ":" + TemplateId;
			else
				return ParentSyncItem.GetFollowScope() + "/" + TemplateId;
		}

		/// <summary>
		/// Depth-first search; the first match wins.
		/// </summary>
		public SyncItemSetting FindByFollowScope(string followPath) {
			if (followPath == GetFollowScope()) {
				return this;
			}

			SyncItemSetting r = null;

			foreach (var c in ChildItems) {
				r = c.FindByFollowScope(followPath);
				if (r != null)
					break;
			}

			return r;
		}

		public SyncItemSetting FindByScope(string followPath) {
			var s = GetScope();

			if (followPath == s) {
				return this;
			}

			// Subtrees whose scope is not a prefix of the target are skipped.
			if (!followPath.StartsWith(s))
				return null;

			SyncItemSetting r = null;

			foreach (var c in ChildItems) {
				r = c.FindByScope(followPath);
				if (r != null)
					break;
			}

			return r;
		}

		/// <summary>
		/// True when the owning settings object is actually a CommonSyncSettings, that is, a shared
		/// settings file.
		/// </summary>
		public bool IsInCommonFolder() {
			return UserSyncSettings is CommonSyncSettings;
		}

		/// <summary>
		/// TreeItemImpl derived methods
		/// </summary>

		public override string GetNodeCell(TreeNodeCells cell) {
			if (cell == TreeNodeCells.First) {
				if (IsInCommonFolder())
					return ExchangeFolder.Path.ToPath('\\') + ":" + TemplateId;
				else
					return Loc.S(Name);
			} else {
				if (IsInCommonFolder()) {
					return Loc.S(Name);
				} else if(ResolvedFolder != null) {
					return Loc.S(Comment);
				} else {
					return Loc.S("$errorResolvingSyncItemFolder");
				}
			}
		}

		/// <summary>
		/// Picks one of three icon pairs: disabled, shared or user. Within each pair the choice
		/// depends on Undefined or S2E, and any other direction falls through to 6.
		/// </summary>
		public int GetSyncItemIconIndex() {
			if (!Enabled) {
				if (SyncDirection == ExchangeSyncDirection.Undefined)
					return 24;
				else if (SyncDirection == ExchangeSyncDirection.S2E)
					return 25;
			} else if (IsInCommonFolder() || IsCommon) {
				if (SyncDirection == ExchangeSyncDirection.Undefined)
					return 17;
				else if (SyncDirection == ExchangeSyncDirection.S2E)
					return 18;
			} else {
				if (SyncDirection == ExchangeSyncDirection.Undefined)
					return 13;
				else if (SyncDirection == ExchangeSyncDirection.S2E)
					return 14;
			}

			return 6;
		}

		public override int GetIconIndex() {
			return GetSyncItemIconIndex();
		}

		public override int GetChildrenCount() {
			return ChildItems.Count;
		}


		public override TreeItemImpl GetChildAt(int index) {
			return ChildItems[index];
		}

		/// <summary>
		/// Items inherited from shared settings cannot be removed.
		/// </summary>
		public override bool CanRemove => !IsCommon;

		/// <summary>
		/// After detaching from the parent or the user's top-level list, every global option keyed
		/// under this item's template chain is dropped.
		/// </summary>
		public override void RemoveTreeItem() {
			if (ParentSyncItem != null) {
				ParentSyncItem.ChildItems.Remove(this);
			} else {
				UserSyncSettings.SyncItemSettings.Remove(this);
			}

			UserSyncSettings.ExchangeSugarSyncSettings.OptionValues.RemoveByPrefix(GetFullTemplateId() + ".");
		}
	}

}
