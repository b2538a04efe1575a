// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): ids and the property bag of folders and items.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceId
    {
        public string UniqueId { get; internal set; }
        public string ChangeKey { get; internal set; }

        public override string ToString() { return UniqueId; }

        public override bool Equals(object obj)
        {
            var other = obj as ServiceId;
            return other != null && other.GetType() == GetType() && other.ToString() == ToString();
        }

        public override int GetHashCode() { return (ToString() ?? "").GetHashCode(); }
    }

    public sealed class ItemId : ServiceId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }

        public static implicit operator ItemId(string uniqueId) { return new ItemId(uniqueId); }
    }

    public sealed class FolderId : ServiceId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) { FolderName = folderName; Mailbox = mailbox; }

        public WellKnownFolderName? FolderName { get; private set; }
        public Mailbox Mailbox { get; private set; }

        public static implicit operator FolderId(string uniqueId) { return new FolderId(uniqueId); }
        public static implicit operator FolderId(WellKnownFolderName folderName) { return new FolderId(folderName); }

        public override string ToString()
        {
            if (FolderName.HasValue) return FolderName.Value + (Mailbox == null ? "" : " (" + Mailbox + ")");
            return UniqueId;
        }
    }

    public sealed class Mailbox
    {
        public Mailbox() { }
        public Mailbox(string smtpAddress) { Address = smtpAddress; }
        public Mailbox(string address, string routingType) { Address = address; RoutingType = routingType; }

        public string Address { get; set; }
        public string RoutingType { get; set; }

        public static implicit operator Mailbox(string smtpAddress) { return new Mailbox(smtpAddress); }
        public override string ToString() { return Address; }
    }

    /// <summary>Folders and items: a bag of first-class property values; dates are kept in UTC.</summary>
    public abstract class ServiceObject
    {
        internal readonly Dictionary<PropertyDefinition, object> Bag = new Dictionary<PropertyDefinition, object>();

        public ExchangeService Service { get; internal set; }
        public bool IsNew { get { return ObjectUniqueId == null; } }

        internal abstract string ObjectUniqueId { get; }

        internal object GetRaw(PropertyDefinition definition)
        {
            object v;
            return Bag.TryGetValue(definition, out v) ? v : null;
        }

        internal T Get<T>(PropertyDefinition definition)
        {
            object v = GetRaw(definition);
            if (v == null) return default(T);
            if (v is DateTime) v = Store.ToLocal((DateTime)v);
            return (T)v;
        }

        internal void Set(PropertyDefinition definition, object value)
        {
            if (value == null) { Bag.Remove(definition); return; }
            if (value is DateTime) value = Store.ToUtc((DateTime)value);
            Bag[definition] = value;
        }

        internal T GetOrCreate<T>(PropertyDefinition definition) where T : class, new()
        {
            var v = GetRaw(definition) as T;
            if (v == null) { v = new T(); Bag[definition] = v; }
            return v;
        }

        /// <summary>The value a search filter or a sort compares: dates in UTC, dictionary entries by key.</summary>
        internal virtual object ValueOf(PropertyDefinitionBase definition)
        {
            var pd = definition as PropertyDefinition;
            if (pd != null) return GetRaw(pd);
            var ipd = definition as IndexedPropertyDefinition;
            if (ipd != null)
            {
                var dict = GetRaw(ipd.Dictionary);
                if (dict == null) return null;
                var tryGet = dict.GetType().GetMethod("TryGetValue");
                var args = new object[] { ipd.IndexValue, null };
                if (!(bool)tryGet.Invoke(dict, args)) return null;
                var address = args[1] as EmailAddress;
                return address != null ? address.Address : args[1];
            }
            return null;
        }

        public bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue)
        {
            propertyValue = ValueOf(propertyDefinition);
            if (propertyValue is DateTime) propertyValue = Store.ToLocal((DateTime)propertyValue);
            return propertyValue != null;
        }

        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            object v;
            bool found = TryGetProperty(propertyDefinition, out v) && v is T;
            propertyValue = found ? (T)v : default(T);
            return found;
        }

        public void Load() { Load(PropertySet.FirstClassProperties); }

        /// <summary>Reads the object's current state from the store; every property is always returned.</summary>
        public abstract void Load(PropertySet propertySet);
    }
}
