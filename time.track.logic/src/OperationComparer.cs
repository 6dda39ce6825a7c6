/*
 * Compares two CoreOperations objects by OperationTime for non-generic sorts such as
 * ArrayList.Sort, and flips the order unless the direction is Asc.
 */
using System.Collections;

namespace time.track.logic
{
    /// <summary>
    /// Orders CoreOperations by OperationTime.
    /// </summary>
    public class OperationComparer : IComparer
    {
        private readonly SortDirection _direction;

        public OperationComparer(SortDirection direction)
        {
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            int result = ((CoreOperations)x).OperationTime.CompareTo(((CoreOperations)y).OperationTime);
            // Any direction other than Asc negates the result, which gives descending order.
            return _direction == SortDirection.Asc ? result : -result;
        }
    }
}
