/*
 * Holds the index range of history entries the tool reports for one day.
 */
using System;

namespace DordeRo.ToolInterface
{
    public class DateInformation
    {
        public DateInformation(DateTime date, uint indexLow, uint indexHigh)
        {
            Date = date;
            // Computed once, so later changes to IndexHigh do not update it. Equal indexes such as
            // 10 and 10 mean no entries.
            HasAnyEntries = indexHigh > indexLow;
            IndexLow = indexLow;
            IndexHigh = indexHigh;
        }

        public DateTime Date { get; }
        public bool HasAnyEntries { get; }
        public uint IndexLow { get; }
        public uint IndexHigh { get; internal set; }
    }
}
