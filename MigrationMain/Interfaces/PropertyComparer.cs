using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace MigrationMain.Interfaces
{
    /// <summary>
    /// Compares two items by one property in the given direction; null values sort first when
    /// ascending.
    /// </summary>
    public class PropertyComparer<T> : IComparer<T>
    {
        private readonly PropertyDescriptor propertyDescriptor;
        private readonly ListSortDirection listSortDirection;

        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            propertyDescriptor = property;
            listSortDirection = direction;
        }

        public int Compare(T x, T y)
        {
            int result = Comparer.Default.Compare(propertyDescriptor.GetValue(x), propertyDescriptor.GetValue(y));
            return listSortDirection == ListSortDirection.Ascending ? result : -result;
        }
    }
}
