using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MAMPCore.Helpers
{
    /// <summary>
    /// A binding list that the grids can sort by a column's property.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private ListSortDirection sortDirection;
        private PropertyDescriptor sortProperty;

        public SortableBindingList()
        {
        }

        public SortableBindingList(IList<T> list) : base(list)
        {
        }

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => isSorted;
        protected override ListSortDirection SortDirectionCore => sortDirection;
        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // Property values are compared with the default comparer, so a column whose values
            // don't implement IComparable throws when sorted. Ties keep their previous order
            // because OrderBy is stable.
            var sorted = direction == ListSortDirection.Ascending
                ? Items.OrderBy(i => prop.GetValue(i)).ToList()
                : Items.OrderByDescending(i => prop.GetValue(i)).ToList();
            // Writing to Items bypasses the per-item change events; the grid is refreshed once by
            // the Reset below.
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }
            sortProperty = prop;
            sortDirection = direction;
            isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// The items keep their sorted order; only the sort state is cleared.
        /// </summary>
        protected override void RemoveSortCore()
        {
            isSorted = false;
            sortProperty = null;
        }
    }
}
