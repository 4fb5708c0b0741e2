/*
 * Selectable entry for one cycle number in the export list. IsSelected starts true and raises
 * change notifications for bindings and listeners.
 */
using MvvmHelpers;

namespace DordeRo.MultiExport
{
	public class CycleViewModel : ObservableObject
	{
		private bool _IsSelected = true;

		public CycleViewModel(uint processCounter)
		{
			ProcessCounter = processCounter;
		}

		public bool IsSelected
		{
			get => _IsSelected;
			set => SetProperty(ref _IsSelected, value);
		}

		public uint ProcessCounter { get; }
	}
}
