using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VALRABEX.Sync.Journal
{
    /// <summary>
    /// Compares two items by one property through Comparer&lt;PropertyType&gt;.Default; the
    /// descriptor and direction can be changed between sorts.
    /// </summary>
    public class PropertyComparer<T> : IComparer<T>
    {
        private readonly IComparer comparer;
        private PropertyDescriptor propertyDescriptor;

        /// <summary>
        /// The sort direction multiplier.
        /// </summary>
        private int reverse;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyComparer&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="direction">The direction.</param>
        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            propertyDescriptor = property;
            // The property type is known only at run time, so the matching Comparer<>.Default is
            // fetched by reflection.
            var comparerForPropertyType = typeof (Comparer<>).MakeGenericType(property.PropertyType);
            comparer = (IComparer) comparerForPropertyType.InvokeMember(
                "Default",
                BindingFlags.GetProperty | BindingFlags.Static | BindingFlags.Public,
                null,
                null,
                null);
            SetListSortDirection(direction);
        }

        #region IComparer<T> Members

        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public int Compare(T x, T y)
        {
            // reverse is 1 or -1, so a descending sort just negates the ascending result.
            return reverse*
                   comparer.Compare(propertyDescriptor.GetValue(x), propertyDescriptor.GetValue(y));
        }

        #endregion

        /// <summary>
        /// Sets the property descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        private void SetPropertyDescriptor(PropertyDescriptor descriptor)
        {
            propertyDescriptor = descriptor;
        }

        /// <summary>
        /// Sets the list sort direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        private void SetListSortDirection(ListSortDirection direction)
        {
            reverse = direction == ListSortDirection.Ascending ? 1 : -1;
        }

        /// <summary>
        /// Sets the property and direction.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="direction">The direction.</param>
        public void SetPropertyAndDirection(PropertyDescriptor descriptor, ListSortDirection direction)
        {
            SetPropertyDescriptor(descriptor);
            SetListSortDirection(direction);
        }
    }

    /// <summary>
    /// Items holds the visible items; while a filter is set, unfilteredListValue holds every item,
    /// including those filtered out.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>, IBindingListView
    {
        /// <summary>
        /// Cached per property type, not per property: two string columns share one comparer,
        /// re-pointed by SetPropertyAndDirection before each sort.
        /// </summary>
        private readonly Dictionary<Type, PropertyComparer<T>> comparers;
        private List<T> unfilteredListValue = new List<T>();
        private bool isSorted;
        private ListSortDirection listSortDirection;
        private PropertyDescriptor propertyDescriptor;
        private PropertyDescriptor filterPropertyDesc;
        private object filterCompareValue;
        private List<PropertyDescriptor> filterPropertyDescList;
        private List<object> filterCompareValueList;

        /// <summary>
        /// Initializes a new instance of the <see cref="SortableBindingList&lt;T&gt;"/> class.
        /// </summary>
        public SortableBindingList()
            : base(new List<T>())
        {
            comparers = new Dictionary<Type, PropertyComparer<T>>();
            // Both constructors subscribe this handler.
            ListChanged += SortableBindingList_ListChanged;

        }

        void SortableBindingList_ListChanged(object sender, ListChangedEventArgs e)
        {
            // While a filter is set, each added item is recorded in the unfiltered list and
            // removed from view if it fails the filter.
            if(e.ListChangedType == ListChangedType.ItemAdded && !string.IsNullOrEmpty(filterValue))
            {
                T added = this[e.NewIndex];
                if (!TestFilter(added, filterPropertyDescList, filterCompareValueList))
                {
                    RemoveAt(e.NewIndex);
                }
                unfilteredListValue.Add(added);
            }
        }

        protected override void RemoveItem(int index)
        {
            // While a filter is set, a removed item also leaves the unfiltered list.
            if (!string.IsNullOrEmpty(filterValue))
                unfilteredListValue.Remove(this[index]);
            base.RemoveItem(index);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SortableBindingList&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="enumeration">The enumeration.</param>
        public SortableBindingList(IEnumerable<T> enumeration)
            : base(new List<T>(enumeration))
        {
            comparers = new Dictionary<Type, PropertyComparer<T>>();
            ListChanged += SortableBindingList_ListChanged;
        }

        /// <summary>
        /// Gets a value indicating whether the list supports sorting.
        /// </summary>
        /// <returns>
        /// Always true.
        /// </returns>
        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the list is sorted.
        /// </summary>
        /// <returns>
        /// true if the list is sorted; otherwise, false.
        /// </returns>
        protected override bool IsSortedCore
        {
            get { return isSorted; }
        }

        /// <summary>
        /// Gets the property descriptor that is used for sorting the list.
        /// </summary>
        /// <returns>
        /// The <see cref="T:System.ComponentModel.PropertyDescriptor"/> that is being used for sorting.
        /// </returns>
        protected override PropertyDescriptor SortPropertyCore
        {
            get { return propertyDescriptor; }
        }

        /// <summary>
        /// Gets the direction the list is sorted.
        /// </summary>
        /// <returns>
        /// One of the <see cref="T:System.ComponentModel.ListSortDirection"/> values.
        /// </returns>
        protected override ListSortDirection SortDirectionCore
        {
            get { return listSortDirection; }
        }

        /// <summary>
        /// Gets a value indicating whether the list supports searching using the <see cref="M:System.ComponentModel.IBindingList.Find(System.ComponentModel.PropertyDescriptor,System.Object)"/> method.
        /// </summary>
        /// <returns>
        /// true if the list supports searching using the <see cref="M:System.ComponentModel.IBindingList.Find(System.ComponentModel.PropertyDescriptor,System.Object)"/> method; otherwise, false.
        /// </returns>
        protected override bool SupportsSearchingCore
        {
            get { return true; }
        }

        /// <summary>
        /// Sorts the items by the given property and direction.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="direction">The direction.</param>
        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            // Both constructors hand the base a List<T>, so this cast holds.
            var itemsList = (List<T>) Items;
            PropertyDescriptor actualProperty = property;

            // Timestamp is a culture-formatted string, so it is sorted by the _Timestamp DateTime
            // instead. The descriptor comes from the first item, so an empty list keeps the string
            // property.
            if (property.Name == "Timestamp" && itemsList != null && itemsList.Count > 0)
            {
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(itemsList[0]);
                PropertyDescriptor actualDescriptor = pdc["_Timestamp"];
                if (actualDescriptor != null)
                    property = actualDescriptor;
            }
            Type propertyType = property.PropertyType;
            PropertyComparer<T> comparer;
            if (!comparers.TryGetValue(propertyType, out comparer))
            {
                comparer = new PropertyComparer<T>(property, direction);
                comparers.Add(propertyType, comparer);
            }

            comparer.SetPropertyAndDirection(property, direction);
            // List.Sort is not stable; rows with equal keys may change order between sorts.
            itemsList.Sort(comparer);
            
            // The original property is reported as the sort property, so a bound grid shows the
            // Timestamp column as sorted.
            propertyDescriptor = actualProperty;
            listSortDirection = direction;
            isSorted = true;

            // A Reset makes bound controls reload every row.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Removes any sort applied using <see cref="M:System.ComponentModel.BindingList`1.ApplySortCore(System.ComponentModel.PropertyDescriptor,System.ComponentModel.ListSortDirection)"/>.
        /// </summary>
        protected override void RemoveSortCore()
        {
            isSorted = false;
            propertyDescriptor = base.SortPropertyCore;
            listSortDirection = base.SortDirectionCore;

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Searches the <see cref="T:System.Collections.Generic.List`1"/> for an item that has the specified property descriptor.
        /// </summary>
        /// <param name="property">The <see cref="T:System.ComponentModel.PropertyDescriptor"/> of the property to search for.</param>
        /// <param name="key">The value of the <paramref name="property"/> parameter to search for.</param>
        /// <returns>
        /// The zero-based index of the item that matches the property descriptor and contains the value specified in the <paramref name="key"/> parameter, if found; otherwise, -1.
        /// </returns>
        protected override int FindCore(PropertyDescriptor property, object key)
        {
            return FindCore(0, property, key);
        }

        /// <summary>
        /// Finds the core.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="property">The property.</param>
        /// <param name="key">The key.</param>
        private int FindCore(int start, PropertyDescriptor property, object key)
        {
            // Searches only the visible items, comparing with Equals on the property value.
            int count = Count;
            for (int i = start; i < count; ++i)
            {
                T item = this[i];
                if (property.GetValue(item).Equals(key))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the unfiltered list.
        /// </summary>
        /// <value>The unfiltered list.</value>
        public List<T> UnfilteredList
        {
            get
            {
                return unfilteredListValue;
            }
        }

        /// <summary>
        /// Applies the sort.
        /// </summary>
        /// <param name="sorts">The sorts.</param>
        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            // Sorting by several columns at once is not supported.
            throw new NotSupportedException();
        }

        private string filterValue;

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public string Filter
        {
            get { return filterValue; }
            set
            {
                // Setting the same value again does nothing.
                if (filterValue != value)
                {
                    // Causes the Filter property to behave as though it were a part of the DataSource.
                    // In this case, since colleciton is the DataSource (and since we're the collection),
                    // we stop firing events here.
                    RaiseListChangedEvents = false;
                    // If we currently have a filter, remove it before trying to apply a new filter.
                    if (!string.IsNullOrEmpty(filterValue))
                    {
                        ClearItems();
                        foreach (T item in unfilteredListValue)
                        {
                            Items.Add(item);
                        }
                    }
                    // Null clears the filter and shows every item again.
                    if (value == null)
                    {
                        // If specified value is null, clear the filter and show all items.
                        ClearItems();
                        foreach (T item in unfilteredListValue)
                        {
                            Items.Add(item);
                        }
                        filterValue = value;
                    }
                    else if (value == "")
                    {
                        filterValue = null;
                    }
                    else if (
                        Regex.Matches(value, @"[?[\w ]+]? ?[=] ?'?[\w|/: ]+'?", RegexOptions.Singleline).Count > 0)
                    {
                        // Otherwise, split the filter into its parts and apply it.
                        if (string.IsNullOrEmpty(filterValue))
                        {
                            // The snapshot is taken only when no filter was active; when one
                            // filter replaces another, the earlier snapshot is kept.
                            unfilteredListValue.Clear();
                            unfilteredListValue.AddRange(Items);
                        }
                        filterValue = value;
                        try
                        {
                            GetFilterMultiParts();
                        }
                        catch (Exception)
                        {
                            DropFailedFilter();
                            throw;
                        }
                        ApplyMultiFilter();
                    }
                    else
                    {
                        DropFailedFilter();
                        throw new ArgumentException("Filter is not in the format: propName = 'value'.");
                    }
                    RaiseListChangedEvents = true;

                    OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                }
            }
        }

        /// <summary>
        /// A filter text that fails leaves no filter set, and bound controls are told of the full list.
        /// </summary>
        private void DropFailedFilter()
        {
            filterValue = null;
            RaiseListChangedEvents = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Gets the filter parts.
        /// </summary>
        public void GetFilterParts()
        {
            // The text is split on '=': brackets around the name and quotes around the value are
            // removed. The name must be a property of T, or ArgumentException is thrown.
            string[] strArr = Filter.Split(new char[] {'='}, StringSplitOptions.RemoveEmptyEntries);
            string propName = strArr[0].Replace("[", "").Replace("]", "").Trim();
            filterPropertyDesc = TypeDescriptor.GetProperties(typeof (T))[propName.ToString()];
            if (filterPropertyDesc != null)
            {
                try
                {
                    TypeConverter conv = TypeDescriptor.GetConverter(filterPropertyDesc.PropertyType);
                    filterCompareValue = conv.ConvertFromString(strArr[1].Replace("'", "").Trim());
                }
                catch (NotSupportedException)
                {
                    throw new ArgumentException("Specified filter value " + filterCompareValue +
                                                " can not be converted from string...Implement a type converter for " +
                                                filterPropertyDesc.PropertyType.ToString());
                }
            }
            else
                throw new ArgumentException("Specified property '" + propName + "' is not found on type " +
                                            typeof (T).Name + ".");
        }

        /// <summary>
        /// Gets the filter multi parts.
        /// </summary>
        public void GetFilterMultiParts()
        {
            filterPropertyDescList = new List<PropertyDescriptor>();
            filterCompareValueList = new List<object>();
            string oldFilter = filterValue;
            // Parts are split on " AND " exactly, uppercase with spaces: "User = 'x' AND Module =
            // 'Mail'" gives two conditions, while " and " does not split.
            string[] strMultiArr = filterValue.Split(new String[] { " AND " }, StringSplitOptions.None);
            for (int iIndex = 0; iIndex < strMultiArr.Length; iIndex++)
            {
                // GetFilterParts reads Filter, so filterValue is switched to each part in turn and
                // restored afterwards.
                filterValue = strMultiArr[iIndex];
                GetFilterParts();
                filterPropertyDescList.Add(filterPropertyDesc);
                filterCompareValueList.Add(filterCompareValue);
            }
            filterValue = oldFilter;
        }

        /// <summary>
        /// Tests the filter.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="propDescList">The prop desc list.</param>
        /// <param name="keys">The keys.</param>
        private bool TestFilter(T element, List<PropertyDescriptor> propDescList, List<object> keys)
        {
            // Every condition must hold. String properties match as case-insensitive substrings,
            // so "mail" matches "Outlook Mail"; other types need Equals.
            var found = true;
            for (int iIndex = 0; iIndex < propDescList.Count; iIndex++)
            {
                PropertyDescriptor pdTemp = propDescList[iIndex];
                object key = keys[iIndex];
                if (pdTemp.PropertyType.Name == "String")
                {
                    if (((pdTemp.GetValue(element) as string) ?? "").IndexOf(key as string,
                        StringComparison.InvariantCultureIgnoreCase) == -1)
                    {
                        found = false;
                        break;
                    }
                }
                else
                {
                    if (!pdTemp.GetValue(element).Equals(key))
                    {
                        found = false;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Finds the multi core.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="propDescList">The prop desc list.</param>
        /// <param name="keys">The keys.</param>
        private int FindMultiCore(int start, List<PropertyDescriptor> propDescList, List<object> keys)
        {
            int count = Count;
            for (int i = start; i < count; ++i)
            {
                T item = this[i];
                if (TestFilter(item, propDescList, keys))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Applies the multi filter.
        /// </summary>
        private void ApplyMultiFilter()
        {
            // Items holds the full list at this point, so every item is tested; each search
            // resumes after the previous match.
            List<T> filteredReults = new List<T>();
            if (filterPropertyDescList.Count > 0)
            {
                int index = -1;
                do
                {
                    index = FindMultiCore(index + 1, filterPropertyDescList, filterCompareValueList);
                    if (index != -1)
                    {
                        filteredReults.Add(this[index]);
                    }
                } while (index != -1);
            }
            // clear the current displayed items...
            ClearItems();
            // Add the new, filtered items.
            if (filteredReults != null && filteredReults.Count > 0)
            {
                foreach (T item in filteredReults)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Removes the filter.
        /// </summary>
        public void RemoveFilter()
        {
            // Setting null restores the full list through the Filter setter.
            if (Filter != null)
                Filter = null;
        }

        /// <summary>
        /// Advanced sorting is not supported.
        /// </summary>
        public ListSortDescriptionCollection SortDescriptions
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Tells the caller whether this supports advanced sorting or not.
        /// </summary>
        public bool SupportsAdvancedSorting
        {
            get { return false; }
        }

        /// <summary>
        /// Tells the caller whether this supports filtering or not.
        /// </summary>
        public bool SupportsFiltering
        {
            get { return true; }
        }
    }
}
