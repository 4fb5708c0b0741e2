/*
 * Caches cycle records by index and day ranges by date, and asks the tool only on a miss. Each
 * lookup locks just around dictionary access and awaits the device outside the lock, so a slow
 * fetch never blocks other readers of the cache. A fetch that throws stores nothing, so the next
 * call tries again. Clear and ClearDate drop entries so they are read anew.
 */
using System.Collections.Generic;
using MvvmHelpers;
using System.Threading.Tasks;
using System;

namespace DordeRo.ToolInterface
{
    public class CycleDataManager: ObservableObject
    {
        public async Task<CycleData> GetCycleDataAsync(uint index)
        {
            bool foundCached;
            CycleData? cycleData;
            lock (cycleDataDict)
            {
                // A miss leaves the out value null; the miss branch below fills it before the
                // null-forgiving return.
                foundCached = cycleDataDict.TryGetValue(index, out cycleData);
            }
            if (!foundCached)
            {
                // data not in the cache
                cycleData = await RetrieveCycleDataAsync(index);
                // Two callers that miss the same index can both fetch it, and the later store
                // replaces the earlier one. Records with IsValid false are cached as well.
                lock (cycleDataDict)
                {
                    // Update data in the cache
                    cycleDataDict[index] = cycleData;
                }
            }
            return cycleData!;
        }

        public void ClearDate(DateTime date)
        {
            lock (dateDict)
            {
                // Only this date is dropped, so its index range is queried again on the next
                // request.
                dateDict.Remove(date);
            }
        }

        public async Task<DateInformation> GetDateInformationAsync(DateTime date)
        {
            bool foundCached;
            DateInformation? dateInfo;
            lock (dateDict)
            {
                foundCached = dateDict.TryGetValue(date, out dateInfo);
            }
            if (!foundCached)
            {
                dateInfo = await RetrieveDateInformationAsync(date);
                lock (dateDict)
                {
                    dateDict[date] = dateInfo;
                }
            }
            return dateInfo!;
        }

        public void Clear()
        {
            lock (dateDict)
            {
                dateDict.Clear();
            }
            lock (cycleDataDict)
            {
                cycleDataDict.Clear();
            }
        }

        #region Internals
        private async Task<CycleData> RetrieveCycleDataAsync(uint index)
        {
            // The buffer has the fixed size the native call fills. CycleData then parses it and
            // checks the index it repeats.
            var buffer = new byte[InterfaceDll.HISTORY_ENTRY_BUFFER_SIZE];
            await InterfaceDll.GetHistoryRecordByCycleIdxAsync(index, buffer, InterfaceDll.HISTORY_ENTRY_TIMEOUT);
            return new CycleData(buffer, index);
        }
        private async Task<DateInformation> RetrieveDateInformationAsync(DateTime date)
        {
            // The range runs from the date converted to UTC to exactly one day later, both as Unix
            // seconds cast to uint. For example, local midnight at UTC+1 starts at 23:00 UTC of
            // the previous day.
            var startTimestamp = new DateTimeOffset(date.ToUniversalTime());
            var startUnixTimestamp = startTimestamp.ToUnixTimeSeconds();
            startTimestamp = startTimestamp.AddDays(1);
            var endUnixTimestamp = startTimestamp.ToUnixTimeSeconds();
            (uint indexLow, uint indexHigh) = await InterfaceDll.GetHistoryRangeAsync((uint)startUnixTimestamp, (uint)endUnixTimestamp, InterfaceDll.HISTORY_ENTRY_TIMEOUT);
            return new DateInformation(date, indexLow, indexHigh);
        }
        private readonly Dictionary<DateTime, DateInformation> dateDict = new Dictionary<DateTime, DateInformation>();
        private readonly Dictionary<uint, CycleData> cycleDataDict = new Dictionary<uint, CycleData>();
        #endregion
    }
}
