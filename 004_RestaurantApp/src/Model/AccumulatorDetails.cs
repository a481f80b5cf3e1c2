/*
 * Totals for an accumulator in a store: its lines, each wrapping a table request line, and a
 * derived item count.
 */
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    public class AccumulatorDetails
    {
        public int Accumulator { get; set; }

        public long StoreID { get; set; }

        public long? WinRestProcessID { get; set; }

        public List<AccumulatorDetailsLine> Lines { get; set; }

        public double Total { get; set; }

        /// <summary>
        /// Counts only lines whose request line has no parentId, so top-level lines of 2 and 3 plus
        /// a child line of 1 give 5. A null Lines gives 0, and a null RequestLine throws.
        /// </summary>
        public double Quantity { get { if (Lines == null) return 0; return Lines.Where(query => !query.RequestLine.parentId.HasValue).Sum(query => query.RequestLine.Quantity); } }
    }

    public class AccumulatorDetailsLine
    {
        public TableDetailsLine RequestLine { get; set; }

        public long? ProductID { get; set; }

        public string ProductName { get; set; }
    }
}
