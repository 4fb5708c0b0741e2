/*
 * Drives the calendar and counter views for the connected tool. It tracks which days have cycle
 * data, which counters belong to the selected day, and the data of the selected counter.
 * DisplayDate or calendar mode sets SelectedDate and starts a cancellable scan for days with data.
 * SelectedDate reloads the counters, and SelectedCounter reloads the cycle data, each through its
 * own UpdateTaskController. Connect starts the loads and disconnect clears all cached state. A new
 * cycle count jumps to the tool's current day, and a large clock deviation offers a one-time clock
 * update.
 */
using DordeRo.ToolInterface;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;

namespace DordeRo.ViewModels
{
    public class IxdalinToolViewModel : ViewModelBase
    {
        private readonly UpdateTaskController selectedDateUpdateController;
        private readonly UpdateTaskController selectedCounterUpdateController;
        private CounterViewModel _SelectedCounter;
        private DateTime _SelectedDate = DateTime.Now.Date;
        private readonly ObservableRangeCollection<CounterViewModel> _AvailableCounters = new ObservableRangeCollection<CounterViewModel>();
        private DateTime _DisplayDate = DateTime.Today;
        /// <summary>
        /// True means the day has data and false means it is known to be empty; a missing key means
        /// not yet queried. Background tasks write it, so every access locks on the dictionary
        /// itself.
        /// </summary>
        private readonly Dictionary<DateTime, bool> _DatesWithData = new Dictionary<DateTime, bool>();
        /// <summary>
        /// A tool clock off by more than five minutes in either direction triggers the clock update
        /// prompt.
        /// </summary>
        private static readonly TimeSpan MaxToolTimeDeviation = TimeSpan.FromMinutes(5);
        private CycleData _ActiveCycleData;
        /// <summary>
        /// Set once the prompt has been triggered and reset only on disconnect, so the user is
        /// asked at most once per connection.
        /// </summary>
        private bool askedAboutTimeUpdate = false;
        private CalendarMode _CalenderMode = CalendarMode.Month;
        /// <summary>
        /// Belongs to the date scan now running; it is cancelled and replaced whenever the display
        /// date or calendar mode changes.
        /// </summary>
        private CancellationTokenSource datesWithDataTokenSource;
        /// <summary>
        /// Dates of the first and last cycles in the tool's history, once seen. They let range
        /// queries outside the history return at once, and they are reset on disconnect.
        /// </summary>
        private DateTime? firstCycleDate = null;
        private DateTime? lastCycleDate = null;

        public IxdalinToolViewModel(MainViewModel parent) : base(parent.DialogProvider)
        {
            Parent = parent;
            Model = IxdalinTool.Instance;
            Model.ProgressReporter = new ProgressReporter(parent);
            CyclePlotViewModel = new CyclePlotViewModel(this);

            // RequestUpdate on these controllers is how the rest of the class triggers
            // UpdateSelectedDateAsync and UpdateSelectedCounterAsync.
            selectedDateUpdateController = new UpdateTaskController(UpdateSelectedDateAsync, ExceptionLogger.LogExceptionAsync);
            selectedCounterUpdateController = new UpdateTaskController(UpdateSelectedCounterAsync, ExceptionLogger.LogExceptionAsync);

            Model.PropertyChanged += Model_PropertyChanged;
            Model.ToolStatus.PropertyChanged += ToolStatus_PropertyChanged;

            // The collection is its own lock object, matching the lock statements below, so WPF
            // can read it while background code changes it.
            BindingOperations.EnableCollectionSynchronization(_AvailableCounters, _AvailableCounters);
        }

        public CyclePlotViewModel CyclePlotViewModel { get; }

        public IxdalinTool Model { get; }

        public MainViewModel Parent { get; }

        public IReadOnlyDictionary<DateTime, bool> DatesWithData => _DatesWithData;

        public IReadOnlyList<CounterViewModel> AvailableCounters => _AvailableCounters;

        public CycleData ActiveCycleData
        {
            get => _ActiveCycleData;
            set => SetProperty(ref _ActiveCycleData, value);
        }

        public DateTime SelectedDate
        {
            get => _SelectedDate;
            set => SetProperty(ref _SelectedDate, value, onChanged: CoerceSelectedDate);
        }

        public CounterViewModel SelectedCounter
        {
            get => _SelectedCounter;
            set => SetProperty(ref _SelectedCounter, value, onChanged: CoerceSelectedCounter);
        }

        public DateTime DisplayDate
        {
            get => _DisplayDate;
            set => SetProperty(ref _DisplayDate, value, onChanged: CoerceDisplayDate);
        }

        public CalendarMode CalenderMode
        {
            get => _CalenderMode;
            set => SetProperty(ref _CalenderMode, value, onChanged: CoerceDisplayDate);
        }

        /// <summary>
        /// Cancels any running scan before starting another, so an older month's results stop
        /// arriving once the view has moved on.
        /// </summary>
        private void CoerceDisplayDate()
        {
            if (datesWithDataTokenSource != null)
            {
                datesWithDataTokenSource.Cancel();
                datesWithDataTokenSource = null;
            }

            // Moving the calendar also moves the selection, which reloads the counters through
            // CoerceSelectedDate.
            SelectedDate = DisplayDate;

            // Days are only scanned in month view with a tool attached; other modes just cancel.
            if (CalenderMode == CalendarMode.Month && Model.IsConnected)
            {
                datesWithDataTokenSource = new CancellationTokenSource();
                UpdateDatesWithDataAsync(datesWithDataTokenSource.Token).LogExceptionAsync();
            }
        }

        /// <summary>
        /// Finds the first and last days with data inside the range. The pair (MaxValue, MinValue)
        /// means no data, and the caller relies on newFirstDate &gt; lastDay in that case.
        /// </summary>
        private async Task<(DateTime first, DateTime last)> GetFirstAndLastDataOfTimeRangeAsync(DateTime rangeStart, DateTime rangeEnd)
        {
            // Because && binds tighter than ||, this skips the query when the range starts after
            // the last cycle or ends before the first.
            if (lastCycleDate != null && rangeStart > lastCycleDate || firstCycleDate != null && rangeEnd < firstCycleDate)
            {
                return (DateTime.MaxValue, DateTime.MinValue);
            }

            DateTime firstDate = DateTime.MinValue;
            DateTime lastDate = DateTime.MaxValue;

            (uint indexLow, uint indexHigh) = await InterfaceDll.GetHistoryRangeAsync((uint)new DateTimeOffset(rangeStart).ToUnixTimeSeconds(), (uint)new DateTimeOffset(rangeEnd).ToUnixTimeSeconds(), InterfaceDll.HISTORY_ENTRY_TIMEOUT);

            // The query yields a half-open index range, so equal bounds mean no entries and
            // indexHigh - 1 is the last one.
            if (indexLow == indexHigh)
            {
                return (DateTime.MaxValue, DateTime.MinValue);
            }

            CycleData dataLow = await Model.CycleDataManager.GetCycleDataAsync(indexLow);
            CycleData lastData = await Model.CycleDataManager.GetCycleDataAsync(indexHigh - 1);

            // dictionary must not be changed during one of the below operations, so lock the the update to it
            lock (_DatesWithData)
            {
                // An entry stamped before rangeStart leaves its bound at MinValue or MaxValue.
                if (dataLow.Timestamp >= rangeStart)
                {
                    firstDate = dataLow.Timestamp.Date;
                    _DatesWithData[firstDate] = true;

                    // Counter 0 is the very first cycle, so its day is the earliest the tool can
                    // have.
                    if (dataLow.ProcessCounter == 0)
                    {
                        firstCycleDate = dataLow.Timestamp.Date;
                    }
                }

                if (lastData.Timestamp >= rangeStart)
                {
                    lastDate = lastData.Timestamp.Date;
                    _DatesWithData[lastDate] = true;

                    // With TotalCycleCount at 200, counter 199 is the newest cycle, so nothing can
                    // follow its day.
                    if (lastData.ProcessCounter == Model.ToolStatus.TotalCycleCount - 1)
                    {
                        lastCycleDate = lastData.Timestamp.Date;
                    }
                }
            }

            return (firstDate, lastDate);
        }

        /// <summary>
        /// Fills _DatesWithData for the shown month by repeatedly finding the outermost data days
        /// of a shrinking range and marking everything outside them as empty.
        /// </summary>
        private async Task UpdateDatesWithDataAsync(CancellationToken cancellationToken)
        {
            Parent.ReportProgress(Translation.Instance.ReadingDates, 0);

            var displayDate = DisplayDate;
            // For a display date in a 31-day month, the range runs from 7 days before the 1st to
            // the 15th of the next month, so totalDays is 7 + 31 + 14 = 52.
            var displayMonthStart = new DateTime(displayDate.Year, displayDate.Month, 1);
            DateTime firstDay = displayMonthStart.AddDays(-7).Date;
            DateTime lastDay = displayMonthStart.AddMonths(1).AddDays(14).Date;
            int totalDays = (lastDay - firstDay).Days;

            // skip days at both ends of the range that are already known
            lock (_DatesWithData)
            {
                // Days already known at either end are skipped, so a rescan only queries the
                // unknown middle.
                while (firstDay < lastDay)
                {
                    if (_DatesWithData.ContainsKey(firstDay))
                    {
                        firstDay = firstDay.AddDays(1);
                        continue;
                    }
                    break;
                }

                while (lastDay > firstDay)
                {
                    if (_DatesWithData.ContainsKey(lastDay))
                    {
                        lastDay = lastDay.AddDays(-1);
                        continue;
                    }
                    break;
                }
            }

            // Raised before querying so days known from earlier scans show at once.
            OnDatesWithDataChanged();

            while (firstDay <= lastDay)
            {
                // Throws OperationCanceledException when a newer scan replaces this one, which
                // LogExceptionAsync ignores.
                cancellationToken.ThrowIfCancellationRequested();

                // Progress is the share of the range already resolved: with 26 of 52 days left it
                // reports 0.5.
                int spanDays = Math.Max((lastDay - firstDay).Days, 0);
                Parent.ReportProgress(Translation.Instance.ReadingDates, 1 - (double)spanDays / totalDays);
                (DateTime newFirstDate, DateTime newLastDate) = await GetFirstAndLastDataOfTimeRangeAsync(firstDay, lastDay);

                lock (_DatesWithData)
                {
                    // A no-data result is (MaxValue, MinValue), so this marks every remaining day
                    // before lastDay empty and ends the scan.
                    if (newFirstDate > lastDay)
                    {
                        // no more data in range
                        for (DateTime d = firstDay; d < lastDay; d = d.AddDays(1))
                        {
                            _DatesWithData[d] = false;
                        }
                        break;
                    }

                    // The found days are the outermost with data, so every day before the first
                    // and after the last has none.
                    for (DateTime d = firstDay; d < newFirstDate; d = d.AddDays(1))
                    {
                        _DatesWithData[d] = false;
                    }

                    for (DateTime d = lastDay.AddDays(-1); d > newLastDate; d = d.AddDays(-1))
                    {
                        _DatesWithData[d] = false;
                    }

                    _DatesWithData[newFirstDate] = true;
                    _DatesWithData[newLastDate] = true;
                }

                // The range shrinks to the days between the two found days; each pass resolves its
                // ends, and the loop stops once firstDay passes lastDay.
                firstDay = newFirstDate.AddDays(1);
                lastDay = newLastDate;

                OnDatesWithDataChanged();
            }

            // Reached only when the scan completes; a cancelled scan exits via the exception
            // instead.
            Parent.ReportProgress(Translation.Instance.Finished, 1);
        }

        private void ToolStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ToolTime")
            {
                OnToolTimeReadAsync().LogExceptionAsync();
            }

            if (e.PropertyName == "TotalCycleCount")
            {
                OnCycleCompletedAsync().LogExceptionAsync();
            }
        }

        /// <summary>
        /// The flag is set before asking, so declining also suppresses the prompt for the rest of
        /// the connection. With the PC at 10:00 and the tool at 09:52, the 8-minute deviation
        /// triggers it.
        /// </summary>
        private async Task OnToolTimeReadAsync()
        {
            if (askedAboutTimeUpdate || !Model.ToolStatus.ToolTime.HasValue)
            {
                return;
            }

            TimeSpan deviation = DateTime.Now - Model.ToolStatus.ToolTime.Value;

            if (deviation > MaxToolTimeDeviation || deviation < -MaxToolTimeDeviation)
            {
                askedAboutTimeUpdate = true;

                if (DialogProvider.ShowQuestionDialog(Translation.Instance.ClockUpdatePrompt))
                {
                    await Model.UpdateClockAsync();
                }
            }
        }

        /// <summary>
        /// After a new cycle, drops the cached information for the tool's current day so the reload
        /// sees the new entry. It then shows that day and selects its newest counter; a zero or
        /// unknown count does nothing.
        /// </summary>
        private async Task OnCycleCompletedAsync()
        {
            uint? totalCycleCount = Model.ToolStatus.TotalCycleCount;
            DateTime? toolTime = Model.ToolStatus.ToolTime;

            if (totalCycleCount != null && totalCycleCount != 0 && toolTime != null)
            {
                Model.CycleDataManager.ClearDate(toolTime.Value.Date);
                await InterfaceDll.ResetHistoryTimeAsync();

                DisplayDate = toolTime.Value.Date;
                SelectedDate = toolTime.Value.Date;
                // Requested and awaited explicitly so AvailableCounters holds the new day's
                // counters before the last one is picked.
                selectedDateUpdateController.RequestUpdate();
                await selectedDateUpdateController.WaitForCompletion();

                SelectedCounter = AvailableCounters.LastOrDefault();

                // ToolTime is read again here, and the day it falls on is marked as having data.
                if (Model.ToolStatus.ToolTime is DateTime currentToolTime)
                {
                    lock (_DatesWithData)
                    {
                        _DatesWithData[currentToolTime.Date] = true;
                    }
                }

                OnDatesWithDataChanged();
            }
        }

        private void OnDatesWithDataChanged()
        {
            OnPropertyChanged(nameof(DatesWithData));
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IxdalinTool.IsConnected))
            {
                if (Model.IsConnected)
                {
                    OnToolConnected();
                }
                else
                {
                    OnToolDisconnected();
                }
            }
        }

        /// <summary>
        /// Loads counters for the current selection and starts the date scan.
        /// </summary>
        private void OnToolConnected()
        {
            selectedDateUpdateController.RequestUpdate();
            CoerceDisplayDate();
        }

        /// <summary>
        /// Clears every per-connection cache so nothing from this tool shows after another
        /// connects.
        /// </summary>
        private void OnToolDisconnected()
        {
            lock (_AvailableCounters)
            {
                _AvailableCounters.Clear();
            }

            lock (_DatesWithData)
            {
                _DatesWithData.Clear();
            }
            OnDatesWithDataChanged();

            firstCycleDate = null;
            lastCycleDate = null;
            Model.CycleDataManager.Clear();
            ActiveCycleData = null;
            askedAboutTimeUpdate = false;
            Parent.ReportProgress(Translation.Instance.Disconnected, 0);
        }

        /// <summary>
        /// The date is read once, so a selection change during the await does not mix days.
        /// </summary>
        private async Task UpdateSelectedDateAsync()
        {
            var date = SelectedDate;

            var info = await Model.CycleDataManager.GetDateInformationAsync(date);

            if (!info.HasAnyEntries)
            {
                return;
            }

            // IndexHigh is exclusive: IndexLow 120 and IndexHigh 125 give counters 120 to 124.
            uint count = info.IndexHigh - info.IndexLow;
            IEnumerable<CounterViewModel> counters = Enumerable.Range((int)info.IndexLow, (int)count).Select(i => new CounterViewModel((uint)i));

            lock (_AvailableCounters)
            {
                _AvailableCounters.Clear();
                // Added as a single Reset notification rather than one event per counter.
                _AvailableCounters.AddRange(counters, NotifyCollectionChangedAction.Reset);
            }
        }

        private async Task UpdateSelectedCounterAsync()
        {
            CounterViewModel counter = SelectedCounter;

            if (counter == null)
            {
                ActiveCycleData = null;
                return;
            }

            CycleData cycleData;

            // A communication error leaves ActiveCycleData null, as CoerceSelectedCounter set it
            // before requesting the load.
            try
            {
                cycleData = await Model.CycleDataManager.GetCycleDataAsync(counter.Counter);
            }
            catch (InterfaceDllException)
            {
                return;
            }

            ActiveCycleData = cycleData;
        }

        /// <summary>
        /// Clears the previous day's counters and cycle data at once, so stale values are not shown
        /// while the new day loads.
        /// </summary>
        private void CoerceSelectedDate()
        {
            lock (_AvailableCounters)
            {
                _AvailableCounters.Clear();
            }

            ActiveCycleData = null;
            selectedDateUpdateController.RequestUpdate();
        }

        private void CoerceSelectedCounter()
        {
            ActiveCycleData = null;
            selectedCounterUpdateController.RequestUpdate();
        }
    }
}
