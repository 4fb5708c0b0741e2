/*
 * Lets the user pick which recorded cycles of one date to export, then runs the export through the
 * supplied exporter. Setting SelectedDate empties the list and triggers an asynchronous reload.
 * The reload adds one CycleViewModel per cycle index of that date and resets the slider range.
 * SelectAll and the per-cycle IsSelected flags are kept in step in both directions. Ok reads the
 * selected cycles in the background while the save dialog is open, writes the file, reports
 * progress to the main view model and closes the dialog.
 */
using MvvmHelpers.Commands;
using DordeRo.DialogProvider;
using DordeRo.ToolInterface;
using DordeRo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using MvvmHelpers;

namespace DordeRo.MultiExport
{
	public class MultiExportViewModel : ViewModelBase
	{
		private readonly ObservableRangeCollection<CycleViewModel> _CycleViewModels = new ObservableRangeCollection<CycleViewModel>();
		private string _ExportPath;
		private int _SelectionLow;
		private int _SelectionHigh;
		private DateTime _SelectedDate;
		private bool? _SelectAll;
		private int _SelectionMax;
		private int _SelectionMin;
		private readonly UpdateTaskController selectedDateUpdateController;
		/// <summary>
		/// True while CoerceSelectAll sets every item, so CycleViewModelPropertyChanged skips
		/// recomputing SelectAll after each single change.
		/// </summary>
		private bool isUpdatingSelectAll;

		public MultiExportViewModel(IDialogProvider dialogProvider, MainViewModel mainViewModel, IMultiCycleExporter exporter) : base(dialogProvider)
		{
			MainViewModel = mainViewModel;
			Exporter = exporter;
			selectedDateUpdateController = new UpdateTaskController(UpdateSelectedDateAsync, ExceptionLogger.LogExceptionAsync);
			ApplyRangeCommand = new AutoRequeryCommand(ApplyRange, CanApplyRange);
			OkCommand = new AsyncCommand(OkAsync, CanOk, e => ExceptionLogger.LogException(e));
			CancelCommand = new AutoRequeryCommand(Cancel);
			// Setting the date here starts the first list load through CoerceSelectedDate whenever
			// it differs from the field's default value.
			SelectedDate = mainViewModel.IxdalinToolViewModel.SelectedDate;
			DialogProvider.SetLanguage(MainViewModel.LanguageCode);
			// Uses the collection itself as the lock object, the same one locked in
			// ClearCycleViewModels and UpdateSelectedDateAsync, so WPF can read the list while it
			// is changed on another thread.
			BindingOperations.EnableCollectionSynchronization(_CycleViewModels, _CycleViewModels);
		}

		public ICommand ApplyRangeCommand { get; }
		public AsyncCommand OkCommand { get; }
		public ICommand CancelCommand { get; }

		public IReadOnlyList<CycleViewModel> CycleViewModels => _CycleViewModels;
		public MainViewModel MainViewModel { get; }
		public IMultiCycleExporter Exporter { get; }

		public string ExportPath
		{
			get => _ExportPath;
			set => SetProperty(ref _ExportPath, value);
		}

		/// <summary>
		/// Low selection
		/// Warning: Do not naively think this is the lower index since it is the low value of the slider!
		/// </summary>
		public int SelectionLow
		{
			get => _SelectionLow;
			set => SetProperty(ref _SelectionLow, value);
		}

		/// <summary>
		/// High selection
		/// Warning: Do not naively think this is the higher index since it is the high value of the slider!
		/// </summary>
		public int SelectionHigh
		{
			get => _SelectionHigh;
			set => SetProperty(ref _SelectionHigh, value);
		}

		/// <summary>
		/// Maximum range
		/// </summary>
		public int SelectionMax
		{
			get => _SelectionMax;
			private set => SetProperty(ref _SelectionMax, value);
		}

		/// <summary>
		/// Minimum range
		/// </summary>
		public int SelectionMin
		{
			get => _SelectionMin;
			private set => SetProperty(ref _SelectionMin, value);
		}

		public DateTime SelectedDate
		{
			get => _SelectedDate;
			set => SetProperty(ref _SelectedDate, value, onChanged: CoerceSelectedDate);
		}

		public bool? SelectAll
		{
			get => _SelectAll;
			set => SetProperty(ref _SelectAll, value, onChanged: CoerceSelectAll);
		}

		public Translation Translation => Translation.Instance;

		private void CoerceSelectedDate()
		{
			ClearCycleViewModels();
			SelectionMin = SelectionMax = SelectionLow = SelectionHigh = 0;
			selectedDateUpdateController.RequestUpdate();
		}

		private void CoerceSelectAll()
		{
			isUpdatingSelectAll = true;
			if (SelectAll == true)
			{
				foreach (var cycleVM in CycleViewModels)
				{
					cycleVM.IsSelected = true;
				}
			}
			else if (SelectAll == false)
			{
				foreach (var cycleVM in CycleViewModels)
				{
					cycleVM.IsSelected = false;
				}
			}
			isUpdatingSelectAll = false;
			OkCommand.RaiseCanExecuteChanged();
		}

		private void ClearCycleViewModels()
		{
			lock (_CycleViewModels)
			{
				foreach (var vm in _CycleViewModels)
				{
					vm.PropertyChanged -= CycleViewModelPropertyChanged;
				}
				_CycleViewModels.Clear();
			}
			OkCommand.RaiseCanExecuteChanged();
		}

		private void ApplyRange()
		{
			foreach (var cvm in CycleViewModels)
			{
				// Both bounds are inclusive. With SelectionLow 12 and SelectionHigh 14, cycles 12,
				// 13 and 14 are selected and all others are cleared.
				cvm.IsSelected = cvm.ProcessCounter >= SelectionLow && cvm.ProcessCounter <= SelectionHigh;
			}
		}

		private void CycleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (isUpdatingSelectAll)
			{
				return;
			}

			bool? newSelectAll;
			// Checked in this order, so an all-selected list gives true, none selected gives
			// false, and any mix gives null for the tri-state check box.
			if (CycleViewModels.All(cvm => cvm.IsSelected))
			{
				newSelectAll = true;
			}
			else if (CycleViewModels.All(cvm => !cvm.IsSelected))
			{
				newSelectAll = false;
			}
			else
			{
				newSelectAll = null;
			}
			// Writes the field directly instead of using the SelectAll setter, so CoerceSelectAll
			// does not run and overwrite the items.
			SetProperty(ref _SelectAll, newSelectAll, nameof(SelectAll));
			OkCommand.RaiseCanExecuteChanged();
		}

		private async Task UpdateSelectedDateAsync()
		{
			DateInformation dateInfo;
			try
			{
				dateInfo = await IxdalinTool.Instance.CycleDataManager.GetDateInformationAsync(SelectedDate);
			}
			catch (InterfaceDllException)
			{
				// No data available for this date
				return;
			}
			if (!dateInfo.HasAnyEntries)
			{
				// No entries available
				return;
			}

			// IndexHigh is one past the last cycle. With IndexLow 10 and IndexHigh 15, count is 5,
			// cycles 10 to 14 are listed and SelectionMax is 14.
			var count = dateInfo.IndexHigh - dateInfo.IndexLow;
			var newCycleViewModels = Enumerable.Range((int)dateInfo.IndexLow, (int)count).Select(i => new CycleViewModel((uint)i));
			SelectionMin = (int)dateInfo.IndexLow;
			SelectionMax = (int)dateInfo.IndexHigh - 1;
			SelectionLow = SelectionMin;
			SelectionHigh = SelectionMax;

			lock (_CycleViewModels)
			{
				// ClearCycleViewModels takes the same lock again. Monitor locks are reentrant, so
				// the nested lock on this thread does not block, and the call also unhooks the old
				// items' handlers.
				ClearCycleViewModels();
				_CycleViewModels.AddRange(newCycleViewModels, NotifyCollectionChangedAction.Reset);
				foreach (var vm in _CycleViewModels)
				{
					vm.PropertyChanged += CycleViewModelPropertyChanged;
				}
			}
			// New items start selected, so SelectAll is set to true directly without looping
			// through them.
			SetProperty(ref _SelectAll, true, nameof(SelectAll));
			OkCommand.RaiseCanExecuteChanged();
		}

		private async Task<List<CycleData>> GetCycleDataAsync(CancellationToken cancellationToken)
		{
			var ret = new List<CycleData>();
			var processCounters = CycleViewModels.Where(cvm => cvm.IsSelected).Select(cvm => cvm.ProcessCounter).ToList();
			int i = 0;
			foreach(var processCounter in processCounters)
			{
				// Cancellation is checked only between reads, so a read already in progress
				// finishes first.
				cancellationToken.ThrowIfCancellationRequested();
				// Reading fills the first 90 % of the progress bar. With 4 cycles it reports 0,
				// 0.225, 0.45 and 0.675, and the export step later reports 0.9.
				MainViewModel.ReportProgress(Translation.Instance.ReadingData, 0.9 * i / processCounters.Count);
				var cycleData = await MainViewModel.IxdalinToolViewModel.Model.CycleDataManager.GetCycleDataAsync(processCounter);
				ret.Add(cycleData);
				i++;
			}
			return ret;
		}

		private async Task OkAsync()
		{
			var tokenSource = new CancellationTokenSource();
			// Reading starts before the save dialog opens, so the data loads while the user
			// chooses a path.
			var getCycleDataTask = Task.Run(() => GetCycleDataAsync(tokenSource.Token));
         var path = DialogProvider.ShowFileSaveDialog(Exporter.GetFilter(), Translation.Instance.MultiReport,
				string.Format("Report_{0:yyyy-MM-dd}", DateTime.Now));
         if (path == null)
         {
            // Dialog cancelled: stop the background read. If the read has not finished yet,
            // awaiting it then ends with OperationCanceledException.
            tokenSource.Cancel();
         }
			
			List<CycleData> cycleData;
			try
			{
				cycleData = await getCycleDataTask;
			}
			catch (OperationCanceledException)
			{
            MainViewModel.ReportProgress(Translation.Instance.Finished, 1);
				return;
         }
			catch 
			{
            DialogProvider.ShowErrorDialog(Translation.Instance.MultiExportError);
                MainViewModel.ReportProgress(Translation.Instance.Finished, 1.0);
                DialogProvider.RequestClose();
				return;
			}
         // Needed because the read may have completed before the cancellation took effect, which
         // leaves cycleData set but no path.
         if (path == null)
         {
            MainViewModel.ReportProgress(Translation.Instance.Finished, 1);
            return;
         }

         // Reuses the PDF progress text with the exporter's format name put in, for example "CSV"
         // for CsvExporter.
         var progress = Translation.Instance.WritingPdf.Replace("PDF", Exporter.GetFormatName());
			MainViewModel.ReportProgress(progress, 0.9);
			try
			{
				await Task.Run(() => Exporter.Export(path, cycleData));
			}
			catch (Exception e)
			{
				// Write errors are shown with their message, but progress is still set to finished
				// and the dialog is closed below.
				DialogProvider.ShowErrorDialog(Translation.Instance.SaveError + Environment.NewLine + e.Message);
			}
         MainViewModel.ReportProgress(Translation.Instance.Finished, 1);
         DialogProvider.RequestClose();
      }

		private bool CanOk(object param) => CycleViewModels.Count(cvm => cvm.IsSelected) > 0;

		private bool CanApplyRange() => SelectionHigh >= SelectionLow;

		private void Cancel()
		{
			DialogProvider.RequestClose();
		}
	}
}
