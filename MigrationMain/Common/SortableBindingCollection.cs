/*
 * Wraps items in a BindingList that supports multi-column sorting for data binding. Single-column
 * sorts from the base class and direct calls both end in ApplySort. ApplySort turns each sort
 * description into a PropertyComparer and sorts the underlying list in place, trying each property
 * in turn. The last descriptions are kept so ForcedSort can reapply them, and every sort raises a
 * Reset change so bound controls refresh.
 */
using MigrationMain.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MigrationMain.Common
{
    public class SortableBindingCollection<T> : BindingList<T>, IBindingListView
    {
        #region Constructors
        /// <summary>
        /// Both constructors give the base a List&lt;T&gt;, which ApplySort relies on when it casts
        /// Items; the second copies the sequence into that new list.
        /// </summary>
        public SortableBindingCollection() : base(new List<T>()) { }
        public SortableBindingCollection(IEnumerable<T> enumeration) : base(new List<T>(enumeration)) { }
        #endregion

        public PropertyDescriptorCollection GetProperties => TypeDescriptor.GetProperties(typeof(T));
        public string Filter { get; set; }
        public ListSortDescriptionCollection SortDescriptions => sortDescriptions;

        #region IBindingListView
        public bool SupportsAdvancedSorting => true;
        public bool SupportsFiltering => false;
        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => isSorted;
        protected override PropertyDescriptor SortPropertyCore => propertyDescriptor;
        protected override ListSortDirection SortDirectionCore => listSortDirection;

        /// <summary>
        /// If sorts is null, the stored comparers stay as they were and nothing is reordered, but
        /// the list is still marked sorted and a Reset is raised.
        /// </summary>
        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            List<T> itemsList = Items as List<T>;
            if (itemsList is object)
            {
                if (sorts is object)
                {
                    sortDescriptions = sorts;
                    comparers = new List<PropertyComparer<T>>();
                    foreach (ListSortDescription sort in sorts)
                    {
                        comparers.Add(new PropertyComparer<T>(sort.PropertyDescriptor, sort.SortDirection));
                    }
                    itemsList.Sort(CompareValuesByProperties);
                }
                isSorted = true;
            }
            else
            {
                isSorted = false;
            }
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Reapplies the last stored descriptions, for example after items change; before any sort
        /// it passes null, so nothing is reordered.
        /// </summary>
        public void ForcedSort()
        {
            ApplySort(SortDescriptions);
        }

        public void RemoveFilter()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Single-column sorts record the property and direction and sort through ApplySort with
        /// that one description.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // These back SortPropertyCore and SortDirectionCore; a direct call to ApplySort leaves
            // them unchanged.
            propertyDescriptor = prop;
            listSortDirection = direction;
            ApplySort(new ListSortDescriptionCollection(new[] { new ListSortDescription(prop, direction) }));
        }
        #endregion

        #region Fields
        private List<PropertyComparer<T>> comparers;
        private bool isSorted;
        private ListSortDirection listSortDirection;
        private PropertyDescriptor propertyDescriptor;
        private ListSortDescriptionCollection sortDescriptions;
        #endregion

        /// <summary>
        /// Returns the first nonzero comparer result. With Name then Age, two items with equal Name
        /// are ordered by Age; 0 means every property matched.
        /// </summary>
        private int CompareValuesByProperties(T x, T y)
        {
            foreach (var comparer in comparers)
            {
                int result = comparer.Compare(x, y);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
