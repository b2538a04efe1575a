// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): search filters, views and result pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class SearchFilter
    {
        /// <summary>
        /// Filters here are evaluated in-process against an object's stored values, whereas the EWS
        /// Managed API only serializes a filter into the request and leaves the matching to the
        /// server.
        /// </summary>
        internal abstract bool Matches(ServiceObject target);

        internal static object Normalize(object value)
        {
            if (value is DateTime) return Store.ToUtc((DateTime)value);
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            if (value is EmailAddress) return ((EmailAddress)value).Address;
            return value;
        }

        /// <summary>Compares a stored value with a filter value; null when they cannot be compared.</summary>
        internal static int? Compare(object stored, object wanted)
        {
            bool binary = stored is byte[] || wanted is byte[];
            stored = Normalize(stored);
            wanted = Normalize(wanted);
            if (stored == null || wanted == null) return null;
            if (binary) return string.CompareOrdinal(stored.ToString(), wanted.ToString());
            if (stored is Enum && wanted is string)
            {
                try { wanted = Enum.Parse(stored.GetType(), (string)wanted, true); }
                catch (ArgumentException) { return null; }
            }
            if (stored is Enum || wanted is Enum)
                return Convert.ToInt64(stored, CultureInfo.InvariantCulture).CompareTo(Convert.ToInt64(wanted, CultureInfo.InvariantCulture));
            if (stored is DateTime)
            {
                DateTime w;
                if (wanted is DateTime) w = (DateTime)wanted;
                else if (!DateTime.TryParse(wanted.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out w)) return null;
                return ((DateTime)stored).CompareTo(Store.ToUtc(w));
            }
            if (stored is bool)
            {
                bool w;
                if (wanted is bool) w = (bool)wanted;
                else if (!bool.TryParse(wanted.ToString(), out w)) return null;
                return ((bool)stored).CompareTo(w);
            }
            if (IsNumber(stored))
            {
                double w;
                if (!double.TryParse(Convert.ToString(wanted, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out w)) return null;
                return Convert.ToDouble(stored, CultureInfo.InvariantCulture).CompareTo(w);
            }
            return string.Compare(stored.ToString(), Convert.ToString(wanted, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        static bool IsNumber(object o) { return o is int || o is long || o is double || o is short || o is float || o is decimal; }

        /// <summary>The single values of a property: each entry of a multi-valued one.</summary>
        internal static IEnumerable<object> Values(object value)
        {
            if (value == null) yield break;
            if (value is string || value is byte[] || !(value is IEnumerable)) { yield return value; yield break; }
            foreach (var v in (IEnumerable)value) yield return v;
        }

        public abstract class PropertyBasedFilter : SearchFilter
        {
            protected PropertyBasedFilter() { }
            protected PropertyBasedFilter(PropertyDefinitionBase propertyDefinition) { PropertyDefinition = propertyDefinition; }

            public PropertyDefinitionBase PropertyDefinition { get; set; }
        }

        public abstract class RelationalFilter : PropertyBasedFilter
        {
            protected RelationalFilter() { }
            protected RelationalFilter(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition) { Value = value; }

            public object Value { get; set; }
            internal abstract bool Accept(int comparison);
            internal virtual bool AcceptMissing { get { return false; } }

            internal override bool Matches(ServiceObject target)
            {
                var values = Values(target.ValueOf(PropertyDefinition)).ToList();
                if (values.Count == 0) return AcceptMissing;
                foreach (var v in values)
                {
                    var c = Compare(v, Value);
                    if (c.HasValue && Accept(c.Value)) return true;
                }
                return false;
            }

            public override string ToString() { return GetType().Name + "(" + PropertyDefinition + ", " + Value + ")"; }
        }

        public sealed class IsEqualTo : RelationalFilter
        {
            public IsEqualTo() { }
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Accept(int c) { return c == 0; }
        }

        public sealed class IsNotEqualTo : RelationalFilter
        {
            public IsNotEqualTo() { }
            public IsNotEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Accept(int c) { return c != 0; }
            internal override bool AcceptMissing { get { return true; } }
        }

        public sealed class IsGreaterThan : RelationalFilter
        {
            public IsGreaterThan() { }
            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Accept(int c) { return c > 0; }
        }

        public sealed class IsGreaterThanOrEqualTo : RelationalFilter
        {
            public IsGreaterThanOrEqualTo() { }
            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Accept(int c) { return c >= 0; }
        }

        public sealed class IsLessThan : RelationalFilter
        {
            public IsLessThan() { }
            public IsLessThan(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Accept(int c) { return c < 0; }
        }

        public sealed class IsLessThanOrEqualTo : RelationalFilter
        {
            public IsLessThanOrEqualTo() { }
            public IsLessThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Accept(int c) { return c <= 0; }
        }

        public sealed class ContainsSubstring : PropertyBasedFilter
        {
            public ContainsSubstring() { ContainmentMode = ContainmentMode.Substring; ComparisonMode = ComparisonMode.IgnoreCase; }
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value)
                : this(propertyDefinition, value, ContainmentMode.Substring, ComparisonMode.IgnoreCase) { }
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value, ContainmentMode containmentMode, ComparisonMode comparisonMode)
                : base(propertyDefinition)
            {
                Value = value;
                ContainmentMode = containmentMode;
                ComparisonMode = comparisonMode;
            }

            public string Value { get; set; }
            public ContainmentMode ContainmentMode { get; set; }
            public ComparisonMode ComparisonMode { get; set; }

            internal override bool Matches(ServiceObject target)
            {
                var cmp = ComparisonMode == ComparisonMode.Exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                string wanted = Value ?? "";
                foreach (var v in Values(target.ValueOf(PropertyDefinition)))
                {
                    string s = Convert.ToString(Normalize(v), CultureInfo.InvariantCulture) ?? "";
                    switch (ContainmentMode)
                    {
                        case ContainmentMode.FullString: if (string.Equals(s, wanted, cmp)) return true; break;
                        case ContainmentMode.Prefixed: if (s.StartsWith(wanted, cmp)) return true; break;
                        case ContainmentMode.PrefixOnWords:
                            if (s.Split(' ', '\t', '-', '.', '@').Any(w => w.StartsWith(wanted, cmp))) return true;
                            break;
                        default: if (s.IndexOf(wanted, cmp) >= 0) return true; break;
                    }
                }
                return false;
            }

            public override string ToString() { return "ContainsSubstring(" + PropertyDefinition + ", " + Value + ")"; }
        }

        public sealed class Exists : PropertyBasedFilter
        {
            public Exists() { }
            public Exists(PropertyDefinitionBase propertyDefinition) : base(propertyDefinition) { }
            internal override bool Matches(ServiceObject target) { return target.ValueOf(PropertyDefinition) != null; }
            public override string ToString() { return "Exists(" + PropertyDefinition + ")"; }
        }

        public sealed class Not : SearchFilter
        {
            public Not() { }
            public Not(SearchFilter searchFilter) { SearchFilter = searchFilter; }

            public SearchFilter SearchFilter { get; set; }
            internal override bool Matches(ServiceObject target) { return !SearchFilter.Matches(target); }
            public override string ToString() { return "Not(" + SearchFilter + ")"; }
        }

        public sealed class SearchFilterCollection : SearchFilter, IEnumerable<SearchFilter>
        {
            readonly List<SearchFilter> filters = new List<SearchFilter>();

            public SearchFilterCollection() : this(LogicalOperator.And) { }
            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
                : this(logicalOperator, (IEnumerable<SearchFilter>)searchFilters) { }
            public SearchFilterCollection(LogicalOperator logicalOperator, IEnumerable<SearchFilter> searchFilters)
            {
                LogicalOperator = logicalOperator;
                filters.AddRange(searchFilters);
            }

            public LogicalOperator LogicalOperator { get; set; }
            public int Count { get { return filters.Count; } }
            public SearchFilter this[int index] { get { return filters[index]; } }
            public void Add(SearchFilter searchFilter) { filters.Add(searchFilter); }
            public void AddRange(IEnumerable<SearchFilter> searchFilters) { filters.AddRange(searchFilters); }
            public void Clear() { filters.Clear(); }
            public bool Remove(SearchFilter searchFilter) { return filters.Remove(searchFilter); }
            public IEnumerator<SearchFilter> GetEnumerator() { return filters.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

            internal override bool Matches(ServiceObject target)
            {
                return LogicalOperator == LogicalOperator.And ? filters.All(f => f.Matches(target)) : filters.Any(f => f.Matches(target));
            }

            public override string ToString() { return LogicalOperator + "(" + string.Join(", ", filters) + ")"; }
        }
    }

    public sealed class OrderByCollection : IEnumerable<KeyValuePair<PropertyDefinitionBase, SortDirection>>
    {
        readonly List<KeyValuePair<PropertyDefinitionBase, SortDirection>> entries = new List<KeyValuePair<PropertyDefinitionBase, SortDirection>>();

        public int Count { get { return entries.Count; } }
        public void Add(PropertyDefinitionBase propertyDefinition, SortDirection sortDirection)
        {
            // Adding a property that is already in the collection appends a second entry in this
            // stub, unlike the EWS Managed API, which throws a ServiceLocalException for a
            // duplicate.
            entries.Add(new KeyValuePair<PropertyDefinitionBase, SortDirection>(propertyDefinition, sortDirection));
        }
        public void Clear() { entries.Clear(); }
        public IEnumerator<KeyValuePair<PropertyDefinitionBase, SortDirection>> GetEnumerator() { return entries.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class ViewBase
    {
        public PropertySet PropertySet { get; set; }
    }

    public abstract class PagedView : ViewBase
    {
        protected PagedView(int pageSize, int offset, OffsetBasePoint offsetBasePoint)
        {
            if (pageSize <= 0) throw new ArgumentException("The page size must be positive.", "pageSize");
            PageSize = pageSize;
            Offset = offset;
            OffsetBasePoint = offsetBasePoint;
        }

        /// <summary>
        /// These setters accept any value, and the constructor rejects only a non-positive page
        /// size, not a negative offset; the EWS Managed API throws an ArgumentException from these
        /// setters for a page size below one or a negative offset.
        /// </summary>
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public OffsetBasePoint OffsetBasePoint { get; set; }

        /// <summary>Takes the page of the view from the ordered list.</summary>
        internal List<T> Take<T>(List<T> all, out bool more, out int? nextOffset)
        {
            int start = OffsetBasePoint == OffsetBasePoint.Beginning ? Offset : Math.Max(0, all.Count - Offset - PageSize);
            start = Math.Max(0, Math.Min(start, all.Count));
            var page = all.Skip(start).Take(PageSize).ToList();
            more = OffsetBasePoint == OffsetBasePoint.Beginning ? start + page.Count < all.Count : start > 0;
            nextOffset = more ? Offset + page.Count : (int?)null;
            return page;
        }

        internal static List<T> Sort<T>(IEnumerable<T> objects, IEnumerable<KeyValuePair<PropertyDefinitionBase, SortDirection>> orderBy, Func<T, object> defaultKey)
            where T : ServiceObject
        {
            var list = objects.ToList();
            var keys = orderBy.ToList();
            Comparison<T> compare = (a, b) =>
            {
                foreach (var k in keys)
                {
                    int c = CompareValues(a.ValueOf(k.Key), b.ValueOf(k.Key));
                    if (c != 0) return k.Value == SortDirection.Descending ? -c : c;
                }
                int d = CompareValues(defaultKey(a), defaultKey(b));
                return d != 0 ? d : string.CompareOrdinal(a.ObjectUniqueId, b.ObjectUniqueId);
            };
            list.Sort(compare);
            return list;
        }

        static int CompareValues(object a, object b)
        {
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            return SearchFilter.Compare(a, b) ?? 0;
        }
    }

    public sealed class ItemView : PagedView
    {
        public ItemView(int pageSize) : this(pageSize, 0) { }
        public ItemView(int pageSize, int offset) : this(pageSize, offset, OffsetBasePoint.Beginning) { }
        public ItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint) : base(pageSize, offset, offsetBasePoint)
        {
            OrderBy = new OrderByCollection();
        }

        public OrderByCollection OrderBy { get; private set; }
        public ItemTraversal Traversal { get; set; }

        internal FindItemsResults<Item> Page(IEnumerable<Item> items)
        {
            var all = Sort(items, OrderBy, i => i.GetRaw(ItemSchema.DateTimeCreated));
            bool more;
            int? next;
            var page = Take(all, out more, out next);
            return new FindItemsResults<Item>(page, all.Count, more, next);
        }
    }

    public sealed class FolderView : PagedView
    {
        public FolderView(int pageSize) : this(pageSize, 0) { }
        public FolderView(int pageSize, int offset) : this(pageSize, offset, OffsetBasePoint.Beginning) { }
        public FolderView(int pageSize, int offset, OffsetBasePoint offsetBasePoint) : base(pageSize, offset, offsetBasePoint) { }

        public FolderTraversal Traversal { get; set; }

        internal FindFoldersResults Page(IEnumerable<Folder> folders)
        {
            var all = Sort(folders, Enumerable.Empty<KeyValuePair<PropertyDefinitionBase, SortDirection>>(), f => f.DisplayName);
            bool more;
            int? next;
            var page = Take(all, out more, out next);
            return new FindFoldersResults(page, all.Count, more, next);
        }
    }

    public sealed class CalendarView : ViewBase
    {
        public CalendarView(DateTime startDate, DateTime endDate) { StartDate = startDate; EndDate = endDate; }
        public CalendarView(DateTime startDate, DateTime endDate, int maxItemsReturned) : this(startDate, endDate) { MaxItemsReturned = maxItemsReturned; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int? MaxItemsReturned { get; set; }
        public ItemTraversal Traversal { get; set; }
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(IList<TItem> items, int totalCount, bool moreAvailable, int? nextPageOffset)
        {
            Items = new Collection<TItem>(items);
            TotalCount = totalCount;
            MoreAvailable = moreAvailable;
            NextPageOffset = nextPageOffset;
        }

        public Collection<TItem> Items { get; private set; }
        public int TotalCount { get; private set; }
        public bool MoreAvailable { get; private set; }
        public int? NextPageOffset { get; private set; }
        public IEnumerator<TItem> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(IList<Folder> folders, int totalCount, bool moreAvailable, int? nextPageOffset)
        {
            Folders = new Collection<Folder>(folders);
            TotalCount = totalCount;
            MoreAvailable = moreAvailable;
            NextPageOffset = nextPageOffset;
        }

        public Collection<Folder> Folders { get; private set; }
        public int TotalCount { get; private set; }
        public bool MoreAvailable { get; private set; }
        public int? NextPageOffset { get; private set; }
        public IEnumerator<Folder> GetEnumerator() { return Folders.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
